using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bitmap font: an atlas texture and its font_db section (Settings), keys:
///   height = 8       glyph height in px, the top rows of the atlas
///   spacing = 1      px between glyphs
///   space = 3        width of the space glyph; space and unknown characters draw blank
///   chars = ABC...   the characters in the atlas, in order (no space)
///   widths = 3,3,3   each character's width in px
/// The atlas is one row of glyphs: column 0 is empty, then each glyph is followed by one empty
/// column. FontConverter writes fonts in this format.
/// </summary>
public class Font
{
	/// <summary>
	/// One character: its width in px and its UVs in quad order bottom-left, bottom-right,
	/// top-left, top-right.
	/// </summary>
	public class Glyph
	{
		public int px_width;
		public Vector2[] uvs;
	}

	public Material material;
	public int height;
	public int spacing;
	private Dictionary<char, Glyph> glyphs = new Dictionary<char, Glyph>();
	private Glyph blank;

	public Font(Material material, Settings settings, Texture tex)
	{
		// A copy, so each font carries its own atlas
		this.material = new Material(material);
		this.material.SetTexture("_BaseMap", tex);
		height = settings.GetInt("height");
		spacing = settings.GetInt("spacing");
		string chars = settings.Get("chars");
		int[] widths = settings.GetIntArray("widths");

		// The blank glyph is stretched over the empty column 0
		blank = MakeGlyph(tex, 0, 1, settings.GetInt("space"));
		int x = 1;
		for (int i = 0; i < chars.Length; i++)
		{
			glyphs[chars[i]] = MakeGlyph(tex, x, widths[i], widths[i]);
			x += widths[i] + 1;
		}
	}

	private Glyph MakeGlyph(Texture tex, int x, int width, int px_width)
	{
		float x_min = (float)x / tex.width;
		float x_max = (float)(x + width) / tex.width;
		float y_min = 1.0f - ((float)height / tex.height);
		Glyph glyph = new Glyph();
		glyph.px_width = px_width;
		glyph.uvs = new Vector2[] { new Vector2(x_min, y_min), new Vector2(x_max, y_min), new Vector2(x_min, 1.0f), new Vector2(x_max, 1.0f) };
		return glyph;
	}

	public Glyph GetGlyph(char c)
	{
		Glyph glyph;
		if (glyphs.TryGetValue(c, out glyph))
			return glyph;
		return blank;
	}
}
