/*
 * Keeps the list of ControlPads and decides which one counts as current. In legacy mode it creates
 * eight ControlPad_Legacy pads up front. Otherwise it creates a pad for each connected Gamepad and
 * Joystick and follows InputSystem device changes, reactivating a known device rather than adding
 * it twice. Unplugged pads stay in the list but are inactive. ProcessInput runs every pad each
 * frame and keeps the public status text in step with pad count, removals and split mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ControlPadManager
{
    public delegate void Callback();

    private List<ControlPad> controlpads;
    private ControlPad current;
    private ControlPadMapper controlpad_mapper;
    private PlayerControllerManager player_controller_manager;
    public string status = "";
    /// <summary>
    /// Holds the last seen split flag of the first eight pads, which CheckSplitStatus uses to
    /// notice changes.
    /// </summary>
    bool[] split_status;

    Callback connected_callback;
    Callback disconnected_callback;

    /// <summary>
    /// Set when a pad holding assigned player controllers is unplugged; this class never clears it.
    /// </summary>
    public bool disconnected = false;

    /// <summary>
    /// Kept so Destroy can unsubscribe the same delegate.
    /// </summary>
    private System.Action<InputDevice, InputDeviceChange> device_change;

    public ControlPadManager(bool legacy, PlayerControllerManager player_controller_manager, ControlPadMapper controlpad_mapper, Callback connected_callback = null, Callback disconnected_callback = null)
    {
        this.controlpad_mapper = controlpad_mapper;
        this.connected_callback = connected_callback;
        this.disconnected_callback = disconnected_callback;
        this.player_controller_manager = player_controller_manager;

        controlpads = new List<ControlPad>();

        split_status = new bool[8];
        for (int i = 0; i < split_status.Length; i++)
            split_status[0] = false;

        if (legacy)
            InitialiseLegacyDevices();
        else
            InitialiseInputSystemDevices();
    }

    public void Destroy()
    {
        // In legacy mode this field is null, and removing a null handler has no effect.
        InputSystem.onDeviceChange -= device_change;
    }

    private void InitialiseLegacyDevices()
    {
        for (int i = 0; i < 8; i++)
        {
            // Pads get indices 0 to 7. UpdateStatus is passed in so a split toggle refreshes the
            // text.
            controlpads.Add(new ControlPad_Legacy(i, player_controller_manager, controlpad_mapper, UpdateStatus));
        }
    }

    private void InitialiseInputSystemDevices()
    {
        // Destroy removes this handler.
        InputSystem.onDeviceChange += device_change =
            (device, change) =>
            {
                switch (change)
                {
                    case InputDeviceChange.Added:
                        // New Device.
                        Debug.Log("New device added: name: \"" + device.name + "\", Display name: \"" + device.displayName + "\", Short Display name: \"" + device.shortDisplayName + "\"");
                        AddController(device);
                        break;
                    case InputDeviceChange.Removed:
                        // Device got unplugged.
                        Debug.Log("Device removed: " + device);
                        RemoveController(device);
                        break;
                }
            };

        for (int i = 0; i < Gamepad.all.Count; i++)
            CreateGamepad(Gamepad.all[i]);

        for (int i = 0; i < Joystick.all.Count; i++)
            CreateJoystick(Joystick.all[i]);

        UpdateStatus();
    }

    private void CreateGamepad(Gamepad gamepad)
    {
        controlpads.Add(new ControlPad_Gamepad(gamepad, player_controller_manager, UpdateStatus));
    }

    private void CreateJoystick(Joystick joystick)
    {
        ControlPad_Joystick controlpad = new ControlPad_Joystick(joystick, player_controller_manager, UpdateStatus);
        Debug.Log("Adding mappable controlpad: " + controlpad.name);
        // Only joystick pads go through the mapper; gamepads are created without one.
        controlpad_mapper.LoadMapping(controlpad);
        controlpads.Add(controlpad);
    }

    public void AddController(InputDevice pad)
    {
        bool found = false;
        for (int i = 0; i < controlpads.Count; i++)
        {
            // Matching on deviceId lets a re-plugged device reuse its old pad and player
            // controllers.
            if (pad.deviceId == controlpads[i].GetDeviceID())
            {
                Debug.Log("It was " + controlpads[i].name + ", deviceID" + controlpads[i].GetDeviceID());
                found = true;
                controlpads[i].SetActive(true);
                break;
            }
        }

        if (!found)
        {
            // A device that is neither a Gamepad nor a Joystick adds no pad, though the callback
            // and status update still run.
            if (pad is Gamepad)
                CreateGamepad((Gamepad)pad);

            if (pad is Joystick)
                CreateJoystick((Joystick)pad);
        }

        if (connected_callback != null)
            connected_callback();

        UpdateStatus();
    }

    public void RemoveController(InputDevice pad)
    {
        for (int i = 0; i < controlpads.Count; i++)
        {
            if (pad.deviceId == controlpads[i].GetDeviceID())
            {
                Debug.Log("It was " + controlpads[i].name + ", deviceID" + controlpads[i].GetDeviceID());
                if (controlpads[i].HasAssignedPlayerControllers())
                    disconnected = true;
                // The pad is kept and only deactivated, so AddController can revive it when the
                // same deviceId returns.
                controlpads[i].SetActive(false);
                if (current == controlpads[i])
                    current = null;
                break;
            }
        }

        if (disconnected_callback != null)
            disconnected_callback();

        UpdateStatus();
    }

    public void ProcessInput()
    {
        // The last pad in list order with any control held becomes current. If none is held,
        // current stays as it was.
        for (int i = 0; i < controlpads.Count; i++)
        {
            controlpads[i].ProcessInput();
            if (controlpads[i].InputDetected())
                current = controlpads[i];
        }

        if (Main.debug_mode)
            DebugKeys();

        CheckSplitStatus();
    }

    private void DebugKeys()
    {
        // Pressing C logs each pad's device ID and runs one more input pass over every pad.
        if (Input.GetKeyDown(KeyCode.C))
        {
            for (int i = 0; i < controlpads.Count; i++)
            {
                Debug.Log("controlpads " + i + " has device ID " + controlpads[i].GetDeviceID());
                controlpads[i].ProcessInput();
                if (controlpads[i].InputDetected())
                    current = controlpads[i];
            }
        }
    }

    /// <summary>
    /// Builds one line for each of the first eight pads. For example, with pad 1 split and pad 2
    /// unplugged the text is "Pad 1 SPLIT\nPad 2(removed)\n". Pads past the eighth are not listed.
    /// </summary>
    private void UpdateStatus()
    {
        if (controlpads.Count == 0)
        {
            status = "No gamepads\ndetected!";
            return;
        }

        status = "";
        for (int i = 0; i < 8; i++)
        {
            if (i < controlpads.Count)
            {
                status += "Pad " + (i + 1);
                if (!controlpads[i].IsActive())
                    status += "(removed)";
                else if (controlpads[i].split)
                    status += " SPLIT";
                status += "\n";
            }
        }
    }

    /// <summary>
    /// Rebuilds the status when any of the first eight pads has a split flag that differs from the
    /// cached one, or when a slot beyond the pad count still holds true.
    /// </summary>
    private void CheckSplitStatus()
    {
        bool sync = false;
        for (int i = 0; i < 8; i++)
        {
            if (i < controlpads.Count)
            {
                if (controlpads[i].split != split_status[i])
                    sync = true;
                split_status[i] = controlpads[i].split;
            }
            else
            {
                if (split_status[i])
                    sync = true;
                split_status[i] = false;
            }
        }
        if (sync)
            UpdateStatus();
    }

    public ControlPad GetCurrent()
    {
        return current;
    }

    public ControlPad GetMenuPressed()
    {
        for (int i = 0; i < controlpads.Count; i++)
        {
            // Pressed is an edge flag, so this returns the first pad whose Start went down this
            // frame, or null if none did.
            if (controlpads[i].Pressed(ControlPad.Control.START))
                return controlpads[i];
        }
        return null;
    }

    public List<ControlPad> GetAvailablePads()
    {
        List<ControlPad> pads = new List<ControlPad>();
        foreach (ControlPad pad in controlpads)
        {
            // Inactive pads are left out, and each call returns a new list.
            if (pad.IsActive())
                pads.Add(pad);
        }
        return pads;
    }

    public ControlPad GetControlPadByName(string pad_name)
    {
        foreach (ControlPad pad in controlpads)
        {
            // Inactive pads are matched too, and the first pad with that name wins.
            if (pad.name == pad_name)
                return pad;
        }
        return null;
    }
}
