using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.HID;

/// <summary>
/// Contract for controllers whose buttons are remapped to ControlPad.Control values through
/// InputSystem ButtonControl names. The test and query methods are kept separate from normal
/// listening so mapping can run without triggering game input.
/// </summary>
public interface IMappableControlPad
{
    //This is required to not listen when we are doing the controller mapping
    //This checks if the pad is pressed, based on the inputsystem's ButtonControl
    bool TestPressed(ControlPad.Control control_index);

    //This is required to not listen when we are doing the controller mapping
    //This returns the name of the active control as listed by the InputSystem's ButtonControl
    string GetPressedOriginalControlName();

    //When we're loading a controller, we call this with the InputSystem's ButtonControl name to link it with our Controls
    void MapControl(ControlPad.Control index, string original_control_name);

    //Will be called with a bool value if we successfully recognise the controller type
    void Recognised(bool b);

    string GetMappingFilename();

    string GetSubfolder();

    string GetDisplayName();

    bool IsRecognised();

    void ClearStuckButtons();
}
