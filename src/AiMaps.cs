/*
 * Builds six per-tile integer maps for an AI to consult about a level. The maps cover death cells,
 * columns under platforms, and stepped wedges beside standable blocks for ledge and wall jumps in
 * each direction. All the work happens in the constructor, which scans the LevelData twice: first
 * for springs, then for death, platform and open-edge cases. The second pass calls the private
 * fill helpers, which write into LevelData_Ai grids. The constructor and the helpers share
 * temp_block and neighbour_block as scratch, so every use reads them afresh just before testing.
 */
using UnityEngine;

public class AiMaps {

    private LevelData level_data;
   
    /// <summary>
    /// Scratch position reused by AddAiJumpWedge for each horizontal cell it writes.
    /// </summary>
    Vector2Int temp_pos = new Vector2Int(0, 0);
    
    /// <summary>
    /// Each map has the level's width and height, and 0 means no mark. The jump maps hold 1 at a
    /// starting row and 2 or 3 one or two rows below it.
    /// </summary>
    public LevelData_Ai AI_death_zones;
    public LevelData_Ai AI_platform_jump_zones;
    public LevelData_Ai AI_ledge_jump_left_zones;
    public LevelData_Ai AI_ledge_jump_right_zones;
    public LevelData_Ai AI_wall_jump_left_zones;
    public LevelData_Ai AI_wall_jump_right_zones;

    private BlockProperties.Type temp_block;
    private BlockProperties.Type neighbour_block;
    
    BlockProperties bp;

    public AiMaps(LevelData level)
    {
        level_data = level;
        bp = Main.block_properties;

        AI_death_zones = new LevelData_Ai(level_data.GetWidth(), level_data.GetHeight());
        AI_platform_jump_zones = new LevelData_Ai(level_data.GetWidth(), level_data.GetHeight());
        AI_ledge_jump_left_zones = new LevelData_Ai(level_data.GetWidth(), level_data.GetHeight());
        AI_ledge_jump_right_zones = new LevelData_Ai(level_data.GetWidth(), level_data.GetHeight());
        AI_wall_jump_left_zones = new LevelData_Ai(level_data.GetWidth(), level_data.GetHeight());
        AI_wall_jump_right_zones = new LevelData_Ai(level_data.GetWidth(), level_data.GetHeight());
 
        // First pass marks every spring cell and its horizontal neighbours in the ledge maps: x +
        // 1 in the left map and x - 1 in the right map. It must run first because wedge writes in
        // the second pass land on top of these values; a neighbour off the grid is dropped by
        // SetBlock.
        for (int x = 0; x < level_data.GetWidth(); x++) {
            for (int y = 0; y < level_data.GetHeight(); y++) {

                temp_block = level_data.GetBlock(x, y);
                if (bp.GetProperty(temp_block, BlockProperties.Property.SPRING)) {
                    AI_ledge_jump_left_zones.SetBlock(x + 1, y, 1);
                    AI_ledge_jump_right_zones.SetBlock(x - 1, y ,1);
                    AI_ledge_jump_left_zones.SetBlock(x, y, 1);
                    AI_ledge_jump_right_zones.SetBlock(x, y, 1);
                }
            }
        }
       
        for (int x = 0; x < level_data.GetWidth(); x++) {
            for (int y = 0; y < level_data.GetHeight(); y++) {

                temp_block = level_data.GetBlock(x, y);
                // A death block marks a column upward from its own cell; see AddAiMapColumnUp for
                // where it stops.
                if (bp.GetProperty(temp_block, BlockProperties.Property.DEATH)) {
                    AddAiMapColumnUp(x, y, this.AI_death_zones);
                }
                // Platforms get a column of 1, 2, 3 running down from the platform cell.
                if (bp.GetProperty(temp_block, BlockProperties.Property.PLATFORM)) {
                    AddAiJumpColumn(x, y, this.AI_platform_jump_zones);
                }
                
                // Ledge jumps. block is standable and the space above it is not solid
                neighbour_block = level_data.GetBlock(x, y - 1);
                if (!bp.GetProperty(temp_block, BlockProperties.Property.STANDABLE) || bp.GetProperty(neighbour_block, BlockProperties.Property.SOLID)) {
                    continue;
                }
                
                // side left solid. Entity jumps from other side to reach this block
                neighbour_block = level_data.GetBlock(x - 1, y);
                // A non-standable left neighbour opens the block's left side. The wedges start in
                // that neighbour column and spread left (side -1) into the right-jump maps.
                if (!bp.GetProperty(neighbour_block, BlockProperties.Property.STANDABLE)) {
                    AddAiJumpWedge(x - 1, y,AI_ledge_jump_right_zones, -1);
                    AddAiJumpWedge(x - 1, y,AI_wall_jump_right_zones, -1, true);
                }
                
                // side right solid. Entity jumps from other side to reach this block
                neighbour_block = level_data.GetBlock(x + 1, y);
                if (!bp.GetProperty(neighbour_block, BlockProperties.Property.STANDABLE)) {
                    AddAiJumpWedge(x + 1, y,AI_ledge_jump_left_zones, 1);
                    AddAiJumpWedge(x + 1, y,AI_wall_jump_left_zones,1, true);
                }
                
            }
        }

        // Every map is logged as text once built, one level row per line.
        DebugPrintAiZone(AI_death_zones, "Death");
        DebugPrintAiZone(AI_platform_jump_zones, "Platform jump");
        DebugPrintAiZone(AI_ledge_jump_left_zones, "Ledge Jump left");
        DebugPrintAiZone(AI_ledge_jump_right_zones, "Ledge Jump right");
        DebugPrintAiZone(AI_wall_jump_left_zones, "Wall Jump left");
        DebugPrintAiZone(AI_wall_jump_right_zones, "Wall Jump right");
    }

