/*
 * Turns game events and chat emotes into avatar behaviour: which gesture the acting seat plays,
 * which reaction the other seats play, and where every face turns. The presenter calls these
 * mappings for each shown event and passes in the attacker it tracks, so ActorOf can name the seat
 * behind a beaten-off round.
 */
using Durak.Core.Client;
using Durak.Core.Game;
using Platform.View.Avatars;

namespace Durak.View.Table
{
    /// <summary>
    /// Какой жест, чья реакция и куда смотрят лица — по событию партии и по эмоции.
    /// </summary>
    public static class DurakAvatarMap
    {
        /// <summary>
        /// Only passing, taking, beating off and a game over get a gesture of their own. Every
        /// other event type maps to Default, which the presenter treats as no gesture.
        /// </summary>
        public static SeatGesture GestureOf(DurakEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case DurakEventType.Passed: return SeatGesture.Knock;
                case DurakEventType.Took: return SeatGesture.Take;
                case DurakEventType.BeatenOff: return SeatGesture.Brush;
                case DurakEventType.GameOver:
                    // A game over with Seat -1 has nobody to play Lose, so it falls back to
                    // Default.
                    return gameEvent.Seat != -1 ? SeatGesture.Lose : SeatGesture.Default;
                default: return SeatGesture.Default;
            }
        }

        // «Бита» — дело атакующего, остальное — того, чьё место в событии.
        public static int ActorOf(DurakEvent gameEvent, int attacker) =>
            gameEvent.Type == DurakEventType.BeatenOff ? attacker : gameEvent.Seat;

        public static SeatGesture GestureOf(DurakEmote emote)
        {
            switch (emote)
            {
                case DurakEmote.ThumbsUp: return SeatGesture.ThumbsUp;
                case DurakEmote.Applause: return SeatGesture.Applause;
                case DurakEmote.Facepalm: return SeatGesture.Facepalm;
                case DurakEmote.Wave: return SeatGesture.Wave;
                default: return SeatGesture.Default;
            }
        }

        // Остальные отзываются только на проигравшего в конце партии.
        public static SeatGesture ReactionOf(DurakEvent gameEvent) =>
            gameEvent.Type == DurakEventType.GameOver && gameEvent.Seat != -1
                ? SeatGesture.Laugh
                : SeatGesture.Default;

        /// <summary>
        /// Attacks, defences, throw-ins, transfers and beating off draw eyes to the cards in the
        /// middle. Turn starts, a take declaration and the take itself draw eyes to the event's
        /// seat. Keep leaves faces where they are.
        /// </summary>
        public static DurakGaze GazeOf(DurakEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case DurakEventType.Attacked:
                case DurakEventType.Defended:
                case DurakEventType.ThrownIn:
                case DurakEventType.Transferred:
                case DurakEventType.BeatenOff:
                    return DurakGaze.TableCenter;
                case DurakEventType.AttackStarted:
                case DurakEventType.DefenseStarted:
                case DurakEventType.TakeDeclared:
                case DurakEventType.Took:
                    return DurakGaze.AtSeat(gameEvent.Seat);
                case DurakEventType.GameOver:
                    return gameEvent.Seat != -1 ? DurakGaze.AtSeat(gameEvent.Seat) : DurakGaze.Forward;
                default:
                    return DurakGaze.Keep;
            }
        }
    }
}
