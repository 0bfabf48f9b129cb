/*
 * Builds and draws a tile-based playfield from a tileset texture, a level text grid and a per-tile
 * property list. Set fills a background and a foreground AnimatedTileBoard, registers tile
 * animations and returns the level as a grid of block types, keeping the raw tile ids for
 * GetTileUVs. Update and Render do nothing until Set has run after the last Reset.
 */
using UnityEngine;

public class TileLevel {
   private string theme_name;
   private BlockProperties block_properties;
   private Bitmap backdrop;
   private AnimatedTileBoard tile_bg;
   private AnimatedTileBoard tile_fg;
   private TileLibrary tile_library;
   public Vector3 mesh_pos;
   private Material material;
   private bool ready;
   /// <summary>
   /// Read only inside Set, so it must be set before Set for INVISIBLE tiles to be shown.
   /// </summary>
   public bool editor_mode;
   private int[][] level_data;
   private int[][] tile_data;
   
   public TileLevel(Material material, BlockProperties block_properties) {
      this.material = material;
      this.block_properties = block_properties;
      mesh_pos = new Vector3(0.0f, 0.0f, 0.0f);
      backdrop = new Bitmap(material, null, false);
      backdrop.mesh_pos.z = Main.BACKGROUND_LAYER;
      tile_bg = new AnimatedTileBoard(Main.pixel_material, 30, 17);
      tile_bg.SetLayer(Main.BG_TILES_LAYER);
      tile_fg = new AnimatedTileBoard(Main.pixel_material, 30, 17);
      tile_fg.SetLayer(Main.FOREGROUND_LAYER);
   }

   public void Destroy() {
      tile_bg.Destroy();
      tile_fg.Destroy();
   }

   public void Reset() {
      tile_bg.Reset();
      tile_fg.Reset();
      ready = false;
   }

   public int[][] Set(Texture background, Texture tileset, TextAsset level_data_txt, TextAsset tileset_data) {
      backdrop.Set(background);
      tile_library = new TileLibrary(tileset.width, tileset.height, Main.TILE_SIZE_PX);
      tile_bg.SetTileset(tileset, tile_library);
      tile_fg.SetTileset(tileset, tile_library);
      TextArray level_data = new TextArray(level_data_txt);
      // properties maps a tile id to its block type by index, e.g. properties[12] is the block
      // type of tile 12.
      int[] properties = new TextArray(tileset_data).GetLinearArray();
      for (int i = 0; i < level_data.GetHeight(); i += 1) {
         for (int j = 0; j < level_data.GetWidth(); j += 1) {
            // Both boards are cleared at each cell first, so a cell lands on at most one board,
            // and an INVISIBLE tile on neither unless editor_mode is set.
            tile_bg.SetTile(j, i, 0);
            tile_fg.SetTile(j, i, 0);
            int id = level_data.Get(j, i);
            int block_type = properties[id];
            if (!Main.block_properties.GetProperty(block_type, BlockProperties.Property.INVISIBLE) || editor_mode) {
               if (block_properties.GetProperty(block_type, BlockProperties.Property.FOREGROUND)) {
                  tile_fg.SetTile(j, i, id);
               } else {
                  tile_bg.SetTile(j, i, id);
               }
            }
         }
      }

      // An animation property marks the first frame and the following tile ids are the other
      // frames, e.g. an ANIMATE_3X tile at id 40 cycles 40, 41 and 42 on the background board.
      for (int i = 0; i < properties.Length; i += 1) {
         if (properties[i] == (int)BlockProperties.Type.ANIMATE_FG) {
            int[] frame_set = {i, i+1};
            tile_fg.AddFixedRate(frame_set, 0.5f);
         }
         if (properties[i] == (int)BlockProperties.Type.ANIMATE_ASYNC_FG) {
            int[] frame_set = {i, i+1};
            tile_fg.AddRandomRate(frame_set, 0.3f, 0.7f);
         }
         if (properties[i] == (int)BlockProperties.Type.ANIMATE_3X || properties[i] == (int)BlockProperties.Type.ANIMATE_3X_WATER) {
            int[] frame_set = {i, i+1, i+2};
            tile_bg.AddFixedRate(frame_set, 0.1f);
         }
         if (properties[i] == (int)BlockProperties.Type.TWITCH_DEATH) {
            int[] frame_set = {i, i+1};
            tile_bg.AddTwitch(frame_set, 0.1f, 1.0f);
         }
      }

      tile_bg.Start();
      tile_fg.Start();
      ready = true;


      // Make the level dat and return it
      int height = level_data.GetHeight();
      int width = level_data.GetWidth();
      this.level_data = new int[height][];
      this.tile_data = new int[height][];
      for (int i = 0; i < height; i += 1) {
         tile_data[i] = new int[width];
         this.level_data[i] = new int[width];
         for (int j = 0; j < width; j += 1) {
            int id = level_data.Get(j, i);
            tile_data[i][j] = id;
            this.level_data[i][j] = properties[id];
         }
      }

      return this.level_data;
   }

   public void Update(float deltaTime) {
      if (ready == false)
         return;
      tile_bg.Update(deltaTime);
      tile_fg.Update(deltaTime);
   }

   public void Render() {
      if (ready == false)
         return;
      backdrop.Render();
      tile_bg.Render();
      tile_fg.Render();
   }

   /// <summary>
   /// Needs Set to have run; x is the column and y the row of tile_data.
   /// </summary>
   public TileUVs GetTileUVs(int x, int y) {
      int id = tile_data[y][x];
      return tile_library.GetTile(id);
   }
}
