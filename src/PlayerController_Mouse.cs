/// <summary>
/// Maps mouse buttons to controller buttons: left and right steer, middle drops, and both together
/// jump.
/// </summary>
public class PlayerController_Mouse : PlayerController
{
    UnityEngine.InputSystem.Mouse mouse_device;
    public PlayerController_Mouse() : base()
    {
        name = "Mouse";
        mouse_device = UnityEngine.InputSystem.Mouse.current;
    }

    protected override void CustomInput()
    {
        SetPressed(Button.LEFT, mouse_device.leftButton.isPressed);
        SetPressed(Button.RIGHT, mouse_device.rightButton.isPressed);
        SetPressed(Button.DROP, mouse_device.middleButton.isPressed);
        // With both buttons held, the direction held first stays down and JUMP is pressed as well.
        SetPressed(Button.JUMP, mouse_device.leftButton.isPressed && mouse_device.rightButton.isPressed);
    }

}
