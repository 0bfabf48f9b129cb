using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A screen-sized canvas that sprite frames are stamped onto, so blood that has come to rest
/// stays in the level as part of one texture. Pixels are pasted on the CPU and uploaded at the next
/// Render; the canvas is a Bitmap at world (0, 0), so a 480x272 canvas covers the screen.
/// </summary>
public class BitmapPaste
{
	TextureWorkspace canvas;
	Texture2D texture;
	Bitmap bitmap;
	bool dirty;
	// Source pixels are read once per source texture.
	Dictionary<Texture2D, TextureWorkspace> sources = new Dictionary<Texture2D, TextureWorkspace>();

	/// <summary>
	/// A null material means the pixel material. The canvas starts fully transparent.
	/// </summary>
	public BitmapPaste(int width, int height, Material material, bool contains_white)
	{
		canvas = new TextureWorkspace(width, height);
		texture = new Texture2D(width, height);
		texture.filterMode = FilterMode.Point;
		bitmap = new Bitmap(material, texture, contains_white);
		dirty = true;
	}

	public void SetLayer(float z)
	{
		bitmap.SetLayer(z);
	}

	/// <summary>
	/// Copies the frame's pixels from src onto the canvas where the sprite draws it, mirrored if
	/// the sprite is flipped. Transparent pixels leave the canvas as it was; pixels off the canvas
	/// are dropped.
	/// </summary>
	public void Paste(Texture2D src, TileUVs frame, Sprite at)
	{
		TextureWorkspace source;
		if (!sources.TryGetValue(src, out source))
		{
			source = new TextureWorkspace(src);
			sources.Add(src, source);
		}

		// The frame's UVs run bottom-up; the workspace counts rows from the top.
		int src_left = (int)(frame.uvs[0].x * src.width + 0.5f);
		int src_top = (int)((1f - frame.uvs[2].y) * src.height + 0.5f);
		int width = (int)((frame.uvs[1].x - frame.uvs[0].x) * src.width + 0.5f);
		int height = (int)((frame.uvs[2].y - frame.uvs[0].y) * src.height + 0.5f);
		int left = at.x + at.Left();
		int top = at.y + at.Top();
		bool flipped = at.Flipped();

		for (int j = 0; j < height; j++)
		{
			for (int i = 0; i < width; i++)
			{
				int dx = left + (flipped ? width - 1 - i : i);
				int dy = top + j;
				if (dx < 0 || dx >= canvas.width || dy < 0 || dy >= canvas.height)
					continue;
				Color32 col = source.GetPixel(src_left + i, src_top + j);
				if (col.a == 0)
					continue;
				canvas.SetPixel(dx, dy, col);
			}
		}
		dirty = true;
	}

	/// <summary>
	/// Clears the canvas to transparent, e.g. for a new level.
	/// </summary>
	public void Reset()
	{
		canvas.Fill(0, 0, 0, 0);
		dirty = true;
	}

	public void Render()
	{
		if (dirty)
		{
			texture.SetPixels32(canvas.GetPixels32());
			texture.Apply();
			dirty = false;
		}
		bitmap.Render();
	}
}
