using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

// The game keeps its state in statics, so runs must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the README starts it: the player with an input script, in a fresh folder that
/// holds a copy of the shipped data, so settings.conf and mapping files are written there.
/// </summary>
static class GameRun
{
	static readonly string root = Path.GetDirectoryName(Path.GetDirectoryName(SourceFile()));

	static string SourceFile([CallerFilePath] string path = "")
	{
		return path;
	}

	/// <summary>
	/// All working folders of this test run, removed when it ends.
	/// </summary>
	static readonly string folders = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	static GameRun()
	{
		AppDomain.CurrentDomain.ProcessExit += (sender, args) => Directory.Delete(folders, true);
	}

	/// <summary>
	/// A new working folder with the data; settings.conf gets the given lines, if any.
	/// </summary>
	public static string NewFolder(string settings = null)
	{
		string folder = Path.Combine(folders, Guid.NewGuid().ToString("N"));
		foreach (string data in new[] { "Assets", "GamepadLayouts", "FontConvert" })
			Copy(Path.Combine(root, data), Path.Combine(folder, data));
		if (settings != null)
			File.WriteAllText(Path.Combine(folder, "settings.conf"), settings);
		return folder;
	}

	static void Copy(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string file in Directory.GetFiles(from))
			File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
		foreach (string dir in Directory.GetDirectories(from))
			Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
	}

	/// <summary>
	/// Plays the script in the folder and returns the log; the player must end cleanly.
	/// </summary>
	public static string Play(string folder, params string[] script)
	{
		string old_dir = Directory.GetCurrentDirectory();
		TextWriter old_out = Console.Out;
		StringWriter log = new StringWriter();
		Directory.SetCurrentDirectory(folder);
		Console.SetOut(log);
		// A new process would start unpaused; an earlier run in this one may have left it set.
		Main.paused = false;
		int code;
		try
		{
			code = Player.Run(new StringReader(string.Join("\n", script)));
		}
		finally
		{
			Console.SetOut(old_out);
			Directory.SetCurrentDirectory(old_dir);
		}
		Assert.True(code == 0, "player ended with " + code + "\n" + log);
		return log.ToString();
	}

	/// <summary>
	/// A fresh folder, then the script.
	/// </summary>
	public static string Start(string settings, params string[] script)
	{
		return Play(NewFolder(settings), script);
	}

	/// <summary>
	/// Reads a private field of a game object (the game shows it only on screen).
	/// </summary>
	public static T Field<T>(object target, string name)
	{
		FieldInfo field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
		return (T)field.GetValue(target);
	}

	/// <summary>
	/// Frames that take the game from start to the main menu with its popup open.
	/// </summary>
	public const string TO_MENU = "frames 400";
}
