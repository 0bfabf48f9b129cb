// Plain stand-in for the Unity player (the host): it builds the scene, sends Main its OnEnable,
// Start and per-frame Update, and plays an input script read from standard input.
//
// Input script, one command a line; blank lines and lines starting with # are ignored.
// Commands take effect between frames; the state they set holds until changed.
//   frames N                  run N frames (Time.deltaTime = 1/60)
//   down KEY | up KEY         hold / release a key (UnityEngine.KeyCode name, e.g. Return,
//                             LeftArrow, W)
//   press KEY                 key down for exactly the next frame, then up
//   mouse down|up left|right|middle
//   screen W H                window size (default 1920 1080)
//   gamepad add ID NAME...    plug in a gamepad; ID is any word naming it in the script
//   joystick add ID MANUFACTURER | PRODUCT
//                             plug in a joystick: hat/*, stick/*, rz, z, trigger, button2..button12
//   gamepad remove ID | joystick remove ID
//                             unplug it; adding the same ID again plugs the same device back in
//                             (same deviceId; any NAME given then is ignored)
//   pad down ID PATH | pad up ID PATH
//                             hold / release a control, e.g. buttonSouth, start, select, dpad/left,
//                             leftStick/up (gamepad), hat/up, trigger, button5 (joystick)
//   pad axis ID PATH VALUE    set a control's value, e.g. `pad axis J1 rz -1`
//   legacy add NUMBER NAME... plug a legacy Input Manager pad into joystick slot NUMBER (1-8);
//                             it is read through Input.GetAxis("Joy<NUMBER>A<i>"/"Joy<NUMBER>B<i>")
//                             and named in Input.GetJoystickNames() (used with
//                             `force input = legacy`)
//   legacy remove NUMBER
//   legacy down NUMBER B<i> | legacy up NUMBER B<i>
//                             hold / release legacy button i (0-19) of a plugged-in legacy pad
//   legacy axis NUMBER A<i> VALUE
//                             set legacy axis i (0-7) to VALUE (-1..1)
//   quit                      stop here
// Devices plugged in before the first frame are in Gamepad.all / Joystick.all from the start;
// later ones raise InputSystem.onDeviceChange (Added / Removed) before the next frame.
// The run ends at the end of the script or on Application.Quit, then prints `player: N frames`
// and exits 0. An exception from the game prints its stack trace and exits 1; a command that is
// not understood (or names an unknown pad or control) stops the run with exit code 2.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public static class Player
{
	static Main main;
	static MethodInfo update;
	static int frames;

	/// <summary>
	/// Script pads by their ID word.
	/// </summary>
	static readonly Dictionary<string, InputDevice> pads = new Dictionary<string, InputDevice>();

	static int Main(string[] args)
	{
		return Run(Console.In);
	}

	public static int Run(TextReader script)
	{
		// Run may be called again in one process (tests): start from a clean host state.
		frames = 0;
		pads.Clear();
		Application.quit_requested = false;
		Input.Reset();
		InputSystem.Reset();
		Screen.width = 1920;
		Screen.height = 1080;
		try
		{
			GameObject game_object = new GameObject("Main");
			main = game_object.AddComponent<Main>();
			main.PixelMaterial = Material.Load("Assets/Pixel Material.mat");
			main.SpriteMaterial = Material.Load("Assets/Sprite Material.mat");
			main.FadeMaterial = Material.Load("Assets/Fade Material.mat");
			main.PixelPerfectCamera = new GameObject("Main Camera").AddComponent<PixelPerfectCamera>();
			update = typeof(Main).GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			main.SendUnityMessage("OnEnable");
			main.SendUnityMessage("Start");

			string line;
			int line_number = 0;
			while (!Application.quit_requested && (line = script.ReadLine()) != null)
			{
				line_number++;
				line = line.Trim();
				if (line == "" || line.StartsWith("#"))
					continue;
				if (line == "quit")
					break;
				if (!Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
				{
					Console.Error.WriteLine("player: bad command at line " + line_number + ": " + line);
					return 2;
				}
			}
		}
		catch (Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			Console.Out.Flush();
			Console.Error.WriteLine(e);
			return 1;
		}
		Console.Out.WriteLine("player: " + frames + " frames");
		return 0;
	}

	static void Frame()
	{
		InputSystem.RaiseQueued();
		Addressables.CompletePending();
		Time.deltaTime = 1f / 60f;
		Graphics.frame_draws.Clear();
		update.Invoke(main, null);
		Input.EndFrame();
		frames++;
	}

	/// <summary>
	/// Carries out one script command; false if it is not understood.
	/// </summary>
	static bool Command(string[] w)
	{
		switch (w[0])
		{
			case "frames":
				if (w.Length != 2 || !int.TryParse(w[1], out int n))
					return false;
				for (int i = 0; i < n && !Application.quit_requested; i++)
					Frame();
				return true;
			case "down":
			case "up":
			case "press":
				if (w.Length != 2 || !Enum.TryParse(w[1], true, out KeyCode key))
					return false;
				if (w[0] == "press")
					Input.PressKey(key);
				else
					Input.SetKey(key, w[0] == "down");
				return true;
			case "mouse":
				if (w.Length != 3 || (w[1] != "down" && w[1] != "up"))
					return false;
				int button = Array.IndexOf(new[] { "left", "right", "middle" }, w[2]);
				if (button < 0)
					return false;
				Input.SetKey(KeyCode.Mouse0 + button, w[1] == "down");
				return true;
			case "screen":
				if (w.Length != 3 || !int.TryParse(w[1], out int width) || !int.TryParse(w[2], out int height) || width <= 0 || height <= 0)
					return false;
				Screen.width = width;
				Screen.height = height;
				return true;
			case "gamepad":
			case "joystick":
				if (w.Length < 3)
					return false;
				if (w[1] == "remove")
				{
					if (!pads.TryGetValue(w[2], out InputDevice gone))
						return false;
					InputSystem.RemoveDevice(gone);
					return true;
				}
				if (w[1] != "add" || (w.Length < 4 && !pads.ContainsKey(w[2])))
					return false;
				if (!pads.TryGetValue(w[2], out InputDevice device))
				{
					if (w[0] == "gamepad")
						device = new Gamepad(string.Join(" ", w, 3, w.Length - 3));
					else
					{
						string[] names = string.Join(" ", w, 3, w.Length - 3).Split('|');
						if (names.Length != 2)
							return false;
						device = new Joystick(names[0].Trim(), names[1].Trim());
					}
					pads[w[2]] = device;
				}
				InputSystem.AddDevice(device);
				return true;
			case "pad":
				if (w.Length < 4 || !pads.TryGetValue(w[2], out InputDevice pad))
					return false;
				if (!(pad.TryGetChildControl(w[3]) is AxisControl control))
					return false;
				if (w[1] == "down" && w.Length == 4)
					control.value = 1f;
				else if (w[1] == "up" && w.Length == 4)
					control.value = 0f;
				else if (w[1] == "axis" && w.Length == 5 && float.TryParse(w[4], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
					control.value = value;
				else
					return false;
				return true;
			case "legacy":
				if (w.Length < 3 || !int.TryParse(w[2], out int number) || number < 1 || number > 8)
					return false;
				switch (w[1])
				{
					case "add":
						Input.SetJoystick(number, w.Length > 3 ? string.Join(" ", w, 3, w.Length - 3) : "Legacy Pad " + number);
						return true;
					case "remove":
						Input.SetJoystick(number, "");
						return true;
					case "down":
					case "up":
						return w.Length == 4 && LegacyControl(w[3], 'B', 20) && Input.SetJoystickAxis(number, w[3], w[1] == "down" ? 1f : 0f);
					case "axis":
						return w.Length == 5 && LegacyControl(w[3], 'A', 8) && float.TryParse(w[4], NumberStyles.Float, CultureInfo.InvariantCulture, out float axis)
							&& Input.SetJoystickAxis(number, w[3], axis);
				}
				return false;
		}
		return false;
	}

	/// <summary>
	/// True for "B0".."B19" or "A0".."A7".
	/// </summary>
	static bool LegacyControl(string control, char kind, int count)
	{
		return control.Length > 1 && control[0] == kind && int.TryParse(control.Substring(1), out int i) && i >= 0 && i < count && control == kind.ToString() + i;
	}
}
