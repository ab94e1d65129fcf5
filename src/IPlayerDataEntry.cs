using System.Collections.Generic;

/// <summary>
/// One entry of the player data, stored under its own key and merged with copies from other devices.
/// </summary>
public interface IPlayerDataEntry {
	string key { get; }
	void UpdateFromDataString(string data);
	string ToDataString();
	void ForceReset(HashSet<string> resetSet);
	void ApplyReset(HashSet<string> resetSet);
}