    /// <summary>
    /// Builds the dump with row 0 first, so it reads top to bottom like the level. Cells are read
    /// through GetBlock, so margin columns outside widescreen print as 0 even when written.
    /// </summary>
    void DebugPrintAiZone(LevelData_Ai level, string debug_name)
    {
        string display = "Map: " + debug_name;
        for (int y = 0; y < level.GetHeight(); y++) {
            display += "\n";
            for (int x = 0; x < level.GetWidth(); x++) {
                int block = level.GetBlock(x, y);
                display += block;
            }
        }
        Debug.Log(display);
    }

   /// <summary>
   /// Writes value into up to cap cells from y downward. The starting cell is always written, and
   /// the walk stops before the first later cell that is solid or a platform. With the defaults, a
   /// clear column from y = 5 fills rows 5, 6 and 7.
   /// </summary>
   private void AddAiMapColumnDown(int x, int y, LevelData_Ai ai_map, int value = 1, int cap = 3)
   {
       for (int end_y = y + cap, yy = y; yy < end_y; yy++) {
           temp_block = level_data.GetBlock(x, yy);
           if (yy != y && (bp.GetProperty(temp_block, BlockProperties.Property.SOLID) || bp.GetProperty(temp_block, BlockProperties.Property.PLATFORM))) {
               break;
           }
           ai_map.SetBlock(x, yy, value);
       }
   }
   
   /// <summary>
   /// Walks from y up toward the top, writing value into each cell. It stops at the first solid or
   /// platform cell, the starting cell included. The loop ends before row 0, so row 0 is never
   /// written.
   /// </summary>
   private void AddAiMapColumnUp(int x, int y, LevelData_Ai ai_map, int value = 1, int cap = 17)
   {
       for (int yy = y; yy  > 0; yy--) {
           temp_block = level_data.GetBlock(x, yy);
           if (yy != 0 && (bp.GetProperty(temp_block, BlockProperties.Property.SOLID) || bp.GetProperty(temp_block, BlockProperties.Property.PLATFORM))) {
               break;
           }
           ai_map.SetBlock(x, yy, value);
       }
   }

    /// <summary>
    /// Writes 1, 2, 3 into the platform cell and the two cells below it. The platform cell is
    /// written whatever it is, while a later solid or platform cell ends the column unwritten.
    /// Example: a platform at (4, 6) with air below gives (4,6)=1, (4,7)=2, (4,8)=3.
    /// </summary>
    private void AddAiJumpColumn(int x, int y, LevelData_Ai ai_map)
    {
        for (int i = 0; i < 3; i++) {
            temp_block = level_data.GetBlock(x, y + i);
            if (i != 0 && (bp.GetProperty(temp_block, BlockProperties.Property.SOLID) || bp.GetProperty(temp_block, BlockProperties.Property.PLATFORM))) {
                break;
            }
            ai_map.SetBlock(x, y + i, i + 1);
        }
    }

