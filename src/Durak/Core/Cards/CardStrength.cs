/*
 * Gives each rank a strength and decides whether one card beats another under an optional trump
 * suit.
 */
using Platform.Cards;

namespace Durak.Core.Cards
{
    public static class CardStrength
    {
        /// <summary>
        /// Ace counts as 14; every other rank uses its enum's integer value.
        /// </summary>
        public static int Of(Rank rank) => rank == Rank.Ace ? 14 : (int)rank;

        /// <summary>
        /// Same suit and higher rank, or a trump over a non-trump; trump versus
        /// trump is the suit's order too.
        /// </summary>
        public static bool Beats(Card defense, Card attack, Suit? trump)
        {
            if (defense.Suit == attack.Suit)
            {
                return Of(defense.Rank) > Of(attack.Rank);
            }
            // For different suits only a trump beats, and with a null trump no card beats one of
            // another suit.
            return trump != null && defense.Suit == trump.Value;
        }
    }
}
