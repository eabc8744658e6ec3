using Blackjack.Core.Hands;
using Blackjack.Core.Round;
using Platform.View.Avatars;

namespace Blackjack.View.Avatars
{
    /// <summary>
    /// Какой жест играет аватар на месте по событию раунда: действие игрока
    /// или итог руки. Остальные события жеста не дают.
    /// </summary>
    public static class SeatAnimationMap
    {
        public static SeatGesture GetGesture(RoundEvent roundEvent)
        {
            switch (roundEvent.Type)
            {
                // Only Hit and Stand give a gesture; other actions return None.
                case RoundEventType.PlayerActed:
                    return FromAction(roundEvent.Action);

                case RoundEventType.HandSettled:
                    return FromOutcome(roundEvent.Outcome);

                default:
                    return SeatGesture.None;
            }
        }

        private static SeatGesture FromAction(PlayerAction action) => action switch
        {
            PlayerAction.Hit => SeatGesture.TapTable,
            PlayerAction.Stand => SeatGesture.WaveOff,
            _ => SeatGesture.None,
        };

        // Blackjack и перебор — одна и та же «взрывная» кривая.
        private static SeatGesture FromOutcome(HandOutcome outcome) => outcome switch
        {
            HandOutcome.Blackjack or HandOutcome.Bust => SeatGesture.Cheer,
            HandOutcome.Win or HandOutcome.Lose => SeatGesture.Despair,
            _ => SeatGesture.None,
        };
    }
}
