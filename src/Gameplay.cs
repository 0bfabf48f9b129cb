using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// A match: the characters that came through the start portal play a run of levels from
/// Main.level_list, stomping each other for kills, and the match ends on the score screen.
/// </summary>
public class Gameplay : State
{
	// The match rules, kept here in one place.
	/// <summary>
	/// Seconds each level is played before the match moves on to the next one.
	/// </summary>
	private const float LEVEL_SECONDS = 60f;
	/// <summary>
	/// Levels in one match. After the last one the score screen shows.
	/// </summary>
	private const int LEVELS_PER_MATCH = 3;
	/// <summary>
	/// Seconds a killed character stays parked before it respawns.
	/// </summary>
	private const float RESPAWN_SECONDS = 2f;
	/// <summary>
	/// Pixels per frame that overlapping characters push each other apart.
	/// </summary>
	private const float PUSH_AMOUNT = 1f;
	/// <summary>
	/// Sound of a death on a DEATH block. lava_death is unused: LAVA blocks do not kill.
	/// </summary>
	private const string DEATH_BLOCK_SOUND = "env_death";

	/// <summary>
	/// LOADING waits for the level, PLAYING runs it, and EXIT does nothing while the state change
	/// takes over.
	/// </summary>
	private enum Phase
	{
		LOADING,
		PLAYING,
		EXIT,
	}

	private GameLevel game_level;
	private Menu pause_menu;
	private Phase phase = Phase.LOADING;
	private Timer level_timer;
	private int levels_played;
	private float[] respawn_countdown = new float[Main.TOTAL_PLAYERS];
	/// <summary>
	/// A straight start from "gameplay test" has no characters, so players join by pressing a
	/// key, as they do on the menu.
	/// </summary>
	private bool drop_in;


	public Gameplay( StateManager state_manager, State.LoadDone callback) : base( state_manager, callback)
	{
		SettingsDatabase menu_settings = new SettingsDatabase( Main.global_assets.Get<TextAsset>( "menu text"));
		pause_menu = new Menu( menu_settings.GetSettings( "gameplay menu"), ItemChosen);

		level_timer = new Timer( LEVEL_SECONDS, false);

		drop_in = Main.player_character_manager.player_characters.Count == 0;
		// The menu locks every controller while the computer players walk to the portal.
		Main.player_character_manager.LockPlayers( false);
		Main.player_character_manager.SetAiMode( PlayerCharacter_AI.Mode.GAME);

		// The menu played its own song, so the first level always starts its theme's music.
		Main.jukebox.DefinitelyPlayNextSong();

		string level_name = Main.settings.Get( "gameplay test");
		if ( level_name == "" || level_name == "Menu")
		{
			level_name = Main.level_list.GetNextItem();
		}
		else
		{
			// The playlist moves on from the named level, so the next level is another one.
			Main.level_list.SetCurrentItem( level_name);
			Main.level_list.GetNextItem();
		}
		game_level = new GameLevel( Main.pixel_material, Main.particle_manager, Main.block_properties, Main.levels, Main.themes, level_name, LevelLoaded);
	}


	public override void Destroy()
	{
		// Characters go back to the menu whole, without the crown.
		foreach( PlayerCharacter character in Main.player_character_manager.player_characters)
		{
			character.ShowCrown( false);
			character.Reset();
			character.Disable( false);
		}

		Main.level_data = null;
		Main.gib_paste.Reset();
		game_level.Destroy();
		pause_menu.Destroy();
	}

	/// <summary>
	/// Runs each time a level finishes loading: points the level-wide hooks at it and spawns
	/// every character at the safest point.
	/// </summary>
	private void LevelLoaded()
	{
		Main.level_data = game_level.GetLevelData();
		PlayerCharacter_AI.ai_maps = game_level.GetAiMaps();
		PlayerCharacter.spring_sound_custom = game_level.spring_sound;
		Main.gib_paste.Reset();
		Main.jukebox.PlayNextSong( game_level.theme_name, game_level.level_name);
		Debug.Log( "Gameplay: level loaded: " + game_level.level_name);

		// Everyone is parked first, so each spawn keeps away from the ones placed before it.
		List<PlayerCharacter> characters = Main.player_character_manager.player_characters;
		foreach( PlayerCharacter character in characters)
		{
			character.UpdateSplashTexture( game_level.splash_assets);
			character.Disable( true);
		}
		foreach( PlayerCharacter character in characters)
		{
			Respawn( character, "spawned");
		}

		level_timer.Restart( 0f);
		phase = Phase.PLAYING;
		if ( levels_played == 0)
		{
			load_done();
		}
	}

