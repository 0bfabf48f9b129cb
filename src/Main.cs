using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Events;
using Steamworks;

public class Main : MonoBehaviour
{
	// INPUTS
	public const string VALID_FILENAME_CHARACTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890()-_";
	public const string INVALID_FILENAME_CHARACTERS = "<>:\"/\\|?*";
	public const string GAMEPAD_LAYOUT_FOLDER = "GamepadLayouts/";
	public const string FONT_CONVERT_FOLDER = "FontConvert/";

	// RENDERING
	public const float BACKGROUND_LAYER = 3.0f; // In front of the camera (Default)
	public const float PARALLAX_LAYER = 2.0f; // Parallax tiles
	public const float BG_EFFECTS_LAYER = 1.0f; // Bg animations
	public const float BG_TILES_LAYER = 0.0f; // Bg tiles
	public const float SPRITES_LAYER = -1.0f; // Default Sprite
	public const float FOREGROUND_LAYER = -2.0f; // Fg foreground_layer (default)
	public const float FG_EFFECTS_LAYER = -3.0f; // Fg animations
	public const float GAME_GUI = -4.0f; // Game GUI
	public const float MENU_LAYER = -5.0f; // Menu layer
	public const float OVERLAY_LAYER = -6.0f; // Fade screen

	public const int SCREEN_PX_WIDTH = 480;
    public const int SCREEN_PX_HEIGHT = 272;
    public const int SCREEN_PX_HEIGHT_HD = 270;
    public const int SD_SCREEN_PX_WIDTH = 360;
    public const int SD_BORDER = 64;
    public const int TILE_SIZE_PX = 16;
    /// <summary>
    /// The value is kept as an int so that integer pixel maths can use half a tile.
    /// </summary>
    public const int TILE_SIZE_PX_HALF = 8; // 0.5 is not an integer, some scripts were typed with this value in mind
    /// <summary>
    /// Shifting by 4 multiplies or divides by the 16-pixel tile size.
    /// </summary>
    public const int TILE_SHIFT = 4;
    public const int TOP_SPACE = 5; // In tiles
    public const int TOP_EDGE_PX = -80; // For positioning the top edge of the screen (used in start screen because of title clamping)
    public const float TILE_SIZE = 1f;
    public const float PIXEL_SIZE = 0.0625f;
    public const float SCREEN_WIDTH = 30f;
    public const float SCREEN_HEIGHT = 17f;
    public const float SCREEN_RIGHT_EDGE = 30f;
    public const float SCREEN_LEFT_EDGE = 0f;
    public const float SCREEN_TOP_EDGE = 17f;
    public const float SCREEN_TOP_SPACE = 22f;
    public const float SCREEN_BOTTOM_EDGE = 0f;
    public const float SCREEN_CENTER_X = 15f;
    public const float SCREEN_CENTER_Y = 8.5f;
	private float ratio_borderline = 1.55f;

	// Various / Temp
	public const int TOTAL_ANIMALS = 1;
    public const int TOTAL_PLAYERS = 8;

	// OBJECTS
	public static Settings settings;

	// MATERIAL
	public Material PixelMaterial;
	public static Material pixel_material;
	public Material SpriteMaterial;
	public static Material sprite_material;
	public Material FadeMaterial;
	public static Material fade_material;

	// DATABASES
	public static SettingsDatabase levels;
	public static SettingsDatabase themes;
	public static Playlist level_list;
	public static ParticleManager particle_manager;
	public static BlockProperties block_properties;
	public static Dictionary<string, Font> fonts;

    // CONTROL PADS
    public static ControlPadManager controlpad_manager = null;
    public static ControlPadMapper	controlpad_mapper = null;

    // CHARACTER DATA
    public static PlayerControllerManager player_controller_manager = null;
    public static PlayerCharacterManager player_character_manager = null;

	// SCOREBOARD
	public static ScoreBoard score_board = null; // The grid for tracking scores

	// AUDIO
	public static Jukebox jukebox = null;
	private string[] sound_names;

	// STATES
	public static StateManager state_manager = null;

	// EXTRA OBJECTS
	private bool ready = false;
	public static bool paused = false;
	public bool legacy_input = false; // Flag to force legacy input
	public static System.Random random;
	public static LevelData level_data = null; // Unprocessed level data for the round (for creating new levels)

