/// <summary>
/// Reads four keys of the current keyboard and turns them into left, right, jump and drop. The
/// layout chosen in the constructor sets both the keys and the display name, so several instances
/// can share one keyboard with different keys. CustomInput polls the keys each time the controller
/// is processed.
/// </summary>
public class PlayerController_Keyboard : PlayerController
{
    private enum Keys
    {
        LEFT,
        RIGHT,
        UP,
        DOWN,

        TOTAL
    }
    
    public enum Type
    {
        ARROWS,
        WSAD,
        ARCADE1,
        ARCADE2
    }
    
    /// <summary>
    /// Indexed by the private Keys enum, which is separate from Button; the constructor's layout
    /// fills each slot.
    /// </summary>
    UnityEngine.InputSystem.Controls.ButtonControl[] keys;

    public PlayerController_Keyboard(Type type) : base()
    {
        UnityEngine.InputSystem.Keyboard keyboard = UnityEngine.InputSystem.Keyboard.current;
        keys = new UnityEngine.InputSystem.Controls.ButtonControl[(int)Keys.TOTAL];
        for (int i = 0; i < (int)Keys.TOTAL; i++)
        {
            keys[i] = null;
        }
        switch (type)
        {
            case Type.ARROWS:
                name = "Keyboard (Arrows)";
                keys[(int)Keys.UP] = keyboard.upArrowKey;
                keys[(int)Keys.DOWN] = keyboard.downArrowKey;
                keys[(int)Keys.LEFT] = keyboard.leftArrowKey;
                keys[(int)Keys.RIGHT] = keyboard.rightArrowKey;
                break;
            case Type.WSAD:
                name = "Keyboard (WSAD)";
                keys[(int)Keys.UP] = keyboard.wKey;
                keys[(int)Keys.DOWN] = keyboard.sKey;
                keys[(int)Keys.LEFT] = keyboard.aKey;
                keys[(int)Keys.RIGHT] = keyboard.dKey;
                break;
            case Type.ARCADE1:
                name = "Keyboard (YHGJ)";
                keys[(int)Keys.UP] = keyboard.yKey;
                keys[(int)Keys.DOWN] = keyboard.hKey;
                keys[(int)Keys.LEFT] = keyboard.gKey;
                keys[(int)Keys.RIGHT] = keyboard.jKey;
                break;
            case Type.ARCADE2:
                name = "Keyboard (P:L\")";
                keys[(int)Keys.UP] = keyboard.pKey;
                keys[(int)Keys.DOWN] = keyboard.semicolonKey;
                keys[(int)Keys.LEFT] = keyboard.lKey;
                keys[(int)Keys.RIGHT] = keyboard.quoteKey;
                break;
        }
    }

    protected override void CustomInput()
    {
        SetPressed(Button.LEFT, keys[(int)Keys.LEFT].isPressed);
        SetPressed(Button.RIGHT, keys[(int)Keys.RIGHT].isPressed);
        // UP maps to JUMP and DOWN to DROP. LEFT is reported before RIGHT, so when both go down in
        // the same poll LEFT stays and SetPressed drops RIGHT.
        SetPressed(Button.JUMP, keys[(int)Keys.UP].isPressed);
        SetPressed(Button.DROP, keys[(int)Keys.DOWN].isPressed);
    }
}
