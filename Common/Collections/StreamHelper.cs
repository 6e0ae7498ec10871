/*
 * Extension that reads a stream from its current position to its end, copying through a 16 KB
 * buffer, and returns every byte read as one array.
 */
using System.IO;

namespace Common.Collections
{
    public static class StreamHelper
    {
        public static byte[] ReadFully(this Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