	// SCREEN ELEMENTS
	public PixelPerfectCamera PixelPerfectCamera;
	public static PixelPerfectCamera camera;
	public static bool widescreen = false;
	public static bool pixel_perfect = false;
	private Vector2Int check_window_size;
	private float current_ratio;

	// ASSETS
	public static AssetLoader global_assets = null;

	// FONTS
	public static BitmapPaste gib_paste = null;

	// DEBUG
	public static bool debug_mode = false;
	public static bool debug_render = false; // Has no effect on code debug stuff
	public static string error_message = "";
	public static DebugDrawing debug_drawing = null;
	private FontConverter debug_convert_test = null;
	private Font debug_font_test = null;
	private Text debug_text_test = null;
	private string debug_text = "";
	private enum FrameSimulation {FIXED, FRAME, SLOW_FIXED, FAST_FIXED, NORMAL, SLOW, FAST, TOTAL};
	private FrameSimulation frame_mode = FrameSimulation.NORMAL;
	private float deltaTime;
	private float delay_count = 0f;
	private float last_slow_delta = 0f;
	private float frame_delay = 0.05f;

	// RENDERING
	private Timer disable_particle_timer = new Timer(5f, false); // Timer for how long the frame rate has to be low to turn off particle trails
	private const float FIXED_STEP = 1f / 60f;
	private const float LOW_RATE = 1f / 30f; // In case the user's computer is old, frame rate less than this will trigger the particle trails disabling
	private float fixed_step_counter = 0f;

	// Steam callback on launching overlay
	protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

	private void OnEnable()
	{
		// The overlay callback is registered only when Steam is initialised. Opening the overlay
		// pauses the game, and closing it does not unpause.
		if(SteamManager.Initialized)
			m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
	}

	private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
	{
		if(pCallback.m_bActive != 0)
		{
			Debug.Log("Steam Overlay has been activated");
			paused = true;
		}
		else
		{
			Debug.Log("Steam Overlay has been closed");
		}
	}

