/*
 * Starts the game in fresh folders and checks start-up: assets load without errors, the logo shows
 * before the switch to the menu, demo notes pause the menu, settings.conf gets defaults on first
 * run and edits on the next, a global error quits on Escape, and a gameplay test setting skips the
 * logo.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartLoadsAssetsShowsLogoAndFadesIntoMenuWithDemoNotes()
	{
		string folder = GameRun.NewFolder();
		string log = GameRun.Play(folder, GameRun.TO_MENU);
		Assert.Contains("AssetLoader: loaded", log);
		Assert.DoesNotContain("ERROR", log);
		int logo = log.IndexOf("Logo: showing logo");
		// A lower bound of 0 also fails when the logo line is absent, since IndexOf gives -1.
		Assert.InRange(logo, 0, log.IndexOf("LOGO -> MENU"));
		Assert.Contains("MainMenu fade done", log);
		// The demo notes open as a popup that pauses the menu; Return closes it.
		Assert.True(Main.paused);
		GameRun.Play(folder, GameRun.TO_MENU, "press Return", "frames 5");
		Assert.False(Main.paused);
	}

	[Fact]
	public void FirstStartWritesTheOptionDefaultsAndTheNextStartReadsThem()
	{
		string folder = GameRun.NewFolder();
		string file = Path.Combine(folder, "settings.conf");
		GameRun.Play(folder, "frames 5");
		Assert.Equal(new[] { "music = 80", "ai num = Auto", "ai level = normal", "censored = off" }, File.ReadAllLines(file));
		// Edited between starts: the music volume and the options menu take the new value.
		File.WriteAllText(file, File.ReadAllText(file).Replace("music = 80", "music = 30"));
		GameRun.Play(folder, GameRun.TO_MENU, "press Return", "frames 5", "press Escape", "frames 2", "press DownArrow", "frames 1", "press Return", "frames 2");
		// Volume is the setting divided by 100, so 30 gives 0.3, compared to three decimals.
		Assert.Equal(0.3f, GameRun.Field<float>(Main.jukebox, "volume"), 3);
		object options = GameRun.Field<object>(GameRun.Field<object>(Main.state_manager, "state"), "options_menu");
		// Index 1 is the music row, the first item below the heading.
		Assert.Equal("Music <30>", GameRun.Field<string>(GameRun.Field<Text[]>(options, "text_items")[1], "text"));
	}

	[Fact]
	public void GlobalErrorShowsTheMessageAndEscapeQuits()
	{
		GameRun.Start(null, "frames 30");
		Main.GlobalError("no level");
		State error = GameRun.Field<State>(Main.state_manager, "state");
		Assert.IsType<ErrorScreen>(error);
		Assert.Equal("Error: no level", GameRun.Field<string>(GameRun.Field<Text>(error, "message"), "text"));
		// Input is processed once, then 60 updates of 1/60 s give the error screen one second to
		// move to Quit.
		Input.PressKey(KeyCode.Escape);
		Main.state_manager.ProcessInput();
		for (int i = 0; i < 60; i++)
			Main.state_manager.Update(1f / 60f);
		Assert.IsType<Quit>(GameRun.Field<State>(Main.state_manager, "state"));
		Assert.True(Application.quit_requested);
	}

	[Fact]
	public void GameplayTestMenuStartsStraightInTheMenu()
	{
		string log = GameRun.Start("gameplay test = Menu\n", "frames 30");
		Assert.DoesNotContain("Logo: showing logo", log);
		Assert.Contains("MainMenu fade done", log);
		// The demo notes popup still opens when the logo is skipped.
		Assert.True(GameRun.Field<Text>(GameRun.Field<object>(Main.state_manager, "state"), "popup").visible);
	}
}
