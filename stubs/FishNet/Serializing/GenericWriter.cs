/* Stand-in for the FishNet networking library: GenericWriter<T> / GenericReader<T>, where the
 * generated serializers register the write and read methods of a type, and the copy an RPC
 * argument makes through them: written to bytes and read back, as if it crossed the network. */
using System;
using System.Collections.Generic;

namespace FishNet.Serializing
{
    public static class GenericWriter<T>
    {
        public static Action<Writer, T> Write { get; private set; }

        public static void SetWrite(Action<Writer, T> value)
        {
            Write = value;
            Serializers.Copies[typeof(T)] = Serializers.Copy<T>;
        }
    }

    public static class GenericReader<T>
    {
        public static Func<Reader, T> Read { get; private set; }

        public static void SetRead(Func<Reader, T> value) { Read = value; }
    }

    internal static class Serializers
    {
        internal static readonly Dictionary<Type, Func<object, object>> Copies = new Dictionary<Type, Func<object, object>>();

        /// <summary>The value as the other side gets it: through the registered writer and reader
        /// when the type has them; a plain value as it is; a class with no writer is refused.</summary>
        internal static object Pass(Type type, object value)
        {
            if (Copies.TryGetValue(type, out Func<object, object> copy)) return copy(value);
            if (type.IsClass && type != typeof(string))
                throw new InvalidOperationException(
                    "No serializer for " + type.FullName + ": register its write and read methods with GenericWriter<"
                    + type.Name + ">.SetWrite and GenericReader<" + type.Name + ">.SetRead.");
            return value;
        }

        internal static object Copy<T>(object value)
        {
            if (GenericReader<T>.Read is null)
                throw new InvalidOperationException("No reader for " + typeof(T).FullName + ": GenericReader<" + typeof(T).Name + ">.SetRead was not called.");
            var writer = new Writer();
            GenericWriter<T>.Write(writer, (T)value);
            byte[] bytes = writer.ToArray();
            var reader = new Reader(bytes);
            T copy = GenericReader<T>.Read(reader);
            if (reader.Remaining != 0)
                throw new InvalidOperationException("The reader of " + typeof(T).FullName + " left " + reader.Remaining + " of " + bytes.Length + " bytes unread.");
            return copy;
        }
    }
}
