using System.Collections.Generic;
using Durak.Core.Bouts;
using Durak.Core.Rules;
using Platform.Cards;

namespace Durak.Core.Game;

/// <summary>
/// Вид для игрока, у которого движок просит решение.
/// </summary>
public readonly struct DurakTurn
{
    private readonly DurakGame _game;

    /// <summary>
    /// Holds a reference to the live game, so each property reads the current state, not a
    /// snapshot.
    /// </summary>
    public DurakTurn(DurakGame game, int seat)
    {
        _game = game;
        this.Seat = seat;
    }

    /// <summary>Место игрока.</summary>
    public int Seat { get; }

    /// <summary>Фаза, в которой ждется решение.</summary>
    public GamePhase Phase => _game.Phase;

    /// <summary>Карты игрока.</summary>
    public IReadOnlyList<Card> Hand => _game.HandOf(this.Seat);

    /// <summary>Текущие пары поединка.</summary>
    public IReadOnlyList<BoutPair> Pairs => _game.CurrentBout.Pairs;

    /// <summary>Лимит пар поединка.</summary>
    public int Limit => _game.CurrentBout.Limit;

    /// <summary>Защитник уже объявил, что берет.</summary>
    public bool DefenderTook => _game.CurrentBout.DefenderTook;

    /// <summary>Атакующий поединка.</summary>
    public int Attacker => _game.CurrentBout.Attacker;

    /// <summary>Защитник поединка.</summary>
    public int Defender => _game.CurrentBout.Defender;

    /// <summary>Козырь, если он есть.</summary>
    public Suit? Trump => _game.Trump;

    /// <summary>Правила партии.</summary>
    public DurakRules Rules => _game.Rules;

    /// <summary>Сколько карт осталось в колоде.</summary>
    public int DeckRemaining => _game.DeckRemaining;

    /// <summary>Число карт на руке, открытое всем игрокам.</summary>
    public int HandCount(int seat) => _game.HandOf(seat).Count;

    /// <summary>Проверяет решение до отправки.</summary>
    public bool IsAllowed(DurakDecision decision) => _game.IsLegal(this.Seat, decision);
}
