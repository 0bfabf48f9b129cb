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

		/// <summary>Legacy axis values by name, e.g. "Joy1B0" = 1.</summary>
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		/// <summary>Names by joystick number - 1; "" for an empty slot, as Unity reports it.</summary>
		static readonly List<string> joystick_names = new List<string>();

		public static bool GetKey(KeyCode key) => held.Contains(key);

		/// <summary>True only on the frame the key went down.</summary>
		public static bool GetKeyDown(KeyCode key) => went_down.Contains(key);

		/// <summary>Unconfigured names read 0 instead of throwing.</summary>
		public static float GetAxis(string axis_name) => axes.TryGetValue(axis_name, out float v) ? v : 0f;

		public static string[] GetJoystickNames() => joystick_names.ToArray();

		internal static void SetKey(KeyCode key, bool down)
		{
			if (!down)
				held.Remove(key);
			else if (held.Add(key))
				went_down.Add(key);
		}

		/// <summary>Down for the next frame only, then up.</summary>
		internal static void PressKey(KeyCode key)
		{
			held.Add(key);
			went_down.Add(key);
			release_after_frame.Add(key);
		}

		/// <summary>No keys held, no legacy pads.</summary>
		internal static void Reset()
		{
			held.Clear();
			went_down.Clear();
			release_after_frame.Clear();
			axes.Clear();
			joystick_names.Clear();
		}

		/// <summary>Called by the player after each frame.</summary>
		internal static void EndFrame()
		{
			went_down.Clear();
			foreach (KeyCode key in release_after_frame)
				held.Remove(key);
			release_after_frame.Clear();
		}

		/// <summary>Plugs a legacy pad into joystick slot number (1-8).</summary>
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

		/// <summary>Sets "Joy{number}{control}" (control like "B3" or "A0"); only for a plugged-in pad.</summary>
		internal static bool SetJoystickAxis(int number, string control, float value)
		{
			if (number < 1 || number > joystick_names.Count || joystick_names[number - 1] == "")
				return false;
			axes["Joy" + number + control] = value;
			return true;
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Clear = 12,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Exclaim = 33,
		DoubleQuote = 34,
		Hash = 35,
		Dollar = 36,
		Percent = 37,
		Ampersand = 38,
		Quote = 39,
		LeftParen = 40,
		RightParen = 41,
		Asterisk = 42,
		Plus = 43,
		Comma = 44,
		Minus = 45,
		Period = 46,
		Slash = 47,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		Colon = 58,
		Semicolon = 59,
		Less = 60,
		Equals = 61,
		Greater = 62,
		Question = 63,
		At = 64,
		LeftBracket = 91,
		Backslash = 92,
		RightBracket = 93,
		Caret = 94,
		Underscore = 95,
		BackQuote = 96,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		LeftCurlyBracket = 123,
		Pipe = 124,
		RightCurlyBracket = 125,
		Tilde = 126,
		Delete = 127,
		Keypad0 = 256,
		Keypad1 = 257,
		Keypad2 = 258,
		Keypad3 = 259,
		Keypad4 = 260,
		Keypad5 = 261,
		Keypad6 = 262,
		Keypad7 = 263,
		Keypad8 = 264,
		Keypad9 = 265,
		KeypadPeriod = 266,
		KeypadDivide = 267,
		KeypadMultiply = 268,
		KeypadMinus = 269,
		KeypadPlus = 270,
		KeypadEnter = 271,
		KeypadEquals = 272,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Insert = 277,
		Home = 278,
		End = 279,
		PageUp = 280,
		PageDown = 281,
		F1 = 282,
		F2 = 283,
		F3 = 284,
		F4 = 285,
		F5 = 286,
		F6 = 287,
		F7 = 288,
		F8 = 289,
		F9 = 290,
		F10 = 291,
		F11 = 292,
		F12 = 293,
		F13 = 294,
		F14 = 295,
		F15 = 296,
		Numlock = 300,
		CapsLock = 301,
		ScrollLock = 302,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		RightCommand = 309,
		LeftCommand = 310,
		LeftWindows = 311,
		RightWindows = 312,
		AltGr = 313,
		Help = 315,
		Print = 316,
		SysReq = 317,
		Break = 318,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325,
		Mouse3 = 326,
		Mouse4 = 327,
		Mouse5 = 328,
		Mouse6 = 329,
	}
}
