/*
 * Holds the angular limits of a card fan and derives the per-card step and the pivot drop that
 * keeps card edges visible.
 */
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>
    /// Угловой шаг и размах веера карт.
    /// </summary>
    public readonly struct FanSpread
    {
        public FanSpread(float maxStep, float maxSpread, float tilt = 0f, float minPivotDrop = 0f, float minReveal = 0f)
        {
            MaxStep       = maxStep;
            MaxSpread     = maxSpread;
            Tilt          = tilt;
            MinPivotDrop  = minPivotDrop;
            MinReveal     = minReveal;
        }

        public float MaxStep      { get; }
        public float MaxSpread    { get; }
        public float Tilt         { get; }
        public float MinPivotDrop { get; }
        public float MinReveal    { get; }

        /// <summary>
        /// The spread is shared over count−1 gaps and capped by MaxStep: with 10 and 40, six cards
        /// get 8 degrees; zero or one card divides by 1.
        /// </summary>
        public float StepFor(int count) => Mathf.Min(MaxStep, MaxSpread / Mathf.Max(count - 1, 1));

        /// <summary>Опускание центра, при котором край карты виден: веер раскрыт до угла step.</summary>
        public float PivotDropFor(float step, float reach)
        {
            // Solves MinReveal = sin(step)·(reach+drop): at 30° with MinReveal 0.02 and reach 0.03
            // the drop is 0.01, never below MinPivotDrop.
            if (MinReveal <= 0f || step <= 0f) return MinPivotDrop;
            return   Mathf.Max(MinPivotDrop, MinReveal / Mathf.Sin(step * Mathf.Deg2Rad) - reach);
        }
    }
}
