/* Stand-in for the Unity engine: Resources.GetBuiltinResource, a named placeholder per path. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<(Type, string), Object> builtin = new Dictionary<(Type, string), Object>();

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (!builtin.TryGetValue((typeof(T), path), out Object found))
            {
                // Any path yields an empty placeholder; Unity returns null for unknown ones.
                found = (Object)Activator.CreateInstance(typeof(T), true);
                found.name = path;
                builtin[(typeof(T), path)] = found;
            }
            return (T)found;
        }
    }
}
