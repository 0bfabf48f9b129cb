/*
 * Cuts a tileset image of the given pixel width and height into square tiles of tile_size and
 * works out each tile's UV rectangle, numbered row by row from the top left. TileBoard reads these
 * UVs by index.
 */
using UnityEngine;

public class TileLibrary
{
    public TileUVs[] tileset_tiles;
    public int tileset_size_x, tileset_size_y, tile_size;
    public TileLibrary(int width, int height, int tile_size)
    {
        this.tile_size = tile_size;

        // Integer division. Any partial tiles at the right or bottom edge are not counted in the
        // array size, and the loops below skip them.
        tileset_size_x = width / this.tile_size;
        tileset_size_y = height / this.tile_size;
        tileset_tiles = new TileUVs[tileset_size_x * tileset_size_y];

        int i = 0;
        for(int y_pos=0; y_pos+tile_size<=height; y_pos+=tile_size)
        {
            for(int x_pos=0; x_pos+tile_size<=width; x_pos+=tile_size)
            {
                // index based on position
                
                float x_min = (float)x_pos / (float)width;
                float x_max = (float)(x_pos + tile_size) / (float)width;
                // UV v grows upward, so image rows counted from the top are flipped: in a 64 px
                // tall image with 16 px tiles, the first row spans v 0.75 to 1.
                float y_max = 1.0f - ((float)y_pos / (float)height);
                float y_min = 1.0f - ((float)(y_pos + tile_size) / (float)height);
                tileset_tiles[i] = new TileUVs(
                    new Vector2(x_min, y_min),
                    new Vector2(x_max, y_min),
                    new Vector2(x_min, y_max),
                    new Vector2(x_max, y_max)
                    );
                i++;
            }
        }
    }

    /// <summary>
    /// An index out of range gives all-zero UVs, which shrink the quad's texture to a single point
    /// instead of failing.
    /// </summary>
    public TileUVs GetTile(int index)
    {
        if(index < 0 || index >= tileset_tiles.Length)
        {
            return new TileUVs(new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0));
        }
        return tileset_tiles[index];
    }
}

public struct TileUVs
{
    /// <summary>
    /// Four corners in the order bottom-left, bottom-right, top-left, top-right, matching
    /// TileBoard's quad vertices.
    /// </summary>
    public Vector2[] uvs;
    public TileUVs(Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4)
    {
        uvs = new Vector2[4];
        uvs[0] = uv1; uvs[1] = uv2; uvs[2] = uv3; uvs[3] = uv4;
    }
}
