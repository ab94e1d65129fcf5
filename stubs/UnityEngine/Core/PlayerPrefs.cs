// Stands in for UnityEngine.PlayerPrefs: kept in Engine.DataFolder/prefs.json, read on first use and
// written on every change and on Save().
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {

	public static class PlayerPrefs {
		private class Store {
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		private static Store msStore;
		private static string msFile;

		private static Store Data {
			get {
				string file = Path.Combine(Engine.DataFolder, "prefs.json");
				if (msStore == null || msFile != file) {
					msFile = file;
					msStore = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store();
				}
				return msStore;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) {
			int v;
			return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f) {
			float v;
			return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "") {
			string v;
			return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
		}

		/// <summary>
		/// Each Set writes the file at once through Save, while Unity holds changes in memory until
		/// Save is called or the application quits.
		/// </summary>
		public static void SetInt(string key, int value) {
			Remove(key);
			Data.ints[key] = value;
			Save();
		}

		public static void SetFloat(string key, float value) {
			Remove(key);
			Data.floats[key] = value;
			Save();
		}

		public static void SetString(string key, string value) {
			Remove(key);
			Data.strings[key] = value;
			Save();
		}

		public static bool HasKey(string key) {
			return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
		}

		public static void DeleteKey(string key) {
			Remove(key);
			Save();
		}

		public static void DeleteAll() {
			msStore = new Store();
			Save();
		}

		public static void Save() {
			Store data = Data;
			Directory.CreateDirectory(Engine.DataFolder);
			File.WriteAllText(msFile, JsonSerializer.Serialize(data));
		}

		private static void Remove(string key) {
			Data.ints.Remove(key);
			Data.floats.Remove(key);
			Data.strings.Remove(key);
		}

		internal static void Reset() {
			msStore = null;
		}
	}
}
