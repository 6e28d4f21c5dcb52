/*
 * Round-trips text through GZip entirely in memory. CompressString encodes the text as UTF-8 and
 * gzips it, and DecompressString undoes both steps, so it expects GZip data of UTF-8 text.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Text;

namespace sydeTix.galroLor
{
    /// <summary>
    /// This uses Dotnet's ZIP library to zip/unzip the content in memory. there is no 
    /// disk operation
    /// </summary>
    public static class StringCompressor
    {
        public static byte[] CompressString(string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            MemoryStream ms = new MemoryStream();
            // leaveOpen is true so that disposing the GZipStream flushes the final block and
            // footer into ms while ms stays readable.
            using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true))
            {
                zip.Write(buffer, 0, buffer.Length);
            }

            // Rewind before copying out, because writing left the position at the end.
            ms.Position = 0;
            byte[] compressed = new byte[ms.Length];
            ms.Read(compressed, 0, compressed.Length);
            return compressed;
        }

        public static string DecompressString(byte[] gZipBuffer)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // A null buffer throws here.
                ms.Write(gZipBuffer, 0, gZipBuffer.Length);
                ms.Position = 0;
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Decompress))
                using (MemoryStream output = new MemoryStream())
                {
                    zip.CopyTo(output);
                    return Encoding.UTF8.GetString(output.ToArray());
                }
            }
        }

    }
}
