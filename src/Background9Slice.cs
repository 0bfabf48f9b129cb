using UnityEngine;

/// <summary>
/// Rounded box around a content rectangle: the theme's corner texture (the top-left corner, in
/// white, mirrored for the other three) sits outside each corner of the rectangle, and two
/// crossing bands fill the middle and the edges between the corners. Everything is tinted with
/// the fill colour.
/// </summary>
public class Background9Slice
{
	static readonly Color fill_colour = new Color(0.0f, 0.141f, 0.165f);

	BitmapPx[] corners = new BitmapPx[4];
	BitmapPx band_hor, band_ver;
	int corner_w, corner_h;
	Vector2Int size;

	/// <summary>
	/// The theme names the corner texture, e.g. "menu" uses "menu corner". With centred, x and y
	/// are the centre of the content rectangle; otherwise its top-left corner.
	/// </summary>
	public Background9Slice(bool centred, string theme, int x = 0, int y = 0, int width = 0, int height = 0)
	{
		Texture corner = Main.global_assets.Get<Texture>(theme + " corner");
		corner_w = corner.width;
		corner_h = corner.height;
		for (int i = 0; i < 4; i++)
		{
			corners[i] = new BitmapPx(corner);
			corners[i].SetColour(fill_colour);
		}
		// 0 top-left, 1 top-right, 2 bottom-left, 3 bottom-right.
		corners[1].FlipH();
		corners[2].FlipV();
		corners[3].FlipH();
		corners[3].FlipV();
		band_hor = new BitmapPx();
		band_hor.SetColour(fill_colour);
		band_ver = new BitmapPx();
		band_ver.SetColour(fill_colour);

		// Just behind menu text.
		SetLayer(Main.MENU_LAYER + 0.1f);
		if (centred)
		{
			x -= width / 2;
			y -= height / 2;
		}
		SetPosSize(x, y, width, height);
	}

	public void Destroy()
	{
		foreach (BitmapPx b in corners)
			b.Destroy();
		band_hor.Destroy();
		band_ver.Destroy();
	}

	/// <summary>
	/// The content rectangle; the rounded border lies outside it by the corner size.
	/// </summary>
	public void SetPosSize(int left, int top, int width, int height)
	{
		size.x = width;
		size.y = height;
		band_hor.SetSize(width + corner_w * 2, height);
		band_ver.SetSize(width, height + corner_h * 2);
		SetPos(left, top);
	}

	public void SetPos(int left, int top)
	{
		corners[0].SetPos(left - corner_w, top - corner_h);
		corners[1].SetPos(left + size.x, top - corner_h);
		corners[2].SetPos(left - corner_w, top + size.y);
		corners[3].SetPos(left + size.x, top + size.y);
		band_hor.SetPos(left - corner_w, top);
		band_ver.SetPos(left, top - corner_h);
	}

	public void SetLayer(float z)
	{
		foreach (BitmapPx b in corners)
			b.SetLayer(z);
		band_hor.SetLayer(z);
		band_ver.SetLayer(z);
	}

	/// <summary>
	/// Width of the content rectangle, without the border.
	/// </summary>
	public int GetWidth()
	{
		return size.x;
	}

	public void Render()
	{
		foreach (BitmapPx b in corners)
			b.Render();
		band_hor.Render();
		band_ver.Render();
	}
}
