// The game's reader of its data tables: splits a table (tab- or comma-separated, first line the header) into a grid of cells.
using System;
using System.Collections.Generic;
using UnityEngine;

public class CSVReader
{
	public const string DATA_FILES_PATH = "Datafiles/";

	// Cells of the table's rows after the header; rows gets their number. With no text given, the table ships in Resources/Datafiles/<name>.
	public static string[,] GetDataReference(string name, string data, out int rows)
	{
		if (string.IsNullOrEmpty(data))
		{
			TextAsset asset = Resources.Load(DATA_FILES_PATH + name) as TextAsset;
			data = asset != null ? asset.text : string.Empty;
		}

		List<string[]> lines = new List<string[]>();
		int columns = 0;
		string[] rawLines = data.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
		for (int i = 1; i < rawLines.Length; i++)
		{
			if (rawLines[i].Trim().Length == 0)
			{
				continue;
			}
			string[] cells = SplitLine(rawLines[i]);
			columns = Math.Max(columns, cells.Length);
			lines.Add(cells);
		}

		rows = lines.Count;
		string[,] grid = new string[rows, columns];
		for (int r = 0; r < rows; r++)
		{
			for (int c = 0; c < columns; c++)
			{
				grid[r, c] = c < lines[r].Length ? lines[r][c] : string.Empty;
			}
		}
		return grid;
	}

	private static string[] SplitLine(string line)
	{
		char separator = line.IndexOf('\t') >= 0 ? '\t' : ',';
		List<string> cells = new List<string>();
		System.Text.StringBuilder cell = new System.Text.StringBuilder();
		bool quoted = false;
		for (int i = 0; i < line.Length; i++)
		{
			char ch = line[i];
			if (ch == '"')
			{
				if (quoted && i + 1 < line.Length && line[i + 1] == '"')
				{
					cell.Append('"');
					i++;
				}
				else
				{
					quoted = !quoted;
				}
			}
			else if (ch == separator && !quoted)
			{
				cells.Add(cell.ToString());
				cell.Length = 0;
			}
			else
			{
				cell.Append(ch);
			}
		}
		cells.Add(cell.ToString());
		return cells.ToArray();
	}
}
