/* Stand-in for the FishNet networking library: Multipass, which holds several transports; the
 * server starts on all of them and the client on the one chosen. */
using System.Collections.Generic;
using UnityEngine;

namespace FishNet.Transporting.Multipass
{
    public class Multipass : Transport
    {
        [SerializeField] private List<Transport> _transports = new List<Transport>();
        private int _clientIndex;

        public List<Transport> Transports => _transports;

        public void SetClientTransport(int index) { _clientIndex = index; }

        public bool StartConnection(bool server, int index) => StartConnection(server);
    }
}
