/* Stand-in for the Unity engine: the base Object (name, destroyed objects equal null, Instantiate, Destroy). */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        internal bool destroyed;

        public string name
        {
            get { return this is Component c && c.gameObject is object ? c.gameObject._name : _name; }
            set { if (this is Component c && c.gameObject is object) c.gameObject._name = value; else _name = value; }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        // Destroy takes effect at the end of the frame, as in the engine.
        public static void Destroy(Object obj) { if (obj is object) World.pendingDestroy.Add(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is object) go.transform.root.gameObject.MoveToScene(World.DontDestroyScene);
        }

        public static T Instantiate<T>(T original) where T : Object =>
            (T)Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, null, true, position, rotation);

        // A GameObject or component is cloned with its whole hierarchy; references inside the
        // clone are pointed at the clone's own objects. An inactive root (a prefab the start built)
        // gives an active clone.
        private static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            if (source is null)
            {
                // An original that is neither a GameObject nor a component gets a shallow copy of
                // every field here, with references shared; Unity copies it through serialization,
                // so its non-serialized fields start at their defaults.
                Object copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root = CloneTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            root.name = source.name + "(Clone)";
            // Unity keeps the source's activeSelf, so instantiating an inactive object in the
            // engine gives an inactive clone.
            root.activeSelfFlag = source.activeSelfFlag || source.transform.parent is null;
            Transform t = root.transform;
            if (!placed)
            {
                position = parent is object ? source.transform.localPosition : source.transform.position;
                rotation = parent is object ? source.transform.localRotation : source.transform.rotation;
            }
            t.localScale = source.transform.localScale;
            if (parent is object) t.SetParentRaw(parent);
            else root.MoveToScene(World.ActiveScene);
            if (placed) t.SetPositionAndRotation(position, rotation);
            else t.SetLocalPositionAndRotation(position, rotation);
            World.Register(root);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false);
            go.activeSelfFlag = source.activeSelfFlag;
            go.tag = source.tag;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.SetLocalPositionAndRotation(source.transform.localPosition, source.transform.localRotation);
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParentRaw(go.transform);
            return go;
        }

        private static readonly Assembly Engine = typeof(Object).Assembly;

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledFlag = b.enabledFlag;
            for (Type type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (type.Assembly == Engine || IsSerialized(field))
                        CopyField(field, from, to, map);
        }

        private static bool IsSerialized(FieldInfo field) =>
            (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsDefined(typeof(NonSerializedAttribute), false) && !field.IsInitOnly;

        private static void CopyField(FieldInfo field, object from, object to, Dictionary<Object, Object> map)
        {
            if (TryCloneValue(field.GetValue(from), map, out object value)) field.SetValue(to, value);
        }

        // Values the engine serializes: objects (remapped), plain values, strings, arrays and lists,
        // and the project's [Serializable] classes and structs, copied deeply. Anything else
        // (dictionaries, delegates, other classes) is left as the clone's constructor made it.
        private static bool TryCloneValue(object value, Dictionary<Object, Object> map, out object result)
        {
            result = value;
            // A null stays null in the clone; Unity's serializer gives a null field of a
            // [Serializable] class type a fresh instance instead.
            if (value is null || value is string) return true;
            if (value is Object o) { if (map.TryGetValue(o, out Object mapped)) result = mapped; return true; }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type == typeof(decimal)) return true;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    if (TryCloneValue(array.GetValue(i), map, out object item)) copy.SetValue(item, i);
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object element in (IList)value)
                    list.Add(TryCloneValue(element, map, out object item) ? item : null);
                result = list;
                return true;
            }
            if (type.FullName.StartsWith("System.") || !type.IsValueType && !type.IsDefined(typeof(SerializableAttribute), false)) return false;
            object clone = type.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) is object)
                clone = Activator.CreateInstance(type, true);
            for (Type t = type; t is object && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (type.IsValueType || IsSerialized(field))
                        CopyField(field, value, clone, map);
            result = clone;
            return true;
        }
    }
}
