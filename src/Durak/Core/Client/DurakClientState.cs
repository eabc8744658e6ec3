/*
 * Rebuilds one seat's view of a game by passing events, in arrival order, through Apply, which
 * routes each kind to a helper that updates shared counters and lists. Every seat's hand is a
 * count in a per-seat array. The viewer's own cards are also kept as a list, so draws by other
 * seats may arrive with no card, as DurakEventFilter.ForViewer produces them. Table pairs last
 * until a bout starts, is beaten off or is picked up. Events that break the counts, such as a draw
 * from an empty deck or playing more cards than a seat holds, throw instead of being absorbed.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Bouts;
using Durak.Core.Game;
using Platform.Cards;

namespace Durak.Core.Client
{
    /// <summary>
    /// What one seat can see of a game. Cards of other seats stay unknown;
    /// only their count is kept.
    /// </summary>
    public sealed class DurakClientState
    {
        /// <summary>
        /// Indexed by seat and sized to the player count at construction, so a seat outside
        /// 0..playerCount-1 throws on any access.
        /// </summary>
        private readonly int[] _handCounts;
        /// <summary>
        /// Holds only the viewer's own cards; other seats exist here solely as counts.
        /// </summary>
        private readonly List<Card> _hand = new List<Card>();
        /// <summary>
        /// Pairs are kept in the order their attack cards were laid, so a Defended event's Number
        /// indexes straight into this list.
        /// </summary>
        private readonly List<BoutPair> _table = new List<BoutPair>();
        /// <summary>
        /// Seats are listed in the order PlayerOut events arrived; a repeated event adds the seat
        /// again.
        /// </summary>
        private readonly List<int> _outSeats = new List<int>();

        /// <summary>
        /// deckCount is the stock size before any draw, and each CardDrawn lowers it by one.
        /// Attacker, Defender and Loser stay at -1 until the events that set them arrive.
        /// </summary>
        public DurakClientState(int viewer, int playerCount, int deckCount)
        {
            Viewer = viewer;
            _handCounts = new int[playerCount];
            DeckRemaining = deckCount;
        }

        public int Viewer { get; }
        public IReadOnlyList<Card> Hand => _hand;
        public IReadOnlyList<BoutPair> Table => _table;
        /// <summary>
        /// Null until BottomCardRevealed; nothing clears it later, so it still shows after the
        /// stock runs out.
        /// </summary>
        public Card? BottomCard { get; private set; }
        public int DeckRemaining { get; private set; }
        /// <summary>
        /// Grows by the number of cards in each BeatOff event; picked-up cards never count here.
        /// </summary>
        public int DiscardCount { get; private set; }

        public int HandCount(int seat) => _handCounts[seat];

        public int Attacker { get; private set; } = -1;
        public int Defender { get; private set; } = -1;
        /// <summary>
        /// Set by TakeDeclared and reset only when the next bout starts, so it stays true through
        /// PickedUp.
        /// </summary>
        public bool DefenderTook { get; private set; }
        public IReadOnlyList<int> OutSeats => _outSeats;
        public int Loser { get; private set; } = -1;
        public bool IsFinished { get; private set; }

        /// <summary>
        /// Kinds not handled here fall to ApplyOtherEvent, which throws for any kind it does not know
        /// either, so a new DurakEventType value needs a case in one of the two switches.
        /// </summary>
        public void Apply(DurakEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case DurakEventType.BottomCardRevealed:
                    // Only the event's first card is read.
                    BottomCard = gameEvent.Cards[0];
                    break;
                case DurakEventType.CardDrawn:
                    ApplyDraw(gameEvent);
                    break;
                case DurakEventType.BoutStarted:
                    StartBout(gameEvent.Seat, gameEvent.Target);
                    break;
                case DurakEventType.Attacked:
                case DurakEventType.ThrownIn:
                    // An opening attack and a throw-in change the view the same way: the cards
                    // leave the seat's hand and each one opens an unbeaten pair.
                    PlayAttackCards(gameEvent.Seat, gameEvent.Cards);
                    break;
                case DurakEventType.Defended:
                    ApplyDefense(gameEvent);
                    break;
                case DurakEventType.Transferred:
                    ApplyTransfer(gameEvent);
                    break;
                default:
                    ApplyOtherEvent(gameEvent);
                    break;
            }
        }

        private void ApplyOtherEvent(DurakEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                // Both kinds are accepted but leave the view unchanged.
                case DurakEventType.FirstAttackerChosen:
                case DurakEventType.Passed:
                    break;
                case DurakEventType.TakeDeclared:
                    DefenderTook = true;
                    break;
                case DurakEventType.BeatOff:
                    // The discard grows by the cards listed in the event, not by what the table
                    // holds.
                    DiscardCount += gameEvent.Cards.Count;
                    _table.Clear();
                    break;
                case DurakEventType.PickedUp:
                    // The cards go to the seat named in the event, raising its count by the number
                    // of cards; only the viewer also receives the cards themselves.
                    AddToHand(gameEvent.Seat, gameEvent.Cards);
                    _table.Clear();
                    break;
                case DurakEventType.PlayerOut:
                    _outSeats.Add(gameEvent.Seat);
                    break;
                case DurakEventType.GameEnded:
                    IsFinished = true;
                    Loser = gameEvent.Seat;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(gameEvent), gameEvent.Type, "Неизвестное событие партии.");
            }
        }

        /// <summary>
        /// Both checks run before any change, so a rejected draw leaves the view untouched. Another
        /// seat's draw needs no card, while the viewer's own draw must carry exactly one. Example:
        /// with 12 cards left, a hidden draw by seat 2 leaves 11, raises seat 2's count by one and
        /// leaves the hand list unchanged.
        /// </summary>
        private void ApplyDraw(DurakEvent gameEvent)
        {
            if (DeckRemaining == 0)
            {
                throw new InvalidOperationException($"Место {gameEvent.Seat} добирает из пустой колоды.");
            }
            if (gameEvent.Seat == Viewer && gameEvent.Cards.Count != 1)
            {
                throw new InvalidOperationException($"Место {Viewer} получило свой добор без карты.");
            }
            DeckRemaining--;
            _handCounts[gameEvent.Seat]++;
            if (gameEvent.Seat == Viewer)
            {
                _hand.Add(gameEvent.Cards[0]);
            }
        }

        private void StartBout(int attacker, int defender)
        {
            Attacker = attacker;
            Defender = defender;
            // Reset so that a take from the previous bout does not carry over.
            DefenderTook = false;
            // Anything still on the table from an earlier bout is dropped without being counted as
            // discarded.
            _table.Clear();
        }

        private void PlayAttackCards(int seat, IReadOnlyList<Card> cards)
        {
            RemoveFromHand(seat, cards);
            foreach (Card card in cards)
            {
                _table.Add(new BoutPair(card, null));
            }
        }

        private void ApplyDefense(DurakEvent gameEvent)
        {
            RemoveFromHand(gameEvent.Seat, gameEvent.Cards);
            // Number is the pair index on the table. Only Cards[0] is used as the beating card,
            // and no strength check is made here.
            int index = gameEvent.Number;
            _table[index] = new BoutPair(_table[index].Attack, gameEvent.Cards[0]);
        }

        private void ApplyTransfer(DurakEvent gameEvent)
        {
            // The transferring seat's cards join the existing pairs first. Then that seat becomes
            // the attacker and Target becomes the defender.
            PlayAttackCards(gameEvent.Seat, gameEvent.Cards);
            Attacker = gameEvent.Seat;
            Defender = gameEvent.Target;
        }

        private void AddToHand(int seat, IReadOnlyList<Card> cards)
        {
            _handCounts[seat] += cards.Count;
            if (seat == Viewer)
            {
                _hand.AddRange(cards);
            }
        }

        /// <summary>
        /// The count check covers every seat; the actual cards are looked up only for the viewer.
        /// The count drops before that lookup, so if one of the viewer's cards is missing, the
        /// exception leaves the lowered count and any cards already removed as they are.
        /// </summary>
        private void RemoveFromHand(int seat, IReadOnlyList<Card> cards)
        {
            if (_handCounts[seat] < cards.Count)
            {
                throw new InvalidOperationException($"У места {seat} нет {cards.Count} карт.");
            }
            _handCounts[seat] -= cards.Count;
            if (seat != Viewer)
            {
                return;
            }
            foreach (Card card in cards)
            {
                // Removes the first hand entry that equals the card.
                if (!_hand.Remove(card))
                {
                    throw new InvalidOperationException($"Карты {card} нет в руке места {Viewer}.");
                }
            }
        }
    }
}
