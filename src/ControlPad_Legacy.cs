/*
 * Adapts a joystick read through Unity's legacy Input Manager to ControlPad, identified only by
 * its joystick index. The constructor prebuilds 8 axes as 16 half-axis entries named "A0+" and
 * "A0-" onward, and 20 buttons named "B0" to "B19". The pad starts inactive. InputDetected polls
 * every raw entry, and the first press while inactive runs InitLegacy. InitLegacy names the pad
 * from Input.GetJoystickNames, loads its mapping through the shared ControlPadMapper and activates
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControlPad_Legacy : ControlPad, IMappableControlPad
{
	private static int total_axis = 8;

	private static int total_buttons = 20;

	private int joystick_index;

	public string product;

	public string mapping_filename;

	public string subfolder;

	private List<LegacyInputAxisButton> original_control_buttons;

	private List<string> original_control_names;

	public bool recognised;

	/// <summary>
	/// Binding of each Control into original_control_buttons; null means unbound.
	/// </summary>
	private LegacyInputAxisButton[] live_buttons;

	private int index;

	private ControlPadMapper cpm;

	public ControlPad_Legacy(int index, PlayerControllerManager pcm, ControlPadMapper controlpad_mapper, StatusUpdate callback)
		: base(pcm, callback)
	{
		cpm = controlpad_mapper;
		this.index = index;
		original_control_buttons = new List<LegacyInputAxisButton>();
		original_control_names = new List<string>();
		for (int i = 0; i < total_axis; i++)
		{
			AddOriginalAxisControl("A" + i);
		}
		for (int j = 0; j < total_buttons; j++)
		{
			AddOriginalButtonControl("B" + j);
		}
		live_buttons = new LegacyInputAxisButton[(int)Control.TOTAL];
		for (int k = 0; k < (int)Control.TOTAL; k++)
		{
			live_buttons[k] = null;
		}
		// product, mapping_filename and subfolder are set only in InitLegacy, so no mapping can be
		// loaded before the pad activates.
		active = false;
	}

	private void AddOriginalButtonControl(string generic_name)
	{
		// The input name is "Joy", then the 1-based joystick number, then the generic name; for
		// example, index 2 and "B5" give "Joy3B5". Buttons are also read through GetAxis.
		original_control_buttons.Add(new LegacyInputAxisButton("Joy" + (index + 1) + generic_name));
		original_control_names.Add(generic_name);
	}

	private void AddOriginalAxisControl(string generic_name)
	{
		original_control_buttons.Add(new LegacyInputAxisButton("Joy" + (index + 1) + generic_name));
		// Both halves share one input name and differ only in the sign they test.
		original_control_buttons.Add(new LegacyInputAxisButton("Joy" + (index + 1) + generic_name, axis_positive: false));
		original_control_names.Add(generic_name + "+");
		original_control_names.Add(generic_name + "-");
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

	bool IMappableControlPad.TestPressed(Control controller_button)
	{
		if (live_buttons[(int)controller_button] == null)
		{
			return false;
		}
		return live_buttons[(int)controller_button].Down() ? true : false;
	}

	string IMappableControlPad.GetPressedOriginalControlName()
	{
		for (int i = 0; i < original_control_buttons.Count; i++)
		{
			if (original_control_buttons[i] != null && original_control_buttons[i].Down())
			{
				// The button came from this list, so NameFromButton's index lookup finds its own
				// slot and returns that slot's name.
				return NameFromButton(original_control_buttons[i]);
			}
		}
		return "";
	}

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

	string IMappableControlPad.GetDisplayName()
	{
		return product;
	}

	bool IMappableControlPad.IsRecognised()
	{
		return recognised;
	}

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

	private string NameFromButton(LegacyInputAxisButton btn)
	{
		int list_index = original_control_buttons.IndexOf(btn);
		if (list_index == -1)
		{
			return "";
		}
		return original_control_names[list_index];
	}

	private LegacyInputAxisButton ButtonFromName(string original_control_name)
	{
		int list_index = original_control_names.IndexOf(original_control_name);
		if (list_index == -1)
		{
			return null;
		}
		return original_control_buttons[list_index];
	}

	/// <summary>
	/// Any pressed raw entry counts as input, bound or not. The first one seen while inactive
	/// triggers InitLegacy before true is returned.
	/// </summary>
	public override bool InputDetected()
	{
		for (int i = 0; i < original_control_buttons.Count; i++)
		{
			if (original_control_buttons[i] != null && original_control_buttons[i].Down())
			{
				if (!active)
				{
					InitLegacy();
				}
				return true;
			}
		}
		return false;
	}

	private void InitLegacy()
	{
		string[] joystickNames = Input.GetJoystickNames();
		product = "Unknown Gamepad";
		// Unity may report fewer names than indices, or an empty name, and then the placeholder
		// name is kept.
		if (index < joystickNames.Length && joystickNames[index] != "")
		{
			product = joystickNames[index];
		}
		// A non-empty sanitised name replaces product and becomes the file name; for example, a
		// name that sanitises to "Pad" gives "Pad.txt" under LegacyInput/.
		string sanitised_product = Main.SanitiseFilenameLoose(product);
		if (sanitised_product != "")
		{
			product = sanitised_product;
		}
		mapping_filename = product + ".txt";
		subfolder = "LegacyInput/";
		name = product;
		Debug.Log("Adding Legacy gamepad " + name + ", index: " + index);
		// Loading reads mapping_filename and subfolder, so it must come after they are set.
		cpm.LoadMapping(this);
		active = true;
		Initialise();
	}
}
