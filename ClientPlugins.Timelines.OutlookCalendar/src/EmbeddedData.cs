/*
 * Serves numeric constants and whole arrays that are stored as binary data. On first use, the
 * nested store loads a manifest resource whose name is built at runtime. It passes that resource
 * through ResourceStreamDecoder and reads four typed arrays, which the static Get methods index
 * into. Deserialize instead takes bytes from the caller, decodes them the same way and reads one
 * tagged array. Both readers depend on the exact field order and XOR masks in the data.
 */
using System;
using System.IO;
using System.Reflection;

internal class EmbeddedData
{
    /// <summary>
    /// Lets the store's static constructor hold GetResourceName as a delegate and call it when the
    /// instance is built.
    /// </summary>
    private delegate string ResourceNameProvider();

    /// <summary>
    /// Indexes straight into the loaded array, so an out-of-range index throws
    /// IndexOutOfRangeException. The first call to any Get method triggers the resource load.
    /// </summary>
    public static int GetInt(int index)
    {
        return ArrayStore.Instance.Ints[index];
    }

    public static long GetLong(int index)
    {
        return ArrayStore.Instance.Longs[index];
    }

    public static float GetFloat(int index)
    {
        return ArrayStore.Instance.Floats[index];
    }

    public static double GetDouble(int index)
    {
        return ArrayStore.Instance.Doubles[index];
    }

    /// <summary>
    /// The stream returned by the decoder is disposed when the read finishes, whether it returns or
    /// throws.
    /// </summary>
    public static Array Deserialize(byte[] data)
    {
        using Stream stream = ResourceStreamDecoder.Decode(new MemoryStream(data));
        return ArrayStore.ReadObject(stream);
    }

    /// <summary>
    /// Builds the manifest resource name by XORing each character of a stored literal with a fixed
    /// mask, walking from the last character to the first.
    /// </summary>
    public static string GetResourceName()
    {
        char[] chars = "u|".ToCharArray();
        int index = chars.Length;
        while (--index >= 0)
        {
            chars[index] = (char)((uint)chars[index] ^ 0x5Du);
        }

        return new string(chars);
    }

    private sealed class ArrayStore
    {
        internal int[] Ints;

        internal long[] Longs;

        internal float[] Floats;

        internal double[] Doubles;

        private static readonly ResourceNameProvider resourceName;

        public static readonly ArrayStore Instance;

        /// <summary>
        /// Assigns the delegate before creating the instance, because the private constructor calls
        /// it.
        /// </summary>
        static ArrayStore()
        {
            resourceName = GetResourceName;
            Instance = new ArrayStore();
        }

        private ArrayStore()
        {
            Stream stream = ResourceStreamDecoder.Decode(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName()));
            Load(stream);
        }

        /// <summary>
        /// Each section is a masked Int32 count followed by that many values. A count of zero or
        /// less reads no values and leaves the field null. Values are filled from the last index
        /// down, so the data lists them in reverse order. Ints and Longs are unmasked with fixed
        /// XOR values, while floats and doubles are read as stored.
        /// </summary>
        private void Load(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            int count = reader.ReadInt32() ^ 299209634;
            if (count > 0)
            {
                Ints = new int[count];
                while (--count >= 0)
                {
                    Ints[count] = reader.ReadInt32() ^ 1306479638;
                }
            }

            count = reader.ReadInt32() ^ 1335401546;
            if (count > 0)
            {
                Longs = new long[count];
                while (--count >= 0)
                {
                    Longs[count] = reader.ReadInt64() ^ 1280189503L;
                }
            }

            count = reader.ReadInt32() ^ 173005028;
            if (count > 0)
            {
                Floats = new float[count];
                while (--count >= 0)
                {
                    Floats[count] = reader.ReadSingle();
                }
            }

            count = reader.ReadInt32() ^ 1028658466;
            if (count > 0)
            {
                Doubles = new double[count];
                while (--count >= 0)
                {
                    Doubles[count] = reader.ReadDouble();
                }
            }
        }

        /// <summary>
        /// The header is a masked length, a type-name string and a one-byte type code. Codes 1 and
        /// 2 read bytes and chars directly, and the type name is only resolved for other codes.
        /// </summary>
        internal static Array ReadObject(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            int length = reader.ReadInt32() ^ 2065031686;
            string typeName = reader.ReadString();
            byte typeCode = reader.ReadByte();

            if (typeCode == 1)
            {
                byte[] buffer = new byte[length];
                reader.Read(buffer, 0, length);
                return buffer;
            }

            if (typeCode == 2)
            {
                return reader.ReadChars(length);
            }

            // Passing true to Type.GetType makes it throw if the name does not resolve, rather
            // than return null.
            Array array = Array.CreateInstance(Type.GetType(typeName, true), length);
            Fill(typeCode, array, length, reader);
            return array;
        }

        /// <summary>
        /// Each code picks one BinaryReader method, and each value is boxed and stored with
        /// SetValue. The read type must therefore match the array's element type. An unknown code
        /// throws InvalidOperationException on the first element.
        /// </summary>
        private static void Fill(byte typeCode, Array array, int length, BinaryReader reader)
        {
            for (int index = 0; index < length; index++)
            {
                object value;
                switch (typeCode)
                {
                    case 3:
                        value = reader.ReadBoolean();
                        break;
                    case 4:
                        value = reader.ReadDouble();
                        break;
                    case 5:
                        value = reader.ReadInt16();
                        break;
                    case 6:
                        value = reader.ReadInt32();
                        break;
                    case 7:
                        value = reader.ReadInt64();
                        break;
                    case 8:
                        value = reader.ReadSByte();
                        break;
                    case 9:
                        value = reader.ReadSingle();
                        break;
                    case 10:
                        value = reader.ReadUInt16();
                        break;
                    case 11:
                        value = reader.ReadUInt32();
                        break;
                    case 12:
                        value = reader.ReadUInt64();
                        break;
                    case 13:
                        value = reader.ReadDecimal();
                        break;
                    default:
                        throw new InvalidOperationException();
                }

                array.SetValue(value, index);
            }
        }
    }
}
