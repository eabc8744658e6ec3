using System;
using System.Collections.Generic;
using Blackjack.Core.Betting;
using Blackjack.Core.Cards;
using Blackjack.Core.Hands;
using Blackjack.Core.Rules;
using Platform.Cards;

namespace Blackjack.Core.Round
{
    /// <summary>
    /// Ядро раунда. Общий для одиночной игры и сетевого боя: один код решает,
    /// как разыгрывается раздача, какой разницы между режимами нет по определению.
    ///
    /// Это пошаговый автомат: машина забирает одно решение за вызов
    /// <see cref="Advance"/> и отдаёт управление наружу, чтобы сетевой слой
    /// мог дождаться ввода игрока.
    /// </summary>
    public sealed class RoundStateMachine
    {
        /// <summary>
        /// The dealer draws below this total and stands above it. Exactly this total depends on the
        /// soft-17 rule.
        /// </summary>
        private const int DealerStandsOn = 17;

        private readonly RulesConfig _rules;
        private readonly ICardSource _cards;
        private readonly List<RoundEvent> _events = new List<RoundEvent>();
        private readonly List<Card> _dealerCards = new List<Card>();

        private IReadOnlyList<Seat> _seats;
        /// <summary>
        /// _seatCursor and _handCursor point at the next hand needing a decision. They are valid
        /// only in PlayerTurns, after SkipHandsThatNeedNoDecision.
        /// </summary>
        private int _seatCursor;
        private int _handCursor;
        private int _betCursor;
        private int _insuranceCursor;

        public RoundStateMachine(RulesConfig rules, ICardSource cards)
        {
            _rules = rules ?? throw new ArgumentNullException(nameof(rules));
            _cards = cards ?? throw new ArgumentNullException(nameof(cards));
            // Validated once at construction. The rules object is held for the machine's lifetime,
            // so later changes to it are not rechecked.
            _rules.Validate();
        }

        /// <summary>Текущая фаза раунда.</summary>
        public RoundPhase Phase { get; private set; }

        public IReadOnlyList<Card> DealerCards => _dealerCards;
        public bool IsHoleCardRevealed { get; private set; }

        public IReadOnlyList<RoundEvent> Events => _events;

        public bool IsFinished => Phase == RoundPhase.Finished;

        /// <summary>
        /// Номер места, чьего решения ждёт машина, или
        /// <see cref="RoundEvent.DealerSeatIndex"/>, если решения игрока сейчас не ждут.
        /// </summary>
        public int AwaitingSeatIndex
        {
            get
            {
                // When the seat cursor has run past the last seat, no player is awaited, even
                // though the phase is still PlayerTurns.
                if (Phase != RoundPhase.PlayerTurns || !HasPendingHand())
                    return RoundEvent.DealerSeatIndex;
                return _seats[_seatCursor].Index;
            }
        }

        /// <summary>Какую руку этого места спрашивать, или <see cref="RoundEvent.NoHandIndex"/>.</summary>
        public int AwaitingHandIndex
        {
            get
            {
                if (Phase != RoundPhase.PlayerTurns || !HasPendingHand())
                    return RoundEvent.NoHandIndex;
                return _handCursor;
            }
        }

        /// <summary>
        /// Номер места, чью ставку спрашивает машина, — или
        /// <see cref="RoundEvent.DealerSeatIndex"/>, если спрашивать уже нечего.
        /// </summary>
        public int AwaitingBetSeatIndex
        {
            get
            {
                if (Phase != RoundPhase.Betting || _seats == null || _betCursor >= _seats.Count)
                    return RoundEvent.DealerSeatIndex;
                return _seats[_betCursor].Index;
            }
        }

        /// <summary>
        /// Номер места, чьё решение по страховке запрошено, — или
        /// <see cref="RoundEvent.DealerSeatIndex"/>, если не запрошено: фаза страховки
        /// ещё не открылась, страховка не предложена, или очередь кончилась.
        /// </summary>
        public int AwaitingInsuranceSeatIndex
        {
            get
            {
                // Insurance phase can open without insurance being offered, for example on a
                // non-ace up card. Reporting a seat then would make a client wait for a question
                // that is never asked.
                if (Phase != RoundPhase.Insurance || _seats == null
                    || _insuranceCursor >= _seats.Count || !IsInsuranceOffered())
                    return RoundEvent.DealerSeatIndex;
                return _seats[_insuranceCursor].Index;
            }
        }

