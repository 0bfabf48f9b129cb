/*
 * Loads a level and its theme assets, builds the playfield, and derives springs, particles, AI
 * maps and player spawn points from the loaded block grid. LoadLevel clears the previous level's
 * springs and parallax, resets the particle manager, loader and both renderers, then queues assets
 * by key and starts the AssetLoader. AssetsLoaded, given to the loader as its callback, reads the
 * same keys back. The level's "type" setting chooses between BitmapLevel and TileLevel in both
 * steps. The ready flag stays false between those two steps, so Update and Render do nothing until
 * loading finishes and the optional callback runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameLevel {
   public delegate void LoadDone();
   public string level_name;
   public string theme_name;
   private SettingsDatabase levels;
   private SettingsDatabase themes;
   private ParticleManager particle_manager;
   private BlockProperties block_properties;
   private BitmapLevel bitmap_level;
   private TileLevel tile_level;
   public LevelData level_data;
   private ParallaxBitmap parallax_bitmap;
   private int parallax_layers;
   private Texture spring_tex;
   private TextAsset spring_ani;
   private List<Spring> springs;

   /// <summary>
   /// Pixel positions where a player may appear, filled by AssetsLoaded; after a finished load it
   /// holds at least one entry.
   /// </summary>
   private List<Vector2> spawn_points;
   /// <summary>
   /// The same cells as spawn_points, kept in tile units rather than multiplied by TILE_SIZE_PX.
   /// </summary>
   private List<Vector2> crate_spawn_points;
   public Vector3 mesh_pos;
   private Material material;
   private AssetLoader asset_loader;
   private bool ready;
   private LoadDone load_callback;
   private AiMaps ai_maps;
   public SpriteAssets splash_assets;
   public AudioClip spring_sound;

   public GameLevel(Material material, ParticleManager particle_manager, BlockProperties block_properties, SettingsDatabase levels, SettingsDatabase themes, string level_name = null, LoadDone callback = null) {
      this.material = material;
      this.particle_manager = particle_manager;
      this.block_properties = block_properties;
      mesh_pos = new Vector3(0.0f, 0.0f, 0.0f);
      // The loader is built once and reset by each LoadLevel, so it can serve later loads of this
      // object too.
      asset_loader = new AssetLoader(AssetsLoaded);
      bitmap_level = new BitmapLevel(material, block_properties);
      tile_level = new TileLevel(material, block_properties);
      this.levels = levels;
      this.themes = themes;
      springs = new List<Spring>();
      load_callback = callback;
      // A null or empty level_name, the default, skips the load.
      if (!string.IsNullOrEmpty(level_name)) {
         LoadLevel(level_name);
      }
   }

   /// <summary>
   /// Frees renderer resources; LoadLevel instead resets the bitmap and tile renderers so they can
   /// be filled again.
   /// </summary>
   public void Destroy() {
      Debug.Log("Destroying game level");
      asset_loader.Reset();
      bitmap_level.Destroy();
      tile_level.Destroy();
      if (parallax_bitmap != null)
         parallax_bitmap.Destroy();
      foreach (Spring spring in springs) {
         spring.Destroy();
      }
      springs.Clear();
   }

   public void LoadLevel(string level_name) {
      // Destroy existing springs
      foreach (Spring spring in springs) {
         spring.Destroy();
      }
      springs.Clear();

      // Destroy parallax bitmap if it exists
      if (parallax_bitmap != null) {
         parallax_bitmap.Destroy();
         parallax_bitmap = null;
      }

      // Reset particle manager
      particle_manager.Reset();

      // Reset AssetLoader, used to pre-load references to all assets
      asset_loader.Reset();

      // Reset Bitmap & Tile level, used to draw the playfield
      bitmap_level.Reset();
      tile_level.Reset();

      // Reset splash assets
      splash_assets = null;
      spring_sound = null;

      ready = false;
      this.level_name = level_name;
      theme_name = levels.Get(level_name, "theme");

      // Bitmap levels take background and foreground from the level folder; any other type value
      // takes textures and tileset data from the theme folder. AssetsLoaded repeats this test, and
      // the keys it reads must match those queued here.
      if (levels.Get(level_name, "type").ToLower()=="bitmap") {
         // Load bitmap textures through the asset loader
         asset_loader.Load<Texture>("Assets/levels/"+level_name+"/background.png", "background");
         asset_loader.Load<Texture>("Assets/levels/"+level_name+"/foreground.png", "foreground");
         asset_loader.Load<TextAsset>("Assets/levels/"+level_name+"/level.txt", "level");
      } else {
         // Load tile data and textures through the asset loader
         asset_loader.Load<TextAsset>("Assets/levels/"+level_name+"/level.txt", "level");
         asset_loader.Load<Texture>("Assets/themes/"+theme_name+"/background.png", "background");
         asset_loader.Load<Texture>("Assets/themes/"+theme_name+"/tileset.png", "tileset");
         asset_loader.Load<TextAsset>("Assets/themes/"+theme_name+"/tileset.txt", "tileset data");
      }
      splash_assets = new SpriteAssets("splash", asset_loader, theme_name);
      // A theme with no "parallax" setting gets 0 layers and queues nothing; layers are numbered
      // from 1 in file names and keys.
      parallax_layers = themes.GetInt(theme_name, "parallax", 0);
      for (int l = 1; l <= parallax_layers; l += 1) {
         asset_loader.Load<Texture>("Assets/themes/"+theme_name+"/parallax"+l+".png", "parallax"+l);
      }
      
      // Load spring textures and data
      if (themes.GetBool(theme_name, "spring anim")) {
         asset_loader.Load<Texture>("Assets/themes/"+theme_name+"/spring.png", "spring tex");
         asset_loader.Load<TextAsset>("Assets/themes/"+theme_name+"/spring_anim_db.txt", "spring anim");
      }

      // Load spring sound effect
      if (themes.GetBool(theme_name, "spring sound")) {
         asset_loader.Load<AudioClip>("Assets/themes/"+theme_name+"/spring.wav", "spring snd");
      }
      asset_loader.Start();
   }
   
   /// <summary>
   /// Turns the queued assets into level_data, then derives every other per-level object from that
   /// grid; ready is set only at the end.
   /// </summary>
   private void AssetsLoaded() {
      if (levels.Get(level_name, "type").ToLower() == "bitmap") {
         bitmap_level.Set(asset_loader.Get<Texture>("background"), asset_loader.Get<Texture>("foreground"));
         TextArray level_ascii = new TextArray(asset_loader.Get<TextAsset>("level"));
         level_data = new LevelData(level_ascii.GetArray());
      } else {
         int[][] map = tile_level.Set(asset_loader.Get<Texture>("background"), asset_loader.Get<Texture>("tileset"), asset_loader.Get<TextAsset>("level"), asset_loader.Get<TextAsset>("tileset data"));
         level_data = new LevelData(map);
      }
      splash_assets.LoadDone();
      if (parallax_layers > 0) {
         parallax_bitmap = new ParallaxBitmap(material, parallax_layers);
         for (int l = 1; l <= parallax_layers; l += 1) {
            Texture tex = asset_loader.Get<Texture>("parallax"+l);
            Vector2 vec = themes.GetVector2(theme_name, "parallax"+l);
            // Keys start at 1 but ParallaxBitmap slots start at 0, so "parallax1" goes to slot 0.
            parallax_bitmap.Add(l-1, tex, vec);
         }
      }
      int leaves = themes.GetInt(theme_name, "leaves", 0);
      if (leaves > 0) {
         Debug.Log("Needs leaves");
         particle_manager.CreateLeaves(leaves);
      }

      int snow = themes.GetInt(theme_name, "snow", 0);
      if (snow > 0) {
         Debug.Log("Needs snow");
         particle_manager.CreateSnow(snow, themes.GetInt(theme_name, "snow fg", 0));
      }

      if (themes.GetBool(theme_name, "spring anim")) {
         spring_ani = asset_loader.Get<TextAsset>("spring anim");
         spring_tex = asset_loader.Get<Texture>("spring tex");
      }

      Debug.Log("Looking for springs, width "+level_data.GetWidth()+", height "+level_data.GetHeight());
      // Spring cells create spring objects at the tile position shifted left by Main.TILE_SHIFT;
      // bat cells spawn a bat at the cell centre, e.g. cell (2,3) gives (2*TILE_SIZE_PX +
      // TILE_SIZE_PX_HALF, 3*TILE_SIZE_PX + TILE_SIZE_PX_HALF).
      for (int y = 0; y < level_data.GetHeight(); y += 1) {
         for (int x = 0; x < level_data.GetWidth(); x += 1) {
            var block_type = level_data.GetBlock(x, y);
            switch (block_type) {
               case BlockProperties.Type.SPRING:
               case BlockProperties.Type.SPRING_SOLID: 
                  springs.Add(new Spring_Animate(spring_tex, spring_ani, x << Main.TILE_SHIFT, y << Main.TILE_SHIFT));
                  break;
               case BlockProperties.Type.SPRING_BOUNCE: 
               case BlockProperties.Type.SPRING_BOUNCE_SOLID: 
                  // Bouncing springs take their image from the tileset, which bitmap levels do not
                  // load, so continue moves on to the next cell without creating one.
                  if (levels.Get(level_name, "type").ToLower() == "bitmap")
                     continue;
                  TileUVs uvs = tile_level.GetTileUVs(x, y);
                  springs.Add(new Spring_Bounce(asset_loader.Get<Texture>("tileset"), uvs, x << Main.TILE_SHIFT, y << Main.TILE_SHIFT));
                  break;
               case BlockProperties.Type.BAT:
                  Main.particle_manager.CreateBat((x * Main.TILE_SIZE_PX) + Main.TILE_SIZE_PX_HALF, (y * Main.TILE_SIZE_PX) + Main.TILE_SIZE_PX_HALF);
                  break;
            }
         }
      }

      if (themes.GetBool(theme_name, "spring sound")) {
         spring_sound = asset_loader.Get<AudioClip>("spring snd");
      }

      // Calculate AI path maps
      ai_maps = new AiMaps(level_data);

      // Search array for accessible positions
      BlockProperties properties = Main.block_properties;
      recursive_count = 0;
      recursive_check = 0;
      // Cell codes: 0 not reached, 1 reached and safe, 2 unsafe, 3 chosen as a spawn point.
      int[][] accessible = new int[level_data.GetHeight()][];
      for (int i = 0; i < level_data.GetHeight(); i += 1) {
         accessible[i] = new int[level_data.GetWidth()];
      }
      // The fill starts at the first SAFE cell in row-major order. With none, the loops leave
      // x_pos at the width and y_pos at the height, the first call returns on its bounds check,
      // nothing is marked, and the spawn list falls back to (0,0).
      int x_pos = 0;
      int y_pos = 0;
      bool found_start = false;
      for (y_pos = 0; y_pos < level_data.GetHeight(); y_pos += 1) {
         for (x_pos = 0; x_pos < level_data.GetWidth(); x_pos += 1) {
            BlockProperties.Type block = level_data.GetBlock(x_pos, y_pos);
            if (properties.GetProperty(block, BlockProperties.Property.SAFE)) {
               found_start = true;
               Debug.Log("Start accessible search at "+x_pos+","+y_pos);
               break;
            }
         }
         if (found_start)
            break;
      }

      Recursive_CheckAcessable(x_pos, y_pos, accessible);
      
      // Identify spawn positions,
      // 1:      accessible, but no solid floor beneath
      // 3:      accessible, with solid floor beneath
      spawn_points = new List<Vector2>();
      crate_spawn_points = new List<Vector2>();

      // A spawn cell must be SAFE, reached by the fill (code 1) and have a STANDABLE cell directly
      // below, e.g. a reached safe cell at (5,7) over a standable cell at (5,8) adds
      // (5,7)*TILE_SIZE_PX.
      for (int y = 2; y < level_data.GetHeight(); y += 1) {
         for (int x = 0; x < level_data.GetWidth(); x += 1) {
            BlockProperties.Type below = level_data.GetBlock(x, y+1);
            BlockProperties.Type above = level_data.GetBlock(x, y-1);
            BlockProperties.Type here = level_data.GetBlock(x, y);
            if (properties.GetProperty(here, BlockProperties.Property.SAFE) &&
                properties.GetProperty(below, BlockProperties.Property.STANDABLE) && 
                accessible[y][x] == 1) {
               accessible[y][x] = 3; // Mark this position for spawning
               spawn_points.Add(new Vector2(x, y) * Main.TILE_SIZE_PX);
               if (properties.GetProperty(here, BlockProperties.Property.SAFE)) {
                  crate_spawn_points.Add(new Vector2(x, y));
               }
            }
         }
      }
      if (spawn_points.Count == 0)
         spawn_points.Add(new Vector2(0, 0));
      
      // Output accessible search to Console
      string str = "Acessable array (count: "+recursive_count+", checks: "+recursive_check+")\n";
      for (int y = 0; y < level_data.GetHeight(); y += 1) {
         for (int x = 0; x < level_data.GetWidth(); x += 1) {
            str += accessible[y][x];
         }
         str += "\n";
      }
      Debug.Log(str);

      ready = true;
      if (load_callback != null)
         load_callback.Invoke();
   }

   private int recursive_count;
   private int recursive_check;
   /// <summary>
   /// recursive_count counts every call, including those that return on bounds or on visited cells,
   /// while recursive_check counts only cells examined. After 10000 calls every further call
   /// returns, so cells not yet reached stay 0 and cannot become spawn points.
   /// </summary>
   private int recursive_cap = 10000;
   /// <summary>
   /// Four-way flood fill over SAFE cells: each safe cell is marked 1 and spreads right, down, left
   /// and up, while an unsafe neighbour is marked 2 and stops there. Nonzero cells are never
   /// entered again, which ends the recursion.
   /// </summary>
   private void Recursive_CheckAcessable(int x, int y, int[][] array) {
      recursive_count += 1;
      if (recursive_count > recursive_cap)
         return;
      if (x < 0 || x >= level_data.GetWidth())
         return;
      if (y < 0 || y >= level_data.GetHeight())
         return;
      if (array[y][x] != 0)
         return;
      recursive_check += 1;
      BlockProperties.Type block = level_data.GetBlock(x, y);
      if (!Main.block_properties.GetProperty(block, BlockProperties.Property.SAFE)) {
         array[y][x] = 2; // Unsafe block
         return;
      }
      array[y][x] = 1; // Accessible block
      Recursive_CheckAcessable(x+1, y, array);
      Recursive_CheckAcessable(x, y+1, array);
      Recursive_CheckAcessable(x-1, y, array);
      Recursive_CheckAcessable(x, y-1, array);
   }

   public void Update(float deltaTime) {
      if (ready == false)
         return;
      tile_level.Update(deltaTime);
      if (parallax_bitmap != null)
         parallax_bitmap.Update(deltaTime);
      
      for (int i = 0; i < springs.Count; i += 1) {
         springs[i].Update(deltaTime);
      }
   }

   public void Render() {
      if (ready == false)
         return;
      for (int i = 0; i < springs.Count; i += 1) {
         springs[i].Render();
      }
      bitmap_level.Render();
      tile_level.Render();
      if (parallax_bitmap != null)
         parallax_bitmap.Render();
   }

   /// <summary>
   /// Picks the spawn point whose nearest other player is farthest away. For each point it takes
   /// the smallest distance to any character except the one spawning, starting from 10000, and
   /// keeps the point with the largest such minimum; ties keep the earlier point. Example: if point
   /// A's nearest opponent is 40 away and B's is 120, B wins. With no other players every minimum
   /// stays 10000 and the first point is chosen.
   /// </summary>
   public Vector2 GetSafestSpawnPoint(PlayerCharacter character) {
      float safest_distance = 0.0f;
      int safest = -1;
      PlayerCharacter player = null;
      for (int i = 0; i < spawn_points.Count; i += 1) {
         // Get closest player character
         float min_distance = 10000.0f;
         for (int j = 0; j < Main.player_character_manager.player_characters.Count; j += 1) {
            player = Main.player_character_manager.player_characters[j];
            if (character != player) {
               float distance = Vector2.Distance(player.GetPos(), spawn_points[i]);
               if (distance < min_distance) {
                  min_distance = distance;
               }
            }
         }
         if (min_distance > safest_distance) {
            safest_distance = min_distance;
            safest = i;
         }
      }
      // safest stays -1 only when every minimum is 0, as when opponents stand exactly on every
      // point; then (0,0) is returned.
      if (safest != -1)
         return spawn_points[safest];
      return new Vector2(0, 0);
   }

   public LevelData GetLevelData() {
      return level_data;
   }

   public AiMaps GetAiMaps() {
      return ai_maps;
   }

   /// <summary>
   /// Returns a reference to the field itself, so a caller can also assign a new list in its place.
   /// </summary>
   public ref List<Spring> GetSprings() {
      return ref springs;
   }
   
   public bool IsLoaded() {
      return ready;
   }
}
