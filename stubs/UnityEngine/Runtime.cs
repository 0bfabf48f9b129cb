// Plain stand-in for UnityEngine's runtime services: Debug, Time, Screen, Application.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Log lines go to standard output.
	/// </summary>
	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogError(object message) { Console.Out.WriteLine("ERROR: " + message); }
	}

	public static class Time
	{
		/// <summary>
		/// Set by the player before each frame.
		/// </summary>
		public static float deltaTime { get; internal set; }
	}

	public static class Screen
	{
		public static int width { get; internal set; } = 1920;
		public static int height { get; internal set; } = 1080;
	}

	public static class Application
	{
		/// <summary>
		/// Set by Quit; the player ends after the frame in which it was set.
		/// </summary>
		internal static bool quit_requested;

		/// <summary>
		/// "Assets" under the working directory, as Unity's project data folder.
		/// </summary>
		public static string dataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "Assets"); } }

		public static void Quit() { quit_requested = true; }
	}
}
