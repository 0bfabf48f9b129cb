/*
 * Shows the final scores over a black full-screen background, with a pause menu that can restart
 * gameplay, resume, or return to the main menu. Nothing loads asynchronously, so the constructor
 * reports loading done at once.
 */
using System;
using UnityEngine;


public class Score : State
{
	private Bitmap background;
	private Menu menu;

	public Score( StateManager state_manager, State.LoadDone callback) : base( state_manager, callback)
	{
		background = new Bitmap( Main.pixel_material, null, true);
		background.SetSize( Main.SCREEN_PX_WIDTH, Main.SCREEN_PX_HEIGHT);
		background.SetLayer( Main.BACKGROUND_LAYER);
		background.SetColour( 0f, 0f, 0f);

		load_done();

		SettingsDatabase menu_settings = new SettingsDatabase( Main.global_assets.Get<TextAsset>("menu text"));
		menu = new Menu( menu_settings.GetSettings( "scores"), OptionChosen);

		Main.score_board.UpdateScoreboard();

        Main.jukebox.PlaySong("Assets/Music/Score.wav");
		Debug.Log( Main.score_board.ToString());
    }


	public override void Destroy()
	{
		// Scores are reset whenever this screen is left, so both restarting and going back to the
		// menu begin from zero.
		Main.score_board.ResetAllScores();

		background.Destroy();
		menu.Destroy();
	}

	public override void Update( float deltaTime)
	{
	}


	public override void FadeDone()
	{
	}


	public override void Render()
	{
		background.Render();

		if ( Main.paused)
		{
			menu.Render();
		}

		Main.score_board.RenderFinalScores();
	}


	public override void ProcessInput()
	{
		if ( Main.paused)
		{
			menu.ProcessInput();
			return;
		}

		if ( Main.controlpad_manager.GetMenuPressed() != null || Input.GetKeyDown( KeyCode.Escape))
		{
			Main.paused = true;
			menu.SetControlPad( Main.controlpad_manager.GetMenuPressed());
			return;
		}
	}

	/// <summary>
	/// Every choice unpauses; an empty id is handled the same as "resume".
	/// </summary>
	private void OptionChosen( string option_id)
	{
		Debug.Log( "Option chosen: " + option_id);

		switch( option_id)
		{
			case "restart":
				Main.paused = false;
				state_manager.ChangeState( StateManager.Type.GAMEPLAY);
				break;
			case "resume":
			case "":
				Main.paused = false;
				break;
			case "menu":
				Main.paused = false;
				state_manager.ChangeState( StateManager.Type.MENU);
				break;
		}
	}
}
