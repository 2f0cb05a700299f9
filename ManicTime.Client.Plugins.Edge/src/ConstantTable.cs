using System;
using System.IO;
using System.Reflection;

internal class ConstantTable
{
	private sealed class ConstantLoader
	{
		private static readonly ConstantTable.ResourceNameProvider nameProvider = new ConstantTable.ResourceNameProvider(ConstantTable.DefaultText);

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

		private void Load(Stream B_0)
		{
			BinaryReader binaryReader = new BinaryReader(B_0);
			int num2 = binaryReader.ReadInt32() ^ 990186763;
			if (num2 > 0)
			{
				this.ints = new int[num2];
				while ((num2 -= 1) >= 0)
				{
					this.ints[num2] = binaryReader.ReadInt32() ^ 193806331;
				}
			}
			num2 = binaryReader.ReadInt32() ^ 1821080478;
			if (num2 > 0)
			{
				this.longs = new long[num2];
				while ((num2 -= 1) >= 0)
				{
					this.longs[num2] = binaryReader.ReadInt64() ^ 946560952;
				}
			}
			num2 = binaryReader.ReadInt32() ^ 942584230;
			if (num2 > 0)
			{
				this.floats = new float[num2];
				while ((num2 -= 1) >= 0)
				{
					this.floats[num2] = binaryReader.ReadSingle();
				}
			}
			num2 = binaryReader.ReadInt32() ^ 1713339154;
			if (num2 > 0)
			{
				this.doubles = new double[num2];
				while ((num2 -= 1) >= 0)
				{
					this.doubles[num2] = binaryReader.ReadDouble();
				}
			}
		}

		internal static Array ReadArray(Stream I_0)
		{
			BinaryReader binaryReader = new BinaryReader(I_0);
			int num3 = binaryReader.ReadInt32() ^ 980434403;
			string text = binaryReader.ReadString();
			byte b = binaryReader.ReadByte();
			if (b == 1)
			{
				byte[] value = new byte[num3];
				binaryReader.Read(value, 0, num3);
				return value;
			}
			if (b == 2)
			{
				return binaryReader.ReadChars(num3);
			}
			Array array = Array.CreateInstance(Type.GetType(text, true), num3);
			ConstantTable.ConstantLoader.FillArray(b, array, num3, binaryReader);
			return array;
		}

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

	public static int GetInt32(int B_0)
	{
		return ConstantTable.ConstantLoader.Instance.ints[B_0];
	}

	public static long GetInt64(int B_0)
	{
		return ConstantTable.ConstantLoader.Instance.longs[B_0];
	}

	public static float GetSingle(int B_0)
	{
		return ConstantTable.ConstantLoader.Instance.floats[B_0];
	}

	public static double GetDouble(int B_0)
	{
		return ConstantTable.ConstantLoader.Instance.doubles[B_0];
	}

	public static Array Deserialize(byte[] B_0)
	{
		using (Stream stream = ResourceStreamDecoder.Decode(new MemoryStream(B_0)))
		{
			return ConstantTable.ConstantLoader.ReadArray(stream);
		}
	}

	public static string DefaultText()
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
