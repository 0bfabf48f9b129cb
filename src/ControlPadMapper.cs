/*
 * Runs the full-screen controller test and remap screen for an IMappableControlPad, and loads and
 * saves its mappings. ConfigureJoystick enters TEST mode, where highlights on a pad diagram follow
 * the live mapped controls. Pressing R switches to REMAP, which walks remap_stage through every
 * ControlPad.Control after NONE and asks the user to hold one raw control for each stage. Each
 * frame, InputRemap starts or resets the hold timer, and Update records the held control once the
 * timer expires. After the last stage the names are saved to a per-device file, reloaded through
 * LoadMapping, and the screen returns to TEST. Escape at any point goes IDLE, where Update and
 * Render do nothing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ControlPadMapper
{
	/// <summary>
	/// IDLE hides the screen and ignores input, TEST shows live presses, and REMAP asks for one
	/// control at a time.
	/// </summary>
	public enum Mode
	{
		IDLE,
		TEST,
		REMAP
	}

	private InputDevice device;

	private IMappableControlPad joystick;

	/// <summary>
	/// Indexed by the integer value of ControlPad.Control. The same strings are the keys that
	/// SaveMapping writes and ControlFromName matches, and their upper-case form is the prompt
	/// shown during remapping.
	/// </summary>
	private string[] standard_control_names;

	private Bitmap background;

	private Bitmap diagram_bg;

	private Bitmap diagram_functions;

	/// <summary>
	/// One highlight per Control, indexed by its integer value. Slot 0 (NONE) is never filled, so
	/// every loop over this array starts at 1.
	/// </summary>
	private Bitmap[] button_highlights;

	private Text heading;

	private Text instructions;

	private Text instruction_button;

	private Text instructions2;

	private Mode mode;

	/// <summary>
	/// The Control currently being asked for in REMAP. It is NONE (0) between passes, so the first
	/// increment in UpdateRemap lands on value 1.
	/// </summary>
	private ControlPad.Control remap_stage;

	private Timer remap_hold_time;

	private ProgressBar hold_progress;

	/// <summary>
	/// Raw control name held during the latest InputRemap call, or empty when nothing is pressed.
	/// Update stores this value when the hold timer expires.
	/// </summary>
	private string button_to_remap = "";

	/// <summary>
	/// Compared with button_to_remap, so switching to a different raw control partway through a
	/// hold resets the timer.
	/// </summary>
	private string button_last_frame = "";

	/// <summary>
	/// Raw control name chosen for each Control during a remap pass, indexed like
	/// standard_control_names.
	/// </summary>
	private string[] remapped_button_names;

	public ControlPadMapper()
	{
		remapped_button_names = new string[(int)ControlPad.Control.TOTAL];
		standard_control_names = new string[(int)ControlPad.Control.TOTAL];
		standard_control_names[0] = "none";
		standard_control_names[1] = "upper face button";
		standard_control_names[2] = "lower face button";
		standard_control_names[3] = "rightmost face button";
		standard_control_names[4] = "leftmost face button";
		standard_control_names[5] = "back button";
		standard_control_names[6] = "start button";
		standard_control_names[7] = "left bumper";
		standard_control_names[8] = "right bumper";
		standard_control_names[9] = "left trigger";
		standard_control_names[10] = "right trigger";
		standard_control_names[11] = "dpad left";
		standard_control_names[12] = "dpad right";
		standard_control_names[13] = "dpad up";
		standard_control_names[14] = "dpad down";
		standard_control_names[15] = "left stick left";
		standard_control_names[16] = "left stick right";
		standard_control_names[17] = "left stick up";
		standard_control_names[18] = "left stick down";
		standard_control_names[19] = "left stick push button";
		standard_control_names[20] = "right stick left";
		standard_control_names[21] = "right stick right";
		standard_control_names[22] = "right stick up";
		standard_control_names[23] = "right stick down";
		standard_control_names[24] = "right stick push button";
		// Shared position for the diagram layers; diagram_functions sits 0.75 below it.
		Vector2 diagram_anchor = new Vector2(15f, -0.5f);
		background = new Bitmap(null, null, true);
		background.SetSize(Main.SCREEN_PX_WIDTH, Main.SCREEN_PX_HEIGHT);
		background.SetColour(0f, 0f, 0f);
		background.SetLayer(-5.9f);
		diagram_bg = new Bitmap("GamepadLayouts/diagram_bg.png", true);
		diagram_bg.SetPos(diagram_anchor);
		diagram_bg.SetLayer(-6f);
		diagram_bg.SetScale(2f);
		diagram_functions = new Bitmap("GamepadLayouts/diagram_functions.png", true);
		diagram_functions.SetPos(diagram_anchor.x, diagram_anchor.y - 0.75f);
		diagram_functions.SetLayer(-6.2f);
		diagram_functions.SetScale(2f);
		string filename_path = Main.GAMEPAD_LAYOUT_FOLDER;
		button_highlights = new Bitmap[(int)ControlPad.Control.TOTAL];
		// Highlight positions are pixel coordinates on diagram_bg, so diagram_bg must be created
		// before these calls.
		AddButtonHighlight(ControlPad.Control.FACE_NORTH, filename_path + "diagram_btn_face.png", 40, 12);
		AddButtonHighlight(ControlPad.Control.FACE_SOUTH, filename_path + "diagram_btn_face.png", 40, 20);
		AddButtonHighlight(ControlPad.Control.FACE_EAST, filename_path + "diagram_btn_face.png", 44, 16);
		AddButtonHighlight(ControlPad.Control.FACE_WEST, filename_path + "diagram_btn_face.png", 36, 16);
		AddButtonHighlight(ControlPad.Control.BACK, filename_path + "diagram_btn_start.png", 19, 15);
		AddButtonHighlight(ControlPad.Control.START, filename_path + "diagram_btn_start.png", 31, 15);
		AddButtonHighlight(ControlPad.Control.BUMPER_LEFT, filename_path + "diagram_btn_bumper.png", 6, 8);
		// The right bumper reuses the bumper image, mirrored horizontally.
		AddButtonHighlight(ControlPad.Control.BUMPER_RIGHT, filename_path + "diagram_btn_bumper.png", 37, 8, 0f, flip_h: true);
		AddButtonHighlight(ControlPad.Control.TRIGGER_LEFT, filename_path + "diagram_btn_trigger.png", 10, 4);
		AddButtonHighlight(ControlPad.Control.TRIGGER_RIGHT, filename_path + "diagram_btn_trigger.png", 39, 4);
		AddButtonHighlight(ControlPad.Control.DPAD_LEFT, filename_path + "diagram_btn_dpad.png", 14, 26);
		AddButtonHighlight(ControlPad.Control.DPAD_RIGHT, filename_path + "diagram_btn_dpad.png", 20, 26);
		AddButtonHighlight(ControlPad.Control.DPAD_UP, filename_path + "diagram_btn_dpad.png", 17, 23);
		AddButtonHighlight(ControlPad.Control.DPAD_DOWN, filename_path + "diagram_btn_dpad.png", 17, 29);
		// One stick-direction image serves every stick direction, and the angle turns it: 0 for
		// up, 90 for right, 180 for down, 270 for left.
		AddButtonHighlight(ControlPad.Control.LSTICK_LEFT, filename_path + "diagram_btn_stick_dir.png", 17, 20, 270f);
		AddButtonHighlight(ControlPad.Control.LSTICK_RIGHT, filename_path + "diagram_btn_stick_dir.png", 6, 9, 90f);
		AddButtonHighlight(ControlPad.Control.LSTICK_UP, filename_path + "diagram_btn_stick_dir.png", 6, 20);
		AddButtonHighlight(ControlPad.Control.LSTICK_DOWN, filename_path + "diagram_btn_stick_dir.png", 17, 9, 180f);
		AddButtonHighlight(ControlPad.Control.LSTICK_PRESS, filename_path + "diagram_btn_stick_press.png", 6, 20);
		AddButtonHighlight(ControlPad.Control.RSTICK_LEFT, filename_path + "diagram_btn_stick_dir.png", 40, 30, 270f);
		AddButtonHighlight(ControlPad.Control.RSTICK_RIGHT, filename_path + "diagram_btn_stick_dir.png", 29, 19, 90f);
		AddButtonHighlight(ControlPad.Control.RSTICK_UP, filename_path + "diagram_btn_stick_dir.png", 29, 30);
		AddButtonHighlight(ControlPad.Control.RSTICK_DOWN, filename_path + "diagram_btn_stick_dir.png", 40, 19, 180f);
		AddButtonHighlight(ControlPad.Control.RSTICK_PRESS, filename_path + "diagram_btn_stick_press.png", 29, 30);
		// The texts set here are overwritten by UpdateTest, which ConfigureJoystick calls before
		// the mode leaves IDLE and anything is rendered.
		heading = new Text(Main.fonts["large"], 240, 72);
		heading.SetAlign(Text.Align.CENTER, Text.VAlign.TOP);
		heading.SetColour(0.5f, 0.5f, 0.5f);
		heading.SetText("Heading.\nNew line.");
		heading.SetLayer(-6.1f);
		instructions = new Text(Main.fonts["large"], 240, 104);
		instructions.SetAlign(Text.Align.CENTER, Text.VAlign.TOP);
		instructions.SetText("These are the instructions.\nNew line.");
		instructions.SetLayer(-6.1f);
		instruction_button = new Text(Main.fonts["large"], 240, 120);
		instruction_button.SetAlign(Text.Align.CENTER, Text.VAlign.TOP);
		instruction_button.SetLayer(-6.1f);
		instruction_button.SetTransition(0.5f);
		instruction_button.SetColour(1f, 1f, 0f);
		instructions2 = new Text(Main.fonts["large"], 240, 248);
		instructions2.SetAlign(Text.Align.CENTER, Text.VAlign.TOP);
		instructions2.SetText("These are the instructions.\nNew line.");
		instructions2.SetLayer(-6.1f);
		// A raw control must stay pressed, without changing, until this timer expires before it is
		// accepted. Render shows the timer's progress through hold_progress.
		remap_hold_time = new Timer(0.5f);
		hold_progress = new ProgressBar(100, 2);
		hold_progress.SetLayer(-6f);
		hold_progress.SetColour(Color.green, new Color(0f, 0.25f, 0f, 1f));
		hold_progress.SetPos(0f, 0.5f);
	}

	/// <summary>
	/// Creates one hidden highlight and stores it at the control's integer index. Its position
	/// comes from a pixel on diagram_bg, and the image is then rotated and optionally mirrored.
	/// </summary>
	private void AddButtonHighlight(ControlPad.Control type, string filename, int x, int y, float angle = 0f, bool flip_h = false)
	{
		Bitmap bitmap = new Bitmap(filename, contains_white: false);
		bitmap.SetPos(diagram_bg.GetPixelPosAsVector2(x, y));
		bitmap.Rotate(angle);
		bitmap.SetLayer(-6.1f);
		bitmap.SetScale(2f);
		bitmap.SetVisible(visible: false);
		if (flip_h)
		{
			bitmap.FlipH();
		}
		button_highlights[(int)type] = bitmap;
	}

	/// <summary>
	/// Releases every graphic the constructor created; the highlight loop starts at 1 because slot
	/// 0 is never filled.
	/// </summary>
	public void Destroy()
	{
		background.Destroy();
		diagram_bg.Destroy();
		diagram_functions.Destroy();
		for (int i = 1; i < button_highlights.Length; i++)
		{
			button_highlights[i].Destroy();
		}
		hold_progress.Destroy();
		heading.Destroy();
		instructions.Destroy();
		instruction_button.Destroy();
		instructions2.Destroy();
	}

	/// <summary>
	/// Must be called before ProcessInput does anything, since both TEST and REMAP handling read
	/// joystick. Resetting remap_stage to NONE lets the next remap pass start at the first control.
	/// </summary>
	public void ConfigureJoystick(IMappableControlPad cpj)
	{
		joystick = cpj;
		mode = Mode.TEST;
		remap_stage = ControlPad.Control.NONE;
		UpdateTest();
	}

	/// <summary>
	/// Going IDLE makes Update and Render do nothing and makes ProcessInput ignore input, so the
	/// null joystick is not read again.
	/// </summary>
	public void CancelConfigure()
	{
		joystick = null;
		mode = Mode.IDLE;
	}

	/// <summary>
	/// Leaves REMAP without saving. Names already recorded stay in remapped_button_names, and
	/// controls skipped with S stay unbound on the device.
	/// </summary>
	public void CancelRemap()
	{
		SetDiagram(ControlPad.Control.NONE);
		mode = Mode.TEST;
		remap_stage = ControlPad.Control.NONE;
		UpdateTest();
	}

	/// <summary>
	/// Called once per frame; IDLE has no case here, so input is ignored in that mode.
	/// </summary>
	public void ProcessInput()
	{
		switch (mode)
		{
		case Mode.TEST:
			InputTest();
			break;
		case Mode.REMAP:
			InputRemap();
			break;
		}
	}

	private void InputTest()
	{
		// Each highlight shows whether the control's current binding reads as pressed; unbound
		// controls report false and stay dark.
		for (int i = 1; i < (int)ControlPad.Control.TOTAL; i++)
		{
			button_highlights[i].SetVisible(joystick.TestPressed((ControlPad.Control)i));
		}
		// UpdateRemap moves remap_stage from NONE to the first control and shows its prompt.
		if (Input.GetKeyDown(KeyCode.R))
		{
			mode = Mode.REMAP;
			heading.SetText("REMAPPING\n\"" + joystick.GetDisplayName() + "\"");
			instructions.SetText("Press and hold");
			instructions2.SetText("S to skip, BACKSPACE to cancel.");
			UpdateRemap();
		}
		if (Input.GetKeyDown(KeyCode.C))
		{
			joystick.ClearStuckButtons();
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Checked last, because CancelConfigure clears joystick.
			CancelConfigure();
		}
	}

	private void UpdateTest()
	{
		heading.SetText("TESTING\n\"" + joystick.GetDisplayName() + "\"");
		instructions.SetText("Press buttons and move thumbsticks to test.\n\nPress R on the keyboard to remap.\nPress C to clear stuck buttons.");
		instruction_button.SetText("");
		instructions2.SetText("Press ESCAPE to return.");
	}

	/// <summary>
	/// Runs each REMAP frame, before Update advances the timer. The keyboard keys are checked
	/// first, and Escape returns at once because joystick is null after CancelConfigure.
	/// </summary>
	private void InputRemap()
	{
		if (Input.GetKeyDown(KeyCode.S))
		{
			// The empty name matches no raw control, so skipping leaves this control unbound; the
			// next stage is then shown.
			joystick.MapControl(remap_stage, "");
			UpdateRemap();
		}
		if (Input.GetKeyDown(KeyCode.Backspace))
		{
			CancelRemap();
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			CancelConfigure();
			return;
		}
		// Holds the first pressed raw control in the device's list order, or empty. For example,
		// hold one control for three frames: frame 1 starts the timer, and frames 2 and 3 see the
		// same name and let it run. Releasing the control, or switching to another, resets the
		// timer.
		button_to_remap = joystick.GetPressedOriginalControlName();
		if (remap_hold_time.Running())
		{
			if (button_to_remap == "" || button_to_remap != button_last_frame)
			{
				remap_hold_time.Reset();
			}
		}
		else if (button_to_remap != "")
		{
			remap_hold_time.Start();
		}
		button_last_frame = button_to_remap;
	}

	/// <summary>
	/// In REMAP, when the hold timer expires, the name from the last InputRemap call is recorded
	/// for the current stage and the next stage begins. instruction_button is updated on every
	/// frame that is not IDLE.
	/// </summary>
	public void Update(float deltaTime)
	{
		if (mode == Mode.IDLE)
		{
			return;
		}
		if (mode == Mode.REMAP)
		{
			remap_hold_time.Update(deltaTime);
			if (remap_hold_time.JustExpired())
			{
				remapped_button_names[(int)remap_stage] = button_to_remap;
				UpdateRemap();
			}
		}
		instruction_button.Update(deltaTime);
	}

	private void UpdateRemap()
	{
		button_to_remap = null;
		// Example: on the first call the stage goes from NONE (0) to 1, and the prompt becomes
		// "UPPER FACE BUTTON".
		remap_stage++;
		// Once the last control has been asked for, the increment reaches TOTAL. The recorded
		// names are then saved, reloaded into the device through LoadMapping, and the screen
		// returns to TEST.
		if (remap_stage == ControlPad.Control.TOTAL)
		{
			SetDiagram(ControlPad.Control.NONE);
			SaveMapping();
			LoadMapping(joystick);
			mode = Mode.TEST;
			remap_stage = ControlPad.Control.NONE;
			UpdateTest();
		}
		else
		{
			instruction_button.SetText(standard_control_names[(int)remap_stage].ToUpper());
			SetDiagram(remap_stage);
		}
	}

	/// <summary>
	/// Hides every highlight, then shows only the requested one; passing NONE leaves all of them
	/// hidden.
	/// </summary>
	private void SetDiagram(ControlPad.Control show_button)
	{
		for (int i = 1; i < (int)ControlPad.Control.TOTAL; i++)
		{
			button_highlights[i].SetVisible(visible: false);
		}
		if (show_button != ControlPad.Control.NONE)
		{
			button_highlights[(int)show_button].SetVisible(visible: true);
		}
	}

	/// <summary>
	/// Writes one key per control into the device's file under GAMEPAD_LAYOUT_FOLDER plus its
	/// subfolder. Each key is a standard name and its value is the raw name recorded this pass, for
	/// example "left bumper" set to "button 5". Entries equal to the empty string are not written.
	/// </summary>
	private void SaveMapping()
	{
		Settings settings = new Settings(Main.GAMEPAD_LAYOUT_FOLDER + joystick.GetSubfolder() + joystick.GetMappingFilename());
		for (int i = 1; i < (int)ControlPad.Control.TOTAL; i++)
		{
			string key = standard_control_names[i];
			string original_control_name = remapped_button_names[i];
			if (original_control_name != "")
			{
				settings.Set(key, original_control_name);
			}
		}
		settings.Save();
	}

	/// <summary>
	/// Also called by the legacy pad when it first activates. If the device's own file is missing
	/// from GAMEPAD_LAYOUT_FOLDER plus the subfolder, the pad is marked unrecognised and Default
	/// Mapping.txt from the same subfolder is read instead. Each key is turned back into a Control
	/// and bound to its raw name. Controls with no key keep their existing binding, and keys that
	/// match no standard name are bound at NONE.
	/// </summary>
	public void LoadMapping(IMappableControlPad cpj)
	{
		string mappingFilename = cpj.GetMappingFilename();
		string folder_path = Main.GAMEPAD_LAYOUT_FOLDER + cpj.GetSubfolder();
		bool recognised = System.IO.File.Exists(folder_path + mappingFilename);
		if (!recognised)
		{
			mappingFilename = "Default Mapping.txt";
		}
		cpj.Recognised(recognised);
		Settings settings = new Settings(folder_path + mappingFilename);
		string[] keys = settings.GetKeys();
		for (int i = 0; i < keys.Length; i++)
		{
			string original_control_name = settings.Get(keys[i]);
			ControlPad.Control index = ControlFromName(keys[i]);
			cpj.MapControl(index, original_control_name);
		}
	}

	/// <summary>
	/// Draws nothing in IDLE. The button prompt and the hold bar appear only in REMAP, and the
	/// bar's fill is read from the timer at draw time.
	/// </summary>
	public void Render()
	{
		if (mode != Mode.IDLE)
		{
			background.Render();
			diagram_bg.Render();
			diagram_functions.Render();
			for (int i = 1; i < (int)ControlPad.Control.TOTAL; i++)
			{
				button_highlights[i].Render();
			}
			heading.Render();
			instructions.Render();
			if (mode == Mode.REMAP)
			{
				instruction_button.Render();
			}
			instructions2.Render();
			if (mode == Mode.REMAP)
			{
				hold_progress.SetPercentage(remap_hold_time.GetPercentage());
				hold_progress.Render();
			}
		}
	}

	/// <summary>
	/// Linear search of standard_control_names that returns NONE for an unknown name. For example,
	/// "dpad up" returns the Control with value 13.
	/// </summary>
	private ControlPad.Control ControlFromName(string generic_control_name)
	{
		for (int i = 0; i < standard_control_names.Length; i++)
		{
			if (standard_control_names[i] == generic_control_name)
			{
				return (ControlPad.Control)i;
			}
		}
		return ControlPad.Control.NONE;
	}

	public Mode GetMode()
	{
		return mode;
	}
}
