// Stands in for Unity's engine type UnityEngine.ImageConversion: LoadImage reads 8-bit PNG files (other formats are refused).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }

        /// <summary>
        /// The markNonReadable argument is ignored and the pixels stay readable, while Unity frees
        /// the CPU copy of the texture when it is true.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 33 || data[0] != 0x89 || data[1] != (byte)'P') return false;
            int w = 0, h = 0, depth = 0, type = 0, interlace = 0;
            byte[] palette = null, alpha = null;
            MemoryStream idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;)
            {
                int len = (data[p] << 24) | (data[p + 1] << 16) | (data[p + 2] << 8) | data[p + 3];
                string kind = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                int d = p + 8;
                if (kind == "IHDR")
                {
                    w = (data[d] << 24) | (data[d + 1] << 16) | (data[d + 2] << 8) | data[d + 3];
                    h = (data[d + 4] << 24) | (data[d + 5] << 16) | (data[d + 6] << 8) | data[d + 7];
                    depth = data[d + 8];
                    type = data[d + 9];
                    interlace = data[d + 12];
                }
                else if (kind == "PLTE") palette = data.AsSpan(d, len).ToArray();
                else if (kind == "tRNS") alpha = data.AsSpan(d, len).ToArray();
                else if (kind == "IDAT") idat.Write(data, d, len);
                else if (kind == "IEND") break;
                p = d + len + 4;
            }
            // Interlaced files and bit depths other than 8, such as 16-bit images or 1-, 2- and
            // 4-bit palette images, return false here, while Unity decodes them.
            if (depth != 8 || interlace != 0) return false;
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : type == 6 ? 4 : 0;
            if (channels == 0) return false;
            idat.Position = 0;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            byte[] buf = raw.ToArray();
            int stride = w * channels;
            byte[] prev = new byte[stride], cur = new byte[stride];
            tex.Resize(w, h);
            Color32[] px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int row = y * (stride + 1);
                int filter = buf[row];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int x = buf[row + 1 + i];
                    switch (filter)
                    {
                        case 1: x += a; break;
                        case 2: x += b; break;
                        case 3: x += (a + b) / 2; break;
                        case 4:
                            int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                            x += pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                            break;
                    }
                    cur[i] = (byte)x;
                }
                int outRow = (h - 1 - y) * w;
                for (int i = 0; i < w; i++)
                {
                    int o = i * channels;
                    Color32 col;
                    switch (type)
                    {
                        case 0: col = new Color32(cur[o], cur[o], cur[o], 255); break;
                        case 2: col = new Color32(cur[o], cur[o + 1], cur[o + 2], 255); break;
                        case 3:
                            int k = cur[o];
                            col = new Color32(palette[k * 3], palette[k * 3 + 1], palette[k * 3 + 2], alpha != null && k < alpha.Length ? alpha[k] : (byte)255);
                            break;
                        case 4: col = new Color32(cur[o], cur[o], cur[o], cur[o + 1]); break;
                        default: col = new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]); break;
                    }
                    px[outRow + i] = col;
                }
                byte[] t = prev;
                prev = cur;
                cur = t;
            }
            tex.SetPixels32(px);
            return true;
        }
    }
}
