/*
 * Seat gesture names and the contract for an avatar that plays them.
 */
namespace Platform.View.Avatars
{
    public enum SeatGesture
    {
        None,
        TapTable,
        WaveOff,
        Cheer,
        Despair
    }

    public interface ISeatAvatar
    {
        void Play(SeatGesture gesture);
    }
}