        /// <summary>
        /// Начинает раунд: сбрасывает руки, при необходимости тасует колоду и
        /// открывает фазу ставок. Перетасовка — событие, а не скрытый побочный
        /// эффект: сетевой слой обязан знать о ней, иначе клиент и ядро разойдутся
        /// в колоде.
        /// </summary>
        public void StartRound(IReadOnlyList<Seat> seats)
        {
            _seats = seats ?? throw new ArgumentNullException(nameof(seats));
            // BeginRound ends each seat's previous round, which clears hands and insurance. So the
            // seat list must be the same seats that will play.
            BeginRound(seats);
            // Betting restarts from the first seat every round.
            _betCursor = 0;
        }

        /// <summary>
        /// Делает очередное решение: ставку, решение по страховке, действие
        /// игрока или весь ход дилера. Возвращает <c>true</c>, когда что-то
        /// сдвинулось, и <c>false</c>, когда очередной спрашиваемый ещё не ответил.
        /// </summary>
        /// <remarks>
        /// В <see cref="RoundPhase.Betting"/> — по одной ставке за вызов. Затем в
        /// <see cref="RoundPhase.Insurance"/> по местам спрашивается страховка, если
        /// дилер открылся тузом и правило её предлагает; пока место не ответило,
        /// раунд ждёт. Затем — по одному действию за вызов в
        /// <see cref="RoundPhase.PlayerTurns"/>; когда рук не осталось, идут ход
        /// дилера и расчёт.
        /// </remarks>
        public bool Advance()
        {
            // Guards the one state where the cursors and _seats are unset.
            if (_seats == null)
                throw new InvalidOperationException("Раунд не начат: сначала StartRound.");
            if (IsFinished)
                return false;

            if (Phase == RoundPhase.Betting)
                return AdvanceBetting();

            if (Phase == RoundPhase.Insurance)
                return AdvanceInsurance();

            // Past Insurance, a finished cursor means every hand is decided. The dealer turn and
            // settlement then run in this single call.
            if (!HasPendingHand())
            {
                RunDealerTurn(_seats);
                FinishRound(_seats);
                return true;
            }
            return TryPlayPendingHand();
        }

        /// <summary>
        /// Раунд целиком, пока все решения мгновенные: каждый провайдер даёт ход сразу.
        /// </summary>
        /// <remarks>
        /// Идёт через тот же <see cref="Advance"/>, поэтому даёт те же события.
        /// </remarks>
        public IReadOnlyList<RoundEvent> PlayRound(IReadOnlyList<Seat> seats)
        {
            StartRound(seats);
            // Each Advance either moves the round forward or returns false. So a false return
            // means a provider is waiting, and the loop would otherwise spin forever.
            while (!IsFinished)
            {
                if (!Advance())
                    throw new InvalidOperationException(
                        $"Место {AwaitingSeatIndex} не дало решения. " +
                        "PlayRound годится только для мгновенных провайдеров — сетевому раунду нужен Advance.");
            }
            // This is the machine's live list, not a copy. The next StartRound clears it.
            return _events;
        }

        private bool TryPlayPendingHand()
        {
            Seat seat = _seats[_seatCursor];
            var ctx = new TurnContext(seat, _handCursor, DealerUpCard, _rules);

            // Pending input leaves all state untouched, so the same call can be repeated later.
            if (!GetProvider(seat).TryGetAction(in ctx, out PlayerAction action))
                return false;
            // Checked after the provider answers and before any mutation, so a rejected action
            // changes no cards or money.
            if (!ActionValidator.IsAllowed(action, seat, _handCursor, _rules))
                throw new InvalidOperationException(
                    $"Место {seat.Index}, рука {_handCursor}: действие {action} незаконно. " +
                    "Сетевой слой обязан проверять запрос клиента до того, как он дойдёт сюда.");

            // Logged before applying, so the cards dealt by Hit, Double or Split follow the action
            // in the event order.
            _events.Add(RoundEvent.PlayerActed(seat.Index, _handCursor, action));
            ApplyAction(seat, _handCursor, action);

            // Hit that does not bust keeps the cursor on the same hand for another decision.
            if (seat.GetHand(_handCursor).IsFinished)
            {
                _events.Add(RoundEvent.HandFinished(seat.Index, _handCursor));
                _handCursor++;
                SkipHandsThatNeedNoDecision();
            }
            return true;
        }

