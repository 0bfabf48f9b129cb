/*
 * Checks the font converter end to end. A small glyph strip and its list of characters are written
 * into FontConvert, and the game runs for two frames with conversion on. The test then checks the
 * log, the written atlas, and the section that conversion adds to font_db.txt. Finally it loads
 * that atlas and section into a Font and a Text to check glyph widths and UV placement.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class FontTests
{
	[Fact]
	public void ConvertFontsWritesAtlasAndFontDbSectionThatDrawsText()
	{
		// Raw font 3 px high: "A" 2 columns, the space 2 empty columns, "B" 3 columns,
		// magenta between.
		string folder = GameRun.NewFolder("convert fonts = on\n");
		// Each character is one pixel column, repeated on all three rows. '|' becomes a magenta
		// separator, 'A' white, 'B' red, and a space the all-zero, fully transparent colour.
		string columns = "AA|  |BBB";
		Texture2D raw = new Texture2D(columns.Length, 3);
		Color32[] px = new Color32[columns.Length * 3];
		for (int i = 0; i < px.Length; i++)
		{
			char c = columns[i % columns.Length];
			px[i] = c == '|' ? new Color32(255, 0, 255, 255) : c == 'A' ? new Color32(255, 255, 255, 255) : c == 'B' ? new Color32(255, 0, 0, 255) : new Color32();
		}
		raw.SetPixels32(px);
		File.WriteAllBytes(Path.Combine(folder, "FontConvert", "T.png"), raw.EncodeToPNG());
		File.WriteAllText(Path.Combine(folder, "FontConvert", "T.txt"), "A B\n");
		File.WriteAllBytes(Path.Combine(folder, "FontConvert", "Bad.png"), raw.EncodeToPNG());
		// This is the same strip, but its list names only two characters while the blank columns
		// count as a third glyph, so converting Bad must fail and write no atlas.
		File.WriteAllText(Path.Combine(folder, "FontConvert", "Bad.txt"), "AB\n");

		string log = GameRun.Play(folder, "frames 2");
		Assert.Contains("FontConverter: wrote T_fnt.png with 2 glyphs", log);
		Assert.Contains("ERROR: FontConverter: FontConvert/Bad.png has 3 glyphs for 2 characters", log);
		Assert.False(File.Exists(Path.Combine(folder, "Assets", "Fonts", "Bad_fnt.png")));
		// A second run replaces the section instead of adding another one
		GameRun.Play(folder, "frames 2");
		string db_path = Path.Combine(folder, "Assets", "Fonts", "font_db.txt");
		Assert.Single(Regex.Matches(File.ReadAllText(db_path), ":ITEM = T_fnt.png"));
		Assert.Contains(":ITEM = Numbers_fnt.png", File.ReadAllText(db_path));

		Texture2D atlas = new Texture2D(2, 2);
		atlas.LoadImage(File.ReadAllBytes(Path.Combine(folder, "Assets", "Fonts", "T_fnt.png")));
		Font font = new Font(Main.pixel_material, new SettingsDatabase(db_path).GetSettings("T_fnt.png"), atlas);
		Text text = new Text(font);
		text.SetText("AB A");
		// 2 + 1 + 3 + 1 + space 2 + 1 + 2
		Assert.Equal(12, text.GetWidth());
		Assert.Equal(3, text.GetHeight());
		// The atlas is empty column 0, A at 1-2, B at 4-6; B's quad maps to them
		Assert.Equal(8, atlas.width);
		// Each character gets a quad of four vertices, so uv[4] and uv[5] belong to B: its left
		// edge at column 4 and its right edge past column 6, out of 8.
		Vector2[] uv = GameRun.Field<Mesh>(text, "mesh").uv;
		Assert.Equal(4f / 8f, uv[4].x);
		Assert.Equal(7f / 8f, uv[5].x);
		Color32[] atlas_px = atlas.GetPixels32();
		// Index 3 is bottom-row column 3, the transparent gap between A and B; index 4 is B's
		// first column.
		Assert.Equal(0, atlas_px[3].a);
		Assert.Equal(new Color32(255, 0, 0, 255), atlas_px[4]);
	}
}
