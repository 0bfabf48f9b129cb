using UnityEngine;
using System.IO;

/// <summary>
/// Textured quad positioned in world units (16 pixels per unit, y up). mesh_pos is its
/// bottom-left corner, so the default (0, 0) fills a 480x272 screen with a 480x272 image. Scale
/// grows the quad up and right from that corner; rotation turns it about its centre.
/// </summary>
public class Bitmap
{
	public Vector3 mesh_pos;
	/// <summary>
	/// Unscaled width in world units, e.g. 30 for a 480 pixel image.
	/// </summary>
	public float tiles_x;

	Mesh mesh;
	Vector3[] verts;
	Vector2[] uvs;
	Material material;
	string texture_property;
	Texture2D loaded_texture;
	Vector2Int size;
	Color colour;
	Quaternion rotation = Quaternion.identity;
	float scale = 1f;
	bool visible = true;
	bool has_texture;
	bool contains_white;

	/// <summary>
	/// contains_white makes the bitmap draw with no texture as a solid white quad, which
	/// SetColour tints (fades, backgrounds). Without it nothing draws until Set gives a texture.
	/// A null material means the pixel material; either way the bitmap works on its own copy.
	/// </summary>
	public Bitmap(Material material, Texture tex, bool contains_white = false)
	{
		Initialise(material, tex, contains_white);
	}

	/// <summary>
	/// Loads a PNG from disk, relative to the working directory, like BitmapPx(string).
	/// </summary>
	public Bitmap(string path, bool contains_white = false)
	{
		loaded_texture = new Texture2D(8, 8);
		loaded_texture.LoadImage(File.ReadAllBytes(path));
		loaded_texture.filterMode = FilterMode.Point;
		Initialise(null, loaded_texture, contains_white);
	}

	void Initialise(Material material, Texture tex, bool contains_white)
	{
		this.material = new Material(material != null ? material : Main.pixel_material);
		texture_property = this.material.HasProperty("_BaseMap") ? "_BaseMap" : "_MainTex";
		this.contains_white = contains_white;
		colour = this.material.color;
		colour.a = 1f;

		mesh = new Mesh();
		verts = new Vector3[4];
		uvs = new Vector2[4] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.triangles = new int[6] { 0, 2, 1, 1, 2, 3 };

		if (tex != null)
			Set(tex);
	}

	public void Destroy()
	{
		Object.Destroy(material);
		Object.Destroy(mesh);
		if (loaded_texture != null)
			Object.Destroy(loaded_texture);
	}

	/// <summary>
	/// Shows the texture at one texel per screen pixel.
	/// </summary>
	public void Set(Texture tex)
	{
		material.SetTexture(texture_property, tex);
		has_texture = true;
		SetSize(tex.width, tex.height);
	}

	/// <summary>
	/// Drops the texture; the bitmap draws nothing again until Set (unless it contains white).
	/// </summary>
	public void Reset()
	{
		material.SetTexture(texture_property, null);
		has_texture = false;
	}

	/// <summary>
	/// Size in pixels.
	/// </summary>
	public void SetSize(int width, int height)
	{
		size.x = width;
		size.y = height;
		tiles_x = width / 16f;
		UpdateVerts();
	}

	public int GetHeight()
	{
		return size.y;
	}

	public void SetScale(float scale)
	{
		this.scale = scale;
		UpdateVerts();
	}

	/// <summary>
	/// Positive degrees turn clockwise on screen, about the quad's centre.
	/// </summary>
	public void Rotate(float degrees)
	{
		rotation = Quaternion.AngleAxis(degrees, Vector3.back);
	}

	public void FlipH()
	{
		uvs[0].x = 1f;
		uvs[1].x = 0f;
		uvs[2].x = 1f;
		uvs[3].x = 0f;
		mesh.uv = uvs;
	}

	/// <summary>
	/// The vertices are centred on the origin so rotation turns about the middle; Render adds half
	/// the scaled size back to mesh_pos.
	/// </summary>
	void UpdateVerts()
	{
		float half_w = size.x * scale / 32f;
		float half_h = size.y * scale / 32f;
		verts[0].Set(-half_w, -half_h, 0f);
		verts[1].Set(half_w, -half_h, 0f);
		verts[2].Set(-half_w, half_h, 0f);
		verts[3].Set(half_w, half_h, 0f);
		mesh.vertices = verts;
		mesh.RecalculateBounds();
	}

	public void SetPos(float x, float y)
	{
		mesh_pos.x = x;
		mesh_pos.y = y;
	}

	public void SetPos(Vector2 pos)
	{
		SetPos(pos.x, pos.y);
	}

	/// <summary>
	/// World position of pixel (x, y) of this bitmap, counted from its top-left and following its
	/// position and scale. Example: at mesh_pos (15, 1), 32 pixels high, scale 2, pixel (8, 16)
	/// is at (16, 3).
	/// </summary>
	public Vector2 GetPixelPosAsVector2(int x, int y)
	{
		return new Vector2(mesh_pos.x + x * scale / 16f, mesh_pos.y + (size.y - y) * scale / 16f);
	}

	public void SetLayer(float z)
	{
		mesh_pos.z = z;
	}

	public void SetColour(float r, float g, float b)
	{
		colour.r = r;
		colour.g = g;
		colour.b = b;
		material.SetColor("_BaseColor", colour);
	}

	public void SetAlpha(float alpha)
	{
		colour.a = alpha;
		material.SetColor("_BaseColor", colour);
	}

	public void SetVisible(bool visible)
	{
		this.visible = visible;
	}

	public void Render()
	{
		if (!visible || !(has_texture || contains_white))
			return;
		Vector3 centre = mesh_pos;
		centre.x += size.x * scale / 32f;
		centre.y += size.y * scale / 32f;
		Graphics.DrawMesh(mesh, centre, rotation, material, 0);
	}
}
