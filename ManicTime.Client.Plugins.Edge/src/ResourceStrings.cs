using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class ResourceStrings
{
	private sealed class ResourceTable
	{
		private static readonly ResourceStrings.StringDecoder decoder = new ResourceStrings.StringDecoder(ResourceStrings.DecodeText);

		public static readonly ResourceStrings.ResourceTable Instance = new ResourceStrings.ResourceTable();

		private Dictionary<int, string> entries;

		private ResourceTable()
		{
			Stream stream = ResourceStreamDecoder.Decode(Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceStrings.ResourceTable.decoder(0)));
			BinaryReader binaryReader = new BinaryReader(stream);
			this.entries = new Dictionary<int, string>();
			long length = stream.Length;
			while (stream.Position < length)
			{
				this.entries.Add(((int)stream.Position + 37) ^ 17088, binaryReader.ReadString());
			}
		}

		public string Lookup(int c)
		{
			return this.entries[c];
		}
	}

	private delegate string StringDecoder(int p0);

	public static string GetString(int c)
	{
		return ResourceStrings.ResourceTable.Instance.Lookup(c);
	}

	public static string DecodeText(int c)
	{
		char[] array = "áîþú".ToCharArray();
		int num = array.Length;
		while ((num -= 1) >= 0)
		{
			array[num] = (char)(array[num] ^ 138 ^ c);
		}
		return new string(array);
	}
}
