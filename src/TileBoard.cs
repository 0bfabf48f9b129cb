/*
 * Draws a grid of tiles as one mesh with a quad for each cell, choosing each cell's picture by
 * copying a tile's UVs from a TileLibrary into that quad. The constructor builds the geometry
 * once, one world unit per tile, and SetTile only rewrites the UVs and uploads them again. Nothing
 * is drawn until SetTileset provides a texture and library, and Reset sets every cell back to
 * index 0 and returns to that not-ready state.
 */
using UnityEngine;

public class TileBoard
{
    private Mesh mesh;
    public Vector3[] verts;
    public Vector2[] uvs;
    public int[] polys;
    public Vector3 mesh_pos;
    public Material material;

    public int tiles_x, tiles_y;
    /// <summary>
    /// Corner offsets of a unit quad in the order bottom-left, bottom-right, top-left, top-right;
    /// quad_uvs and quad_polys use the same order.
    /// </summary>
    private static readonly Vector3[] quad_verts = new Vector3[]
    {
        new Vector3(0, 0, 0),
        new Vector3(1, 0, 0),
        new Vector3(0, 1, 0),
        new Vector3(1, 1, 0),
    };
    private static readonly Vector2[] quad_uvs = new Vector2[]
    {
        new Vector2(0, 0),
        new Vector2(1, 0),
        new Vector2(0, 1),
        new Vector2(1, 1),
    };
    private static readonly int[] quad_polys = new int[]
    {
        0, 2, 1, 1, 2, 3
    };
    private TileLibrary tile_library;
    private int[][] tiles;
    private bool ready = false;


    public TileBoard(Material material, int tiles_x, int tiles_y, Texture tilemap = null, TileLibrary tile_library = null)
    {
        this.material = new Material(material);
        mesh_pos = new Vector3(0, 0, 0);

        mesh = new Mesh();
        this.tiles_x = tiles_x;
        this.tiles_y = tiles_y;

        // Jagged array indexed [row][column], with row 0 at the top.
        tiles = new int[tiles_y][];

        verts = new Vector3[tiles_x * tiles_y * 4];
        uvs = new Vector2[tiles_x * tiles_y * 4];
        polys = new int[tiles_x * tiles_y * 6];
        for (int j = 0; j < tiles_y; j++)
        {
            tiles[j] = new int[tiles_x];

            for (int i = 0; i < tiles_x; i++)
            {
                tiles[j][i] = 0;
                // Cell (i, j) owns vertices v to v+3 and indices n to n+5; SetTile relies on this
                // same row-major layout.
                int v = (j*tiles_x + i) * 4;
                // set quad verts and uvs
                for (int corner = 0; corner < 4; corner++)
                {
                    // flip_j works out to -j, so row j spans y from -j-1 to -j and rows go
                    // downward from the mesh origin; for example, row 0 covers -1 to 0.
                    int flip_j = tiles_y - j;
                    flip_j -= tiles_y;
                    verts[v + corner] = new Vector3(i, flip_j - 1, 0) + quad_verts[corner];
                    uvs[v + corner] = quad_uvs[corner];
                }
                // set quad triangles
                int n = (j * tiles_x + i) * 6;
                for (int k = 0; k < 6; k++)
                {
                    polys[n + k] = v + quad_polys[k];
                }
            }
        }


        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.triangles = polys;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        if(tilemap != null && tile_library != null)
        {
            SetTileset(tilemap, tile_library);
        }
        // Puts the mesh origin at the top-left of the screen.
        SetPos(0, 0);
    }

    public void Destroy()
    {
        Debug.Log("Destroying TileBoard");
        if (mesh != null)
        {
            MonoBehaviour.Destroy(mesh);
        }
        MonoBehaviour.Destroy(material);
    }

    public void SetTileset(Texture tilemap, TileLibrary tile_library)
    {
        material.SetTexture("_BaseMap", tilemap);
        this.tile_library = tile_library;
        ready = true;
    }
    public void Render()
    {
        if (!ready) return;

        Graphics.DrawMesh(mesh, mesh_pos, Quaternion.identity, material, 0);
    }

    /// <summary>
    /// A cell out of range, or a missing library, returns false and changes nothing. Example with
    /// tiles_x 10: cell (3, 2) starts at UV index 2*4*10 + 3*4 = 92.
    /// </summary>
    public bool SetTile(int x, int y, int index)
    {
        if (x < 0 || x >= tiles_x || y < 0 || y >= tiles_y || tile_library == null)
        {
            return false;
        }
        TileUVs tile = tile_library.GetTile(index);

        int i = (y * 4 * tiles_x) + (x * 4);
        uvs[i] = tile.uvs[0];
        uvs[i + 1] = tile.uvs[1];
        uvs[i + 2] = tile.uvs[2];
        uvs[i + 3] = tile.uvs[3];
        mesh.uv = uvs;
        tiles[y][x] = index;
        return true;
    }


    public int GetTile(int x, int y)
    {
        if(x < 0 || x >= tiles_x || y < 0 || y >= tiles_y)
        {
            return 0; // collision not possible if invalid
        }
        return tiles[y][x];
    }
    /// <summary>
    /// Needs tile_library to be set; cells out of range map to index 0.
    /// </summary>
    public TileUVs GetTileUVs(int x, int y)
    {
        int index = GetTile(x, y);
        Debug.Log("Returning TileUV index " + index);
        return tile_library.GetTile(index);
    }

    /// <summary>
    /// Without a library, SetTile does nothing, so the stored indices are kept in that case.
    /// </summary>
    public void Reset()
    {
        for(int j=0; j<tiles_y; j++)
        {
            for(int i=0; i<tiles_x; i++)
            {
                SetTile(i, j, 0);
            }
        }
        ready = false;
    }

    public void SetLayer(float layer)
    {
        mesh_pos.z = layer;
    }
    /// <summary>
    /// Converts a pixel position with the origin at the top left to world units of 16 px, flipping
    /// y; the mesh extends downward from this point.
    /// </summary>
    public void SetPos(int x, int y)
    {
        mesh_pos.x = x / 16.0f;
        mesh_pos.y = (Main.SCREEN_PX_HEIGHT - y) / 16.0f;
    }

}
