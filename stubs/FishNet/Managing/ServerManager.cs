/* Stand-in for the FishNet networking library: ServerManager, the server side of host mode:
 * starting, the clients, spawning and despawning, broadcasts from clients, connection events. */
using System;
using System.Collections.Generic;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FishNet.Managing.Server
{
    public sealed class ServerManager
    {
        private readonly NetworkManager _manager;
        private readonly Dictionary<Type, List<Delegate>> _broadcastHandlers = new Dictionary<Type, List<Delegate>>();
        internal readonly List<NetworkObject> Spawned = new List<NetworkObject>();

        internal ServerManager(NetworkManager manager) { _manager = manager; }

        internal LocalConnectionState State { get; private set; }

        /// <summary>The server starts when its NetworkManager starts, as a dedicated server does.</summary>
        public bool StartOnHeadless { get; set; }

        public Dictionary<int, NetworkConnection> Clients { get; } = new Dictionary<int, NetworkConnection>();

        public event Action<ServerConnectionStateArgs> OnServerConnectionState;
        public event Action<NetworkConnection, RemoteConnectionStateArgs> OnRemoteConnectionState;
        public event Action<NetworkConnection, bool> OnAuthenticationResult;

        /// <summary>Starts the server at once and spawns the scene objects that carry a NetworkObject.</summary>
        public bool StartConnection()
        {
            if (State != LocalConnectionState.Stopped) return false;
            State = LocalConnectionState.Starting;
            OnServerConnectionState?.Invoke(new ServerConnectionStateArgs(State));
            State = LocalConnectionState.Started;
            foreach (NetworkObject nob in NetworkObject.Live.ToArray())
                if (!nob.IsSpawned && nob.gameObject.scene.IsValid() && nob.gameObject.activeInHierarchy)
                {
                    nob.IsSceneObject = true;
                    Spawn(nob);
                }
            OnServerConnectionState?.Invoke(new ServerConnectionStateArgs(State));
            return true;
        }

        public void Spawn(GameObject go, NetworkConnection ownerConnection = null, Scene scene = default) =>
            Spawn(go.GetComponent<NetworkObject>(), ownerConnection, scene);

        /// <summary>Spawns an object (moved into the scene when one is given): its server side
        /// starts, and every client in its scene becomes an observer.</summary>
        public void Spawn(NetworkObject nob, NetworkConnection ownerConnection = null, Scene scene = default)
        {
            if (State != LocalConnectionState.Started)
            {
                Debug.LogWarning("Cannot spawn " + nob.name + ": the server is not started.");
                return;
            }
            if (nob.IsSpawned) return;
            if (scene.IsValid()) UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(nob.gameObject, scene);
            nob.gameObject.SetActive(true);
            Rpcs.PatchLoadedAssemblies();
            nob.Spawned(_manager, ownerConnection);
            Spawned.Add(nob);
            foreach (NetworkBehaviour behaviour in nob.Behaviours) behaviour.OnStartServer();
            foreach (NetworkConnection connection in Clients.Values)
                if (connection.Scenes.Contains(nob.gameObject.scene)) _manager.SceneManager.AddObserver(nob, connection);
        }

        public void Despawn(GameObject go) => Despawn(go.GetComponent<NetworkObject>());

        /// <summary>Despawns an object: observers are lost, the client and server sides stop; an
        /// instantiated object is destroyed, a scene object disabled.</summary>
        public void Despawn(NetworkObject nob)
        {
            if (!nob.IsSpawned) return;
            Stop(nob);
            if (nob.IsSceneObject) nob.gameObject.SetActive(false);
            else UnityEngine.Object.Destroy(nob.gameObject);
        }

        // Also when a spawned object is destroyed.
        internal void Stop(NetworkObject nob)
        {
            foreach (NetworkConnection connection in new List<NetworkConnection>(nob.Observers))
                _manager.SceneManager.RemoveObserver(nob, connection, true);
            foreach (NetworkBehaviour behaviour in nob.Behaviours) behaviour.OnStopServer();
            Spawned.Remove(nob);
            nob.Despawned();
        }

        public void RegisterBroadcast<T>(Action<NetworkConnection, T, Channel> handler, bool requireAuthentication = true)
            where T : struct, IBroadcast
        {
            if (!_broadcastHandlers.TryGetValue(typeof(T), out List<Delegate> handlers))
                _broadcastHandlers[typeof(T)] = handlers = new List<Delegate>();
            handlers.Add(handler);
        }

        public void UnregisterBroadcast<T>(Action<NetworkConnection, T, Channel> handler) where T : struct, IBroadcast
        {
            if (_broadcastHandlers.TryGetValue(typeof(T), out List<Delegate> handlers)) handlers.Remove(handler);
        }

        internal void ReceiveBroadcast<T>(NetworkConnection connection, T message, Channel channel)
        {
            if (!connection.IsActive || !_broadcastHandlers.TryGetValue(typeof(T), out List<Delegate> handlers)) return;
            foreach (Delegate handler in handlers.ToArray()) ((Action<NetworkConnection, T, Channel>)handler)(connection, message, channel);
        }

        // The local client's connection reached the server: it is active, authenticated and in
        // the boot scene (the NetworkManager's), so it observes the objects there.
        internal void Connected(NetworkConnection connection)
        {
            connection.IsActive = true;
            Clients.Add(connection.ClientId, connection);
            OnRemoteConnectionState?.Invoke(connection, new RemoteConnectionStateArgs(RemoteConnectionState.Started));
        }

        internal void Authenticated(NetworkConnection connection)
        {
            _manager.SceneManager.AddConnectionToScene(connection, _manager.gameObject.scene);
            OnAuthenticationResult?.Invoke(connection, true);
        }

        internal void Disconnected(NetworkConnection connection)
        {
            connection.IsActive = false;
            Clients.Remove(connection.ClientId);
            OnRemoteConnectionState?.Invoke(connection, new RemoteConnectionStateArgs(RemoteConnectionState.Stopped));
            foreach (NetworkObject nob in Spawned.ToArray()) _manager.SceneManager.RemoveObserver(nob, connection, true);
            connection.Scenes.Clear();
        }
    }
}
