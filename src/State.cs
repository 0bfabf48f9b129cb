using System;
using UnityEngine;


/**
 * The MainMenu, Gameplay and Score screens all inherit from this.
 */
public abstract class State
{
	/// <summary>
	/// Invoked by a state once its assets are ready.
	/// </summary>
	public delegate void LoadDone();
	public delegate void StateChange( StateManager.Type type);

	protected StateManager state_manager;
	protected LoadDone load_done;


	/**
	 * Print the Texts to the buffers to be rendered later.
	 */
	public abstract void Update( float deltaTime);


	/**
	 * Render the Images and Texts that need setting before End().
	 */
	public abstract void Render();


	/**
	 * Clean up. Called by StateManager.ChangeState().
	 */
	public abstract void Destroy();


	public abstract void ProcessInput();


	/**
	 * Called after the fade up animation is complete.
	 */
	public abstract void FadeDone();


	/// <summary>
	/// Each subclass must call load_done once when loading finishes.
	/// </summary>
	public State( StateManager state_manager, LoadDone callback)
	{
		this.state_manager = state_manager;
		load_done = callback;
	}
}
