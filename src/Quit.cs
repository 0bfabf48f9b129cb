using UnityEngine;

/// <summary>
/// Last state: saves the settings and asks the application to quit as soon as it is built.
/// </summary>
public class Quit : State
{
	public Quit( StateManager state_manager, State.LoadDone callback) : base( state_manager, callback)
	{
		Debug.Log( "Quit: quitting");
		// Settings save a moment after the last change, so a change just made is saved now.
		Main.settings.Save();
		Application.Quit();
		load_done();
	}

	public override void Update( float deltaTime)
	{
	}

	public override void Render()
	{
	}

	public override void ProcessInput()
	{
	}

	public override void FadeDone()
	{
	}

	public override void Destroy()
	{
	}
}
