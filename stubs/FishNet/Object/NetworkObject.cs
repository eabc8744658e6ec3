/* Stand-in for the FishNet networking library: NetworkObject, the networked identity of a game
 * object: whether it is spawned, its owner, its observers, and its server and client sides. The
 * NetworkBehaviours it covers are those on it and its children. */
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object.Synchronizing;
using UnityEngine;

namespace FishNet.Object
{
    public sealed class NetworkObject : MonoBehaviour
    {
        // The NetworkObjects awake in the world: those in a scene when the server starts spawn then.
        internal static readonly List<NetworkObject> Live = new List<NetworkObject>();

        internal NetworkManager Manager;
        internal bool IsSceneObject;
        internal bool IsServerInitialized, IsClientInitialized;
        internal NetworkBehaviour[] Behaviours = new NetworkBehaviour[0];

        public bool IsSpawned { get; private set; }
        public NetworkConnection Owner { get; private set; } = NetworkConnection.Empty;
        public HashSet<NetworkConnection> Observers { get; } = new HashSet<NetworkConnection>();

        private void Awake() => Live.Add(this);

        internal void Spawned(NetworkManager manager, NetworkConnection owner)
        {
            Manager = manager;
            Owner = owner ?? NetworkConnection.Empty;
            IsSpawned = true;
            var behaviours = new List<NetworkBehaviour>();
            foreach (NetworkBehaviour behaviour in GetComponentsInChildren<NetworkBehaviour>())
                if (behaviour.NetworkObject == this)
                {
                    behaviours.Add(behaviour);
                    SyncTypes.Initialize(behaviour);
                }
            Behaviours = behaviours.ToArray();
            IsServerInitialized = true;
        }

        internal void Despawned()
        {
            IsServerInitialized = false;
            IsSpawned = false;
        }

        // The local client observes the object now (if it still does by the time this runs).
        internal void StartClient()
        {
            NetworkConnection local = Manager.ClientManager.Connection;
            if (!IsSpawned || IsClientInitialized || local is null || !Observers.Contains(local)) return;
            IsClientInitialized = true;
            foreach (NetworkBehaviour behaviour in Behaviours) behaviour.OnStartClient();
        }

        internal void StopClient()
        {
            if (!IsClientInitialized) return;
            foreach (NetworkBehaviour behaviour in Behaviours) behaviour.OnStopClient();
            IsClientInitialized = false;
        }

        private void OnDestroy()
        {
            Live.Remove(this);
            if (IsSpawned) Manager.ServerManager.Stop(this);
        }
    }
}
