/* Stand-in for the FishNet networking library: the UDP transport Tugboat (address and port only). */
namespace FishNet.Transporting.Tugboat
{
    public class Tugboat : Transport { }
}
