// Stands in for NGUI's Localization: reads the game's own Localize table (the Resources asset "Table/Localize").
using System;
using System.Collections.Generic;
using UnityEngine;

// "Table/Localize" is the game's Table.CsvDataAsset (TableManager reads the same asset): its TextAsset csvTextFile
// holds the CSV, attributeLine is the line (counting non-empty lines from 0) of the column names, dataLine the
// first row, keyName the key column. The other columns are named by language ("Japanese", "English" ...):
// `language` selects one. The asset is read by its field names, since this assembly cannot see the game's types.
public static class Localization
{
	const string TablePath = "Table/Localize";

	static string[] mColumns;
	static Dictionary<string, string[]> mRows;
	static string mLanguage;

	// The host's reset (EngineHost.Reset) forgets the table and the language.
	static Localization()
	{
		EngineHost.Resetting += () =>
		{
			mRows = null;
			mLanguage = null;
		};
	}

	// The selected column; at first the one after the key.
	public static string language
	{
		get
		{
			Load();
			return mLanguage;
		}
		set
		{
			Load();
			mLanguage = value;
		}
	}

	// The key's text in the selected language, or the key itself when the table has no such row or column.
	public static string Get(string key)
	{
		Load();
		int col = Array.IndexOf(mColumns, mLanguage);
		string[] row;
		if (col >= 0 && key != null && mRows.TryGetValue(key, out row) && col < row.Length)
		{
			return row[col];
		}
		return key;
	}

	static void Load()
	{
		if (mRows != null)
		{
			return;
		}
		mRows = new Dictionary<string, string[]>();
		mColumns = new string[0];
		UnityEngine.Object asset = Resources.Load(TablePath);
		if (asset == null)
		{
			Debug.LogWarning("Localization: no " + TablePath + " asset");
			return;
		}
		Type type = asset.GetType();
		TextAsset csv = (TextAsset)type.GetField("csvTextFile").GetValue(asset);
		string keyName = (string)type.GetField("keyName").GetValue(asset);
		int attributeLine = (int)type.GetField("attributeLine").GetValue(asset);
		int dataLine = (int)type.GetField("dataLine").GetValue(asset);

		string[] lines = csv.text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
		if (attributeLine >= lines.Length)
		{
			return;
		}
		mColumns = lines[attributeLine].Replace("\"", "").Split(',');
		int keyPos = Array.IndexOf(mColumns, keyName);
		if (mLanguage == null && keyPos >= 0 && keyPos + 1 < mColumns.Length)
		{
			mLanguage = mColumns[keyPos + 1];
		}
		for (int i = dataLine; i < lines.Length && keyPos >= 0; i++)
		{
			string[] values = SplitLine(lines[i]);
			if (keyPos < values.Length)
			{
				mRows[values[keyPos]] = values;
			}
		}
	}

	// Commas inside double quotes do not split; the quotes around a value are dropped.
	static string[] SplitLine(string line)
	{
		List<string> values = new List<string>();
		bool quoted = false;
		int start = 0;
		for (int i = 0; i <= line.Length; i++)
		{
			if (i == line.Length || (line[i] == ',' && !quoted))
			{
				values.Add(line.Substring(start, i - start).Trim('"'));
				start = i + 1;
			}
			else if (line[i] == '"')
			{
				quoted = !quoted;
			}
		}
		return values.ToArray();
	}
}
