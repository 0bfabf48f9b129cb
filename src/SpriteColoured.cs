using UnityEngine;

/// <summary>
/// Sprite tinted by its own colour (_BaseColor on its own copy of the material). With no texture
/// set it is a solid rectangle of that colour.
/// </summary>
public class SpriteColoured : Sprite
{
	Color colour;

	public SpriteColoured(Material material, int width, int height, bool centred = false) : base(material, width, height, centred, true)
	{
		colour = this.material.color;
		colour.a = 1f;
	}

	public void SetColour(Color col)
	{
		colour = col;
		material.SetColor("_BaseColor", colour);
	}

	public void SetColour(float r, float g, float b)
	{
		SetColour(new Color(r, g, b, colour.a));
	}

	/// <summary>
	/// Components on a 0-255 scale, e.g. (128, 0, 128) for purple.
	/// </summary>
	public void SetColour(int r, int g, int b)
	{
		SetColour(r / 255f, g / 255f, b / 255f);
	}
}
