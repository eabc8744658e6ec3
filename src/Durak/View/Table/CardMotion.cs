/*
 * Gives a card's pose and scale at a flight progress from 0 to 1. Smoothstep eases position,
 * rotation and scale, and a parabolic hop lifts the card upward.
 */
using UnityEngine;

namespace Durak.View.Table
{
    public static class CardMotion
    {
        public const float FlightSeconds = 0.3f;

        public const float MaxArc = 0.12f;

        private const float ArcPerDistance = 0.3f;

        public static Pose At(Pose from, Pose to, float progress)
        {
            float t = Mathf.Clamp01(progress);
            float eased = Ease(t);
            // Hop height is distance times 0.3, capped at MaxArc. A 0.2 move peaks 0.06 high, and
            // anything from 0.4 up peaks at 0.12. The term 4·arc·t·(1−t) is zero at both ends and
            // highest at t = 0.5.
            float arc = Mathf.Min(MaxArc, Vector3.Distance(from.position, to.position) * ArcPerDistance);

            return new Pose(
                Vector3.Lerp(from.position, to.position, eased) + Vector3.up * (4f * arc * t * (1f - t)),
                Quaternion.Slerp(from.rotation, to.rotation, eased));
        }

        public static float ScaleAt(float from, float to, float progress) =>
            Mathf.Lerp(from, to, Ease(Mathf.Clamp01(progress)));

        private static float Ease(float t) => t * t * (3f - 2f * t);
    }
}
