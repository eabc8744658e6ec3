/* Stand-in for the FishNet networking library: a client's connection as the server sees it. In
 * host mode the local client's ClientManager.Connection is the same object. */
using System.Collections.Generic;
using FishNet.Managing;
using UnityEngine.SceneManagement;

namespace FishNet.Connection
{
    public class NetworkConnection
    {
        // The owner of an object nobody owns.
        internal static readonly NetworkConnection Empty = new NetworkConnection(null, -1);

        private readonly NetworkManager _manager;
        internal readonly HashSet<Scene> Scenes = new HashSet<Scene>();

        internal NetworkConnection(NetworkManager manager, int clientId)
        {
            _manager = manager;
            ClientId = clientId;
        }

        public int ClientId { get; }
        public bool IsActive { get; internal set; }
        public bool IsLocalClient => _manager is object && _manager.ClientManager.Connection == this;
    }
}
