/// <summary>
/// "Key".l() gives the English string of a key; l(key, table) looks in a named table.
/// </summary>
public static class LocalizationExtension
{
	public static string l(this string key)
	{
		return Localize.Get(key, Localize.DefaultTable);
	}

	public static string l(string key, string table)
	{
		return Localize.Get(key, table);
	}
}
