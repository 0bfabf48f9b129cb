using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named animations cut from one sprite sheet, read from an anim db (SettingsDatabase). Each
/// ":ITEM = name" section is one animation:
///   size = w,h       frame size in px; the sheet is read as a grid of w x h cells, numbered from
///                    0 left to right, then top to bottom
///   frames = 0,1,2   the cells played, in order
/// The first section is the default animation. UVs are worked out as in TileLibrary, V flipped.
/// </summary>
public class Anims
{
	private Dictionary<string, TileUVs[]> anims = new Dictionary<string, TileUVs[]>();
	private TileUVs[] default_anim;

	public Anims(int width, int height, SettingsDatabase db)
	{
		foreach (string name in db.GetNames())
		{
			Vector2Int size = db.GetVector2Int(name, "size");
			int[] frames = db.GetIntArray(name, "frames");
			int columns = width / size.x;
			TileUVs[] uvs = new TileUVs[frames.Length];
			for (int i = 0; i < frames.Length; i++)
			{
				int x = (frames[i] % columns) * size.x;
				int y = (frames[i] / columns) * size.y;
				float x_min = (float)x / width;
				float x_max = (float)(x + size.x) / width;
				float y_max = 1.0f - ((float)y / height);
				float y_min = 1.0f - ((float)(y + size.y) / height);
				uvs[i] = new TileUVs(new Vector2(x_min, y_min), new Vector2(x_max, y_min), new Vector2(x_min, y_max), new Vector2(x_max, y_max));
			}
			anims.Add(name, uvs);
			if (default_anim == null)
				default_anim = uvs;
		}
	}

	public TileUVs[] GetAnim(string name)
	{
		return anims[name];
	}

	public TileUVs[] GetDefault()
	{
		return default_anim;
	}
}
