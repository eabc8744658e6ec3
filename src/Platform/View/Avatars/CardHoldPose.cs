/*
 * Raises a figure's left hand to hold a fan of cards through a rig layer. Setting Mode snaps the
 * hand target to that mode's local pose. Update fades the layer weight toward one when a mode
 * other than None is chosen and HasCards is set, and toward zero otherwise. FanAnchor tells
 * callers where to seat the fan for the current mode. Nothing moves unless all six references are
 * assigned.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace Platform.View.Avatars
{
    /// <summary>
    /// Держит веер карт в левой кисти: плавно включает слой рига, пока есть
    /// карты и выбран режим, и ставит цель кисти в позу этого режима.
    /// </summary>
    public sealed class CardHoldPose : MonoBehaviour
    {
        [Tooltip("За сколько секунд рука поднимается с картами и опускается без них.")]
        [SerializeField, Min(0.01f)] float _raiseSeconds = 0.25f;
        [Tooltip("Слой рига, который ведёт левую кисть к цели.")]
        [SerializeField] Rig? _rig;
        [Tooltip("Цель рига для левой кисти.")]
        [SerializeField] Transform? _target;
        [Tooltip("Поза кисти «держит веер перед грудью» — метка в той же кости, что и цель.")]
        [SerializeField] Transform? _holdPose;
        [Tooltip("Поза кисти «поднял веер и смотрит» — метка в той же кости, что и цель.")]
        [SerializeField] Transform? _viewPose;
        [Tooltip("Опора веера в левой ладони: Z — лицом к хозяину, Y — куда раскрывается середина веера.")]
        [SerializeField] Transform? _fanAnchor;
        [Tooltip("Опора веера в режиме «смотрит»: оси те же, ближе к глазам — перед согнутыми пальцами.")]
        [SerializeField] Transform? _viewFanAnchor;

        CardHoldMode _mode;

        /// <summary>Опора веера для текущего режима.</summary>
        public Transform? FanAnchor => _mode == CardHoldMode.View ? _viewFanAnchor : _fanAnchor;

        public CardHoldMode Mode
        {
            get => _mode;
            set
            {
                _mode = value;
                ApplyMode();
            }
        }

        /// <summary>
        /// Changing HasCards only changes the weight target; the hand pose stays as Mode last set
        /// it.
        /// </summary>
        public bool HasCards { get; set; }

        float TargetWeight => _mode == CardHoldMode.None || !HasCards ? 0f : 1f;
        bool IsConfigured => _rig != null && _target != null && _holdPose != null &&
            _viewPose != null && _fanAnchor != null && _viewFanAnchor != null;

        void Awake()
        {
            if (!IsConfigured)
            {
                Debug.LogError("CardHoldPose: не заданы слой рига, цель, позы режимов или опоры веера — персонаж карты в руке не удержит.", this);
            }
        }

        void Update()
        {
            MoveWeight(Time.deltaTime);
        }

        void MoveWeight(float deltaTime)
        {
            if (!IsConfigured)
            {
                return;
            }

            // The weight changes by deltaTime / _raiseSeconds each frame. With 0.25 s it goes from
            // zero to one in a quarter second, whatever the frame rate.
            _rig!.weight = Mathf.MoveTowards(_rig.weight, TargetWeight, deltaTime / _raiseSeconds);
        }

        void ApplyMode()
        {
            if (!IsConfigured)
            {
                return;
            }

            // Mode None has no pose, so the target keeps its last pose while the layer fades out.
            var pose = PoseOf(_mode);
            if (pose != null)
            {
                // Copying local values works because the pose markers sit in the same bone as the
                // target.
                _target!.SetLocalPositionAndRotation(
                    pose.localPosition, pose.localRotation);
            }
        }

        Transform? PoseOf(CardHoldMode mode) => mode switch
        {
            CardHoldMode.Hold => _holdPose,
            CardHoldMode.View => _viewPose,
            _ => null,
        };
    }
}
