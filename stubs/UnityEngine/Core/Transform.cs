// Stands in for UnityEngine.Transform: the hierarchy and the pose. The local pose is stored; the
// world pose is derived through the parents, so both always agree.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

	public class Transform : Component, IEnumerable {
		internal Transform mParent;
		internal List<Transform> mChildren = new List<Transform>();
		internal Vector3 mLocalPosition;
		internal Quaternion mLocalRotation = Quaternion.identity;
		internal Vector3 mLocalScale = Vector3.one;

		public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
		public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }
		public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }

		public Vector3 localEulerAngles {
			get { return mLocalRotation.eulerAngles; }
			set { mLocalRotation = Quaternion.Euler(value); }
		}

		public Vector3 position {
			get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
			set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
			set { mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// This multiplies the scales axis by axis and ignores the parents' rotations. Unity
		/// derives lossyScale from the world matrix, so under a rotated parent with non-uniform
		/// scale the two results can differ.
		/// </summary>
		public Vector3 lossyScale {
			get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
		}

		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right {
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up {
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Transform parent {
			get { return mParent; }
			set { SetParent(value, true); }
		}

		public Transform root {
			get {
				Transform t = this;
				while (t.mParent != null) {
					t = t.mParent;
				}
				return t;
			}
		}

		public int childCount { get { return mChildren.Count; } }

		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException here, whereas Unity
		/// throws a UnityException for a child out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return mChildren[index]; }

		/// <summary>
		/// This walks a copy of the children taken at the start, so reparenting children inside a
		/// foreach still visits each one. Unity's enumerator reads the live children by index and
		/// can skip ones moved away during the loop.
		/// </summary>
		public IEnumerator GetEnumerator() { return new List<Transform>(mChildren).GetEnumerator(); }

		// A direct child by name, or a path of names separated by '/'.
		public Transform Find(string name) {
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform child in t.mChildren) {
					if (child.name == part) {
						next = child;
						break;
					}
				}
				if (next == null) {
					return null;
				}
				t = next;
			}
			return t;
		}

		public bool IsChildOf(Transform parent) {
			for (Transform t = this; t != null; t = t.mParent) {
				if (t == parent) {
					return true;
				}
			}
			return false;
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays) {
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (mParent != null) {
				mParent.mChildren.Remove(this);
			}
			mParent = parent;
			if (parent != null) {
				parent.mChildren.Add(this);
			}
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				mLocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.RefreshTree(mGameObject);
		}

		private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public Vector3 TransformPoint(Vector3 position) {
			Vector3 p = mLocalPosition + mLocalRotation * Vector3.Scale(mLocalScale, position);
			return mParent == null ? p : mParent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position) {
			Vector3 p = mParent == null ? position : mParent.InverseTransformPoint(position);
			p = Quaternion.Inverse(mLocalRotation) * (p - mLocalPosition);
			return new Vector3(Div(p.x, mLocalScale.x), Div(p.y, mLocalScale.y), Div(p.z, mLocalScale.z));
		}

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

		public void Translate(Vector3 translation, Space relativeTo = Space.Self) {
			position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
		}

		public void Translate(float x, float y, float z, Space relativeTo = Space.Self) {
			Translate(new Vector3(x, y, z), relativeTo);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo = Space.Self) {
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) {
				mLocalRotation = mLocalRotation * q;
			} else {
				rotation = q * rotation;
			}
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) {
			Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) {
			if (relativeTo == Space.Self) {
				mLocalRotation = mLocalRotation * Quaternion.AngleAxis(angle, axis);
			} else {
				rotation = Quaternion.AngleAxis(angle, axis) * rotation;
			}
		}

		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 dir = worldPosition - position;
			if (dir != Vector3.zero) {
				rotation = Quaternion.LookRotation(dir, worldUp);
			}
		}
	}
}
