/*
 * Inflates gzip-compressed bytes into a new array through a 4096-byte copy buffer; malformed or
 * truncated input logs a warning and yields null.
 */
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Core;
using UnityEngine;

public static class GZipUtil
{
	public static byte[] Decompress(byte[] data)
	{
		try //try decompress the data
		{
			using (var stream = new MemoryStream(data)) {
				using (var unzip = new GZipInputStream(stream)) {
					using (var memStream = new MemoryStream()) {
						var decompressed = new byte[4096];
						StreamUtils.Copy(unzip, memStream, decompressed);
						return memStream.ToArray();
					}
				}
			}
		}
		catch (System.Exception e) when (e is IOException || e is ICSharpCode.SharpZipLib.SharpZipBaseException)
		{
			Debug.LogWarning("Error while decompressing. " + e);
			// Callers must check for null. A null array and any exception other than I/O or
			// library errors still propagate.
			return null;
		}
	}
}
