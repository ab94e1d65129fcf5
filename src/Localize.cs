/*
 * Load builds a static dictionary keyed "table/key" from the Localization asset on the first Get
 * or getLangCode call, and later calls reuse it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's strings, loaded once from Resources; a key with no string gives the key back.
/// </summary>
public class Localize : ScriptableObject
{
	public const string DefaultTable = "Default";

	private static Dictionary<string, string> msStrings;
	private static string msLangCode;

	[SerializeField]
	private string m_LangCode = "en";
	[SerializeField]
	private Table[] m_Tables;

	public static string getLangCode()
	{
		Load();
		return msLangCode;
	}

	public static string Get(string key, string table)
	{
		Load();
		string text;
		// A null key skips the lookup and returns null; Get("Play", "Default") looks up
		// "Default/Play".
		if (key != null && msStrings.TryGetValue(table + "/" + key, out text))
		{
			return text;
		}
		return key;
	}

	private static void Load()
	{
		if (msStrings != null)
		{
			return;
		}

		msStrings = new Dictionary<string, string>();
		Localize data = (Localize) Resources.Load("Localization", typeof(Localize));
		// Without the asset the dictionary stays empty for good, because Load returns early once
		// it exists.
		if (data == null)
		{
			msLangCode = "en";
			return;
		}

		msLangCode = data.m_LangCode;
		if (data.m_Tables == null)
		{
			return;
		}
		foreach (Table table in data.m_Tables)
		{
			foreach (Entry entry in table.entries)
			{
				// A repeated table and key pair keeps the last entry's text.
				msStrings[table.name + "/" + entry.key] = entry.text;
			}
		}
	}

	[Serializable]
	public class Table
	{
		public string name;
		public Entry[] entries;
	}

	[Serializable]
	public class Entry
	{
		public string key;
		public string text;
	}
}
