/* Stand-in for the FishNet networking library: ClientManager, the one local client of host mode.
 * It connects to the server started in this process at the next network tick, or stops again
 * when there is none. */
using System;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Managing.Client
{
    public sealed class ClientManager
    {
        private readonly NetworkManager _manager;
        private int _nextClientId;

        internal ClientManager(NetworkManager manager) { _manager = manager; }

        internal LocalConnectionState State { get; private set; }

        /// <summary>The local client's connection; null while the client is not connected.</summary>
        public NetworkConnection Connection { get; private set; }

        public event Action<ClientConnectionStateArgs> OnClientConnectionState;

        public bool StartConnection()
        {
            if (State != LocalConnectionState.Stopped) return false;
            SetState(LocalConnectionState.Starting);
            _manager.Send(Connect);
            return true;
        }

        private void Connect()
        {
            if (State != LocalConnectionState.Starting) return;
            if (!_manager.IsServerStarted)
            {
                SetState(LocalConnectionState.Stopped);
                return;
            }
            var connection = new NetworkConnection(_manager, _nextClientId++);
            _manager.ServerManager.Connected(connection);
            Connection = connection;
            SetState(LocalConnectionState.Started);
            _manager.ServerManager.Authenticated(connection);
        }

        /// <summary>Stops the client at once (its objects stop on the client); the server loses the
        /// connection at the next network tick.</summary>
        public bool StopConnection()
        {
            if (State == LocalConnectionState.Stopped) return false;
            NetworkConnection connection = Connection;
            SetState(LocalConnectionState.Stopping);
            foreach (NetworkObject nob in _manager.ServerManager.Spawned.ToArray()) nob.StopClient();
            Connection = null;
            SetState(LocalConnectionState.Stopped);
            if (connection is object) _manager.Send(() => _manager.ServerManager.Disconnected(connection));
            return true;
        }

        public void Broadcast<T>(T message, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            if (State != LocalConnectionState.Started)
            {
                Debug.LogWarning("Cannot send " + typeof(T).Name + ": the client is not started.");
                return;
            }
            NetworkConnection connection = Connection;
            _manager.Send(() => _manager.ServerManager.ReceiveBroadcast(connection, message, channel));
        }

        private void SetState(LocalConnectionState state)
        {
            State = state;
            OnClientConnectionState?.Invoke(new ClientConnectionStateArgs(state));
        }
    }
}
