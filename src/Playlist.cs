/*
 * Holds an ordered list of item names with a cursor that steps forward or back and wraps at both
 * ends, and can shuffle the list in place. The first GetNextItem after construction,
 * SetCurrentItem or Restart returns the current item without advancing, so a caller can loop on
 * GetNextItem from the start. HasRepeated turns true once a forward step wraps past the last item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Playlist
{
    private List<string> list;
    private int list_pos;
    private static System.Random rng = new System.Random();
    private bool has_repeated = false;
    private string base_folder = "";
    private bool first_call = true;
    // string of just audio file names
    public Playlist(string[] items, bool  shuffle = false, string path = "")
    {
        base_folder = path;
        list = new List<string>(items);
        if(shuffle)
        {
            Shuffle();
        }
    }
    public void AddItem(string item)
    {
        list.Add(item);
    }

    public void RemoveItem(string item)
    {
        list.Remove(item);
        if(list_pos >= list.Count)
        {
            list_pos = 0;
        }
    }

    /// <summary>
    /// Fisher-Yates shuffle: each pass swaps position n with a random index from 0 to n inclusive.
    /// </summary>
    public void Shuffle()
    {
        int n = list.Count;
        while(n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            string value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
    /// <summary>
    /// Matches without regard to case and stops at the first hit. If no name matches, the cursor
    /// and first_call stay as they were.
    /// </summary>
    public void SetCurrentItem(string name)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].ToLower() == name.ToLower())
            {
                list_pos = i;
                first_call = true;
                return;
            }
        }
    }

    public string GetCurrentItem()
    {
        return list[list_pos];
    }
    public string GetNextItem()
    {
        if(first_call)
        {
            first_call = false;
            return GetCurrentItem();
        }
        list_pos++;
        if(list_pos >= list.Count)
        {
            list_pos = 0;
            has_repeated = true;
        }
        return GetCurrentItem();
    }
    public string GetPrevItem()
    {
        list_pos--;
        if(list_pos < 0)
        {
            list_pos = list.Count - 1;
        }
        return GetCurrentItem();
    }

    public void Restart()
    {
        list_pos = 0;
        first_call = true;
        has_repeated = false;
    }

    public bool HasRepeated() => has_repeated;
}
