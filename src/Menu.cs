/*
 * Builds and drives an on-screen list menu. Row 0 is a centred heading and rows 1 onward are
 * selectable entries, laid out inside a nine-slice background centred on the point (240,136). The
 * constructor creates the text rows, the background and a caret, then UpdatePositions lays them
 * out and SelectItem highlights row 1. Each frame the owner calls ProcessInput, which reads a
 * ControlPad if one was set through SetControlPad and the keyboard otherwise, moves the selection
 * with wrap-around and reports choices through the ItemChosen delegate; Render then draws it all.
 */
using UnityEngine;

public class Menu {
	/// <summary>
	/// Receives the chosen row's id on confirm, or an empty string on cancel; when null, cancel
	/// clears Main.paused instead and confirm does nothing.
	/// </summary>
	ItemChosen callback;

	Color col_unselected = new Color(   0.18f,0.38f,0.35f);
	Color col_selected   = new Color(   0.64f,0.84f,0.81f);
	Color col_heading    = new Color(   0.18f,0.38f,0.35f);

	Color col_background = new Color(0.0f,0.141f,0.165f);

	Texture caret_tex;
	string menu_theme_id="menu";

	protected Background9Slice background;
	SpriteColoured caret;
	protected Text[]   text_items;
	protected string[] item_ids;
	protected string[] item_names;

	Font font;

	/// <summary>
	/// Index of the highlighted row; navigation keeps it in 1..Length-1 because row 0 is the
	/// heading.
	/// </summary>
	protected int      cur_item=1;
	protected ControlPad cur_controlpad;
	int spacing=4;

	/// <summary>
	/// Height of one row, taken from the last row measured; the layout assumes every row shares it.
	/// </summary>
	int text_height;

	public Menu (Settings menu_item_names, ItemChosen item_chosen_callback, Font p_font=null) {
		callback = item_chosen_callback;
		font = p_font;
		if (font==null) {
			font = Main.fonts["large"];
		}

		// Keys become item ids in order, and row 0 is the heading; at least two keys are needed,
		// since row 1 is selected at the end of the constructor.
		item_ids   = menu_item_names.GetKeys();
		text_items = new Text[ item_ids.Length ];
		item_names = new string[ item_ids.Length ];

		int largest_width=0;

		//init the menu text items
		for (int i=0; i<item_ids.Length; i++) {
			Text t = new Text( font, 0,0 );
			t.SetLayer(Main.MENU_LAYER);
			if (i==0) { //the heading
				t.SetAlign(Text.Align.CENTER,Text.VAlign.TOP);
			}
			t.SetColour( col_unselected );
			item_names[i] = menu_item_names.Get( item_ids[i] );
			t.SetText( item_names[i] );
			text_height = t.GetHeight();
			text_items[i] = t;

			//get the width of the for setting background size
			int width = t.GetWidth();
			if (width > largest_width) {
				largest_width = width;
			}
		}

		// Example: 4 rows 16 px high with spacing 4 give 4*20-4 = 76, because the gap after the
		// last row is dropped.
		int menu_height = (item_ids.Length * (text_height+spacing)) -spacing;
		background = new Background9Slice( true, menu_theme_id , 240,136, largest_width, menu_height );

		caret_tex = Main.global_assets.Get<Texture>( menu_theme_id+" caret" );

		text_items[0].SetColour( col_heading );
		// The heading shows the value under the "heading" key wrapped in dashes, replacing the
		// name read for row 0.
		text_items[0].SetText( "- "+menu_item_names.Get("heading")+" -");

		caret = new SpriteColoured( Main.pixel_material, 8,8, false );
		caret.SetLayer(Main.MENU_LAYER);
		caret.SetTexture( caret_tex );
		caret.SetColour( col_selected );

		// UpdatePositions places the caret, so it has to run after the caret is created.
		UpdatePositions();
		// cur_item is already 1 here, so this just gives row 1 the selected colour and moves the
		// caret beside it.
		SelectItem(1);
	}

	public void Destroy() {
		background.Destroy();
		foreach(Text t in text_items) {
			t.Destroy();
		}
	}