	public void Start()
	{
		if (SteamManager.Initialized)
		{
			string name = Steamworks.SteamFriends.GetPersonaName();
			Debug.Log("Steam username is " + name);
		}

		random = new System.Random();

		PixelPerfectCamera.transform.position = new Vector3(SCREEN_CENTER_X, SCREEN_CENTER_Y, PixelPerfectCamera.transform.position.z);
		camera = PixelPerfectCamera;

		pixel_material = PixelMaterial;
		fade_material = FadeMaterial;
		sprite_material = SpriteMaterial;

		fonts = new Dictionary<string, Font>(); // A library of fonts
		block_properties = new BlockProperties();

		// Combine block types with properties
		block_properties.SetProperty(BlockProperties.Type.SOLID, BlockProperties.Property.SOLID);
		block_properties.SetProperty(BlockProperties.Type.SOLID_FG, BlockProperties.Property.SOLID | BlockProperties.Property.FOREGROUND);
		block_properties.SetProperty(BlockProperties.Type.ICE, BlockProperties.Property.SOLID | BlockProperties.Property.SLIPPERY);
		block_properties.SetProperty(BlockProperties.Type.SPRING, BlockProperties.Property.INVISIBLE | BlockProperties.Property.SPRING);
		block_properties.SetProperty(BlockProperties.Type.WATER, BlockProperties.Property.WATER);
		block_properties.SetProperty(BlockProperties.Type.WATER_FG, BlockProperties.Property.WATER | BlockProperties.Property.FOREGROUND);
		block_properties.SetProperty(BlockProperties.Type.ANIMATE_3X_WATER, BlockProperties.Property.WATER);
		block_properties.SetProperty(BlockProperties.Type.PLATFORM_WATER, BlockProperties.Property.PLATFORM | BlockProperties.Property.WATER);
		block_properties.SetProperty(BlockProperties.Type.SPRING_SOLID, BlockProperties.Property.SOLID | BlockProperties.Property.INVISIBLE | BlockProperties.Property.SPRING); // Sprung into air (animation fix)
		block_properties.SetProperty(BlockProperties.Type.SPRING_BOUNCE, BlockProperties.Property.INVISIBLE | BlockProperties.Property.SPRING); // Sprung into air (don't override animation)
		block_properties.SetProperty(BlockProperties.Type.SPRING_BOUNCE_SOLID, BlockProperties.Property.SOLID | BlockProperties.Property.INVISIBLE | BlockProperties.Property.SPRING); // Sprung into air (don't override animation)
		block_properties.SetProperty(BlockProperties.Type.SPRING_NOANIM, BlockProperties.Property.SPRING);
		block_properties.SetProperty(BlockProperties.Type.SPRING_NOANIM_SOLID, BlockProperties.Property.SOLID | BlockProperties.Property.SPRING);
		block_properties.SetProperty(BlockProperties.Type.FOREGROUND, BlockProperties.Property.FOREGROUND);
		block_properties.SetProperty(BlockProperties.Type.ANIMATE_FG, BlockProperties.Property.FOREGROUND);
		block_properties.SetProperty(BlockProperties.Type.ANIMATE_ASYNC_FG, BlockProperties.Property.FOREGROUND);
		block_properties.SetProperty(BlockProperties.Type.PLATFORM, BlockProperties.Property.PLATFORM);
		block_properties.SetProperty(BlockProperties.Type.PLATFORM_FG, BlockProperties.Property.PLATFORM | BlockProperties.Property.FOREGROUND);
		block_properties.SetProperty(BlockProperties.Type.PLATFORM_ICE, BlockProperties.Property.PLATFORM | BlockProperties.Property.SLIPPERY);
		block_properties.SetProperty(BlockProperties.Type.DEATH, BlockProperties.Property.DEATH);
		block_properties.SetProperty(BlockProperties.Type.TWITCH_DEATH, BlockProperties.Property.DEATH); // Note: to differentiate this from a level_init, twitch_death level layer needs to be blank
		block_properties.SetProperty(BlockProperties.Type.BAT, BlockProperties.Property.INVISIBLE); // Just in case a level designer puts a bat into the solid layer (not into the sprites section)

		// This must run after every SetProperty call above, because it derives STANDABLE and SAFE
		// from the properties already assigned. It covers type ids 0 to 94 only.
		for (int type = 0; type < (int)BlockProperties.Type.TOTAL; type++)
		{
			// Add shortcuts so that S squares become SB and SA, P squares become PA (don't have SPRING though)
			if (block_properties.HasProperty(type, BlockProperties.Property.SOLID | BlockProperties.Property.PLATFORM) && !block_properties.HasProperty(type, BlockProperties.Property.SPRING | BlockProperties.Property.DEATH)) block_properties.AddProperty(type, BlockProperties.Property.STANDABLE);

			// Add a safe marker so it's easier to grab for blocks and springs
			if (!block_properties.HasProperty(type, BlockProperties.Property.SOLID | BlockProperties.Property.WATER | BlockProperties.Property.SPRING | BlockProperties.Property.DEATH)) block_properties.AddProperty(type, BlockProperties.Property.SAFE); // Clear of deadly stuff
		}

		// The gib paste covers the full 480x272 pixel screen at the sprite layer.
		gib_paste = new BitmapPaste(SCREEN_PX_WIDTH, SCREEN_PX_HEIGHT, null, false); // Make a paste for gibs (reusing the same material so no batching is broken)
		gib_paste.SetLayer(SPRITES_LAYER);

		// Loading
		global_assets = new AssetLoader(new AssetLoader.DoneCallback(GlobalAssetsLoaded));

		// This replaces the dictionary made earlier in Start, so the fonts map stays empty until
		// the assets have loaded.
		fonts = new Dictionary<string, Font>();

		global_assets.Load<TextAsset>("Assets/levels/levels_db.txt", "levels_db"); // Database for levels
		global_assets.Load<TextAsset>("Assets/themes/themes_db.txt", "themes_db");
		global_assets.Load<TextAsset>("Assets/particles_anim_db.txt", "particle data");
		global_assets.Load<Texture>("Assets/particles.png", "particle texture");
		global_assets.Load<Texture>("Assets/animal_bunny.png", "bunny texture");
		global_assets.Load<TextAsset>("Assets/player_anim_db.txt", "animal anims");
		global_assets.Load<Material>("Assets/PlayerPaletteSwap.mat", "player material");

		// Loading player assets with SpriteAssets

		PlayerCharacter.spawn_puff_assets = new SpriteAssets("spawn_puff", global_assets, "");
		PlayerCharacter.confetti_assets = new SpriteAssets("confetti", global_assets, "");
		PlayerCharacter.gib_assets = new SpriteAssets("gib", global_assets, "");
		PlayerCharacter.crown_assets = new SpriteAssets("crown", global_assets, "");

		global_assets.Load<Texture>("Assets/caret.png", "caret");

		global_assets.Load<Material>("Assets/Fade Material.mat", "fade material");
		global_assets.Load<Material>("Assets/Sprite Material.mat", "sprite material");

		global_assets.Load<Texture>("Assets/stack_stomp_burst.png", "stack_stomp_burst");
		global_assets.Load<Texture>("Assets/combo_burst.png", "combo_burst");

		// The font database has to be requested before any font texture, because the fonts are
		// built from both.
		global_assets.Load<TextAsset>("Assets/Fonts/font_db.txt", "fonts"); // Must go before any fonts

        global_assets.Load<Texture>("Assets/Fonts/04B_03_fnt.png", "04B_03");
        global_assets.Load<Texture>("Assets/Fonts/Pixelated_fnt.png", "Pixelated_fnt");
        global_assets.Load<Texture>("Assets/Fonts/Super Mario_fnt.png", "Super Mario_fnt");
        global_assets.Load<Texture>("Assets/Fonts/Super Mario Outline_fnt.png", "Super Mario Outline_fnt");
        global_assets.Load<Texture>("Assets/Fonts/Numbers_fnt.png", "Numbers_fnt");

        global_assets.Load<TextAsset>("Assets/menu_text_db.txt", "menu text");

		global_assets.Load<Texture>("Assets/menu_caret.png", "menu caret");
		global_assets.Load<Texture>("Assets/menu_corner.png", "menu corner");

        global_assets.Load<Texture>("Assets/Score_grid.png", "score grid");
        global_assets.Load<Texture>("Assets/tag_ai.png", "tag ai");
        global_assets.Load<Texture>("Assets/tag_deaths.png", "tag death");

		// Sounds
		sound_names = new string[] {"change", "death", "env_death", "firework", "jump", "lava_death", "portal_countdown", "portal_cancel",
									"portal_teleport", "ready1", "ready2", "ready3", "ready4", "ready5", "ready6", "ready7", "ready8", "splash", "spring", "title_boing"};
		// Each sound is stored under the key "sfx/<name>", taken from the file name without its
		// extension.
		foreach (var file in sound_names) global_assets.Load<AudioClip>("Assets/Sounds/" + file + ".wav", "sfx/" + file);

		jukebox = new Jukebox();

		// Start loading
		global_assets.Start();
	}

