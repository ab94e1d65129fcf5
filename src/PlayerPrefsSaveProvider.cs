/*
 * Reads and writes one string under a single PlayerPrefs key fixed at construction, serving as a
 * local save provider.
 */
using UnityEngine;

public class PlayerPrefsSaveProvider : ILocalSaveProvider {

	private string mPlayerPrefsKey;

	public PlayerPrefsSaveProvider(string key) {
		mPlayerPrefsKey = key;
	}

	public string ReadData() {
		return PlayerPrefs.GetString(mPlayerPrefsKey);
	}

	public void WriteData(string data) {
		PlayerPrefs.SetString(mPlayerPrefsKey, data);
	}
}
