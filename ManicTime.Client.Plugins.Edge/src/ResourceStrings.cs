/*
 * Loads a table of strings from a decoded manifest resource on first use and returns them by
 * numeric id. The resource name itself comes from DecodeText, which the table calls with key 0.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class ResourceStrings
{
	private sealed class ResourceTable
	{
		/// <summary>
		/// This must stay above Instance, because the constructor calls it and static initializers
		/// run in textual order.
		/// </summary>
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
				// Each id comes from the stream position before its string is read, so the string
				// at position 0 gets (0 + 37) ^ 17088 = 17125, and distinct positions always give
				// distinct ids.
				this.entries.Add(((int)stream.Position + 37) ^ 17088, binaryReader.ReadString());
			}
		}

		public string Lookup(int id)
		{
			// An id not in the table throws KeyNotFoundException.
			return this.entries[id];
		}
	}

	private delegate string StringDecoder(int key);

	public static string GetString(int id)
	{
		return ResourceStrings.ResourceTable.Instance.Lookup(id);
	}

	public static string DecodeText(int key)
	{
		char[] array = "áîþú".ToCharArray();
		int num = array.Length;
		while ((num -= 1) >= 0)
		{
			// Each character is XORed with both 138 and key, walking from the last character to
			// the first.
			array[num] = (char)(array[num] ^ 138 ^ key);
		}
		return new string(array);
	}
}
