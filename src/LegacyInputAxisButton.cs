/*
 * Reads a legacy Input Manager axis by name as a button, pressed when it is beyond 0.5 toward the
 * chosen sign.
 */
using UnityEngine;

public class LegacyInputAxisButton
{
	public string input_name;

	private bool axis_positive = true;

	public LegacyInputAxisButton(string input_name, bool axis_positive = true)
	{
		this.input_name = input_name;
		this.axis_positive = axis_positive;
	}

	public bool Down()
	{
		if (axis_positive)
		{
			return Input.GetAxis(input_name) > 0.5f;
		}
		return Input.GetAxis(input_name) < -0.5f;
	}
}