	private void SettingsChanged(string key)
	{
		switch (key)
		{
		case "music": // To update the music volume when the user changes a settings control
			jukebox.SetVolume((float)settings.GetInt(key) / 100f);
			break;
		}
	}

	private void UpdateAspectRatio()
	{
		current_ratio = (float)Screen.width / (float)Screen.height;
        Debug.Log("Screen size: " + Screen.width + " " + Screen.height + " Ratio: " + current_ratio);

		// An explicit "widescreen" or "standard" setting overrides the measured ratio. Any other
		// non-empty value changes neither mode nor reference resolution.
		string pref = settings.Get("aspect ratio");

		if (pref != "")
		{
			if (pref == "widescreen")
			{
				SetWidescreenAspectRatio();
			}

			if (pref == "standard")
			{
				SetStandardAspectRatio();
			}
		}
		else
		{
			// With no saved preference, the shape decides the mode: 16:9 is about 1.78 and goes
			// widescreen, while 4:3 (1.33) and 16:10 (1.6) sit on either side of the 1.55
			// borderline.
			if (current_ratio > ratio_borderline)
			{
				SetWidescreenAspectRatio();
			}
			else
			{
				SetStandardAspectRatio();
			}
		}

		// These ratios must be computed after the mode functions, because they read the reference
		// resolution that those functions just set.
		float integer_scaling_x = ((float)Screen.width / camera.refResolutionX);
		float integer_scaling_y = ((float)Screen.height / camera.refResolutionY);

        Debug.Log("Integer scaling? X: " + integer_scaling_x + ", " + integer_scaling_y);

		// Integer scaling is accepted when both the width and height ratios are within 0.05 above
		// a whole number. For example 1920x1080 over 480x270 gives exactly 4 and 4, so the picture
		// is pixel perfect. A window 1366 wide gives about 2.85 and falls back to stretching.
		if ((integer_scaling_x - Mathf.Floor(integer_scaling_x) <= 0.05f) && (integer_scaling_y - Mathf.Floor(integer_scaling_y) <= 0.05f))
		{
			// Pixel perfect (no blur)
			camera.upscaleRT = true;
			camera.stretchFill = false;
			pixel_perfect = true;
			Debug.Log("Pixel perfect");
		}
		else
		{
			camera.upscaleRT = false;
			camera.stretchFill = true;
			pixel_perfect = false;
			Debug.Log("Scale to fit");
		}
	}