        private bool HasPendingHand() =>
            _seats != null && _seatCursor < _seats.Count;

        /// <summary>
        /// Сдвигает курсоры туда, где есть рука, требующая решения: завершённая
        /// и натуральная руки решения не требуют.
        /// </summary>
        private void SkipHandsThatNeedNoDecision()
        {
            while (_seatCursor < _seats.Count)
            {
                Seat seat = _seats[_seatCursor];
                if (_handCursor >= seat.Hands.Count)
                {
                    _seatCursor++;
                    _handCursor = 0;
                    continue;
                }

                Hand current = seat.GetHand(_handCursor);
                // Naturals are skipped because they are settled without play. Busted, doubled and
                // stood hands already have IsFinished set.
                if (!current.IsFinished && !current.IsNatural)
                    return;

                // A split inserts the new hand right after the current one, so stepping by one
                // plays it next.
                _handCursor++;
            }
        }

        private void BeginRound(IReadOnlyList<Seat> seats)
        {
            _events.Clear();
            _dealerCards.Clear();
            IsHoleCardRevealed = false;

            for (int i = 0; i < seats.Count; i++)
                seats[i].EndRound();

            // The shuffle happens before RoundStarted, so the event order tells the client the
            // deck changed before any card of this round.
            if (_cards.NeedsShuffle)
            {
                _cards.Shuffle();
                _events.Add(RoundEvent.ShuffleRequired());
            }

            Phase = RoundPhase.Betting;
            _events.Add(RoundEvent.RoundStarted());
        }

        /// <summary>
        /// Одна ставка за вызов: фаза длится по вызову на место, пока все не ответят.
        /// </summary>
        private bool AdvanceBetting()
        {
            // Reaching past the last seat means every seat has answered, so this call moves on to
            // dealing.
            if (_betCursor >= _seats.Count)
                return StartDealing();

            Seat seat = _seats[_betCursor];
            BetDecision decision = GetProvider(seat).DecideBet(seat, _rules, out Bet bet);
            if (decision == BetDecision.NotReady)
                return false;

            // Any decision other than NotReady or Placed still advances the cursor, so that seat
            // sits the round out.
            if (decision == BetDecision.Placed)
                PlaceBet(seat, bet);

            _betCursor++;
            return true;
        }

        private void PlaceBet(Seat seat, Bet bet)
        {
            // Limits are checked before PlaceInitialBet, so an out-of-range bet leaves the bank
            // untouched.
            if (bet.Amount < _rules.MinBet || bet.Amount > _rules.MaxBet)
                throw new InvalidOperationException(
                    $"Место {seat.Index}: ставка {bet.Amount} вне лимитов стола {_rules.MinBet}…{_rules.MaxBet}. " +
                    "Проверять запрос клиента обязан сетевой слой, до ядра.");

            seat.PlaceInitialBet(bet);
            _events.Add(RoundEvent.BetPlaced(seat.Index, bet.Amount));
        }

        /// <summary>
        /// Начинает раздачу; если ни одно место не сделало ставку, раунд сразу заканчивается.
        /// </summary>
        private bool StartDealing()
        {
            // With no bets there are no cards to deal. The round settles empty and ends without
            // any dealer cards.
            if (!HasPlayingSeat(_seats))
            {
                FinishRound(_seats);
                return true;
            }
            RunDealing(_seats);
            // The insurance phase is always entered. AdvanceInsurance closes it at once when
            // insurance is not offered, and that path also runs the dealer-natural check.
            Phase = RoundPhase.Insurance;
            _insuranceCursor = 0;
            return true;
        }

