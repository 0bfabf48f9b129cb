using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Turns raw font images into font atlases and font_db sections in the format Font reads. A raw
/// font is name.png with a sidecar name.txt in the source folder:
///   name.png   one row of glyphs as tall as the font, separated by columns of marker colour
///              (magenta, 255,0,255); each run of columns between markers is one glyph, and the
///              space is an empty run
///   name.txt   the characters of the runs, in order, on one line (space included)
/// It writes name_fnt.png to the destination folder and puts the section "name_fnt.png" into its
/// font_db.txt, replacing the section with that header line or appending it.
/// </summary>
public class FontConverter
{
	public FontConverter(string source_folder, string dest_folder)
	{
		string[] files = Directory.GetFiles(source_folder, "*.png");
		Array.Sort(files, StringComparer.Ordinal);
		foreach (string file in files)
		{
			Convert(file, dest_folder);
		}
	}

	private void Convert(string raw_path, string dest_folder)
	{
		string name = Path.GetFileNameWithoutExtension(raw_path) + "_fnt.png";
		string chars = File.ReadAllText(Path.ChangeExtension(raw_path, ".txt")).TrimEnd('\r', '\n');
		Texture2D raw_tex = new Texture2D(2, 2);
		raw_tex.LoadImage(File.ReadAllBytes(raw_path));
		TextureWorkspace raw = new TextureWorkspace(raw_tex);
		UnityEngine.Object.Destroy(raw_tex);

		// One glyph per run of columns between markers
		List<int> starts = new List<int>();
		List<int> widths = new List<int>();
		for (int x = 0; x < raw.width; x++)
		{
			if (IsMarker(raw, x))
				continue;
			if (x == 0 || IsMarker(raw, x - 1))
			{
				starts.Add(x);
				widths.Add(0);
			}
			widths[widths.Count - 1]++;
		}
		if (starts.Count != chars.Length)
		{
			Debug.LogError("FontConverter: " + raw_path + " has " + starts.Count + " glyphs for " + chars.Length + " characters");
			return;
		}

		// The atlas: empty column 0, then each glyph followed by one empty column
		int atlas_width = 1;
		for (int i = 0; i < chars.Length; i++)
		{
			if (chars[i] != ' ')
				atlas_width += widths[i] + 1;
		}
		TextureWorkspace atlas = new TextureWorkspace(atlas_width, raw.height);
		string atlas_chars = "";
		List<string> atlas_widths = new List<string>();
		int space = 0;
		int pos = 1;
		for (int i = 0; i < chars.Length; i++)
		{
			if (chars[i] == ' ')
			{
				space = widths[i];
				continue;
			}
			atlas.PutBlock(raw.GetBlock(starts[i], 0, widths[i], raw.height), pos, 0, widths[i], raw.height);
			atlas_chars += chars[i];
			atlas_widths.Add(widths[i].ToString());
			pos += widths[i] + 1;
		}

		Texture2D atlas_tex = new Texture2D(atlas.width, atlas.height);
		atlas_tex.SetPixels32(atlas.GetPixels32());
		File.WriteAllBytes(Path.Combine(dest_folder, name), atlas_tex.EncodeToPNG());
		UnityEngine.Object.Destroy(atlas_tex);

		WriteSection(Path.Combine(dest_folder, "font_db.txt"), new string[] {
			":ITEM = " + name,
			"height = " + raw.height,
			"spacing = 1",
			"space = " + space,
			"chars = " + atlas_chars,
			"widths = " + string.Join(",", atlas_widths)
		});
		Debug.Log("FontConverter: wrote " + name + " with " + atlas_widths.Count + " glyphs");
	}

	private bool IsMarker(TextureWorkspace raw, int x)
	{
		for (int y = 0; y < raw.height; y++)
		{
			Color32 c = raw.GetPixel(x, y);
			if (c.r != 255 || c.g != 0 || c.b != 255)
				return false;
		}
		return true;
	}

	/// <summary>
	/// Replaces the lines from the section's header to the next header, or appends the section.
	/// </summary>
	private void WriteSection(string db_path, string[] section)
	{
		List<string> lines = new List<string>();
		if (File.Exists(db_path))
			lines.AddRange(File.ReadAllText(db_path).TrimEnd('\n').Split('\n'));
		int start = lines.IndexOf(section[0]);
		if (start == -1)
			start = lines.Count;
		int end = start + 1;
		while (end < lines.Count && !lines[end].StartsWith(":ITEM"))
			end++;
		lines.RemoveRange(start, Math.Min(end, lines.Count) - start);
		lines.InsertRange(start, section);
		File.WriteAllText(db_path, string.Join("\n", lines) + "\n");
	}
}
