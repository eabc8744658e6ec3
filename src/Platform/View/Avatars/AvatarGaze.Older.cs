/*
 * Eases the avatar's eye-look target toward a point chosen by LookAt, or toward a rest point in
 * front of the avatar after LookForward, once per LateUpdate. It copies the eased position to the
 * head target and blends the head aim constraint's weight by how far the chosen point lies to the
 * side of the avatar's forward direction. LookAt and LookForward only record what to follow, and
 * LateUpdate does all the moving. While IsControlled is true, both setters and LateUpdate return
 * early, so another component can write the targets and the weight without this one overwriting
 * them.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace Platform.View.Avatars
{
    // Удерживает взгляд аватара в точке перед ним.
    //
    // Пока IsControlled, взглядом управляет другой компонент, и этот ничего не пишет.
    public sealed class AvatarGaze : MonoBehaviour
    {
        [Tooltip("Куда смотреть, когда ничего не происходит: направление взгляда персонажа.")]
        [SerializeField] private float _restDistance = 2f;

        [Tooltip("Вес поворота головы, пока хватает глаз.")]
        [SerializeField] private float _headWeightMin = .1f;

        [Tooltip("Вес поворота головы, когда глазами уже не дотянуться.")]
        [SerializeField] private float _headWeightMax = .6f;

        [Tooltip("Угол, после которого голова включается в полную силу.")]
        [SerializeField] private float _headTurnAngle = 35f;

        [Tooltip("Скорость перевода взгляда: меньше — плавнее.")]
        [SerializeField] private float _followSpeed = 2.5f;

        [Tooltip("Скорость, с которой голова включается и выключается.")]
        [SerializeField] private float _headWeightSpeed = 2f;

        [SerializeField] private Transform _eyeLookTarget;
        [SerializeField] private Transform _headLookTarget;
        [SerializeField] private MultiAimConstraint _headAim;

        private Vector3 _desiredPoint;
        private bool _hasPoint;
        private float _headWeight;

        public bool IsControlled { get; set; }

        public void LookAt(Vector3 worldPoint)
        {
            // Calls made while controlled are dropped, not queued, so the earlier point or rest
            // choice still holds when control ends.
            if (IsControlled) return;

            _desiredPoint = worldPoint;
            _hasPoint = true;
        }

        public void LookForward()
        {
            if (IsControlled) return;

            _hasPoint = false;
        }

        private void Start()
        {
            if (_eyeLookTarget != null)
                _desiredPoint = _eyeLookTarget.position;
        }

        private void LateUpdate()
        {
            if (IsControlled || _eyeLookTarget == null) return;

            var point = _hasPoint ? _desiredPoint : GetRestPoint();
            // Lerp by deltaTime times speed closes a fixed share of the remaining gap each frame:
            // at 60 fps with speed 2.5, about 4% per frame. If that product exceeds 1, Lerp clamps
            // it and the target snaps.
            _eyeLookTarget.position = Vector3.Lerp(_eyeLookTarget.position,
                point, Time.deltaTime * _followSpeed);

            if (_headLookTarget != null)
                _headLookTarget.position = _eyeLookTarget.position;

            // The weight is judged from the chosen point, not the eased one, so the head starts
            // turning as soon as a new point is picked.
            ApplyHeadWeight(point);
        }

        // Точка покоя — на _restDistance перед аватаром от кости, которую
        // поворачивает _headAim, а без неё — от самого аватара.
        private Vector3 GetRestPoint()
        {
            return (_headAim != null && _headAim.data.constrainedObject != null
                    ? _headAim.data.constrainedObject
                    : transform).position
                + transform.forward * _restDistance;
        }

        private void ApplyHeadWeight(Vector3 target)
        {
            if (_headAim == null)
                return;

            var toTarget = target - transform.position;
            // Height is dropped so only the sideways angle counts. A point straight ahead but high
            // or low keeps the minimum weight.
            toTarget.y = 0f;
            // A point almost directly above or below the avatar has no horizontal direction, so
            // the previous weight is kept.
            if (toTarget.sqrMagnitude < .0001f)
                return;

            var angle = Vector3.Angle(transform.forward, toTarget);
            // With _headTurnAngle 35, a point 17.5° aside gives blend 0.5 and desired weight 0.1 +
            // 0.5·0.5 = 0.35. At 35° or more it gives 0.6. Max(1, …) keeps the divisor positive.
            var blend = Mathf.Clamp01(angle / Mathf.Max(1f, _headTurnAngle));
            var desired = Mathf.Lerp(_headWeightMin, _headWeightMax, blend);

            _headWeight = Mathf.Lerp(_headWeight, desired,
                Time.deltaTime * _headWeightSpeed);

            _headAim.weight = _headWeight;
        }
    }
}
