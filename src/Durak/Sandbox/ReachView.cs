/*
 * Camera angles the panel's buttons choose for the main and inset cameras.
 */
namespace Durak.Sandbox
{
    /// <summary>The point of view the stand is currently looking from.</summary>
    public enum ReachView
    {
        Eyes,
        Side,
        Opposite,
        Face,
    }
}
