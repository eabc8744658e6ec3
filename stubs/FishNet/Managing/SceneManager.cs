/* Stand-in for the FishNet networking library: the SceneManager's observer side. A connection
 * observes the spawned objects of the scenes it has been added to; gaining an observer calls
 * OnSpawnServer(conn) and starts the object on the local client at the next tick, losing one calls
 * OnDespawnServer(conn) and stops it there. */
using FishNet.Connection;
using FishNet.Object;
using UnityEngine.SceneManagement;

namespace FishNet.Managing.Scened
{
    public sealed class SceneManager
    {
        private readonly NetworkManager _manager;

        internal SceneManager(NetworkManager manager) { _manager = manager; }

        public void AddConnectionToScene(NetworkConnection conn, Scene scene)
        {
            if (!conn.IsActive || !conn.Scenes.Add(scene)) return;
            foreach (NetworkObject nob in _manager.ServerManager.Spawned.ToArray())
                if (nob.gameObject.scene == scene) AddObserver(nob, conn);
        }

        public void RemoveConnectionsFromScene(NetworkConnection[] conns, Scene scene)
        {
            foreach (NetworkConnection conn in conns)
            {
                if (!conn.Scenes.Remove(scene)) continue;
                foreach (NetworkObject nob in _manager.ServerManager.Spawned.ToArray())
                    if (nob.gameObject.scene == scene) RemoveObserver(nob, conn, false);
            }
        }

        internal void AddObserver(NetworkObject nob, NetworkConnection conn)
        {
            if (!nob.Observers.Add(conn)) return;
            if (conn.IsLocalClient) _manager.Send(nob.StartClient);
            foreach (NetworkBehaviour behaviour in nob.Behaviours) behaviour.OnSpawnServer(conn);
        }

        // now: the object or the connection is going away, so its client side stops at once.
        internal void RemoveObserver(NetworkObject nob, NetworkConnection conn, bool now)
        {
            if (!nob.Observers.Remove(conn)) return;
            foreach (NetworkBehaviour behaviour in nob.Behaviours) behaviour.OnDespawnServer(conn);
            if (!conn.IsLocalClient) return;
            if (now) nob.StopClient();
            else _manager.Send(nob.StopClient);
        }
    }
}
