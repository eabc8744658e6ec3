using System;
using System.Collections.Generic;
using Durak.Core.Bouts;
using Durak.Core.Game;
using Platform.Cards;

namespace Durak.Core.Client;

/// <summary>
/// Карточный стол дурака глазами одного игрока.
/// </summary>
/// <remarks>
/// Своя рука остается картами, но чужие руки — только числами.
/// Размер руки растет по событиям <see cref="DurakEventType.CardDrawn"/>.
/// Сыгранные карты вычитаются из руки;
/// для своей руки проверяется, что карта на ней была.
/// </remarks>
public sealed class DurakClientState
{
    private readonly int[] _handCounts;
    private readonly List<Card> _hand = new List<Card>();
    private readonly List<BoutPair> _table = new List<BoutPair>();
    private readonly List<int> _outSeats = new List<int>();

    /// <summary>Создает пустой стол.</summary>
    public DurakClientState(int viewer, int playerCount, int deckCount)
    {
        this.Viewer = viewer;
        _handCounts = new int[playerCount];
        // The deck count must be the size after any trump reveal and before dealing, because every
        // draw, the deal included, takes one from it.
        this.DeckRemaining = deckCount;
    }

    /// <summary>Место, чью руку можно видеть.</summary>
    public int Viewer { get; }

    /// <summary>Карты смотрящего.</summary>
    public IReadOnlyList<Card> Hand => _hand;

    /// <summary>Текущие пары поединка.</summary>
    public IReadOnlyList<BoutPair> Table => _table;

    /// <summary>Открытая нижняя карта или <see langword="null"/>, если она не открыта.</summary>
    public Card? BottomCard { get; private set; }

    /// <summary>Число карт в колоде по публичным событиям.</summary>
    public int DeckRemaining { get; private set; }

    /// <summary>Число карт в отбое.</summary>
    public int DiscardCount { get; private set; }

    /// <summary>Атакующий текущего поединка.</summary>
    public int Attacker { get; private set; } = -1;

    /// <summary>Защитник текущего поединка.</summary>
    public int Defender { get; private set; } = -1;

    /// <summary>Защитник объявил, что берет.</summary>
    public bool DefenderTook { get; private set; }

    /// <summary>Места в том порядке, в котором они вышли из игры.</summary>
    public IReadOnlyList<int> OutSeats => _outSeats;

    /// <summary>Проигравший или -1, пока игра не закончена.</summary>
    public int Loser { get; private set; } = -1;

    /// <summary>Игра завершена.</summary>
    public bool IsFinished { get; private set; }

    /// <summary>Открытое число карт у места.</summary>
    public int HandCount(int seat) => _handCounts[seat];

