// Stands in for UnityEngine.Texture, Texture2D and TextureFormat: a small pixel buffer, no graphics.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;

		// A blank placeholder (missing art): 2x2, white.
		public Texture2D() : this(2, 2)
		{
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		// Whatever the format, the pixels are kept as RGBA bytes.
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = new Color32(255, 255, 255, 255);
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
				pixels[y * width + x] = color;
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])pixels.Clone();
		}

		public void Apply()
		{
		}

		// Reads the screen: nothing is rendered, so the pixels read are black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 1f));
		}

		// A real PNG (8-bit RGBA, no filter) of the pixel buffer.
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				byte[] row = new byte[1 + width * 4];
				for (int y = height - 1; y >= 0; y--)
				{
					for (int x = 0; x < width; x++)
					{
						Color32 c = pixels[y * width + x];
						row[1 + x * 4] = c.r;
						row[2 + x * 4] = c.g;
						row[3 + x * 4] = c.b;
						row[4 + x * 4] = c.a;
					}
					z.Write(row, 0, row.Length);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			WriteBigEndian(header, 0, (uint)width);
			WriteBigEndian(header, 4, (uint)height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", raw.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Width and height of a PNG image, or false when the bytes are not one.
		internal static bool ReadPngSize(byte[] data, out int w, out int h)
		{
			w = h = 0;
			if (data == null || data.Length < 24 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71)
				return false;
			w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return true;
		}

		static void WriteBigEndian(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] b = new byte[12 + data.Length];
			WriteBigEndian(b, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++)
				b[4 + i] = (byte)type[i];
			Buffer.BlockCopy(data, 0, b, 8, data.Length);
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			WriteBigEndian(b, 8 + data.Length, crc ^ 0xFFFFFFFFu);
			s.Write(b, 0, b.Length);
		}
	}
}
