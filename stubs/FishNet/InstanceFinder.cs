/* Stand-in for the FishNet networking library: InstanceFinder, the way to the NetworkManager of
 * the process (the first one awake) and its managers; null when there is none. */
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Scened;
using FishNet.Managing.Server;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static NetworkManager NetworkManager => NetworkManager.Instances.Count > 0 ? NetworkManager.Instances[0] : null;
        public static ServerManager ServerManager => NetworkManager?.ServerManager;
        public static ClientManager ClientManager => NetworkManager?.ClientManager;
        public static SceneManager SceneManager => NetworkManager?.SceneManager;
    }
}
