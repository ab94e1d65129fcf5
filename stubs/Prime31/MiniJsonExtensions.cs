// Stand-in for Prime31's MiniJSON string extensions: hands on to System.Text.Json (objects as Dictionary<string, object>, arrays as List<object>).
using System.Collections.Generic;
using System.Text.Json;

namespace Prime31
{
	public static class MiniJsonExtensions
	{
		// Null when the text is not a JSON object.
		public static Dictionary<string, object> dictionaryFromJson(this string json) {
			if (string.IsNullOrEmpty(json)) {
				return null;
			}
			try {
				using (var doc = JsonDocument.Parse(json)) {
					return ToObject(doc.RootElement) as Dictionary<string, object>;
				}
			}
			catch (JsonException) {
				return null;
			}
		}

		static object ToObject(JsonElement e) {
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (var p in e.EnumerateObject()) {
						dict[p.Name] = ToObject(p.Value);
					}
					return dict;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var item in e.EnumerateArray()) {
						list.Add(ToObject(item));
					}
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					string raw = e.GetRawText();
					if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out l)) {
						return l;
					}
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
