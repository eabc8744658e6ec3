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
                case RoundEventType.PlayerAction:
                    return FromAction(roundEvent.Action);

                case RoundEventType.HandResolved:
                    return FromOutcome(roundEvent.Outcome);

                default:
                    return SeatGesture.None;
            }
        }

        private static SeatGesture FromAction(PlayerAction action) => action switch
        {
            PlayerAction.Hit => SeatGesture.Hit,
            PlayerAction.Stand => SeatGesture.Stand,
            _ => SeatGesture.None,
        };

        // Blackjack и перебор — одна и та же «взрывная» кривая.
        private static SeatGesture FromOutcome(HandOutcome outcome) => outcome switch
        {
            HandOutcome.Blackjack or HandOutcome.Bust => SeatGesture.Blackjack,
            HandOutcome.PlayerWin or HandOutcome.DealerWin => SeatGesture.Shrug,
            _ => SeatGesture.None,
        };
    }
}
