/*
 * Rate-limits emotes per seat: each seat holds the earliest time of its next allowed emote, and
 * TryUse grants an emote and pushes that time forward.
 */
namespace Durak.Net.Table
{
    /// <summary>
    /// Не чаще одной реплики на место за время остывания.
    /// </summary>
    public sealed class EmoteLimiter
    {
        readonly double[] _nextAllowed;
        readonly double _cooldown;

        public EmoteLimiter(int seatCount, double cooldownSeconds)
        {
            _nextAllowed = new double[seatCount];
            _cooldown    = cooldownSeconds;
            // Negative infinity lets each seat's first emote pass.
            for (var i = 0; i < seatCount; i++) _nextAllowed[i] = double.NegativeInfinity;
        }

        public bool TryUse(int seat, double now)
        {
            // Example: with a 5 s cooldown, an emote at t = 3 blocks the seat until t = 8.
            if (seat < 0 || seat >= _nextAllowed.Length || now < _nextAllowed[seat])
                return false;

            _nextAllowed[seat] = now + _cooldown;
            return true;
        }
    }
}
