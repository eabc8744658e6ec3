/*
 * Holds a reusable snapshot of one seat's options, which DurakGame.FillOptions rebuilds by calling
 * Reset and then AddCard for each card in hand. Cards and their play flags sit in two parallel
 * lists where the same index refers to the same card, so writes go only through AddCard or
 * CopyFrom to keep them aligned. IsSameAs and CopyFrom let a caller compare a fresh snapshot with
 * a stored one and keep it without allocating.
 */
using System.Collections.Generic;
using Platform.Cards;

namespace Durak.Core.Game;

/// <summary>
/// На что место способно сейчас: карты на руке и виды хода каждой в переиспользуемых списках.
/// </summary>
public sealed class DurakSeatOptions
{
    /// <summary>
    /// Parallel to _plays: entry i of each list describes the same card, in hand order.
    /// </summary>
    private readonly List<CardId> _cards = new List<CardId>();
    private readonly List<CardPlay> _plays = new List<CardPlay>();

    public bool IsRequired { get; private set; }

    /// <summary>
    /// Фаза для места: при обязательном ходе фаза партии, при праве подбросить —
    /// <see cref="GamePhase.ThrowIn"/>. Иначе <see cref="GamePhase.Idle"/>: карт в снимке нет.
    /// </summary>
    public GamePhase Phase { get; private set; }

    /// <summary>Действует только тогда, когда место обязано сходить в защиту.</summary>
    public bool CanTake { get; private set; }

    public bool CanPass { get; private set; }

    public int CardCount => _cards.Count;

    public CardId CardAt(int index) => _cards[index];

    public CardPlay PlayAt(int index) => _plays[index];

    /// <summary>Виды хода одной карты, пусто, когда её нет в снимке.</summary>
    public CardPlay PlaysOf(CardId card)
    {
        // Linear search that uses the first match.
        var index = _cards.IndexOf(card);
        return index >= 0 ? _plays[index] : CardPlay.None;
    }

    public void Reset(bool isRequired, GamePhase phase, bool canTake, bool canPass)
    {
        IsRequired = isRequired;
        Phase = phase;
        CanTake = canTake;
        CanPass = canPass;
        // Clearing keeps the lists' capacity, so refilling the same snapshot allocates nothing
        // once it has grown.
        _cards.Clear();
        _plays.Clear();
    }

    /// <summary>Карту, которую выложить нельзя, не добавляют.</summary>
    public void AddCard(CardId card, CardPlay plays)
    {
        if (plays == CardPlay.None)
            return;

        _cards.Add(card);
        _plays.Add(plays);
    }

    /// <summary>Совпадает ли снимок с другим по всем флагам, картам и видам хода.</summary>
    public bool IsSameAs(DurakSeatOptions other)
    {
        // The comparison is order-sensitive: the same cards in a different order count as
        // different.
        if (IsRequired != other.IsRequired || Phase != other.Phase || CanTake != other.CanTake
                || CanPass != other.CanPass || _cards.Count != other._cards.Count)
            return false;

        for (var index = 0; index < _cards.Count; index++)
        {
            if (_cards[index] != other._cards[index] || _plays[index] != other._plays[index])
                return false;
        }

        return true;
    }

    /// <summary>Копирует другой снимок в этот.</summary>
    public void CopyFrom(DurakSeatOptions other)
    {
        Reset(other.IsRequired, other.Phase, other.CanTake, other.CanPass);
        _cards.AddRange(other._cards);
        _plays.AddRange(other._plays);
    }
}
