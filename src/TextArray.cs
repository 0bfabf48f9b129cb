/*
 * Loads a grid of integers from a comma-separated text asset, one row per line, and serves it by
 * cell or as one flat row-major array. ParseFile fills the jagged array once in the constructor.
 * GetLinearArray reads through Get, whose bounds checks pad short rows with 0.
 */
using UnityEngine;

public class TextArray
{
	private string filename;
	private int[][] array;
	private int x_size, y_size;
	
	public TextArray(TextAsset file)
	{
		ParseFile(file);
	}

	private void ParseFile(TextAsset file)
	{
			string[] all_lines = file.text.Split('\n');

			// Sized by raw line count, so the slots left over by skipped lines stay null; only the
			// first y_size rows are filled.
			array = new int[all_lines.Length][];

			y_size = 0;
			int[] new_array;
			string[] data;
			
			foreach (string line in all_lines)
			{
				if(LineSkippable(line))
					continue;
				
				data = line.Split(',');

				new_array = new int[data.Length];
				// Width is taken from the last row parsed, not the widest one.
				x_size = data.Length;
				for(int x=0;x<data.Length;x++)
				{
				    new_array[x] = convert_int(data[x]);
				}

				array[y_size] = new_array;
				
				y_size ++;				
			}
	
	}

	private bool LineSkippable(string line)
	{
		if(line.Trim() == "")
			return true;
		
		// Only '#' in the first column marks a comment.
		if(line[0] == '#')
			return true;
		
		return false;
	}

	public int Get(int x, int y)
	{
		// Cells past y_size or past a row's own length read as 0.
		if(y >= y_size || x >= array[y].Length)
			return 0;

		return array[y][x];
	}


	public int[] GetLinearArray()
    {
		int[] linear = new int[x_size * y_size];
		int linear_index = 0;
		for(int y=0;y<y_size;y++)
		{
			for(int x=0;x<x_size;x++)
			{
				// Row-major: with x_size 3, cell (1, 2) lands at 2*3+1 = 7; short rows are padded
				// with 0 and longer ones cut to x_size.
				linear_index = (y*x_size) + x;
				linear[linear_index] = Get(x, y);
			}
		}
		return linear;
    }

	public int GetWidth()
	{
		return x_size;
	}

	public int GetHeight()
	{
		return y_size;
	}

	public int[][] GetArray()
	{
		// Returns the stored array itself, including any null rows past GetHeight.
		return array;
	}

	private int convert_int(string value)
	{
		int int_value = 0;
		// Non-numeric cells become 0; int.TryParse accepts surrounding whitespace such as a
		// trailing '\r'.
		if (!int.TryParse(value, out int_value))
        {
			int_value = 0;
        }
		return int_value;
	}
}
