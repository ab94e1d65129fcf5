// Stands in for UnityEngine.GameObject: components, activation, tags, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public sealed class GameObject : Object {
		internal List<Component> mComponents = new List<Component>();
		internal Transform mTransform;
		internal bool mActiveSelf = true;
		internal bool mPrefab;
		internal bool mDontDestroy;

		/// <summary>
		/// Any string is accepted and compared as is; Unity throws a UnityException when a tag not
		/// defined in the project is set or searched for, where FindWithTag here just returns null.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored; Unity accepts only layers 0 to 31 and logs an error for others.
		/// </summary>
		public int layer { get; set; }

		public GameObject() : this("New Game Object") {
		}

		public GameObject(string name) : this(name, typeof(Transform)) {
		}

		internal GameObject(string name, Type transformType) {
			mName = name;
			mTransform = (Transform)Activator.CreateInstance(transformType, true);
			Attach(mTransform);
			Engine.msObjects.Add(this);
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return mActiveSelf; } }

		public bool activeInHierarchy {
			get {
				for (Transform t = mTransform; t != null; t = t.mParent) {
					if (!t.mGameObject.mActiveSelf) {
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value) {
			if (mActiveSelf != value) {
				mActiveSelf = value;
				Engine.RefreshTree(this);
			}
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		// The Unity 4 shortcut.
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		internal void Attach(Component c) {
			c.mGameObject = this;
			mComponents.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType) {
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 }) {
					if (t != null && GetComponent(t) == null) {
						AddComponent(t);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			if (c is Transform t2) {
				ReplaceTransform(t2);
				return t2;
			}
			Attach(c);
			Engine.Track(c);
			return c;
		}

		// A Transform subclass (RectTransform) takes the place of the Transform, as in Unity.
		private void ReplaceTransform(Transform t) {
			Transform old = mTransform;
			t.mGameObject = this;
			t.mParent = old.mParent;
			t.mChildren = old.mChildren;
			t.mLocalPosition = old.mLocalPosition;
			t.mLocalRotation = old.mLocalRotation;
			t.mLocalScale = old.mLocalScale;
			if (t.mParent != null) {
				t.mParent.mChildren[t.mParent.mChildren.IndexOf(old)] = t;
			}
			foreach (Transform child in t.mChildren) {
				child.mParent = t;
			}
			mComponents[0] = t;
			mTransform = t;
			old.mDestroyed = true;
		}

		public T GetComponent<T>() {
			foreach (Component c in mComponents) {
				if (c is T t) {
					return t;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type) {
			foreach (Component c in mComponents) {
				if (type.IsInstanceOfType(c)) {
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>() {
			List<T> list = new List<T>();
			foreach (Component c in mComponents) {
				if (c is T t) {
					list.Add(t);
				}
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() {
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default(T);
		}

		// Depth first; without includeInactive only objects active in the hierarchy count, as Unity.
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			List<GameObject> objects = new List<GameObject>();
			Collect(objects);
			List<T> list = new List<T>();
			foreach (GameObject go in objects) {
				if (includeInactive || go.activeInHierarchy) {
					list.AddRange(go.GetComponents<T>());
				}
			}
			return list.ToArray();
		}

		internal void Collect(List<GameObject> list) {
			list.Add(this);
			foreach (Transform child in mTransform.mChildren) {
				child.mGameObject.Collect(list);
			}
		}

		public void SendMessage(string methodName) { Message(methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { Message(methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { Message(methodName, null, false, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Message(methodName, value, true, options); }

		public void BroadcastMessage(string methodName) { Broadcast(methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { Broadcast(methodName, parameter, true, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Broadcast(methodName, null, false, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Broadcast(methodName, parameter, true, options); }

		private void Message(string methodName, object value, bool hasArg, SendMessageOptions options) {
			if (!Engine.Send(this, methodName, value, hasArg) && options == SendMessageOptions.RequireReceiver && activeInHierarchy) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		private void Broadcast(string methodName, object value, bool hasArg, SendMessageOptions options) {
			List<GameObject> objects = new List<GameObject>();
			Collect(objects);
			bool received = false;
			foreach (GameObject go in objects) {
				received |= Engine.Send(go, methodName, value, hasArg);
			}
			if (!received && options == SendMessageOptions.RequireReceiver && activeInHierarchy) {
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		public void SampleAnimation(AnimationClip clip, float time) { clip.SampleAnimation(this, time); }

		// Live (not prefab) objects only, as Unity's Find sees the scene.
		public static GameObject Find(string name) {
			// The name is matched whole; Unity also takes a path such as Parent/Child and walks
			// the hierarchy.
			foreach (GameObject go in Engine.Find(name)) {
				if (go.activeInHierarchy) {
					return go;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) {
			foreach (GameObject go in Engine.msObjects.ToArray()) {
				if (go.tag == tag && go.activeInHierarchy && !Engine.IsPrefab(go)) {
					return go;
				}
			}
			return null;
		}
	}
}
