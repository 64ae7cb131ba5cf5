/*
 * Compresses and decompresses whole byte arrays in memory with GZip. The output of CompressData is
 * the input DecompressData expects, and neither method keeps state between calls.
 */
using System.IO;
using System.IO.Compression;

namespace Syrarel.SyncClient.Common
{
    public class CompressUtility
    {
        private const int bufferSize = 1024;

        public byte[] CompressData(byte[] data)
        {
            using(MemoryStream memStream = new MemoryStream())
            {
                using(GZipStream zipStream = new GZipStream(memStream, CompressionMode.Compress))
                {
                    zipStream.Write(data, 0, data.Length);
                }
                // The GZip stream must be disposed before ToArray, because disposing writes the
                // last compressed block and trailer into memStream; reading it any earlier would
                // return truncated data.
                return memStream.ToArray();
            }
        }

        public byte[] DecompressData(byte[] data)
        {
            MemoryStream outputStream = new MemoryStream();
            using(MemoryStream inputStream = new MemoryStream(data))
            {
                using(GZipStream gZipStream = new GZipStream(inputStream, CompressionMode.Decompress))
                {
                    byte[] bytes = new byte[bufferSize];
                    // Reads chunks of up to bufferSize bytes until Read returns 0, which marks the
                    // end of the data. Any chunk can be shorter than 1024 bytes, so only nBytes
                    // bytes are copied each time.
                    int nBytes = gZipStream.Read(bytes, 0, bufferSize);
                    while(nBytes > 0)
                    {
                        outputStream.Write(bytes, 0, nBytes);
                        nBytes = gZipStream.Read(bytes, 0, bufferSize);
                    }
                }//zip
            }//input
            return outputStream.ToArray();
        }
    }
}
