using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// Gamepads, joysticks and legacy pads: plugging, joining, menus and mapping, driven through the
/// player's input script.
/// </summary>
public class PadTests
{
	const string XBOX = "gamepad add G1 Xbox Controller";
	const string STICK = "joystick add J1 Thrustmaster | T.16000M";

	/// <summary>
	/// Flattens strings and string arrays into one script.
	/// </summary>
	static string[] Script(params object[] parts)
	{
		List<string> lines = new List<string>();
		foreach (object part in parts)
		{
			if (part is string line)
				lines.Add(line);
			else
				lines.AddRange((IEnumerable<string>)part);
		}
		return lines.ToArray();
	}

	static string Play(string folder, params object[] parts) => GameRun.Play(folder, Script(parts));

	static string Start(string settings, params object[] parts) => GameRun.Play(GameRun.NewFolder(settings), Script(parts));

	/// <summary>
	/// Holds a control of "pad ID" or "legacy N" for `held` frames, `times` times; "z -1" style
	/// controls are axes.
	/// </summary>
	static string[] Tap(string pad, string control, int times = 1, int held = 1)
	{
		string[] w = pad.Split(' ');
		string[] c = control.Split(' ');
		string[] once = c.Length == 2
			? new[] { w[0] + " axis " + w[1] + " " + control, "frames " + held, w[0] + " axis " + w[1] + " " + c[0] + " 0", "frames 3" }
			: new[] { w[0] + " down " + w[1] + " " + control, "frames " + held, w[0] + " up " + w[1] + " " + control, "frames 3" };
		return Enumerable.Repeat(once, times).SelectMany(l => l).ToArray();
	}

	/// <summary>
	/// Pause, Options, down to Gamepad mapping and choose it, with the pad's start, down
	/// and confirm.
	/// </summary>
	static string[] OpenMapping(string pad, string start, string down, string confirm)
	{
		return Script(Tap(pad, start), Tap(pad, down), Tap(pad, confirm), Tap(pad, down, 4), Tap(pad, confirm));
	}

	static MainMenu Menu => GameRun.Field<MainMenu>(Main.state_manager, "state");

	static string TextOf(object owner, string field) => GameRun.Field<string>(GameRun.Field<Text>(owner, field), "text");

	static PlayerCharacter PlayerOf(string controller) => Main.player_character_manager.player_characters.Single(p => p.GetController().name == controller);

	[Fact]
	public void PadPluggedBeforeOrWhileRunningIsListedUnplugMarksItRemovedAndReplugReusesIt()
	{
		string folder = GameRun.NewFolder();
		string[] script = Script(XBOX, GameRun.TO_MENU, "press Return", "frames 5", Tap("pad G1", "buttonSouth"), "frames 20", STICK, "frames 2");
		Play(folder, script);
		Assert.Equal("Pad 1\nPad 2", TextOf(Menu, "gamepad_status"));
		script = Script(script, "gamepad remove G1", "frames 2");
		Play(folder, script);
		Assert.Equal("Pad 1(removed)\nPad 2", TextOf(Menu, "gamepad_status"));
		string log = Play(folder, script, "gamepad add G1", "frames 2", "pad down G1 dpad/right", "frames 30");
		Assert.Contains("It was Xbox Controller, deviceID", log);
		Assert.Equal("Pad 1\nPad 2", TextOf(Menu, "gamepad_status"));
		// The same pad, still assigned to its player, walks it.
		Assert.True(PlayerOf("Xbox Controller (Primary)").GetX() > 170);
	}

	[Fact]
	public void PadJoinsAPlayerWhoIsShownThePulsingDropHintForPads()
	{
		// The pad's player walks and jumps up onto the top platform, over the hint zone.
		Start(null, XBOX, GameRun.TO_MENU, "press Return", "frames 5", Tap("pad G1", "buttonSouth"), "frames 30",
			"pad down G1 dpad/left", "frames 30", "pad up G1 dpad/left", "frames 20",
			Tap("pad G1", "buttonSouth", held: 30), "frames 30",
			"pad down G1 buttonSouth", "frames 12", "pad down G1 dpad/right", "frames 180", "pad up G1 buttonSouth", "pad up G1 dpad/right", "frames 30");
		PlayerOf("Xbox Controller (Primary)");
		Text hint = GameRun.Field<Text>(Menu, "drop_hint");
		Assert.True(hint.visible);
		Assert.Equal("Press\nDown+Jump", TextOf(Menu, "drop_hint"));
		// The hint pulses on: it fades to black and comes back, long after the menu opened.
		List<float> red = new List<float>();
		for (int i = 0; i < 120; i++)
		{
			Main.state_manager.Update(1f / 60f);
			red.Add(GameRun.Field<UnityEngine.Material>(hint, "material").color.r);
		}
		Assert.Contains(0f, red);
		Assert.Contains(1f, red.Skip(red.IndexOf(0f)));
	}

