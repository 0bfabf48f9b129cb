// Plain stand-in for the Input System's controls (UnityEngine.InputSystem.InputControl and
// UnityEngine.InputSystem.Controls): a tree of named controls with float values. Hierarchy as in
// Unity: KeyControl : ButtonControl : AxisControl : InputControl<float> : InputControl.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
	public class InputControl
	{
		public string name { get; internal set; }
		public string displayName { get; internal set; }
		public string shortDisplayName { get; internal set; }
		readonly List<InputControl> children = new List<InputControl>();

		internal InputControl(string name)
		{
			this.name = name;
			displayName = name;
		}

		internal T Add<T>(T child) where T : InputControl
		{
			children.Add(child);
			return child;
		}

		/// <summary>
		/// Walks a "a/b" path through the children (names ignore case); null if missing.
		/// </summary>
		public InputControl TryGetChildControl(string path)
		{
			InputControl control = this;
			foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
			{
				control = control.children.Find(c => string.Equals(c.name, part, StringComparison.OrdinalIgnoreCase));
				if (control == null)
					return null;
			}
			return control;
		}

		/// <summary>
		/// Sets every value control under this one back to rest (used on unplug).
		/// </summary>
		internal void Release()
		{
			if (this is Controls.AxisControl axis)
				axis.value = 0f;
			foreach (InputControl child in children)
				child.Release();
		}

		/// <summary>
		/// As Unity logs a device (only devices are logged): "Gamepad:/XboxController".
		/// </summary>
		public override string ToString() => GetType().Name + ":/" + name;
	}

	public abstract class InputControl<TValue> : InputControl
	{
		internal InputControl(string name) : base(name) { }
		public abstract TValue ReadValue();
	}
}

namespace UnityEngine.InputSystem.Controls
{
	public class AxisControl : InputControl<float>
	{
		/// <summary>
		/// Set by the player's input script between frames.
		/// </summary>
		internal float value;
		internal AxisControl(string name) : base(name) { }
		public override float ReadValue() => value;
	}

	public class ButtonControl : AxisControl
	{
		internal ButtonControl(string name) : base(name) { }
		/// <summary>
		/// Unity's default press point is 0.5.
		/// </summary>
		public bool isPressed => ReadValue() >= 0.5f;
	}

	/// <summary>
	/// A keyboard key (or mouse button) read from the one key state that legacy Input shares.
	/// </summary>
	public class KeyControl : ButtonControl
	{
		internal readonly KeyCode key;
		internal KeyControl(string name, KeyCode key) : base(name) { this.key = key; }
		public override float ReadValue() => UnityEngine.Input.GetKey(key) ? 1f : 0f;
	}
}
