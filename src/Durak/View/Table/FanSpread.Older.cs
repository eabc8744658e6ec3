using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>
    /// A fanned row's parameters: the step between neighbours is <see cref="MaxStep"/>, tightened so
    /// the whole fan stays within <see cref="MaxSpread"/>.
    /// </summary>
    public readonly struct FanSpread
    {
        /// <param name="tilt">Degrees by which the fan leans from its bearing toward the viewer.</param>
        /// <param name="minPivotDrop">Floor for the pivot's drop below the slots; see <see cref="PivotDropFor"/>.</param>
        /// <param name="minReveal">Card height meant to stay visible above the neighbour; see <see cref="PivotDropFor"/>.</param>
        public FanSpread(float maxStep, float maxSpread, float tilt = 0, float minPivotDrop = 0, float minReveal = 0)
        {
            MaxStep = maxStep;
            MaxSpread = maxSpread;
            Tilt = tilt;
            MinPivotDrop = minPivotDrop;
            MinReveal = minReveal;
        }

        /// <summary>Degrees of lean toward the viewer.</summary>
        public float Tilt { get; }

        /// <summary>The least distance the pivot sinks below the slots.</summary>
        public float MinPivotDrop { get; }

        /// <summary>The card height meant to stay peeking above the neighbour.</summary>
        public float MinReveal { get; }

        public float MaxStep { get; }
        public float MaxSpread { get; }

        /// <summary>
        /// The divisor is at least 1, so one card or none never divides by zero; 5 cards with a
        /// spread of 40 and a max step of 12 give min(12, 10) = 10.
        /// </summary>
        public float StepFor(int count) => Mathf.Min(MaxStep, MaxSpread / Mathf.Max(count - 1, 1));

        /// <summary>
        /// How far a fan's pivot sinks below its slots: <c>MinReveal / sin(step) − reach</c>, never less
        /// than <see cref="MinPivotDrop"/>; just <see cref="MinPivotDrop"/> when there is no reveal or no step.
        /// </summary>
        public float PivotDropFor(float step, float reach)
        {
            if (MinReveal <= 0 || step <= 0)
            {
                return MinPivotDrop;
            }
            // The smaller the step, the further the pivot must drop for each card to show
            // MinReveal above its neighbour.
            return Mathf.Max(MinPivotDrop, MinReveal / Mathf.Sin(step * Mathf.Deg2Rad) - reach);
        }
    }
}
