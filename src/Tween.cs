/*
 * Moves a value linearly from start to end over duration seconds as Update is fed frame times,
 * returning the current value on each call. Start sets new endpoints and restarts; Restart replays
 * the same ones.
 */
using UnityEngine;

public class Tween
{
	private float duration = 0;
	private float start = 0;
	private float end = 0;
	private float current = 0;
	
	private float counter = 0;
	private bool done = false;

	private float percentage = 0;

	private float diff;

	public Tween(float p_start = 0, float p_end = 1, float p_duration = 1)
	{
		Start(p_start, p_end, p_duration);
	}
	
	public float Update(float deltaTime)
	{
		if(done)
			return current;
		
		if (counter < duration)
			counter += deltaTime;
		
		// Can exceed 1 on the last frame when deltaTime overshoots; current is still snapped to
		// end below.
		percentage = counter/duration;
		
		if (counter >= duration)
		{
			current = end;
			done = true;
		}
		else
		{
			// From 0 to 10 over 2 seconds, 0.5 seconds in gives 0 + 10 * 0.25 = 2.5.
			current = start + (diff * percentage);
		}

		return current;
	}

	public bool Done()
	{
		return done;
	}

	public void Restart()
	{
		counter = 0;
		done = false;
		current = start;
	}

	public void Start(float p_start = 0, float p_end = 1, float p_duration = 1)
    {
		start = p_start;
        end = p_end;
        duration = p_duration;

        diff = end - start;

		Restart();
    }

	public void Stop()
	{
		// Freezes current where it is, and Update keeps returning it until Restart or Start.
		done = true;
	}

	public float GetPercentage()
	{
		return percentage;
	}
}
