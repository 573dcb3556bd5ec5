// Stand-in for Mirror (networking library): byte writer and reader with the built-in writers/readers and the Writer<T>/Reader<T> registry. Not the real library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public class NetworkWriter
    {
        private byte[] buffer = new byte[256];
        public int Position;

        public void Reset()
        {
            Position = 0;
        }

        public void WriteByte(byte value)
        {
            WriteRaw(value, 1);
        }

        public void WriteBytes(byte[] array, int offset, int count)
        {
            EnsureCapacity(Position + count);
            Buffer.BlockCopy(array, offset, buffer, Position, count);
            Position += count;
        }

        // Fixed-size little-endian value of up to 8 bytes.
        internal void WriteRaw(ulong value, int size)
        {
            EnsureCapacity(Position + size);
            for (int i = 0; i < size; i++)
            {
                buffer[Position++] = (byte)(value >> (8 * i));
            }
        }

        private void EnsureCapacity(int size)
        {
            if (buffer.Length < size)
            {
                Array.Resize(ref buffer, Math.Max(size, buffer.Length * 2));
            }
        }

        public byte[] ToArray()
        {
            byte[] data = new byte[Position];
            Buffer.BlockCopy(buffer, 0, data, 0, Position);
            return data;
        }

        // Writes a value with the Write… extension method for its type (the game's own functions or the built-in ones).
        public void Write<T>(T value)
        {
            // When no writer exists for T, this stub throws NotSupportedException on the first
            // lookup. Mirror logs an error and writes nothing.
            Writer<T>.Get()(this, value);
        }
    }

    public class NetworkReader
    {
        private readonly byte[] buffer;
        public int Position;

        public NetworkReader(byte[] bytes)
        {
            buffer = bytes;
        }

        public int Remaining => buffer.Length - Position;

        public byte ReadByte()
        {
            return (byte)ReadRaw(1);
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0 || Remaining < count)
            {
                throw new EndOfStreamException($"NetworkReader: cannot read {count} bytes at {Position} ({Remaining} left)");
            }
            byte[] data = new byte[count];
            Buffer.BlockCopy(buffer, Position, data, 0, count);
            Position += count;
            return data;
        }

        internal ulong ReadRaw(int size)
        {
            if (Remaining < size)
            {
                throw new EndOfStreamException($"NetworkReader: cannot read {size} bytes at {Position} ({Remaining} left)");
            }
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                value |= (ulong)buffer[Position++] << (8 * i);
            }
            return value;
        }

        // Reads a value with the Read… extension method for its type.
        public T Read<T>()
        {
            // When no reader exists for T, this stub throws NotSupportedException. Mirror logs an
            // error and returns default(T).
            return Reader<T>.Get()(this);
        }
    }

    public static class NetworkWriterExtensions
    {
        public static void WriteBool(this NetworkWriter writer, bool value) => writer.WriteByte((byte)(value ? 1 : 0));
        public static void WriteUShort(this NetworkWriter writer, ushort value) => writer.WriteRaw(value, 2);
        public static void WriteInt(this NetworkWriter writer, int value) => writer.WriteRaw((uint)value, 4);
        public static void WriteULong(this NetworkWriter writer, ulong value) => writer.WriteRaw(value, 8);
        public static void WriteFloat(this NetworkWriter writer, float value) => writer.WriteRaw(BitConverter.SingleToUInt32Bits(value), 4);

        // null is size 0; otherwise the UTF-8 byte count + 1, then the bytes.
        public static void WriteString(this NetworkWriter writer, string value)
        {
            if (value == null)
            {
                writer.WriteUShort(0);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            // Mirror throws above its MaxStringLength of 32 KB of UTF-8. This stub only stops at
            // 65535 bytes, the most the size prefix can hold.
            if (bytes.Length >= ushort.MaxValue)
            {
                throw new IndexOutOfRangeException("NetworkWriter.WriteString: string too long: " + bytes.Length);
            }
            writer.WriteUShort((ushort)(bytes.Length + 1));
            writer.WriteBytes(bytes, 0, bytes.Length);
        }

        public static void WriteColor(this NetworkWriter writer, Color value)
        {
            writer.WriteFloat(value.r);
            writer.WriteFloat(value.g);
            writer.WriteFloat(value.b);
            writer.WriteFloat(value.a);
        }

        // -1 for null, else the count and each element.
        public static void WriteList<T>(this NetworkWriter writer, List<T> list)
        {
            if (list == null)
            {
                writer.WriteInt(-1);
                return;
            }
            writer.WriteInt(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                writer.Write(list[i]);
            }
        }
    }

    public static class NetworkReaderExtensions
    {
        public static bool ReadBool(this NetworkReader reader) => reader.ReadByte() != 0;
        public static ushort ReadUShort(this NetworkReader reader) => (ushort)reader.ReadRaw(2);
        public static int ReadInt(this NetworkReader reader) => (int)(uint)reader.ReadRaw(4);
        public static ulong ReadULong(this NetworkReader reader) => reader.ReadRaw(8);
        public static float ReadFloat(this NetworkReader reader) => BitConverter.UInt32BitsToSingle((uint)reader.ReadRaw(4));

        public static string ReadString(this NetworkReader reader)
        {
            ushort size = reader.ReadUShort();
            return size == 0 ? null : Encoding.UTF8.GetString(reader.ReadBytes(size - 1));
        }

        public static Color ReadColor(this NetworkReader reader) => new Color(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());

        public static List<T> ReadList<T>(this NetworkReader reader)
        {
            int count = reader.ReadInt();
            if (count < 0)
            {
                return null;
            }
            var list = new List<T>(Math.Min(count, reader.Remaining));
            for (int i = 0; i < count; i++)
            {
                list.Add(reader.Read<T>());
            }
            return list;
        }
    }

    public static class Writer<T>
    {
        public static Action<NetworkWriter, T> write;

        internal static Action<NetworkWriter, T> Get()
        {
            return write ??= (Action<NetworkWriter, T>)ReadWriters.Find(typeof(T), true)
                .CreateDelegate(typeof(Action<NetworkWriter, T>));
        }
    }

    public static class Reader<T>
    {
        public static Func<NetworkReader, T> read;

        internal static Func<NetworkReader, T> Get()
        {
            return read ??= (Func<NetworkReader, T>)ReadWriters.Find(typeof(T), false)
                .CreateDelegate(typeof(Func<NetworkReader, T>));
        }
    }

    // Without a weaver the registry is filled on first use, from the static Write…(this NetworkWriter, T) and
    // Read…(this NetworkReader) extension methods of the loaded assemblies; the game's own come first.
    internal static class ReadWriters
    {
        private static List<MethodInfo> extensions;

        private static List<MethodInfo> Extensions()
        {
            if (extensions != null)
            {
                return extensions;
            }
            var found = new List<MethodInfo>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                string name = assembly.GetName().Name ?? "";
                if (assembly.IsDynamic || name.StartsWith("System") || name.StartsWith("Microsoft") || name == "netstandard" || name == "mscorlib")
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Type type in types.Where(t => t.IsAbstract && t.IsSealed && !t.IsGenericTypeDefinition))
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                    {
                        ParameterInfo[] ps = method.GetParameters();
                        if (!method.IsGenericMethodDefinition && method.IsDefined(typeof(ExtensionAttribute), false)
                            && ps.Length >= 1 && (ps[0].ParameterType == typeof(NetworkWriter) || ps[0].ParameterType == typeof(NetworkReader)))
                        {
                            found.Add(method);
                        }
                    }
                }
            }
            extensions = found.OrderBy(m => m.DeclaringType.Assembly == typeof(ReadWriters).Assembly ? 1 : 0).ToList();
            return extensions;
        }

        public static MethodInfo Find(Type type, bool writer)
        {
            MethodInfo method = Extensions().FirstOrDefault(m =>
            {
                ParameterInfo[] ps = m.GetParameters();
                return writer
                    ? m.ReturnType == typeof(void) && ps.Length == 2 && ps[0].ParameterType == typeof(NetworkWriter) && ps[1].ParameterType == type
                    : m.ReturnType == type && ps.Length == 1 && ps[0].ParameterType == typeof(NetworkReader);
            });
            if (method == null)
            {
                throw new NotSupportedException($"Mirror stand-in: no {(writer ? "Write" : "Read")} function for {type.FullName}");
            }
            return method;
        }
    }
}
