/*
 * Names the gestures a seated avatar can play and the single call that asks it to play one.
 */
namespace Platform.View.Avatars {
    public enum SeatGesture {
        None,
        TapTable,
        WaveOff,
        Cheer,
        Despair,
        SlamTable,
        Clap,
        Bito,
        Nose,
        Pistol,
        MiddleFinger,
        MiddleFingerToAll
    }

    public interface ISeatAvatar {
        void Play(SeatGesture gesture);
    }
}
