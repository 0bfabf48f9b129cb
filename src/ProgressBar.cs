using UnityEngine;

/// <summary>
/// Horizontal bar of a given pixel size: a background strip with a fill strip over it whose width
/// follows a percentage (0-1), growing from the left.
/// </summary>
public class ProgressBar
{
	BitmapPx background;
	BitmapPx fill;
	int width, height;

	public ProgressBar(int width, int height)
	{
		this.width = width;
		this.height = height;
		background = new BitmapPx(0, 0, width, height);
		fill = new BitmapPx(0, 0, 0, height);
	}

	public void Destroy()
	{
		background.Destroy();
		fill.Destroy();
	}

	/// <summary>
	/// The fill is drawn just in front of the background.
	/// </summary>
	public void SetLayer(float z)
	{
		background.SetLayer(z);
		fill.SetLayer(z - 0.01f);
	}

	public void SetColour(Color fill_colour, Color background_colour)
	{
		fill.SetColour(fill_colour);
		background.SetColour(background_colour);
	}

	/// <summary>
	/// Centres the bar on a point given in world units from the screen centre, y up. Example: (0,
	/// 0.5) centres a 100x2 bar on pixel (240, 128), so it spans x 190 to 290.
	/// </summary>
	public void SetPos(float x, float y)
	{
		int left = 240 + (int)(x * 16f) - width / 2;
		int top = 136 - (int)(y * 16f) - height / 2;
		background.SetPos(left, top);
		fill.SetPos(left, top);
	}

	public void SetPercentage(float p)
	{
		fill.SetSize((int)(width * Mathf.Clamp(p, 0f, 1f)), height);
	}

	public void Render()
	{
		background.Render();
		fill.Render();
	}
}
