/*
 * Says where a card should rest: either a fixed world pose, or a pose local to an anchor
 * Transform. An anchored pose is resolved to world space on each WorldPose call, so it follows the
 * anchor.
 */
using UnityEngine;

namespace Durak.View.Table
{
    public readonly struct CardTarget
    {
        /// <summary>
        /// Kept apart from Anchor, so whether a target is anchored is not decided by a null check.
        /// </summary>
        private readonly bool _isAnchored;

        private CardTarget(Transform anchor, bool isAnchored, Pose pose, float scale)
        {
            Anchor = anchor;
            _isAnchored = isAnchored;
            Pose = pose;
            Scale = scale;
        }

        public Transform Anchor { get; }
        public Pose Pose { get; }
        public float Scale { get; }

        public static CardTarget InWorld(Pose pose, float scale) =>
            new CardTarget(null, false, pose, scale);

        public static CardTarget OnAnchor(Transform anchor, Pose local, float scale) =>
            new CardTarget(anchor, true, local, scale);

        // Expresses a world pose in this target's space, on the same anchor if it has one.
        public CardTarget OnSameAnchor(Pose world, float scale)
        {
            if (!_isAnchored)
                return InWorld(world, scale);

            // Only the anchor's position and rotation are used, never its scale, so local offsets
            // are in world units. WorldPose applies the exact inverse.
            Quaternion inverse = Quaternion.Inverse(Anchor.rotation);

            return OnAnchor(
                Anchor,
                new Pose(inverse * (world.position - Anchor.position), inverse * world.rotation),
                scale);
        }

        public Pose WorldPose()
        {
            if (!_isAnchored)
                return Pose;

            Quaternion orientation = Anchor.rotation;

            return new Pose(
                Anchor.position + orientation * Pose.position,
                orientation * Pose.rotation);
        }

        /// <summary>
        /// Compares the stored poses, which are local for anchored targets. Two targets on one
        /// anchor therefore match even while the anchor moves.
        /// </summary>
        public bool IsSameAs(CardTarget other) =>
            _isAnchored == other._isAnchored
            && Anchor == other.Anchor
            && IsSame(Pose, other.Pose, Scale, other.Scale);

        public static bool IsSame(Pose a, Pose b, float scaleA, float scaleB) =>
            (a.position - b.position).sqrMagnitude < 1e-8f
            && Mathf.Abs(Quaternion.Dot(a.rotation, b.rotation)) > 0.999999f
            && Mathf.Abs(scaleA - scaleB) < 1e-5f;
    }
}
