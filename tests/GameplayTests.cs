using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameplayTests
{
	/// <summary>
	/// A straight start on Meadow: P1 (arrows) joins on the high left platform, then P2 (WSAD) on
	/// the ground at the right.
	/// </summary>
	static readonly string[] JOIN = { "frames 120", "press DownArrow", "frames 60", "press S", "frames 60" };

	/// <summary>
	/// P1 drops to the lower platform and walks off its end into the death pit.
	/// </summary>
	static readonly string[] INTO_PIT = { "press DownArrow", "frames 60", "down RightArrow", "frames 70", "up RightArrow", "frames 24" };

	static string Meadow(params string[] script)
	{
		return GameRun.Play(GameRun.NewFolder("gameplay test = Meadow\n"), JOIN.Concat(script).ToArray());
	}

	static PlayerCharacter P(int index)
	{
		return Main.player_character_manager.player_characters[index];
	}

	/// <summary>
	/// Runs the match on from where the script left it, without input.
	/// </summary>
	static void Step(int frames)
	{
		for (int i = 0; i < frames; i++)
			Main.state_manager.Update(1f / 60f);
	}

	/// <summary>
	/// Puts the character's feet at x, y.
	/// </summary>
	static void Place(PlayerCharacter character, int x, int y)
	{
		character.Spawn(new Vector2(x - 8, y - 15));
	}

	static int Score(int index)
	{
		return Main.score_board.GetScore(index);
	}

	[Fact]
	public void TwoPlayersAndAnAutoComputerPlayerGoThroughThePortalIntoAMatch()
	{
		string log = GameRun.Play(GameRun.NewFolder("ai num = Auto\n"), GameRun.TO_MENU, "press Return", "frames 30", "press DownArrow", "frames 10", "press S", "frames 30",
			"down RightArrow", "down D", "frames 150", "up RightArrow", "up D", "frames 1300");
		Assert.Contains("MENU -> GAMEPLAY", log);
		Assert.Contains("Gameplay: level loaded: " + Main.level_list.GetCurrentItem(), log);
		Assert.Contains("P1 (Keyboard (Arrows)) spawned", log);
		Assert.Contains("P2 (Keyboard (WSAD)) spawned", log);
		Assert.Contains("P3 (AI) spawned", log);
		Assert.Equal(3, Main.player_character_manager.player_characters.Count);
		Assert.Equal(PlayerCharacter_AI.Mode.GAME, ((PlayerCharacter_AI)P(2)).GetMode());
		// Players from the portal get the level's splash for its water.
		Assert.NotNull(GameRun.Field<object>(P(0), "splash"));
		Assert.NotNull(PlayerCharacter_AI.ai_maps);
	}

	[Fact]
	public void GameplayTestStartsOnTheNamedTileOrBitmapLevelWherePlayersJoin()
	{
		foreach (string level in new[] { "Meadow", "Cliffs" })
		{
			string log = GameRun.Play(GameRun.NewFolder("gameplay test = " + level + "\n"), "frames 120", "press DownArrow", "frames 120");
			Assert.Contains("LOGO -> GAMEPLAY", log);
			Assert.Contains("Gameplay: level loaded: " + level, log);
			Assert.Contains("P1 (Keyboard (Arrows)) joined", log);
			// The joined player lands on the level and is listed for the score screen.
			Assert.Equal(PlayerCharacter.Movement.GROUND, P(0).GetMoveMode());
			Assert.Contains("Player 1", Main.score_board.ToString());
		}

		// Meadow saved with Windows line endings, a blank and a spaces-only line between rows and a
		// short row, over a tileset cut off mid-tile, played where a comma is the decimal point.
		string folder = GameRun.NewFolder("gameplay test = Meadow\n");
		string[] rows = File.ReadAllLines(Path.Combine(folder, "Assets/levels/Meadow/level.txt"));
		rows[1] = "0,0,0";
		File.WriteAllText(Path.Combine(folder, "Assets/levels/Meadow/level.txt"), string.Join("\r\n", rows.Take(5).Concat(new[] { "", "   " }).Concat(rows.Skip(5))));
		File.Copy(Path.Combine(folder, "Assets/animal_bunny.png"), Path.Combine(folder, "Assets/themes/forest/tileset.png"), true);
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			string odd = GameRun.Play(folder, "frames 120", "press DownArrow", "frames 120");
			Assert.Contains("Looking for springs, width 30, height 17", odd);
			Assert.Equal(PlayerCharacter.Movement.GROUND, P(0).GetMoveMode());
			GameLevel level = GameRun.Field<GameLevel>(GameRun.Field<State>(Main.state_manager, "state"), "game_level");
			Assert.Equal(new Vector2(0.5f, 0f), GameRun.Field<Vector2[]>(GameRun.Field<ParallaxBitmap>(level, "parallax_bitmap"), "movement")[0]);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void EnteringWaterSplashesInTheLevel()
	{
		Meadow("press DownArrow", "frames 60", "down RightArrow", "frames 20", "up RightArrow", "frames 30", "press DownArrow", "frames 1");
		int frames = 0;
		while (P(0).GetMoveMode() != PlayerCharacter.Movement.WATER && frames++ < 60)
			Step(1);
		Assert.Equal(PlayerCharacter.Movement.WATER, P(0).GetMoveMode());
		Assert.True(GameRun.Field<ParticleOneShot>(P(0), "splash").active);
	}

	[Fact]
	public void DeathBlockKillsWithItsSoundAndTheCharacterRespawnsAtASpawnPointAfterTheDelay()
	{
		string log = Meadow(INTO_PIT);
		Assert.Contains("P1 (Keyboard (Arrows)) died on a death block", log);
		Assert.Contains(Main.global_assets.Get<AudioClip>("sfx/env_death"), GameRun.Field<AudioSource>(P(0), "audio_source").one_shots);
		Assert.Equal(-1, Score(0));

		Step(110);
		Assert.True(P(0).IsDisabled());
		int frames = 0;
		while (P(0).IsDisabled() && frames++ < 20)
			Step(1);
		Assert.False(P(0).IsDisabled());
		GameLevel level = GameRun.Field<GameLevel>(GameRun.Field<State>(Main.state_manager, "state"), "game_level");
		Assert.Equal(level.GetSafestSpawnPoint(P(0)) + new Vector2(8, 15), P(0).GetPos());
	}

	[Fact]
	public void StompKillsBouncesScoresAndCrownsStackAndComboShow()
	{
		Meadow();
		// P2 and a computer player that stands still are together under a falling P1: a stack
		// of two.
		Main.player_character_manager.AddAi().SetMode(PlayerCharacter_AI.Mode.WAITING);
		Place(P(1), 300, 223);
		Place(P(2), 300, 223);
		Place(P(0), 300, 206);
		Step(1);
		Assert.True(P(1).IsDisabled() && P(2).IsDisabled());
		Assert.True(P(0).GetVelY() < 0);
		Assert.Equal("STACK\nSTOMP\n2", GameRun.Field<string>(GameRun.Field<Text>(P(0), "stack_stomp_text"), "text"));
		Assert.Equal(new[] { 2, -1, -1 }, new[] { Score(0), Score(1), Score(2) });
		Assert.True(GameRun.Field<bool>(P(0), "show_crown"));

		// P2 is back under P1 before it lands: a second kill in the same jump is a combo.
		P(1).Disable(false);
		Place(P(1), P(0).GetX(), 223);
		Step(40);
		Assert.True(P(1).IsDisabled());
		Assert.Equal("COMBO\nx2", GameRun.Field<string>(GameRun.Field<Text>(P(0), "combo_text"), "text"));
		Assert.Equal(3, Score(0));
		Assert.False(GameRun.Field<bool>(P(1), "show_crown"));
	}

	[Fact]
	public void SpringThrowsTheCharacterUpAndAnimatesThatSpring()
	{
		Meadow();
		Place(P(1), 264, 223);
		Step(1);
		Assert.Equal(-250f, P(1).GetVelY());
		Assert.Contains(PlayerCharacter.spring_sound_custom, GameRun.Field<AudioSource>(P(1), "audio_source").one_shots);
		GameLevel level = GameRun.Field<GameLevel>(GameRun.Field<State>(Main.state_manager, "state"), "game_level");
		Spring spring = level.GetSprings().Single(s => s.collision_rect.left_edge == 256);
		Assert.Equal("idle", GameRun.Field<string>(GameRun.Field<Animator>(spring, "animator"), "then_play"));
	}

	[Fact]
	public void CharactersSideBySideArePushedApart()
	{
		Meadow();
		Place(P(0), 300, 223);
		Place(P(1), 304, 223);
		Step(10);
		Assert.True(P(1).GetPos().x - P(0).GetPos().x >= 12);
		Assert.False(P(0).IsDisabled() || P(1).IsDisabled());
	}

	[Fact]
	public void EscapeStartAndAPadDisconnectPauseAndTheMenuLeavesWithScoresReset()
	{
		string folder = GameRun.NewFolder("gameplay test = Meadow\n");
		string log = GameRun.Play(folder, "frames 120", "press DownArrow", "frames 30", "down RightArrow", "frames 5", "press Escape", "frames 2");
		Assert.Contains("Gameplay: paused", log);
		// The player walking when the pause came stands still.
		Vector2 pos = P(0).GetPos();
		Step(30);
		Assert.Equal(pos, P(0).GetPos());

		// P1 (arrows) dies, P2 joins with a pad; each pause is resumed, the unplug pause leaves.
		log = GameRun.Play(folder, new[] { "gamepad add G1 Xbox Controller", "frames 120", "press DownArrow", "frames 60",
			"pad down G1 buttonSouth", "frames 2", "pad up G1 buttonSouth", "frames 60" }.Concat(INTO_PIT).Concat(new[] {
			"press Escape", "frames 5", "press Return", "frames 5",
			"pad down G1 start", "frames 2", "pad up G1 start", "frames 5", "pad down G1 buttonSouth", "frames 2", "pad up G1 buttonSouth", "frames 5",
			"gamepad remove G1", "frames 5", "press DownArrow", "frames 2", "press Return", "frames 120" }).ToArray());
		Assert.Contains("died on a death block", log);
		Assert.Equal(3, log.Split("Gameplay menu chosen: resume").Length);
		Assert.Contains("Gameplay: paused (gamepad disconnected)", log);
		Assert.Contains("Gameplay menu chosen: menu", log);
		Assert.IsType<MainMenu>(GameRun.Field<State>(Main.state_manager, "state"));
		Assert.Equal(0, Score(0));
	}

	[Fact]
	public void LevelsChangeTheMatchEndsOnTheScoreScreenRestartPlaysAgainAndMenuResets()
	{
		string log = Meadow(INTO_PIT.Concat(new[] { "frames 11000", "press Escape", "frames 10", "press Return", "frames 11000",
			"press Escape", "frames 10", "press DownArrow", "frames 2", "press DownArrow", "frames 2", "press Return", "frames 120" }).ToArray());
		string first = log.Substring(0, log.IndexOf("Option chosen: restart"));
		Assert.Contains("Gameplay: level change to Cliffs", first);
		Assert.Contains("Gameplay: level loaded: Cliffs", first);
		Assert.Contains("P2 (Keyboard (WSAD)) spawned", first);
		Assert.Contains("match over after 3 levels", first);
		Assert.Contains("GAMEPLAY -> SCORE", first);
		Assert.Matches(@"Player 2 .*score +0\n.*Player 1 .*deaths +1 +score +-1", first);

		string second = log.Substring(log.IndexOf("Option chosen: restart"));
		Assert.Contains("SCORE -> GAMEPLAY", second);
		Assert.Contains("Gameplay: level loaded: Meadow", second);
		Assert.Matches(@"Player 1 .*deaths +0 +score +0", second);
		Assert.Contains("SCORE -> MENU", second);
		Assert.IsType<MainMenu>(GameRun.Field<State>(Main.state_manager, "state"));
	}
}
