/*
 * Lists the phases a seat's turn can be in, from idle to finished.
 */
namespace Durak.Core.Game
{
    public enum GamePhase
    {
        Idle,
        Attack,
        Defense,
        ThrowIn,
        Finished,
    }
}
