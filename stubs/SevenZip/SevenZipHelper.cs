// Stand-in for the LZMA helper over the 7-Zip SDK: hands on to SharpCompress's LZMA stream.
// File layout: the 5 encoder property bytes, the 8-byte little-endian original size, then the LZMA data.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    public static class SevenZipHelper
    {
        public static void Zip(string src, string dst, Action<long, long> progress)
        {
            byte[] data = File.ReadAllBytes(src);
            using (FileStream output = File.Create(dst))
            {
                using (LzmaStream lzma = new LzmaStream(new LzmaEncoderProperties(), false, output))
                {
                    output.Write(lzma.Properties, 0, lzma.Properties.Length);
                    output.Write(BitConverter.GetBytes((long)data.Length), 0, 8);
                    lzma.Write(data, 0, data.Length);
                }
            }
            progress?.Invoke(data.Length, data.Length);
        }

        public static void Unzip(string src, string dst, bool deleteSource)
        {
            using (FileStream input = File.OpenRead(src))
            {
                byte[] props = new byte[5];
                input.ReadExactly(props, 0, 5);
                byte[] size = new byte[8];
                input.ReadExactly(size, 0, 8);
                long length = BitConverter.ToInt64(size, 0);
                using (LzmaStream lzma = new LzmaStream(props, input, input.Length - 13, length))
                using (FileStream output = File.Create(dst))
                {
                    lzma.CopyTo(output);
                }
            }
            if (deleteSource)
                File.Delete(src);
        }
    }
}
