using Platform.Cards;

namespace Durak.Core.Bouts
{
    public readonly struct BoutPair
    {
        public BoutPair(Card attack, Card? defense)
        {
            Attack = attack;
            Defense = defense;
        }

        public Card Attack { get; }
        public Card? Defense { get; }
        public bool IsBeaten => Defense.HasValue;
    }
}
