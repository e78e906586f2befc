/*
 * Reads a resource named by a string as bytes, text or stream.
 */
using System.IO;

namespace TraceWindows
{
	public interface IResourceLoader
	{
		byte[] ReadBytes (string value);
		string ReadText (string value);
		Stream OpenStream (string value);
	}
}
