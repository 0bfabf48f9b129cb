// Plain stand-in for UnityEngine.Mathf and UnityEngine.Random, with Unity's rules (Sign(0) is 1,
// Range ends).
namespace UnityEngine
{
	public struct Mathf
	{
		public static float Abs(float f) { return System.Math.Abs(f); }
		public static float Floor(float f) { return (float)System.Math.Floor(f); }
		public static float Sin(float f) { return (float)System.Math.Sin(f); }
		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }

		/// <summary>
		/// 1 for f >= 0 (including 0 and -0), else -1; unlike System.Math.Sign.
		/// </summary>
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
	}

	public static class Random
	{
		static readonly System.Random rng = new System.Random();

		/// <summary>
		/// min inclusive, max exclusive; min when they are equal; (max, min] when max is smaller.
		/// </summary>
		public static int Range(int min, int max)
		{
			if (min < max) return rng.Next(min, max);
			if (max < min) return rng.Next(max + 1, min + 1);
			return min;
		}

		/// <summary>
		/// Both ends inclusive; min greater than max is allowed.
		/// </summary>
		public static float Range(float min, float max)
		{
			float t = rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);
			return min + (max - min) * t;
		}
	}
}
