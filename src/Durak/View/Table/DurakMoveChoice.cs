/*
 * Turns a played card into a decision, given which kinds of play are allowed, the bout's pairs and
 * the trump. Defence is tried first through PairToBeat, then transfer, attack and throw-in, in
 * that order. An explicit transfer request bypasses all of that and succeeds only when a transfer
 * is allowed.
 */
using System.Collections.Generic;
using Durak.Core.Bouts;
using Durak.Core.Cards;
using Durak.Core.Game;
using Platform.Cards;

namespace Durak.View.Table
{
    /// <summary>
    /// The seat's decision from a played card: pure rules, free of cameras, input and coroutines.
    /// </summary>
    public static class DurakMoveChoice
    {
        public const int NoPair = -1;

        /// <summary>
        /// The decision from the card the seat played: a transfer when one is asked for, else
        /// defend the open pair they selected or the first one the card beats, else transfer,
        /// attack or throw in as the plays allow. False for a card nothing on the table allows,
        /// so the pick carries on waiting for a card that fits.
        /// </summary>
        public static bool TryForCard(CardPlay plays, Card card, IReadOnlyList<BoutPair> table,
                                      Suit? trump, int selectedPair, bool transfer,
                                      out DurakDecision decision)
        {
            var canTransfer = (plays & CardPlay.Transfer) != 0;
            // Looked up only when defence is allowed, so a card that could beat a pair still
            // attacks or throws in when Defend is off.
            var pairToBeat = (plays & CardPlay.Defend) != 0
                ? PairToBeat(card, table, trump, selectedPair) : NoPair;
            // An explicit transfer never falls back to defence or attack: without the Transfer
            // flag it fails with a default decision.
            if (transfer)
            {
                decision = canTransfer ? DurakDecision.Transfer(card) : default;
                return canTransfer;
            }
            if (pairToBeat != NoPair)
            {
                decision = DurakDecision.Defend(pairToBeat, card);
                return true;
            }

            return TryNonDefense(plays, card, out decision);
        }

        private static bool TryNonDefense(CardPlay plays, Card card, out DurakDecision decision)
        {
            if ((plays & CardPlay.Transfer) != 0)
            {
                decision = DurakDecision.Transfer(card);
                return true;
            }
            if ((plays & CardPlay.Attack) != 0)
            {
                decision = DurakDecision.Attack(card);
                return true;
            }

            var throwIn = (plays & CardPlay.ThrowIn) != 0;
            decision = throwIn ? DurakDecision.ThrowIn(card) : default;
            return throwIn;
        }

        /// <summary>
        /// The open pair a played card beats: the selected one when it can, else the first open
        /// one it can, else <see cref="NoPair"/>.
        /// </summary>
        public static int PairToBeat(Card card, IReadOnlyList<BoutPair> table, Suit? trump, int selectedPair)
        {
            // CanBeat checks bounds, so a NoPair or stale selection just falls through to the
            // scan. Example: pair 0 is beaten, pair 1 is open, the card beats pair 1's attack and
            // the selection is -1; the method returns 1.
            if (CanBeat(card, table, trump, selectedPair)) return selectedPair;
            for (var pair = 0; pair < table.Count; pair++)
                if (CanBeat(card, table, trump, pair)) return pair;
            return NoPair;
        }

        /// <summary>The first open pair of the bout, or <see cref="NoPair"/> when it is beaten through.</summary>
        public static int FirstOpenPair(IReadOnlyList<BoutPair> table)
        {
            for (var pair = 0; pair < table.Count; pair++)
                if (!table[pair].IsBeaten) return pair;
            return NoPair;
        }

        private static bool CanBeat(Card card, IReadOnlyList<BoutPair> table, Suit? trump, int pair)
        {
            // The bounds and IsBeaten checks come first, so the Attack card of an invalid or
            // already beaten pair is never read.
            return pair >= 0 && pair < table.Count && !table[pair].IsBeaten
                   && CardStrength.Beats(card, table[pair].Attack, trump);
        }
    }
}
