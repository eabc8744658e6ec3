using UnityEngine;

namespace Platform.View.Avatars
{
    // Точка положения глаз, отвлечённая от кости головы и движка:
    // крепление, вынесенное вперёд вдоль направления взгляда.
    public static class EyePlacement
    {
        public static Vector3 Resolve(Vector3 mount, Vector3 viewDirection, float forward)
        {
            // viewDirection is normalised, so only its direction matters; a zero vector yields the
            // mount itself.
            return mount + viewDirection.normalized * forward;
        }
    }
}
