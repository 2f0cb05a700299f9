/*
 * Loads tables of int, long, float and double values from an embedded assembly resource and serves
 * them by index, and rebuilds typed arrays from byte buffers. Both paths pass their stream through
 * ResourceStreamDecoder.Decode before a BinaryReader parses it. The store is built once by a
 * static constructor, so the resource is read the first time any getter touches
 * ArrayStore.Instance, and an exception there surfaces as a TypeInitializationException.
 */
using System;
using System.Reflection;
using System.IO;

internal class ArrayResources
{
	private sealed class ArrayStore
	{
		private static readonly ResourceNameProvider resourceNameProvider;

		public static readonly ArrayStore Instance;

		internal int[] IntValues;

		internal long[] LongValues;

		internal float[] FloatValues;

		internal double[] DoubleValues;

		static ArrayStore()
		{
			// The delegate must be assigned before Instance is created, because the private
			// constructor calls it; swapping these two lines would invoke a null delegate.
			resourceNameProvider = GetResourceName;
			Instance = new ArrayStore();
		}

		private ArrayStore()
		{
			Stream stream = ResourceStreamDecoder.Decode(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameProvider()));
			ReadValues(stream);
		}

		private void ReadValues(Stream stream)
		{
			BinaryReader binaryReader = new BinaryReader(stream);
			// Each section starts with an XOR-masked count; a count of zero or less leaves that
			// table null, so its getter then throws NullReferenceException.
			int count = binaryReader.ReadInt32() ^ 1612449302;
			if (count > 0)
			{
				IntValues = new int[count];
				// Slots fill from the last index down: with a count of 3 the reads land in slots
				// 2, 1, then 0.
				while (--count >= 0)
				{
					IntValues[count] = binaryReader.ReadInt32() ^ 231329940;
				}
			}
			count = binaryReader.ReadInt32() ^ 183225086;
			if (count > 0)
			{
				LongValues = new long[count];
				while (--count >= 0)
				{
					LongValues[count] = binaryReader.ReadInt64() ^ 1477148613;
				}
			}
			count = binaryReader.ReadInt32() ^ 1342757485;
			if (count > 0)
			{
				FloatValues = new float[count];
				while (--count >= 0)
				{
					// Float and double values are stored unmasked, unlike the int and long
					// sections.
					FloatValues[count] = binaryReader.ReadSingle();
				}
			}
			count = binaryReader.ReadInt32() ^ 26342702;
			if (count > 0)
			{
				DoubleValues = new double[count];
				while (--count >= 0)
				{
					DoubleValues[count] = binaryReader.ReadDouble();
				}
			}
		}

		internal static Array ReadArray(Stream stream)
		{
			BinaryReader binaryReader = new BinaryReader(stream);
			int count = binaryReader.ReadInt32() ^ 1558699441;
			// The type name is read even for tags 1 and 2, which build byte or char arrays without
			// it.
			string typeName = binaryReader.ReadString();
			byte elementType = binaryReader.ReadByte();
			if (elementType == 1)
			{
				byte[] bytes = new byte[count];
				binaryReader.Read(bytes, 0, count);
				return bytes;
			}
			if (elementType == 2)
			{
				return binaryReader.ReadChars(count);
			}
			// Passing true makes GetType throw when the name cannot be resolved instead of
			// returning null.
			Array array = Array.CreateInstance(Type.GetType(typeName, true), count);
			ReadElements(elementType, array, count, binaryReader);
			return array;
		}

		private static void ReadElements(byte elementType, Array array, int count, BinaryReader reader)
		{
			for (int i = 0; i < count; i++)
			{
				object value;
				switch (elementType)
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
						// A tag outside 3 to 13 aborts the whole read.
						throw new InvalidOperationException();
				}
				array.SetValue(value, i);
			}
		}
	}

	private delegate string ResourceNameProvider();

	public static int GetInt(int index)
	{
		return ArrayStore.Instance.IntValues[index];
	}

	public static long GetLong(int index)
	{
		return ArrayStore.Instance.LongValues[index];
	}

	public static float GetFloat(int index)
	{
		return ArrayStore.Instance.FloatValues[index];
	}

	public static double GetDouble(int index)
	{
		return ArrayStore.Instance.DoubleValues[index];
	}

	public static Array Deserialize(byte[] data)
	{
		// The decoded stream is disposed in the finally block whether ReadArray returns or throws.
		Stream stream = ResourceStreamDecoder.Decode(new MemoryStream(data));
		try
		{
			return ArrayStore.ReadArray(stream);
		}
		finally
		{
			if (stream != null)
			{
				stream.Dispose();
			}
		}
	}

	public static string GetResourceName()
	{
		// Each character is XORed with 'V', last to first, to recover the name passed to
		// GetManifestResourceStream.
		char[] array = "</\u0018\u001A2".ToCharArray();
		int num = array.Length;
		while (--num >= 0)
		{
			array[num] ^= 'V';
		}
		return new string(array);
	}
}
