/*
 * Gives a decider a read-only view of the game from one seat; DurakGame.Advance passes it to
 * IDurakDecider.TryDecide. It stores only the game, the seat and the obligation flag, and every
 * other property reads the game live, so values follow the game as it moves on and the bout
 * properties need a current bout. IsAllowed lets a decider test a move against the same IsLegal
 * check that Apply enforces.
 */
using System.Collections.Generic;
using Durak.Core.Bouts;
using Durak.Core.Rules;
using Platform.Cards;

namespace Durak.Core.Game;

/// <summary>
/// Снимок решения для одного места: что оно видит и что можно сделать.
/// </summary>
public readonly struct DurakTurn
{
    private readonly DurakGame _game;

    /// <summary>
    /// Obligation is read from the game once, at construction, and stays fixed for this turn.
    /// </summary>
    public DurakTurn(DurakGame game, int seat) : this(game, seat, game.IsRequired(seat))
    {
    }

    /// <summary>Обязательность хода задаёт вызывающий.</summary>
    public DurakTurn(DurakGame game, int seat, bool isRequired)
    {
        _game = game;
        Seat = seat;
        IsRequired = isRequired;
    }

    public int Seat { get; }

    /// <summary>Число событий партии.</summary>
    public int Version => _game.Events.Count;

    /// <summary>
    /// Обязано ли место сходить.
    /// </summary>
    public bool IsRequired { get; }

    /// <summary>Фаза для места: фаза партии при обязательном ходе, иначе подбрасывание.</summary>
    public GamePhase Phase => IsRequired ? _game.Phase : GamePhase.ThrowIn;

    /// <summary>
    /// A live view of the seat's hand rather than a copy, so it changes as the game moves on.
    /// </summary>
    public IReadOnlyList<Card> Hand => _game.HandOf(Seat);

    public IReadOnlyList<BoutPair> Pairs => _game.CurrentBout!.Pairs;

    public int Limit => _game.CurrentBout!.Limit;

    public bool DefenderTook => _game.CurrentBout!.DefenderTook;

    public int Attacker => _game.CurrentBout!.Attacker;

    public int Defender => _game.CurrentBout!.Defender;

    public Suit? Trump => _game.Trump;

    public DurakRules Rules => _game.Rules;

    /// <summary>Карт в колоде.</summary>
    public int DeckRemaining => _game.DeckRemaining;

    /// <summary>
    /// Карт на руке места.
    /// </summary>
    public int HandCount(int seat) => _game.HandOf(seat).Count;

    public bool IsAllowed(DurakDecision decision) => _game.IsLegal(Seat, decision);
}
