using UnityEngine;

/// <summary>
/// Menu listing every playable level in levels_db (all but the Menu level). Choosing one calls
/// back with its name, and cancelling calls back with "".
/// </summary>
public class LevelSelect
{
	private Menu menu;

	public LevelSelect( Menu.ItemChosen level_chosen_callback)
	{
		SettingsDatabase menu_settings = new SettingsDatabase( Main.global_assets.Get<TextAsset>( "menu text"));

		// Entry 0 is the heading; the level names are kept as ids with their case, since the
		// callback hands them to Main.level_list.
		Settings items = new Settings();
		items.Set( "heading", menu_settings.Get( "level select", "heading"));
		foreach( string level_name in Main.levels.GetNames())
		{
			if ( level_name != "Menu")
			{
				items.Set( level_name, level_name, false);
			}
		}

		menu = new Menu( items, level_chosen_callback);
	}

	public void SetControlPad( ControlPad controlpad)
	{
		menu.SetControlPad( controlpad);
	}

	public void ProcessInput()
	{
		menu.ProcessInput();
	}

	public void Render()
	{
		menu.Render();
	}

	public void Destroy()
	{
		menu.Destroy();
	}
}
