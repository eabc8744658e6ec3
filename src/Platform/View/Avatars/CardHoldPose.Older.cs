/*
 * Drives the left-hand IK target between hold and view poses and fades the rig layer in and out.
 * Setting Mode copies the matching pose marker's local position and rotation onto the target once,
 * at assignment. Update then moves the rig weight toward 1 while a mode other than None is set and
 * HasCards is true, and toward 0 otherwise. FanAnchor gives code that places the fan the view
 * anchor in View mode and the hold anchor in any other mode. Pose copies and weight changes are
 * skipped unless all six references are assigned, and Awake logs an error once if they are not.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace Platform.View.Avatars
{
    // Переводит целевую кость левой кисти между двумя позами рига.
    //
    // Позы — метки в той же кости, что и цель: при смене режима цель берёт
    // их локальные позицию и поворот. Вес рига поднимается, пока в руке есть
    // карты и режим задан, и опускается без них.
    public sealed class CardHoldPose : MonoBehaviour
    {
        [Tooltip("За сколько секунд рука поднимается с картами и опускается без них.")]
        [SerializeField, Min(0.01f)] private float _raiseSeconds = .25f;

        [Tooltip("Слой рига, который ведёт левую кисть к цели.")]
        [SerializeField] private Rig _rig;

        [Tooltip("Цель рига для левой кисти.")]
        [SerializeField] private Transform _target;

        [Tooltip("Поза кисти «держит веер перед грудью» — метка в той же кости, что и цель.")]
        [SerializeField] private Transform _holdPose;

        [Tooltip("Поза кисти «поднял веер и смотрит» — метка в той же кости, что и цель.")]
        [SerializeField] private Transform _viewPose;

        [Tooltip("Опора веера в левой ладони: Z — лицом к хозяину, Y — куда раскрывается середина веера.")]
        [SerializeField] private Transform _fanAnchor;

        [Tooltip("Опора веера в режиме «смотрит»: оси те же, ближе к глазам — перед согнутыми пальцами.")]
        [SerializeField] private Transform _viewFanAnchor;

        private CardHoldMode _mode;

        public Transform FanAnchor => _mode == CardHoldMode.View
            ? _viewFanAnchor
            : _fanAnchor;

        public CardHoldMode Mode
        {
            get => _mode;
            set
            {
                _mode = value;
                // Assigning the same mode again copies the pose again, putting back any change
                // made to the target since.
                ApplyMode();
            }
        }

        public bool HasCards { get; set; }

        /// <summary>
        /// Either condition alone lowers the hand. Setting HasCards false keeps the mode, so the
        /// hand rises again in the same pose once cards return.
        /// </summary>
        private float TargetWeight =>
            _mode != CardHoldMode.None && HasCards ? 1f : 0f;

        private bool IsConfigured =>
            _rig != null && _target != null
                && _holdPose != null && _viewPose != null
                && _fanAnchor != null && _viewFanAnchor != null;

        private void Awake()
        {
            if (!IsConfigured)
                Debug.LogError("CardHoldPose: не заданы слой рига, цель, позы режимов "
                    + "или опоры веера — персонаж карты в руке не удержит.", this);
        }

        private void Update() => MoveWeight(Time.deltaTime);

        private void MoveWeight(float deltaTime)
        {
            if (!IsConfigured)
                return;

            // The step deltaTime / _raiseSeconds makes a full 0-to-1 change take _raiseSeconds at
            // any frame rate. With 0.25 s at 60 fps, each frame moves about 0.067. The Min
            // attribute keeps the divisor above zero.
            _rig.weight = Mathf.MoveTowards(_rig.weight, TargetWeight,
                deltaTime / _raiseSeconds);
        }

        private void ApplyMode()
        {
            if (!IsConfigured)
                return;

            var pose = PoseOf(_mode);
            // None maps to no pose, so the target keeps its last pose while the weight falls to 0.
            if (pose != null)
                _target.SetLocalPositionAndRotation(pose.localPosition,
                    pose.localRotation);
        }

        private Transform PoseOf(CardHoldMode mode)
        {
            switch (mode)
            {
                case CardHoldMode.Hold:
                    return _holdPose;
                case CardHoldMode.View:
                    return _viewPose;
                default:
                    return null;
            }
        }
    }
}
