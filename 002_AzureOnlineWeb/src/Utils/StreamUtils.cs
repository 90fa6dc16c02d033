/*
 * Copies one stream into another in 4096-byte chunks until Read returns 0. Neither stream is
 * flushed or closed.
 */
using System.IO;

namespace Azure.Online.Web.Utils
{
	public class StreamUtils
	{
		public static void CopyStream(Stream source, Stream target)
		{
			var buffer = new byte[4096];
			while (true)
			{
				var bytesRead = source.Read(buffer, 0, buffer.Length);
				if (bytesRead == 0)
				{
					break;
				}
				target.Write(buffer, 0, bytesRead);
			}
		}
	}
}
