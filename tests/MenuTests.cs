using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The main menu level and its pause menu, played through the player with input scripts.
/// Menu level rows (Assets/levels/Menu/level.txt): the ground from row 12; a low platform on row 10
/// over columns 5-8 with the animal tiles under it; the long platform on row 8 from column 9, with
/// the colour tiles above it on row 7 (columns 11-18, grey to green).
/// </summary>
public class MenuTests
{
	const int GROUND = 12 * 16 - 1, LOW_PLATFORM = 10 * 16 - 1;

	/// <summary>
	/// The menu level once the demo notes are closed.
	/// </summary>
	static readonly string[] PLAY = { GameRun.TO_MENU, "press Return", "frames 5" };

	/// <summary>
	/// An arrow key joins a player at x 153, who lands and walks left under the low platform.
	/// </summary>
	static readonly string[] WALK = { "press RightArrow", "frames 60", "down LeftArrow", "frames 30", "up LeftArrow", "frames 30" };

	static readonly string[] JUMP = { "down UpArrow", "frames 30", "up UpArrow", "frames 30" };

	/// <summary>
	/// From the low platform a running jump lands on the long platform, on the brown tile
	/// (colour 1).
	/// </summary>
	static readonly string[] TO_BROWN = { "down RightArrow", "frames 15", "down UpArrow", "frames 40", "up UpArrow", "frames 20", "up RightArrow", "frames 60" };

	static string[] Script(params string[][] parts)
	{
		List<string> script = new List<string>();
		foreach (string[] part in parts)
			script.AddRange(part);
		return script.ToArray();
	}

	/// <summary>
	/// Opens the pause menu and chooses its item n (1 is the first below the heading), then
	/// takes the steps.
	/// </summary>
	static string[] Choose(int item, params string[] steps)
	{
		List<string> script = new List<string>(PLAY) { "press Escape", "frames 2" };
		for (int i = 1; i < item; i++)
			script.AddRange(new[] { "press DownArrow", "frames 1" });
		script.AddRange(new[] { "press Return", "frames 2" });
		script.AddRange(steps);
		return script.ToArray();
	}

	static object MainMenuState()
	{
		return GameRun.Field<object>(Main.state_manager, "state");
	}

	static PlayerCharacter Character(int i)
	{
		return Main.player_character_manager.player_characters[i];
	}

	static string Label(object menu, int item)
	{
		return GameRun.Field<string>(GameRun.Field<Text[]>(menu, "text_items")[item], "text");
	}

	[Fact]
	public void ArrowKeyJoinsAPlayerWhoWalksJumpsAndDropsThroughAPlatform()
	{
		string folder = GameRun.NewFolder();
		GameRun.Play(folder, Script(PLAY, WALK));
		Assert.Equal("Keyboard (Arrows)", Character(0).GetController().name);
		Assert.True(Character(0).GetX() < 144, "walked left under the low platform");
		Assert.Equal(GROUND, Character(0).GetY());
		// Jumping goes up through the platform and lands on it; Down drops back through it.
		GameRun.Play(folder, Script(PLAY, WALK, JUMP));
		Assert.Equal(LOW_PLATFORM, Character(0).GetY());
		GameRun.Play(folder, Script(PLAY, WALK, JUMP, new[] { "press DownArrow", "frames 40" }));
		Assert.Equal(GROUND, Character(0).GetY());
		Assert.Equal(PlayerCharacter.Movement.GROUND, Character(0).GetMoveMode());
	}

	[Fact]
	public void WsadAndTheMouseJoinFurtherPlayersWithColoursOfTheirOwn()
	{
		GameRun.Start(null, Script(PLAY, new[] { "press RightArrow", "frames 30", "press D", "frames 30", "mouse down left", "frames 2", "mouse up left", "frames 30" }));
		List<PlayerCharacter> players = Main.player_character_manager.player_characters;
		Assert.Equal(new[] { "Keyboard (Arrows)", "Keyboard (WSAD)", "Mouse" }, players.ConvertAll(p => p.GetController().name));
		Assert.Equal(new[] { 0, 1, 2 }, players.ConvertAll(p => p.colour));
	}

