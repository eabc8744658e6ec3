/*
 * Settings enums for a game: the deck size, who may throw in, and whether there is a single trump
 * suit; DurakRules holds one choice of each and checks a player count against the deck.
 */
using System;

namespace Durak.Core.Rules
{
    public enum DeckSize
    {
        /// <summary>
        /// Each value equals the deck's card count.
        /// </summary>
        Small36 = 36,
        Full52 = 52,
    }

    public enum ThrowInMode
    {
        /// <summary>
        /// Every seat but the defender throws in.
        /// </summary>
        Everyone,

        /// <summary>
        /// Only the defender's two neighbors; everyone else's throw-in option
        /// is off.
        /// </summary>
        Neighbors,
    }

    public enum TrumpMode
    {
        Single,
        None,
    }

    /// <summary>Правила одной партии.</summary>
    public sealed class DurakRules
    {
        /// <summary>Карт на руке при раздаче.</summary>
        private const int HandSize = 6;

        public DeckSize Deck { get; set; } = DeckSize.Small36;
        public TrumpMode Trump { get; set; }
        public ThrowInMode ThrowIn { get; set; }
        public bool TransferEnabled { get; set; }

        /// <summary>
        /// Throws for fewer than two players or more than the deck deals six cards to: 6 for 36
        /// cards, 8 for 52.
        /// </summary>
        public void Validate(int players)
        {
            if (players < 2 || players * HandSize > (int)Deck)
                throw new ArgumentOutOfRangeException(nameof(players), players, $"Колода {(int)Deck} карт не раздаётся на {players} игроков.");
        }
    }
}
