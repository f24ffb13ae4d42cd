/*
 * Copies a whole stream into a byte array. It rewinds the stream to the start and reads 16 KB
 * chunks into a MemoryStream until Read returns zero. The stream must support seeking, and it is
 * left positioned at its end.
 */
using System.IO;

namespace PribeVio.Ignite.Extensions
{
    public static class StreamExtensions
    {
        public static byte[] ToByteArray(this Stream value)
        {
            byte[] val = new byte[16384];
            using (MemoryStream stream = new MemoryStream())
            {
                value.Position = 0;

                int c;
                while ((c = value.Read(val, 0, val.Length)) > 0)
                {
                    stream.Write(val, 0, c);
                }

                return stream.ToArray();
            }
        }
    }
}
