/*
 * Turns mouse movement into seated looking. Horizontal motion rotates the body yaw node within
 * ±_yawLimit, and vertical motion tilts the pitch node within the up and down limits. Both rig
 * look targets are then placed _targetDistance ahead of the pitch node. It runs only while the
 * sibling AvatarGaze reports IsControlled, a mouse exists and no viewpoint tour is active, so the
 * two components never write the targets on the same frame. Cursor mode, the default, reads the
 * delta only while the cursor is locked. Button mode, set by UseButtonLook, reads it only while
 * the right button is held and otherwise eases yaw and pitch back to rest.
 */
using Platform.View.Viewpoints;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.InputSystem;

namespace Platform.View.Avatars
{
    // Голова аватара смотрит туда, куда сидящий водит мышью.
    //
    // Мышь поворачивает два узла:
    //   _bodyYaw (горизонталь)     — поворот корпуса в пределах _yawLimit;
    //   _cameraPitch (вертикаль)   — наклон взгляда в пределах вверх и вниз.
    // Точки взгляда глаз и головы ставятся перед _cameraPitch.
    //
    // Вес головы (_headAim.weight) растёт, пока зажата правая кнопка.
    // Без режима кнопки ввод читается только при захваченном курсоре.
    [RequireComponent(typeof(AvatarGaze))]
    public sealed class SeatLookInput : MonoBehaviour
    {
        /// <summary>
        /// Degrees per unit of mouse delta: a horizontal delta of 100 turns the body 8°.
        /// </summary>
        [SerializeField] private float _sensitivity = .08f;

        [Tooltip("На сколько градусов можно поднять взгляд.")]
        [SerializeField] private float _lookUpLimit = 45f;

        [Tooltip("На сколько градусов можно опустить взгляд: "
            + "с картами на столе нужно больше, чем вверх.")]
        [SerializeField] private float _lookDownLimit = 70f;

        [Tooltip("На сколько градусов вбок сидящий может развернуть корпус.")]
        [SerializeField] private float _yawLimit = 60f;

        [Tooltip("Как далеко перед глазами держится точка взгляда.")]
        [SerializeField] private float _targetDistance = 3f;

        [Tooltip("Вес поворота головы, пока хватает глаз.")]
        [SerializeField] private float _headWeightMin = .1f;

        [Tooltip("Вес поворота головы, когда её ведут правой кнопкой.")]
        [SerializeField] private float _headWeightMax = 1f;

        [Tooltip("Скорость, с которой голова подхватывает и отпускает поворот.")]
        [SerializeField] private float _headWeightSpeed = 4f;

        [Tooltip("Как быстро взгляд возвращается в покой, когда правую кнопку отпустили, — в режиме кнопки.")]
        [SerializeField] private float _returnSpeed = 6f;

        [SerializeField] private Transform _bodyYaw;
        [SerializeField] private Transform _cameraPitch;
        [SerializeField] private Transform _eyeLookTarget;
        [SerializeField] private Transform _headLookTarget;
        [SerializeField] private MultiAimConstraint _headAim;

        private AvatarGaze _gaze;
        private float _pitch;
        private float _yaw;
        /// <summary>
        /// This is this component's own copy of the head weight, separate from AvatarGaze's. After
        /// control changes hands, the blend starts from this value, not from the constraint's
        /// current weight.
        /// </summary>
        private float _headWeight;

        private bool _buttonLook;
        private float _restPitch;

        private void Awake() => _gaze = GetComponent<AvatarGaze>();

        // В режиме кнопки взгляд ведётся только при зажатой правой кнопке,
        // а отпущенной — возвращается в покой: прямо и с наклоном restPitch.
        public void UseButtonLook(float restPitch, bool snap = true)
        {
            // Without snap, only the rest pitch is stored. The view drifts there through
            // ReturnToRest in frames where Update runs with the right button up.
            _buttonLook = true;
            _restPitch = restPitch;

            if (!snap)
                return;

            // Snap writes the nodes and targets at once, even on a frame where Update would return
            // early.
            _yaw = 0f;
            _pitch = restPitch;
            ApplyRotations();
            MoveLookTargets();
        }