	public override void Update( float deltaTime)
	{
		if ( phase != Phase.PLAYING || Main.paused)
		{
			return;
		}

		Main.player_character_manager.Update( deltaTime);
		// The manager skips disabled characters, but their gibs still fly until the respawn.
		foreach( PlayerCharacter character in Main.player_character_manager.player_characters)
		{
			if ( character.active && character.IsDisabled())
			{
				character.Update( deltaTime);
			}
		}

		UpdateStomps();
		UpdatePushes();
		UpdateBlocks();
		UpdateRespawns( deltaTime);

		game_level.Update( deltaTime);
		Main.particle_manager.Update( deltaTime);

		level_timer.Update( deltaTime);
		if ( level_timer.JustExpired())
		{
			LevelOver();
		}
	}

	public override void Render()
	{
		if ( phase == Phase.LOADING)
		{
			return;
		}

		Main.player_character_manager.Render();
		foreach( PlayerCharacter character in Main.player_character_manager.player_characters)
		{
			if ( character.active && character.IsDisabled())
			{
				character.Render();
			}
		}
		game_level.Render();
		Main.particle_manager.Render();
		Main.gib_paste.Render();

		if ( Main.paused)
		{
			pause_menu.Render();
		}
	}

	public override void ProcessInput()
	{
		if ( phase != Phase.PLAYING)
		{
			return;
		}

		if ( Main.paused)
		{
			pause_menu.ProcessInput();
			return;
		}

		// A pad that held a player being unplugged pauses too, until someone resumes.
		ControlPad pad = Main.controlpad_manager.GetMenuPressed();
		if ( pad != null || Input.GetKeyDown( KeyCode.Escape) || Main.controlpad_manager.disconnected)
		{
			Debug.Log( "Gameplay: paused" + ( Main.controlpad_manager.disconnected ? " (gamepad disconnected)" : ""));
			Main.controlpad_manager.disconnected = false;
			Main.paused = true;
			pause_menu.SetControlPad( pad);
			return;
		}

		if ( drop_in == false)
		{
			Main.player_controller_manager.GameplayInput();
			return;
		}

		Main.player_controller_manager.AllInput();
		PlayerController unassigned = Main.player_controller_manager.DetectUnassigned();
		if ( unassigned != null)
		{
			PlayerCharacter player = Main.player_character_manager.AssignControllerToNewPlayer( unassigned);
			Main.player_controller_manager.AddAssignedToGameplayInput();
			Main.score_board.UpdateGameplayAppearances();
			player.UpdateSplashTexture( game_level.splash_assets);
			Respawn( player, "joined");
		}
	}

	public override void FadeDone()
	{
	}

	private void ItemChosen( string option_id)
	{
		Debug.Log( "Gameplay menu chosen: " + option_id);

		switch( option_id)
		{
			case "resume":
			case "":
				Main.paused = false;
				break;
			case "menu":
				// The match is abandoned, so its scores go with it.
				Main.paused = false;
				Main.score_board.ResetAllScores();
				phase = Phase.EXIT;
				state_manager.ChangeState( StateManager.Type.MENU);
				break;
		}
	}

	/// <summary>
	/// A falling character whose kill box lands on characters below it kills them all and
	/// bounces. Several at once is a stack stomp, several stomps in one jump a combo.
	/// </summary>
	private void UpdateStomps()
	{
		List<PlayerCharacter> characters = Main.player_character_manager.player_characters;
		foreach( PlayerCharacter killer in characters)
		{
			if ( InPlay( killer) == false || killer.GetVelY() <= 0f)
			{
				continue;
			}

			int stack = 0;
			foreach( PlayerCharacter victim in characters)
			{
				if ( victim != killer && InPlay( victim) && killer.GetY() < victim.GetY() && killer.kill_box.Overlap( victim.collision_rect))
				{
					Debug.Log( "Gameplay: " + Name( killer) + " stomped " + Name( victim));
					Main.score_board.AddKill( GetIndex( killer));
					Die( victim, "death");
					stack++;
				}
			}

			if ( stack > 0)
			{
				killer.GotKill();
				if ( stack > 1)
				{
					killer.ShowStackStomp( stack);
				}
				else if ( killer.combo_counter > 1)
				{
					killer.ShowCombo();
				}
			}
		}
	}

	/// <summary>
	/// Overlapping characters push each other apart. One against a wall leaves the whole push to
	/// the other.
	/// </summary>
	private void UpdatePushes()
	{
		List<PlayerCharacter> characters = Main.player_character_manager.player_characters;
		for ( int i=0; i<characters.Count; i++)
		{
			for ( int j=i+1; j<characters.Count; j++)
			{
				PlayerCharacter left = characters[i];
				PlayerCharacter right = characters[j];
				if ( InPlay( left) == false || InPlay( right) == false || left.collision_rect.Overlap( right.collision_rect) == false)
				{
					continue;
				}
				if ( left.GetX() > right.GetX())
				{
					left = characters[j];
					right = characters[i];
				}
				if ( left.Push( -PUSH_AMOUNT) == false)
				{
					right.Push( PUSH_AMOUNT);
				}
				if ( right.Push( PUSH_AMOUNT) == false)
				{
					left.Push( -PUSH_AMOUNT);
				}
			}
		}
	}

