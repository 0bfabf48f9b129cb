/*
 * Serves as the base for one physical controller. A subclass's UpdateButtons reports each control
 * through PressButton, and ProcessInput turns those states into Left, Right, Jump and Drop on two
 * PlayerControllers registered with the PlayerControllerManager. Without split mode the whole pad
 * drives the primary controller. Pressing Back toggles split mode, where the left half drives the
 * primary controller and the right half drives the right-hand one. Subclasses must set name and
 * call Initialise before ProcessInput runs, because Initialise allocates the button arrays and
 * names the controllers from name.
 */
using Unity.IO.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

public class ControlPad
{
    public enum Control
    {
        NONE,

        FACE_NORTH,
        FACE_SOUTH,
        FACE_EAST,
        FACE_WEST,

        BACK,
        START,

        BUMPER_LEFT,
        BUMPER_RIGHT,

        TRIGGER_LEFT,
        TRIGGER_RIGHT,

        DPAD_LEFT,
        DPAD_RIGHT,
        DPAD_UP,
        DPAD_DOWN,

        LSTICK_LEFT,
        LSTICK_RIGHT,
        LSTICK_UP,
        LSTICK_DOWN,
        LSTICK_PRESS,

        RSTICK_LEFT,
        RSTICK_RIGHT,
        RSTICK_UP,
        RSTICK_DOWN,
        RSTICK_PRESS,

        TOTAL,
    };

    public delegate void StatusUpdate();

    protected bool active = true;
    public string name;
    protected bool[] button_down;
    /// <summary>
    /// button_down holds each control's held state, indexed by enum value. button_pressed is true
    /// only on the frame a control goes from up to down, and ProcessInput clears it first.
    /// </summary>
    protected bool[] button_pressed;

    private PlayerController player_controller;
    private PlayerController player_controller_righthand;
    /// <summary>
    /// This class only ever sets input_detected to true. split chooses the mapping used in
    /// ProcessInput.
    /// </summary>
    public bool input_detected, split;
    private PlayerControllerManager pcm;
    private StatusUpdate status_callback;
    private bool init;

    /// <summary>
    /// Any face button jumps, and left, right and down accept either the D-pad or the left stick.
    /// </summary>
    private Control[] jump_variants = new Control[4] { Control.FACE_SOUTH, Control.FACE_NORTH, Control.FACE_EAST, Control.FACE_WEST };
    private Control[] left_variants = new Control[2] { Control.DPAD_LEFT, Control.LSTICK_LEFT };
    private Control[] right_variants = new Control[2] { Control.DPAD_RIGHT, Control.LSTICK_RIGHT };
    private Control[] down_variants = new Control[2] { Control.DPAD_DOWN, Control.LSTICK_DOWN };

    /// <summary>
    /// In split mode the right-hand player uses the face buttons as a D-pad alongside the right
    /// stick, so its jump and drop move to BUMPER_RIGHT.
    /// </summary>
    private Control[] left_variants_righthand = new Control[2] { Control.FACE_WEST, Control.RSTICK_LEFT };
    private Control[] right_variants_righthand = new Control[2] { Control.FACE_EAST, Control.RSTICK_RIGHT };
    private Control[] down_variants_righthand = new Control[2] { Control.FACE_SOUTH, Control.RSTICK_DOWN };

    public ControlPad(PlayerControllerManager pcm, StatusUpdate callback)
    {
        this.pcm = pcm;
        status_callback = callback;
    }

    protected void Initialise()
    {
        button_down = new bool[(int)Control.TOTAL];
        button_pressed = new bool[(int)Control.TOTAL];
        for (int i = 0; i < (int)Control.TOTAL; i++)
        {
            button_down[i] = false;
            button_pressed[i] = false;
        }

        player_controller = new PlayerController(name + " (Primary)");
        player_controller_righthand = new PlayerController(name + " (Right)");

        pcm.Add(player_controller);
        pcm.Add(player_controller_righthand);

        init = true;
    }

