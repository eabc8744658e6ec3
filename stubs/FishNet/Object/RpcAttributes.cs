/* Stand-in for the FishNet networking library: the marks of remote calls. Rpcs patches the marked
 * methods so that a call becomes a message. */
using System;

namespace FishNet.Object
{
    /// <summary>Client to server. A last NetworkConnection parameter (default null) receives the
    /// sending client's connection.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    /// <summary>Server to every observing client.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ObserversRpcAttribute : Attribute { }

    /// <summary>Server to the client whose connection is the first argument.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TargetRpcAttribute : Attribute { }
}
