/*
 * Wraps either an Input System button or one half of an axis as a single pressed or not-pressed
 * control. Down uses the button when one was given; otherwise it tests whether the axis is beyond
 * 0.5 in the chosen direction.
 */
using UnityEngine.InputSystem.Controls;

public class InputSystemAxisButton
{
	private ButtonControl button;

	private AxisControl axis;

	private bool axis_positive = true;

	public InputSystemAxisButton(ButtonControl button)
	{
		this.button = button;
	}

	public InputSystemAxisButton(AxisControl axis, bool axis_positive)
	{
		this.axis = axis;
		this.axis_positive = axis_positive;
	}

	public bool Down()
	{
		if (button != null)
		{
			return ButtonDown();
		}
		return AxisDown();
	}

	private bool ButtonDown()
	{
		return button.isPressed;
	}

	private bool AxisDown()
	{
		if (axis_positive)
		{
			return axis.ReadValue() > 0.5f;
		}
		return axis.ReadValue() < -0.5f;
	}
}
