/*
 * Contract for choosing a decision for a turn, where the return value says whether one was chosen.
 */
namespace Durak.Core.Game
{
    public interface IDurakDecider
    {
        bool TryDecide(DurakTurn turn, out DurakDecision decision);
    }
}
