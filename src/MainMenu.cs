/*
 * Runs the menu screen as a playable level. Players join by pressing input on an unassigned
 * controller, stand in the start portal zone, and a ten-step countdown then hands over to
 * gameplay. The constructor starts two asynchronous loads, the menu level and the sprite and text
 * assets, and each completion callback calls IsLoaded. Update, Render and ProcessInput do nothing
 * useful until both loads are done, though ProcessInput still forwards to the gamepad mapper.
 * Update drives a small state machine from IDLE through WAITING_AI and DESPAWNING to EXIT. While
 * Main.paused is set, input and drawing go to a popup, the level list or the current menu instead
 * of the world.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class MainMenu : global::State
{
	/// <summary>
	/// Screen phases: IDLE while players gather, WAITING_AI after the countdown until every added
	/// AI reports WAITING, DESPAWNING while despawn_timer runs, and EXIT once the gameplay state
	/// has been requested, after which nothing more happens.
	/// </summary>
	private enum State
	{
		IDLE,
		WAITING_AI,
		DESPAWNING,
		EXIT,
	}

	private GameLevel game_level;
	/// <summary>
	/// Spawn positions for newly joined players, used in turn through cur_spawn_index, which wraps
	/// back to the first after the fourth.
	/// </summary>
	private Vector2[] spawn_points = new Vector2[4]
	{
		new Vector2( 145, 145),
		new Vector2( 177, 145),
		new Vector2( 240, 145),
		new Vector2( 212, 145),
	};

	private Menu main_menu;
	private OptionsMenu options_menu;
	private Menu gamepad_menu;
	private Menu cur_menu;

	private CollisionRect start_zone;
	private Timer countdown_timer;
	private int countdown;

	private AssetLoader asset_loader;

	private SpriteAssets start_portal_assets;

	private SpritePaletted start_portal;
	/// <summary>
	/// The second half uses the same sprite flipped horizontally, so the pair appears mirrored
	/// either side of the portal centre.
	/// </summary>
	private SpritePaletted start_portal_other_half;
	private BitmapPx portal;

	/// <summary>
	/// Stays false until both the level and the assets have loaded, and gates Update, Render and
	/// most of ProcessInput.
	/// </summary>
	private bool ready;

	private SettingsDatabase ready_gem_positions;
	private SpriteAssets ready_gem_assets;
	/// <summary>
	/// There is one gem per Main.TOTAL_PLAYERS, but only the first total_active_players are drawn.
	/// </summary>
	private SpritePaletted[] ready_gems;
	/// <summary>
	/// Holds the frame each gem currently shows (0 unlit, 1 lit), so UpdateGemLights changes a
	/// sprite and plays a tone only on a transition.
	/// </summary>
	private int[] ready_gem_frame;
	private List<PlayerCharacter> active_players;
	/// <summary>
	/// Recomputed every IDLE frame by UpdateCheckStart, and also used as the section name for the
	/// gem layout.
	/// </summary>
	private int total_active_players;

	private LevelSelect level_select;

	private State state;
	private bool choosing_level;

	private List<PlayerCharacter_AI> ai_list;
	private Timer despawn_timer;

	/// <summary>
	/// Next entry of spawn_points to use.
	/// </summary>
	private int cur_spawn_index;

	private Title title;

	private Text drop_hint;
	private CollisionRect drop_hint_zone;

	/// <summary>
	/// Parallel to drop_hint_messages: a controller name containing drop_hint_types[k] shows
	/// drop_hint_messages[k].
	/// </summary>
	private string[] drop_hint_types = new string[3]{ "gamepad", "keyboard", "mouse"};
	private string[] drop_hint_messages = new string[3]{ "Press\nDown+Jump", "Press\nDown arrow", "Press\nMiddle click"};

	private Text gamepad_status;

	private Text popup;
	private ControlPad cur_controlpad;
	/// <summary>
	/// Set for the demo-notes popup shown when the fade ends. While it is set, cur_controlpad is
	/// refreshed every input frame, and closing the popup unpauses the game instead of returning to
	/// a menu.
	/// </summary>
	private bool solitary_popup;

	private int gem_tone_count;
    /// <summary>
    /// Used as scratch by several loops, so between calls it holds whatever the last loop left in
    /// it.
    /// </summary>
    private PlayerCharacter player;
    private BlockProperties.Type block_type;


	/// <summary>
	/// The level's LevelLoaded and the loader's AssetsLoaded may arrive in either order, and
	/// IsLoaded handles both orders.
	/// </summary>
	public MainMenu( StateManager state_manager, global::State.LoadDone callback) : base( state_manager, callback)
	{
		active_players = new List<PlayerCharacter>();

		game_level = new GameLevel( Main.pixel_material, Main.particle_manager, Main.block_properties, Main.levels, Main.themes, "Menu", LevelLoaded);

		SettingsDatabase menu_settings = new SettingsDatabase( Main.global_assets.Get<TextAsset>("menu text"));

		main_menu = new Menu( menu_settings.GetSettings( "main menu"), ItemChosen);

		Settings menu_item_appearance = menu_settings.GetSettings( "options menu");
		Settings option_settings = menu_settings.GetSettings( "options");

		// If "force censored" is set (to anything) in boot.txt then the options menu won't include the censored option at all and will instead
		// make censored on permanently.
		if ( Main.settings.GetBool( "force censored"))
		{
			menu_item_appearance.Remove( "censored");
			Main.settings.Set( "censored", "On", true);
		}

		options_menu = new OptionsMenu( menu_item_appearance, ItemChosen_OptionsMenu, option_settings);

		cur_menu = main_menu;

		// Load level info and create an instance of the level we are on.
		asset_loader = new AssetLoader(AssetsLoaded);
		// The sprite assets register their files with asset_loader, so they must be created before
		// Start to join the same load.
		start_portal_assets = new SpriteAssets( "StartPortal", asset_loader);
		ready_gem_assets = new SpriteAssets( "ReadyGem", asset_loader);
		
		asset_loader.Load<TextAsset>( "Assets/StartPortal_ready_positions.txt", "ready positions");
		asset_loader.Load<TextAsset>( "Assets/dialogue level editor.txt", "dialogue level editor");
		asset_loader.Load<TextAsset>( "Assets/dialogue credits.txt", "dialogue credits");
		asset_loader.Load<TextAsset>( "Assets/dialogue contact.txt", "dialogue contact");
		asset_loader.Load<TextAsset>( "Assets/dialogue whats new.txt", "dialogue whats new");
		asset_loader.Load<TextAsset>( "Assets/dialogue demo notes.txt", "dialogue demo notes");
		asset_loader.Load<Texture>( "Assets/title.png", "title");
		asset_loader.Load<Texture>( "Assets/portal.png", "portal");
		asset_loader.Start();

		level_select = new LevelSelect( LevelChosen);

		// AI characters are removed first, so that only the remaining characters are respawned
		// below.
		Main.player_character_manager.RemoveAi();

		ai_list = new List<PlayerCharacter_AI>();
		for ( int i=0; i<Main.player_character_manager.player_characters.Count; i++)
		{
			// Existing characters are lined up 16 px apart at y 90; for example, the third one (i
			// = 2) appears at x 96.
			Main.player_character_manager.player_characters[i].Spawn( new Vector2( 64 + i*16, 90));
		}

		// The delay between StartGame and the switch to gameplay, giving the despawn effects two
		// seconds to play.
		despawn_timer = new Timer( 2f, false);

        Main.jukebox.PlaySong("Assets/Music/Menu.wav");
    }


	/// <summary>
	/// Main.level_data is cleared first because it was taken from this screen's level.
	/// </summary>
	public override void Destroy()
	{
		Main.level_data = null;

		game_level.Destroy();
		main_menu.Destroy();
		options_menu.Destroy();
		asset_loader.Destroy();
		start_portal.Destroy();
		start_portal_other_half.Destroy();
		portal.Destroy();
		for ( int i=0; i<ready_gems.Length; i++)
		{
			ready_gems[i].Destroy();
		}
		level_select.Destroy();

		title.Destroy();

		// The gamepad menu exists only if ChooseGamepad ever found more than one pad.
		if ( gamepad_menu != null)
		{
			gamepad_menu.Destroy();
		}
	}

	public void LevelLoaded()
	{
		// Publishes the level data globally before checking whether the assets have also finished.
		Main.level_data = game_level.GetLevelData();
		IsLoaded();
	}

	public void AssetsLoaded()
	{
		start_portal = new SpritePaletted( Main.global_assets.Get<Material>( "player material"), 0, 0, false);
		start_portal_other_half = new SpritePaletted( Main.global_assets.Get<Material>( "player material"), 0, 0, false);
		
		start_portal_assets.LoadDone();
		start_portal_assets.Apply( start_portal);
		start_portal_assets.Apply( start_portal_other_half);
		start_portal_other_half.Flip( Sprite.FlipDir.HOR);
		// Shifts the flipped half left by its own width.
		start_portal_other_half.Offset( -start_portal_other_half.GetWidth(), 0);
		start_portal.SetPos( 328, 137);
		start_portal_other_half.SetPos( 352, 137);
		start_portal.SetLayer( 0f);
		start_portal_other_half.SetLayer( 0f);

		start_zone = new CollisionRect();
		start_zone.SetAbsolute( 300, 130, 400, 200);

		// A repeating one-second timer, created stopped; each expiry advances the countdown by one
		// step in UpdateCheckStart.
		countdown_timer = new Timer( 1f, true);
		countdown_timer.Stop();

		portal = new BitmapPx( asset_loader.Get<Texture>( "portal"), BitmapPx.Align.CENTER);
		portal.SetLayer( 0.01f);
		// The rotating portal is centred 24 px right of and below the portal sprite's position;
		// Update turns it by 0.25 every frame.
		portal.SetPos( start_portal.x + 24, start_portal.y + 24);

		ready_gem_assets.LoadDone();
		ready_gem_positions = new SettingsDatabase( asset_loader.Get<TextAsset>( "ready positions"));
		ready_gems = new SpritePaletted[Main.TOTAL_PLAYERS];
		ready_gem_frame = new int[Main.TOTAL_PLAYERS];
		// The initial gem layout comes from section "8" of the positions file, with one entry per
		// gem keyed "1", "2" and so on. UpdateGemLayouts later picks the section matching the
		// active player count.
		Settings ready_positions_settings = ready_gem_positions.GetSettings( "8");
		for ( int i=0; i<Main.TOTAL_PLAYERS; i++)
		{
			SpritePaletted gem = new SpritePaletted( Main.global_assets.Get<Material>( "player material"));
			ready_gem_assets.Apply( gem);
			Vector2Int pos = ready_positions_settings.GetVector2Int( (i + 1).ToString());
			gem.SetPos( start_portal.x + pos.x, start_portal.y + pos.y);
			gem.SetLayer( -0.1f);
			ready_gems[i] = gem;
			ready_gem_frame[i] = 0;
		}

		title = new Title( asset_loader.Get<Texture>( "title"));

		drop_hint = new Text( Main.fonts["large outline"], 350, 90, 0f);
		drop_hint.SetAlign( Text.Align.CENTER, Text.VAlign.TOP);
		drop_hint.SetWrap( 56);
		drop_hint.SetLayer( -2.1f);
		drop_hint.SetText( "Press\nDown+Jump");
		drop_hint.SetPulse( 0.5f);

		drop_hint_zone = new CollisionRect();
		drop_hint_zone.SetAbsolute( 350, 110, 400, 130);

		gamepad_status = new Text( Main.fonts["small"], 338, 200, 0f);
		gamepad_status.SetLayer( -2.1f);
		gamepad_status.SetLineSpacing( -1);

		popup = new Text( Main.fonts["small"], 240, 136, 0f);
		popup.SetAlign( Text.Align.CENTER, Text.VAlign.CENTER);
		popup.SetBackground( Text.BackgroundType.ROUNDED, -1);
		popup.SetLayer( Main.MENU_LAYER);
		popup.SetWrap( 270);
		popup.visible = false;

		IsLoaded();
	}

	/// <summary>
	/// Both load callbacks call this, so only the one that arrives second finds both loads
	/// complete, signals load_done and sets ready.
	/// </summary>
	private void IsLoaded()
	{
		if ( game_level.IsLoaded() && asset_loader.Ready())
		{
			load_done();
			ready = true;
		}
	}

	public override void Update( float deltaTime)
	{
		if ( ready == false)
		{
			return;
		}

		// While the gamepad mapper is configuring a pad, it takes over the whole frame and the
		// world stays frozen.
		if ( Main.controlpad_mapper.GetMode() != ControlPadMapper.Mode.IDLE)
		{
			Main.controlpad_mapper.Update( deltaTime);
			return;
		}

		// When paused, only the gamepad status text is refreshed, so players, level, portal and
		// title all stand still.
		if ( Main.paused)
		{
			gamepad_status.SetText( Main.controlpad_manager.status);
			return;
		}

		switch( state)
		{
			case State.IDLE:
				Main.player_character_manager.Update( deltaTime);
				UpdateCustomiseCharacter();
				UpdateCheckStart( deltaTime);
				game_level.Update( deltaTime);
				Main.particle_manager.Update( deltaTime);
				UpdateDropHint( deltaTime);
				break;
			case State.WAITING_AI:
				Main.player_character_manager.Update( deltaTime);
				game_level.Update( deltaTime);
				Main.particle_manager.Update( deltaTime);

				// If every AddAi call failed, ai_list is empty, this stays true, and the game
				// starts at once.
				bool all_waiting = true;
				foreach( PlayerCharacter_AI ai in ai_list)
				{
					if ( ai.GetMode() != PlayerCharacter_AI.Mode.WAITING)
					{
						all_waiting = false;
					}
				}

				if ( all_waiting)
				{
					StartGame();
				}
				break;
			case State.DESPAWNING:
				Main.player_character_manager.Update( deltaTime);
				Main.particle_manager.Update( deltaTime);

				despawn_timer.Update( deltaTime);
				if ( despawn_timer.JustExpired())
				{
					Main.player_controller_manager.AddAssignedToGameplayInput();
					state_manager.ChangeState( StateManager.Type.GAMEPLAY);
					Main.score_board.UpdateGameplayAppearances();
					// Moving to EXIT stops the state change from being requested again on later
					// frames.
					state = State.EXIT;
				}
				break;
			case State.EXIT:
				break;
		}

		// All states do this
		portal.Rotate( portal.GetRotation() + 0.25f);
		title.Update( deltaTime);

		gamepad_status.SetText( Main.controlpad_manager.status);
	}


	/// <summary>
	/// Starts the title intro and opens the demo notes as a solitary popup. PopupDialogue pauses
	/// the game until that popup is dismissed.
	/// </summary>
	public override void FadeDone()
	{
		Debug.Log( "MainMenu fade done");
		title.ChangeState( Title.State.INTRO);

		solitary_popup = true;
		PopupDialogue_TextAsset( "dialogue demo notes");
	}

	/// <summary>
	/// Draws the level layers first, then the portal and lit gems, then any pause overlay (popup
	/// first, then level select, then the menu), and finally the title, the drop hint (only in
	/// IDLE) and the gamepad status.
	/// </summary>
	public override void Render()
	{
		if ( ready == false)
		{
			return;
		}

		if ( Main.controlpad_mapper.GetMode() != ControlPadMapper.Mode.IDLE)
		{
			Main.controlpad_mapper.Render();
			return;
		}

		Main.player_character_manager.Render();
		game_level.Render();
		Main.particle_manager.Render();

		start_portal.Render();
		start_portal_other_half.Render();
		portal.Render();

		for ( int i=0; i<total_active_players; i++)
		{
			ready_gems[i].Render();
		}

		if ( Main.paused)
		{
			if ( popup.visible)
			{
				popup.Render();
			}
			else if ( choosing_level)
			{
				level_select.Render();
			}
			else
			{
				cur_menu.Render();
			}
		}

		title.Render();

		if ( state == State.IDLE)
		{
			drop_hint.Render();
		}

		gamepad_status.Render();
	}

	public override void ProcessInput()
	{
		// The mapper check comes before the ready check, so a running mapping session always
		// receives input.
		if ( Main.controlpad_mapper.GetMode() != ControlPadMapper.Mode.IDLE)
		{
			Main.controlpad_mapper.ProcessInput();
			return;
		}

		if ( ready == false)
		{
			return;
		}

		// It's a bit weird to not check for gamepads on this screen, but otherwise you cannot play this solitaire dialogue without a game pad!
		if ( solitary_popup)
		{
			cur_controlpad = Main.controlpad_manager.GetCurrent();
		}

		if ( Main.paused)
		{
			if ( popup.visible)
			{
				// With a known pad, the popup closes on the south or east face button; without
				// one, it closes on Escape or Return.
				if ( cur_controlpad != null)
				{
					if ( cur_controlpad.Pressed( ControlPad.Control.FACE_SOUTH)
							|| cur_controlpad.Pressed( ControlPad.Control.FACE_EAST))
					{
						popup.visible = false;
					}
				}
				else
				if ( Input.GetKeyDown( KeyCode.Escape) || Input.GetKeyDown( KeyCode.Return))
				{
					popup.visible = false;
				}

				// Closing the solitary popup unpauses directly, so the player lands in the menu
				// level rather than the pause menu.
				if ( popup.visible == false && solitary_popup)
				{
					solitary_popup = false;
					Main.paused = false; // Start the game
					return;
				}
			}
			else if ( choosing_level)
			{
				level_select.ProcessInput();
			}
			else
			{
				cur_menu.ProcessInput();
			}
			return;
		}

		if ( Main.controlpad_manager.GetMenuPressed() != null || Input.GetKeyDown( KeyCode.Escape))
		{
			// GetMenuPressed returns null when Escape triggered the pause, and that null is passed
			// on to all three menus. Pausing always reopens the main menu with level select
			// closed.
			Main.paused = true;
			choosing_level = false;
			cur_menu = main_menu;
            cur_controlpad = Main.controlpad_manager.GetMenuPressed();

			main_menu.SetControlPad( Main.controlpad_manager.GetMenuPressed());
			options_menu.SetControlPad( Main.controlpad_manager.GetMenuPressed());
			level_select.SetControlPad( Main.controlpad_manager.GetMenuPressed());
			return;
		}

		// Hacky way to skip the Ai as it's so slow on large levels
		if ( Main.debug_mode && Input.GetKeyDown( KeyCode.S) && Input.GetKey( KeyCode.LeftControl))
		{
			Debug.Log( "Menu: Skip");
			// Outside WAITING_AI this ends the countdown early; during WAITING_AI it skips waiting
			// for the AI.
			if ( state != State.WAITING_AI)
			{
				CountdownFinish();
			}
			else
			{
				StartGame();
			}
		}

		switch( state)
		{
			case State.IDLE:
				Main.player_controller_manager.AllInput();
				// Creates a new player if some unused input was detected
				// Requires confirmation with +Jump, otherwise random characters spawned all
				// the time as long as whatever input device was left active. The confirmation also
				// is the only way to claim additional characters if you're already using the input device
				PlayerController unassigned = Main.player_controller_manager.DetectUnassigned();
				// Each join takes the next spawn point; a fifth join reuses the first point,
				// because the index wraps at spawn_points.Length.
				if ( unassigned != null)
				{
					PlayerCharacter player = Main.player_character_manager.AssignControllerToNewPlayer( unassigned);
					player.Spawn( spawn_points[cur_spawn_index]);
					player.Magic();
					cur_spawn_index++;
					if ( cur_spawn_index >= spawn_points.Length)
					{
						cur_spawn_index = 0;
					}
				}
				break;
		}
	}

	/// <summary>
	/// An empty id is handled the same as "resume". Every popup choice reads its text from a
	/// dialogue asset loaded in the constructor.
	/// </summary>
	private void ItemChosen( string option_id)
	{
		Debug.Log( "Main menu chosen: " + option_id);

		switch( option_id)
		{
			case "resume":
			case "":
				Main.paused = false;
				break;
			case "options":
				cur_menu = options_menu;
				break;
			case "credits":
				PopupDialogue_TextAsset( "dialogue credits");
				break;
			case "level select":
				choosing_level = true;
				break;
			case "demo notes":
				PopupDialogue_TextAsset( "dialogue demo notes");
				break;
			case "whats new":
				PopupDialogue_TextAsset( "dialogue whats new", align: Text.Align.LEFT);
				break;
			case "level editor":
				PopupDialogue_TextAsset( "dialogue level editor");
				break;
			case "contact":
				PopupDialogue_TextAsset( "dialogue contact");
				break;
			case "quit":
				state_manager.ChangeState( StateManager.Type.QUIT);
				break;
		}
	}

	private void PopupDialogue_TextAsset( string text_asset, Text.Align align = Text.Align.CENTER)
	{
		PopupDialogue( asset_loader.Get<TextAsset>( text_asset).text, align);
	}

	private void PopupDialogue( string text, Text.Align align = Text.Align.CENTER)
	{
		// Pausing is what routes input and drawing to the popup.
		Main.paused = true;
		popup.visible = true;
		popup.SetAlign( align, Text.VAlign.CENTER);
		popup.SetText( text);
		// For example, a left-aligned popup 200 px wide is placed at x 140, so it still spans the
		// screen centre at 240.
		int x = 240;
		if ( align != Text.Align.CENTER)
		{
			// A centred text already centres itself on x; any other is shifted by half its width.
			x -= popup.GetWidth() / 2;
		}
		popup.SetPos( x, 136);
	}

	private void ItemChosen_OptionsMenu( string option_id)
	{
		Debug.Log( "Option menu chosen: " + option_id);

		switch( option_id)
		{
			// An empty id returns to the main menu, the same as "return".
			case "":
			case "return":
				cur_menu = main_menu;
				break;
			case "reset":
				ResetDefaultOptions();
				break;
			case "mapping":
				ChooseGamepad();
				break;
		}
	}

	/// <summary>
	/// With no pads it shows a message, with one pad it goes straight to mapping, and with several
	/// it builds a menu of pad names. That menu's items call GamepadMapping with the chosen name.
	/// </summary>
	private void ChooseGamepad()
	{
		List<ControlPad> all_pads = Main.controlpad_manager.GetAvailablePads();
		if ( all_pads.Count == 0)
		{
			PopupDialogue( "No gamepads plugged in!");
		}
		else
		if ( all_pads.Count == 1)
		{
			GamepadMapping( all_pads[0].name);
		}
		else
		{
			Settings gamepad_settings = new Settings();
			gamepad_settings.Set( "Heading", "Select Gamepad", true);
			gamepad_settings.Set( "return", "Return", true);
			foreach( ControlPad pad in all_pads)
			{
				gamepad_settings.Set( pad.name, pad.name, false);
			}

			// Any earlier gamepad menu is destroyed before it is replaced, because the pad list
			// may have changed.
			if ( gamepad_menu != null)
			{
				gamepad_menu.Destroy();
			}
			gamepad_menu = new Menu( gamepad_settings, GamepadMapping);
			gamepad_menu.SetControlPad( cur_controlpad);

			cur_menu = gamepad_menu;
		}
	}

	/// <summary>
	/// Called both from the gamepad menu and directly by ChooseGamepad. The pad is looked up again
	/// by name, since it may have been unplugged after the list was built.
	/// </summary>
	public void GamepadMapping( string item_id)
	{
		if ( item_id == "return" || item_id == "")
		{
			cur_menu = options_menu;
			return;
		}
		
		Debug.Log( "Chosen pad: " + item_id);
		ControlPad controlpad = Main.controlpad_manager.GetControlPadByName( item_id);
		if ( controlpad == null || controlpad.IsActive() == false)
		{
			PopupDialogue( "Pad \"" + item_id + "\" has been unplugged. Plug in and try again.");
		}
		else
		{
			if ( controlpad is IMappableControlPad)
			{
				// From here the mapper's mode is no longer IDLE, so it takes over Update, Render
				// and ProcessInput until it finishes.
				Main.controlpad_mapper.ConfigureJoystick( controlpad as IMappableControlPad);
			}
			else
			{
				PopupDialogue( "Support for \"" + controlpad.name + "\" is built in and doesn't need configuring! :)");
			}
		}
	}

	private void LevelChosen( string level_name)
	{
		// An empty name means the level list was cancelled; in either case the list is closed.
		if ( level_name != "")
		{
			Debug.Log( "MainMenu: LevelChosen, " + level_name);
			Main.level_list.SetCurrentItem( level_name);
		}
		else
		{
			Debug.Log( "level select cancelled");
		}
		
		choosing_level = false;
	}

	/// <summary>
	/// Reads the menu text again, and for every key listed in the "options menu" section looks up
	/// "&lt;key&gt; default" in the "options" section. Keys with an empty default are left
	/// unchanged. The settings are then saved and the options menu reloads its displayed values.
	/// </summary>
	private void ResetDefaultOptions()
	{
		Debug.Log( "Resetting to default options");
		SettingsDatabase menu_settings = new SettingsDatabase( Main.global_assets.Get<TextAsset>("menu text"));

		string[] all_keys = menu_settings.GetSettings( "options menu").GetKeys();

		Settings default_options = menu_settings.GetSettings( "options");
		foreach( string key in all_keys)
		{
			string default_value = default_options.Get( key + " default");
			if ( default_value != "")
			{
				Main.settings.Set( key, default_value, true);
			}
		}

		Main.settings.Save();

		options_menu.ReloadOptions();
	}

	/// <summary>
	/// The hint is hidden every frame and shown only while an active character overlaps its zone.
	/// The first such character decides the message: for example, a controller named "Keyboard 1"
	/// matches "keyboard" and shows the down-arrow text. A name matching no type falls back to the
	/// gamepad message.
	/// </summary>
	private void UpdateDropHint( float deltaTime)
	{
		drop_hint.Update( deltaTime);
		drop_hint.visible = false;

		bool text_set = false;

		for( int i=0; i<Main.player_character_manager.player_characters.Count; i++)
		{
			player = Main.player_character_manager.player_characters[i];
			if ( player.active && player.collision_rect.Overlap( drop_hint_zone))
			{
				drop_hint.visible = true;
				string input_name = player.GetController().name.ToLower();
				for ( int text_id=0; text_id<drop_hint_types.Length; text_id++)
				{
					if ( input_name.IndexOf( drop_hint_types[text_id]) != -1)
					{
						drop_hint.SetText( drop_hint_messages[text_id]);
						text_set = true;
						break;
					}
				}

				// Default
				if ( text_set == false)
				{
					text_set = true;
					drop_hint.SetText( drop_hint_messages[0]);
				}
				if ( text_set)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Any character overlapping the start zone counts as active. A character outside the zone
	/// counts only if it is active and has moved within the last two seconds, and such a character
	/// also blocks the countdown. The countdown starts once someone is in the zone and everyone
	/// else is still, and it is cancelled as soon as anyone outside moves.
	/// </summary>
	private void UpdateCheckStart( float deltaTime)
	{
		countdown_timer.Update( deltaTime);

		bool all_still = true;
		bool in_zone = false;

		int prev_total_active = total_active_players;
		total_active_players = 0;
		for( int i=0; i<Main.player_character_manager.player_characters.Count; i++)
		{
			player = Main.player_character_manager.player_characters[i];
			if ( player.collision_rect.Overlap( start_zone))
			{
				in_zone = true;
				total_active_players++;
			}
			else
			if ( player.active && player.TimeSinceLastMoved() < 2.0f)
			{
				all_still = false;
				total_active_players++;
			}
		}

		UpdateGemLights();

		// Players joining or leaving
		if ( prev_total_active != total_active_players)
		{
			Debug.Log( "Update Gem pos for " + total_active_players + ", previous " + prev_total_active);
			// Gem positions and colours are rebuilt only when the active count changes, and inputs
			// are reset at the same time.
			UpdateGemLayouts();
			Main.player_controller_manager.ResetInputs();
		}

		if ( in_zone && all_still && countdown_timer.Running() == false)
		{
			countdown_timer.Restart( 0f);
			Main.jukebox.PlaySound( "portal_countdown");
			Main.jukebox.DipVolume( 0.25f);
			Debug.Log( "Countdown begin...");
		}
		else
		if ( all_still == false && countdown_timer.Running())
		{
			countdown_timer.Stop();
			Debug.Log( "Countdown stop");

			Main.jukebox.StopSounds();
			Main.jukebox.PlaySound( "portal_cancel");
			Main.jukebox.RestoreVolume();

			countdown = 0;
			// Cancelling puts both portal halves back on the first frame of the default animation.
			start_portal.SetFrame( start_portal_assets.anims.GetDefault()[countdown]);
			start_portal_other_half.SetFrame( start_portal_assets.anims.GetDefault()[countdown]);
		}

		if ( countdown_timer.JustExpired())
		{
			countdown++;
			Debug.Log( "Countdown: " + countdown);
			// Expiries 1 to 9 step the portal through frames 1 to 9; the tenth expiry, about ten
			// seconds after the start, finishes the countdown.
			if ( countdown == 10)
			{
				CountdownFinish();
			}
			else
			{
				start_portal.SetFrame( start_portal_assets.anims.GetDefault()[countdown]);
				start_portal_other_half.SetFrame( start_portal_assets.anims.GetDefault()[countdown]);
			}
		}
	}

	/// <summary>
	/// Places the gems using the layout section named by the active count; for example, three
	/// players use section "3" with keys "1" to "3". It then rebuilds active_players with the same
	/// rules as UpdateCheckStart, capped at Main.TOTAL_PLAYERS and kept in character-list order,
	/// and gives each gem its player's colour.
	/// </summary>
	private void UpdateGemLayouts()
	{
		Debug.Log( "UPdateGemLayouts");
		Settings ready_positions_settings = ready_gem_positions.GetSettings( "" + total_active_players);
		for ( int i=0; i<total_active_players; i++)
		{
			SpritePaletted gem = ready_gems[i];
			Vector2Int pos = ready_positions_settings.GetVector2Int( (i + 1).ToString());
			gem.SetPos( start_portal.x + pos.x, start_portal.y + pos.y);
		}

		// Update colours on gems
		active_players.Clear();
		for( int i=0; i<Main.player_character_manager.player_characters.Count; i++)
		{
			player = Main.player_character_manager.player_characters[i];
			if ( player.collision_rect.Overlap( start_zone))
			{
				active_players.Add( player);
			}
			else
			if ( player.active && player.TimeSinceLastMoved() < 2.0f)
			{
				active_players.Add( player);
			}

			if ( active_players.Count >= Main.TOTAL_PLAYERS)
			{
				break;
			}
		}

		for( int i=0; i<active_players.Count; i++)
		{
			ready_gems[i].SetPalette( active_players[i].colour);
		}
	}

	/// <summary>
	/// Gem i is lit while active_players[i] stands in the start zone. Whenever any gem lights up
	/// this frame, a tone is played that is named by the lit count; for example, two players in the
	/// zone play "ready2".
	/// </summary>
	private void UpdateGemLights()
	{
		int new_frame = 0;
		bool first_light_on = false;

		gem_tone_count = 0;
		for( int i=0; i<active_players.Count; i++)
		{
			new_frame = active_players[i].collision_rect.Overlap( start_zone) ? 1 : 0;

			if ( new_frame == 1)
			{
				gem_tone_count++;
			}

			if ( new_frame != ready_gem_frame[i])
			{
				ready_gems[i].SetFrame( ready_gem_assets.anims.GetDefault()[new_frame]);
				ready_gem_frame[i] = new_frame;

				if ( new_frame == 1)
				{
					first_light_on = true;
				}
			}
		}

		if ( first_light_on)
		{
			Main.jukebox.PlaySound( "ready" + gem_tone_count);
		}
	}

	/// <summary>
	/// The tile at a character's centre customises it, unless its changed_appearance flag is set.
	/// The first animal tile gives animal 0, and the following tiles count up from there.
	/// </summary>
	private void UpdateCustomiseCharacter()
	{
		for( int i=0; i<Main.player_character_manager.player_characters.Count; i++)
		{
			player = Main.player_character_manager.player_characters[i];
			block_type = player.GetCenterBlock();

			if ( block_type >= BlockProperties.Type.COLOUR_GREY && block_type <= BlockProperties.Type.COLOUR_GREEN && player.changed_appearance == false)
			{
				// Tiles COLOUR_GREY to COLOUR_GREEN give colour 0 to 7, so COLOUR_BLACK (the third)
				// gives colour 2.
				SwapColour( player, (int)block_type - (int)BlockProperties.Type.COLOUR_GREY);
			}
			if ( block_type >= BlockProperties.Type.ANIMAL_BUNNY && block_type <= BlockProperties.Type.ANIMAL_KITTEN && player.changed_appearance == false)
			{
				player.SetAnimal( (int)block_type - (int)BlockProperties.Type.ANIMAL_BUNNY);
				player.Magic();
			}
		}
	}

	/// <summary>
	/// If any character already has the requested colour, the two trade colours. For example, if A
	/// (colour 2) steps on the colour 5 tile while B has colour 5, B becomes 2 and A becomes 5. The
	/// gems are then re-coloured to match.
	/// </summary>
	private void SwapColour( PlayerCharacter player_to_change, int colour)
	{
		bool swapped = false;
		for( int i=0; i<Main.player_character_manager.player_characters.Count; i++)
		{
			PlayerCharacter p = Main.player_character_manager.player_characters[i];
			if ( p.colour == colour)
			{
				p.SetPalette( player_to_change.colour);
				player_to_change.SetPalette( colour);
				swapped = true;
				break;
			}
		}

		if ( swapped == false)
		{
			player_to_change.SetPalette( colour);
		}

		player_to_change.Magic();

		UpdateGemLayouts();
	}

	/// <summary>
	/// Characters outside the zone lose their controllers and are removed. With "ai num" set to
	/// Auto, enough AI are added to make three characters; for example, one player gets two AI, and
	/// three or more players keep the GetInt value. Each AI is spawned 16 px apart from x 210; a
	/// null from AddAi ends the adding early.
	/// </summary>
	private void CountdownFinish()
	{
		Main.controlpad_manager.disconnected = false;

		countdown_timer.Stop();

		// Spawn AIs for missing characters
		for ( int i=0; i<Main.player_character_manager.player_characters.Count; i++)
		{
			player = Main.player_character_manager.player_characters[i];
			if ( player.collision_rect.Overlap( start_zone) == false)
			{
				player.UnassignController();
			}
		}

		Main.player_character_manager.RemoveUnassigned();

		int ai_total = Main.settings.GetInt( "ai num", 0);

		if ( Main.settings.Get( "ai num", false) == "Auto")
		{
			if ( Main.player_character_manager.player_characters.Count == 0)
			{
				ai_total = 3;
			}
			if ( Main.player_character_manager.player_characters.Count == 1)
			{
				ai_total = 2;
			}
			if ( Main.player_character_manager.player_characters.Count == 2)
			{
				ai_total = 1;
			}
		}

		if ( ai_total <= 0)
		{
			StartGame();
		}
		else
		{
			Main.player_character_manager.LockPlayers( true);
			for( int i=0; i<ai_total; i++)
			{
				Debug.Log( "Adding AI");
				PlayerCharacter_AI ai = Main.player_character_manager.AddAi();
				if ( ai == null)
				{
					break;
				}
				ai.SetMode( PlayerCharacter_AI.Mode.MENU);
				ai.Spawn( new Vector2( 210 + i*16, 100));
				ai_list.Add( ai);
			}
			state = State.WAITING_AI;
		}
	}

	private void StartGame()
	{
		// Only the players in active_players, as last rebuilt by UpdateGemLayouts, are despawned
		// here.
		foreach( PlayerCharacter player in active_players)
		{
			player.Despawn();
		}

		foreach( PlayerCharacter_AI ai in ai_list)
		{
			ai.Despawn();
		}

		despawn_timer.Restart( 0f);

		Main.jukebox.PlaySound( "portal_teleport");
		Main.jukebox.RestoreVolume();

		state = State.DESPAWNING;

		title.ChangeState( Title.State.OUTRO);
	}
}
