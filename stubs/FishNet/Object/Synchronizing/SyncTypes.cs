/* Stand-in for the FishNet networking library: how a NetworkBehaviour's sync fields learn their
 * behaviour when its object spawns (the real library does this in generated code). */
using System;
using System.Reflection;

namespace FishNet.Object.Synchronizing
{
    internal interface ISyncType
    {
        void Initialize(NetworkBehaviour owner);
    }

    internal static class SyncTypes
    {
        internal static void Initialize(NetworkBehaviour behaviour)
        {
            for (Type type = behaviour.GetType(); type != typeof(NetworkBehaviour); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.GetValue(behaviour) is ISyncType sync) sync.Initialize(behaviour);
        }
    }
}
