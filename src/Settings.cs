/*
 * Holds a flat list of key = value settings read from raw text, a TextAsset or a file on disk, and
 * can write changes back to that file. Parse fills two parallel lists, keys and values. Get and
 * the typed getters read from those lists. Set updates them, fires the change callback and, when
 * saving is enabled, either writes at once or restarts a two-second timer that only advances while
 * Update is ticked. Save rebuilds the file from the lines last parsed, so comments and line order
 * survive, then appends keys that were not in it.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using System.Threading;

public class Settings
{

	private string filename;
	private string path = "";

	/// <summary>
	/// Raw lines from the last Parse; Save walks them so comments, blank lines and ordering are
	/// kept when the file is rewritten.
	/// </summary>
	string[] all_lines;

	/// <summary>
	/// The value for keys[i] is values[i], so every add or remove must touch both lists at the same
	/// index; keys may repeat and lookups use the first match.
	/// </summary>
	List<string> keys = new List<string>();
	List<string> values = new List<string>();

	public delegate void SettingsChanged(string key);
	private SettingsChanged callback;

	/// <summary>
	/// When true, every Set persists to path, either immediately or through save_delay depending on
	/// delayed_save.
	/// </summary>
	private bool save;

	private bool delayed_save = false;
	/// <summary>
	/// Only the path constructor gives this a two-second duration; the other constructors keep this
	/// zero-length timer, which starts stopped.
	/// </summary>
	private Timer save_delay = new Timer();

	/// <summary>
	/// Set by Parse even for empty input; it stays false when the path constructor finds no file.
	/// </summary>
	public bool loaded = false;

	//Begin parsing the provided file path
	public Settings(string path = "", SettingsChanged callback = null, bool save = false, bool delayed_save = false)
	{
		this.callback = callback;
		this.path = path;
		// With a missing file the lists start empty, but a non-empty path is still kept, so a
		// later Save creates the file.
		if (path != "" && File.Exists(path))
			Parse(File.ReadAllText(path));
		this.save = save;
		this.delayed_save = delayed_save;
		// Created stopped so nothing is written until a Set restarts it.
		save_delay = new Timer(2.0f);
		save_delay.Stop();
	}

	public Settings(TextAsset file, SettingsChanged callback = null)
	{
		this.callback = callback;
		// No path is kept here, so Save on this instance only logs and returns.
		Parse(file.text);
	}

	public Settings(string data, string name)
	{
		Parse(data);
		keys.IndexOf("name");
	}

	/// <summary>
	/// Finalizer: if a delayed write is still pending when the garbage collector reclaims the
	/// object, it is written out then rather than lost.
	/// </summary>
	~Settings()
	{
		if (save_delay != null && save_delay.Running())
		{
			Save();
		}
	}

	/// <summary>
	/// The owner must call this every frame for delayed saves to happen; Save runs on the single
	/// Update in which the timer expires.
	/// </summary>
	public void Update(float deltaTime)
	{
		save_delay.Update(deltaTime);
		if (save_delay.JustExpired())
		{
			Save();
		}
	}

	public void Parse(string input)
	{
		loaded = true;
		keys.Clear();
		values.Clear();

		// Keys are lower-cased and both key and value trimmed, so "Volume = 5" is stored as key
		// "volume" with value "5".
		all_lines = input.Split('\n');
		foreach (string line in all_lines)
		{
			if (line == "")
				continue;
			
			// Only a ';' in the very first column marks a comment; any other line without '=' is
			// dropped as well.
			if (line[0] == ';')
				continue;
			
			int equal_location = line.IndexOf('=');
			if (equal_location != -1)
			{
				string key = line.Substring(0, equal_location).ToLower().Trim();

				string value;
				if (equal_location + 1 == line.Length)
				{
					value = "";
				}
				else
				{

					value = line.Substring(equal_location + 1).Trim();
				}
				// Duplicate keys are all stored; Get and Set then act on the first one.
				keys.Add(key);
				values.Add(value);
			}
		}
	}

	public string[] GetKeys()
	{
		return keys.ToArray();
	}


	public void Remove(string key)
	{
		// Matches the exact key text, case included, and removes only the first occurrence; Save
		// then leaves that key's original file line as it was.
		for (int x = 0; x < keys.Count; x++)
		{
			if (key == keys[x])
			{
				keys.RemoveAt(x);
				values.RemoveAt(x);
				break;
			}
		}
	}

	//Return the value of the given property
	public string Get(string key, bool add = false)
	{
		// IndexOf is case-sensitive while parsed keys are lower case, so callers must pass
		// lower-case keys; with add set, a missing key is inserted empty without firing the
		// callback or saving.
		int key_index = keys.IndexOf(key);
		if (key_index != -1)
		{
			return values[key_index];
		}
		else
		{
			if (add)
			{
				keys.Add(key);
				values.Add("");
			}
		}

		return "";
	}

	public bool GetBool(string key)
	{
		// Unrecognised non-empty text counts as true and a missing key as false: "maybe" gives
		// true, "" gives false.
		string value = Get(key).ToLower();
		if (value == "yes" || value == "true" || value == "on" || value == "1")
			return true;

		if (value == "no" || value == "false" || value == "off" || value == "0")
			return false;

		return (value != "" && true);
	}


	public string[] GetArray(string property)
	{
		// "a, b,,c" becomes ["a","b","","c"]; only a wholly empty value gives an empty array.
		string[] split = Get(property).Split(',');
		for (int x = 0; x < split.Length; x++)
		{
			split[x] = split[x].Trim();
		}
		if (split.Length == 1 && split[0] == "")
		{
			return new string[0];
		}
		return split;
	}

	public int GetInt(string property, int default_value = 0)
	{
		return convert_int(Get(property), default_value);
	}

	public int[] GetIntArray(string property)
	{
		string[] array = GetArray(property);
		int[] return_array = new int[array.Length];
		for (int x = 0; x < array.Length; x++)
		{
			// Entries with no digits become 0, the default of convert_int.
			return_array[x] = convert_int(array[x]);
		}

		return return_array;
	}

	public Vector2 GetVector2(string property)
	{
		// "3.5, 2" gives (3.5, 2); a missing or unparseable part is 0, and anything after the
		// second comma is ignored.
		string[] split = Get(property).Split(',');
		Vector2 v = new Vector2();
		if (split.Length > 0)
		{
			v.x = convert_float(split[0]);
		}

		if (split.Length > 1)
		{
			v.y = convert_float(split[1]);
		}

		return v;
	}

	public Vector2Int GetVector2Int(string property)
	{
		// Floors each component, so (-1.5, 2.7) becomes (-2, 2).
		return Vector2Int.FloorToInt(GetVector2(property));
	}

	//Convert a string value into a float variable
	//We can set the default value it it fails to convert
	private float convert_float(string value, float default_value = 0)
	{
		float float_value = 0;
		// Invariant culture makes '.' the decimal point whatever the device locale is.
		if (!float.TryParse(value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out float_value))
		{
			float_value = default_value;
		}
		return float_value;
	}

	//Convert a string value into an int variable
	//We can set the default value it it fails to convert
	private int convert_int(string value, int default_value = 0)
	{
		int int_value = 0;
		string num_string = "";
		bool found_numeral = false;
		bool contains_minus = false;
		// Keeps only the first run of digits and negates the result if a '-' appears before that
		// run ends: "-42px" gives -42, "12-3" gives -12, "abc" gives default_value.
		foreach (char c in value)
		{
			if (c == '-')
			{
				contains_minus = true;
			}

			if (char.IsNumber(c) && !found_numeral)
			{
				found_numeral = true;
			}

			if (char.IsNumber(c))
			{
				if (found_numeral)
				{
					num_string += c.ToString();
				}
			}
			else
			{
				if (found_numeral)
				{
					break;
				}
			}
		}

		// Too many digits for an int also falls back to default_value.
		if (!int.TryParse(num_string, out int_value))
		{
			int_value = default_value;
		}

		if (contains_minus)
		{
			int_value *= -1;
		}

		return int_value;
	}

	//Set the desired value of the given property
	public void Set(string key, string value, bool format_key = true)
	{
		// Lower-casing keeps new keys findable by Get and by the next Parse; passing false stores
		// the key exactly as given.
		if (format_key) key = key.ToLower();

		int key_index = keys.IndexOf(key);
		if (key_index != -1)
		{
			values[key_index] = value;
		}
		else
		{
			keys.Add(key);
			values.Add(value);
		}

		// Fires on every Set, even when the value has not changed.
		if (callback != null) callback(key);

		if (save)
		{
			if (delayed_save)
			{
				// Each Set pushes the write back again, so a burst of changes is saved once, two
				// seconds after the last one, as long as Update keeps being called.
				save_delay.Restart();
				return;
			}
			Save();
		}
	}

	//Save all of the settings we have in the file we created it from
	public void Save()
	{
		// Stopping the timer first keeps Update or the finalizer from writing the same data a
		// second time.
		save_delay.Stop();
		Debug.Log("Settings actually saving");
		if (path == "")
		{
			Debug.Log("Settings Path doesn't exist, can't save.");
			return; //We were given raw data originally, no path to save to 
		}

		string new_line, data_to_save = "";

		// Starts as every current key; keys found in the existing lines are struck off so the rest
		// can be appended afterwards.
		List<string> remaining_settings_to_save = new List<string>(keys);

		if (all_lines != null)
		{
			for (int x = 0; x < all_lines.Length; x++)
			{
				new_line = all_lines[x];
				//Figure out what settings need to be saved, remove it as we go. Any remaining are new settings that need to be added at the end.

				int equal_location = new_line.IndexOf('=');
				if (equal_location != -1)
				{
					string current_key = new_line.Substring(0, equal_location).ToLower().Trim();

					if (HasSetting(current_key))
					{
						string current_value = Get(current_key);
						// Replaces the whole line with "key = value" in lower case, dropping its
						// original spacing.
						new_line = current_key + " = " + current_value;
						remaining_settings_to_save.Remove(current_key);
					}
				}

				data_to_save += new_line + Environment.NewLine;
			}
		}

		if (remaining_settings_to_save.Count > 0)
		{
			foreach (string key in remaining_settings_to_save)
			{
				// Keys not in the old file go at the end, in the order they were added.
				new_line = key + " = " + Get(key);
				data_to_save += new_line + Environment.NewLine;
				Debug.Log("Adding key " + key);
			}
		}

		if (data_to_save.Length > 0)
			data_to_save = data_to_save.Remove(data_to_save.Length - 1); //Remove the extra newline we added

		File.WriteAllText(path, data_to_save);
	}

	/// <summary>
	/// Unlike Get, this compares case-insensitively and ignores surrounding spaces.
	/// </summary>
	public bool HasSetting(string key)
	{
		foreach (string s in keys)
		{
			if (s.ToLower().Trim() == key.ToLower().Trim())
			{
				return true;
			}
		}

		return false;
	}

}
