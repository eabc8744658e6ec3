/*
 * Runs one game from the deal to the loser. Start copies the per-seat deciders, deals hands to
 * seats that have one, picks the first attacker and opens a bout; after that, each Advance call
 * asks at most one seat for a decision and applies it. Every decision passes IsLegal before Apply
 * routes it to a handler that moves cards between hands, the current Bout and the discard, sets
 * Phase and appends a DurakEvent. Phase decides who must act: Attack and Defense wait on the
 * bout's attacker or defender, and ThrowIn waits on the first thrower in order who has not passed
 * and still holds a card the bout accepts. When no such thrower is left the bout ends, hands
 * refill from the deck, emptied seats leave once the deck is gone, and the next bout starts until
 * one seat or none remains.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Bouts;
using Durak.Core.Cards;
using Durak.Core.Dealing;
using Durak.Core.Rules;
using Platform.Cards;

namespace Durak.Core.Game;

/// <summary>
/// Партия дурака: колода, раздача, ход, передача; принимает решения от мест с решателем,
/// делает действия и выдаёт события.
/// </summary>
public sealed class DurakGame
{
    /// <summary>
    /// Hand size used both for refilling and for the bout card limit; DealHands reads this many
    /// cards from each dealt hand, so it must match the size Deal.Hands deals.
    /// </summary>
    private const int DealSize = 6;

    private readonly IRandomSource _random;

    /// <summary>
    /// Indexed by seat; a null entry means the seat was not dealt in and never gets cards, a turn
    /// or a place in _activeSeats.
    /// </summary>
    private IDurakDecider?[] _deciders;
    /// <summary>
    /// One list per seat, including seats not dealt in, which keep an empty list so HandOf and
    /// index lookups work for every seat.
    /// </summary>
    private List<Card>[] _hands;
    /// <summary>
    /// Per-seat flag for throwers who passed; it is cleared whenever the throw-in round restarts,
    /// so a thrower who passed is asked again about newly answered cards.
    /// </summary>
    private bool[] _passed;

    private DurakDeck _deck;
    /// <summary>
    /// Stays false until the first bout ends in a beat-off; until then StartBout sets the bout
    /// limit one below DealSize.
    /// </summary>
    private bool _beatOffHappened;
    /// <summary>
    /// Counts seats that have left with empty hands, giving each PlayerOut event a 1-based
    /// finishing place.
    /// </summary>
    private int _playersOut;

    // Буферы для проверки карт без аллокаций.
    private readonly Card[] _playedCard = new Card[1];
    /// <summary>
    /// Kept apart from _playedCard because CanThrowAnything runs inside the IsLegal checks that
    /// PlaysOf makes while _playedCard holds its card.
    /// </summary>
    private readonly Card[] _probedCard = new Card[1];

    private readonly List<DurakEvent> _events = new List<DurakEvent>();
    private readonly List<Card> _discard = new List<Card>();
    /// <summary>
    /// Seats still in play, in ascending seat order as dealt; only RemoveFinishedPlayers shrinks
    /// it.
    /// </summary>
    private readonly List<int> _activeSeats = new List<int>();
    /// <summary>
    /// Seats allowed to throw in for the current bout, in the order ThrowInOrder.Build gives;
    /// rebuilt at each bout start and after each transfer.
    /// </summary>
    private readonly List<int> _throwers = new List<int>();

    public DurakGame(DurakRules rules, IRandomSource random)
    {
        Rules = rules ?? throw new ArgumentNullException(nameof(rules));
        _random = random ?? throw new ArgumentNullException(nameof(random));
    }

    public DurakRules Rules { get; }

    public GamePhase Phase { get; private set; }

    /// <summary>Место дурака; −1, пока партия не окончена.</summary>
    public int Loser { get; private set; } = -1;

    public IReadOnlyList<DurakEvent> Events => _events;

    /// <summary>Козырная масть; null при безкозырном вскрытии.</summary>
    public Suit? Trump { get; private set; }

    public Bout? CurrentBout { get; private set; }

    /// <summary>
    /// Zero before Start, while no deck has been set.
    /// </summary>
    public int DeckRemaining => _deck?.RemainingCount ?? 0;

    public int DiscardCount => _discard.Count;

    public IReadOnlyList<int> ActiveSeats => _activeSeats;

    public bool IsFinished => Phase == GamePhase.Finished;

    /// <summary>
    /// Место с безусловным правом хода; −1, если его нет.
    /// </summary>
    public int AwaitingSeat => Phase switch
    {
        GamePhase.Attack => CurrentBout!.Attacker,
        GamePhase.Defense => CurrentBout!.Defender,
        GamePhase.ThrowIn => FirstRequiredThrower(),
        _ => -1,
    };

    /// <summary>Должно ли место сходить сейчас.</summary>
    public bool IsRequired(int seat) => Phase switch
    {
        GamePhase.Attack => seat == CurrentBout!.Attacker,
        GamePhase.Defense => seat == CurrentBout!.Defender,
        GamePhase.ThrowIn => seat == FirstRequiredThrower(),
        _ => false,
    };

    /// <summary>Есть ли у места право подбросить карту сверх обязательного хода.</summary>
    public bool MayThrowIn(int seat) => (Phase == GamePhase.Defense || Phase == GamePhase.ThrowIn)
                                        && _throwers.Contains(seat) && CanThrowAnything(seat);

    /// <summary>
    /// Seats that were not dealt in return an empty list.
    /// </summary>
    public IReadOnlyList<Card> HandOf(int seat) => _hands[seat];

    /// <summary>
    /// Начинает партию: раздаёт карты, вскрывает козырь и делает первый ход. Места с пустым
    /// решателем в раздачу не входят.
    /// </summary>
    public void Start(IReadOnlyList<IDurakDecider?> deciders) => Start(deciders, new DurakDeck(Rules.Deck, _random));

    /// <summary>
    /// То же с заранее собранной колодой.
    /// </summary>
    public void Start(IReadOnlyList<IDurakDecider?> deciders, DurakDeck deck)
    {
        // A game runs once; calling Start again, even after the game has finished, throws.
        if (Phase != GamePhase.Idle)
            throw new InvalidOperationException("Партия уже начата.");

        // Copied so that later changes to the caller's list do not change who is seated;
        // afterwards only SetDecider replaces entries.
        _deciders = CopyDeciders(deciders);
        _passed = new bool[_deciders.Length];

        // Only seats with a decider count as players, and Rules.Validate checks that number before
        // any card is drawn.
        Rules.Validate(PlayingSeats(_deciders).Count);

        _deck = deck ?? throw new ArgumentNullException(nameof(deck));
        // The trump is fixed from the deck before any card is dealt.
        Trump = Deal.TrumpOf(Rules, _deck);

        RevealBottomCard();
        DealHands();

        // Seats not dealt in hold empty lists, so FirstAttack can neither find a trump there nor
        // pick them by lot.
        var first = FirstAttack.Choose(_hands, Trump, _random);
        _events.Add(DurakEvent.FirstAttackerChosen(first.Seat, first.ShownTrump));

        // The defender is the next dealt seat after the attacker, wrapping past the last index.
        StartBout(first.Seat, NextActiveAfter(first.Seat));
    }

    /// <summary>
    /// Меняет решатель места.
    /// </summary>
    public void SetDecider(int seat, IDurakDecider decider)
    {
        // Null is refused so a seated player always keeps a decider, which TryAdvanceSeats relies
        // on when it dereferences _deciders[seat]; a seat that was not dealt in stays out of play
        // even after it gets a decider.
        _deciders[seat] = decider ?? throw new ArgumentNullException(nameof(decider));
    }

    /// <summary>
    /// Просит решение сначала у обязанных мест, затем у тех, кто может подбросить. Возвращает
    /// false, когда ни один решатель не сходил.
    /// </summary>
    public bool Advance() => Phase == GamePhase.Idle
        ? throw new InvalidOperationException("Партия не начата: сначала Start.")
        : IsFinished
            ? false
            : (TryAdvanceSeats(required: true) || TryAdvanceSeats(required: false));

    /// <summary>
    /// Walks active seats in seat order and applies the first decision returned by a matching
    /// seat's decider. With required false it asks only seats that may throw in without being
    /// obliged, so optional throw-ins are tried only after no obliged seat acted.
    /// </summary>
    private bool TryAdvanceSeats(bool required)
    {
        foreach (var seat in _activeSeats)
        {
            var isRequired = IsRequired(seat);
            // An obliged seat is left out of the optional round, so its decider is not asked twice
            // in one Advance.
            var mayThrowIn = !isRequired && MayThrowIn(seat);
            if ((required ? isRequired : mayThrowIn) && _deciders[seat]!.TryDecide(new DurakTurn(this, seat, required), out var decision))
            {
                // Returning right after Apply matters, because Apply can end the bout and remove
                // seats from _activeSeats, which would break the running foreach.
                Apply(seat, decision);
                return true;
            }
        }

        return false;
    }

    public bool IsLegal(int seat, DurakDecision decision)
    {
        // Ownership is checked first for every kind of decision, and OwnsAll also rejects a card
        // listed twice.
        if (IsFinished || Phase == GamePhase.Idle || !OwnsAll(seat, decision.Cards))
            return false;

        var isDefender = Phase == GamePhase.Defense && seat == CurrentBout!.Defender;

        switch (decision.Kind)
        {
            case DecisionKind.Attack:
                return Phase == GamePhase.Attack && seat == CurrentBout!.Attacker
                       && CurrentBout.CanAttack(decision.Cards);

            case DecisionKind.Defend:
                return isDefender && decision.Cards.Count == 1
                       && CurrentBout!.CanDefend(decision.PairIndex, decision.Cards[0]);

            case DecisionKind.Transfer:
                // Passes the bout the hand size of the next active seat, which would become the
                // defender, along with the cards.
                return isDefender && CurrentBout!.CanTransfer(decision.Cards, _hands[NextActiveAfter(seat)].Count);

            case DecisionKind.Take:
                return isDefender && CurrentBout!.CanTake();

            case DecisionKind.ThrowIn:
                return MayThrowIn(seat) && CurrentBout!.CanThrowIn(decision.Cards);

            case DecisionKind.Pass:
                // Passing is only for a thrower who is obliged in the ThrowIn phase; during
                // Defense an optional throw-in is declined simply by not deciding.
                return IsRequired(seat) && Phase == GamePhase.ThrowIn;

            default:
                return false;
        }
    }

    /// <summary>
    /// Записывает возможности места в фазе в переиспользуемый снимок.
    /// </summary>
    public void FillOptions(int seat, DurakSeatOptions options)
    {
        var required = IsRequired(seat);
        var mayThrowIn = MayThrowIn(seat);
        // Example: a non-obliged seat that may throw in gets ThrowIn; a seat with neither right
        // gets Idle and, after Reset, no cards.
        var phase = required ? Phase : (mayThrowIn ? GamePhase.ThrowIn : GamePhase.Idle);

        // Phase is tested first, so CurrentBout is read only during Defense.
        var isDefender = Phase == GamePhase.Defense && seat == CurrentBout!.Defender;

        options.Reset(required,
            phase,
            canTake: isDefender && CurrentBout!.CanTake(),
            canPass: required && Phase == GamePhase.ThrowIn);

        if (phase == GamePhase.Idle)
            return;

        // Each card is tested against every kind of move, and AddCard drops cards that have no
        // play.
        foreach (var card in _hands[seat])
            options.AddCard(card.Id, PlaysOf(seat, card));
    }

    /// <summary>
    /// Builds a card's flags by asking IsLegal with a one-card decision of each kind, so they
    /// follow exactly the rules Apply enforces; multi-card attacks and transfers are not listed.
    /// </summary>
    private CardPlay PlaysOf(int seat, Card card)
    {
        _playedCard[0] = card;

        var plays = CardPlay.None;
        if (IsLegal(seat, DurakDecision.Attack(_playedCard)))
            plays |= CardPlay.Attack;
        if (IsLegal(seat, DurakDecision.Transfer(_playedCard)))
            plays |= CardPlay.Transfer;
        if (IsLegal(seat, DurakDecision.ThrowIn(_playedCard)))
            plays |= CardPlay.ThrowIn;
        // Stops at the first pair the card can beat, so the Defend flag says only that some pair
        // fits, not which one.
        for (var pair = 0; pair < CurrentBout!.Pairs.Count && (plays & CardPlay.Defend) == 0; pair++)
        {
            if (IsLegal(seat, DurakDecision.Defend(pair, card)))
                plays |= CardPlay.Defend;
        }

        return plays;
    }

    private void Apply(int seat, DurakDecision decision)
    {
        // An illegal decision throws before any state changes, leaving the game as it was.
        if (!IsLegal(seat, decision))
            throw new InvalidOperationException($"Место {seat} в фазе {Phase} прислало незаконное решение: {decision}.");

        switch (decision.Kind)
        {
            case DecisionKind.Attack:
                ApplyAttack(seat, decision.Cards);
                break;
            case DecisionKind.Defend:
                ApplyDefend(seat, decision.PairIndex, decision.Cards[0]);
                break;
            case DecisionKind.Transfer:
                ApplyTransfer(seat, decision.Cards);
                break;
            case DecisionKind.Take:
                ApplyTake(seat);
                break;
            case DecisionKind.ThrowIn:
                ApplyThrowIn(seat, decision.Cards);
                break;
            case DecisionKind.Pass:
                ApplyPass(seat);
                break;
        }
    }

    private void ApplyAttack(int seat, IReadOnlyList<Card> cards)
    {
        RemoveFromHand(seat, cards);
        CurrentBout!.Attack(cards);
        _events.Add(DurakEvent.Attacked(seat, cards));
        // The defender now owes an answer, and throwers may add cards meanwhile because MayThrowIn
        // allows it in Defense.
        Phase = GamePhase.Defense;
    }

    private void ApplyDefend(int seat, int pairIndex, Card card)
    {
        RemoveFromHand(seat, new[] { card });
        CurrentBout!.Defend(pairIndex, card);
        _events.Add(DurakEvent.Defended(seat, pairIndex, card));

        // Once every pair is beaten the throwers get their turn, and the bout ends at once if none
        // of them can add a card.
        if (CurrentBout.AllBeaten)
            AwaitThrowers();
    }

    private void ApplyTransfer(int seat, IReadOnlyList<Card> cards)
    {
        var next = NextActiveAfter(seat);

        RemoveFromHand(seat, cards);
        CurrentBout!.Transfer(cards, next, _hands[next].Count);
        _events.Add(DurakEvent.Transferred(seat, next, cards));

        // Phase stays Defense, so the next seat must now answer; the thrower list is rebuilt from
        // the bout's attacker and defender, and all passes are cleared.
        GatherThrowers();
    }

    private void ApplyTake(int seat)
    {
        // The table cards stay put until EndBout moves them to the defender, so throwers can still
        // add cards meanwhile.
        CurrentBout!.Take();
        _events.Add(DurakEvent.TakeDeclared(seat));

        AwaitThrowers();
    }

    private void ApplyThrowIn(int seat, IReadOnlyList<Card> cards)
    {
        RemoveFromHand(seat, cards);
        CurrentBout!.ThrowIn(cards);
        _events.Add(DurakEvent.ThrownIn(seat, cards));

        // Взявшему подбрасывают дальше; иначе защитник снова отбивается.
        if (CurrentBout.DefenderTook)
            AwaitThrowers();
        else
            Phase = GamePhase.Defense;
    }

    private void ApplyPass(int seat)
    {
        _events.Add(DurakEvent.Passed(seat));
        _passed[seat] = true;
        // The bout ends only if this pass leaves no thrower who has not passed and can still
        // throw.
        EndBoutIfThrowersDone();
    }

    private void AwaitThrowers()
    {
        // Passes are cleared so that every thrower is asked again about the cards now on the
        // table.
        Array.Clear(_passed, 0, _passed.Length);
        Phase = GamePhase.ThrowIn;
        EndBoutIfThrowersDone();
    }

    private void EndBoutIfThrowersDone()
    {
        if (FirstRequiredThrower() == -1)
            EndBout();
    }

    /// <summary>
    /// Returns the first seat in throw-in order that has not passed and holds a card the bout
    /// accepts, or −1; in ThrowIn, −1 means the bout is over.
    /// </summary>
    private int FirstRequiredThrower()
    {
        foreach (var seat in _throwers)
        {
            if (!_passed[seat] && CanThrowAnything(seat))
                return seat;
        }

        return -1;
    }

    private void GatherThrowers()
    {
        _throwers.Clear();
        _throwers.AddRange(ThrowInOrder.Build(CurrentBout!.Attacker, CurrentBout.Defender, _activeSeats, Rules.ThrowIn));
        Array.Clear(_passed, 0, _passed.Length);
    }

    /// <summary>
    /// True if any single card from the hand would be accepted as a throw-in, tested one card at a
    /// time through the shared one-card buffer.
    /// </summary>
    private bool CanThrowAnything(int seat)
    {
        foreach (var card in _hands[seat])
        {
            _probedCard[0] = card;
            if (CurrentBout!.CanThrowIn(_probedCard))
                return true;
        }

        return false;
    }

    private void EndBout()
    {
        var bout = CurrentBout!;
        // Copied into a new list so the same cards can go to the hand or the discard and also into
        // the event.
        var onTable = new List<Card>(bout.CardsOnTable());

        if (bout.DefenderTook)
        {
            _hands[bout.Defender].AddRange(onTable);
            _events.Add(DurakEvent.PickedUp(bout.Defender, onTable));
        }
        else
        {
            _discard.AddRange(onTable);
            _beatOffHappened = true;
            _events.Add(DurakEvent.BeatOff(onTable));
        }

        // Hands refill before emptied seats are removed, so a seat that ran out while the deck
        // still had cards draws back in rather than leaving.
        Refill(bout.Attacker, bout.Defender);
        RemoveFinishedPlayers();

        // If one seat is left, it is the loser; if none is left, the game ends with −1 as the
        // loser.
        if (_activeSeats.Count <= 1)
        {
            Finish(_activeSeats.Count == 1 ? _activeSeats[0] : -1);
            return;
        }

        // A take skips the defender's turn to attack. Example with active seats 0, 1, 2 and bout
        // 0→1: a beat-off starts 1→2 and a take starts 2→0; if seat 1 has left, the beat-off case
        // goes to seat 2 through FirstActiveFrom.
        var nextAttacker = bout.DefenderTook ? NextActiveAfter(bout.Defender) : FirstActiveFrom(bout.Defender);
        StartBout(nextAttacker, NextActiveAfter(nextAttacker));
    }

    /// <summary>
    /// Draws cards up to DealSize for each seat in the throw-in order built for all seats, with the
    /// defender appended last, and stops as soon as the deck runs out; each drawn card is logged as
    /// an event.
    /// </summary>
    private void Refill(int attacker, int defender)
    {
        var order = ThrowInOrder.Build(attacker, defender, _activeSeats, ThrowInMode.Everyone);
        order.Add(defender);

        foreach (var seat in order)
        {
            while (_hands[seat].Count < DealSize)
            {
                if (_deck.RemainingCount == 0)
                    break;

                var card = _deck.Draw();
                _hands[seat].Add(card);
                _events.Add(DurakEvent.CardDrawn(seat, card));
            }
        }
    }

    private void RemoveFinishedPlayers()
    {
        // Seats leave only once the deck is empty; before that, an empty hand is refilled instead.
        if (_deck.RemainingCount > 0)
            return;

        // Walking backwards keeps RemoveAt from shifting seats not yet checked; seats that go out
        // together get places from the highest seat index down.
        for (var index = _activeSeats.Count - 1; index >= 0; index--)
        {
            var seat = _activeSeats[index];
            if (_hands[seat].Count == 0)
            {
                _activeSeats.RemoveAt(index);
                _events.Add(DurakEvent.PlayerOut(seat, ++_playersOut));
            }
        }
    }

    private void StartBout(int attacker, int defender)
    {
        // Example: the limit is 5 until the first beat-off and 6 after it.
        var limit = _beatOffHappened ? DealSize : DealSize - 1;
        CurrentBout = new Bout(attacker, defender, _hands[defender].Count, limit, Trump, Rules.TransferEnabled);

        // Throwers are gathered before Phase is set, so IsRequired and MayThrowIn see the new
        // bout's list.
        GatherThrowers();
        Phase = GamePhase.Attack;
        _events.Add(DurakEvent.BoutStarted(attacker, defender));
    }

    private void Finish(int loser)
    {
        Loser = loser;
        Phase = GamePhase.Finished;
        _events.Add(DurakEvent.GameEnded(loser));
    }

    private void RevealBottomCard()
    {
        // Only the bottom-card mode logs a reveal; other modes show no card.
        if (Rules.Trump == TrumpMode.Single)
            _events.Add(DurakEvent.BottomCardRevealed(_deck.Bottom));
    }

    /// <summary>
    /// Places the hands from Deal.Hands in the order of the dealt seats. The events replay the deal
    /// round by round, so index round in each hand is the card that seat got in that round, matching
    /// the order in which Deal.Hands draws.
    /// </summary>
    private void DealHands()
    {
        var seats = PlayingSeats(_deciders);
        var hands = Deal.Hands(_deck, seats.Count);

        _hands = new List<Card>[_deciders.Length];
        for (var seat = 0; seat < _hands.Length; seat++)
            _hands[seat] = new List<Card>();

        for (var player = 0; player < seats.Count; player++)
            _hands[seats[player]] = hands[player];

        for (var round = 0; round < DealSize; round++)
        {
            foreach (var seat in seats)
                _events.Add(DurakEvent.CardDrawn(seat, _hands[seat][round]));
        }

        // _activeSeats is filled here, so NextActiveAfter only works after dealing.
        _activeSeats.AddRange(seats);
    }

    /// <summary>
    /// Removes one matching instance for each listed card.
    /// </summary>
    private void RemoveFromHand(int seat, IReadOnlyList<Card> cards)
    {
        foreach (var card in cards)
            _hands[seat].Remove(card);
    }

    private bool OwnsAll(int seat, IReadOnlyList<Card> cards)
    {
        // Fast path for a single card, with no set to allocate.
        if (cards.Count == 1)
            return _hands[seat].Contains(cards[0]);

        var seen = new HashSet<CardId>();
        foreach (var card in cards)
        {
            // Rejects a card id listed twice as well as any card the seat does not hold.
            if (!seen.Add(card.Id) || !_hands[seat].Contains(card))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Scans forward from seat and wraps around; an offset equal to the seat count returns seat
    /// itself when it is the only active one. Example: with four seats and seats 0 and 2 active,
    /// the search after seat 2 checks 3, then 0.
    /// </summary>
    private int NextActiveAfter(int seat)
    {
        for (var offset = 1; offset <= _hands.Length; offset++)
        {
            var candidate = (seat + offset) % _hands.Length;
            if (_activeSeats.Contains(candidate))
                return candidate;
        }

        throw new InvalidOperationException("В партии не осталось игроков.");
    }

    /// <summary>
    /// Returns the seat itself if it is still active, otherwise the next active one.
    /// </summary>
    private int FirstActiveFrom(int seat) => _activeSeats.Contains(seat) ? seat : NextActiveAfter(seat);

    private static IDurakDecider?[] CopyDeciders(IReadOnlyList<IDurakDecider?> deciders)
    {
        if (deciders is null)
            throw new ArgumentNullException(nameof(deciders));

        var copy = new IDurakDecider?[deciders.Count];
        for (var seat = 0; seat < copy.Length; seat++)
            copy[seat] = deciders[seat];

        return copy;
    }

    /// <summary>
    /// Seats with a decider, in ascending order; their count is the player count.
    /// </summary>
    private static List<int> PlayingSeats(IDurakDecider?[] deciders)
    {
        var seats = new List<int>(deciders.Length);
        for (var seat = 0; seat < deciders.Length; seat++)
        {
            if (deciders[seat] is not null)
                seats.Add(seat);
        }

        return seats;
    }
}
