/*
 * Draws one textured rectangle positioned in screen pixels, using a private copy of the shared
 * pixel material and a four-vertex quad mesh built in Initialise. Pixel sizes and positions are
 * divided by 16 to get world units, and y is flipped against the screen height. Size, alignment
 * and flips rewrite the mesh data in place, while position, layer and rotation only change what
 * Render passes to Graphics.DrawMesh.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using System.IO;

public class BitmapPx : IManagable
{
    public enum Align
    {
        TOPLEFT,
        TOPRIGHT,
        BOTTOMLEFT,
        BOTTOMRIGHT,
        CENTER,
    }
    Mesh mesh;
    public Vector3[] verts;
    public Vector2[] uvs;
    public int[] polys;
    bool visible = true, initialised;
    public Vector3 mesh_pos;
    private Material material;
    protected Vector2Int pos, size;
    Quaternion rotation;
    Color colour;
    Texture2D loaded_texture;
    Align alignment;
    float degrees;

    /// <summary>
    /// The quad stays zero-sized and Render draws nothing until SetSize or SetTexture runs.
    /// </summary>
    public BitmapPx(Align align = Align.TOPLEFT)
    {
        Initialise(null, align);
    }

    public BitmapPx(int x, int y, int width, int height, Align align = Align.TOPLEFT)
    {
        Initialise(null, align);
        SetPos(x, y);
        SetSize(width, height);
    }

    public BitmapPx(Texture tex, Align align = Align.TOPLEFT)
    {
        Initialise(tex, align);
    }

    /// <summary>
    /// LoadImage resizes the 8x8 texture to the file's image, and point filtering keeps pixels
    /// sharp when scaled. This texture belongs to the bitmap and Destroy frees it.
    /// </summary>
    public BitmapPx(string texture_path, Align align = Align.TOPLEFT)
    {
        loaded_texture = new Texture2D(8,8);
        loaded_texture.LoadImage(File.ReadAllBytes(texture_path));
        loaded_texture.filterMode = FilterMode.Point;
        Initialise(loaded_texture, align);
    }

    public void Update(float deltaTime) { }

    public void Reset() { }

    protected void Initialise(Texture tex, Align align)
    {
        alignment = align;
        // Each instance gets its own copy, so colour and texture changes leave other bitmaps
        // alone.
        material = new Material(Main.pixel_material);
        // The cached colour starts from the material's colour with alpha forced to 1. It reaches
        // the material only through SetColour or SetAlpha, so SetColour(r, g, b) applies full
        // opacity unless SetAlpha has run.
        colour = material.color;
        colour.a = 1f;
        rotation = Quaternion.identity;

        mesh_pos = new Vector3(0f, 0f, 3f);
        mesh = new Mesh();

        // define vertices
        verts = new Vector3[4] {
            new Vector3(0f, 0f, 0), new Vector3(0f, 0f, 0),
            new Vector3(0f, 0f, 0), new Vector3(0f, 0f, 0) };

        // define map of the texture it will use (normalised offsets) [0-1]
        uvs = new Vector2[4] { new Vector2(0f, 0f), new Vector2(1f, 0f),
            new Vector2(0f, 1f), new Vector2(1f, 1f) };

        // define polygons
        polys = new int[6] { 0, 2, 1, 1, 2, 3 };

        // define mesh attributes
        mesh.vertices = verts;
        mesh.uv = uvs;
        // Vertices 0 and 1 form the bottom edge and 2 and 3 the top edge (see UpdateVerts), so
        // triangles 0-2-1 and 1-2-3 fill the rectangle.
        mesh.triangles = polys;

        if (tex != null)
            SetTexture(tex);

        SetPos(0, 0);
    }

    public void Destroy()
    {
        UnityEngine.Object.Destroy(material);
        if (mesh != null)
            UnityEngine.Object.Destroy(mesh);
        if (loaded_texture != null)
            UnityEngine.Object.Destroy(loaded_texture);
    }

    public void SetTexture(Texture tex)
    {
        material.SetTexture("_BaseMap", tex);
        SetSize(tex.width, tex.height);
    }

    public void SetSize(int width, int height)
    {
        size.x = width;
        size.y = height;

        UpdateVerts();
        // Any SetSize call, even one with zero size, is what lets Render draw.
        initialised = true;
    }

    public void SetAlign(Align align)
    {
        alignment = align;
        UpdateVerts();
    }

    public void CenterScreen()
    {
        SetPos(240, 136);
    }

    /// <summary>
    /// Rebuilds the quad so it hangs right and down from the mesh origin, then shifts it so the
    /// alignment point sits at the origin. Example: 32x16 pixels gives x 0..2 and y -1..0; CENTER
    /// then shifts x by -1 and y by +0.5, so the quad spans -1..1 and -0.5..0.5.
    /// </summary>
    public void UpdateVerts()
    {
        Vector2 new_size;
        new_size.x = size.x / 16f;
        new_size.y = size.y / 16f;
        verts[0].Set(0f, -new_size.y, 0f);
        verts[1].Set(new_size.x, -new_size.y, 0f);
        verts[2].Set(0f, 0f, 0f);
        verts[3].Set(new_size.x, 0f, 0f);

        // TOPLEFT needs no shift, because the base quad already hangs from its top-left corner.
        switch (alignment)
        {
            case Align.CENTER:
                // Halving uses integer division, so a width of 15 shifts by 7 pixels, not 7.5.
                Offset(-(size.x / 2), -(size.y / 2));
                break;
            case Align.TOPRIGHT:
                Offset(-size.x, 0);
                break;
            case Align.BOTTOMLEFT:
                Offset(0, -size.y);
                break;
            case Align.BOTTOMRIGHT:
                Offset(-size.x, -size.y);
                break;
        }

        mesh.vertices = verts;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Offsets are in screen pixels, where y grows downward, so y is subtracted to move the mesh
    /// the same way in world space.
    /// </summary>
    void Offset(int x, int y)
    {
        float fx = x / 16f;
        float fy = y / 16f;
        for (int i = 0; i < verts.Length; i++)
        {
            verts[i].x += fx;
            verts[i].y -= fy;
        }
    }

    public Vector2Int GetSize()
    {
        return size;
    }

    public int GetWidth()
    {
        return size.x;
    }

    public int GetHeight()
    {
        return size.y;
    }

    public Vector2Int GetPos()
    {
        return pos;
    }

    public Vector2Int GetLocalPos(Vector2Int pos)
    {
        return GetLocalPos(pos.x, pos.y);
    }

    public Vector2Int GetLocalPos(int x, int y)
    {
        return new Vector2Int(pos.x + x, pos.y + y);
    }

    public void SetPos(Vector2Int new_pos)
    {
        SetPos(new_pos.x, new_pos.y);
    }

    public void SetPos(int x, int y)
    {
        pos.x = x;
        pos.y = y;
        mesh_pos.x = x / 16f;
        // Screen y counts from the top and world y from the bottom, hence the subtraction from the
        // screen height.
        mesh_pos.y = (Main.SCREEN_PX_HEIGHT - y) / 16f;
    }

    public void SetLayer(float z)
    {
        mesh_pos.z = z;
    }

    public void SetColour(Color col)
    {
        colour = col;
        material.SetColor("_BaseColor", col);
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

    public void FlipH() // flip tile horizontally (x)
    {
        uvs[0].x = 1f;
        uvs[1].x = 0f;
        uvs[2].x = 1f;
        uvs[3].x = 0f;
        mesh.uv = uvs;
    }

    public void FlipV() // flip tile vertically (y)
    {
        uvs[0].y = 1f;
        uvs[1].y = 1f;
        uvs[2].y = 0f;
        uvs[3].y = 0f;
        mesh.uv = uvs;
    }

    public void Rotate(float degrees)
    {
        // C#'s remainder keeps the sign: 450 gives 90 and -450 gives -90. The quaternion takes the
        // raw angle.
        this.degrees = degrees % 360f;
        // The turn pivots on mesh_pos, which is the alignment anchor, so a CENTER bitmap spins
        // about its middle.
        rotation = Quaternion.AngleAxis(degrees, Vector3.back);
    }

    public float GetRotation()
    {
        return degrees;
    }

    public void SetVisible(bool b)
    {
        visible = b;
    }

    public void Render()
    {
        if (initialised && visible)
        {
            // DrawMesh queues the mesh for the current frame only, so this must run every frame.
            Graphics.DrawMesh(mesh, mesh_pos, rotation, material, 0);
        }
    }
}