        /// <summary>
        /// Одно решение по страховке за вызов. Если страховка не предложена или
        /// очередь кончилась — завершает фазу страховки.
        /// </summary>
        private bool AdvanceInsurance()
        {
            if (!IsInsuranceOffered() || _insuranceCursor >= _seats.Count)
                return FinishInsurance();

            Seat seat = _seats[_insuranceCursor];
            // A seat that did not bet is skipped without asking its provider.
            if (!seat.IsPlaying)
            {
                _insuranceCursor++;
                return true;
            }

            IActionProvider provider = GetProvider(seat);
            // Insurance is priced on the first hand, since no split can have happened yet.
            var ctx = new TurnContext(seat, 0, DealerUpCard, _rules);

            InsuranceDecision decision = provider.DecideInsurance(in ctx);
            if (decision == InsuranceDecision.NotReady)
                return false;
            if (decision == InsuranceDecision.Take)
                TakeInsurance(seat);

            _insuranceCursor++;
            return true;
        }

        /// <remarks>
        /// Страховка предлагается только когда дилер открылся тузом.
        /// </remarks>
        private bool IsInsuranceOffered() =>
            _rules.InsuranceOffered && DealerUpCard.Rank == Rank.Ace;

        /// <remarks>
        /// Страховка — не новая рука: ставится половина ставки первой руки места.
        /// </remarks>
        private void TakeInsurance(Seat seat)
        {
            // Integer halving in minor units. A 25 bet gives 12, and a 1 bet gives 0, which is
            // silently not taken.
            int amount = seat.GetHand(0).Bet.Amount / 2;
            // A seat that cannot afford insurance is treated as declining. No exception and no
            // event are produced.
            if (amount <= 0 || !seat.Bankroll.CanAfford(amount))
                return;

            seat.TakeInsurance(amount);
            _events.Add(RoundEvent.InsuranceTaken(seat.Index, amount));
        }

        /// <remarks>
        /// Если у дилера натуральный блэкджек, закрытая карта открывается и раунд
        /// сразу рассчитывается; иначе начинаются ходы игроков.
        /// </remarks>
        private bool FinishInsurance()
        {
            // The dealer's natural is checked only after every insurance answer, so the answers
            // cannot depend on the hole card.
            if (IsDealerNatural())
            {
                RevealHoleCard();
                FinishRound(_seats);
                return true;
            }

            Phase = RoundPhase.PlayerTurns;
            _seatCursor = 0;
            _handCursor = 0;
            // The first seat may hold a natural, so the cursor must skip forward before anyone is
            // asked.
            SkipHandsThatNeedNoDecision();
            return true;
        }

        private static bool HasPlayingSeat(IReadOnlyList<Seat> seats)
        {
            for (int i = 0; i < seats.Count; i++)
                if (seats[i].IsPlaying)
                    return true;
            return false;
        }

        /// <summary>
        /// Раздача кругами, а не «каждому два подряд»: вторая карта дилера
        /// сдаётся закрытой.
        /// </summary>
        private void RunDealing(IReadOnlyList<Seat> seats)
        {
            // Dealing is one synchronous step. Dealing is never the phase seen between Advance
            // calls.
            Phase = RoundPhase.Dealing;
            DealRoundToSeats(seats);
            DealCardToDealer(faceUp: true);
            DealRoundToSeats(seats);
            // The face-down card is the second dealer card. RevealHoleCard relies on that index.
            DealCardToDealer(faceUp: false);
        }

        private void DealRoundToSeats(IReadOnlyList<Seat> seats)
        {
            for (int i = 0; i < seats.Count; i++)
                if (seats[i].IsPlaying)
                    DealCardToHand(seats[i], 0);
        }

        private void DealCardToHand(Seat seat, int handIndex)
        {
            Card card = _cards.Draw();
            seat.GetHand(handIndex).AddCard(card);
            _events.Add(RoundEvent.CardDealt(seat.Index, handIndex, card));
        }

        private void DealCardToDealer(bool faceUp)
        {
            Card card = _cards.Draw();
            _dealerCards.Add(card);
            _events.Add(faceUp
                ? RoundEvent.CardDealt(RoundEvent.DealerSeatIndex, RoundEvent.NoHandIndex, card)
                : RoundEvent.HiddenCardDealt());
        }

