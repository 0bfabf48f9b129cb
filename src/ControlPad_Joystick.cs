/*
 * Adapts an Input System Joystick of unknown layout to ControlPad with user-editable mappings. The
 * constructor collects every raw control it can find into two parallel lists: the control object,
 * and a generic name such as "dpad up", "axis 3 +" or "button 4". MapControl binds each
 * ControlPad.Control to one raw entry by name through live_buttons, as
 * ControlPadMapper.LoadMapping and remap passes do. UpdateButtons then feeds the bound entries to
 * PressButton. The mapping file name is built from the device's manufacturer and product strings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;

public class ControlPad_Joystick : ControlPad, IMappableControlPad
{
	private Joystick joystick_device;

	public string manufacturer;

	public string product;

	public string mapping_filename;

	public string subfolder;

	/// <summary>
	/// Parallel to original_control_names, so one index gives a raw control and its generic name;
	/// mapping files store those names.
	/// </summary>
	private List<InputSystemAxisButton> original_control_buttons;

	private List<string> original_control_names;

	public bool recognised;

	/// <summary>
	/// Binding of each Control into original_control_buttons, indexed by the Control's value. Null
	/// means unbound, and every slot stays null until MapControl runs.
	/// </summary>
	private InputSystemAxisButton[] live_buttons;

	public ControlPad_Joystick(Joystick joystick, PlayerControllerManager pcm, StatusUpdate callback)
		: base(pcm, callback)
	{
		joystick_device = joystick;
		InputDeviceDescription description = joystick_device.description;
		manufacturer = description.manufacturer;
		product = description.product;
		// A part that sanitises to empty becomes "Unknown". For example, no manufacturer string
		// and a product that sanitises to "Pad" give "Unknown - Pad.txt".
		string sanitised_manufacturer = Main.SanitiseFilenameLoose(manufacturer);
		string sanitised_product = Main.SanitiseFilenameLoose(product);
		if (sanitised_manufacturer == "")
		{
			sanitised_manufacturer = "Unknown";
		}
		if (sanitised_product == "")
		{
			sanitised_product = "Unknown";
		}
		mapping_filename = sanitised_manufacturer + " - " + sanitised_product + ".txt";
		subfolder = "InputSystem/";
		name = product;
		original_control_buttons = new List<InputSystemAxisButton>();
		original_control_names = new List<string>();
		TryAddOriginalButtonControl("dpad left", "hat/left");
		TryAddOriginalButtonControl("dpad right", "hat/right");
		TryAddOriginalButtonControl("dpad up", "hat/up");
		TryAddOriginalButtonControl("dpad down", "hat/down");
		TryAddOriginalButtonControl("stick left", "stick/left");
		TryAddOriginalButtonControl("stick right", "stick/right");
		TryAddOriginalButtonControl("stick up", "stick/up");
		TryAddOriginalButtonControl("stick down", "stick/down");
		// Each found axis adds two half-axis entries, such as "axis 3 +" and "axis 3 -".
		TryAddOriginalAxisControl("axis 3", "rz");
		TryAddOriginalAxisControl("axis 4", "z");
		// A device with a "trigger" control names it "button 1", and the numbered paths then start
		// at button2; otherwise they start at button1. The loop stops at the first missing number.
		// For example, trigger plus button2 to button6 give "button 1" to "button 6".
		int first_button = 1;
		if (TryAddOriginalButtonControl("button 1", "trigger"))
		{
			first_button = 2;
		}
		for (int i = first_button; i < 100; i++)
		{
			if (!TryAddOriginalButtonControl("button " + i, "button" + i))
			{
				break;
			}
		}
		live_buttons = new InputSystemAxisButton[(int)Control.TOTAL];
		for (int j = 0; j < (int)Control.TOTAL; j++)
		{
			live_buttons[j] = null;
		}
		Initialise();
	}

	/// <summary>
	/// Adds nothing and returns false when the path is missing or is not a ButtonControl.
	/// </summary>
	private bool TryAddOriginalButtonControl(string generic_name, string unity_path)
	{
		InputControl inputControl = joystick_device.TryGetChildControl(unity_path);
		if (inputControl == null || !(inputControl is ButtonControl))
		{
			return false;
		}
		original_control_buttons.Add(new InputSystemAxisButton((ButtonControl)inputControl));
		original_control_names.Add(generic_name);
		return true;
	}

	/// <summary>
	/// The positive half is added first, so one found axis adds two entries to each list.
	/// </summary>
	private bool TryAddOriginalAxisControl(string generic_name, string unity_path)
	{
		InputControl inputControl = joystick_device.TryGetChildControl(unity_path);
		if (inputControl == null || !(inputControl is AxisControl))
		{
			return false;
		}
		original_control_buttons.Add(new InputSystemAxisButton((AxisControl)inputControl, axis_positive: true));
		original_control_buttons.Add(new InputSystemAxisButton((AxisControl)inputControl, axis_positive: false));
		original_control_names.Add(generic_name + " +");
		original_control_names.Add(generic_name + " -");
		return true;
	}

	protected override void UpdateButtons()
	{
		for (int i = 0; i < live_buttons.Length; i++)
		{
			if (live_buttons[i] != null)
			{
				PressButton((Control)i, live_buttons[i].Down());
			}
		}
	}

	/// <summary>
	/// An unbound control reads as not pressed.
	/// </summary>
	bool IMappableControlPad.TestPressed(Control controller_button)
	{
		if (live_buttons[(int)controller_button] == null)
		{
			return false;
		}
		return live_buttons[(int)controller_button].Down() ? true : false;
	}

	public void TestValues()
	{
		for (int i = 0; i < original_control_buttons.Count; i++)
		{
			Debug.Log("original control " + i + " (" + original_control_names[i] + ") is " + original_control_buttons[i]);
		}
	}

	/// <summary>
	/// List order decides which raw control wins: hat, then stick, then axes, then buttons. Entries
	/// cleared by ClearStuckButtons are skipped, and the result is empty when nothing is pressed.
	/// </summary>
	string IMappableControlPad.GetPressedOriginalControlName()
	{
		for (int i = 0; i < original_control_buttons.Count; i++)
		{
			if (original_control_buttons[i] != null && original_control_buttons[i].Down())
			{
				return original_control_names[i];
			}
		}
		return "";
	}

	/// <summary>
	/// A name not in the list, including the empty string, leaves the control unbound.
	/// </summary>
	void IMappableControlPad.MapControl(Control index, string original_control_name)
	{
		live_buttons[(int)index] = ButtonFromName(original_control_name);
	}

	void IMappableControlPad.Recognised(bool b)
	{
		recognised = b;
	}

	string IMappableControlPad.GetMappingFilename()
	{
		return mapping_filename;
	}

	string IMappableControlPad.GetSubfolder()
	{
		return subfolder;
	}

	/// <summary>
	/// Returns null for an unknown name, and also for a name whose entry ClearStuckButtons has
	/// cleared.
	/// </summary>
	private InputSystemAxisButton ButtonFromName(string original_control_name)
	{
		int list_index = original_control_names.IndexOf(original_control_name);
		if (list_index == -1)
		{
			return null;
		}
		return original_control_buttons[list_index];
	}

	string IMappableControlPad.GetDisplayName()
	{
		return product;
	}

	bool IMappableControlPad.IsRecognised()
	{
		return recognised;
	}

	/// <summary>
	/// Clears list entries that read as pressed right now, so they no longer win
	/// GetPressedOriginalControlName. Their names stay, so ButtonFromName returns null for them
	/// from then on. Slots in live_buttons that were already bound keep their own reference.
	/// </summary>
	void IMappableControlPad.ClearStuckButtons()
	{
		for (int i = 0; i < original_control_buttons.Count; i++)
		{
			if (original_control_buttons[i] != null && original_control_buttons[i].Down())
			{
				original_control_buttons[i] = null;
			}
		}
	}

	public override int GetDeviceID()
	{
		return joystick_device.deviceId;
	}
}
