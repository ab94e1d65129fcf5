// Stands in for Unity's player loop and scene loading (the part of the native engine that scripts do
// not call by name): the frame runner the host calls, the registry of objects, activation, destruction
// and the messages Unity sends by name (by reflection, private methods included).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	// What a coroutine may yield to wait on (WWW implements it).
	internal interface IEngineWait {
		bool KeepWaiting { get; }
	}

	public static class Engine {
		public static string DataFolder = DefaultDataFolder();
		public static Action<int> SceneBuilder;
		public static int FrameCount;

		internal static List<GameObject> msObjects = new List<GameObject>();
		internal static List<ScriptableObject> msAssets = new List<ScriptableObject>();
		private static List<Component> msPending = new List<Component>();
		private static List<KeyValuePair<Object, float>> msDestroys = new List<KeyValuePair<Object, float>>();
		private static Dictionary<(Type, string), MethodInfo[]> msMethods = new Dictionary<(Type, string), MethodInfo[]>();
		private static bool msLoading;
		private static bool msInFrame;
		private static int msLevelToLoad = -1;

		private static string DefaultDataFolder() {
			string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
			return string.IsNullOrEmpty(dir) ? "./data" : dir;
		}

		public static void BeginLoad() {
			msLoading = true;
		}

		public static void EndLoad() {
			msLoading = false;
			Component[] pending = msPending.ToArray();
			msPending.Clear();
			foreach (Component c in pending) {
				c.mPendingLoad = false;
			}
			foreach (Component c in pending) {
				Refresh(c);
			}
		}

		public static void MakePrefab(GameObject root) {
			root.mPrefab = true;
		}

		public static void Frame(float dt) {
			msInFrame = true;
			FrameCount++;
			Input.BeginFrame();
			Time.Advance(dt);
			foreach (Behaviour b in Behaviours()) {
				if (!b.mStarted && Runs(b)) {
					b.mStarted = true;
					IEnumerator routine = Call(b, "Start", null, false) as IEnumerator;
					if (routine != null && b is MonoBehaviour mb) {
						mb.StartCoroutine(routine);
					}
				}
			}
			// Physics advances once per frame by that frame's deltaTime and FixedUpdate is never
			// sent; Unity steps physics on a fixed timestep, zero or more times a frame, sending
			// FixedUpdate before each step.
			Step(() => Physics.Simulate(Time.deltaTime));
			Broadcast("Update");
			Coroutine.StepAll();
			Step(() => Animation.StepAll(Time.deltaTime));
			Step(() => Animator.StepAll(Time.deltaTime));
			Step(() => AudioSource.StepAll(Time.unscaledDeltaTime)); // audio plays on whatever timeScale is, as Unity
			Broadcast("LateUpdate");
			Step(GUI.BeginFrame);
			// OnGUI is sent once a frame; Unity may send it several times per frame, once for each
			// GUI event such as layout, repaint and input.
			Broadcast("OnGUI");
			Step(GUI.EndFrame);
			Step(UI.MaskableGraphic.RebuildAll);
			DestroyDue();
			msInFrame = false;
			if (msLevelToLoad >= 0) {
				int level = msLevelToLoad;
				msLevelToLoad = -1;
				LoadLevel(level);
			}
		}

		public static void Reset() {
			foreach (GameObject go in msObjects) {
				go.mDestroyed = true;
				foreach (Component c in go.mComponents) {
					c.mDestroyed = true;
				}
			}
			foreach (ScriptableObject so in msAssets) {
				so.mDestroyed = true;
			}
			msObjects.Clear();
			msAssets.Clear();
			msPending.Clear();
			msDestroys.Clear();
			Coroutine.msAll.Clear();
			msLoading = msInFrame = false;
			msLevelToLoad = -1;
			FrameCount = 0;
			Application.loadedLevel = 0;
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reset();
			Resources.Reset();
		}

		public static IEnumerable<T> Live<T>() where T : Component {
			List<T> list = new List<T>();
			foreach (GameObject go in msObjects) {
				if (go.activeInHierarchy && !IsPrefab(go)) {
					foreach (Component c in go.mComponents) {
						if (c is T t) {
							list.Add(t);
						}
					}
				}
			}
			return list;
		}

		public static IEnumerable<GameObject> Find(string name) {
			return msObjects.FindAll(go => go.name == name && !IsPrefab(go));
		}

		public static void ApplicationPause(bool paused) { SendAll("OnApplicationPause", paused, true); }
		public static void ApplicationQuit() { SendAll("OnApplicationQuit", null, false); }

		private static void SendAll(string method, object arg, bool hasArg) {
			foreach (Component c in Live<Component>()) {
				if (c.mAwoken) {
					Call(c, method, arg, hasArg);
				}
			}
		}

		// Delivers a message to every component of an active, live object; true when one received it.
		public static bool Send(GameObject go, string method, object arg, bool hasArg) {
			if (go == null || !go.activeInHierarchy || IsPrefab(go)) {
				return false;
			}
			bool received = false;
			foreach (Component c in go.mComponents.ToArray()) {
				if (Methods(c.GetType(), method).Length > 0) {
					received = true;
					Call(c, method, arg, hasArg);
				}
			}
			return received;
		}

		internal static bool IsPrefab(GameObject go) {
			for (Transform t = go.mTransform; t != null; t = t.mParent) {
				if (t.mGameObject.mPrefab) {
					return true;
				}
			}
			return false;
		}

		internal static void LoadLevel(int level) {
			if (msInFrame) {
				msLevelToLoad = level;
				return;
			}
			foreach (GameObject go in msObjects.ToArray()) {
				if (go.Alive && go.mTransform.mParent == null && !go.mDontDestroy && !go.mPrefab) {
					DestroyNow(go);
				}
			}
			Application.loadedLevel = level;
			BeginLoad();
			try {
				if (SceneBuilder != null) {
					SceneBuilder(level);
				}
			} finally {
				EndLoad();
			}
		}

		// A new component gets Awake/OnEnable now, or at EndLoad while a scene is being built.
		internal static void Track(Component c) {
			if (msLoading) {
				c.mPendingLoad = true;
				msPending.Add(c);
			} else {
				Refresh(c);
			}
		}

		// Sends Awake, OnEnable or OnDisable as the component's state now calls for.
		internal static void Refresh(Component c) {
			GameObject go = c.mGameObject;
			if (!c.Alive || c.mPendingLoad || IsPrefab(go)) {
				return;
			}
			if (go.activeInHierarchy && !c.mAwoken) {
				c.mAwoken = true;
				Call(c, "Awake", null, false);
			}
			bool on = c.Alive && go.activeInHierarchy && (!(c is Behaviour b) || b.mEnabled);
			if (on && !c.mEnabledSent) {
				c.mEnabledSent = true;
				Call(c, "OnEnable", null, false);
			} else if (!on && c.mEnabledSent) {
				c.mEnabledSent = false;
				Call(c, "OnDisable", null, false);
			}
			if (!go.activeInHierarchy && c is MonoBehaviour mb) {
				Coroutine.StopAll(mb);
			}
		}

		internal static void RefreshTree(GameObject root) {
			List<GameObject> objects = new List<GameObject>();
			root.Collect(objects);
			foreach (GameObject go in objects) {
				foreach (Component c in go.mComponents.ToArray()) {
					Refresh(c);
				}
			}
		}

		internal static void QueueDestroy(Object obj, float delay) {
			msDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		private static void DestroyDue() {
			for (int i = 0; i < msDestroys.Count; i++) {
				if (msDestroys[i].Value <= Time.time) {
					Object obj = msDestroys[i].Key;
					msDestroys.RemoveAt(i);
					DestroyNow(obj);
					i = -1;
				}
			}
		}

		private static void DestroyNow(Object obj) {
			if (obj == null) {
				return;
			}
			if (obj is GameObject go) {
				List<GameObject> objects = new List<GameObject>();
				go.Collect(objects);
				List<Component> all = new List<Component>();
				foreach (GameObject g in objects) {
					all.AddRange(g.mComponents);
				}
				Unload(all);
				if (go.mTransform.mParent != null) {
					go.mTransform.mParent.mChildren.Remove(go.mTransform);
				}
				foreach (GameObject g in objects) {
					g.mDestroyed = true;
					msObjects.Remove(g);
				}
			} else if (obj is Transform) {
				Debug.LogError("Destroying the transform component is not allowed.");
			} else if (obj is Component c) {
				Unload(new List<Component> { c });
				c.mGameObject.mComponents.Remove(c);
			} else if (obj is ScriptableObject so) {
				if (so.mEnabledSent) {
					so.mEnabledSent = false;
					Call(so, "OnDisable", null, false);
				}
				Call(so, "OnDestroy", null, false);
				so.mDestroyed = true;
				msAssets.Remove(so);
			} else {
				obj.mDestroyed = true;
			}
		}

		// OnDisable for all, then OnDestroy for those that were awake; then they are gone.
		private static void Unload(List<Component> components) {
			foreach (Component c in components) {
				if (c.mEnabledSent) {
					c.mEnabledSent = false;
					Call(c, "OnDisable", null, false);
				}
			}
			foreach (Component c in components) {
				if (c.mAwoken) {
					Call(c, "OnDestroy", null, false);
				}
			}
			foreach (Component c in components) {
				c.mDestroyed = true;
				if (c is MonoBehaviour mb) {
					Coroutine.StopAll(mb);
				}
			}
		}

		private static List<Behaviour> Behaviours() {
			List<Behaviour> list = new List<Behaviour>();
			foreach (GameObject go in msObjects) {
				foreach (Component c in go.mComponents) {
					if (c is Behaviour b) {
						list.Add(b);
					}
				}
			}
			return list;
		}

		private static bool Runs(Behaviour b) {
			return b.Alive && b.mAwoken && b.mEnabled && b.mGameObject.activeInHierarchy;
		}

		private static void Broadcast(string method) {
			foreach (Behaviour b in Behaviours()) {
				if (b.mStarted && Methods(b.GetType(), method).Length > 0 && Runs(b)) {
					Call(b, method, null, false);
				}
			}
		}

		private static void Step(Action step) {
			try {
				step();
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

		// Methods of that name with at most one parameter, from the most derived class declaring one.
		private static MethodInfo[] Methods(Type type, string name) {
			MethodInfo[] found;
			if (msMethods.TryGetValue((type, name), out found)) {
				return found;
			}
			found = new MethodInfo[0];
			for (Type t = type; t != null && found.Length == 0; t = t.BaseType) {
				found = Array.FindAll(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
					m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1);
			}
			msMethods[(type, name)] = found;
			return found;
		}

		// Calls the message method on target; an exception it throws is logged, as Unity does.
		internal static object Call(object target, string name, object arg, bool hasArg) {
			MethodInfo[] methods = Methods(target.GetType(), name);
			if (methods.Length == 0) {
				return null;
			}
			MethodInfo m = Array.Find(methods, x => (x.GetParameters().Length == 1) == hasArg) ?? methods[0];
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1) {
				Type pt = ps[0].ParameterType;
				args = new[] { arg == null && pt.IsValueType ? Activator.CreateInstance(pt) : arg };
			}
			try {
				return m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			} catch (ArgumentException e) {
				Debug.LogException(e);
			}
			return null;
		}
	}
}
