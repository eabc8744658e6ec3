using Platform.Cards;

namespace Blackjack.Core.Cards
{
    /// <summary>
    /// Источник карт для раздачи. Сейчас один — <see cref="Shoe"/>. Интерфейс нужен, чтобы
    /// раунд не привязывался к башмаку напрямую и чтобы в тестах можно было подставить свою
    /// последовательность: фиксированный раунд в тесте должен раздавать заранее известные карты.
    /// </summary>
    public interface ICardSource
    {
        /// <summary>Взять следующую карту. Бросает исключение, если источник исчерпан.</summary>
        Card Draw();

        /// <summary>True, когда источник хочет, чтобы его перетасовали (достигнута отсечка).</summary>
        bool NeedsShuffle { get; }

        /// <summary>
        /// Puts the source back in full order for dealing, and NeedsShuffle becomes false again.
        /// </summary>
        void Shuffle();
    }
}
