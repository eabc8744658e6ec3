/*
 * Unity calls InitializeOnce when the runtime loads; its empty body does nothing there.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace FishNet.Serializing.Generated
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public static partial class GeneratedComparers___Internal
    {
        [RuntimeInitializeOnLoadMethod]
        private static void InitializeOnce()
        {
        }
    }
}
