// Plain stand-in for UnityEngine textures: TextAsset, Texture, Texture2D, FilterMode and
// ImageConversion (PNG through StbImageSharp / StbImageWriteSharp).
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	/// <summary>
	/// A text file's whole contents.
	/// </summary>
	public sealed class TextAsset : Object
	{
		public string text { get; }

		public TextAsset(string text) { this.text = text; }
	}

	public enum FilterMode { Point, Bilinear }

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	/// <summary>
	/// RGBA32 pixels kept in memory, bottom row first as in Unity.
	/// </summary>
	public sealed class Texture2D : Texture
	{
		internal Color32[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
		}

		/// <summary>
		/// A copy of the pixels, bottom row first, left to right.
		/// </summary>
		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

		public void SetPixels32(Color32[] colors) { System.Array.Copy(colors, pixels, pixels.Length); }

		/// <summary>
		/// Uploads to the GPU in Unity; nothing to do here.
		/// </summary>
		public void Apply() { }
	}

	public static class ImageConversion
	{
		/// <summary>
		/// Decodes a PNG (or JPG) and resizes the texture to the image; false if the data is not an
		/// image.
		/// </summary>
		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			ImageResult image;
			try
			{
				image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (System.Exception)
			{
				return false;
			}
			tex.width = image.Width;
			tex.height = image.Height;
			tex.pixels = new Color32[image.Width * image.Height];
			// stb gives the top row first; Unity keeps the bottom row first.
			for (int y = 0; y < image.Height; y++)
			{
				int src = (image.Height - 1 - y) * image.Width * 4;
				for (int x = 0; x < image.Width; x++, src += 4)
					tex.pixels[y * image.Width + x] = new Color32(image.Data[src], image.Data[src + 1], image.Data[src + 2], image.Data[src + 3]);
			}
			return true;
		}

		/// <summary>
		/// The texture as PNG file bytes.
		/// </summary>
		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			byte[] data = new byte[tex.width * tex.height * 4];
			for (int y = 0; y < tex.height; y++)
			{
				int dst = (tex.height - 1 - y) * tex.width * 4;
				for (int x = 0; x < tex.width; x++, dst += 4)
				{
					Color32 c = tex.pixels[y * tex.width + x];
					data[dst] = c.r; data[dst + 1] = c.g; data[dst + 2] = c.b; data[dst + 3] = c.a;
				}
			}
			var stream = new MemoryStream();
			new ImageWriter().WritePng(data, tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
			return stream.ToArray();
		}
	}
}
