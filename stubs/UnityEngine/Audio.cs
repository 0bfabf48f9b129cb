// Plain stand-in for UnityEngine audio: AudioClip and AudioSource. No sound device: sources keep
// what they are given and play nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A clip is only its name; no sample data is kept.
	/// </summary>
	public sealed class AudioClip : Object
	{
	}

	public sealed class AudioSource : Behaviour
	{
		float volume_value = 1;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float pitch { get; set; } = 1;
		/// <summary>
		/// Clamped to 0..1, as Unity does.
		/// </summary>
		public float volume { get { return volume_value; } set { volume_value = value < 0 ? 0 : value > 1 ? 1 : value; } }

		/// <summary>
		/// One-shots started since the last Stop, in order; they overlap and Play does not cut
		/// them.
		/// </summary>
		internal readonly List<AudioClip> one_shots = new List<AudioClip>();

		public void Play() { }

		/// <summary>
		/// Stops the one-shots.
		/// </summary>
		public void Stop() { one_shots.Clear(); }

		public void PlayOneShot(AudioClip clip) { one_shots.Add(clip); }
	}
}