        public void UseCursorLook() => _buttonLook = false;

        private void Update()
        {
            if (_gaze == null || !_gaze.IsControlled
                || Mouse.current == null || ViewpointTour.IsActive)
                return;

            if (_buttonLook)
            {
                LookWhileButtonHeld();
                return;
            }

            if (Cursor.lockState != CursorLockMode.Locked)
                return;

            var delta = Mouse.current.delta.ReadValue();
            ApplyYaw(delta.x);
            ApplyPitch(delta.y);
            MoveLookTargets();
            // In cursor mode the right button does not gate looking, but it still raises the head
            // weight.
            ApplyHeadWeight(Mouse.current.rightButton.isPressed);
        }

        // ПКМ — взгляд мышью; отпустил — взгляд возвращается в покой.
        private void LookWhileButtonHeld()
        {
            var looking = Mouse.current.rightButton.isPressed;

            if (looking)
            {
                var delta = Mouse.current.delta.ReadValue();
                ApplyYaw(delta.x);
                ApplyPitch(delta.y);
            }
            else
            {
                ReturnToRest();
            }

            MoveLookTargets();
            ApplyHeadWeight(looking);
        }

        private void ReturnToRest()
        {
            // 1 − exp(−speed·dt) makes the decay independent of frame rate. With speed 6 at 60 fps
            // the step is about 0.095, and about 63% of the gap closes in 1/6 s.
            var step = 1f - Mathf.Exp(-_returnSpeed * Time.deltaTime);
            _yaw = Mathf.Lerp(_yaw, 0f, step);
            _pitch = Mathf.Lerp(_pitch, _restPitch, step);
            ApplyRotations();
        }

        private void ApplyRotations()
        {
            if (_bodyYaw != null)
                _bodyYaw.localRotation = Quaternion.Euler(0f, _yaw, 0f);
            if (_cameraPitch != null)
                _cameraPitch.localRotation = LookPitch.ToRotation(_pitch);
        }

        private void ApplyYaw(float deltaX)
        {
            if (_bodyYaw == null)
                return;

            // The yaw limit is symmetric, and the angle is clamped rather than wrapped.
            _yaw = Mathf.Clamp(_yaw + deltaX * _sensitivity, -_yawLimit, _yawLimit);
            _bodyYaw.localRotation = Quaternion.Euler(0f, _yaw, 0f);
        }

        private void ApplyPitch(float deltaY)
        {
            if (_cameraPitch == null)
                return;

            // The Y delta is negated so moving the mouse up makes pitch negative, which tilts
            // upward about X. Add then clamps to [−up, down], by default [−45, 70].
            _pitch = LookPitch.Add(_pitch, -deltaY * _sensitivity,
                _lookUpLimit, _lookDownLimit);
            _cameraPitch.localRotation = LookPitch.ToRotation(_pitch);
        }

        private void MoveLookTargets()
        {
            if (_cameraPitch == null)
                return;

            // The pitch node's rotated forward is used, so the targets sit straight along the
            // current view after yaw and pitch.
            var target = _cameraPitch.position + _cameraPitch.forward * _targetDistance;

            if (_eyeLookTarget != null)
                _eyeLookTarget.position = target;
            if (_headLookTarget != null)
                _headLookTarget.position = target;
        }

        private void ApplyHeadWeight(bool headHeld)
        {
            if (_headAim == null)
                return;

            // Unlike AvatarGaze, the weight here depends only on the button, not on the angle to
            // the target.
            var desired = headHeld ? _headWeightMax : _headWeightMin;
            _headWeight = Mathf.Lerp(_headWeight, desired,
                Time.deltaTime * _headWeightSpeed);
            _headAim.weight = _headWeight;
        }
    }
}
