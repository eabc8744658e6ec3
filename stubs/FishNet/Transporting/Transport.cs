/* Stand-in for the FishNet networking library: the transport base and the connection states and
 * their event args. A transport carries nothing between machines here: starting it starts the
 * server or the local client of the NetworkManager it sits with. */
using FishNet.Managing;
using UnityEngine;

namespace FishNet.Transporting
{
    public enum LocalConnectionState { Stopped, Starting, Started, Stopping }

    public enum RemoteConnectionState { Stopped, Started }

    public enum Channel { Reliable }

    public struct ServerConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
        public ServerConnectionStateArgs(LocalConnectionState connectionState) { ConnectionState = connectionState; }
    }

    public struct ClientConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
        public ClientConnectionStateArgs(LocalConnectionState connectionState) { ConnectionState = connectionState; }
    }

    public struct RemoteConnectionStateArgs
    {
        public RemoteConnectionState ConnectionState;
        public RemoteConnectionStateArgs(RemoteConnectionState connectionState) { ConnectionState = connectionState; }
    }

    public abstract class Transport : MonoBehaviour
    {
        // Kept only so the calls have somewhere to go; nothing is sent anywhere.
        [SerializeField] private ushort _port = 7770;
        [SerializeField] private string _clientAddress = "localhost";

        public virtual void SetPort(ushort port) { _port = port; }
        public virtual void SetClientAddress(string address) { _clientAddress = address; }

        /// <summary>true starts the server, false the local client (which connects to the server
        /// of this process at the next network tick, or stops again when there is none).</summary>
        public virtual bool StartConnection(bool server)
        {
            NetworkManager manager = GetComponentInParent<NetworkManager>();
            return server ? manager.ServerManager.StartConnection() : manager.ClientManager.StartConnection();
        }

        public virtual LocalConnectionState GetConnectionState(bool server)
        {
            NetworkManager manager = GetComponentInParent<NetworkManager>();
            return server ? manager.ServerManager.State : manager.ClientManager.State;
        }
    }
}
