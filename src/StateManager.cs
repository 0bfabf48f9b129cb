using UnityEngine;

/// <summary>
/// Owns the current screen (a State) and the fade between screens. ChangeState fades out, swaps
/// the state and fades back in once the new state has called its LoadDone; ChangeStateImmediate
/// swaps with no fade. Either way the new state's FadeDone runs once it is loaded and shown.
/// </summary>
public class StateManager
{
	public enum Type
	{
		LOGO,
		MENU,
		GAMEPLAY,
		SCORE,
		ERROR,
		QUIT,
	}

	/// <summary>
	/// Input only reaches the state while RUNNING; the other phases are the steps of a change.
	/// </summary>
	private enum Phase
	{
		RUNNING,
		FADING_OUT,
		LOADING,
		FADING_IN,
	}

	private const float FADE_SECONDS = 0.5f;

	private State state;
	private Type type;
	private Type next_type;
	private Phase phase;
	private Fade fade;
	private bool fade_in;
	private bool loaded;
	/// <summary>
	/// Counts the states built, so a LoadDone from a state already replaced is ignored.
	/// </summary>
	private int builds;

	public StateManager( Type initial)
	{
		fade = new Fade( FADE_SECONDS);
		// The first state fades in from black.
		fade.Black();
		Build( initial, true);
	}

	public void ChangeState( Type new_type)
	{
		// A change already fading out or loading keeps its target.
		if ( phase == Phase.FADING_OUT || phase == Phase.LOADING)
		{
			Debug.Log( "StateManager: change to " + new_type + " ignored, already changing to " + next_type);
			return;
		}

		next_type = new_type;
		phase = Phase.FADING_OUT;
		fade.Out( FadeOutDone);
	}

	public void ChangeStateImmediate( Type new_type)
	{
		fade.Reset();
		Build( new_type, false);
	}

	private void FadeOutDone()
	{
		// A ChangeStateImmediate during the fade has already swapped the state.
		if ( phase == Phase.FADING_OUT)
		{
			Build( next_type, true);
		}
	}

	private void Build( Type new_type, bool with_fade)
	{
		Debug.Log( "StateManager: " + ( state == null ? "start" : type.ToString()) + " -> " + new_type);

		if ( state != null)
		{
			state.Destroy();
			state = null;
		}

		type = new_type;
		next_type = new_type;
		fade_in = with_fade;
		loaded = false;
		phase = Phase.LOADING;

		int build = ++builds;
		State.LoadDone callback = () => StateLoaded( build);

		switch ( new_type)
		{
			case Type.LOGO:
				state = new Logo( this, callback);
				break;
			case Type.MENU:
				state = new MainMenu( this, callback);
				break;
			case Type.GAMEPLAY:
				state = new Gameplay( this, callback);
				break;
			case Type.SCORE:
				state = new Score( this, callback);
				break;
			case Type.ERROR:
				state = new ErrorScreen( this, callback);
				break;
			case Type.QUIT:
				state = new Quit( this, callback);
				break;
		}

		// A state that loads nothing reports from inside its constructor, before it is stored.
		if ( loaded)
		{
			Begin();
		}
	}

	private void StateLoaded( int build)
	{
		if ( build != builds || loaded)
		{
			return;
		}

		loaded = true;
		if ( state != null)
		{
			Begin();
		}
	}

	private void Begin()
	{
		Debug.Log( "StateManager: " + type + " loaded");
		if ( fade_in)
		{
			phase = Phase.FADING_IN;
			fade.In( FadeInDone);
		}
		else
		{
			phase = Phase.RUNNING;
			state.FadeDone();
		}
	}

	private void FadeInDone()
	{
		if ( phase == Phase.FADING_IN)
		{
			phase = Phase.RUNNING;
			state.FadeDone();
		}
	}

	public void Update( float deltaTime)
	{
		fade.Update( deltaTime);
		state.Update( deltaTime);
	}

	public void Render()
	{
		state.Render();
		fade.Render();
	}

	public void ProcessInput()
	{
		if ( phase == Phase.RUNNING)
		{
			state.ProcessInput();
		}
	}
}
