/* Stand-in for the FishNet networking library: NetworkManager, host mode in one process. It holds
 * the server, the one local client and the scene observers, and runs the network tick once a frame
 * (LateUpdate): the messages queued since the last tick (RPCs, broadcasts, sync changes, the
 * client's connecting and objects starting on the client) are delivered in the order they were
 * sent. What a delivery sends goes out at the next tick.
 * The world is per NetworkManager: destroying it (UnityEngine.StandIn.Player.Reset) forgets it. */
using System;
using System.Collections.Generic;
using FishNet.Managing.Client;
using FishNet.Managing.Scened;
using FishNet.Managing.Server;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Managing
{
    public sealed class NetworkManager : MonoBehaviour
    {
        internal static readonly List<NetworkManager> Instances = new List<NetworkManager>();

        private readonly Queue<Action> _messages = new Queue<Action>();

        public NetworkManager()
        {
            ServerManager = new ServerManager(this);
            ClientManager = new ClientManager(this);
            SceneManager = new SceneManager(this);
        }

        public ServerManager ServerManager { get; }
        public ClientManager ClientManager { get; }
        public SceneManager SceneManager { get; }

        public bool IsServerStarted => ServerManager.State == LocalConnectionState.Started;
        public bool IsClientStarted => ClientManager.State == LocalConnectionState.Started;

        internal void Send(Action message) => _messages.Enqueue(message);

        private void Awake()
        {
            Instances.Add(this);
            Rpcs.PatchLoadedAssemblies();
        }

        // A dedicated server starts itself on launch.
        private void Start()
        {
            if (ServerManager.StartOnHeadless) ServerManager.StartConnection();
        }

        private void LateUpdate()
        {
            for (int count = _messages.Count; count > 0; count--)
            {
                try { _messages.Dequeue()(); }
                catch (Exception e) { Debug.LogError(e); }
            }
        }

        private void OnDestroy() => Instances.Remove(this);
    }
}
