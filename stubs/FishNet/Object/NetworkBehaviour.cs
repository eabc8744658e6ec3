/* Stand-in for the FishNet networking library: NetworkBehaviour, the base of networked scripts:
 * the server and client callbacks, where the object stands (initialized on the server, on the
 * client), its owner, observers and managers. Its RPC methods are routed by Rpcs. */
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using UnityEngine;

namespace FishNet.Object
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        private NetworkObject _networkObject;

        public NetworkObject NetworkObject => _networkObject ??= GetComponentInParent<NetworkObject>();

        public virtual void Awake() { }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        /// <summary>On the server, when a connection starts observing the object.</summary>
        public virtual void OnSpawnServer(NetworkConnection connection) { }
        /// <summary>On the server, when a connection stops observing the object.</summary>
        public virtual void OnDespawnServer(NetworkConnection connection) { }

        public bool IsServerInitialized => NetworkObject is object && NetworkObject.IsServerInitialized;
        public bool IsClientInitialized => NetworkObject is object && NetworkObject.IsClientInitialized;
        public bool IsClientOnlyInitialized => IsClientInitialized && !IsServerInitialized;
        public bool IsOwner => IsClientInitialized && Owner.IsLocalClient;

        public NetworkConnection Owner => NetworkObject.Owner;
        public HashSet<NetworkConnection> Observers => NetworkObject.Observers;
        public NetworkConnection LocalConnection => NetworkManager?.ClientManager.Connection;

        public NetworkManager NetworkManager => NetworkObject?.Manager ?? InstanceFinder.NetworkManager;
        public ServerManager ServerManager => NetworkManager?.ServerManager;
        public ClientManager ClientManager => NetworkManager?.ClientManager;
    }
}
