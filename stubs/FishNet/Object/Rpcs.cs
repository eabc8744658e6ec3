/* Stand-in for the FishNet networking library: the routing of remote calls, done where the real
 * library generates code. Every NetworkBehaviour method marked [ServerRpc], [ObserversRpc] or
 * [TargetRpc] in the loaded assemblies is patched with Lib.Harmony: a call is queued as a message
 * (its arguments written and read back through their registered serializers) and the method runs
 * when the message is delivered at the next network tick:
 *   ServerRpc     on the server, from the local client; its last NetworkConnection parameter is set
 *                 to the sender's connection;
 *   ObserversRpc  on the local client, when it observes the object;
 *   TargetRpc     on the local client, when its first argument is the local client's connection.
 * The project is built in Debug, so the patched methods are not inlined into their callers. */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FishNet.Connection;
using FishNet.Serializing;
using HarmonyLib;
using UnityEngine;

namespace FishNet.Object
{
    internal static class Rpcs
    {
        private static readonly Harmony Harmony = new Harmony("FishNet.StandIn.Rpcs");
        private static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();
        private static readonly Dictionary<MethodBase, Attribute> Marks = new Dictionary<MethodBase, Attribute>();

        // The call being delivered: it runs instead of being queued again.
        [ThreadStatic] private static MethodBase _delivering;
        [ThreadStatic] private static object _deliveringTo;

        internal static void PatchLoadedAssemblies()
        {
            var prefix = new HarmonyMethod(typeof(Rpcs).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic));
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !Scanned.Add(assembly)) continue;
                if (assembly != typeof(Rpcs).Assembly && !assembly.GetReferencedAssemblies().Any(r => r.Name == "FishNet")) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t is object).ToArray(); }
                foreach (Type type in types)
                {
                    if (!type.IsSubclassOf(typeof(NetworkBehaviour))) continue;
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        Attribute mark = (Attribute)method.GetCustomAttribute<ServerRpcAttribute>()
                            ?? (Attribute)method.GetCustomAttribute<ObserversRpcAttribute>()
                            ?? method.GetCustomAttribute<TargetRpcAttribute>();
                        if (mark is null) continue;
                        Marks[method] = mark;
                        Harmony.Patch(method, prefix);
                    }
                }
            }
        }

        private static bool Prefix(object __instance, MethodBase __originalMethod, object[] __args)
        {
            if (ReferenceEquals(__instance, _deliveringTo) && __originalMethod.Equals(_delivering))
            {
                _delivering = null;
                _deliveringTo = null;
                return true;
            }
            Send((NetworkBehaviour)__instance, (MethodInfo)__originalMethod, (object[])__args.Clone());
            return false;
        }

        private static void Send(NetworkBehaviour behaviour, MethodInfo method, object[] args)
        {
            Attribute mark = Marks[method];
            if (mark is ServerRpcAttribute serverRpc)
            {
                if (!behaviour.IsClientInitialized)
                {
                    Debug.LogWarning("Cannot call " + method.Name + ": the object is not started on the client.");
                    return;
                }
                if (serverRpc.RequireOwnership && !behaviour.IsOwner)
                {
                    Debug.LogWarning("Cannot call " + method.Name + ": the local client does not own the object.");
                    return;
                }
                NetworkConnection sender = behaviour.LocalConnection;
                Pass(method, args);
                behaviour.NetworkManager.Send(() =>
                {
                    if (!behaviour.IsServerInitialized) return;
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length > 0 && parameters[parameters.Length - 1].ParameterType == typeof(NetworkConnection))
                        args[parameters.Length - 1] = sender;
                    Deliver(behaviour, method, args);
                });
                return;
            }
            if (!behaviour.IsServerInitialized)
            {
                Debug.LogWarning("Cannot call " + method.Name + ": the object is not spawned on the server.");
                return;
            }
            NetworkConnection local = behaviour.LocalConnection;
            bool toLocal = mark is ObserversRpcAttribute
                ? local is object && behaviour.Observers.Contains(local)
                : args.Length > 0 && args[0] is NetworkConnection target && target.IsLocalClient;
            if (!toLocal) return;
            Pass(method, args);
            behaviour.NetworkManager.Send(() =>
            {
                if (behaviour.IsClientInitialized) Deliver(behaviour, method, args);
            });
        }

        // The arguments as the other side reads them (NetworkConnections stay as they are).
        private static void Pass(MethodInfo method, object[] args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            for (int i = 0; i < args.Length; i++)
                if (parameters[i].ParameterType != typeof(NetworkConnection))
                    args[i] = Serializers.Pass(parameters[i].ParameterType, args[i]);
        }

        private static void Deliver(NetworkBehaviour behaviour, MethodInfo method, object[] args)
        {
            _delivering = method;
            _deliveringTo = behaviour;
            try { method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null); }
            finally { _delivering = null; _deliveringTo = null; }
        }
    }
}
