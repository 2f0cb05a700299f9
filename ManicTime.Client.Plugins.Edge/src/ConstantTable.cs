/*
 * Loads tables of int, long, float and double constants from a decoded manifest resource on first
 * use and serves them by index, and also rebuilds typed arrays from encoded byte blobs. The loader
 * is a lazily created singleton, so the resource is read once and every later Get call just
 * indexes the cached arrays.
 */
using System;
using System.IO;
using System.Reflection;

internal class ConstantTable
{
	private sealed class ConstantLoader
	{
		/// <summary>
		/// Static initializers run in textual order, so nameProvider must stay above Instance, or
		/// the constructor would call a null delegate.
		/// </summary>
		private static readonly ConstantTable.ResourceNameProvider nameProvider = new ConstantTable.ResourceNameProvider(ConstantTable.GetResourceName);

		public static readonly ConstantTable.ConstantLoader Instance = new ConstantTable.ConstantLoader();

		internal int[] ints;

		internal long[] longs;

		internal float[] floats;

		internal double[] doubles;

		private ConstantLoader()
		{
			Stream stream = ResourceStreamDecoder.Decode(Assembly.GetExecutingAssembly().GetManifestResourceStream(ConstantTable.ConstantLoader.nameProvider()));
			this.Load(stream);
		}

		/// <summary>
		/// Each section is a masked count followed by that many values, read in the order ints,
		/// longs, floats, doubles; a non-positive count leaves that array null and reads nothing.
		/// Arrays fill from the last index down, so the first value in the stream lands at index
		/// count - 1, and only ints and longs are XOR-masked.
		/// </summary>
		private void Load(Stream stream)
		{
			BinaryReader binaryReader = new BinaryReader(stream);
			int count = binaryReader.ReadInt32() ^ 990186763;
			if (count > 0)
			{
				this.ints = new int[count];
				while ((count -= 1) >= 0)
				{
					this.ints[count] = binaryReader.ReadInt32() ^ 193806331;
				}
			}
			count = binaryReader.ReadInt32() ^ 1821080478;
			if (count > 0)
			{
				this.longs = new long[count];
				while ((count -= 1) >= 0)
				{
					// The mask is a positive int widened to long, so the upper 32 bits of each
					// stored long pass through unchanged.
					this.longs[count] = binaryReader.ReadInt64() ^ 946560952;
				}
			}
			count = binaryReader.ReadInt32() ^ 942584230;
			if (count > 0)
			{
				this.floats = new float[count];
				while ((count -= 1) >= 0)
				{
					this.floats[count] = binaryReader.ReadSingle();
				}
			}
			count = binaryReader.ReadInt32() ^ 1713339154;
			if (count > 0)
			{
				this.doubles = new double[count];
				while ((count -= 1) >= 0)
				{
					this.doubles[count] = binaryReader.ReadDouble();
				}
			}
		}

		internal static Array ReadArray(Stream stream)
		{
			BinaryReader binaryReader = new BinaryReader(stream);
			// The record holds a masked length, a type name and a type code; codes 1 and 2 return
			// byte and char arrays directly and never use the type name.
			int length = binaryReader.ReadInt32() ^ 980434403;
			string typeName = binaryReader.ReadString();
			byte typeCode = binaryReader.ReadByte();
			if (typeCode == 1)
			{
				byte[] value = new byte[length];
				binaryReader.Read(value, 0, length);
				return value;
			}
			if (typeCode == 2)
			{
				return binaryReader.ReadChars(length);
			}
			// Type.GetType with throwOnError true throws if the name cannot be resolved, and
			// SetValue in FillArray needs each boxed value to fit this element type.
			Array array = Array.CreateInstance(Type.GetType(typeName, true), length);
			ConstantTable.ConstantLoader.FillArray(typeCode, array, length, binaryReader);
			return array;
		}

		/// <summary>
		/// For example, code 6 with count 2 reads two Int32 values into indexes 0 and 1; a code
		/// outside 3 to 13 throws InvalidOperationException on the first element, and a count of 0
		/// reads nothing.
		/// </summary>
		private static void FillArray(byte elementType, Array array, int count, BinaryReader reader)
		{
			for (int index = 0; index < count; index++)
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
					throw new InvalidOperationException();
				}
				array.SetValue(value, index);
			}
		}
	}

	private delegate string ResourceNameProvider();

	public static int GetInt32(int index)
	{
		return ConstantTable.ConstantLoader.Instance.ints[index];
	}

	public static long GetInt64(int index)
	{
		return ConstantTable.ConstantLoader.Instance.longs[index];
	}

	public static float GetSingle(int index)
	{
		return ConstantTable.ConstantLoader.Instance.floats[index];
	}

	public static double GetDouble(int index)
	{
		return ConstantTable.ConstantLoader.Instance.doubles[index];
	}

	public static Array Deserialize(byte[] data)
	{
		// The using block disposes the decoded stream once the array has been read.
		using (Stream stream = ResourceStreamDecoder.Decode(new MemoryStream(data)))
		{
			return ConstantTable.ConstantLoader.ReadArray(stream);
		}
	}

	public static string GetResourceName()
	{
		char[] array = "".ToCharArray();
		int i = array.Length;
		while ((i -= 1) >= 0)
		{
			array[i] = (char)(array[i] ^ 99);
		}
		return new string(array);
	}
}
