using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class DebugTests
{
	static T MainField<T>(string name)
	{
		return GameRun.Field<T>(typeof(Player).GetField("main", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null), name);
	}

	static bool Drawn(Mesh mesh)
	{
		return Graphics.frame_draws.Exists(d => d.mesh == mesh);
	}

	static T MenuField<T>(string name)
	{
		return GameRun.Field<T>(GameRun.Field<MainMenu>(Main.state_manager, "state"), name);
	}

	[Fact]
	public void DebugTextFrameModesFrameStepAndRenderToggle()
	{
		string folder = GameRun.NewFolder("debug mode = on\n");
		// F from NORMAL: SLOW, FAST, FIXED, FRAME
		List<string> script = new List<string> { GameRun.TO_MENU, "press Return", "frames 30" };
		for (int i = 0; i < 4; i++)
			script.AddRange(new[] { "press F", "frames 1" });
		script.Add("frames 40");
		GameRun.Play(folder, script.ToArray());
		Text text = MainField<Text>("debug_text_test");
		string shown = GameRun.Field<string>(text, "text");
		Assert.StartsWith("FRAME\nFPS: ", shown);
		Assert.Contains("Screen size: 1920,1080, ratio: 1.7777778, widescreen: True, pixel perfect: True", shown);
		Mesh mesh = GameRun.Field<Mesh>(text, "mesh");
		Assert.True(Drawn(mesh) && mesh.vertices.Length > 0);
		// The mesh is rebuilt on each tick of the rate, so it shows the latest text, not the first.
		Text fresh = new Text(Main.fonts["small"]);
		fresh.SetText(shown);
		Assert.Equal(GameRun.Field<Mesh>(fresh, "mesh").uv, mesh.uv);
		float rotation = MenuField<BitmapPx>("portal").GetRotation();

		// P runs exactly one game update; Alt+D stops the debug drawing
		script.AddRange(new[] { "press P", "frames 10", "down LeftAlt", "press D", "frames 2" });
		GameRun.Play(folder, script.ToArray());
		Assert.Equal(rotation + 0.25f, MenuField<BitmapPx>("portal").GetRotation());
		Assert.False(Main.debug_render || Drawn(GameRun.Field<Mesh>(MainField<Text>("debug_text_test"), "mesh")));

		// Alt+D again draws it; Alt+F goes back to fixed steps
		script.AddRange(new[] { "press D", "frames 1", "press F", "frames 1" });
		GameRun.Play(folder, script.ToArray());
		Assert.True(Main.debug_render && Drawn(GameRun.Field<Mesh>(MainField<Text>("debug_text_test"), "mesh")));
		Assert.Equal("FIXED", MainField<object>("frame_mode").ToString());
	}

	[Fact]
	public void DebugBoxesFollowCharactersShiftFliesCListsPadsCtrlSSkips()
	{
		string folder = GameRun.NewFolder("debug mode = on\nai num = Auto\n");
		string log = GameRun.Play(folder, "gamepad add G1 Xbox Controller", GameRun.TO_MENU, "press Return", "frames 30",
			"press RightArrow", "frames 10", "down LeftShift", "down UpArrow", "frames 60", "press C", "frames 1");
		Assert.Contains("controlpads 0 has device ID", log);
		PlayerCharacter player = Main.player_character_manager.player_characters.Single();
		// Debug control flies without gravity; a jump would have landed by now
		Assert.True(player.GetY() < 100);
		// Collision box, previous box (purple) and kill box
		List<IRenderable> managed = GameRun.Field<List<IRenderable>>(Main.debug_drawing, "managed");
		Assert.Equal(3, managed.Count);
		DrawSquare box = GameRun.Field<DrawSquare>(managed[0], "square");
		Assert.Equal((player.collision_rect.GetX(), player.collision_rect.GetY()), (box.GetX(), box.GetY()));
		Assert.True(Drawn(GameRun.Field<Mesh>(GameRun.Field<BitmapPx>(box, "top"), "mesh")));
		Color purple = GameRun.Field<Color>(GameRun.Field<BitmapPx>(GameRun.Field<DrawSquare>(managed[1], "square"), "top"), "colour");
		Assert.Equal((128 / 255f, 0f, 128 / 255f), (purple.r, purple.g, purple.b));

		// Ctrl+S ends the countdown (the player outside the portal leaves, AIs join), then again
		// starts the match without waiting for the AIs to walk into the portal
		string[] skip = { "down LeftControl", "press S", "frames 2", "up LeftControl" };
		log = GameRun.Play(folder, new[] { GameRun.TO_MENU, "press Return", "frames 30", "press RightArrow", "frames 10" }
			.Concat(skip).Concat(skip).ToArray());
		Assert.Equal(2, log.Split("Menu: Skip").Length - 1);
		Assert.Equal(3, Main.player_character_manager.player_characters.Count);
		Assert.All(Main.player_character_manager.player_characters, p => Assert.NotEqual(PlayerCharacter_AI.Mode.WAITING, ((PlayerCharacter_AI)p).GetMode()));
		Assert.Equal("DESPAWNING", MenuField<object>("state").ToString());
	}
}
