using UnityEngine;

/// <summary>
/// Sprite drawn with a palette-swap material; it works on its own copy of the material so each
/// sprite can show its own palette row (0-7).
/// </summary>
public class SpritePaletted : Sprite
{
	static readonly int palette_id = Shader.PropertyToID("_PaletteSwapIndex");
	int palette;

	/// <summary>
	/// A size of 0,0 is for sprites whose SpriteAssets.Apply sets the texture, size and frame.
	/// </summary>
	public SpritePaletted(Material material, int width = 0, int height = 0, bool centred = false) : base(material, width, height, centred, true)
	{
		SetPalette(0);
	}

	public void SetPalette(int index)
	{
		palette = index;
		material.SetInt(palette_id, index);
	}

	public int GetPalette()
	{
		return palette;
	}
}
