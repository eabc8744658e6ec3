/*
 * Handles pitch angles in degrees, positive downward as with a rotation about X, and converts
 * between a pitch, a rotation and a point to look at.
 */
using UnityEngine;

#nullable enable

namespace Platform.View.Avatars
{
    /// <summary>
    /// Наклон взгляда по высоте в градусах.
    /// </summary>
    public static class LookPitch
    {
        /// <summary>
        /// Прибавить наклон, не выходя за верхний и нижний пределы.
        /// </summary>
        public static float Add(float pitch, float delta, float upLimit, float downLimit)
        {
            // Limits are taken by magnitude: with up 60 and down 40, a pitch of 30 plus 20 clamps
            // to 40.
            return Mathf.Clamp(pitch + delta, -Mathf.Abs(upLimit), Mathf.Abs(downLimit));
        }

        public static Quaternion ToRotation(float pitch)
        {
            // Only X is rotated, so the result has no yaw or roll.
            return Quaternion.Euler(pitch, 0f, 0f);
        }

        /// <summary>
        /// Наклон взгляда из глаза в точку мира. Положительный наклон — взгляд вниз,
        /// как у поворота вокруг X.
        /// </summary>
        public static float Toward(Vector3 eye, Vector3 target)
        {
            // +Z после наклона — (0, -sin θ, cos θ): отсюда θ = asin(-y).
            return Mathf.Asin(-(target - eye).normalized.y) * Mathf.Rad2Deg;
        }
    }
}
