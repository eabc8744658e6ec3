using UnityEngine;

namespace Platform.View.Avatars
{
    // Наклон взгляда, не привязанный к аватару: сложение в пределах вверх
    // и вниз и поворот вокруг поперечной оси.
    public static class LookPitch
    {
        public static float Add(float pitch, float delta, float upLimit,
            float downLimit)
        {
            // Negative pitch is up, positive is down; both limits are taken as absolute values, so
            // their sign in the inspector does not matter.
            return Mathf.Clamp(pitch + delta,
                -Mathf.Abs(upLimit), Mathf.Abs(downLimit));
        }

        public static Quaternion ToRotation(float pitch)
        {
            return Quaternion.Euler(pitch, 0f, 0f);
        }
    }
}
