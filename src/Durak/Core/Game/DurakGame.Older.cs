/*
 * Runs one game of durak as a turn loop driven by Advance: each call asks the decider of the seat
 * named by AwaitingSeat for a decision, checks it with IsLegal, applies it and appends events to
 * the history. Start must be called once before Advance; it copies the deciders, deals six cards
 * to each occupied seat, picks the first attacker and opens the first bout. Phases go Attack,
 * Defense, ThrowIn, and when the throw-in queue runs out EndBout sends the table to the defender's
 * hand or the discard, refills hands, drops players who are out and starts the next bout or
 * finishes the game. Hands, active seats, the throw-in queue and the current bout are shared state
 * that the Apply steps change in place.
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
/// Партия дурака: колода, карты на руках, отбой и очередь решений.
/// </summary>
/// <remarks>
/// Движок спрашивает очередное решение у игрока, проверяет его и пишет события.
/// </remarks>
public sealed class DurakGame
{
    /// <summary>
    /// Used both to build a new deck in Start(deciders) and for the lot in FirstAttack.Choose.
    /// </summary>
    private readonly IRandomSource _random;
    private readonly List<DurakEvent> _events = new List<DurakEvent>();
    private readonly List<Card> _discard = new List<Card>();
    /// <summary>
    /// Stays in ascending seat order: DealHands adds the seats in order and later code only removes
    /// them.
    /// </summary>
    private readonly List<int> _activeSeats = new List<int>();
    /// <summary>
    /// Indexed by seat; a null entry marks an empty seat, which gets an empty hand and never joins
    /// _activeSeats.
    /// </summary>
    private IDurakDecider[] _deciders;
    private List<Card>[] _hands;
    private DurakDeck _deck;
    /// <summary>
    /// Seats allowed to throw in this round, and the index of the one whose turn it is; in ThrowIn
    /// phase AwaitingSeat reads _throwInOrder[_throwInCursor], so SkipThrowersWhoCannot ends the
    /// bout as soon as the cursor reaches the end.
    /// </summary>
    private List<int> _throwInOrder;
    private int _throwInCursor;
    /// <summary>
    /// Set by the first beat-off; until then StartBout caps a bout at 5 pairs, afterwards at 6.
    /// </summary>
    private bool _beatOffHappened;
    /// <summary>
    /// Running count used as the ordinal in PlayerOut events: the first seat out gets 1, the next
    /// 2.
    /// </summary>
    private int _playersOut;

    /// <summary>Создает партию с заданными правилами и источником случайности.</summary>
    public DurakGame(DurakRules rules, IRandomSource random)
    {
        this.Rules = rules ?? throw new ArgumentNullException(nameof(rules));
        _random = random ?? throw new ArgumentNullException(nameof(random));
    }

    /// <summary>Правила партии.</summary>
    public DurakRules Rules { get; }

    /// <summary>Текущая фаза.</summary>
    public GamePhase Phase { get; private set; }

    /// <summary>История событий с начала партии.</summary>
    public IReadOnlyList<DurakEvent> Events => _events;

    /// <summary>Козырь, если он есть.</summary>
    public Suit? Trump { get; private set; }

    /// <summary>Текущий поединок.</summary>
    public Bout CurrentBout { get; private set; }

    /// <summary>Сколько карт осталось в колоде.</summary>
    public int DeckRemaining => _deck?.RemainingCount ?? 0;

    /// <summary>Сколько карт лежит в отбое.</summary>
    public int DiscardCount => _discard.Count;

    /// <summary>Активные игроки в порядке мест.</summary>
    public IReadOnlyList<int> ActiveSeats => _activeSeats;

    /// <summary>Место дурака или -1.</summary>
    public int Loser { get; private set; } = -1;

    /// <summary>Партия завершена.</summary>
    public bool IsFinished => Phase == GamePhase.Finished;

    /// <summary>Место, ход которого сейчас ждет движок.</summary>
    public int AwaitingSeat
    {
        get
        {
            // NotStarted and Finished give -1; Advance checks both phases before using this value
            // as an index.
            switch (Phase)
            {
                case GamePhase.Attack:
                    return CurrentBout.Attacker;

                case GamePhase.Defense:
                    return CurrentBout.Defender;

                case GamePhase.ThrowIn:
                    return _throwInOrder[_throwInCursor];

                default:
                    return -1;
            }
        }
    }

    /// <summary>Карты в руке <paramref name="seat"/>.</summary>
    public IReadOnlyList<Card> HandOf(int seat) => _hands[seat];

    /// <summary>Начинает партию на новой колоде по правилам партии.</summary>
    public void Start(IReadOnlyList<IDurakDecider> deciders)
    {
        Start(deciders, new DurakDeck(this.Rules.Deck, _random));
    }

    /// <summary>Начинает партию на готовой колоде.</summary>
    public void Start(IReadOnlyList<IDurakDecider> deciders, DurakDeck deck)
    {
        if (Phase != GamePhase.NotStarted)
            throw new InvalidOperationException("Партия уже начата.");

        // Copying first keeps later changes to the caller's list from reaching the seats;
        // validation counts only the non-null entries.
        _deciders = CopyDeciders(deciders);
        this.Rules.Validate(PlayingSeats(_deciders).Count);
        _deck = deck ?? throw new ArgumentNullException(nameof(deck));
        // Trump is read from the bottom card before dealing, and the BottomCardRevealed event
        // lands before all CardDrawn events.
        this.Trump = Deal.TrumpOf(this.Rules, _deck);
        RevealBottomCard();
        DealHands();

        // Hands of empty seats are empty lists, so they hold no trump and the lot skips them.
        FirstAttack first = FirstAttack.Choose(_hands, this.Trump, _random);
        _events.Add(DurakEvent.FirstAttackerChosen(first.Seat, first.ShownTrump));
        // The first defender is the next active seat after the attacker, skipping empty seats.
        StartBout(first.Seat, NextActiveAfter(first.Seat));
    }

    /// <summary>Заменяет того, кто принимает решения за место.</summary>
    public void SetDecider(int seat, IDurakDecider decider) =>
        _deciders[seat] = decider ?? throw new ArgumentNullException(nameof(decider));

    /// <summary>Запрашивает решение у места, ход которого ждет движок.</summary>
    public bool Advance()
    {
        if (Phase == GamePhase.NotStarted)
            throw new InvalidOperationException("Партия не начата: сначала Start.");

        if (IsFinished)
            return false;

        int seat = AwaitingSeat;
        // A decider returns false when it has no decision yet; Advance then returns false with no
        // state change, the same result as for a finished game.
        if (!_deciders[seat].TryDecide(new DurakTurn(this, seat), out DurakDecision decision))
            return false;

        // Apply checks legality again and throws on an illegal decision, so a decider that skips
        // IsAllowed stops the game with an exception.
        Apply(seat, decision);
        return true;
    }

    /// <summary>Проверяет, законно ли решение для места.</summary>
    public bool IsLegal(int seat, DurakDecision decision)
    {
        // OwnsAll returns true for an empty card list, so a decision with no cards passes this
        // check.
        if (IsFinished || Phase == GamePhase.NotStarted || seat != AwaitingSeat ||
            !OwnsAll(seat, decision.Cards))
            return false;

        switch (decision.Kind)
        {
            case DecisionKind.Attack:
                return Phase == GamePhase.Attack && CurrentBout.CanAttack(decision.Cards);

            case DecisionKind.Defend:
                return Phase == GamePhase.Defense &&
                       decision.Cards.Count == 1 &&
                       CurrentBout.CanDefend(decision.PairIndex, decision.Cards[0]);

            case DecisionKind.Transfer:
                // The transfer check gets the hand size of the seat after the current defender,
                // who would defend next.
                return Phase == GamePhase.Defense &&
                       CurrentBout.CanTransfer(decision.Cards, _hands[NextActiveAfter(seat)].Count);

            case DecisionKind.Take:
                return Phase == GamePhase.Defense && CurrentBout.CanTake();

            case DecisionKind.ThrowIn:
                return Phase == GamePhase.ThrowIn && CurrentBout.CanThrowIn(decision.Cards);

            case DecisionKind.Pass:
                // Pass is legal for the awaiting seat at any point of a throw-in round.
                return Phase == GamePhase.ThrowIn;

            default:
                return false;
        }
    }

    /// <summary>Проверяет и применяет решение, выбранное игроком.</summary>
    private void Apply(int seat, DurakDecision decision)
    {
        if (!IsLegal(seat, decision))
            throw new InvalidOperationException(
                $"Место {seat} в фазе {Phase} прислало незаконное решение: {decision}.");

        // There is no default branch: IsLegal rejects other kinds, so Apply has already thrown for
        // them.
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

    /// <summary>Кладет карты атаки на стол.</summary>
    private void ApplyAttack(int seat, IReadOnlyList<Card> cards)
    {
        // Cards leave the hand before the bout takes them, and the event is logged only after the
        // bout accepts them.
        RemoveFromHand(seat, cards);
        this.CurrentBout.Attack(cards);
        _events.Add(DurakEvent.Attacked(seat, cards));
        Phase = GamePhase.Defense;
    }

    /// <summary>Отбивает карту атаки.</summary>
    private void ApplyDefend(int seat, int pairIndex, Card defense)
    {
        RemoveFromHand(seat, new[] { defense });
        this.CurrentBout.Defend(pairIndex, defense);
        _events.Add(DurakEvent.Defended(seat, pairIndex, defense));
        // Defense continues pair by pair; once every pair is beaten the throw-in round opens.
        if (this.CurrentBout.AllBeaten)
            BeginThrowInRound();
    }

    /// <summary>Передает защиту следующему активному игроку.</summary>
    private void ApplyTransfer(int seat, IReadOnlyList<Card> cards)
    {
        // Phase stays Defense, and AwaitingSeat reads the defender from CurrentBout, so after the
        // transfer that seat is asked next.
        int nextDefender = NextActiveAfter(seat);
        RemoveFromHand(seat, cards);
        this.CurrentBout.Transfer(cards, nextDefender, _hands[nextDefender].Count);
        _events.Add(DurakEvent.Transferred(seat, nextDefender, cards));
    }

    /// <summary>Защитник объявляет, что берет карты.</summary>
    private void ApplyTake(int seat)
    {
        // Taking does not end the bout at once: a throw-in round follows so others can add cards
        // for the defender to pick up.
        this.CurrentBout.Take();
        _events.Add(DurakEvent.TakeDeclared(seat));
        BeginThrowInRound();
    }

    /// <summary>Подкидывает карты в текущий поединок.</summary>
    private void ApplyThrowIn(int seat, IReadOnlyList<Card> cards)
    {
        RemoveFromHand(seat, cards);
        this.CurrentBout.ThrowIn(cards);
        _events.Add(DurakEvent.ThrownIn(seat, cards));
        // After a take, thrown cards need no defense, so a fresh round is built with the cursor at
        // 0, giving every thrower another turn; otherwise the defender must answer the new cards.
        if (this.CurrentBout.DefenderTook)
        {
            BeginThrowInRound();
            return;
        }

        Phase = GamePhase.Defense;
    }

    /// <summary>Отдает право подкинуть следующему или закрывает круг.</summary>
    private void ApplyPass(int seat)
    {
        _events.Add(DurakEvent.Passed(seat));
        // A passing seat does not come back in this round; only a new round from BeginThrowInRound
        // asks it again.
        _throwInCursor++;
        SkipThrowersWhoCannot();
    }

    /// <summary>Начинает круг подкидывания.</summary>
    private void BeginThrowInRound()
    {
        _throwInOrder = ThrowInOrder.Build(
            this.CurrentBout.Attacker, this.CurrentBout.Defender, _activeSeats, this.Rules.ThrowIn);
        _throwInCursor = 0;
        Phase = GamePhase.ThrowIn;
        // If nobody can throw anything, the bout ends here within the same Apply call.
        SkipThrowersWhoCannot();
    }

    /// <summary>Пропускает не могущих подкинуть и завершает поединок, когда очередь пуста.</summary>
    private void SkipThrowersWhoCannot()
    {
        // Skipped seats lose their turn silently, with no Passed event.
        while (_throwInCursor < _throwInOrder.Count &&
               !CanThrowAnything(_throwInOrder[_throwInCursor]))
        {
            _throwInCursor++;
        }

        if (_throwInCursor >= _throwInOrder.Count)
            EndBout();
    }

    /// <summary>Есть ли у места хоть одна карта, пригодная для подкидывания.</summary>
    private bool CanThrowAnything(int seat)
    {
        foreach (Card card in _hands[seat])
        {
            // Each card is tested alone, so a seat is skipped only if no single card can be thrown
            // in.
            if (this.CurrentBout.CanThrowIn(new[] { card }))
                return true;
        }

        return false;
    }

    /// <summary>Завершает поединок, добирает карты и начинает следующий.</summary>
    private void EndBout()
    {
        Bout bout = this.CurrentBout;
        // Copied before StartBout replaces CurrentBout.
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

        // Refill runs before RemoveFinishedPlayers, so a seat with an empty hand stays in while
        // the deck can still refill it.
        Refill(bout.Attacker, bout.Defender);
        RemoveFinishedPlayers();
        if (_activeSeats.Count <= 1)
        {
            // One seat left is the loser; if no seat is left, Finish(-1) records no loser.
            Finish(_activeSeats.Count == 1 ? _activeSeats[0] : -1);
            return;
        }

        // After a take the attack skips the defender; after a beat-off the defender attacks, or
        // the next active seat if the defender went out. Example with seats 0–3 active and
        // defender 1: a take gives attacker 2 and defender 3, a beat-off gives attacker 1 and
        // defender 2.
        int attacker = bout.DefenderTook ? NextActiveAfter(bout.Defender) : FirstActiveFrom(bout.Defender);
        StartBout(attacker, NextActiveAfter(attacker));
    }

    /// <summary>Добирает руки до шести карт, пока в колоде есть карты; защитник последний.</summary>
    private void Refill(int attacker, int defender)
    {
        List<int> order = ThrowInOrder.Build(attacker, defender, _activeSeats, ThrowInMode.Everyone);
        // The defender draws last; if the built order already held the defender, the extra visit
        // draws nothing because that loop stopped at six cards or an empty deck.
        order.Add(defender);
        foreach (int seat in order)
        {
            // A hand already holding six or more is left as it is.
            while (_hands[seat].Count < 6 && _deck.RemainingCount > 0)
            {
                Card card = _deck.Draw();
                _hands[seat].Add(card);
                _events.Add(DurakEvent.CardDrawn(seat, card));
            }
        }
    }

    /// <summary>Убирает из круга тех, у кого нет карт, когда колода пуста.</summary>
    private void RemoveFinishedPlayers()
    {
        // While the deck has cards no one leaves, since an empty hand is still refilled.
        if (_deck.RemainingCount > 0)
            return;

        // Walking backwards keeps indexes valid under RemoveAt; within one bout PlayerOut events
        // therefore come in descending seat order.
        for (int index = _activeSeats.Count - 1; index >= 0; index--)
        {
            int seat = _activeSeats[index];
            if (_hands[seat].Count == 0)
            {
                _activeSeats.RemoveAt(index);
                _events.Add(DurakEvent.PlayerOut(seat, ++_playersOut));
            }
        }
    }

    /// <summary>Начинает новый поединок с ограничением числа пар.</summary>
    private void StartBout(int attacker, int defender)
    {
        // Example: before any beat-off a bout holds at most 5 pairs; after the first one, 6.
        int pairLimit = _beatOffHappened ? 6 : 5;
        // The bout gets the defender's hand size at bout start together with the pair limit.
        this.CurrentBout = new Bout(
            attacker, defender, _hands[defender].Count, pairLimit, this.Trump,
            this.Rules.TransferEnabled);
        Phase = GamePhase.Attack;
        _events.Add(DurakEvent.BoutStarted(attacker, defender));
    }

    /// <summary>Отмечает дурака и конец партии.</summary>
    private void Finish(int loser)
    {
        this.Loser = loser;
        Phase = GamePhase.Finished;
        _events.Add(DurakEvent.GameEnded(loser));
    }

    /// <summary>Открывает нижнюю карту, если козырь определяется по ней.</summary>
    private void RevealBottomCard()
    {
        if (this.Rules.Trump == TrumpMode.BottomCard)
            _events.Add(DurakEvent.BottomCardRevealed(_deck.Bottom));
    }

    /// <summary>Раздает занятым местам по шесть карт и пишет события добора по кругам.</summary>
    private void DealHands()
    {
        List<int> playing = PlayingSeats(_deciders);
        List<Card>[] dealt = Deal.Hands(_deck, playing.Count);
        // Hands are sized by all seats, not just occupied ones, so a seat number indexes them
        // directly.
        _hands = new List<Card>[_deciders.Length];
        for (int seat = 0; seat < _hands.Length; seat++)
            _hands[seat] = new List<Card>();

        for (int slot = 0; slot < playing.Count; slot++)
            _hands[playing[slot]] = dealt[slot];

        // Events follow the circular deal: the card at index round of each hand was dealt in that
        // round, so the log matches the order of Deal.Hands.
        for (int round = 0; round < 6; round++)
        {
            foreach (int seat in playing)
                _events.Add(DurakEvent.CardDrawn(seat, _hands[seat][round]));
        }

        _activeSeats.AddRange(playing);
    }

    /// <summary>Снимает карты с руки места.</summary>
    private void RemoveFromHand(int seat, IReadOnlyList<Card> cards)
    {
        // List.Remove drops the first equal card; IsLegal has already checked that every card is
        // on the hand.
        foreach (Card card in cards)
            _hands[seat].Remove(card);
    }

    /// <summary>Проверяет, что все карты решения есть на руке и не повторяются.</summary>
    private bool OwnsAll(int seat, IReadOnlyList<Card> cards)
    {
        // Duplicate ids are rejected so one card can't count twice in a decision.
        var seen = new HashSet<CardId>();
        foreach (Card card in cards)
            if (!seen.Add(card.Id) || !_hands[seat].Contains(card))
                return false;

        return true;
    }

    /// <summary>Следующее активное место после <paramref name="seat"/>.</summary>
    private int NextActiveAfter(int seat)
    {
        // Steps wrap modulo the seat count and reach the seat itself last, so a lone active seat
        // returns itself. Example with 4 seats from seat 3: checks 0, 1, 2, then 3.
        for (int step = 1; step <= _hands.Length; step++)
        {
            int candidate = (seat + step) % _hands.Length;
            if (_activeSeats.Contains(candidate))
                return candidate;
        }

        throw new InvalidOperationException("В партии не осталось игроков.");
    }

    /// <summary>Место или следующее после него, если оно уже вышло.</summary>
    private int FirstActiveFrom(int seat) =>
        _activeSeats.Contains(seat) ? seat : NextActiveAfter(seat);

    /// <summary>Копирует переданный список, чтобы его нельзя было изменить снаружи.</summary>
    private static IDurakDecider[] CopyDeciders(IReadOnlyList<IDurakDecider> deciders)
    {
        if (deciders == null)
            throw new ArgumentNullException(nameof(deciders));

        var copy = new IDurakDecider[deciders.Count];
        for (int index = 0; index < copy.Length; index++)
            copy[index] = deciders[index];
        return copy;
    }

    /// <summary>Занятые места в порядке мест.</summary>
    private static List<int> PlayingSeats(IDurakDecider[] deciders)
    {
        var seats = new List<int>(deciders.Length);
        for (int seat = 0; seat < deciders.Length; seat++)
        {
            // A null decider marks an empty seat.
            if (deciders[seat] != null)
                seats.Add(seat);
        }

        return seats;
    }
}
