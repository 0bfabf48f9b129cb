using UnityEngine;

/// <summary>
/// Last state: asks the application to quit as soon as it is built.
/// </summary>
public class Quit : State
{
	public Quit( StateManager state_manager, State.LoadDone callback) : base( state_manager, callback)
	{
		Debug.Log( "Quit: quitting");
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
