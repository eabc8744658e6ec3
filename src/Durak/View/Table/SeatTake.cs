/*
 * Drives one opponent's arm through taking cards from the deck. Add starts or extends a series;
 * the arm then reaches to the deck, gathers every card of the series, carries them, inserts them
 * at the fan and returns. Tick advances the phase machine and PlaceCards moves the held cards each
 * frame. Five parallel lists hold, per card, its view, fan target, starting pose, starting scale
 * and arrival progress, and they are always added to, removed from and cleared together. Cards
 * leave the hand through the release callback, which receives each card with its current target,
 * except when Cancel discards them.
 */
using System.Collections.Generic;
using Platform.View.Avatars;
using Platform.View.Cards;
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>Как берётся карта у колоды, в секундах — данные, подкручиваются на месте.</summary>
    [System.Serializable]
    public struct TakeTiming
    {
        [Tooltip("Пальцы приоткрыты у груди: отсюда рука начинает тянуться к колоде.")]
        [SerializeField] private float _hover;
        [Tooltip("Рука у колоды: карты идут в пальцы.")]
        [SerializeField] private float _reach;
        [Tooltip("Рука с картами вернулась к груди.")]
        [SerializeField] private float _carry;
        [Tooltip("Карты у веера: здесь они становятся его частью.")]
        [SerializeField] private float _insert;
        [Tooltip("Сколько секунд рука держит карты у колоды после последней взятой, прежде чем нести их.")]
        [SerializeField] private float _holdSeconds;

        /// <summary>
        /// Hover, Reach, Carry and Insert are passed as the wanted clip time of successive phases;
        /// HoldSeconds is a wait while gathering.
        /// </summary>
        public static TakeTiming Default => new()
        {
            _hover       = 0.20f,
            _reach       = 0.45f,
            _carry       = 0.85f,
            _insert      = 1.15f,
            _holdSeconds = 0.10f,
        };

        public float Hover       => _hover;
        public float Reach       => _reach;
        public float Carry       => _carry;
        public float Insert      => _insert;
        public float HoldSeconds => _holdSeconds;
    }

    /// <summary>
    /// Рука оппонента, которая сама берёт карты из колоды.
    ///
    /// Берёт серией: тянется к колоде один раз и переносит в пальцах все карты серии. Пока раздача
    /// не закрыта, рука не уходит с пустыми пальцами, а держит их у колоды.
    /// </summary>
    internal sealed class SeatTake
    {
        /// <summary>
        /// Reaching and Gathering both run at the deck; only Gathering closes the fingers and waits
        /// for Close.
        /// </summary>
        private enum Phase { Idle, Reaching, Gathering, Carrying, Inserting, Returning }

        private const float GripShare    = 0.40f;   // точка хвата — доля длины карты от основания
        private const float ArriveSeconds = 0.20f;   // за столько секунд карта переходит со своего места в пальцы
        private const float StackDegrees = 5f;       // веер карт в пальцах — каждая чуть повёрнута
        private const float StackLift    = 0.0006f;  // и подъём по нормали — каждая поверх предыдущей
        private const float StuckSeconds = 1.5f;     // дольше фаза клипа не ждёт

        private readonly SeatReach _arm;
        private readonly TakeTiming _timing;
        private readonly System.Action<CardView, CardTarget> _release;
        private Phase _phase = Phase.Idle;
        private float _phaseTime;
        /// <summary>
        /// Set by Close and cleared only when a new series begins; while it is set, a further card
        /// starts a new series instead of joining this one.
        /// </summary>
        private bool _closed;
        /// <summary>
        /// Overwritten by every Add, so the last card's length sets the grip offsets for the whole
        /// series.
        /// </summary>
        private float _cardLength;

        private readonly List<CardView> _cards = new List<CardView>(8);
        private readonly List<CardTarget> _targets = new List<CardTarget>(8);
        private readonly List<Pose> _from = new List<Pose>(8);
        private readonly List<float> _fromScale = new List<float>(8);
        private readonly List<float> _arrival = new List<float>(8);

        public SeatTake(SeatReach arm, TakeTiming timing, System.Action<CardView, CardTarget> release)
        {
            _arm = arm;
            _timing = timing;
            _release = release;
        }

        public bool IsBusy => _phase != Phase.Idle;
        public bool HasCards => _cards.Count > 0;

        /// <summary>Рука ещё у колоды и набирает серию — новая карта присоединяется к ней.</summary>
        public bool IsGathering => (_phase == Phase.Reaching || _phase == Phase.Gathering) && !_closed;

        public void Add(CardView view, CardTarget target, float cardLength)
        {
            // A card that cannot join first hands any cards still held to the release callback, so
            // an unfinished series lands at its targets before the arm starts over.
            if (!IsGathering)
            {
                ReleaseCards();
                Begin();
            }

            Transform carrier = view.transform;
            _cardLength = cardLength;
            _cards.Add(view);
            _targets.Add(target);
            // The pose and scale at the moment of adding mark the start of the card's path into
            // the fingers; only the x component of the scale is read.
            _from.Add(new Pose(carrier.position, carrier.rotation));
            _fromScale.Add(carrier.localScale.x);
            _arrival.Add(0f);
        }

        /// <summary>Карте в пальцах назначено новое место в веере.</summary>
        public bool Retarget(CardView view, CardTarget target)
        {
            int at = _cards.IndexOf(view);
            if (at < 0) return false;
            _targets[at] = target;
            return true;
        }

        /// <summary>Роздано всё, что рука могла взять, — карты у колоды ждать больше нечего.</summary>
        public void Close() => _closed = true;

        /// <summary>Рука сразу отпускает все карты и свободна.</summary>
        public void Yield()
        {
            ReleaseCards();
            Enter(Phase.Idle);
        }

        public void Cancel()
        {
            // Unlike Yield, Cancel drops the cards without calling the release callback, and it
            // resets the pinch and pose only of an arm that was moving.
            ClearCards();
            if (_phase != Phase.Idle)
            {
                _arm.SetPinch(0f);
                _arm.Relax();
            }
            Enter(Phase.Idle);
        }

        /// <summary>Карта больше не на столе — ей не тянуться.</summary>
        public void Forget(CardView view)
        {
            int at = _cards.IndexOf(view);
            // Removing the entry from all five lists keeps them aligned; the card is not released.
            if (at >= 0) RemoveAt(at);
        }

        public void Tick(float deltaTime)
        {
            // An arm whose figure was hidden mid-take never moves again, so it lets its cards go.
            if (IsBusy && !_arm.IsReady) { ReleaseCards(); Cancel(); return; }
            _phaseTime += deltaTime;
            switch (_phase)
            {
                case Phase.Reaching: case Phase.Gathering: RunAtDeck(); break;
                case Phase.Carrying:                       RunCarrying(); break;
                case Phase.Inserting:                      RunInserting(); break;
                case Phase.Returning:                      RunReturning(); break;
            }
        }

        public void PlaceCards(float deltaTime)
        {
            // пока рука тянется к колоде, карты лежат на своих местах
            bool eagerly = _phase != Phase.Reaching;
            for (int a = 0; a < _cards.Count; a++)
            {
                // Arrival moves from 0 to 1 over ArriveSeconds, gaining about 0.083 per frame at
                // 1/60 s, so about twelve frames; during Reaching it does not advance, and cards
                // added while gathering start moving at once.
                if (eagerly) _arrival[a] = Mathf.MoveTowards(_arrival[a], 1f, deltaTime / ArriveSeconds);

                PlaceCard(a);
            }
        }

        /// <summary>
        /// Карта плавно переходит со своего места в пальцы и принимает размер места в веере.
        /// </summary>
        private void PlaceCard(int index)
        {
            float eased = Mathf.SmoothStep(0f, 1f, _arrival[index]);
            Pose start  = _from[index];
            // At eased 0 the card sits exactly at its start pose, and PinchPose is not evaluated.
            Pose held   = eased > 0f ? PinchPose(index) : start;
            Transform carrier = _cards[index].transform;
            carrier.SetPositionAndRotation(
                Vector3.Lerp(start.position, held.position, eased),
                Quaternion.Slerp(start.rotation, held.rotation, eased));
            // Scale goes from the start scale to the target's Scale along the same eased curve.
            carrier.localScale = Vector3.one * Mathf.Lerp(_fromScale[index], _targets[index].Scale, eased);
        }

        // ── Фазы ─────────────────────────────────────────────────────────────────

        private void Begin()
        {
            _arm.Use(ReachClip.Take);
            // Only an idle arm jumps to Hover, so a series begun while the arm is returning starts
            // from the arm's current clip time.
            if (_phase == Phase.Idle) _arm.JumpTo(_timing.Hover);

            _closed = false;
            Enter(Phase.Reaching);
        }

        /// <summary>Рука у колоды: тянется к ней, затем собирает карты, пока раздача не закрыта.</summary>
        private void RunAtDeck()
        {
            // Every card was forgotten, so there is nothing to reach for and the arm heads back.
            if (_from.Count == 0)
            {
                Enter(Phase.Returning);
                return;
            }

            // The start position of the card added last stands in as the point the arm aims at.
            Vector3 deckPoint = _from[_from.Count - 1].position;
            bool gathering = _phase == Phase.Gathering;
            _arm.Drive(_timing.Reach, 1f, 1f);
            _arm.SetPinch(gathering ? 1f : 0f);           // пальцы плотно — до того они только лежат поверх колоды
            _arm.AimLeaning(deckPoint, deckPoint);

            // Reaching ends when the clip reaches the Reach time or after StuckSeconds; the
            // fingers close only from then on.
            if (!gathering && IsPhaseDone())
            {
                Enter(Phase.Gathering);
                return;
            }

            // In Gathering the arm waits here until Close, and further Adds join the same series
            // in the meantime.
            if (!gathering || !_closed) return;

            // даём последней карте доехать в пальцы
            if (_phaseTime < _timing.HoldSeconds) return;

            // _phaseTime was reset on entering Gathering, so the carry starts no sooner than
            // HoldSeconds (0.10 s by default) after gathering began.
            Enter(Phase.Carrying);
        }

        private void RunCarrying()
        {
            _arm.Drive(_timing.Carry, 1f, 0f);
            _arm.SetPinch(1f);
            if (IsPhaseDone()) Enter(Phase.Inserting);
        }

        /// <summary>Карты — к месту в веере.</summary>
        private void RunInserting()
        {
            _arm.Drive(_timing.Insert, 1f, 1f);
            _arm.SetPinch(1f);
            _arm.Aim(InsertPoint());
            if (IsPhaseDone())
            {
                // The cards are handed to the release callback once the insert time is reached or
                // StuckSeconds pass, and the arm then returns empty.
                ReleaseCards();
                Enter(Phase.Returning);
            }
        }

        private void RunReturning()
        {
            // Returning drives to the end of the clip, then snaps back to time 0 and relaxes
            // before going idle.
            _arm.Drive(_arm.ClipLengthNow, 1f, 0f);
            _arm.SetPinch(0f);
            if (!_arm.IsAtWantedTime) return;

            _arm.JumpTo(0f);
            _arm.Relax();
            Enter(Phase.Idle);
        }

        /// <summary>Рука дошла до нужного кадра клипа — или фаза тянется слишком долго.</summary>
        private bool IsPhaseDone()
            => _arm.IsAtWantedTime || _phaseTime >= StuckSeconds;

        /// <summary>Куда целится рука при внесении — в точку хвата на месте первой карты в веере.</summary>
        private Vector3 InsertPoint()
        {
            if (_cards.Count == 0) return _arm.GripPoint;

            Pose target = _targets[0].WorldPose();
            // With a card length of 0.09, the aim lies 0.036 along the first target's forward axis
            // from its position.
            return target.position + target.rotation * Vector3.forward * (_cardLength * GripShare);
        }

        /// <summary>
        /// Поза карты в пальцах: вдоль предплечья, лицом к стороне места в веере,
        /// каждая чуть повёрнута и приподнята над предыдущей, — чтобы стопка не была плоской.
        /// </summary>
        private Pose PinchPose(int index)
        {
            Vector3 point = _arm.GripPoint;
            Vector3 knuckles = _arm.PinchAxis;
            Vector3 face = _targets[index].WorldPose().rotation * Vector3.up;
            // Flips the pinch axis to the side of the target's face, so cards in the fingers face
            // the way they will lie in the fan.
            knuckles = Vector3.Dot(knuckles, face) < 0f ? -knuckles : knuckles;

            Vector3 palm = Vector3.ProjectOnPlane(point - _arm.Wrist.position, knuckles).normalized;     // вдоль предплечья
            // The tilts spread evenly around the middle card: three cards get −5, 0 and +5
            // degrees.
            float tilt = (index - (_cards.Count - 1) * 0.5f) * StackDegrees;
            Quaternion rotation = Quaternion.AngleAxis(tilt, knuckles) * Quaternion.LookRotation(palm, knuckles);
            // Each card also rises by index·StackLift along the pinch axis, so the third card sits
            // 0.0012 above the first.
            return new Pose(
                point + rotation * Vector3.forward * (_cardLength * GripShare) + knuckles * (index * StackLift),
                rotation);
        }

        private void ReleaseCards()
        {
            for (int a = 0; a < _cards.Count; a++)
                _release(_cards[a], _targets[a]);

            ClearCards();
        }

        private void ClearCards()
        {
            _cards.Clear();
            _targets.Clear();
            _from.Clear();
            _fromScale.Clear();
            _arrival.Clear();
        }

        private void RemoveAt(int index)
        {
            _cards.RemoveAt(index);
            _targets.RemoveAt(index);
            _from.RemoveAt(index);
            _fromScale.RemoveAt(index);
            _arrival.RemoveAt(index);
        }

        private void Enter(Phase phase)
        {
            _phase = phase;
            _phaseTime = 0f;
        }
    }
}
