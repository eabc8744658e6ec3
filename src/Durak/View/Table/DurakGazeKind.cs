/*
 * Names the kinds of gaze a player at the table can take.
 */
namespace Durak.View.Table
{
    /// <summary>Куда смотрит игрок за столом.</summary>
    public enum DurakGazeKind
    {
        Keep,
        TableCenter,
        Seat,
        Forward
    }
}
