using System;
using System.IO;

/// <summary>
/// Opens the embedded resource streams that the parts read their strings and numbers from. Those
/// resources are not part of this source, so nothing is decoded here.
/// </summary>
internal static class ResourceStreamDecoder
{
	public static Stream Decode(Stream stream)
	{
		throw new NotSupportedException("The embedded resource data is not part of this source.");
	}
}
