/*
 * Reads one text file that holds many named groups of settings and exposes each group as a
 * Settings object. A line ":ITEM = name" opens a group, and the setting lines after it, up to the
 * next header, are joined and parsed into a Settings stored under that name. The getters look the
 * group up by name and forward to the matching Settings getter, so an unknown name yields the same
 * defaults as a missing key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SettingsDatabase
{

	private string filename;

	private Dictionary<string, Settings> items = new Dictionary<string, Settings>();

	/// <summary>
	/// Compared exactly against the trimmed left side of a line, so case matters.
	/// </summary>
	private string item_header = ":ITEM";
	public SettingsDatabase(TextAsset file)
	{
		Parse(file.text);
	}

	public SettingsDatabase(string path)
	{
		Parse(File.ReadAllText(path));
	}

	private void Parse(string input)
	{
        items.Clear();
		string[] all_lines = input.Split('\n');

		string current_line, left, right;
		string latest_header = "";
		string latest_data = "";
		foreach (string line in all_lines)
		{
			current_line = line;
			if (LineSkippable(current_line))
				continue;

			// LineSkippable guarantees at least one '=', so index 1 exists; for header lines, text
			// after a second '=' is ignored.
			string[] split_array = current_line.Split('=');
			left = split_array[0].Trim();
			right = split_array[1].Trim();

			if (left == item_header)
			{
				// A group is stored only if it has at least one setting line, so a header with
				// none is dropped; Dictionary.Add throws if two stored groups share a name.
				if (latest_data != "")
				{
					items.Add(latest_header, new Settings(latest_data, latest_header));
				}
				latest_data = "";
				latest_header = right;
				continue;
			}

			// Lines before the first header collect under the empty name.
			latest_data += line + Environment.NewLine;
		}

		// The last group has no header after it, so it is flushed here.
		if (latest_data != "")
		{
			items.Add(latest_header, new Settings(latest_data, latest_header));
		}
	}

	/// <summary>
	/// Blank lines, lines starting with ';' and lines without '=' belong to no group.
	/// </summary>
	private bool LineSkippable(string line)
	{
		if (line == "")
			return true;

		if (line.Length > 0)
		{
			if (line[0] == ';')
			{
				return true;
			}
		}

		if (line.IndexOf('=') == -1)
		{
			return true;
		}

		return false;
	}


	/// <summary>
	/// Names come in the dictionary's enumeration order, which is not guaranteed to match file
	/// order.
	/// </summary>
	public string[] GetNames()
	{
		string[] names = new string[items.Count];
		int count = 0;
		foreach (KeyValuePair<string, Settings> pair in items)
		{
			names[count] = pair.Key;
			count++;
		}

		return names;
	}


	public Settings GetSettings(string name)
	{
		// An unknown name gets a fresh empty Settings, so every getter below returns its empty or
		// zero default instead of failing.
		if (items.ContainsKey(name))
			return items[name];
		return new Settings();
	}

	public string Get(string name, string property)
	{
		Settings settings = GetSettings(name);
		return settings.Get(property);
	}

	public bool GetBool(string name, string property)
	{
		Settings settings = GetSettings(name);
		return settings.GetBool(property);
	}

	public string[] GetArray(string name, string property)
	{
		Settings settings = GetSettings(name);
		return settings.GetArray(property);
	}

	public int GetInt(string name, string property, int default_value = 0)
	{
		Settings settings = GetSettings(name);
		return settings.GetInt(property, default_value);
	}

	public int[] GetIntArray(string name, string property)
	{
		Settings settings = GetSettings(name);
		return settings.GetIntArray(property);
	}

	public Vector2 GetVector2(string name, string property)
	{
		Settings settings = GetSettings(name);
		return settings.GetVector2(property);
	}

	public Vector2Int GetVector2Int(string name, string property)
	{
		Settings settings = GetSettings(name);
		return settings.GetVector2Int(property);
	}

}