    /// <summary>Переносит одно событие партии в состояние стола. Порядок важен.</summary>
    public void Apply(DurakEvent gameEvent)
    {
        switch (gameEvent.Type)
        {
            case DurakEventType.BottomCardRevealed:
                this.BottomCard = gameEvent.Cards[0];
                break;

            case DurakEventType.CardDrawn:
                ApplyDraw(gameEvent);
                break;

            case DurakEventType.BoutStarted:
                StartBout(gameEvent.Seat, gameEvent.Target);
                break;

            case DurakEventType.Attacked:
            case DurakEventType.ThrownIn:
                // An attack and a throw-in add cards to the table in the same way, as unbeaten
                // pairs.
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

    /// <summary>Остальные события партии.</summary>
    private void ApplyOtherEvent(DurakEvent gameEvent)
    {
        switch (gameEvent.Type)
        {
            case DurakEventType.FirstAttackerChosen:
            case DurakEventType.Passed:
                break;

            case DurakEventType.TakeDeclared:
                // Set by TakeDeclared and cleared only when the next bout starts.
                this.DefenderTook = true;
                break;

            case DurakEventType.BeatOff:
                this.DiscardCount += gameEvent.Cards.Count;
                _table.Clear();
                break;

            case DurakEventType.PickedUp:
                AddToHand(gameEvent.Seat, gameEvent.Cards);
                _table.Clear();
                break;

            case DurakEventType.PlayerOut:
                _outSeats.Add(gameEvent.Seat);
                break;

            case DurakEventType.GameEnded:
                this.IsFinished = true;
                this.Loser = gameEvent.Seat;
                break;

            default:
                throw new ArgumentOutOfRangeException(
                    nameof(gameEvent), gameEvent.Type, "Неизвестное событие партии.");
        }
    }

    /// <summary>Добор: своя карта видна, у чужого места растет только число карт.</summary>
    private void ApplyDraw(DurakEvent gameEvent)
    {
        // Events arriving in the wrong order or with the wrong deck size are caught here instead
        // of giving a negative count.
        if (this.DeckRemaining == 0)
            throw new InvalidOperationException(
                $"Место {gameEvent.Seat} добирает из пустой колоды.");

        // Events about one's own draw must carry the card; other seats' draws may be hidden.
        if (gameEvent.Seat == this.Viewer && gameEvent.Cards.Count != 1)
            throw new InvalidOperationException(
                $"Место {this.Viewer} получило свой добор без карты.");

        this.DeckRemaining--;
        _handCounts[gameEvent.Seat]++;
        if (gameEvent.Seat == this.Viewer)
            _hand.Add(gameEvent.Cards[0]);
    }

    /// <summary>Объявляет атакующего и защитника нового поединка.</summary>
    private void StartBout(int attacker, int defender)
    {
        this.Attacker = attacker;
        this.Defender = defender;
        this.DefenderTook = false;
        _table.Clear();
    }

    /// <summary>Кладет карты атаки или подкинутые карты на стол.</summary>
    private void PlayAttackCards(int seat, IReadOnlyList<Card> cards)
    {
        RemoveFromHand(seat, cards);
        foreach (Card card in cards)
            _table.Add(new BoutPair(card, null));
    }

    /// <summary>Дополняет карту атаки картой защиты.</summary>
    private void ApplyDefense(DurakEvent gameEvent)
    {
        RemoveFromHand(gameEvent.Seat, gameEvent.Cards);
        // The pair index refers to the order in which attacks were placed on the table, which the
        // client keeps the same as the engine.
        int pairIndex = gameEvent.Number;
        _table[pairIndex] = new BoutPair(_table[pairIndex].Attack, gameEvent.Cards[0]);
    }

    /// <summary>Кладет карты перевода и меняет атакующего и защитника.</summary>
    private void ApplyTransfer(DurakEvent gameEvent)
    {
        // Transfer cards also go on the table as new attacks; the seat that transferred becomes
        // the attacker.
        PlayAttackCards(gameEvent.Seat, gameEvent.Cards);
        this.Attacker = gameEvent.Seat;
        this.Defender = gameEvent.Target;
    }

    /// <summary>Добавляет открытое число карт, а своему месту — и сами карты.</summary>
    private void AddToHand(int seat, IReadOnlyList<Card> cards)
    {
        _handCounts[seat] += cards.Count;
        if (seat == this.Viewer)
            _hand.AddRange(cards);
    }

    /// <summary>Убирает открытое число карт, а своему месту — и сами карты.</summary>
    private void RemoveFromHand(int seat, IReadOnlyList<Card> cards)
    {
        // Checks only the count for other seats; for the viewer each card is also checked.
        if (_handCounts[seat] < cards.Count)
            throw new InvalidOperationException(
                $"У места {seat} нет {cards.Count} карт.");

        _handCounts[seat] -= cards.Count;
        if (seat != this.Viewer)
            return;

        foreach (Card card in cards)
        {
            if (!_hand.Remove(card))
                throw new InvalidOperationException(
                    $"Карты {card} нет в руке места {this.Viewer}.");
        }
    }
}
