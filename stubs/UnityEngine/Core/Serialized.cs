// Stands in for Unity's serializer as far as Instantiate and Resources.Load use it: which fields a
// script keeps (public or [SerializeField], not [NonSerialized], of a type Unity can store), copying
// them to a clone, and filling them from JSON. Engine components of stubs/UnityEngine keep every field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {

	internal static class Serialized {
		private static Dictionary<Type, List<FieldInfo>> msFields = new Dictionary<Type, List<FieldInfo>>();

		private static bool IsCore(Type t) {
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject) || t == typeof(object);
		}

		private static bool IsEngineType(Type t) {
			return t.Assembly == typeof(Object).Assembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
		}

		internal static List<FieldInfo> Fields(Type type) {
			List<FieldInfo> list;
			if (msFields.TryGetValue(type, out list)) {
				return list;
			}
			list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsCore(t); t = t.BaseType) {
				bool engine = IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !CanStore(f.FieldType)) {
						continue;
					}
					if (engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) {
						list.Add(f);
					}
				}
			}
			msFields[type] = list;
			return list;
		}

		private static bool IsList(Type t) {
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		private static bool CanStore(Type t) {
			// Any value type passes here, including structs without [Serializable] and types such
			// as decimal or DateTime. Unity's serializer keeps only primitives, enums, its own
			// structs and [Serializable] structs, so a clone here keeps field values that Unity
			// would leave at their defaults.
			if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) {
				return true;
			}
			if (t.IsArray || IsList(t)) {
				Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				return (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !IsList(e) && CanStore(e);
			}
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
				&& (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
			foreach (FieldInfo f in Fields(from.GetType())) {
				f.SetValue(to, CopyValue(f.GetValue(from), map));
			}
		}

		// References into the cloned hierarchy go to their clones; other engine objects are shared.
		private static object CopyValue(object value, Dictionary<Object, Object> map) {
			// A null field of a [Serializable] class stays null in the clone here. Unity's
			// serializer does not keep null for such fields and gives the clone a new default
			// instance.
			if (value == null || value is string || value.GetType().IsValueType) {
				return value;
			}
			Object o = value as Object;
			if ((object)o != null) {
				Object clone;
				return map.TryGetValue(o, out clone) ? clone : o;
			}
			Type t = value.GetType();
			if (value is Array a) {
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) {
					copy.SetValue(CopyValue(a.GetValue(i), map), i);
				}
				return copy;
			}
			if (IsList(t)) {
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)value) {
					copy.Add(CopyValue(e, map));
				}
				return copy;
			}
			object obj = Activator.CreateInstance(t, true);
			CopyFields(value, obj, map);
			return obj;
		}

		internal static void FromJson(object target, JsonElement json) {
			List<FieldInfo> fields = Fields(target.GetType());
			foreach (JsonProperty p in json.EnumerateObject()) {
				FieldInfo f = fields.Find(x => x.Name == p.Name);
				if (f != null) {
					f.SetValue(target, ReadValue(p.Value, f.FieldType, f.GetValue(target)));
				}
			}
		}

		private static object ReadValue(JsonElement json, Type t, object current) {
			if (typeof(Object).IsAssignableFrom(t)) {
				return current;
			}
			if (json.ValueKind == JsonValueKind.Null) {
				return t.IsValueType ? Activator.CreateInstance(t) : null;
			}
			if (t == typeof(string)) {
				return json.ValueKind == JsonValueKind.String ? json.GetString() : json.GetRawText();
			}
			if (t == typeof(bool)) {
				return json.GetBoolean();
			}
			if (t.IsEnum) {
				return json.ValueKind == JsonValueKind.String ? Enum.Parse(t, json.GetString()) : Enum.ToObject(t, json.GetInt64());
			}
			if (t == typeof(float) || t == typeof(double)) {
				return Convert.ChangeType(json.GetDouble(), t);
			}
			if (t.IsPrimitive) {
				return Convert.ChangeType(json.GetDecimal(), t);
			}
			if (t.IsArray || IsList(t)) {
				Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				List<object> items = new List<object>();
				foreach (JsonElement item in json.EnumerateArray()) {
					items.Add(ReadValue(item, e, null));
				}
				IList list = t.IsArray ? (IList)Array.CreateInstance(e, items.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Count; i++) {
					if (t.IsArray) {
						list[i] = items[i];
					} else {
						list.Add(items[i]);
					}
				}
				return list;
			}
			object obj = current ?? Activator.CreateInstance(t, true);
			FromJson(obj, json);
			return obj;
		}
	}
}
