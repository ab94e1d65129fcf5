// Stands in for UnityEngine.ScriptableObject: CreateInstance runs Awake and OnEnable; Destroy runs
// OnDisable and OnDestroy.
using System;

namespace UnityEngine {

	public class ScriptableObject : Object {
		internal bool mEnabledSent;

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type) {
			ScriptableObject so = Create(type);
			Enable(so);
			return so;
		}

		internal static ScriptableObject Create(Type type) {
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.msAssets.Add(so);
			return so;
		}

		internal static void Enable(ScriptableObject so) {
			Engine.Call(so, "Awake", null, false);
			so.mEnabledSent = true;
			Engine.Call(so, "OnEnable", null, false);
		}
	}
}