	[Fact]
	public void BackSplitsThePadIntoTwoPlayersAndBackAgain()
	{
		string folder = GameRun.NewFolder();
		string[] script = Script(XBOX, GameRun.TO_MENU, "press Return", "frames 5", Tap("pad G1", "buttonSouth"), "frames 30",
			Tap("pad G1", "select"), Tap("pad G1", "rightShoulder"), "frames 30", Tap("pad G1", "buttonEast", held: 30), "frames 30");
		Play(folder, script);
		Assert.Equal("Pad 1 SPLIT", TextOf(Menu, "gamepad_status"));
		int right_x = PlayerOf("Xbox Controller (Right)").GetX();
		Assert.True(right_x > PlayerOf("Xbox Controller (Primary)").GetX() + 40);
		Play(folder, script, Tap("pad G1", "select"), Tap("pad G1", "buttonEast", held: 10));
		Assert.Equal("Pad 1", TextOf(Menu, "gamepad_status"));
		// Joined again: the east button jumps the one player instead of walking the right-hand one.
		Assert.Equal(right_x, PlayerOf("Xbox Controller (Right)").GetX());
		Assert.True(PlayerOf("Xbox Controller (Primary)").GetY() < 180);
		// Joined while the right-hand player walks: that player lets go.
		Play(folder, script, "pad down G1 buttonEast", "frames 10", Tap("pad G1", "select"), "frames 10");
		Assert.False(PlayerOf("Xbox Controller (Right)").GetController().Get(PlayerController.Button.RIGHT));
	}

	[Fact]
	public void PadOpensAndDrivesThePauseAndOptionsMenus()
	{
		string log = Start(null, XBOX, GameRun.TO_MENU, Tap("pad G1", "buttonSouth"), "frames 10",
			Tap("pad G1", "start"), Tap("pad G1", "dpad/down"), Tap("pad G1", "buttonSouth"),
			Tap("pad G1", "buttonSouth"), Tap("pad G1", "dpad/left", 2), Tap("pad G1", "buttonEast"));
		Assert.Contains("Main menu chosen: options", log);
		Assert.Equal("70", Main.settings.Get("music"));
		Assert.True(Main.paused);
		Start(null, XBOX, GameRun.TO_MENU, Tap("pad G1", "buttonSouth"), "frames 10", Tap("pad G1", "start"), Tap("pad G1", "buttonEast"));
		Assert.False(Main.paused);
	}

	[Fact]
	public void MappingSaysNoPadsOrBuiltInOrOffersAMenuOfPads()
	{
		string[] key_menu = Script(GameRun.TO_MENU, "press Return", "frames 2", "press Escape", "frames 2", "press DownArrow", "frames 2", "press Return", "frames 2",
			Enumerable.Repeat(new[] { "press DownArrow", "frames 2" }, 4).SelectMany(l => l), "press Return", "frames 2");
		Start(null, key_menu);
		Assert.Equal("No gamepads plugged in!", TextOf(Menu, "popup"));
		Start(null, XBOX, GameRun.TO_MENU, Tap("pad G1", "buttonSouth"), OpenMapping("pad G1", "start", "dpad/down", "buttonSouth"));
		Assert.Equal("Support for \"Xbox Controller\" is built in and doesn't need configuring! :)", TextOf(Menu, "popup"));
		Assert.Equal(ControlPadMapper.Mode.IDLE, Main.controlpad_mapper.GetMode());
		string log = Start(null, XBOX, STICK, GameRun.TO_MENU, Tap("pad G1", "buttonSouth"), OpenMapping("pad G1", "start", "dpad/down", "buttonSouth"),
			Tap("pad G1", "dpad/down", 2), Tap("pad G1", "buttonSouth"));
		Assert.Equal(new[] { "heading", "return", "Xbox Controller", "T.16000M" }, GameRun.Field<string[]>(GameRun.Field<Menu>(Menu, "gamepad_menu"), "item_ids"));
		Assert.Contains("Chosen pad: T.16000M", log);
		Assert.Equal(ControlPadMapper.Mode.TEST, Main.controlpad_mapper.GetMode());
	}

