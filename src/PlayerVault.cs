using UnityEngine;

/// <summary>
/// Small key-value store for strings, kept in PlayerPrefs under its own key prefix.
/// </summary>
public static class PlayerVault {

	private static readonly string ksPlayerPrefsPrefix = "vault.";

	/// <summary>
	/// Null when nothing is stored under the key.
	/// </summary>
	public static string GetString(string key) {
		return PlayerPrefs.GetString(ksPlayerPrefsPrefix + key, null);
	}

	public static void SetString(string key, string value) {
		PlayerPrefs.SetString(ksPlayerPrefsPrefix + key, value);
	}

	public static void Save() {
		PlayerPrefs.Save();
	}
}