	private void SetWidescreenAspectRatio()
	{
		widescreen = true;
		Debug.Log("16:9 mode");
		camera.refResolutionX = SCREEN_PX_WIDTH;
		camera.refResolutionY = SCREEN_PX_HEIGHT_HD;
		camera.upscaleRT = true;
	}

	/// <summary>
	/// Standard mode keeps the same 270-pixel height and narrows the view to 360 pixels.
	/// </summary>
	private void SetStandardAspectRatio()
	{
		widescreen = false;
		Debug.Log("4:3 mode");
		camera.refResolutionX = SD_SCREEN_PX_WIDTH;
		camera.refResolutionY = SCREEN_PX_HEIGHT_HD;
	}

	public static bool IsWidescreen() // Used by static scripts that can't access the camera object (e.g. Text)
	{
		return widescreen;
	}

	// This function is run in the load completion callback by the AssetLoader object in charge
	public void GlobalAssetsLoaded() // Starts all functionality
	{
		// Settings must exist before the managers below are built, since several of them read
		// values from it.
		settings = new Settings("settings.conf", SettingsChanged, true, true); // Assign before setting up managers

		// Set defaults if this is a first time run
		if (!settings.loaded)
		{
			// Defaults in the options menu
			SettingsDatabase menu_db = new SettingsDatabase(global_assets.Get<TextAsset>("menu text"));

			string[] keys = menu_db.GetSettings("options menu").GetKeys();

			Settings options_settings = menu_db.GetSettings("options");

			foreach (string key in keys)
			{
				string value = options_settings.Get(key + " default");

				if (value != "") settings.Set(key, value);
			}

			settings.Save();
		}

		SettingsDatabase font_db = new SettingsDatabase(global_assets.Get<TextAsset>("fonts"));

		fonts.Add("smaller", new Font(pixel_material, font_db.GetSettings("Pixelated_fnt.png"), global_assets.Get<Texture>("Pixelated_fnt")));
        fonts.Add("small", new Font(pixel_material, font_db.GetSettings("04B_03_fnt.png"), global_assets.Get<Texture>("04B_03")));
		fonts.Add("large", new Font(pixel_material, font_db.GetSettings("Super Mario_fnt.png"), global_assets.Get<Texture>("Super Mario_fnt")));
		fonts.Add("large outline", new Font(pixel_material, font_db.GetSettings("Super Mario Outline_fnt.png"), global_assets.Get<Texture>("Super Mario Outline_fnt")));
		fonts.Add("score", new Font(pixel_material, font_db.GetSettings("Numbers_fnt.png"), global_assets.Get<Texture>("Numbers_fnt")));

		// Debug
		debug_drawing = new DebugDrawing();
		debug_text_test = new Text(fonts["small"], TILE_SIZE_PX, TILE_SIZE_PX, 0.5f);
		debug_text_test.SetColour(1f, 1f, 0f);
		debug_text_test.SetLayer(OVERLAY_LAYER);
		debug_text_test.SetPos(SD_BORDER, TILE_SIZE_PX);
		debug_text_test.Disable();

		// Databases
		levels = new SettingsDatabase(global_assets.Get<TextAsset>("levels_db"));
		themes = new SettingsDatabase(global_assets.Get<TextAsset>("themes_db"));

		level_list = new Playlist(levels.GetNames(), true);
		level_list.RemoveItem("Menu");

		// Managers
		particle_manager = new ParticleManager(global_assets.Get<TextAsset>("particle data"), global_assets.Get<Texture>("particle texture"));

		PlayerCharacter.animal_textures[0] = global_assets.Get<Texture>("bunny texture");
		PlayerCharacter.spawn_puff_assets.LoadDone();
		PlayerCharacter.confetti_assets.LoadDone();
		PlayerCharacter.gib_assets.LoadDone();
		PlayerCharacter.crown_assets.LoadDone();
		PlayerCharacter.offscreen_caret = global_assets.Get<Texture>("caret");

		string player_mat = "player material";
		// The "disable palettes" setting swaps the player material for the plain sprite material.
		if (settings.GetBool("disable palettes")) player_mat = "sprite material"; // Override for player sprite loading material if the user doesn't want palette function
		player_character_manager = new PlayerCharacterManager(global_assets.Get<Material>(player_mat), global_assets.Get<TextAsset>("animal anims"));

		player_controller_manager = new PlayerControllerManager(player_character_manager);

		score_board = new ScoreBoard(global_assets.Get<Texture>("score grid"));

		controlpad_mapper			= new ControlPadMapper();
		legacy_input				= false;

		if (settings.Get("force input") == "legacy") legacy_input = true;
		// "force input" chooses between the legacy and new input paths. Any other value leaves the
		// legacy flag false.
		if (settings.Get("force input") == "new") legacy_input = false;

		controlpad_manager			= new ControlPadManager(legacy_input, player_controller_manager, controlpad_mapper);

		// Sounds (not state based)
		jukebox.AddGenericPlaylist(themes.GetArray("Default", "songs"), true);

		// Each level theme needs a playlist for shuffling song order and for imaging
		foreach (string theme in themes.GetNames())
		{
			string[] songs = themes.GetArray(theme, "songs");

			Debug.Log("Finding songs for " + theme);

			if (songs.Length != 0)
			{
				Debug.Log("Added " + songs.Length + " songs");
				jukebox.AddThemePlaylist(theme, songs, true); // Theme songs in a shuffled playlist
			}
		}

		jukebox.AddThemePlaylist("scores", new string[] {"Score.wav", "Score retro.wav"}, true);

		// This stays after every playlist is added, because setting the volume starts the jukebox
		// audio engine. The music setting is 0 to 100, scaled to 0 to 1.
		jukebox.SetVolume((float)settings.GetInt("music") / 100f); // Call this one last because it boots up the Jukebox audio engine

		if (settings.GetBool("debug mode"))
		{
			debug_mode = true;
			debug_render = true;

			debug_text_test.Disable(false); // Start enabled, pressing 'f' once will disable the text (but it's there for show anyway)
		}
		else
		{
			debug_mode = false;
			debug_render = false;
		}

		if (settings.GetBool("convert fonts")) debug_convert_test = new FontConverter(FONT_CONVERT_FOLDER, Application.dataPath + "/Fonts/"); // Test the font converter for adding raw images

		// State manager - start with the logo
		state_manager = new StateManager(StateManager.Type.LOGO);

		// Debugging - choose a starting scene
		if (settings.Get("gameplay test") == "Menu") state_manager.ChangeStateImmediate(StateManager.Type.MENU);
		else if (settings.Get("gameplay test") != "") state_manager.ChangeStateImmediate(StateManager.Type.GAMEPLAY); // gameplay_test is the path

		// Update does nothing until this flag is set, so every static object above must be
		// assigned first.
		ready = true;
	}

