/* Stand-in for the FishNet networking library: namespaces the project's generated serializer files
 * import without using anything from them; each holds one empty type so the imports compile. */
namespace FishNet.Serializing.Helping { internal static class Placeholder { } }
namespace FishNet.Documenting { internal static class Placeholder { } }
namespace FishNet.Managing.Logging { internal static class Placeholder { } }
namespace FishNet.Broadcast.Helping { internal static class Placeholder { } }
namespace GameKit.Dependencies.Utilities.Types { internal static class Placeholder { } }
