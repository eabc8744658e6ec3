/* Stand-in for the FishNet networking library: the mark of a broadcast message. */
namespace FishNet.Broadcast
{
    public interface IBroadcast { }
}
