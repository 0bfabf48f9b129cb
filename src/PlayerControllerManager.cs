/*
 * Owns every local input controller and decides which ones are polled. AllInput polls all of them,
 * and DetectUnassigned reports one that has seen input but has no character.
 * AddAssignedToGameplayInput takes a snapshot of the assigned controllers so that GameplayInput
 * polls only those, and ResetInputs clears the edge flags on all controllers.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerControllerManager
{
    PlayerCharacterManager player_character_manager;
    List<PlayerController> all_controllers = new List<PlayerController>();
    List<PlayerController> gameplay_controllers = new List<PlayerController>();


    public PlayerControllerManager(PlayerCharacterManager player_character_manager)
    {
        this.player_character_manager = player_character_manager;
        // Add order matters because DetectUnassigned scans from the end, so the mouse, added last,
        // wins over the keyboards when several have input. Arrow keys are always added; WSAD and
        // the mouse are left out under "testing input", and two more keyboard layouts are added
        // for "keyboard 4 player".
        Add(new PlayerController_Keyboard(PlayerController_Keyboard.Type.ARROWS));
        if (!Main.settings.GetBool("testing input"))
        {
            Add(new PlayerController_Keyboard(PlayerController_Keyboard.Type.WSAD));
        }
        if (Main.settings.GetBool("keyboard 4 player"))
        {
            Add(new PlayerController_Keyboard(PlayerController_Keyboard.Type.ARCADE1));
            Add(new PlayerController_Keyboard(PlayerController_Keyboard.Type.ARCADE2));
        }
        if (!Main.settings.GetBool("testing input"))
        {
            Add(new PlayerController_Mouse());
        }
    }

    public void AllInput()
    {
        for (int i = 0; i < all_controllers.Count; i++)
        {
            all_controllers[i].ProcessInput();
        }
    }

    /// <summary>
    /// Returns null when no unassigned controller has seen a press since its last Unassign or
    /// ResetPressed.
    /// </summary>
    public PlayerController DetectUnassigned()
    {
        for (int i = all_controllers.Count - 1; i >= 0; i--)
        {
            PlayerController c = all_controllers[i];
            if(c.IsAssigned() == false && 
               (c.InputDetected() == true))
            {
                return c;
            }
        }
        return null;
    }

    public void GameplayInput()
    {
        for (int i = 0; i < gameplay_controllers.Count; i++)
        {
            gameplay_controllers[i].ProcessInput();
        }
    }

    /// <summary>
    /// The list is rebuilt on each call, so it must be called again after assignments change.
    /// </summary>
    public void AddAssignedToGameplayInput()
    {
        gameplay_controllers.Clear();
        for (int i = all_controllers.Count - 1; i >= 0; i--)
        {
            PlayerController c = all_controllers[i];
            if (c.IsAssigned() == true)
            {
                gameplay_controllers.Add(c);
            }
        }
    }

    public void Add(PlayerController pc)
    {
        all_controllers.Add(pc);
    }

    public void ResetInputs()
    {
        for (int i = 0; i < all_controllers.Count; i++)
        {
            all_controllers[i].ResetPressed();
        }
    }
}