	void SteamSecurityCheck()
	{
		// With no Steam connection, this shows the error state and returns before touching the
		// file.
		if (SteamManager.Initialized == false)
		{
			GlobalError("Couldn't connect to Steam.");
			return;
		}

		// If steam_appid.txt exists, it is deleted. When the file is still there afterwards, the
		// game quits. A failed delete is only logged, and the second check decides what happens.
		if (System.IO.File.Exists("steam_appid.txt"))
		{
			try
			{
				System.IO.File.Delete("steam_appid.txt");
			}
			catch (Exception e)
			{
				Debug.Log(e.Message);
			}

			if (System.IO.File.Exists("steam_appid.txt"))
			{
				Debug.LogError("Invalid steam app id.");
				Application.Quit();
			}
		}
	}

	// This function is called once per frame and does nothing until the global assets are loaded
	// Global updates should go here, or in some global object that gets referenced here
	private void Update()
	{
		deltaTime = Time.deltaTime;

		if (!ready) return; // Abort silently

		// FPS
		debug_text = frame_mode + "\nFPS: " + Mathf.Floor(1f / deltaTime);
		debug_text += "\nScreen size: " + check_window_size.x + "," + check_window_size.y + ", ratio: " + current_ratio + ", widescreen: " + widescreen + ", pixel perfect: " + pixel_perfect;

		// Render runs first so that a window resize can reapply the aspect ratio before this
		// frame's input and updates.
		Render(); // Before process input because any pausing must occur at the same frame object updates happen
		ProcessInput();

		// a movement simulation mode for faking differing frame rates
		switch (frame_mode)
		{
		case FrameSimulation.NORMAL:
			GameUpdate(deltaTime); // For FPS and anything else
			break;
		case FrameSimulation.FRAME:
			FrameByFrame(deltaTime);
			break;
		case FrameSimulation.FIXED:
			FixedGameUpdate(deltaTime);
			break;
		case FrameSimulation.SLOW_FIXED:
			SlowFixedUpdate(deltaTime);
			break;
		case FrameSimulation.FAST_FIXED:
			FastFixedUpdate(deltaTime);
			break;
		case FrameSimulation.SLOW:
			SlowUpdate(deltaTime);
			break;
		case FrameSimulation.FAST:
			FastUpdate(deltaTime);
			break;
		}

		if (legacy_input)
		{
			debug_text += "\nLegacy Input enabled";
		}

		// Debug text
		debug_text_test.SetText(debug_text);
		debug_text_test.Update(deltaTime);

		if (debug_mode) debug_drawing.Update(deltaTime);
	}

