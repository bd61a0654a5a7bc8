/*
 * Compresses strings with SharpZipLib's GZip stream and packs the result as Base64 text. The
 * packed form is a 4-byte length of the original UTF-8 bytes followed by the GZip data. Decompress
 * reads that length to size its output buffer, so it expects text produced by Compress.
 */
using UnityEngine;

using System.IO;
using System.IO.Compression;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;

public class StringCompressor {

    public static string Compress(string text)
    {
        byte[] buffer = Encoding.UTF8.GetBytes(text);
        var ms = new MemoryStream();
        var zip = new GZipOutputStream(ms);
        zip.Write(buffer, 0, buffer.Length);
        // Finish writes the GZip trailer, so the data in ms is complete before it is read back.
        zip.Flush();
        zip.Finish();

        ms.Position = 0;
        byte[] compressed = new byte[ms.Length];
        ms.Read(compressed, 0, compressed.Length);

        byte[] gzBuffer = new byte[compressed.Length + 4];
        System.Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
        // The length prefix uses BitConverter's machine byte order; for "hi" it is 2, stored as 02
        // 00 00 00 on a little-endian device.
        System.Buffer.BlockCopy(System.BitConverter.GetBytes(buffer.Length), 0, gzBuffer, 0, 4);
        return System.Convert.ToBase64String(gzBuffer);
    }

    public static string Decompress(string compressedText)
    {
        byte[] gzBuffer = System.Convert.FromBase64String(compressedText);
        using (MemoryStream ms = new MemoryStream())
        {
            int msgLength = System.BitConverter.ToInt32(gzBuffer, 0);
            ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

            // The buffer is sized from the stored prefix, not from the decompressed stream.
            byte[] buffer = new byte[msgLength];

            ms.Position = 0;
            var zip = new GZipInputStream(ms);
            zip.Read(buffer, 0, buffer.Length);

            return Encoding.UTF8.GetString(buffer);
        }
    }
}
