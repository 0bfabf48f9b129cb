/*
 * Builds two Text objects in the constructor, the error message and a hint line below it, and
 * reports loading done at once. After that it only renders them and polls Escape in ProcessInput;
 * Destroy frees both.
 */
using UnityEngine;

/// <summary>
/// Shows Main.error_message (set by Main.GlobalError) in the middle of the screen. Escape quits.
/// </summary>
public class ErrorScreen : State
{
	private Text message;
	private Text hint;

	public ErrorScreen( StateManager state_manager, State.LoadDone callback) : base( state_manager, callback)
	{
		Debug.Log( "ErrorScreen: " + Main.error_message);

		message = new Text( Main.fonts["small"], 240, 136);
		message.SetAlign( Text.Align.CENTER, Text.VAlign.CENTER);
		message.SetWrap( 400);
		message.SetLayer( Main.MENU_LAYER);
		message.SetText( Main.error_message);

		// The hint line is the "hint" key of the "error" section of the "menu text" asset, so
		// global_assets must already hold that asset.
		SettingsDatabase menu_settings = new SettingsDatabase( Main.global_assets.Get<TextAsset>( "menu text"));
		hint = new Text( Main.fonts["small"], 240, 250);
		hint.SetAlign( Text.Align.CENTER, Text.VAlign.TOP);
		hint.SetLayer( Main.MENU_LAYER);
		hint.SetText( menu_settings.Get( "error", "hint"));

		// Nothing loads asynchronously.
		load_done();
	}

	/// <summary>
	/// Nothing animates here; the screen only waits for Escape.
	/// </summary>
	public override void Update( float deltaTime)
	{
	}

	public override void Render()
	{
		message.Render();
		hint.Render();
	}

	public override void ProcessInput()
	{
		if ( Input.GetKeyDown( KeyCode.Escape))
		{
			state_manager.ChangeState( StateManager.Type.QUIT);
		}
	}

	public override void FadeDone()
	{
	}

	public override void Destroy()
	{
		message.Destroy();
		hint.Destroy();
	}
}
