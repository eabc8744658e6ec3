/* Stand-in for the FishNet networking library: the WebSocket transport Bayou (address, port and
 * scheme only). */
using UnityEngine;

namespace FishNet.Transporting.Bayou
{
    public class Bayou : Transport
    {
        [SerializeField] private bool _useWss;

        public void SetUseWSS(bool useWss) { _useWss = useWss; }
    }
}