	/// <summary>
	/// A DEATH block kills. A spring throws a character up that is not already rising, and plays
	/// that spring's animation.
	/// </summary>
	private void UpdateBlocks()
	{
		foreach( PlayerCharacter character in Main.player_character_manager.player_characters)
		{
			if ( InPlay( character) == false)
			{
				continue;
			}

			if ( Main.block_properties.GetProperty( character.GetOverlappingBlock(), BlockProperties.Property.DEATH))
			{
				Debug.Log( "Gameplay: " + Name( character) + " died on a death block");
				Die( character, DEATH_BLOCK_SOUND);
				continue;
			}

			// The spring is under the feet (a solid one that was landed on) or at them.
			int x = character.GetX();
			int y = character.GetY() + 1;
			if ( IsSpring( x, y) == false)
			{
				y = character.GetY();
			}
			if ( character.GetVelY() >= 0f && IsSpring( x, y))
			{
				character.Spring();
				foreach( Spring spring in game_level.GetSprings())
				{
					if ( spring.collision_rect.left_edge >> Main.TILE_SHIFT == x >> Main.TILE_SHIFT && spring.collision_rect.top_edge >> Main.TILE_SHIFT == y >> Main.TILE_SHIFT)
					{
						spring.Animate();
					}
				}
			}
		}
	}

	private void UpdateRespawns( float deltaTime)
	{
		foreach( PlayerCharacter character in Main.player_character_manager.player_characters)
		{
			if ( character.active && character.IsDisabled())
			{
				respawn_countdown[GetIndex( character)] -= deltaTime;
				if ( respawn_countdown[GetIndex( character)] <= 0f)
				{
					Respawn( character, "respawned");
				}
			}
		}
	}

	/// <summary>
	/// Kills the character, records the death and parks it until its respawn.
	/// </summary>
	private void Die( PlayerCharacter character, string sound)
	{
		character.Kill( sound);
		character.Disable( true);
		Main.score_board.AddDeath( GetIndex( character));
		respawn_countdown[GetIndex( character)] = RESPAWN_SECONDS;
		UpdateCrown();
	}

	private void Respawn( PlayerCharacter character, string how)
	{
		character.Reset();
		character.Disable( false);
		Vector2 spawn_point = game_level.GetSafestSpawnPoint( character);
		character.Spawn( spawn_point);
		Debug.Log( "Gameplay: " + Name( character) + " " + how + " at " + spawn_point.x + "," + spawn_point.y);
	}

	/// <summary>
	/// The character with the best score wears the crown. Nobody does while the lead is shared.
	/// </summary>
	private void UpdateCrown()
	{
		int total = Main.player_character_manager.player_characters.Count;
		int best = Main.score_board.GetScore( 0);
		int leader = 0;
		for ( int i=1; i<total; i++)
		{
			int score = Main.score_board.GetScore( i);
			if ( score > best)
			{
				best = score;
				leader = i;
			}
			else if ( score == best)
			{
				leader = -1;
			}
		}

		for ( int i=0; i<total; i++)
		{
			Main.player_character_manager.GetPlayerByIndex( i).ShowCrown( i == leader);
		}
	}

	/// <summary>
	/// Moves on to the next level from the playlist, or ends the match on the score screen.
	/// </summary>
	private void LevelOver()
	{
		levels_played++;
		if ( levels_played >= LEVELS_PER_MATCH)
		{
			Debug.Log( "Gameplay: match over after " + levels_played + " levels");
			phase = Phase.EXIT;
			state_manager.ChangeState( StateManager.Type.SCORE);
			return;
		}

		string level_name = Main.level_list.GetNextItem();
		Debug.Log( "Gameplay: level change to " + level_name);
		phase = Phase.LOADING;
		game_level.LoadLevel( level_name);
	}

	private bool IsSpring( int x, int y)
	{
		return Main.block_properties.GetProperty( Main.level_data.GetBlockAtPixel( x, y), BlockProperties.Property.SPRING);
	}

	private bool InPlay( PlayerCharacter character)
	{
		return character.active && character.IsDisabled() == false;
	}

	private int GetIndex( PlayerCharacter character)
	{
		return Main.player_character_manager.GetPlayerIndex( character);
	}

	private string Name( PlayerCharacter character)
	{
		string controller = character is PlayerCharacter_AI ? "AI" : character.GetController().name;
		return "P" + ( GetIndex( character) + 1) + " (" + controller + ")";
	}
}
