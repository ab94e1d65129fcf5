// Stands in for UnityEngine.Resources: Load of a ScriptableObject asset creates the instance, fills its
// serialized fields from <app folder>/Resources/NAME.json when that file exists, then runs OnEnable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {

	public static class Resources {
		private static Dictionary<(string, Type), Object> msLoaded = new Dictionary<(string, Type), Object>();

		public static T Load<T>(string path) where T : Object {
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance) {
			Object loaded;
			if (msLoaded.TryGetValue((path, systemTypeInstance), out loaded) && loaded != null) {
				return loaded;
			}
			if (!typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance)) {
				return null;
			}
			ScriptableObject asset = ScriptableObject.Create(systemTypeInstance);
			asset.name = Path.GetFileName(path);
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			if (File.Exists(file)) {
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file))) {
					Serialized.FromJson(asset, doc.RootElement);
				}
			}
			ScriptableObject.Enable(asset);
			msLoaded[(path, systemTypeInstance)] = asset;
			return asset;
		}

		internal static void Reset() {
			msLoaded.Clear();
		}
	}
}
