/*
 * Treats the object's authored world pose as a pose relative to the table spot and re-applies it
 * through TableSpot.ToWorld. It does this on enable, on Start and on every TableSpot.Changed event
 * while enabled, and raises Moved only when the transform actually changes.
 */
using UnityEngine;

namespace Platform.View
{
    /// <summary>
    /// Держит объект на его позе относительно действующего места стола.
    /// </summary>
    public sealed class TableSpotFollower : MonoBehaviour
    {
        private Pose _localPose;

        /// <summary>Срабатывает, только когда поза действительно сдвинулась.</summary>
        public event System.Action Moved;

        private void Awake()
        {
            // Captured once in Awake, so moving the object later by hand is overwritten the next
            // time the spot changes.
            _localPose = new Pose(transform.position, transform.rotation);
        }

        private void OnEnable()
        {
            TableSpot.Changed += ApplySpot;
            ApplySpot();
        }

        private void Start()
        {
            // A second placement after every object's OnEnable has run; when nothing changed it
            // exits early and does not raise Moved.
            ApplySpot();
        }

        private void OnDisable()
        {
            TableSpot.Changed -= ApplySpot;
        }

        private void ApplySpot()
        {
            Pose world = TableSpot.ToWorld(_localPose);
            // Unity's Vector3 and Quaternion equality are approximate, so tiny float differences
            // count as no change and Moved does not fire.
            if (transform.position == world.position && transform.rotation == world.rotation)
            {
                return;
            }

            transform.SetPositionAndRotation(world.position, world.rotation);
            Moved?.Invoke();
        }
    }
}
