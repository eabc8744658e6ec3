/*
 * Turns mouse movement into a seated avatar's look. Horizontal motion turns the body transform
 * within a side limit, and vertical motion pitches the camera transform. Eye and head aim targets
 * are then placed a fixed distance along the camera's forward. Update runs only while the gaze
 * component reports control, a mouse exists and no viewpoint tour is active. In cursor mode the
 * mouse is read only while the cursor is locked; in button mode it is read only while the right
 * button is held, and otherwise the view eases back to a rest pose. The head aim constraint's
 * weight blends up while the right button is held and down otherwise.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.InputSystem;

namespace Platform.View.Avatars {
    [RequireComponent(typeof(AvatarGaze))]
    public sealed class SeatLookInput : MonoBehaviour {
        /// <summary>
        /// Degrees per unit of mouse delta: a 100-unit horizontal move turns the body 8 degrees.
        /// </summary>
        [SerializeField] private float _sensitivity = 0.08f;

        [Tooltip("На сколько градусов можно поднять взгляд.")]
        [SerializeField] private float _lookUpLimit = 45f;

        [Tooltip("На сколько градусов можно опустить взгляд: с картами на столе нужно больше, чем вверх.")]
        [SerializeField] private float _lookDownLimit = 70f;

        [Tooltip("На сколько градусов вбок сидящий может развернуть корпус.")]
        [SerializeField] private float _yawLimit = 60f;

        [SerializeField] private Transform _bodyYaw;
        [SerializeField] private Transform _cameraPitch;

        [Tooltip("Как далеко перед глазами держится точка взгляда.")]
        [SerializeField] private float _targetDistance = 3f;

        [SerializeField] private Transform _eyeLookTarget;
        [SerializeField] private Transform _headLookTarget;

        [Tooltip("Вес поворота головы, пока хватает глаз.")]
        [SerializeField] private float _headWeightMin = 0.1f;

        [Tooltip("Вес поворота головы, когда её ведут правой кнопкой.")]
        [SerializeField] private float _headWeightMax = 1f;

        [Tooltip("Скорость, с которой голова подхватывает и отпускает поворот.")]
        [SerializeField] private float _headWeightSpeed = 4f;

        [SerializeField] private MultiAimConstraint _headAim;
        [Tooltip("Как быстро взгляд возвращается в покой, когда правую кнопку отпустили, — в режиме кнопки.")]
        [SerializeField] private float _returnSpeed = 6f;

        private AvatarGaze _gaze;
        private float _pitch;
        private float _yaw;
        private float _headWeight;
        /// <summary>
        /// Set by UseButtonLook and cleared by UseCursorLook; it is false until UseButtonLook is
        /// called.
        /// </summary>
        private bool _buttonLook;
        private float _restPitch;

        private void Awake() {
            _gaze = GetComponent<AvatarGaze>();
        }

        /// <summary>
        /// Switches to button mode and remembers the pitch that ReturnToRest eases back to; with
        /// snap, the view jumps there at once with yaw centred.
        /// </summary>
        public void UseButtonLook(float restPitch, bool snap = true) {
            _buttonLook = true;
            _restPitch = restPitch;
            if (snap) {
                SnapLook(restPitch);
            }
        }

        /// <summary>
        /// Writes both rotations and moves the targets in the same call, so body, camera and aim
        /// points agree before the next Update.
        /// </summary>
        public void SnapLook(float pitch) {
            _yaw = 0f;
            _pitch = pitch;
            ApplyRotations();
            MoveLookTargets();
        }

        public void UseCursorLook() {
            _buttonLook = false;
        }

        private void Update() {
            if (_gaze == null || !_gaze.IsControlled || Mouse.current is null
                || Viewpoints.ViewpointTour.IsActive) {
                return;
            }
            if (_buttonLook) {
                LookWhileButtonHeld();
                return;
            }
            if (Cursor.lockState != CursorLockMode.Locked) {
                return;
            }
            var delta = Mouse.current.delta.ReadValue();
            ApplyYaw(delta.x);
            ApplyPitch(delta.y);
            MoveLookTargets();
            ApplyHeadWeight(Mouse.current.rightButton.isPressed);
        }

        private void LookWhileButtonHeld() {
            bool held = Mouse.current.rightButton.isPressed;
            if (held) {
                var delta = Mouse.current.delta.ReadValue();
                ApplyYaw(delta.x);
                ApplyPitch(delta.y);
            }
            else {
                ReturnToRest();
            }
            MoveLookTargets();
            ApplyHeadWeight(held);
        }

        private void ReturnToRest() {
            // Easing that does not depend on frame rate: at speed 6 and 60 frames per second the
            // factor is about 0.095, so each frame closes roughly a tenth of the remaining gap.
            float factor = 1f - Mathf.Exp(-_returnSpeed * Time.deltaTime);
            _yaw = Mathf.Lerp(_yaw, 0f, factor);
            _pitch = Mathf.Lerp(_pitch, _restPitch, factor);
            ApplyRotations();
        }

        private void ApplyRotations() {
            if (_bodyYaw != null) {
                _bodyYaw.localRotation = Quaternion.Euler(0f, _yaw, 0f);
            }
            if (_cameraPitch != null) {
                _cameraPitch.localRotation = LookPitch.ToRotation(_pitch);
            }
        }

        private void ApplyYaw(float deltaX) {
            if (_bodyYaw == null) {
                return;
            }
            // Yaw stays within plus or minus _yawLimit of the seat's forward; with a limit of 60,
            // a body already at 55 degrees can turn only 5 more.
            _yaw = Mathf.Clamp(_yaw + deltaX * _sensitivity, -_yawLimit, _yawLimit);
            _bodyYaw.localRotation = Quaternion.Euler(0f, _yaw, 0f);
        }

        private void ApplyPitch(float deltaY) {
            if (_cameraPitch == null) {
                return;
            }
            // The vertical delta is negated before it is added, and the up and down limits are
            // passed separately so the view can go further down than up.
            _pitch = LookPitch.Add(_pitch, -deltaY * _sensitivity, _lookUpLimit, _lookDownLimit);
            _cameraPitch.localRotation = LookPitch.ToRotation(_pitch);
        }

        private void MoveLookTargets() {
            if (_cameraPitch == null) {
                return;
            }
            // The point lies _targetDistance along the camera's forward, so both targets follow
            // yaw and pitch together.
            Vector3 onSight = _cameraPitch.position + _cameraPitch.forward * _targetDistance;
            if (_eyeLookTarget != null) {
                _eyeLookTarget.position = onSight;
            }
            if (_headLookTarget != null) {
                _headLookTarget.position = onSight;
            }
        }

        private void ApplyHeadWeight(bool headHeld) {
            if (_headAim == null) {
                return;
            }
            float wanted = headHeld ? _headWeightMax : _headWeightMin;
            // Moves a fixed share of the gap each frame, about 6.7 percent at speed 4 and 60
            // frames per second; the weight starts from zero.
            _headWeight = Mathf.Lerp(_headWeight, wanted, Time.deltaTime * _headWeightSpeed);
            _headAim.weight = _headWeight;
        }
    }
}
