using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// TileBoard whose animated tiles cycle through frame sets: runs of tile ids shown one after
/// another. Start finds every cell holding a tile of a set; Update then retiles those cells as the
/// set advances. A cell placed with a later frame of its set stays that many frames ahead.
/// </summary>
public class AnimatedTileBoard : TileBoard
{
	/// <summary>
	/// Each frame is held for a random time in first_min..first_max (the first frame) or
	/// other_min..other_max (the rest); equal bounds give a fixed time.
	/// </summary>
	class FrameSet
	{
		public int[] frames;
		public float first_min, first_max, other_min, other_max;
		public int cur_frame;
		public float time_left;
		public List<Vector2Int> cells = new List<Vector2Int>();
		public List<int> phases = new List<int>();

		public float Hold(int frame)
		{
			return frame == 0 ? Random.Range(first_min, first_max) : Random.Range(other_min, other_max);
		}
	}

	List<FrameSet> frame_sets = new List<FrameSet>();

	public AnimatedTileBoard(Material material, int tiles_x, int tiles_y) : base(material, tiles_x, tiles_y) { }

	/// <summary>
	/// Every frame is held for the same time.
	/// </summary>
	public void AddFixedRate(int[] frames, float seconds)
	{
		Add(frames, seconds, seconds, seconds, seconds);
	}

	/// <summary>
	/// Every frame is held for a new random time between min and max seconds.
	/// </summary>
	public void AddRandomRate(int[] frames, float min, float max)
	{
		Add(frames, min, max, min, max);
	}

	/// <summary>
	/// Rests on the first frame for a random time up to max_rest seconds (at least twitch_time),
	/// then flicks through the others for twitch_time each.
	/// </summary>
	public void AddTwitch(int[] frames, float twitch_time, float max_rest)
	{
		Add(frames, twitch_time, max_rest, twitch_time, twitch_time);
	}

	void Add(int[] frames, float first_min, float first_max, float other_min, float other_max)
	{
		FrameSet set = new FrameSet();
		set.frames = frames;
		set.first_min = first_min;
		set.first_max = first_max;
		set.other_min = other_min;
		set.other_max = other_max;
		frame_sets.Add(set);
	}

	/// <summary>
	/// Call after the tiles and frame sets are in place; a cell belongs to the first set holding
	/// its tile.
	/// </summary>
	public void Start()
	{
		foreach (FrameSet set in frame_sets)
		{
			set.cells.Clear();
			set.phases.Clear();
			set.cur_frame = 0;
			set.time_left = set.Hold(0);
		}
		for (int y = 0; y < tiles_y; y++)
		{
			for (int x = 0; x < tiles_x; x++)
			{
				int tile = GetTile(x, y);
				foreach (FrameSet set in frame_sets)
				{
					int phase = System.Array.IndexOf(set.frames, tile);
					if (phase >= 0)
					{
						set.cells.Add(new Vector2Int(x, y));
						set.phases.Add(phase);
						break;
					}
				}
			}
		}
	}

	public void Update(float deltaTime)
	{
		foreach (FrameSet set in frame_sets)
		{
			set.time_left -= deltaTime;
			if (set.time_left > 0)
				continue;
			while (set.time_left <= 0)
			{
				set.cur_frame = (set.cur_frame + 1) % set.frames.Length;
				set.time_left += set.Hold(set.cur_frame);
			}
			for (int i = 0; i < set.cells.Count; i++)
			{
				int frame = (set.cur_frame + set.phases[i]) % set.frames.Length;
				SetTile(set.cells[i].x, set.cells[i].y, set.frames[frame]);
			}
		}
	}

	/// <summary>
	/// Clears the tiles and forgets the frame sets, ready for the next level.
	/// </summary>
	public new void Reset()
	{
		base.Reset();
		frame_sets.Clear();
	}
}
