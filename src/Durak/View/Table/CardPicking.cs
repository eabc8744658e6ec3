/*
 * Tests a screen point against a card's rectangle as seen on screen. The four corners come either
 * from a Transform or from a pose and scale. The camera projects them, the card is rejected if any
 * corner is not in front of the camera, and an edge-sign test on the resulting quad decides the
 * hit.
 */
using UnityEngine;

namespace Durak.View.Table
{
    public static class CardPicking
    {
        public static bool Contains(Vector2 a, Vector2 b, Vector2 c, Vector2 d, Vector2 point)
        {
            float e1 = Cross(b - a, point - a);
            float e2 = Cross(c - b, point - b);
            float e3 = Cross(d - c, point - c);
            float e4 = Cross(a - d, point - d);

            // The point is inside when no two edge cross products have opposite signs, which works
            // for either winding. A zero counts as neither sign, so points on an edge hit. For the
            // square (0,0),(1,0),(1,1),(0,1), the point (2,0.5) gives e1 = 0.5 and e2 = −1, so it
            // misses.
            bool hasNegative = e1 < 0 || e2 < 0 || e3 < 0 || e4 < 0;
            bool hasPositive = e1 > 0 || e2 > 0 || e3 > 0 || e4 > 0;

            return !(hasNegative && hasPositive);
        }

        // A card is hit when the point falls inside its outline on screen.
        public static bool HitsCard(Camera camera, Transform card, Vector3 halfSize, Vector2 screenPoint)
        {
            // Corners lie on the card's local y = 0 plane. TransformPoint applies the Transform's
            // own scale, so halfSize is in unscaled local units.
            Vector3 a = camera.WorldToScreenPoint(card.TransformPoint(new Vector3(-halfSize.x, 0f, -halfSize.z)));
            Vector3 b = camera.WorldToScreenPoint(card.TransformPoint(new Vector3(halfSize.x, 0f, -halfSize.z)));
            Vector3 c = camera.WorldToScreenPoint(card.TransformPoint(new Vector3(halfSize.x, 0f, halfSize.z)));
            Vector3 d = camera.WorldToScreenPoint(card.TransformPoint(new Vector3(-halfSize.x, 0f, halfSize.z)));

            return ContainsInFront(a, b, c, d, screenPoint);
        }

        public static bool HitsCard(
            Camera camera, Pose pose, float scale, Vector3 halfSize, Vector2 screenPoint) =>
            HitsCard(camera, pose.position, pose.rotation, scale, halfSize, screenPoint);

        private static bool HitsCard(
            Camera camera, Vector3 position, Quaternion rotation, float scale,
            Vector3 halfSize, Vector2 screenPoint)
        {
            // Builds the same corners as the Transform overload, but from pose values, with scale
            // applied by hand.
            Vector3 across = rotation * Vector3.right * (halfSize.x * scale);
            Vector3 down = rotation * Vector3.forward * (halfSize.z * scale);

            Vector3 a = camera.WorldToScreenPoint(position - across - down);
            Vector3 b = camera.WorldToScreenPoint(position + across - down);
            Vector3 c = camera.WorldToScreenPoint(position + across + down);
            Vector3 d = camera.WorldToScreenPoint(position - across + down);

            return ContainsInFront(a, b, c, d, screenPoint);
        }

        private static bool ContainsInFront(
            Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector2 point)
        {
            // A behind-camera point is mirrored rather than off-screen.
            if (a.z <= 0f || b.z <= 0f || c.z <= 0f || d.z <= 0f)
                return false;

            // The Vector3 corners narrow to Vector2 here, dropping depth.
            return Contains(a, b, c, d, point);
        }

        private static float Cross(Vector2 u, Vector2 v) => u.x * v.y - u.y * v.x;
    }
}
