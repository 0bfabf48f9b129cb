/*
 * Adapts an Input System Gamepad to ControlPad by looking up one button control for each
 * ControlPad.Control through fixed child paths. The constructor fills button_control, indexed by
 * each Control's integer value, and then calls Initialise. UpdateButtons passes each found
 * control's pressed state to PressButton.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public class ControlPad_Gamepad : ControlPad
{
	private Gamepad gamepad_device;

	private ButtonControl[] button_control;

	/// <summary>
	/// Scratch reference reused by UpdateButtons on each pass.
	/// </summary>
	private ButtonControl btn;

	public ControlPad_Gamepad(Gamepad gamepad, PlayerControllerManager pcm, StatusUpdate callback)
		: base(pcm, callback)
	{
		gamepad_device = gamepad;
		name = gamepad_device.displayName;
		button_control = new ButtonControl[(int)Control.TOTAL];
		Add(Control.FACE_NORTH, "buttonNorth");
		Add(Control.FACE_SOUTH, "buttonSouth");
		Add(Control.FACE_EAST, "buttonEast");
		Add(Control.FACE_WEST, "buttonWest");
		Add(Control.BACK, "select");
		Add(Control.START, "start");
		Add(Control.BUMPER_LEFT, "leftShoulder");
		Add(Control.BUMPER_RIGHT, "rightShoulder");
		Add(Control.TRIGGER_LEFT, "leftTrigger");
		Add(Control.TRIGGER_RIGHT, "rightTrigger");
		Add(Control.DPAD_LEFT, "dpad/left");
		Add(Control.DPAD_RIGHT, "dpad/right");
		Add(Control.DPAD_UP, "dpad/up");
		Add(Control.DPAD_DOWN, "dpad/down");
		Add(Control.LSTICK_LEFT, "leftStick/left");
		Add(Control.LSTICK_RIGHT, "leftStick/right");
		Add(Control.LSTICK_UP, "leftStick/up");
		Add(Control.LSTICK_DOWN, "leftStick/down");
		Add(Control.LSTICK_PRESS, "leftStickPress");
		Add(Control.RSTICK_LEFT, "rightStick/left");
		Add(Control.RSTICK_RIGHT, "rightStick/right");
		Add(Control.RSTICK_UP, "rightStick/up");
		Add(Control.RSTICK_DOWN, "rightStick/down");
		Add(Control.RSTICK_PRESS, "rightStickPress");
		Initialise();
	}

	/// <summary>
	/// TryGetChildControl gives null for a path the device lacks. That slot, like one whose control
	/// is not a ButtonControl, stays null, is logged, and is later skipped by UpdateButtons.
	/// </summary>
	private void Add(Control control_index, string control_name)
	{
		InputControl inputControl = gamepad_device.TryGetChildControl(control_name);
		if (inputControl != null && inputControl is ButtonControl)
		{
			button_control[(int)control_index] = (ButtonControl)inputControl;
		}
		if (button_control[(int)control_index] == null)
		{
			Debug.Log("Couldn't find " + control_name);
		}
	}

	/// <summary>
	/// Slot 0 (NONE) is never filled, so the null check skips it along with any controls the device
	/// lacks.
	/// </summary>
	protected override void UpdateButtons()
	{
		for (int i = 0; i < button_control.Length; i++)
		{
			btn = button_control[i];
			if (btn != null)
			{
				PressButton((Control)i, btn.isPressed);
			}
		}
	}

	public override int GetDeviceID()
	{
		return gamepad_device.deviceId;
	}
}
