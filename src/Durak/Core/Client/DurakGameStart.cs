namespace Durak.Core.Client;

/// <summary>
/// Начало одной партии серии.
/// </summary>
public readonly struct DurakGameStart
{
    /// <summary>Создает описание начала партии.</summary>
    public DurakGameStart(int number, int playerCount, int deckCount, int viewer, bool isReplay)
    {
        this.Number = number;
        this.PlayerCount = playerCount;
        this.DeckCount = deckCount;
        this.Viewer = viewer;
        this.IsReplay = isReplay;
    }

    /// <summary>Номер партии серии.</summary>
    public int Number { get; }

    /// <summary>Игроков за столом.</summary>
    public int PlayerCount { get; }

    /// <summary>Карт в колоде.</summary>
    public int DeckCount { get; }

    /// <summary>Место, чье окно показывается.</summary>
    public int Viewer { get; }

    /// <summary>Партия является повтором.</summary>
    public bool IsReplay { get; }
}
