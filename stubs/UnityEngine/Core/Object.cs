// Stands in for UnityEngine.Object: names, Instantiate (a clone as Unity makes it), Destroy at the end
// of the frame, DontDestroyOnLoad, and Unity's null semantics (a destroyed object equals null).
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public class Object {
		private static int msNextId;

		private int mId = ++msNextId;
		internal string mName = "";
		internal bool mDestroyed;

		public string name {
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return mName; }
		internal virtual void SetName(string value) { mName = value; }
		internal virtual bool Alive { get { return !mDestroyed; } }

		public int GetInstanceID() { return mId; }

		public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			return Clone(original, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t) {
			if (obj != null) {
				Engine.QueueDestroy(obj, t);
			}
		}

		/// <summary>
		/// This marks the root of the hierarchy even when given a child or a child's component,
		/// while Unity only accepts root objects and warns for any other.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component c) {
				go = c.gameObject;
			}
			if (go != null) {
				go.transform.root.gameObject.mDontDestroy = true;
			}
		}

		// Clones the whole hierarchy of a GameObject (or of a component's GameObject) as Unity does.
		private static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation) {
			if (original == null) {
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject root = original as GameObject;
			if ((object)root == null && original is Component comp) {
				root = comp.gameObject;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			if ((object)root == null) {
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				Serialized.CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			List<GameObject> sources = new List<GameObject>();
			root.Collect(sources);
			foreach (GameObject g in sources) {
				GameObject c = new GameObject(g.name, g.transform.GetType());
				c.tag = g.tag;
				c.layer = g.layer;
				c.mActiveSelf = g.mActiveSelf;
				map[g] = c;
				map[g.transform] = c.transform;
				Transform from = g.transform, to = c.transform;
				if ((object)g != root) {
					to.mParent = (Transform)map[from.mParent];
					to.mParent.mChildren.Add(to);
				}
				to.mLocalPosition = from.mLocalPosition;
				to.mLocalRotation = from.mLocalRotation;
				to.mLocalScale = from.mLocalScale;
			}
			GameObject clone = (GameObject)map[root];
			clone.name = root.name + "(Clone)";
			clone.transform.mLocalPosition = place ? position : root.transform.position;
			clone.transform.mLocalRotation = place ? rotation : root.transform.rotation;

			List<Component> pairs = new List<Component>();
			foreach (GameObject g in sources) {
				GameObject c = (GameObject)map[g];
				pairs.Add(g.transform);
				for (int i = 1; i < g.mComponents.Count; i++) {
					Component from = g.mComponents[i];
					Component to = (Component)Activator.CreateInstance(from.GetType(), true);
					c.Attach(to);
					map[from] = to;
					pairs.Add(from);
				}
			}
			foreach (Component from in pairs) {
				Component to = (Component)map[from];
				Serialized.CopyFields(from, to, map);
				if (from is Behaviour b) {
					((Behaviour)to).mEnabled = b.mEnabled;
				}
			}
			foreach (Component from in pairs) {
				if (!(from is Transform)) {
					Engine.Track((Component)map[from]);
				}
			}
			return map[original];
		}

		public static bool operator ==(Object x, Object y) { return Same(x, y); }
		public static bool operator !=(Object x, Object y) { return !Same(x, y); }
		public static implicit operator bool(Object exists) { return !Same(exists, null); }

		private static bool Same(Object x, Object y) {
			bool xNull = (object)x == null, yNull = (object)y == null;
			if (xNull && yNull) {
				return true;
			}
			if (yNull) {
				return !x.Alive;
			}
			if (xNull) {
				return !y.Alive;
			}
			return ReferenceEquals(x, y);
		}

		public override bool Equals(object other) {
			Object o = other as Object;
			if ((object)o == null && other != null) {
				return false;
			}
			return Same(this, o);
		}

		public override int GetHashCode() { return mId; }

		public override string ToString() {
			return Alive ? name + " (" + GetType().FullName + ")" : "null";
		}
	}
}
