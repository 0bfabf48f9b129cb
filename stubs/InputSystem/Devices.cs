// Plain stand-in for the Input System's devices: InputDevice, Gamepad, Joystick, Keyboard and
// Mouse, each with the child controls src looks up. Gamepads and joysticks are created by the
// player's input script; the keyboard and mouse always exist.
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
	public class InputDevice : InputControl
	{
		static int next_id = 1;

		/// <summary>
		/// Given once; a device that is unplugged and plugged back keeps it.
		/// </summary>
		public int deviceId { get; }
		public InputDeviceDescription description { get; }

		internal InputDevice(string display_name, string manufacturer, string product)
			: base(display_name.Replace(" ", ""))
		{
			deviceId = next_id++;
			displayName = display_name;
			shortDisplayName = display_name;
			description = new InputDeviceDescription { manufacturer = manufacturer, product = product };
		}

		internal void AddButtons(params string[] names)
		{
			foreach (string n in names)
				Add(new ButtonControl(n));
		}

		/// <summary>
		/// A group such as "dpad" with left/right/up/down buttons.
		/// </summary>
		internal void AddDirections(string group_name)
		{
			InputControl group = Add(new InputControl(group_name));
			foreach (string n in new[] { "left", "right", "up", "down" })
				group.Add(new ButtonControl(n));
		}
	}

	public class Gamepad : InputDevice
	{
		public static ReadOnlyArray<Gamepad> all => new ReadOnlyArray<Gamepad>(InputSystem.devices.OfType<Gamepad>().ToArray());

		internal Gamepad(string display_name) : base(display_name, "", display_name)
		{
			AddButtons("buttonNorth", "buttonSouth", "buttonEast", "buttonWest", "select", "start",
				"leftShoulder", "rightShoulder", "leftTrigger", "rightTrigger", "leftStickPress", "rightStickPress");
			AddDirections("dpad");
			AddDirections("leftStick");
			AddDirections("rightStick");
		}
	}

	public class Joystick : InputDevice
	{
		public static ReadOnlyArray<Joystick> all => new ReadOnlyArray<Joystick>(InputSystem.devices.OfType<Joystick>().ToArray());

		/// <summary>
		/// Children: hat/*, stick/*, the rz and z axes, trigger, then button2..button12.
		/// </summary>
		internal Joystick(string manufacturer, string product) : base(product, manufacturer, product)
		{
			AddDirections("hat");
			AddDirections("stick");
			Add(new AxisControl("rz"));
			Add(new AxisControl("z"));
			AddButtons("trigger");
			for (int i = 2; i <= 12; i++)
				AddButtons("button" + i);
		}
	}

	/// <summary>
	/// The keys src reads; each reads the key state shared with legacy Input.
	/// </summary>
	public class Keyboard : InputDevice
	{
		public static Keyboard current { get; } = new Keyboard();

		Keyboard() : base("Keyboard", "", "Keyboard")
		{
			upArrowKey = Add(new KeyControl("upArrow", KeyCode.UpArrow));
			downArrowKey = Add(new KeyControl("downArrow", KeyCode.DownArrow));
			leftArrowKey = Add(new KeyControl("leftArrow", KeyCode.LeftArrow));
			rightArrowKey = Add(new KeyControl("rightArrow", KeyCode.RightArrow));
			wKey = Add(new KeyControl("w", KeyCode.W));
			sKey = Add(new KeyControl("s", KeyCode.S));
			aKey = Add(new KeyControl("a", KeyCode.A));
			dKey = Add(new KeyControl("d", KeyCode.D));
			yKey = Add(new KeyControl("y", KeyCode.Y));
			hKey = Add(new KeyControl("h", KeyCode.H));
			gKey = Add(new KeyControl("g", KeyCode.G));
			jKey = Add(new KeyControl("j", KeyCode.J));
			pKey = Add(new KeyControl("p", KeyCode.P));
			semicolonKey = Add(new KeyControl("semicolon", KeyCode.Semicolon));
			lKey = Add(new KeyControl("l", KeyCode.L));
			quoteKey = Add(new KeyControl("quote", KeyCode.Quote));
		}

		public KeyControl upArrowKey { get; }
		public KeyControl downArrowKey { get; }
		public KeyControl leftArrowKey { get; }
		public KeyControl rightArrowKey { get; }
		public KeyControl wKey { get; }
		public KeyControl sKey { get; }
		public KeyControl aKey { get; }
		public KeyControl dKey { get; }
		public KeyControl yKey { get; }
		public KeyControl hKey { get; }
		public KeyControl gKey { get; }
		public KeyControl jKey { get; }
		public KeyControl pKey { get; }
		public KeyControl semicolonKey { get; }
		public KeyControl lKey { get; }
		public KeyControl quoteKey { get; }
	}

	public class Mouse : InputDevice
	{
		public static Mouse current { get; } = new Mouse();

		Mouse() : base("Mouse", "", "Mouse")
		{
			leftButton = Add(new KeyControl("leftButton", KeyCode.Mouse0));
			rightButton = Add(new KeyControl("rightButton", KeyCode.Mouse1));
			middleButton = Add(new KeyControl("middleButton", KeyCode.Mouse2));
		}

		public ButtonControl leftButton { get; }
		public ButtonControl rightButton { get; }
		public ButtonControl middleButton { get; }
	}
}
