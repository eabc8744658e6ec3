/*
 * Converts between a card's index in a hand and a cursor position on a 0–1000 scale; cards are
 * spaced evenly from 0 to 1000 so that the two functions invert each other.
 */
namespace Durak.Core.Client;

/// <summary>
/// Курсор над рукой как доля ширины полосы карт в тысячных, независимо от ширины поля и
/// числа карт.
/// </summary>
public static class CardPointing
{
    /// <summary>Курсора над полосой нет.</summary>
    public const short None = -1;

    /// <summary>Полная ширина полосы.</summary>
    public const short Full = 1000;

    /// <summary>Доля ширины, над которой лежит карта index из count; None вне руки.</summary>
    public static short Of(int index, int count)
    {
        if (index < 0 || index >= count)
            return None;

        // Example with five cards: indexes 0, 1, 2 and 4 give 0, 250, 500 and 1000; a single card
        // sits at 500.
        return count == 1 ? (short)(Full / 2) : (short)(index * Full / (count - 1));
    }

    /// <summary>Карта под долей при полосе из count карт; −1, когда курсора нет или рука пуста.</summary>
    public static int IndexOf(short pointing, int count)
    {
        if (pointing is < 0 or > Full || count <= 0)
            return -1;

        // Adding half of Full rounds to the nearest card. Example with five cards: 370 gives (1480
        // + 500) / 1000 = 1, and 500 gives 2; with one card every position gives 0.
        return (pointing * (count - 1) + Full / 2) / Full;
    }
}