        private void ApplyAction(Seat seat, int handIndex, PlayerAction action)
        {
            switch (action)
            {
                case PlayerAction.Stand:
                    seat.GetHand(handIndex).MarkFinished();
                    break;
                case PlayerAction.Hit:
                    DealCardToHand(seat, handIndex);
                    break;
                case PlayerAction.Double:
                    ApplyDouble(seat, handIndex);
                    break;
                case PlayerAction.Split:
                    ApplySplit(seat, handIndex);
                    break;
                case PlayerAction.Surrender:
                    seat.GetHand(handIndex).MarkSurrendered();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(action), action, "Неизвестное действие.");
            }
        }

        private void ApplyDouble(Seat seat, int handIndex)
        {
            // Money is withdrawn before the card, so the bet is paid for before the hand can bust.
            seat.DoubleHand(handIndex);
            DealCardToHand(seat, handIndex);
            seat.GetHand(handIndex).MarkFinished();
        }

        private void ApplySplit(Seat seat, int handIndex)
        {
            int newIndex = seat.SplitHand(handIndex);
            _events.Add(RoundEvent.HandSplit(seat.Index, handIndex));

            // Each split hand receives its second card immediately, the original first.
            DealCardToHand(seat, handIndex);
            DealCardToHand(seat, newIndex);

            FinishIfSplitAceIsDone(seat, handIndex);
            FinishIfSplitAceIsDone(seat, newIndex);
        }

        /// <summary>
        /// С тузом от сплита добирать нельзя, когда правило такое: рука получает
        /// ровно одну карту и заканчивает ход сразу.
        /// </summary>
        private void FinishIfSplitAceIsDone(Seat seat, int handIndex)
        {
            Hand hand = seat.GetHand(handIndex);
            // An empty hand is skipped so that Cards[0] is never read out of range.
            if (_rules.HitSplitAcesAllowed || hand.Cards.Count == 0)
                return;
            if (hand.Cards[0].Rank == Rank.Ace)
                hand.MarkFinished();
        }

        /// <remarks>
        /// У дилера нет провайдера: он открывает закрытую карту и добирает по
        /// правилу стола, пока у игроков есть живые руки.
        /// </remarks>
        private void RunDealerTurn(IReadOnlyList<Seat> seats)
        {
            Phase = RoundPhase.DealerTurn;
            RevealHoleCard();
            // With every hand busted, surrendered or natural, the hole card is still revealed, but
            // the dealer draws nothing.
            if (!HasLiveHand(seats))
                return;

            while (ShouldDealerHit())
                DealCardToDealer(faceUp: true);
        }

        private void RevealHoleCard()
        {
            // Idempotent. The dealer-natural path reveals early, and the dealer turn must not
            // report the card twice.
            if (IsHoleCardRevealed || _dealerCards.Count < 2)
                return;
            IsHoleCardRevealed = true;
            _events.Add(RoundEvent.HoleCardRevealed(_dealerCards[1]));
        }

        private bool ShouldDealerHit()
        {
            int total = HandValue.GetBestValue(_dealerCards);
            if (total < DealerStandsOn)
                return true;
            if (total > DealerStandsOn)
                return false;

            // Hard 17 always stands. Soft 17, such as A + 6, draws only under the Hit rule.
            return _rules.DealerSoft17 == Soft17Rule.Hit && HandValue.IsSoft(_dealerCards);
        }

        private static bool HasLiveHand(IReadOnlyList<Seat> seats)
        {
            for (int s = 0; s < seats.Count; s++)
            {
                IReadOnlyList<Hand> hands = seats[s].Hands;
                for (int h = 0; h < hands.Count; h++)
                {
                    Hand hand = hands[h];
                    if (hand.IsBust || hand.IsSurrendered || hand.IsNatural)
                        continue;
                    return true;
                }
            }
            return false;
        }

        /// <remarks>
        /// Страховка рассчитывается до расчёта рук: от неё не зависит ни один исход руки.
        /// </remarks>
        private IReadOnlyList<RoundEvent> FinishRound(IReadOnlyList<Seat> seats)
        {
            Phase = RoundPhase.Settlement;
            // The natural is computed once from the two dealt cards, before settling any hand.
            bool dealerNatural = IsDealerNatural();

            for (int i = 0; i < seats.Count; i++)
                SettleSeat(seats[i], dealerNatural);

            Phase = RoundPhase.Finished;
            _events.Add(RoundEvent.RoundEnded());
            return _events;
        }

