// Plain stand-in for Unity's Input System package (com.unity.inputsystem): the device list, the
// device-change event, and the small namespaces src imports. The player (stubs/Player.cs) plugs
// devices in and out between frames; nothing here talks to real hardware.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
	public enum InputDeviceChange
	{
		Added,
		Removed,
		Disconnected,
		Reconnected,
		Enabled,
		Disabled,
		UsageChanged,
		ConfigurationChanged,
		SoftReset,
		HardReset
	}

	public static class InputSystem
	{
		/// <summary>Raised on the main thread between frames, by the player.</summary>
		public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

		/// <summary>Plugged-in gamepads and joysticks, in the order they were added.</summary>
		internal static readonly List<InputDevice> devices = new List<InputDevice>();

		static readonly List<(InputDevice, InputDeviceChange)> queued = new List<(InputDevice, InputDeviceChange)>();

		internal static void AddDevice(InputDevice device)
		{
			if (devices.Contains(device))
				return;
			devices.Add(device);
			queued.Add((device, InputDeviceChange.Added));
		}

		internal static void RemoveDevice(InputDevice device)
		{
			if (!devices.Remove(device))
				return;
			device.Release();
			queued.Add((device, InputDeviceChange.Removed));
		}

		/// <summary>No devices plugged in, no listeners, no changes queued.</summary>
		internal static void Reset()
		{
			onDeviceChange = null;
			devices.Clear();
			queued.Clear();
		}

		/// <summary>Raises the changes made since the last frame, oldest first.</summary>
		internal static void RaiseQueued()
		{
			var changes = queued.ToArray();
			queued.Clear();
			foreach (var (device, change) in changes)
				onDeviceChange?.Invoke(device, change);
		}
	}
}

namespace UnityEngine.InputSystem.Layouts
{
	/// <summary>What the device reports about itself; the strings are never null.</summary>
	public struct InputDeviceDescription
	{
		string _manufacturer, _product;
		public string manufacturer { get => _manufacturer ?? ""; set => _manufacturer = value; }
		public string product { get => _product ?? ""; set => _product = value; }
	}
}

namespace UnityEngine.InputSystem.Utilities
{
	public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
	{
		readonly TValue[] array;
		public ReadOnlyArray(TValue[] array) { this.array = array ?? new TValue[0]; }
		public int Count => array == null ? 0 : array.Length;
		public TValue this[int index] => array[index];
		public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? new TValue[0])).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

// src imports these namespaces but uses nothing from them; one type each makes the import resolve.
namespace UnityEngine.InputSystem.LowLevel
{
	public struct InputEventPtr { }
}

namespace UnityEngine.InputSystem.HID
{
	public static class HIDSupport { }
}