    /// <summary>
    /// Builds a stepped triangle: for row offset i from 0 to 2 it writes i + 1 at (x, y + i) and at
    /// the i cells beyond it in direction side. With side -1 from x = 9, row y gets 9=1, row y+1
    /// gets 9 and 8=2, and row y+2 gets 9, 8 and 7=3. Rows stop at a solid or platform cell; in
    /// wall mode they also stop once the cell at x - side is not solid.
    /// </summary>
    private void AddAiJumpWedge(int x, int y, LevelData_Ai ai_map, int side, bool wall = false)
    {
        for (int i = 0; i < 3; i++) {
            temp_block = level_data.GetBlock(x, y + i);
            if (i != 0 && ((bp.GetProperty(temp_block, BlockProperties.Property.SOLID)) || bp.GetProperty(temp_block, BlockProperties.Property.PLATFORM))) {
                break;
            }
            neighbour_block = level_data.GetBlock(x + side * -1, y + i);
            if (wall && !bp.GetProperty(neighbour_block, BlockProperties.Property.SOLID)) {
                break;
            }
            ai_map.SetBlock(x, y + i, i+1);
            temp_pos.y = y + i;
            // The horizontal run writes before testing, so a solid or platform cell is itself
            // marked and then ends the run.
            for (int block = 0; block < i; block++) {
                temp_pos.x = x + side + block * side;
                ai_map.SetBlock(temp_pos.x, temp_pos.y, i + 1);
                temp_block = level_data.GetBlock(temp_pos.x, temp_pos.y);
                if (bp.GetProperty(temp_block, BlockProperties.Property.SOLID) || bp.GetProperty(temp_block, BlockProperties.Property.PLATFORM)) {
                    break;
                }   
            }
        }
    }
    
}

/// <summary>
/// Grid of ints indexed [row][column], zero at start, whose reads and writes clip to different
/// column ranges.
/// </summary>
public class LevelData_Ai {
   
    protected int[][] array;
    
    protected int width;
    protected int height;

    /// <summary>
    /// Readable column range is left_edge inclusive to right_edge exclusive; GetBlock returns 0
    /// outside it.
    /// </summary>
    protected int left_edge;
    protected int right_edge;

    public LevelData_Ai()
    {
        
    }

    public LevelData_Ai(int width, int height)
    {
        this.height = height;
        this.width = width;
 
        array = new int[height][];
        for (int i = 0; i < height; i++) {
            array[i] = new int[width];
        }

        left_edge = 0;
        right_edge = width;

        // Without widescreen, the four columns at each side read as 0; for example, width 30
        // leaves columns 4 to 25 readable.
        if (!Main.widescreen) {
            left_edge = 4;
            right_edge = width - 4;
        }
    }
    
    public int GetBlockAtPixel(int x, int y)
    {
        // Shifting right by TILE_SHIFT divides by the tile size, rounding toward negative
        // infinity, so a pixel maps to the tile that contains it.
        return GetBlock(x >> Main.TILE_SHIFT, y >> Main.TILE_SHIFT);
    }
    
    public int GetBlock(int x, int y)
    {
        // Out-of-range reads return 0, the no-mark value, instead of throwing.
        if (x >= right_edge || y >= height || x < left_edge || y < 0) {
            return 0;
        }
        return array[y][x];
    }
    
    public void SetBlock(int x, int y, int block)
    {
        // Writes clip only to the full array, so margin columns can be written even though
        // GetBlock reports them as 0. Out-of-range writes are dropped, which lets callers pass x -
        // 1 or x + 1 at the edges.
        if (x >= width || y >= height || x < 0 || y < 0) {
            return;
        }
        array[y][x] = block;
    }

    public int GetWidth()
    {
        return width;
    }
    
    public int GetHeight()
    {
        return height;
    }
}
