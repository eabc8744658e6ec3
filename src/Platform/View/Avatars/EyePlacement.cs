/*
 * Places an eye node a fixed distance from its head mount along the view direction; for example,
 * 0.06 puts it 6 cm ahead.
 */
using UnityEngine;

#nullable enable

namespace Platform.View.Avatars
{
    /// <summary>
    /// Где стоит узел глаза: от крепления на голове вперёд по направлению взгляда.
    /// </summary>
    public static class EyePlacement
    {
        public static Vector3 Resolve(Vector3 mount, Vector3 viewDirection, float forward)
        {
            return mount + viewDirection.normalized * forward;
        }
    }
}
