using System;
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>
    /// The shared seating circle, pure: where a seat stands, where it looks, where a seated viewer
    /// looks from — no scene objects.
    /// </summary>
    public static class DurakTableLayout
    {
        public const int NoViewer = -1;

        /// <summary>
        /// The seat's angle in the table transform's local XZ plane; <paramref name="viewer"/> (or seat 0
        /// without one) is at -90°, the most-south place, and the others follow it around the circle.
        /// </summary>
        public static float SeatAngle(int seat, int viewer, int seatCount)
        {
            if (seatCount < 1 || seat < 0 || seat >= seatCount)
            {
                throw new ArgumentOutOfRangeException(nameof(seat), seat, $"За столом {seatCount} мест.");
            }
            if (viewer != NoViewer && (viewer < 0 || viewer >= seatCount))
            {
                throw new ArgumentOutOfRangeException(nameof(viewer), viewer, $"За столом {seatCount} мест.");
            }
            int reference = viewer == NoViewer ? 0 : viewer;
            // Adding seatCount before the modulo keeps the offset non-negative; with 4 seats, seat
            // 1 and viewer 3 give offset 2.
            int offset = (seat - reference + seatCount) % seatCount;
            // Each seat steps back by 360/seatCount degrees: with 4 seats the offsets 0,1,2,3 land
            // at -90, -180, -270 and -360 degrees.
            return -90 - offset * 360f / seatCount;
        }

        /// <summary>A seat's position on the circle of the given radius around the transform's origin, in local space.</summary>
        public static Vector3 OnCircle(int seat, int viewer, int seatCount, float radius)
        {
            float angle = SeatAngle(seat, viewer, seatCount) * Mathf.Deg2Rad;
            // At -90 degrees this gives (0, 0, -radius), the near side on -Z.
            return new Vector3(Mathf.Cos(angle) * radius, 0, Mathf.Sin(angle) * radius);
        }

        /// <summary>The heading of a body at the seat, in local space: level and facing the table center.</summary>
        public static Quaternion FacingCenter(int seat, int viewer, int seatCount)
            => Quaternion.LookRotation(-OnCircle(seat, viewer, seatCount, 1), Vector3.up);

        /// <summary>The seated-pose asset's placement at the seat, offset from the chair in the seat's heading.</summary>
        public static Pose SeatedPose(int seat, int viewer, int seatCount, float chairRadius, Vector3 offsetFromChair)
        {
            Quaternion rotation = FacingCenter(seat, viewer, seatCount);
            return new Pose(OnCircle(seat, viewer, seatCount, chairRadius) + rotation * offsetFromChair, rotation);
        }

        /// <summary>
        /// The seated player's view: from the eyes at <paramref name="eyeOffset"/> in the seated pose,
        /// aimed at the table top's height <paramref name="aimBeyondCenter"/> past the table center.
        /// </summary>
        public static Pose SeatedEyeView(Pose seated, Vector3 eyeOffset, float tableHeight, float aimBeyondCenter)
        {
            Vector3 eyes = seated.position + seated.rotation * eyeOffset;
            // The position flattened to the table plane gives the direction outward from the
            // center; the aim is pushed that far past the center, away from the viewer.
            Vector3 outward = new Vector3(seated.position.x, 0, seated.position.z).normalized;
            Vector3 aim = Vector3.up * tableHeight - outward * aimBeyondCenter;
            return new Pose(eyes, Quaternion.LookRotation(aim - eyes, Vector3.up));
        }

        /// <summary>
        /// A view from the seat's side at the given distance and eye height, aimed at the table top's
        /// height <paramref name="aimBeyondCenter"/> past the table center.
        /// </summary>
        public static Pose HeadView(Vector3 seatDirection, float distance, float eyeHeight, float tableHeight, float aimBeyondCenter)
        {
            Vector3 bearing = new Vector3(seatDirection.x, 0, seatDirection.z).normalized;
            Vector3 eyes = bearing * distance + Vector3.up * eyeHeight;
            Vector3 aim = Vector3.up * tableHeight - bearing * aimBeyondCenter;
            return new Pose(eyes, Quaternion.LookRotation(aim - eyes, Vector3.up));
        }
    }
}