        private void SettleSeat(Seat seat, bool dealerNatural)
        {
            // Insurance is settled before hands and depends only on the dealer natural.
            if (seat.InsuranceAmount > 0)
            {
                Payout insurance = PayoutCalculator.SettleInsurance(seat.InsuranceAmount, dealerNatural);
                seat.ApplyPayout(insurance);
                _events.Add(RoundEvent.InsuranceSettled(seat.Index, insurance.Returned));
            }

            for (int h = 0; h < seat.Hands.Count; h++)
                SettleHand(seat, h, dealerNatural);
        }

        private void SettleHand(Seat seat, int handIndex, bool dealerNatural)
        {
            Hand hand = seat.GetHand(handIndex);
            HandOutcome outcome = ResolveOutcome(hand, dealerNatural);
            Payout payout = PayoutCalculator.Settle(outcome, hand.Bet, _rules);

            seat.ApplyPayout(payout);
            _events.Add(RoundEvent.HandSettled(seat.Index, handIndex, outcome, payout.Returned));
        }

        private HandOutcome ResolveOutcome(Hand hand, bool dealerNatural)
        {
            // Surrender and bust are decided before naturals. A busted hand loses even when the
            // dealer also busts.
            if (hand.IsSurrendered)
                return HandOutcome.Surrendered;
            if (hand.IsBust)
                return HandOutcome.Bust;

            bool handIsBlackjack = IsPaidAsBlackjack(hand);
            if (handIsBlackjack || dealerNatural)
                return ResolveAgainstNaturals(handIsBlackjack, dealerNatural);

            return CompareWithDealer(hand.Total);
        }

        /// <summary>
        /// При двух натуралах — ничья; натуральная рука дилера бьёт любую
        /// ненатуральную руку игрока.
        /// </summary>
        private static HandOutcome ResolveAgainstNaturals(bool handIsBlackjack, bool dealerNatural)
        {
            if (handIsBlackjack && dealerNatural)
                return HandOutcome.Push;
            if (!handIsBlackjack)
                return HandOutcome.Lose;
            return HandOutcome.Blackjack;
        }

        private HandOutcome CompareWithDealer(int handTotal)
        {
            int dealerTotal = HandValue.GetBestValue(_dealerCards);
            // A dealer bust pays every hand that reached this point, since busted hands were
            // resolved earlier.
            if (dealerTotal > HandValue.MaxValue)
                return HandOutcome.Win;
            if (handTotal > dealerTotal)
                return HandOutcome.Win;
            // After the strict comparison, this is equality: 19 against 19 is a push.
            if (handTotal >= dealerTotal)
                return HandOutcome.Push;
            return HandOutcome.Lose;
        }

        /// <summary>
        /// Натуральная рука, а также — при
        /// <see cref="RulesConfig.SplitHandTwentyOneIsBlackjack"/> — двадцать одно
        /// из двух карт после сплита.
        /// </summary>
        private bool IsPaidAsBlackjack(Hand hand)
        {
            if (hand.IsNatural)
                return true;

            // A split hand is never IsNatural. This rule alone lets split twenty-one be paid as a
            // blackjack.
            return _rules.SplitHandTwentyOneIsBlackjack
                && hand.IsFromSplit
                && hand.Cards.Count == 2
                && hand.Total == HandValue.MaxValue;
        }

        /// <summary>
        /// Valid only after dealing. In an empty round no card exists, so reading it would throw.
        /// </summary>
        private Card DealerUpCard => _dealerCards[0];

        /// <summary>
        /// Only the two-card dealer hand counts. Twenty-one reached by drawing is not a natural.
        /// </summary>
        private bool IsDealerNatural() =>
            _dealerCards.Count == 2 && HandValue.GetBestValue(_dealerCards) == HandValue.MaxValue;

        private static IActionProvider GetProvider(Seat seat)
        {
            if (seat.Provider == null)
                throw new InvalidOperationException($"У места {seat.Index} нет источника решений.");
            return seat.Provider;
        }
    }
}