	[Fact]
	public void ColourTileChangesAColourAndTradesItWithThePlayerWhoHasIt()
	{
		string folder = GameRun.NewFolder();
		GameRun.Play(folder, Script(PLAY, WALK, JUMP, TO_BROWN));
		Assert.Equal(BlockProperties.Type.COLOUR_BROWN, Character(0).GetCenterBlock());
		Assert.Equal(1, Character(0).colour);
		// A WSAD player who joined second holds colour 1, so the two trade.
		GameRun.Play(folder, Script(PLAY, new[] { "press RightArrow", "frames 30", "press D", "frames 30" }, WALK, JUMP, TO_BROWN));
		Assert.Equal(1, Character(0).colour);
		Assert.Equal(0, Character(1).colour);
	}

	[Fact]
	public void PauseMenuPopupsOpenCentredOnTheScreenAndEscapeClosesThem()
	{
		string folder = GameRun.NewFolder();
		// Demo notes is centred; whats new is left-aligned, so shifted by half its width.
		string[] titles = { "DEMO NOTES", "WHATS NEW" };
		for (int i = 0; i < titles.Length; i++)
		{
			GameRun.Play(folder, Choose(5 + i));
			Text popup = GameRun.Field<Text>(MainMenuState(), "popup");
			Assert.True(popup.visible, titles[i]);
			Assert.StartsWith(titles[i], GameRun.Field<string>(popup, "text"));
			CollisionRect box = GameRun.Field<CollisionRect>(popup, "bounding_box");
			Assert.Equal(240, (box.left_edge + box.right_edge) / 2);
		}
		// Escape closes only the popup: the pause menu stays.
		GameRun.Play(folder, Choose(4, "press Escape", "frames 2"));
		Assert.False(GameRun.Field<Text>(MainMenuState(), "popup").visible);
		Assert.True(Main.paused);
	}

	[Fact]
	public void OptionsMenuChangesValuesWithTheArrowKeysAndSavesThem()
	{
		string folder = GameRun.NewFolder("; kept as written\nmusic = 80\nai num = Auto\n");
		// Right steps music up; Left from ai num's first value wraps to its last.
		GameRun.Play(folder, Choose(2, "press RightArrow", "frames 1", "press DownArrow", "frames 1", "press LeftArrow", "frames 150"));
		Assert.Equal("AI players <7>", Label(GameRun.Field<object>(MainMenuState(), "options_menu"), 2));
		Assert.Equal(new[] { "; kept as written", "music = 90", "ai num = 7" }, File.ReadAllLines(Path.Combine(folder, "settings.conf")));
	}

	[Fact]
	public void OptionChangedJustBeforeQuittingIsSaved()
	{
		string folder = GameRun.NewFolder();
		// Up from the first item wraps to the last, Quit.
		string log = GameRun.Play(folder, Choose(2, "press RightArrow", "frames 1", "press Escape", "frames 1", "press UpArrow", "frames 1", "press UpArrow", "frames 1", "press Return", "frames 100"));
		Assert.Contains("Main menu chosen: quit", log);
		Assert.True(Application.quit_requested);
		Assert.Contains("music = 90", File.ReadAllLines(Path.Combine(folder, "settings.conf")));
	}

	[Fact]
	public void LevelSelectPicksALevelAndCancels()
	{
		// The level list is shuffled; one seed gives both runs the same first level, which is not
		// the second item of the list.
		FieldInfo rng = typeof(Playlist).GetField("rng", BindingFlags.NonPublic | BindingFlags.Static);
		string folder = GameRun.NewFolder();
		rng.SetValue(null, new System.Random(1));
		string log = GameRun.Play(folder, Choose(3, "press Escape", "frames 2"));
		Assert.Contains("level select cancelled", log);
		Assert.False(GameRun.Field<bool>(MainMenuState(), "choosing_level"));
		Assert.True(Main.paused);
		string first = Main.level_list.GetCurrentItem();
		rng.SetValue(null, new System.Random(1));
		GameRun.Play(folder, Choose(3, "press DownArrow", "frames 1", "press Return", "frames 2"));
		Menu levels = GameRun.Field<Menu>(GameRun.Field<LevelSelect>(MainMenuState(), "level_select"), "menu");
		Assert.Equal(GameRun.Field<string[]>(levels, "item_ids")[2], Main.level_list.GetCurrentItem());
		Assert.NotEqual(first, Main.level_list.GetCurrentItem());
		Assert.False(GameRun.Field<bool>(MainMenuState(), "choosing_level"));
	}
}
