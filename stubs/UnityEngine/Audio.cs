// Plain stand-in for UnityEngine audio: AudioClip and AudioSource. No sound device: sources keep what they are given and play nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Clip facts read from a WAV header; no sample data is kept.</summary>
	public sealed class AudioClip : Object
	{
		public int channels { get; internal set; }
		public int frequency { get; internal set; }
		/// <summary>Sample frames per channel.</summary>
		public int samples { get; internal set; }
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0; } }
	}

	public sealed class AudioSource : Behaviour
	{
		float volume_value = 1;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float pitch { get; set; } = 1;
		/// <summary>Clamped to 0..1, as Unity does.</summary>
		public float volume { get { return volume_value; } set { volume_value = value < 0 ? 0 : value > 1 ? 1 : value; } }
		/// <summary>True between Play and Stop (nothing ends a clip here).</summary>
		public bool isPlaying { get; private set; }

		/// <summary>One-shots started since the last Stop, in order; they overlap and Play does not cut them.</summary>
		internal readonly List<AudioClip> one_shots = new List<AudioClip>();

		public void Play() { isPlaying = clip != null; }

		/// <summary>Stops the clip and the one-shots.</summary>
		public void Stop()
		{
			isPlaying = false;
			one_shots.Clear();
		}

		public void PlayOneShot(AudioClip clip) { one_shots.Add(clip); }
	}
}
