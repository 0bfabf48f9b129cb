/// <summary>
/// Holds the button state for one input source: which buttons are down, which went down or up since
/// the last ResetPressed, and whether any press happened. Subclasses override CustomInput to poll a
/// device and report through SetPressed, while the AI drives a plain instance by calling SetPressed
/// itself. A controller can be tied to one PlayerCharacter, and SetActive(false) freezes it.
/// </summary>
public class PlayerController
{
    public string name;

    public enum Button
    {
        NONE,
        LEFT,
        RIGHT,
        JUMP,
        DROP,
        CONFIRM,
        BACK,

        TOTAL
    }

    /// <summary>
    /// Indexed by Button. button_down is the held state; button_pressed and button_released are
    /// edge flags that stay set until ResetPressed clears them.
    /// </summary>
    bool[] button_down;
    bool[] button_pressed;
    bool[] button_released;
    bool input_detected;

    public float time_since_last_moved;

    bool active = true;
    protected PlayerCharacter player_character;

    public PlayerController(string name = "(None)")
    {
        this.name = name;
        button_down = new bool[(int)Button.TOTAL];
        button_pressed = new bool[(int)Button.TOTAL];
        button_released = new bool[(int)Button.TOTAL];

        for (int i = 0; i < (int)PlayerController.Button.TOTAL; i++)
        {
            button_down[i] = false;
            button_pressed[i] = false;
            button_released[i] = false;
        }
    }

    public void ProcessInput()
    {
        if(active == true)
        {
            CustomInput();
        }
    }

    protected virtual void CustomInput()
    {
        //Override me
    }

    /// <summary>
    /// Ignored while inactive. A direction press is dropped while the opposite direction is held,
    /// so the direction held first wins.
    /// </summary>
    public void SetPressed(PlayerController.Button type, bool pressed)
    {
        if (active == false)
            return;

        if (type == Button.LEFT && pressed == true && button_down[(int)Button.RIGHT] == true)//Canceling out inputs
        {
            return;
        }
        if (type == Button.RIGHT && pressed == true && button_down[(int)Button.LEFT] == true)
        {
            return;
        }
        if(pressed == true)
        {
            input_detected = true;
        }
        // Edges are recorded only on a change, so repeated calls with the same value leave the
        // pressed and released flags alone.
        if (pressed == true && button_down[(int)type] == false)
        {
            button_pressed[(int)type] = true;
        }
        if (pressed == false && button_down[(int)type] == true)
        {
            button_released[(int)type] = true;
        }
        button_down[(int)type] = pressed;
    }

    /// <summary>
    /// Clears the edge flags and input_detected but leaves button_down as it is.
    /// </summary>
    public void ResetPressed()
    {
        for (int i = 0; i < button_pressed.Length; i++)
        {
            button_pressed[i] = false;
            button_released[i] = false;
        }
        input_detected = false;
    }

    public bool Get(PlayerController.Button btn)
    {
        return button_down[(int)btn];
    }

    public bool GetPressed(PlayerController.Button btn)
    {
        return button_pressed[(int)btn];
    }

    public bool GetReleased(PlayerController.Button btn)
    {
        return button_released[(int)btn];
    }

    public string GetName()
    {
        return name;
    }

    public bool InputDetected()
    {
        return input_detected;
    }

    public void SetActive(bool b)
    {
        active = b;
    }

    public bool IsActive()
    {
        return active;
    }

    public void Assign(PlayerCharacter player)
    {
        player_character = player;
    }

    /// <summary>
    /// Clearing input_detected means the controller must see a new press before DetectUnassigned
    /// offers it again.
    /// </summary>
    public void Unassign()
    {
        player_character = null;
        input_detected = false;
    }

    public bool IsAssigned()
    {
        return (player_character != null);
    }
}
