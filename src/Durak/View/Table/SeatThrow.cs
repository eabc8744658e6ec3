/*
 * Drives one opponent's arm through a throw. Begin starts gripping, and the arm aims at the first
 * card until it is close enough or time runs out. The cards are then moved into the palm and ride
 * with the wrist; at the release time of the clip they are handed to the release callback and the
 * arm returns. Tick advances the phases, and PlaceCards moves cards only while throwing. Cards and
 * targets are parallel lists filled by Add before Begin, and the pose lists are rebuilt from them
 * when the palm takes the cards.
 */
using System.Collections.Generic;
using Platform.View.Avatars;
using Platform.View.Cards;
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>Как и чем бросается карта, в секундах — данные, подкручиваются на месте.</summary>
    [System.Serializable]
    public struct ThrowTiming
    {
        [Tooltip("Пальцы приоткрыты, кисть у веера: отсюда рука начинает брать карту.")]
        [SerializeField] private float _hover;
        [Tooltip("Рука на пике и пальцы разжаты: карта уходит в полёт.")]
        [SerializeField] private float _release;
        [Tooltip("Сколько секунд рука может тянуться к карте, прежде чем карта сама придёт в пальцы.")]
        [SerializeField] private float _gripSeconds;

        /// <summary>
        /// Hover and Release are the wanted clip times of the gripping and throwing phases;
        /// GripSeconds caps how long gripping waits.
        /// </summary>
        public static ThrowTiming Default => new()
        {
            _hover       = 0.30f,
            _release     = 0.95f,
            _gripSeconds = 0.35f
        };

        public float Hover       => _hover;
        public float Release     => _release;
        public float GripSeconds => _gripSeconds;
    }

    /// <summary>
    /// Рука оппонента, бросающая карты: тянется к картам, берёт их в ладонь и на пике размаха
    /// отпускает — дальше карты летят сами.
    /// </summary>
    internal sealed class SeatThrow
    {
        /// <summary>
        /// Gripping and Throwing count as holding; Returning counts only as busy.
        /// </summary>
        private enum Phase { Idle, Gripping, Throwing, Returning }

        private const float GripReached = 0.025f;  // при такой ошибке прицела карта считается в пальцах
        private const float GripShare   = 0.40f;   // точка хвата — доля длины карты от основания, та же, что у рук стола
        private const float SettleSeconds = 0.15f; // за столько секунд карта допадает в ладонь

        private readonly SeatReach _arm;
        private readonly ThrowTiming _timing;
        private readonly System.Action<CardView, CardTarget> _release;
        private readonly List<CardView> _cards = new List<CardView>(4);     // карты броска — в порядке добавления
        private readonly List<CardTarget> _targets = new List<CardTarget>(4);
        private readonly List<Pose> _from = new List<Pose>(4);              // где каждую застал хват
        private readonly List<Pose> _onWrist = new List<Pose>(4);           // поза каждой относительно кисти
        private Phase _phase = Phase.Idle;
        private float _phaseTime;
        private float _settle;       // доля пути карт в ладонь
        /// <summary>
        /// Set by each Begin and read by GripPointOf.
        /// </summary>
        private float _cardLength;

        public SeatThrow(SeatReach arm, ThrowTiming timing, System.Action<CardView, CardTarget> release)
        {
            _arm = arm;
            _timing = timing;
            _release = release;
        }

        /// <summary>Рука тянется к картам или бросает их.</summary>
        public bool IsHolding => _phase == Phase.Gripping || _phase == Phase.Throwing;

        /// <summary>Занята ли: жестом, картами или возвратом.</summary>
        public bool IsBusy => _phase != Phase.Idle;

        /// <summary>Держит ли рука карты.</summary>
        public bool HasCards => _cards.Count > 0;

        /// <summary>Добавить карту в бросок вместе с её местом на столе.</summary>
        public void Add(CardView view, CardTarget target)
        {
            _cards.Add(view);
            _targets.Add(target);
        }

        /// <summary>
        /// Начать жест по добавленным картам.
        /// </summary>
        public void Begin(float cardLength)
        {
            _cardLength = cardLength;
            _arm.Use(ReachClip.Play);
            // Only an idle arm jumps to Hover; an arm that ReleaseNow sent to Returning keeps its
            // current clip time.
            if (_phase == Phase.Idle) _arm.JumpTo(_timing.Hover);

            Enter(Phase.Gripping);
        }

        /// <summary>Отпустить карты сейчас; занятая рука возвращается.</summary>
        public void ReleaseNow()
        {
            ReleaseCards();
            // An idle arm stays idle, so no return is played when nothing was thrown.
            if (_phase != Phase.Idle) Enter(Phase.Returning);
        }

        /// <summary>Рука сразу отпускает все карты и свободна.</summary>
        public void Yield()
        {
            ReleaseCards();
            Enter(Phase.Idle);
        }

        public void Cancel()
        {
            // Cancel discards the cards without the release callback, leaving them wherever they
            // are.
            _cards.Clear();
            _targets.Clear();
            _arm.SetPinch(0f);
            _arm.Relax();
            Enter(Phase.Idle);
        }

        public void Tick(float deltaTime)
        {
            // An arm whose figure was hidden mid-throw never moves again, so it lets its cards go.
            if (IsBusy && !_arm.IsReady) { ReleaseCards(); Cancel(); return; }
            _phaseTime += deltaTime;
            switch (_phase)
            {
                case Phase.Gripping: RunGripping(); break;
                case Phase.Throwing: RunThrowing(); break;
                case Phase.Returning: RunReturning(); break;
            }
        }

        private void RunGripping()
        {
            _arm.Drive(_timing.Hover, 1f, 1f);
            _arm.SetPinch(0f);                         // до захвата пальцы разжаты
            // Only the first card is aimed at; the rest follow it through the shared offset
            // applied in TakeCards.
            _arm.Aim(GripPointOf(_cards[0]));

            // The cards are taken when the grip error falls below 0.025 or once GripSeconds (0.35
            // by default) have passed, whichever comes first.
            if (_arm.GripError >= GripReached && _phaseTime < _timing.GripSeconds) return;

            TakeCards();
        }

        /// <summary>
        /// Фаза броска: карты в ладони едут с кистью; на пике размаха они отпускаются.
        /// </summary>
        private void RunThrowing()
        {
            // Throwing drives to the Release time with the fingers open; the cards are held by
            // PlaceCards, not by the pinch.
            _arm.Drive(_timing.Release, 1f, 0f);
            _arm.SetPinch(0f);
            _arm.Aim(_arm.GripPoint);

            if (!_arm.IsAtWantedTime) return;

            // At that time the cards go to the release callback with their table targets, and the
            // arm stops moving them.
            ReleaseCards();
            Enter(Phase.Returning);
        }

        private void RunReturning()
        {
            _arm.Drive(_arm.ClipLengthNow, 1f, 0f);
            _arm.SetPinch(0f);
            if (!_arm.IsAtWantedTime) return;

            _arm.JumpTo(0f);
            _arm.Relax();
            Enter(Phase.Idle);
        }

        /// <summary>
        /// Карты переходят в ладонь: запоминаются их позы и позы относительно кисти,
        /// сдвинутые так, чтобы точка хвата первой карты пришлась на пальцы.
        /// </summary>
        private void TakeCards()
        {
            Transform wrist = _arm.Wrist;
            // One shared offset moves every card by the distance from the first card's grip point
            // to the arm's grip point, so the group keeps its layout.
            Vector3 toWrist = _arm.GripPoint - GripPointOf(_cards[0]);
            Quaternion invWrist = Quaternion.Inverse(wrist.rotation);

            _from.Clear();
            _onWrist.Clear();
            for (int a = 0; a < _cards.Count; a++)
            {
                Transform transform = _cards[a].transform;
                _from.Add(new Pose(transform.position, transform.rotation));
                // Stored in wrist space: the offset from the wrist and the rotation, each turned
                // by the inverse of the wrist's rotation.
                _onWrist.Add(new Pose(
                    invWrist * (transform.position + toWrist - wrist.position),
                    invWrist * transform.rotation));
            }

            // Settle restarts at 0 so that each throw eases into the palm anew.
            _settle = 0f;
            Enter(Phase.Throwing);
        }

        /// <summary>
        /// В фазе броска карты плавно доезжают в ладонь и дальше едут вместе с кистью.
        /// </summary>
        public void PlaceCards(float deltaTime)
        {
            if (_phase != Phase.Throwing) return;

            // Settling takes SettleSeconds, about nine frames at 1/60 s.
            _settle = Mathf.MoveTowards(_settle, 1f, deltaTime / SettleSeconds);
            float eased = Mathf.SmoothStep(0f, 1f, _settle);
            for (int a = 0; a < _cards.Count; a++)
            {
                // The wrist pose is recomputed every frame, so once settled the cards follow the
                // wrist exactly.
                Pose wrist = WristPose(a);
                Vector3 position = Vector3.Lerp(_from[a].position, wrist.position, eased);
                Quaternion rotation = Quaternion.Slerp(_from[a].rotation, wrist.rotation, eased);
                _cards[a].transform.SetPositionAndRotation(position, rotation);
            }
        }

        private void ReleaseCards()
        {
            for (int a = 0; a < _cards.Count; a++)
                _release(_cards[a], _targets[a]);

            // Only cards and targets are cleared; the pose lists are rebuilt by the next
            // TakeCards.
            _cards.Clear();
            _targets.Clear();
        }

        /// <summary>Поза карты на ладони в данный момент.</summary>
        private Pose WristPose(int index)
        {
            Transform wrist = _arm.Wrist;
            return new Pose(
                wrist.position + wrist.rotation * _onWrist[index].position,
                wrist.rotation * _onWrist[index].rotation);
        }

        /// <summary>
        /// Точка хвата карты: на доле её длины от основания.
        /// </summary>
        private Vector3 GripPointOf(CardView view)
        {
            Transform transform = view.transform;
            // With a card length of 0.09, the grip point lies 0.036 along the card's forward axis
            // from its origin.
            return transform.position + transform.forward * (_cardLength * GripShare);
        }

        private void Enter(Phase phase)
        {
            _phase = phase;
            _phaseTime = 0f;
        }
    }
}
