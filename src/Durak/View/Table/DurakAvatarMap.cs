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
        /// Only passing, beating off and a game over get a gesture of their own. Every
        /// other event type maps to None, which the presenter treats as no gesture.
        /// </summary>
        public static SeatGesture GestureOf(DurakEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case DurakEventType.Passed: return SeatGesture.SlamTable;
                case DurakEventType.PickedUp: return SeatGesture.None;
                case DurakEventType.BeatOff: return SeatGesture.Bito;
                case DurakEventType.GameEnded:
                    // A game over with Seat -1 has nobody to play Despair, so it falls back to
                    // None.
                    return gameEvent.Seat != -1 ? SeatGesture.Despair : SeatGesture.None;
                default: return SeatGesture.None;
            }
        }

        // «Бита» — дело атакующего, остальное — того, чьё место в событии.
        public static int ActorOf(DurakEvent gameEvent, int attacker) =>
            gameEvent.Type == DurakEventType.BeatOff ? attacker : gameEvent.Seat;

        public static SeatGesture GestureOf(DurakEmote emote)
        {
            switch (emote)
            {
                case DurakEmote.Nose: return SeatGesture.Nose;
                case DurakEmote.Pistol: return SeatGesture.Pistol;
                case DurakEmote.MiddleFinger: return SeatGesture.MiddleFinger;
                case DurakEmote.MiddleFingerToAll: return SeatGesture.MiddleFingerToAll;
                default: return SeatGesture.None;
            }
        }

        // Остальные отзываются только на проигравшего в конце партии.
        public static SeatGesture ReactionOf(DurakEvent gameEvent) =>
            gameEvent.Type == DurakEventType.GameEnded && gameEvent.Seat != -1
                ? SeatGesture.Cheer
                : SeatGesture.None;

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
                case DurakEventType.BeatOff:
                    return DurakGaze.TableCenter;
                case DurakEventType.BoutStarted:
                case DurakEventType.TakeDeclared:
                case DurakEventType.PickedUp:
                    return DurakGaze.AtSeat(gameEvent.Seat);
                case DurakEventType.GameEnded:
                    return gameEvent.Seat != -1 ? DurakGaze.AtSeat(gameEvent.Seat) : DurakGaze.Forward;
                default:
                    return DurakGaze.Keep;
            }
        }
    }
}
