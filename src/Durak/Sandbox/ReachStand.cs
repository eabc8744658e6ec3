/*
 * The reach stand: a seated figure with a fan of cards in its left hand, at a ReachTable of three
 * open attacks and a stockpile. Each frame the card or deck under the pointer (seen through the
 * main camera) aims the figure's SeatReach: the Play clip toward a hand card, the Take clip toward
 * the deck. A left click hands the card to a SeatThrow, which throws it onto the next open attack,
 * or the deck's top card to a SeatTake, which brings it into the fan. With PureClip on, a click
 * plays the whole clip with no IK instead. Cards move between places by CardFlights.
 */
using System.Collections.Generic;
using Durak.View.Table;
using Platform.Cards;
using Platform.View.Avatars;
using Platform.View.Cards;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Durak.Sandbox
{
    /// <summary>Стенд руки: персонаж тянется к карте под мышью, бросает её на стол или берёт из колоды.</summary>
    public sealed class ReachStand : MonoBehaviour
    {
        private static readonly Rank[] HandRanks = { Rank.Seven, Rank.Nine, Rank.Ten, Rank.Jack, Rank.King, Rank.Ace };
        private static readonly Vector3 CardHalfSize = new Vector3(DurakCardLayout.CardWidth / 2f, 0f, DurakCardLayout.CardLength / 2f);

        [SerializeField] private SeatReach _reach;
        [SerializeField] private EyeBlink _blink;
        [SerializeField] private CardPool _pool;
        [Tooltip("Камера, через которую мышь указывает на карты.")]
        [SerializeField] private Camera _camera;
        [Tooltip("Левая рука: веер карт раскрыт вокруг неё, лицом к глазам.")]
        [SerializeField] private Transform _hand;
        [Tooltip("Высота сукна над полом, в метрах.")]
        [SerializeField] private float _tableHeight = 0.75f;

        private readonly List<CardView> _held = new List<CardView>();
        private ReachTable _table;
        private CardFlights _flights;
        private SeatThrow _throw;
        private SeatTake _take;
        private bool _playingClip;
        private int _drawn;

        /// <summary>Клик играет клип целиком, без IK и без карт.</summary>
        public bool PureClip { get; set; }

        public string Status =>
            $"Клип {_reach.ClipTime:0.00} / {_reach.ClipLengthNow:0.00} с, ошибка хвата {_reach.GripError * 100f:0.0} см, наклон {_reach.LeanDegrees:0.0}°";

        /// <summary>Сбросить стол: карты снова розданы, рука свободна.</summary>
        public void ResetTable()
        {
            _throw.Cancel();
            _take.Cancel();
            _flights.Clear();
            _pool.ReturnAll();
            _held.Clear();
            _playingClip = false;
            Deal();
        }

        public void Blink() => _blink.Blink();

        private void Start()
        {
            // Start, not Awake: the pool fills and the arm builds its rig in their own Awake.
            _table = new ReachTable(_pool, _tableHeight, CardHalfSize);
            _flights = new CardFlights(_pool);
            _throw = new SeatThrow(_reach, ThrowTiming.Default, _flights.MoveTo);
            _take = new SeatTake(_reach, TakeTiming.Default, _flights.MoveTo);
            Deal();
        }

        private void Deal()
        {
            _table.Deal();
            for (int i = 0; i < HandRanks.Length; i++)
            {
                CardView card = _pool.Take();
                card.SetCard(HandRanks[i], Suit.Spades);
                _held.Add(card);
            }

            for (int i = 0; i < _held.Count; i++)
            {
                CardFlights.Place(_held[i], HeldTarget(i));
            }
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            _throw.Tick(deltaTime);
            _take.Tick(deltaTime);
            if (_playingClip)
            {
                PlayClip();
            }
            else if (!_throw.IsBusy && !_take.IsBusy)
            {
                Point(Mouse.current.position.ReadValue(), Mouse.current.leftButton.wasPressedThisFrame);
            }

            _throw.PlaceCards(deltaTime);
            _take.PlaceCards(deltaTime);
            _flights.Tick(deltaTime);
        }

        private void Point(Vector2 pointer, bool click)
        {
            CardView card = HeldUnder(pointer);
            if (card != null)
            {
                if (click)
                {
                    Throw(card);
                    return;
                }

                _reach.Use(ReachClip.Play);
                _reach.Drive(ThrowTiming.Default.Hover, 1f, 1f);
                _reach.Aim(card.transform.position);
            }
            else if (_table.HitsDeck(_camera, pointer))
            {
                if (click)
                {
                    Take();
                    return;
                }

                _reach.Use(ReachClip.Take);
                _reach.Drive(TakeTiming.Default.Reach, 1f, 1f);
                _reach.AimLeaning(_table.DeckTop, _table.DeckTop);
            }
            else
            {
                _reach.Relax();
            }
        }

        /// <summary>The topmost hand card under the pointer: later cards lie over earlier ones.</summary>
        private CardView HeldUnder(Vector2 pointer)
        {
            for (int i = _held.Count - 1; i >= 0; i--)
            {
                if (CardPicking.HitsCard(_camera, _held[i].transform, CardHalfSize, pointer))
                {
                    return _held[i];
                }
            }

            return null;
        }

        private void Throw(CardView card)
        {
            if (PureClip)
            {
                StartClip(ReachClip.Play);
                return;
            }

            if (!_table.HasOpenPair)
            {
                return;
            }

            _held.Remove(card);
            _flights.Cancel(card);
            _throw.Add(card, CardTarget.InWorld(_table.ReserveDefense(), _pool.CardScale));
            _throw.Begin(DurakCardLayout.CardLength);
            Refan();
        }

        private void Take()
        {
            if (PureClip)
            {
                StartClip(ReachClip.Take);
                return;
            }

            CardView card = _table.TakeTop();
            // The stockpile lies face down; the card shows its face once it is in the hand.
            card.SetCard((Rank)((int)Rank.Six + _drawn++ % 8), Suit.Diamonds);
            _held.Add(card);
            _take.Add(card, HeldTarget(_held.Count - 1), DurakCardLayout.CardLength);
            _take.Close();
            Refan();
        }

        /// <summary>Moves every hand card but one still in the arm to its place in the fan.</summary>
        private void Refan()
        {
            for (int i = 0; i < _held.Count; i++)
            {
                if (!_take.Retarget(_held[i], HeldTarget(i)))
                {
                    _flights.MoveTo(_held[i], HeldTarget(i));
                }
            }
        }

        private CardTarget HeldTarget(int index) => CardTarget.OnAnchor(_hand,
            DurakCardLayout.HeldCard(index, _held.Count, DurakCardLayout.CardLength, DurakCardLayout.OwnFan), _pool.CardScale);

        private void StartClip(ReachClip clip)
        {
            _reach.Use(clip);
            _reach.JumpTo(0f);
            _reach.Drive(_reach.ClipLengthNow, 1f, 0f);
            _playingClip = true;
        }

        private void PlayClip()
        {
            if (!_reach.IsAtWantedTime)
            {
                return;
            }

            _reach.Relax();
            _playingClip = false;
        }
    }
}