    public void ProcessInput()
    {
        if (!active)
            return;

        // clear press accumulator
        for (int i = 0; i < (int)Control.TOTAL; i++)
            button_pressed[i] = false;

        // get device-specific button inputs
        UpdateButtons();

        // check if split button has been pressed
        if (button_pressed[(int)Control.BACK])
        {
            // Back is read through the press flag, so holding it toggles split only once. The
            // callback lets the owner refresh its status text.
            split = !split;
            status_callback();
        }

        // In whole-pad mode, holding down turns a face button into Drop instead of Jump.
        if (!split)
        {
            SetPressed(player_controller, PlayerController.Button.LEFT, GetDown(left_variants));
            SetPressed(player_controller, PlayerController.Button.RIGHT, GetDown(right_variants));

            if (GetDown(down_variants))
            {
                // Drop uses the press edge, so it fires for one frame per face-button press while
                // down is held. Jump follows the held state instead.
                player_controller.SetPressed(PlayerController.Button.DROP, GetPressed(jump_variants));
                player_controller.SetPressed(PlayerController.Button.JUMP, false);
            }
            else
            {
                SetPressed(player_controller, PlayerController.Button.JUMP, GetDown(jump_variants));
                player_controller.SetPressed(PlayerController.Button.DROP, false);
            }

            // The right-hand player lets go of everything while the pad is not split.
            player_controller_righthand.SetPressed(PlayerController.Button.LEFT, false);
            player_controller_righthand.SetPressed(PlayerController.Button.RIGHT, false);
            player_controller_righthand.SetPressed(PlayerController.Button.JUMP, false);
            player_controller_righthand.SetPressed(PlayerController.Button.DROP, false);
        }
        else
        {
            // normal mode
            SetPressed(player_controller, PlayerController.Button.LEFT, GetDown(left_variants));
            SetPressed(player_controller, PlayerController.Button.RIGHT, GetDown(right_variants));

            // Both jump and drop follow the held bumper here, unlike the edge-based Drop of
            // whole-pad mode.
            if (GetDown(down_variants))
            {
                SetPressed(player_controller, PlayerController.Button.DROP, Control.BUMPER_LEFT);
                player_controller.SetPressed(PlayerController.Button.JUMP, false);
            }
            else
            {
                SetPressed(player_controller, PlayerController.Button.JUMP, Control.BUMPER_LEFT);
                player_controller.SetPressed(PlayerController.Button.DROP, false);
            }

            // other hand
            SetPressed(player_controller_righthand, PlayerController.Button.LEFT, GetDown(left_variants_righthand));
            SetPressed(player_controller_righthand, PlayerController.Button.RIGHT, GetDown(right_variants_righthand));

            // FACE_SOUTH is this player's down, so holding it switches BUMPER_RIGHT from Jump to
            // Drop.
            if (GetDown(down_variants_righthand))
            {
                SetPressed(player_controller_righthand, PlayerController.Button.DROP, Control.BUMPER_RIGHT);
                player_controller_righthand.SetPressed(PlayerController.Button.JUMP, false);
            }
            else
            {
                SetPressed(player_controller_righthand, PlayerController.Button.JUMP, Control.BUMPER_RIGHT);
                player_controller_righthand.SetPressed(PlayerController.Button.DROP, false);
            }
        }
    }

    void SetPressed(PlayerController pc, PlayerController.Button pc_button, bool pressed)
    {
        pc.SetPressed(pc_button, pressed);
    }

    void SetPressed(PlayerController pc, PlayerController.Button pc_button, Control controller_button)
    {
        pc.SetPressed(pc_button, button_down[(int)controller_button]);
    }

    protected virtual void UpdateButtons() { }

    /// <summary>
    /// Returns true if any listed control is held, and false for an empty list.
    /// </summary>
    bool GetDown(Control[] variants)
    {
        for (int i = 0; i < variants.Length; i++)
        {
            if (button_down[(int)variants[i]])
                return true;
        }
        return false;
    }

    bool GetPressed(Control[] variants)
    {
        for (int i = 0; i < variants.Length; i++)
        {
            if (button_pressed[(int)variants[i]])
                return true;
        }
        return false;
    }

    protected void PressButton(Control type, bool pressed)
    {
        if (pressed)
            input_detected = true;
        // A press edge is recorded only when the control was not already held, which is why this
        // check must come before button_down is updated. A button held across frames therefore
        // yields one press.
        if (pressed && !button_down[(int)type])
            button_pressed[(int)type] = true;
        button_down[(int)type] = pressed;
    }

    public virtual bool InputDetected()
    {
        if (!active)
            return false;

        // Only held controls are reported, so this is true on every frame a button stays down.
        for (int i = 0; i < (int)Control.TOTAL; i++)
        {
            if (button_down[i])
                return true;
        }
        return false;
    }

    public void SetActive(bool b)
    {
        active = b;
        player_controller.SetActive(active);
    }

    public bool IsActive()
    {
        return active;
    }

    public virtual int GetDeviceID()
    {
        // -1 marks a pad with no device, and the manager compares this value with
        // InputDevice.deviceId.
        return -1;
    }


    public bool HasAssignedPlayerControllers()
    {
        return player_controller.IsAssigned() || player_controller_righthand.IsAssigned();
    }

    public bool Pressed(Control btn)
    {
        // Returns false until Initialise has allocated the arrays.
        if (!init)
            return false;
        return button_pressed[(int)btn];
    }
}
