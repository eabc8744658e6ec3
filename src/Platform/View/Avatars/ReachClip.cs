/*
 * Selects the SeatReach clip; anything other than Take uses the Play state.
 */
namespace Platform.View.Avatars {
    public enum ReachClip {
        Play,
        Take
    }
}
