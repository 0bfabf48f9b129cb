/// <summary>
/// Plays named animations from an Anims set on a sprite, at a fixed number of frames per second.
/// Play loops; PlayOnce plays to the end and then loops another animation.
/// </summary>
public class Animator
{
	Sprite target;
	Anims anims;
	float frame_time;
	TileUVs[] frames;
	int cur_frame;
	float time;
	bool playing;
	string then_play;

	public Animator(Sprite target, Anims anims, int fps = 10)
	{
		this.target = target;
		this.anims = anims;
		frame_time = 1f / fps;
		// Until something plays, the sprite shows the first frame of the default animation
		// rather than its whole texture.
		target.SetFrame(anims.GetDefault()[0]);
	}

	/// <summary>
	/// Starts the animation from its first frame, even if it is already playing.
	/// </summary>
	public void Play(string name)
	{
		frames = anims.GetAnim(name);
		cur_frame = 0;
		time = 0;
		then_play = null;
		playing = true;
		target.SetFrame(frames[0]);
	}

	public void PlayOnce(string name, string then_play)
	{
		Play(name);
		this.then_play = then_play;
	}

	/// <summary>
	/// Holds the current frame; the caller may then set frames on the sprite directly.
	/// </summary>
	public void Stop()
	{
		playing = false;
	}

	public void Update(float deltaTime)
	{
		if (!playing)
			return;
		time += deltaTime;
		int shown = cur_frame;
		while (time >= frame_time)
		{
			time -= frame_time;
			cur_frame++;
			if (cur_frame >= frames.Length)
			{
				if (then_play != null)
				{
					Play(then_play);
					return;
				}
				cur_frame = 0;
			}
		}
		if (cur_frame != shown)
			target.SetFrame(frames[cur_frame]);
	}
}
