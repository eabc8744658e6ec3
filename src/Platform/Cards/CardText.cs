/*
 * Short text of a card for HUDs: the rank as a letter (T, B, D, K, as the Blackjack debug HUD draws them) or its number, then the suit
 * glyph.
 */
namespace Platform.Cards
{
    public static class CardText
    {
        public static string Short(Card card) => RankText(card.Rank) + SuitText(card.Suit);

        public static string RankText(Rank rank)
        {
            switch (rank)
            {
                case Rank.Ace: return "T";
                case Rank.Jack: return "B";
                case Rank.Queen: return "D";
                case Rank.King: return "K";
                default: return ((int)rank).ToString();
            }
        }

        public static string SuitText(Suit suit)
        {
            switch (suit)
            {
                case Suit.Spades: return "♠";
                case Suit.Clubs: return "♣";
                case Suit.Diamonds: return "♦";
                default: return "♥";
            }
        }
    }
}