	// The following update functions call 'GameUpdate' X times for testing gameplay at differing frame rates

	private void SlowFixedUpdate(float deltaTime)
	{
		delay_count += deltaTime;

		// Game updates are held back until more than frame_delay (0.05 s) has built up, and then
		// the whole sum runs as one step. This fakes a rate below 20 FPS.
		if (delay_count > frame_delay)
		{
			last_slow_delta = delay_count;
			deltaTime = delay_count;
			delay_count = 0f;
			FixedGameUpdate(deltaTime);
		}

		debug_text += "\nFake FPS: " + Mathf.Floor(1f / last_slow_delta);
	}

	private void FastFixedUpdate(float deltaTime)
	{
		// Two half-delta updates per frame fake double the real frame rate while covering the same
		// game time.
		deltaTime /= 2f;
		FixedGameUpdate(deltaTime);
		FixedGameUpdate(deltaTime);

		debug_text += "\nFake FPS: " + Mathf.Floor(1f / deltaTime);
	}

	private void SlowUpdate(float deltaTime)
	{
		delay_count += deltaTime;

		if (delay_count > frame_delay)
		{
			last_slow_delta = delay_count;
			deltaTime = delay_count;
			delay_count = 0f;
			GameUpdate(deltaTime);
		}

		debug_text += "\nFake FPS: " + Mathf.Floor(1f / last_slow_delta);
	}

	private void FastUpdate(float deltaTime)
	{
		deltaTime /= 2f;
		GameUpdate(deltaTime);
		GameUpdate(deltaTime);

		debug_text += "\nFake FPS: " + Mathf.Floor(1f / deltaTime);
	}

	// Like game update, but runs the game in fixed time steps

	private void FixedGameUpdate(float deltaTime)
	{
		// Slow tolerate timer for dropping frames before switching to low energy mode (but only for the game loop - this function)
		if (deltaTime > LOW_RATE)
		{
			disable_particle_timer.Update(deltaTime);
		}
		else
		{
			disable_particle_timer.Reset();
		}

		// Nothing shown here turns trails back on, so once disabled they stay off for the rest of
		// the run.
		if (disable_particle_timer.Expired()) particle_manager.trails = false; // Turn off particle trail effects if frame rate is low (assumes user's computer is incapable)

		fixed_step_counter += deltaTime;

		// Don't ever exit out of this loop incomplete, or the 'remainder' gets forgotten
		while (fixed_step_counter > FIXED_STEP)
		{
			GameUpdate(FIXED_STEP);
			fixed_step_counter -= FIXED_STEP;
		}
	}

	private void FrameByFrame(float deltaTime)
	{
		// In frame-by-frame mode, game time only moves one 1/60 step for each press of P.
		if (Input.GetKeyDown(KeyCode.P)) GameUpdate(FIXED_STEP);
	}

	private void GameUpdate(float deltaTime)
	{
		state_manager.Update(deltaTime);
		settings.Update(deltaTime);
		jukebox.Update(deltaTime); // Updates all Track objects (handles fading)
	}

