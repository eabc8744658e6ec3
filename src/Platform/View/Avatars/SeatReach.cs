/*
 * Drives the right arm of a seated avatar toward a point on the table. An animator layer plays one
 * of two reach clips, scrubbed by a normalized time parameter, while a two-bone IK rig built at
 * startup pulls the wrist so the grip point between the index and thumb tips lands on the aim. A
 * ReachLean object handles the spine, and the fingers are turned toward each other after
 * animation. Callers pick a clip with Use and set targets with Drive, Aim or AimLeaning and
 * SetPinch; Update then moves every value toward its target at rates scaled by Speed. If any bone,
 * spine setting or the animator layer is missing, Awake disables the component.
 */
using System;
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace Platform.View.Avatars {
    /// <summary>
    /// Makes this Update run before scripts at the default order of zero.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    [RequireComponent(typeof(Animator), typeof(RigBuilder))]
    public sealed class SeatReach : MonoBehaviour {
        private const string LayerName = "Reach";
        private const string PlayState = "Xod";
        private const string TakeState = "Vziat";
        private const float ClipFadeSeconds = 0.12f;
        /// <summary>
        /// Weights move 1/0.2 = 5 units per second at Speed 1, so a full fade from 0 to 1 takes 0.2
        /// seconds.
        /// </summary>
        private const float WeightFadeSeconds = 0.2f;
        private const float AimSmoothSeconds = 0.05f;
        /// <summary>
        /// Keeps the IK target within 97 percent of the measured arm length from the shoulder, for
        /// example 0.582 for an arm of 0.6.
        /// </summary>
        private const float MaxStretch = 0.97f;
        private const float PinchFadeSeconds = 0.15f;
        /// <summary>
        /// At full pinch, each fingertip is pulled 80 percent of the way toward the midpoint of the
        /// two tips.
        /// </summary>
        private const float PinchClosure = 0.8f;

        private static readonly int ReachTime = Animator.StringToHash("ReachTime");

        [Tooltip("Предельный наклон корпуса к столу, градусы.")]
        [SerializeField][Range(0f, 45f)] private float _maxLean = 35f;

        [Header("Правая рука")]
        [SerializeField] private Transform _shoulder;
        [SerializeField] private Transform _elbow;
        [SerializeField] private Transform _wrist;
        [SerializeField] private Transform _indexRoot;
        [SerializeField] private Transform _indexTip;
        [SerializeField] private Transform _thumbRoot;
        [SerializeField] private Transform _thumbTip;

        [Tooltip("Куда отводить локоть от плеча, в осях персонажа.")]
        [SerializeField] private Vector3 _elbowHint = new(0.25f, -0.3f, -0.1f);

        [Header("Наклон корпуса")]
        [Tooltip("Позвонки снизу вверх; последний — грудь, к ней привязана подсказка локтя.")]
        [SerializeField] private Transform[] _spine;

        /// <summary>
        /// Must have as many entries as _spine, or Awake disables the component.
        /// </summary>
        [Tooltip("Доля наклона каждого позвонка, в сумме 1: чем ниже позвонок, тем дальше уходит плечо.")]
        [SerializeField] private float[] _spineShares = new float[]{0.6f, 0.25f, 0.15f};

        public float Speed { get; set; } = 1f;

        /// <summary>
        /// _lean is created only when Awake's checks pass, so members that use _lean or _rig are
        /// meant for when this is true; a hidden figure gets no Update, so its arm is not ready.
        /// </summary>
        public bool IsReady => _lean != null && isActiveAndEnabled;
        public float LeanDegrees => _lean.Degrees;
        public Transform Wrist => _wrist;
        /// <summary>
        /// Unit vector pointing from the thumb tip to the index tip.
        /// </summary>
        public Vector3 PinchAxis => (_indexTip.position - _thumbTip.position).normalized;
        public Vector3 GripPoint => (_indexTip.position + _thumbTip.position) / 2f;
        public float ClipTime => _clipTime;
        public float ClipLengthNow => _clip == ReachClip.Take ? _takeLength : _playLength;
        /// <summary>
        /// True once the scrubbed clip time has reached the time last given to Drive.
        /// </summary>
        public bool IsAtWantedTime => Mathf.Approximately(_clipTime, _wantedTime);
        /// <summary>
        /// Distance between the current grip point and the aim point, showing how close the fingers
        /// have got.
        /// </summary>
        public float GripError => Vector3.Distance(GripPoint, _aim);

        private Animator _animator;
        private Rig _rig;
        private Transform _target;
        private ReachLean _lean;
        private int _layer;
        private float _armLength;
        private float _playLength;
        private float _takeLength;
        private ReachClip _clip;
        private float _clipTime;
        private float _wantedTime;
        private float _layerWeight;
        private float _wantedLayer;
        private float _wantedIk;
        private Vector3 _aim;
        private Vector3 _aimVelocity;
        private Vector3 _leanGoal;
        private bool _leaning;
        private float _pinch;
        private float _wantedPinch;

        /// <summary>
        /// Cross-fades the Reach layer only when the clip changes; _clip starts as Play, so a first
        /// Use(Play) causes no fade.
        /// </summary>
        public void Use(ReachClip clip) {
            if (clip == _clip) {
                return;
            }
            _clip = clip;
            _animator.CrossFadeInFixedTime(StateName(clip), ClipFadeSeconds, _layer);
        }

        /// <summary>
        /// Only records the targets; Advance moves toward them each frame.
        /// </summary>
        public void Drive(float clipTime, float layerWeight, float ikWeight) {
            _wantedTime = clipTime;
            _wantedLayer = layerWeight;
            _wantedIk = ikWeight;
        }

        /// <summary>
        /// Keeps the current clip time and fades the layer and IK weights to zero; once the layer
        /// weight reaches zero, Advance resets the time to zero.
        /// </summary>
        public void Relax() {
            Drive(_clipTime, 0f, 0f);
        }

        public void SetPinch(float pinch) {
            _wantedPinch = pinch;
        }

        /// <summary>
        /// Sets the clip time directly, without easing; Advance then moves it on toward the time
        /// given to Drive.
        /// </summary>
        public void JumpTo(float clipTime) {
            _clipTime = clipTime;
        }

        /// <summary>
        /// Stores the point the grip should reach and turns spine leaning off.
        /// </summary>
        public void Aim(Vector3 gripTarget) {
            _aim = gripTarget;
            _leaning = false;
        }

        /// <summary>
        /// Like Aim, but also lets the spine lean toward leanGoal while the wanted IK weight is
        /// above zero.
        /// </summary>
        public void AimLeaning(Vector3 gripTarget, Vector3 leanGoal) {
            _aim = gripTarget;
            _leanGoal = leanGoal;
            _leaning = true;
        }

        private void Awake() {
            _animator = GetComponent<Animator>();
            if (!HasAllParts()) {
                enabled = false;
                return;
            }
            // Arm length and clip lengths are read once here, from the pose and controller at
            // startup.
            MeasureArm();
            _target = new GameObject("RightReachTarget").transform;
            _target.SetParent(transform, false);
            _lean = new ReachLean(transform, _spine, _spineShares, _shoulder, _armLength, _maxLean);
            _rig = BuildArmRig();
            var builder = GetComponent<RigBuilder>();
            // The rig is added as a new RigLayer and the builder is rebuilt so the IK runs with
            // the animator; the Reach layer then starts at zero weight.
            builder.layers.Add(new RigLayer(_rig, true));
            builder.Build();
            _animator.SetLayerWeight(_layer, 0f);
        }

        private void Update() {
            Advance(Time.deltaTime);
        }

        private void Advance(float deltaTime) {
            // While all weights, the pinch and the lean are at rest, nothing is written, including
            // the animator parameters.
            if (IsResting()) {
                return;
            }
            MoveTarget(deltaTime);
            // Speed scales every rate; clip time advances by real seconds times Speed, so at Speed
            // 2 a 1.2-second clip plays through in 0.6 seconds.
            float step = deltaTime * Speed;
            _clipTime = Mathf.MoveTowards(_clipTime, _wantedTime, step);
            _layerWeight = Mathf.MoveTowards(_layerWeight, _wantedLayer, step / WeightFadeSeconds);
            _rig.weight = Mathf.MoveTowards(_rig.weight, _wantedIk, step / WeightFadeSeconds);
            _pinch = Mathf.MoveTowards(_pinch, _wantedPinch, step / PinchFadeSeconds);
            // Once the layer has faded out fully, the clip rewinds, so the next reach starts from
            // its beginning.
            _clipTime = _layerWeight <= 0f ? 0f : _clipTime;
            // The parameter is normalized: 0.6 seconds into a 1.2-second clip gives 0.5.
            _animator.SetFloat(ReachTime, _clipTime / ClipLengthNow);
            _animator.SetLayerWeight(_layer, _layerWeight);
            // The lean goal gets the same wrist-to-grip offset as the IK target; the flag is true
            // only after AimLeaning and while the wanted IK weight is above zero.
            _lean.Tick(_leanGoal + (_wrist.position - GripPoint), _leaning && _wantedIk > 0f,
                deltaTime, Speed);
        }

        private void LateUpdate() {
            // Runs after the animator and rig have posed the hand, so the finger turns are applied
            // on top of that pose.
            ClosePinch();
        }

        private bool IsResting() {
            return _layerWeight <= 0f && _wantedLayer <= 0f
                && _rig.weight <= 0f && _wantedIk <= 0f
                && _pinch <= 0f && _wantedPinch <= 0f && _lean.IsResting;
        }

        private void MoveTarget(float deltaTime) {
            if (_rig.weight <= 0f) {
                // With IK off, the target rests on the wrist and loses its velocity, so the next
                // reach starts from the hand with no leftover motion.
                _target.position = _wrist.position;
                _aimVelocity = Vector3.zero;
                return;
            }
            // The IK moves the wrist, so the aim is shifted by the wrist-to-grip offset; this
            // makes the grip point, not the wrist, land on the aim.
            Vector3 wanted = ClampToReach(_aim + (_wrist.position - GripPoint));
            // Smoothing time shrinks as Speed grows: 0.05 seconds at Speed 1, 0.025 at Speed 2.
            _target.position = Vector3.SmoothDamp(_target.position, wanted, ref _aimVelocity,
                AimSmoothSeconds / Speed, float.PositiveInfinity, deltaTime);
        }

        private Vector3 ClampToReach(Vector3 wanted) {
            Vector3 offset = wanted - _shoulder.position;
            return _shoulder.position + Vector3.ClampMagnitude(offset, _armLength * MaxStretch);
        }

        private void ClosePinch() {
            if (_pinch <= 0f) {
                return;
            }
            // The meeting point is taken once, before either finger turns, because turning the
            // index would move GripPoint for the thumb.
            Vector3 meet = GripPoint;
            TurnBoneTipToward(_indexRoot, _indexTip, meet);
            TurnBoneTipToward(_thumbRoot, _thumbTip, meet);
        }

        private void TurnBoneTipToward(Transform root, Transform tip, Vector3 meet) {
            Vector3 wanted = Vector3.Lerp(tip.position, meet, _pinch * PinchClosure);
            // Rotates the root by the world-space turn that carries its current tip direction onto
            // the direction to the wanted point.
            root.rotation = Quaternion.FromToRotation(tip.position - root.position, wanted - root.position)
                * root.rotation;
        }

        private Rig BuildArmRig() {
            var rigObject = new GameObject("RightReachRig");
            rigObject.transform.SetParent(transform, false);
            var rig = rigObject.AddComponent<Rig>();
            // Starts at zero so the arm follows animation until Drive asks for IK weight.
            rig.weight = 0f;
            var armObject = new GameObject("RightArmIK");
            armObject.transform.SetParent(rigObject.transform, false);
            var ik = armObject.AddComponent<TwoBoneIKConstraint>();
            ik.data.root = _shoulder;
            ik.data.mid = _elbow;
            ik.data.tip = _wrist;
            ik.data.target = _target;
            ik.data.hint = BuildHint();
            ik.data.targetPositionWeight = 1f;
            // Only the wrist position is driven; its rotation stays with the animation.
            ik.data.targetRotationWeight = 0f;
            ik.data.hintWeight = 1f;
            return rig;
        }

        private Transform BuildHint() {
            var hint = new GameObject("RightReachHint").transform;
            // Parented to the last spine bone so the elbow hint moves with the chest as the body
            // leans.
            hint.SetParent(_spine[_spine.Length - 1], false);
            // The offset is in character axes and is turned into world space using this
            // transform's rotation.
            hint.position = _shoulder.position + transform.TransformDirection(_elbowHint);
            return hint;
        }

        private void MeasureArm() {
            // Sum of the upper and lower arm segments in the startup pose, which is as far as a
            // straight arm could reach.
            _armLength = Vector3.Distance(_shoulder.position, _elbow.position)
                + Vector3.Distance(_elbow.position, _wrist.position);
            _playLength = ClipLength(StateName(ReachClip.Play));
            _takeLength = ClipLength(StateName(ReachClip.Take));
            _layer = _animator.GetLayerIndex(LayerName);
        }

        private bool HasAllParts() {
            bool bonesGiven = _shoulder && _elbow && _wrist && _indexRoot && _indexTip
                && _thumbRoot && _thumbTip;
            bool spineGiven = _spine != null && _spine.Length > 0 && _spineShares != null
                && _spineShares.Length == _spine.Length
                && Array.TrueForAll(_spine, bone => bone != null);
            // The controller must be assigned and must contain the Reach layer.
            bool layerGiven = _animator.runtimeAnimatorController && _animator.GetLayerIndex(LayerName) >= 0;
            if (!bonesGiven || !spineGiven || !layerGiven) {
                Debug.LogError($"SeatReach: не хватает костей руки ({bonesGiven}), позвонков ({spineGiven}) " +
                    $"или слоя «{LayerName}» в контроллере ({layerGiven}) — рука к столу тянуться не будет.", this);
            }
            return bonesGiven && spineGiven && layerGiven;
        }

        private float ClipLength(string clipName) {
            // Clips are looked up by state name, so each clip must share its state's name; a
            // missing clip turns the reach off, as a missing part does, and throws from Awake.
            foreach (AnimationClip clip in _animator.runtimeAnimatorController.animationClips) {
                if (clip.name == clipName) {
                    return clip.length;
                }
            }
            enabled = false;
            throw new MissingReferenceException("SeatReach: в контроллере нет клипа " + clipName + ".");
        }

        private static string StateName(ReachClip clip) {
            return clip == ReachClip.Take ? TakeState : PlayState;
        }
    }
}
