using UnityEngine;

/// <summary>
/// The game's title on the main menu. INTRO drops it in from above the screen with a boing as it
/// lands, OUTRO lifts it back out of sight.
/// </summary>
public class Title
{
	public enum State
	{
		HIDDEN,
		INTRO,
		SHOWN,
		OUTRO,
	}

	private const int REST_Y = 8;
	private const float INTRO_SECONDS = 0.6f;
	private const float OUTRO_SECONDS = 0.4f;

	private BitmapPx title;
	private Tween tween;
	private State state = State.HIDDEN;
	private int start_y;
	private int end_y;

	public Title( Texture tex)
	{
		title = new BitmapPx( tex, BitmapPx.Align.TOPLEFT);
		title.SetLayer( Main.GAME_GUI);
		tween = new Tween();
		SetY( Main.TOP_EDGE_PX);
	}

	public void ChangeState( State new_state)
	{
		state = new_state;
		switch ( state)
		{
			case State.INTRO:
				// Starts above the top edge so the whole title is out of sight.
				start_y = Main.TOP_EDGE_PX - title.GetHeight();
				end_y = REST_Y;
				tween.Start( 0, 1, INTRO_SECONDS);
				break;
			case State.OUTRO:
				start_y = title.GetPos().y;
				end_y = Main.TOP_EDGE_PX - title.GetHeight();
				tween.Start( 0, 1, OUTRO_SECONDS);
				break;
		}
	}

	public void Update( float deltaTime)
	{
		if ( state != State.INTRO && state != State.OUTRO)
		{
			return;
		}

		float t = tween.Update( deltaTime);
		// Squared time: the title speeds up as it falls in, and eases off as it rises out.
		t = ( state == State.INTRO) ? t * t : 1 - ( 1 - t) * ( 1 - t);
		SetY( start_y + (int)( ( end_y - start_y) * t));

		if ( tween.Done())
		{
			if ( state == State.INTRO)
			{
				Main.jukebox.PlaySound( "title_boing");
				state = State.SHOWN;
			}
			else
			{
				state = State.HIDDEN;
			}
		}
	}

	private void SetY( int y)
	{
		title.SetPos( ( Main.SCREEN_PX_WIDTH - title.GetWidth()) / 2, y);
	}

	public void Render()
	{
		if ( state != State.HIDDEN)
		{
			title.Render();
		}
	}

	public void Destroy()
	{
		title.Destroy();
	}
}