	[Fact]
	public void JoystickIsMappedByHoldingEachControlAndTheMappingIsLoadedAtTheNextStart()
	{
		string folder = GameRun.NewFolder();
		string[] to_remap = Script(STICK, GameRun.TO_MENU, Tap("pad J1", "button2"), OpenMapping("pad J1", "button10", "hat/down", "button2"), "press R", "frames 3");
		// Escape leaves a remap for the menu.
		Play(GameRun.NewFolder(), to_remap, "press Escape", "frames 3");
		Assert.Equal(ControlPadMapper.Mode.IDLE, Main.controlpad_mapper.GetMode());
		// Held for a quarter second the bar is half full and nothing is mapped yet.
		Play(folder, to_remap, "pad down J1 button11", "frames 15");
		Assert.Equal(ControlPad.Control.FACE_NORTH, GameRun.Field<ControlPad.Control>(Main.controlpad_mapper, "remap_stage"));
		int fill = GameRun.Field<BitmapPx>(GameRun.Field<ProgressBar>(Main.controlpad_mapper, "hold_progress"), "fill").GetWidth();
		Assert.InRange(fill, 30, 70);
		string[] holds = { "button4", "button11", "button3", "trigger", "button9", "button10", "button5", "button6", "button7", "button8",
			"hat/left", "hat/right", "hat/up", "hat/down", "stick/left", "stick/right", "stick/up", "stick/down", "button2",
			"z -1", "z 1", "rz -1", "rz 1", "button12" };
		// A short press maps nothing, so the first control still takes button 4. R then remaps
		// again from the first control.
		Play(folder, to_remap, Tap("pad J1", "button11", held: 10), holds.Select(h => Tap("pad J1", h, held: 32)).SelectMany(l => l), "press R", "frames 3");
		Assert.Equal(ControlPad.Control.FACE_NORTH, GameRun.Field<ControlPad.Control>(Main.controlpad_mapper, "remap_stage"));
		string file = File.ReadAllText(Path.Combine(folder, "GamepadLayouts/InputSystem/Thrustmaster - T.16000M.txt"));
		Assert.Contains("upper face button = button 4\nlower face button = button 11\n", file);
		Assert.Contains("right stick left = axis 4 -\nright stick right = axis 4 +\nright stick up = axis 3 -\nright stick down = axis 3 +\n", file);
		// Next start: button 11 is now the lower face button, which closes the popup.
		Play(folder, STICK, GameRun.TO_MENU, Tap("pad J1", "button11"));
		Assert.False(Main.paused);
	}

	[Fact]
	public void ForcedLegacyInputGivesEightLegacyPadsAndOneJoinsAndMaps()
	{
		string folder = GameRun.NewFolder("force input = legacy\n");
		// Slot 2 is pad index 1; its first press wakes it, the second closes the popup and joins.
		string[] joined = Script("legacy add 2 Generic USB Pad", GameRun.TO_MENU, Tap("legacy 2", "B0", 2), "frames 10");
		string log = Play(folder, joined);
		Assert.Contains("Adding Legacy gamepad Generic USB Pad, index: 1", log);
		List<ControlPad> pads = GameRun.Field<List<ControlPad>>(Main.controlpad_manager, "controlpads");
		Assert.Equal(8, pads.Count(p => p is ControlPad_Legacy));
		Assert.Equal(new[] { "Generic USB Pad" }, Main.controlpad_manager.GetAvailablePads().Select(p => p.name));
		PlayerOf("Generic USB Pad (Primary)");
		// Map only the lower face button, to button 10; skip the rest.
		Play(folder, joined, OpenMapping("legacy 2", "B7", "A6 -1", "B0"), "press R", "frames 3", "press S", "frames 3",
			Tap("legacy 2", "B10", held: 32), Enumerable.Repeat(new[] { "press S", "frames 3" }, 22).SelectMany(l => l));
		Assert.Equal(ControlPadMapper.Mode.TEST, Main.controlpad_mapper.GetMode());
		Assert.Contains("lower face button = B10\n", File.ReadAllText(Path.Combine(folder, "GamepadLayouts/LegacyInput/Generic USB Pad.txt")));
		Play(folder, "legacy add 2 Generic USB Pad", GameRun.TO_MENU, Tap("legacy 2", "B10", 2));
		Assert.False(Main.paused);
	}
}
