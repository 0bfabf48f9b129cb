using UnityEngine;

/// <summary>
/// A textured quad at a whole-pixel position (x, y) on the 480x272 screen, 16 pixels per world
/// unit. The quad is built from the current x and y on every Render, so x and y can be written
/// directly. It draws with the material it is given, so many sprites can share one material
/// (particles) and a texture set on that material later still shows (the crown, the splash).
/// </summary>
public class Sprite
{
	public enum FlipDir
	{
		NONE,
		HOR,
	}

	public int x, y;

	protected Mesh mesh;
	protected Material material;
	protected Vector2Int size;
	protected float layer = Main.SPRITES_LAYER;
	Vector3[] verts;
	Vector2[] uvs;
	TileUVs frame;
	FlipDir flip = FlipDir.NONE;
	Vector2Int offset;
	bool centred;
	bool own_material;
	string texture_property;

	/// <summary>
	/// With centred the quad's centre is at (x, y); otherwise its top-left corner is.
	/// </summary>
	public Sprite(Material material, int width, int height, bool centred = false) : this(material, width, height, centred, false) { }

	/// <summary>
	/// Subclasses that change the material per sprite (palette, colour) pass own_material to work
	/// on a copy, which Destroy frees.
	/// </summary>
	protected Sprite(Material material, int width, int height, bool centred, bool own_material)
	{
		this.own_material = own_material;
		this.material = own_material ? new Material(material) : material;
		this.centred = centred;
		// The pixel material takes its texture in _BaseMap, the palette-swap material in _MainTex.
		texture_property = this.material.HasProperty("_BaseMap") ? "_BaseMap" : "_MainTex";

		mesh = new Mesh();
		verts = new Vector3[4];
		// The whole texture until SetFrame picks a frame.
		frame = new TileUVs(new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f));
		uvs = new Vector2[4];
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.triangles = new int[6] { 0, 2, 1, 1, 2, 3 };
		SetSize(width, height);
		SetFrame(frame);
	}

	public void Destroy()
	{
		Object.Destroy(mesh);
		if (own_material)
			Object.Destroy(material);
	}

	public void SetPos(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public void SetLayer(float z)
	{
		layer = z;
	}

	public void SetTexture(Texture tex)
	{
		material.SetTexture(texture_property, tex);
	}

	public void SetSize(int width, int height)
	{
		size.x = width;
		size.y = height;
		UpdateVerts();
	}

	public int GetWidth()
	{
		return size.x;
	}

	public int GetHeight()
	{
		return size.y;
	}

	/// <summary>
	/// Moves the quad by (x, y) pixels from the sprite position, y down; replaces any earlier
	/// offset. Example: Offset(-10, -18) on a 21x19 sprite puts (x, y) at its bottom centre.
	/// </summary>
	public void Offset(int x, int y)
	{
		offset.x = x;
		offset.y = y;
		UpdateVerts();
	}

	/// <summary>
	/// HOR mirrors the image and also the quad about x, so a sprite offset to the left of x sits
	/// as far to the right of x once flipped.
	/// </summary>
	public void Flip(FlipDir dir)
	{
		flip = dir;
		UpdateVerts();
		SetFrame(frame);
	}

	public void SetFrame(TileUVs uvs)
	{
		frame = uvs;
		// A horizontal flip swaps the left and right UVs of each row.
		bool hor = flip == FlipDir.HOR;
		this.uvs[0] = uvs.uvs[hor ? 1 : 0];
		this.uvs[1] = uvs.uvs[hor ? 0 : 1];
		this.uvs[2] = uvs.uvs[hor ? 3 : 2];
		this.uvs[3] = uvs.uvs[hor ? 2 : 3];
		mesh.uv = this.uvs;
	}

	/// <summary>
	/// Left edge of the drawn quad in pixels from x, after centring, offset and flip.
	/// </summary>
	public int Left()
	{
		int left = offset.x - (centred ? size.x / 2 : 0);
		return flip == FlipDir.HOR ? -(left + size.x) : left;
	}

	/// <summary>
	/// Top edge of the drawn quad in pixels from y.
	/// </summary>
	public int Top()
	{
		return offset.y - (centred ? size.y / 2 : 0);
	}

	public bool Flipped()
	{
		return flip == FlipDir.HOR;
	}

	/// <summary>
	/// Vertices are in world units relative to (x, y), bottom-left first as in BitmapPx, with y up.
	/// </summary>
	void UpdateVerts()
	{
		float left = Left() / 16f;
		float right = (Left() + size.x) / 16f;
		float top = -Top() / 16f;
		float bottom = -(Top() + size.y) / 16f;
		verts[0].Set(left, bottom, 0f);
		verts[1].Set(right, bottom, 0f);
		verts[2].Set(left, top, 0f);
		verts[3].Set(right, top, 0f);
		mesh.vertices = verts;
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// World position of (x, y): pixel y 0 is the top edge at 17 units.
	/// </summary>
	protected Vector3 GetMeshPos()
	{
		return new Vector3(x / 16f, (Main.SCREEN_PX_HEIGHT - y) / 16f, layer);
	}

	public virtual void Render()
	{
		Graphics.DrawMesh(mesh, GetMeshPos(), Quaternion.identity, material, 0);
	}
}
