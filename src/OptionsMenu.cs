/*
 * Extends Menu so each entry cycles through a list of values, shown as "Name <value>". The
 * constructor reads each entry's value list and default from option_settings, then LoadSettings
 * replaces these with any value saved in Main.settings. Left and right input step the highlighted
 * entry's value with wrap-around. UpdateItemText redraws that entry, stores the value in
 * Main.settings and reports the entry id through OptionChanged. ReloadOptions re-reads the saved
 * values.
 */
using System;
using UnityEngine;

public class OptionsMenu : Menu {
	/// <summary>
	/// This is separate from the base class's ItemChosen callback, which still handles confirm and
	/// cancel.
	/// </summary>
	OptionChanged callback;

	/// <summary>
	/// Per-entry state. valid is false for entries lacking a value list or a default, and such
	/// entries ignore left and right.
	/// </summary>
	struct OptionsData {
		public string[] values;
		public int default_value_index;
		public int cur_value_index;
		public bool valid;
	}

	OptionsData[] options_data;

	public OptionsMenu (Settings menu_item_names, ItemChosen item_chosen_callback,
					    Settings option_settings, OptionChanged option_changed_callback=null, Font p_font=null) :
					   base( menu_item_names, item_chosen_callback, p_font ) {

		callback = option_changed_callback;

		// Index 0, the heading, is never filled, so its valid stays false.
		options_data = new OptionsData[ item_ids.Length ];
		for ( int i=1; i<item_ids.Length; i++) {

			string[] values = option_settings.GetArray( item_ids[i]+" values");
			string default_setting = option_settings.Get( item_ids[i]+" default" );

			options_data[i].valid = false;

			// An empty default string marks the entry as having no options.
			if (values.Length!=0 && default_setting!="") {
				options_data[i].valid = true;
				options_data[i].values = values;
				// A default that isn't in the list falls back to index 0 through FindIndex.
				options_data[i].default_value_index = FindIndex( values, default_setting );
				options_data[i].cur_value_index     = options_data[i].default_value_index;

				text_items[i].SetText( item_names[i]+" <"+default_setting+">" );
			}
		}

		LoadSettings();
		// Row widths changed, so the layout is recomputed.
		UpdatePositions();
	}

	void LoadSettings() {
		for ( int i=1; i<item_ids.Length; i++) {
			if (options_data[i].valid) {
				string saved_setting = Main.settings.Get( item_ids[i] );
				// An empty saved value keeps the default. A saved value missing from the list is
				// still shown as text, while the index falls back to 0.
				if (saved_setting!="") {
					text_items[i].SetText( item_names[i]+" <"+saved_setting+">" );
					options_data[i].cur_value_index = FindIndex( options_data[i].values , saved_setting );
				}
			}
		}
		UpdatePositions();
	}

	public override void ProcessInput() {
		// Base handling runs first, so an up or down press in the same frame moves the highlight
		// before the value change, and the change lands on the newly highlighted entry.
		base.ProcessInput();

		if (cur_controlpad!=null) {

			if (cur_controlpad.Pressed( ControlPad.Control.DPAD_LEFT  ) ||
				cur_controlpad.Pressed( ControlPad.Control.LSTICK_LEFT ) ) {
				OptionDown();
			}

			if (cur_controlpad.Pressed( ControlPad.Control.DPAD_RIGHT ) ||
				cur_controlpad.Pressed( ControlPad.Control.LSTICK_RIGHT ) ||
				cur_controlpad.Pressed( ControlPad.Control.FACE_SOUTH ) ) {
				OptionUp();
			}

		} else { //keyboard control

			if (Input.GetKeyDown( KeyCode.LeftArrow )) {
				OptionDown();
			}

			if (Input.GetKeyDown( KeyCode.RightArrow )) {
				OptionUp();
			}

		}
	}

	/// <summary>
	/// Steps forward and wraps; e.g. with 3 values, index 2 goes to 0.
	/// </summary>
	void OptionUp() {
		if (!options_data[cur_item].valid) { return; }

		options_data[cur_item].cur_value_index += 1;
		if (options_data[cur_item].cur_value_index>=options_data[cur_item].values.Length) {
			options_data[cur_item].cur_value_index = 0;
		}

		UpdateItemText( cur_item );
	}

	/// <summary>
	/// Steps back and wraps; e.g. with 3 values, index 0 goes to 2.
	/// </summary>
	void OptionDown() {
		if (!options_data[cur_item].valid) { return; }

		options_data[cur_item].cur_value_index -= 1;
		if (options_data[cur_item].cur_value_index<0) {
			options_data[cur_item].cur_value_index = options_data[cur_item].values.Length-1;
		}

		UpdateItemText( cur_item );
	}

	void UpdateItemText( int index ) {
		int value_index = options_data[index].cur_value_index;
		string value = options_data[index].values[value_index];
		text_items[index].SetText( item_names[index]+" <"+value+">" );

		// The layout is redone only when the row grows wider than the background; a shorter row
		// keeps the old width.
		if (text_items[index].GetWidth() > background.GetWidth()) {
			UpdatePositions();
		}

		Main.settings.Set( item_ids[index] , value, true );
		if (callback!=null) {
			callback( item_ids[index] );
		}
	}

	public void ReloadOptions() {
		LoadSettings();
	}

	/// <summary>
	/// Matches without regard to case; returns 0 when nothing matches, so an unknown value selects
	/// the first entry.
	/// </summary>
	int FindIndex( string[] array, string value ) {
		for (int i=0; i<array.Length; i++) {
			if (array[i].ToLower() == value.ToLower()) {
				return i;
			}
		}
		return 0;
	}

	public delegate void OptionChanged( string option_id  );
}
