/*
 * Converts between a yaw/pitch pair in degrees and a rotation with no roll, using Unity's Euler
 * convention, in which positive pitch looks down.
 */
using UnityEngine;

namespace Platform.View.Viewpoints
{
    /// <summary>
    /// Угол взгляда как пара чисел — рыскание и тангаж — и перевод в поворот и обратно.
    /// </summary>
    public static class ViewpointLook
    {
        public static Quaternion ToRotation(float yaw, float pitch) => Quaternion.Euler(pitch, yaw, 0f);

        public static void FromRotation(Quaternion rotation, out float yaw, out float pitch)
        {
            // Only the forward vector is used, so any roll in the rotation is lost. Forward
            // (0,0,1) gives yaw 0 and pitch 0, forward (1,0,0) gives yaw 90, and forward with y =
            // 0.5 gives pitch −30.
            Vector3 forward = rotation * Vector3.forward;
            yaw = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
            // The clamp keeps rounding just past ±1 from making Asin return NaN.
            pitch = -Mathf.Asin(Mathf.Clamp(forward.y, -1f, 1f)) * Mathf.Rad2Deg;
        }
    }
}
