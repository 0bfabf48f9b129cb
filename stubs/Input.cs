// Plain stand-in for Unity's legacy Input Manager (UnityEngine.Input) and the KeyCode enum. The key
// state is the one the Input System's Keyboard and Mouse read too; the player changes it only
// between frames, so it is fixed for a whole frame. Legacy joystick axes ("Joy<n>A<i>",
// "Joy<n>B<i>") read what the player's script holds on its legacy pads, 0 otherwise.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> went_down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> release_after_frame = new HashSet<KeyCode>();

		/// <summary>
		/// Legacy axis values by name, e.g. "Joy1B0" = 1.
		/// </summary>
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		/// <summary>
		/// Names by joystick number - 1; "" for an empty slot, as Unity reports it.
		/// </summary>
		static readonly List<string> joystick_names = new List<string>();

		public static bool GetKey(KeyCode key) => held.Contains(key);

		/// <summary>
		/// True only on the frame the key went down.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) => went_down.Contains(key);

		/// <summary>
		/// Unconfigured names read 0 instead of throwing.
		/// </summary>
		public static float GetAxis(string axis_name) => axes.TryGetValue(axis_name, out float v) ? v : 0f;

		public static string[] GetJoystickNames() => joystick_names.ToArray();

		internal static void SetKey(KeyCode key, bool down)
		{
			if (!down)
				held.Remove(key);
			else if (held.Add(key))
				went_down.Add(key);
		}

		/// <summary>
		/// Down for the next frame only, then up.
		/// </summary>
		internal static void PressKey(KeyCode key)
		{
			held.Add(key);
			went_down.Add(key);
			release_after_frame.Add(key);
		}

		/// <summary>
		/// No keys held, no legacy pads.
		/// </summary>
		internal static void Reset()
		{
			held.Clear();
			went_down.Clear();
			release_after_frame.Clear();
			axes.Clear();
			joystick_names.Clear();
		}

		/// <summary>
		/// Called by the player after each frame.
		/// </summary>
		internal static void EndFrame()
		{
			went_down.Clear();
			foreach (KeyCode key in release_after_frame)
				held.Remove(key);
			release_after_frame.Clear();
		}

		/// <summary>
		/// Plugs a legacy pad into joystick slot number (1-8).
		/// </summary>
		internal static void SetJoystick(int number, string name)
		{
			while (joystick_names.Count < number)
				joystick_names.Add("");
			joystick_names[number - 1] = name;
			if (name == "")
			{
				foreach (string axis in new List<string>(axes.Keys))
					if (axis.StartsWith("Joy" + number + "A") || axis.StartsWith("Joy" + number + "B"))
						axes.Remove(axis);
			}
		}

		/// <summary>
		/// Sets "Joy{number}{control}" (control like "B3" or "A0"); only for a plugged-in pad.
		/// </summary>
		internal static bool SetJoystickAxis(int number, string control, float value)
		{
			if (number < 1 || number > joystick_names.Count || joystick_names[number - 1] == "")
				return false;
			axes["Joy" + number + control] = value;
			return true;
		}
	}

	/// <summary>
	/// Only the keys src reads (so only these are script key names); Mouse0..2 stay consecutive.
	/// </summary>
	public enum KeyCode
	{
		A, C, D, F, G, H, J, L, P, Q, R, S, W, Y,
		Backspace, Escape, Return, Quote, Semicolon, LeftBracket, RightBracket, LeftAlt, LeftControl, LeftShift,
		UpArrow, DownArrow, LeftArrow, RightArrow,
		Mouse0, Mouse1, Mouse2
	}
}
