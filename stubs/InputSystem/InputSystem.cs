// Plain stand-in for Unity's Input System package (com.unity.inputsystem): the device list, the
// device-change event, and the small namespaces src imports. The player (stubs/Player.cs) plugs
// devices in and out between frames; nothing here talks to real hardware.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
	/// <summary>
	/// Only the changes the player raises.
	/// </summary>
	public enum InputDeviceChange { Added, Removed }

	public static class InputSystem
	{
		/// <summary>
		/// Raised on the main thread between frames, by the player.
		/// </summary>
		public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

		/// <summary>
		/// Plugged-in gamepads and joysticks, in the order they were added.
		/// </summary>
		internal static readonly List<InputDevice> devices = new List<InputDevice>();

		static readonly List<KeyValuePair<InputDevice, InputDeviceChange>> queued = new List<KeyValuePair<InputDevice, InputDeviceChange>>();

		internal static void AddDevice(InputDevice device)
		{
			devices.Add(device);
			queued.Add(new KeyValuePair<InputDevice, InputDeviceChange>(device, InputDeviceChange.Added));
		}

		internal static void RemoveDevice(InputDevice device)
		{
			if (!devices.Remove(device))
				return;
			device.Release();
			queued.Add(new KeyValuePair<InputDevice, InputDeviceChange>(device, InputDeviceChange.Removed));
		}

		/// <summary>
		/// No devices plugged in, no listeners, no changes queued.
		/// </summary>
		internal static void Reset()
		{
			onDeviceChange = null;
			devices.Clear();
			queued.Clear();
		}

		/// <summary>
		/// Raises the changes made since the last frame, oldest first.
		/// </summary>
		internal static void RaiseQueued()
		{
			var changes = queued.ToArray();
			queued.Clear();
			foreach (var change in changes)
				onDeviceChange?.Invoke(change.Key, change.Value);
		}
	}
}

namespace UnityEngine.InputSystem.Layouts
{
	/// <summary>
	/// What the device reports about itself; the devices never give null strings.
	/// </summary>
	public struct InputDeviceDescription
	{
		public string manufacturer { get; internal set; }
		public string product { get; internal set; }
	}
}

namespace UnityEngine.InputSystem.Utilities
{
	public struct ReadOnlyArray<TValue>
	{
		readonly TValue[] array;
		public ReadOnlyArray(TValue[] array) { this.array = array; }
		public int Count => array.Length;
		public TValue this[int index] => array[index];
	}
}

// src imports these namespaces but uses nothing from them.
namespace UnityEngine.InputSystem.LowLevel { }
namespace UnityEngine.InputSystem.HID { }
