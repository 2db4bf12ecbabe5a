// Engine stand-in: a PNG encoder and decoder for textures (8-bit RGBA, rows stored top first).
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace StandIn
{
    internal static class Png
    {
        private static readonly uint[] _crcTable = MakeCrcTable();

        // Pixels are in rows from the bottom up, as a texture keeps them.
        internal static byte[] Encode(int width, int height, Color[] pixels)
        {
            byte[] raw = new byte[height * (1 + width * 4)];
            int at = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[at++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw[at++] = c.r;
                    raw[at++] = c.g;
                    raw[at++] = c.b;
                    raw[at++] = c.a;
                }
            }
            byte[] compressed;
            using (MemoryStream buffer = new MemoryStream())
            {
                using (ZLibStream zlib = new ZLibStream(buffer, CompressionLevel.Optimal, true))
                {
                    zlib.Write(raw, 0, raw.Length);
                }
                compressed = buffer.ToArray();
            }
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                byte[] header = new byte[13];
                WriteBigEndian(header, 0, (uint)width);
                WriteBigEndian(header, 4, (uint)height);
                header[8] = 8;
                header[9] = 6;
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        // Reads what Encode writes (8-bit RGBA, rows unfiltered); false for anything else.
        internal static bool Decode(byte[] data, out int width, out int height, out Color[] pixels)
        {
            width = 0;
            height = 0;
            pixels = null;
            // Unity's LoadImage also reads JPG data and PNGs in other pixel layouts, all of which
            // give false here.
            if (data == null || data.Length < 8 || data[0] != 0x89 || data[1] != 0x50)
            {
                return false;
            }
            MemoryStream idat = new MemoryStream();
            bool rgba = false;
            for (int at = 8; at + 8 <= data.Length;)
            {
                int length = (int)ReadBigEndian(data, at);
                string type = Encoding.ASCII.GetString(data, at + 4, 4);
                if (type == "IHDR")
                {
                    width = (int)ReadBigEndian(data, at + 8);
                    height = (int)ReadBigEndian(data, at + 12);
                    rgba = data[at + 16] == 8 && data[at + 17] == 6 && data[at + 20] == 0;
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, at + 8, length);
                }
                at += 12 + length;
            }
            if (!rgba || width <= 0 || height <= 0)
            {
                return false;
            }
            int stride = width * 4;
            byte[] raw = new byte[height * (1 + stride)];
            idat.Position = 0;
            using (ZLibStream zlib = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0;
                int n;
                while (read < raw.Length && (n = zlib.Read(raw, read, raw.Length - read)) > 0)
                {
                    read += n;
                }
            }
            pixels = new Color[width * height];
            for (int r = 0; r < height; r++)
            {
                int row = r * (1 + stride) + 1;
                int y = height - 1 - r;
                for (int x = 0; x < width; x++)
                {
                    pixels[y * width + x] = new Color32(raw[row + x * 4], raw[row + x * 4 + 1], raw[row + x * 4 + 2], raw[row + x * 4 + 3]);
                }
            }
            return true;
        }

        private static uint ReadBigEndian(byte[] buffer, int offset)
        {
            return (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] length = new byte[4];
            WriteBigEndian(length, 0, (uint)data.Length);
            stream.Write(length, 0, 4);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            stream.Write(typeBytes, 0, 4);
            stream.Write(data, 0, data.Length);
            uint crc = Crc32(0xFFFFFFFFu, typeBytes);
            crc = Crc32(crc, data) ^ 0xFFFFFFFFu;
            byte[] crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc);
            stream.Write(crcBytes, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc32(uint crc, byte[] data)
        {
            foreach (byte b in data)
            {
                crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        private static uint[] MakeCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
