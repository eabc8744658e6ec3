using UnityEngine;

namespace Platform.View.Viewpoints
{
    /// <summary>
    /// Поворот камеры на ракурсе через рысканье и тангаж, в градусах.
    /// </summary>
    public static class ViewpointLook
    {
        /// <summary>Поворот камеры для рысканья и тангажа.</summary>
        public static Quaternion ToRotation(float yaw, float pitch)
        {
            return Quaternion.Euler(pitch, yaw, 0f);
        }

        /// <summary>
        /// Рысканье и тангаж взгляда, обратно к <see cref="ToRotation"/>. Вертикальная
        /// составляющая взгляда зажата в [-1, 1], где определён Asin.
        /// </summary>
        public static void FromRotation(Quaternion rotation, out float yaw, out float pitch)
        {
            Vector3 dir = rotation * Vector3.forward;
            // Forward (0,0,1) gives yaw 0 and (1,0,0) gives yaw 90. Roll is not kept.
            yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            // The sign matches Euler's x axis, where positive pitch looks down. Looking straight
            // up (y = 1) gives -90.
            pitch = -Mathf.Asin(Mathf.Clamp(dir.y, -1f, 1f)) * Mathf.Rad2Deg;
        }
    }
}
