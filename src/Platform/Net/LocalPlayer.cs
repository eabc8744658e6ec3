/*
 * The player's identity on this device and the server's directory of names. Sits beside
 * NetworkManager: loads the identity (a new id and a default nickname the first time), renames it
 * by NicknameRules and saves it, and introduces the player to the server on connecting and after a
 * rename. The server keeps each client's nickname until the client goes.
 */
using System;
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Transporting;
using Platform.Core.Identity;
using UnityEngine;

namespace Platform.Net
{
    /// <summary>Личность игрока и справочник имён сервера.</summary>
    [RequireComponent(typeof(NetworkManager))]
    public sealed class LocalPlayer : MonoBehaviour, ILocalPlayer, IPlayerDirectory
    {
        private readonly Dictionary<int, string> _nicknames = new Dictionary<int, string>();
        private readonly IIdentityStorage _storage = new PrefsIdentityStorage();
        private NetworkManager _manager;

        public PlayerIdentity Identity { get; private set; }

        public event Action Renamed;

        private void Awake()
        {
            if (!_storage.TryLoad(out var identity))
            {
                string id = PlayerIdentity.NewId();
                identity = new PlayerIdentity(id, "Игрок " + id.Substring(0, 4));
                _storage.Save(identity);
            }

            Identity = identity;
            _manager = GetComponent<NetworkManager>();
            _manager.ServerManager.RegisterBroadcast<PlayerIntroduction>(OnIntroduction, false);
            _manager.ServerManager.OnRemoteConnectionState += OnRemoteConnectionState;
            _manager.ClientManager.OnClientConnectionState += OnClientConnectionState;
        }

        private void OnDestroy()
        {
            _manager.ServerManager.UnregisterBroadcast<PlayerIntroduction>(OnIntroduction);
            _manager.ServerManager.OnRemoteConnectionState -= OnRemoteConnectionState;
            _manager.ClientManager.OnClientConnectionState -= OnClientConnectionState;
        }

        public bool TryRename(string nickname, out NicknameProblem problem)
        {
            if (!NicknameRules.TryRead(nickname, out var trimmed, out problem))
                return false;

            Identity = new PlayerIdentity(Identity.Id, trimmed);
            _storage.Save(Identity);
            Renamed?.Invoke();
            Introduce();
            return true;
        }

        public bool TryGetNickname(int clientId, out string nickname) =>
            _nicknames.TryGetValue(clientId, out nickname);

        private void OnClientConnectionState(ClientConnectionStateArgs args)
        {
            if (args.ConnectionState == LocalConnectionState.Started)
                Introduce();
        }

        private void Introduce()
        {
            if (_manager.IsClientStarted)
                _manager.ClientManager.Broadcast(new PlayerIntroduction { Nickname = Identity.Nickname });
        }

        private void OnIntroduction(NetworkConnection connection, PlayerIntroduction introduction, Channel channel)
        {
            _nicknames[connection.ClientId] = introduction.Nickname;
        }

        private void OnRemoteConnectionState(NetworkConnection connection, RemoteConnectionStateArgs args)
        {
            if (args.ConnectionState == RemoteConnectionState.Stopped)
                _nicknames.Remove(connection.ClientId);
        }
    }
}