	/// <summary>
	/// Re-measures the current row text so rows changed after construction still fit, then centres
	/// the block on (240,136); e.g. width 100 and height 76 give left 190 and top 98.
	/// </summary>
	protected void UpdatePositions() {
		Debug.Log("Update Menu size");
		//get largest width
		int largest_width=0;
		for (int i=0; i<item_ids.Length; i++) {
			int width = text_items[i].GetWidth();
			if (width > largest_width) {
				largest_width = width;
			}
		}

		int height = (item_ids.Length * (text_height+spacing)) -spacing;
		int left   = 240 - (largest_width/2);
		int top    = 136 - (height/2);

		background.SetPosSize( left,top, largest_width, height);

		for (int i=0; i<item_ids.Length; i++) {
			// Rows shift right by half the caret texture width to leave room for the caret. The
			// heading is then moved to x 240, where its centre alignment centres it.
			text_items[i].SetPos( left+ (caret_tex.width/2),
								  top  + (i*(text_height+spacing)) );
		}
		text_items[0].SetPos(240,top);

		Text cur_text = text_items[ cur_item ];
		// The caret sits immediately left of the current row, at the same y.
		caret.SetPos( cur_text.GetX() - caret.GetWidth(), cur_text.GetY() );
	}

	public virtual void ProcessInput() {
		// While a ControlPad is set, keyboard keys are ignored entirely.
		if (cur_controlpad!=null) {

			// START, BACK and FACE_EAST all cancel.
			if (cur_controlpad.Pressed( ControlPad.Control.START ) ||
				cur_controlpad.Pressed( ControlPad.Control.BACK  ) ||
				cur_controlpad.Pressed( ControlPad.Control.FACE_EAST  ) ) {
				//make the callback invalid then call it
				if (callback!=null) {
					callback( "" );
				} else {
					Main.paused = false;
				}
			}

			if (cur_controlpad.Pressed( ControlPad.Control.DPAD_DOWN ) ||
				cur_controlpad.Pressed( ControlPad.Control.LSTICK_DOWN ) ) {
				NextItem();
			}

			if (cur_controlpad.Pressed( ControlPad.Control.DPAD_UP ) ||
				cur_controlpad.Pressed( ControlPad.Control.LSTICK_UP ) ) {
				PrevItem();
			}

			// Confirm sends the id of the highlighted row, which is never the heading.
			if (cur_controlpad.Pressed( ControlPad.Control.FACE_SOUTH ) &&	callback!=null ) {
				callback( item_ids[cur_item] );
			}

		} else { //keyboard control

			if (Input.GetKeyDown( KeyCode.Escape )) {
				//make the callback invalid then call it
				if (callback!=null) {
					callback( "" );
				} else {
					Main.paused = false;
				}
			}

			if (Input.GetKeyDown( KeyCode.DownArrow )) {
				NextItem();
			}

			if (Input.GetKeyDown( KeyCode.UpArrow )) {
				PrevItem();
			}

			if (Input.GetKeyDown( KeyCode.Return ) && callback!=null ) {
				callback( item_ids[cur_item] );
			}
		}
	}

	/// <summary>
	/// Wraps past the last row back to row 1, skipping the heading; e.g. with 4 rows, row 3 goes to
	/// row 1.
	/// </summary>
	void NextItem() {
		int new_item = cur_item+1;
		if (new_item>= item_ids.Length) { //loop possible menu items
			new_item = 1;
		}
		SelectItem( new_item );
	}

	/// <summary>
	/// Wraps from row 1 to the last row; e.g. with 4 rows, row 1 goes to row 3.
	/// </summary>
	void PrevItem() {
		int new_item = cur_item-1;
		if (new_item<=0) { //loop possible menu items
			new_item = item_ids.Length-1;
		}
		SelectItem( new_item );
	}

	/// <summary>
	/// The old row is recoloured first, so only one row has the selected colour; index is not
	/// range-checked.
	/// </summary>
	public void SelectItem( int index ) {
		text_items[ cur_item ].SetColour( col_unselected );
		cur_item = index;
		Text cur_text = text_items[ cur_item ];
		cur_text.SetColour( col_selected );
		caret.SetPos( cur_text.GetX() - caret.GetWidth(), cur_text.GetY() );
	}

	public void Render() {
		background.Render();
		for( int i=0; i<text_items.Length; i++) {
			text_items[i].Render();
		}
		caret.Render();
		background.Render();
	}

	public void SetControlPad( ControlPad pad ) {
		cur_controlpad = pad;
	}

	public delegate void ItemChosen( string option_id );
}