	private void Render()
	{
		// Check boundaries
		if (check_window_size.x != Screen.width || check_window_size.y != Screen.height)
		{
			// Each change of Screen size reruns the aspect-ratio and scaling choice. The first
			// rendered frame always does this, because the stored size starts at zero.
			Debug.Log("Window size changed");
			check_window_size.x = Screen.width;
			check_window_size.y = Screen.height;
			UpdateAspectRatio();
		}

		state_manager.Render(); // State should handle its own Pastes (maintain one single render method)

		if (debug_render)
		{
			debug_text_test.Render();
			debug_drawing.Render();
		}
	}

	private void ProcessInput()
	{
		if (debug_mode) DebugKeys();
		controlpad_manager.ProcessInput();
		state_manager.ProcessInput();
	}

	// F cycles the frame simulation modes (Alt+F resets to fixed), Alt+D toggles debug rendering
	private void DebugKeys()
	{
		if (Input.GetKeyDown(KeyCode.F))
		{
			debug_text_test.visible = true;

			if (Input.GetKey(KeyCode.LeftAlt))
			{
				frame_mode = FrameSimulation.FIXED;
			}
			else
			{
				// F steps through the modes in enum order, and TOTAL wraps back to FIXED. Alt+F
				// jumps straight to FIXED.
				frame_mode = frame_mode + 1;
			}

			if (frame_mode == FrameSimulation.TOTAL) frame_mode = FrameSimulation.FIXED; // The normal FPS frame benchmarked by the timer
		}

		if (Input.GetKeyDown(KeyCode.D) && Input.GetKey(KeyCode.LeftAlt))
		{
			Debug.Log("Debug render toggle");
			debug_render = !debug_render;
		}
	}

	// Quit
	public void Quit()
	{
		global_assets.Destroy();
	}

	// Handy filename sanitisation function
	public static string SanitiseFilenameSafe(string filename) // Remove repeating whitespace too
	{
		string sanitised = "";

		for (int i = 0; i < filename.Length; i++)
		{
			char c = filename[i];

			bool valid = false;

			// Safe mode keeps only ASCII letters, digits, parentheses, hyphen and underscore.
			// Every other character, including a space or a dot, becomes a space.
			for (int j = 0; j < VALID_FILENAME_CHARACTERS.Length; j++)
			{
				if (c == VALID_FILENAME_CHARACTERS[j])
				{
					valid = true;
					break;
				}
			}

			if (!valid) c = ' ';

			sanitised += c;
		}

		var test = true;

		// Replace any instances of 2 spaces in a row with one space, and keep going until there are none left
		while (test == true)
		{
			test = false;

			if (sanitised.IndexOf("  ") != -1)
			{
				sanitised = sanitised.Replace("  ", " ");
				test = true;
			}
		}

		// Leading and trailing spaces are trimmed. An input made only of rejected characters
		// returns an empty string.
		return sanitised.Trim(); // Replace leading or trailing whitespace not using a nested if
	}

	public static string SanitiseFilenameLoose(string filename) // Remove repeating whitespace too
	{
		string sanitised = "";

		for (int i = 0; i < filename.Length; i++)
		{
			char c = filename[i];

			bool valid = true;

			for (int j = 0; j < INVALID_FILENAME_CHARACTERS.Length; j++)
			{
				if (c == INVALID_FILENAME_CHARACTERS[j])
				{
					valid = false;
					break;
				}
			}

			// Extra character ranges to exclude
			if (c >= 0 && c <= 31) valid = false;

			if (!valid) c = ' ';

			sanitised += c;
		}

		var test = true;

		// Replace any instances of 2 spaces in a row with one space, and keep going until there are none left
		while (test == true)
		{
			test = false;

			if (sanitised.IndexOf("  ") != -1)
			{
				sanitised = sanitised.Replace("  ", " ");
				test = true;
			}
		}

		return sanitised.Trim(); // Replace leading or trailing whitespace not using a nested if
	}

	// Handy function called from anywhere that will pause execution on a message
	public static void GlobalError(string message) // Pushes the error state on the state manager
	{
		error_message = "Error: " + message;
		// This needs state_manager to exist already. Before GlobalAssetsLoaded has run, the call
		// has no manager to use.
		state_manager.ChangeStateImmediate(StateManager.Type.ERROR);
	}

	public static int IntMultiply(int value, float multiplier)
	{
		// The result truncates toward zero, so 5 times 0.5 gives 2, and -5 times 0.5 gives -2.
		return (int)((float)value * multiplier);
	}
}
