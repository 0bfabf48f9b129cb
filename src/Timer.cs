/*
 * Counts elapsed seconds toward a duration as its owner feeds frame times into Update, either once
 * or repeating. JustExpired reports expiry only for the one Update call in which it happened, so
 * it must be checked right after Update each frame. Expired stays true until Restart.
 */
using UnityEngine;

public class Timer
{

	private float duration = 0;
	private float counter = 0;
	private bool counting = true;
	private bool repeat = false;
	private bool expired = false;
	private bool just_expired = false;

	public Timer(float seconds = 0, bool repeating = false)
	{
		repeat = repeating;
		duration = seconds;

		// A zero-length timer starts stopped.
		if (seconds == 0)
		{
			Stop();
		}
	}

	public void Update(float deltaTime)
	{
		// Cleared on every call so the expiry flag lasts a single tick.
		just_expired = false;

		if (!counting || expired)
			return;

		if (counter < duration)
		{
			counter += deltaTime;
		}

		if (counter >= duration)
		{
			just_expired = true;
			if (!repeat)
			{
				expired = true;
				counter = duration;
				counting = false;
			}
			else
			{
				// Carries the overshoot into the next period: duration 1, counter 0.9 plus 0.3
				// gives 1.2, fires, then continues from 0.2; a frame spanning several periods
				// still fires once.
				this.counter -= this.duration;
			}
		}
	}

	public void Restart(float seconds = 0)
	{
		// Zero or negative keeps the previous duration.
		if (seconds > 0)
		{
			this.duration = seconds;
		}

		this.counter = 0;
		this.expired = false;
		this.counting = true;
	}

	public bool JustExpired()
	{
		return this.just_expired;
	}

	public bool Expired()
	{
		return this.expired;
	}

	public bool Running()
	{
		return this.counting;
	}

	public void Stop()
	{
		this.counting = false;
	}

	public void Start()
	{
		this.counting = true;
	}

	/// <summary>
	/// Counter goes back to 0 but stays stopped until Start.
	/// </summary>
	public void Reset()
	{
		Restart();
		Stop();
	}

	public float GetTime()
	{
		return this.counter;
	}

	public float GetPercentage()
	{
		return this.counter / this.duration;
	}

	public float GetTotal()
    {
		return this.duration;
    }

}
