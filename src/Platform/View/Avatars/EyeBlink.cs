/*
 * Makes a figure blink by swinging each upper eyelid bone along an arc around its eye centre
 * toward the lower lid and back. Awake checks the bones, computes every lid's open and closed
 * offsets once from the starting pose, and draws the first random wait. LateUpdate counts the wait
 * down, then runs a short close, hold and open timeline in which ApplyClosure overwrites the upper
 * lids' local positions. Calling Blink starts a blink at once and restarts the timeline from zero.
 */
using UnityEngine;

namespace Platform.View.Avatars
{
    /// <summary>
    /// Моргание: верхние веки едут по дуге вокруг центра глаза к нижним и
    /// обратно, паузы между морганиями случайны.
    /// </summary>
    public sealed class EyeBlink : MonoBehaviour
    {
        [SerializeField] Transform? _leftEye;
        [SerializeField] Transform? _rightEye;
        [SerializeField] LidPair[]? _leftLids;
        [SerializeField] LidPair[]? _rightLids;

        [Tooltip("Доля дуги от верхнего века к нижнему в закрытом глазу.")]
        [SerializeField, Range(0f, 1.2f)] float _closeArc = 0.8f;
        [Tooltip("Вынос века вперёд в закрытом глазу, метры: иначе оно уходит под глазное яблоко.")]
        [SerializeField, Min(0f)] float _forwardPush = 0.008f;
        [SerializeField, Min(0.01f)] float _closeSeconds = 0.023f;
        [SerializeField, Min(0f)] float _holdSeconds = 0.01f;
        [SerializeField, Min(0.01f)] float _openSeconds = 0.043f;
        [Tooltip("Наименьшая пауза между морганиями, секунды.")]
        [SerializeField, Min(0.1f)] float _minInterval = 2f;
        [Tooltip("Наибольшая пауза между морганиями, секунды.")]
        [SerializeField, Min(0.1f)] float _maxInterval = 6f;

        /// <summary>
        /// One entry per lid pair, with the left lids first and the right lids after them.
        /// </summary>
        LidPath[]? _paths;
        float _untilBlink;
        bool _blinking;
        float _blinkTime;

        public void Blink() {
            _blinking = true;
            _blinkTime = 0f;
        }

        void Awake() {
            if (!HasAllBones()) {
                Debug.LogError("EyeBlink: не заданы кости глаз или век — персонаж не моргает.", this);
                // Disabling the component keeps LateUpdate from running without paths.
                enabled = false;
                return;
            }

            PreparePaths();
            ScheduleNextBlink();
        }

        void LateUpdate() {
            if (!_blinking) {
                WaitForBlink(Time.deltaTime);
                return;
            }

            _blinkTime += Time.deltaTime;
            ApplyClosure(ClosureAt(_blinkTime));

            // By default the whole blink lasts 0.023 + 0.01 + 0.043 = 0.076 s. At that point
            // ClosureAt is back to zero, so the lids are left fully open.
            if (_blinkTime >= _closeSeconds + _holdSeconds + _openSeconds) {
                _blinking = false;
                ScheduleNextBlink();
            }
        }

        void WaitForBlink(float deltaTime) {
            _untilBlink -= deltaTime;
            if (_untilBlink <= 0f) {
                Blink();
            }
        }

        void ScheduleNextBlink() {
            // Each wait is drawn anew, between 2 and 6 seconds by default.
            _untilBlink = Random.Range(_minInterval, _maxInterval);
        }

        /// <summary>
        /// Доля закрытия в момент: плавно нарастает, держится и плавно спадает.
        /// </summary>
        float ClosureAt(float time) {
            if (time < _closeSeconds) {
                // Halfway through closing, at 0.0115 s by default, SmoothStep of 0.5 gives a
                // closure of 0.5.
                return Mathf.SmoothStep(0f, 1f, time / _closeSeconds);
            }

            var afterHold = time - _closeSeconds - _holdSeconds;
            if (afterHold <= 0f) {
                return 1f;
            }

            // Past the end of opening the ratio exceeds one and SmoothStep clamps it, so the
            // closure stays at zero.
            return Mathf.SmoothStep(1f, 0f, afterHold / _openSeconds);
        }

        void ApplyClosure(float closure) {
            for (var i = 0; i < _paths.Length; i++) {
                // Slerp turns the open offset into the closed one and blends their lengths, so the
                // lid moves on an arc rather than through the eye. At zero the bone is back at its
                // starting local position.
                _paths[i].Bone.localPosition = _paths[i].Center
                    + Vector3.Slerp(_paths[i].Open, _paths[i].Closed, closure);
            }
        }

        bool HasAllBones() {
            return _leftEye != null && _rightEye != null && HasBones(_leftLids) && HasBones(_rightLids);
        }

        static bool HasBones(LidPair[]? lids) {
            if (lids == null || lids.Length == 0) {
                return false;
            }

            foreach (var lid in lids) {
                if (lid.Upper == null || lid.Lower == null) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Дуги век считаются один раз, из исходной позы.
        /// </summary>
        void PreparePaths() {
            _paths = new LidPath[_leftLids.Length + _rightLids.Length];
            FillPaths(_leftLids, _leftEye, 0);
            FillPaths(_rightLids, _rightEye, _leftLids.Length);
        }

        void FillPaths(LidPair[] lids, Transform eye, int start) {
            for (var i = 0; i < lids.Length; i++) {
                _paths[start + i] = BuildPath(lids[i], eye);
            }
        }

        LidPath BuildPath(LidPair lid, Transform eye) {
            var eyeSpace = lid.Upper.parent;
            // Offsets are measured from the eye centre, expressed in the upper lid's parent space.
            var upper = lid.Upper.localPosition - eyeSpace.InverseTransformPoint(eye.position);
            var lower = lid.Lower.localPosition
                - eyeSpace.InverseTransformPoint(eye.position);

            // Дуга идёт вокруг правой оси фигуры от верхнего века к нижнему;
            // угол между ними берётся со знаком.
            var rightInEyeSpace = eyeSpace.InverseTransformDirection(transform.right);
            // Both offsets lose their part along the figure's right axis, so the angle is measured
            // in the plane the lid swings in.
            var upperInPlane = upper - Vector3.Project(upper, rightInEyeSpace);
            var lowerInPlane = lower - Vector3.Project(lower, rightInEyeSpace);
            // The signed angle in degrees from the upper lid to the lower one. For 50° and a close
            // arc of 0.8, the closed lid turns 40°.
            var angle = Vector3.SignedAngle(upperInPlane, lowerInPlane, rightInEyeSpace);

            // Вынос вперёд — вдоль оси фигуры, чтобы веко не ушло под глазное яблоко.
            var outward = eyeSpace.InverseTransformDirection(transform.forward) * _forwardPush;

            // Closed adds the forward push after the turn, so a closed lid sits slightly in front
            // of the arc.
            return new LidPath {
                Bone = lid.Upper,
                Center = eyeSpace.InverseTransformPoint(eye.position),
                Open = upper,
                Closed = Quaternion.AngleAxis(angle * _closeArc, rightInEyeSpace) * upper + outward,
            };
        }

        [System.Serializable]
        struct LidPair {
            public Transform Upper;
            public Transform Lower;
        }

        struct LidPath {
            public Transform Bone;
            public Vector3 Center;
            public Vector3 Open;
            public Vector3 Closed;
        }
    }
}
