namespace Blackjack.Core.Hands
{
    /// <summary>
    /// Итог одной руки. Пока <see cref="Undecided"/>, рука ещё не доиграна.
    /// </summary>
    public enum HandOutcome
    {
        /// <summary>Рука ещё не закончена.</summary>
        Undecided,

        /// <summary>Блэкджек: туз и 10-карта первыми двумя картами.</summary>
        Blackjack,

        /// <summary>Обычный выигрыш по очкам.</summary>
        Win,

        /// <summary>Ничья с дилером — ставка возвращается.</summary>
        Push,

        /// <summary>Проигрыш.</summary>
        Lose,

        /// <summary>Перебор: очков больше 21, рука проиграна.</summary>
        Bust,

        /// <summary>Сдача: вернулась половина ставки.</summary>
        Surrendered
    }
}
