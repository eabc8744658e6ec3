/*
 * Bends a figure's spine toward a wrist goal when the shoulder alone cannot reach it. The
 * constructor builds a rig of OverrideTransform constraints, one per spine bone, all driven by one
 * source transform, and puts it first among the RigBuilder's layers. Each Tick solves the smallest
 * lean that brings the shoulder within reach, ramps and smooths toward it, and writes it to the
 * source. When the lean is inactive and has settled, Tick straightens the figure and switches the
 * layer off.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace Platform.View.Avatars
{
    /// <summary>
    /// Наклон корпуса навстречу цели запястья: ищется наименьший наклон
    /// позвоночника, при котором плечо достаёт до цели, и корпус плавно ведётся
    /// к нему через собственный слой рига.
    /// </summary>
    internal sealed class ReachLean
    {
        const float ReachShare = 0.9f;
        const float SmoothSeconds = 0.1f;
        const float MaxDegreesPerSecond = 100f;
        const float SolveStepDegrees = 1f;
        const float RestDegrees = 0.01f;

        readonly Transform _figure;
        readonly Transform _pivot;
        readonly Transform _shoulder;
        readonly Transform _source;
        readonly Rig _rig;
        readonly float _reach;
        readonly float _maxDegrees;

        float _degrees;
        float _velocity;
        float _ramp;

        public ReachLean(Transform figure, Transform[] spine, float[] shares, Transform shoulder,
            float armLength, float maxDegrees)
        {
            _figure = figure;
            // The first spine bone is the pivot the shoulder swings around, so spine must not be
            // empty, and shares must match it in length.
            _pivot = spine[0];
            _shoulder = shoulder;
            // Only 90% of the arm length counts as reach: a 0.6 m arm reaches 0.54 m.
            _reach = armLength * ReachShare;
            _maxDegrees = maxDegrees;

            _source = new GameObject("ReachLeanSource").transform;
            // Parented with no offset, so the source's local X axis is the figure's right, the
            // same axis SolveDegrees turns about.
            _source.SetParent(figure, false);
            _rig = BuildRig(spine, shares);
            // Слой наклона встаёт первым в списке слоёв RigBuilder'а.
            figure.GetComponent<RigBuilder>().layers.Insert(0, new RigLayer(_rig, true));
        }

        public float Degrees => _degrees;

        /// <summary>
        /// Наклон снят: вес слоя рига равен нулю.
        /// </summary>
        public bool IsResting => _rig.weight <= 0f;

        public void Tick(Vector3 wristGoal, bool active, float deltaTime, float speed)
        {
            var wanted = active ? SolveDegrees(wristGoal) : 0f;
            // The ramp moves at most 100° per second times speed; at speed 1 and 0.02 s that is 2°
            // per frame.
            _ramp = Mathf.MoveTowards(_ramp, wanted, MaxDegreesPerSecond * speed * deltaTime);
            // SmoothDamp then rounds off the ramp's corners, with a smoothing time of 0.1 s
            // divided by speed.
            _degrees = Mathf.SmoothDamp(_degrees, _ramp, ref _velocity,
                SmoothSeconds / speed, float.PositiveInfinity, deltaTime);

            // The figure straightens only once the ramp is at zero and the lean has decayed below
            // 0.01°, so it does not snap upright.
            if (!active && _ramp <= 0f && _degrees < RestDegrees)
            {
                StandStraight();
                return;
            }

            _source.localRotation = Quaternion.AngleAxis(_degrees, Vector3.right);
            _rig.weight = 1f;
        }

        /// <summary>
        /// Сбросить наклон и выключить слой рига.
        /// </summary>
        void StandStraight()
        {
            _degrees = 0f;
            _velocity = 0f;
            _ramp = 0f;
            _source.localRotation = Quaternion.identity;
            _rig.weight = 0f;
        }

        /// <summary>
        /// Наименьший наклон с шагом в градус, при котором плечо, повёрнутое вокруг
        /// опоры позвоночника, оказывается не дальше досягаемости от цели запястья;
        /// если такого нет — предельный наклон.
        /// </summary>
        float SolveDegrees(Vector3 wristGoal)
        {
            var axis = _figure.right;
            // Undoes the current lean so the search starts from the unbent shoulder; otherwise the
            // lean already applied would be counted twice.
            var relative = Quaternion.AngleAxis(-_degrees, axis)
                * (_shoulder.position - _pivot.position);

            // For a 30° limit it tries 0, 1 and so on up to 29, and returns 30 if none of them
            // reaches.
            for (var degrees = 0f; degrees < _maxDegrees; degrees += SolveStepDegrees)
            {
                var shoulder = _pivot.position + Quaternion.AngleAxis(degrees, axis) * relative;
                if (Vector3.Distance(shoulder, wristGoal) <= _reach)
                {
                    return degrees;
                }
            }

            return _maxDegrees;
        }

        Rig BuildRig(Transform[] spine, float[] shares)
        {
            var go = new GameObject("ReachLeanRig");
            go.transform.SetParent(_figure, false);
            var rig = go.AddComponent<Rig>();
            rig.weight = 0f;

            for (var i = 0; i < spine.Length; i++) {
                var lean = new GameObject("Lean_" + spine[i].name);
                lean.transform.SetParent(go.transform, false);
                var constraint = lean.AddComponent<OverrideTransform>();
                constraint.data.constrainedObject = spine[i];
                constraint.data.sourceObject = _source;
                // Pivot space with zero position weight lets each bone only rotate, blending in
                // its share of the source rotation.
                constraint.data.space = OverrideTransformData.Space.Pivot;
                constraint.data.positionWeight = 0f;
                constraint.data.rotationWeight = shares[i];
            }

            return rig;
        }
    }
}
