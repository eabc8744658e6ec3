namespace Blackjack.Core.Round
{
    /// <summary>
    /// Тип события раунда.
    /// </summary>
    public enum RoundEventType
    {
        /// <summary>Начался новый круг.</summary>
        RoundStarted,
        
        /// <summary>У игрока запрошена ставка.</summary>
        BetRequested,

        /// <summary>Игрок сделал ставку.</summary>
        BetPlaced,

        /// <summary>Карта из башмака сдана игроку или дилеру.</summary>
        CardDealt,

        /// <summary>Закрытая карта дилера открыта.</summary>
        HoleCardRevealed,

        /// <summary>Открыто окно страховки: дилер открылся тузом.</summary>
        InsuranceRequested,

        /// <summary>Игрок взял страховку.</summary>
        InsuranceTaken,

        /// <summary>Страховка рассчитана: выиграла или сгорела.</summary>
        InsuranceSettled,

        /// <summary>Начался ход игрока по одной из его рук.</summary>
        TurnStarted,

        /// <summary>Игрок совершил действие хода.</summary>
        PlayerActed,

        /// <summary>Рука разделена на две.</summary>
        HandSplit,

        /// <summary>Рука доиграна.</summary>
        HandFinished,

        /// <summary>Выплата по руке рассчитана.</summary>
        HandSettled,

        /// <summary>Круг завершён.</summary>
        RoundEnded,

        /// <summary>Башмак дошел до отсечки, потасовать карты в следующем кругу.</summary>
        ShuffleRequired
    }
}
