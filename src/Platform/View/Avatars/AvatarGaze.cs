/*
 * Steers a figure's eye and head aim targets toward a point in the world each frame, after
 * animation. LookAt and LookForward only record a wish. LateUpdate then eases the eye target
 * toward the wished point, or toward a rest point ahead of the head, copies it onto the head
 * target, and raises the head aim weight with the sideways angle to the point. While IsControlled
 * is set, both calls and the frame update do nothing, so the targets are left to whatever else
 * moves them.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace Platform.View.Avatars
{
    /// <summary>
    /// Куда смотрит аватар: глаза плавно переводятся на точку в мире, голова
    /// подключается тем сильнее, чем дальше точка в сторону.
    /// </summary>
    public sealed class AvatarGaze : MonoBehaviour
    {
        [Tooltip("Куда смотреть, когда ничего не происходит: направление взгляда персонажа.")]
        [SerializeField] float _restDistance = 2.0f;
        [Tooltip("Вес поворота головы, пока хватает глаз.")]
        [SerializeField] float _headWeightMin = 0.1f;
        [Tooltip("Вес поворота головы, когда глазами уже не дотянуться.")]
        [SerializeField] float _headWeightMax = 0.6f;
        [Tooltip("Угол, после которого голова включается в полную силу.")]
        [SerializeField] float _headTurnAngle = 35f;
        [Tooltip("Скорость перевода взгляда: меньше — плавнее.")]
        [SerializeField] float _followSpeed = 2.5f;
        [Tooltip("Скорость, с которой голова включается и выключается.")]
        [SerializeField] float _headWeightSpeed = 2f;

        [SerializeField] Transform _eyeLookTarget;
        [SerializeField] Transform _headLookTarget;
        [SerializeField] MultiAimConstraint _headAim;

        Vector3 _desiredPoint;
        bool _hasPoint;
        float _headWeight;

        public bool IsControlled { get; set; }

        /// <summary>Повернуть глаза на точку в мире; голова подтянется следом.</summary>
        public void LookAt(Vector3 worldPoint)
        {
            if (IsControlled)
            {
                return;
            }

            _desiredPoint = worldPoint;
            _hasPoint = true;
        }

        /// <summary>Вернуть взгляд вперед — в покое.</summary>
        public void LookForward()
        {
            if (IsControlled)
            {
                return;
            }

            _hasPoint = false;
        }

        void Start()
        {
            if (_eyeLookTarget != null)
            {
                _desiredPoint = _eyeLookTarget.position;
            }
        }

        void LateUpdate()
        {
            if (IsControlled || _eyeLookTarget == null)
            {
                return;
            }

            var target = _hasPoint ? _desiredPoint : GetRestPoint();

            // Each frame covers deltaTime times _followSpeed of the remaining gap. At 60 fps and
            // 2.5 that is about 4%, so the target slows as it closes in.
            _eyeLookTarget.position = Vector3.Lerp(
                _eyeLookTarget.position, target, Time.deltaTime * _followSpeed);
            if (_headLookTarget != null)
            {
                // The head target rides on the eased eye position, so the head never leads the
                // eyes.
                _headLookTarget.position = _eyeLookTarget.position;
            }

            ApplyHeadWeight(target);
        }

        /// <summary>Точка покоя: впереди головы на заданном расстоянии.</summary>
        Vector3 GetRestPoint()
        {
            var source = _headAim != null && _headAim.data.constrainedObject != null
                ? _headAim.data.constrainedObject
                : transform;
            // The offset uses the figure's forward, not the head's, so the rest point does not
            // swing when the head turns.
            return source.position + transform.forward * _restDistance;
        }

        /// <summary>
        /// Вес поворота головы растёт с углом до цели в горизонтальной плоскости:
        /// от наименьшего до наибольшего к углу полного включения.
        /// </summary>
        void ApplyHeadWeight(Vector3 target)
        {
            if (_headAim == null)
            {
                return;
            }

            var toTarget = target - transform.position;
            // Only the horizontal angle counts, so looking up or down alone does not raise the
            // head weight.
            toTarget.y = 0f;
            // With the point straight above or below the figure there is no angle, and the
            // previous weight is kept.
            if (toTarget.sqrMagnitude < 0.0001f)
            {
                return;
            }

            // For example, 17.5° with a 35° turn angle gives 0.5, and the weight goes halfway from
            // 0.1 to 0.6, which is 0.35. The Max keeps the divisor at one degree or more.
            var turn = Vector3.Angle(transform.forward, toTarget) / Mathf.Max(1f, _headTurnAngle);
            var blend = Mathf.Clamp01(turn);
            var desired = Mathf.Lerp(_headWeightMin, _headWeightMax, blend);

            // Вес головы меняется плавно.
            _headWeight = Mathf.Lerp(_headWeight, desired, Time.deltaTime * _headWeightSpeed);
            _headAim.weight = _headWeight;
        }
    }
}
