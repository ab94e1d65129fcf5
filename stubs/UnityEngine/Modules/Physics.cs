// Stands in for Unity's physics module (UnityEngine.PhysicsModule): rigidbodies that move by velocity
// and drag, box/sphere colliders with axis-aligned world bounds, enter messages and raycasts.
using System.Collections.Generic;

namespace UnityEngine {

	public struct Bounds {
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size) {
			this.center = center;
			extents = size * 0.5f;
		}

		public Vector3 size { get { return extents * 2f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		public bool Intersects(Bounds b) {
			Vector3 a0 = min, a1 = max, b0 = b.min, b1 = b.max;
			return a0.x <= b1.x && a1.x >= b0.x && a0.y <= b1.y && a1.y >= b0.y && a0.z <= b1.z && a1.z >= b0.z;
		}
	}

	public class Rigidbody : Component {
		public Vector3 velocity;
		public float drag;
		public float mass = 1f;
		public bool isKinematic;
	}

	public abstract class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;

		public abstract Bounds bounds { get; }

		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) {
						return rb;
					}
				}
				return null;
			}
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds {
			get {
				Vector3 s = transform.lossyScale;
				Vector3 c = transform.TransformPoint(center);
				Quaternion r = transform.rotation;
				Vector3 ax = r * new Vector3(size.x * s.x * 0.5f, 0f, 0f);
				Vector3 ay = r * new Vector3(0f, size.y * s.y * 0.5f, 0f);
				Vector3 az = r * new Vector3(0f, 0f, size.z * s.z * 0.5f);
				Vector3 e = new Vector3(
					Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
					Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
					Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
				return new Bounds(c, e * 2f);
			}
		}
	}

	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;

		public override Bounds bounds {
			get {
				Vector3 s = transform.lossyScale;
				Vector3 c = transform.TransformPoint(center);
				float d = 2f * radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
				return new Bounds(c, new Vector3(d, d, d));
			}
		}
	}

	public class Collision {
		public Collider collider { get; private set; }
		public Rigidbody rigidbody { get; private set; }
		public Vector3 relativeVelocity { get; private set; }

		// As Unity: the rigidbody's object when the other collider has one, else the collider's.
		public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
		public Transform transform { get { return gameObject.transform; } }

		internal Collision(Collider other, Rigidbody otherBody, Rigidbody ownBody) {
			collider = other;
			rigidbody = otherBody;
			Vector3 v = ownBody != null ? ownBody.velocity : Vector3.zero;
			relativeVelocity = (otherBody != null ? otherBody.velocity : Vector3.zero) - v;
		}
	}

	public struct RaycastHit {
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics {
		private static HashSet<(Collider, Collider)> msTouching = new HashSet<(Collider, Collider)>();

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) {
			hitInfo = new RaycastHit();
			float best = float.PositiveInfinity;
			foreach (Collider c in Engine.Live<Collider>()) {
				float d;
				// Unlike Unity, which tests each collider's own shape, the ray meets the
				// world-aligned bounds, so a sphere or a rotated box is hit on its box corners.
				if (c.enabled && IntersectRay(c.bounds, ray, out d) && d < best) {
					best = d;
					hitInfo = new RaycastHit { point = ray.origin + ray.direction * d, distance = d, collider = c };
				}
			}
			return hitInfo.collider != null;
		}

		// Slab test; as in Unity, a ray that starts inside a collider does not hit it.
		private static bool IntersectRay(Bounds b, Ray ray, out float dist) {
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
			float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
			Vector3 mn = b.min, mx = b.max;
			float[] lo = { mn.x, mn.y, mn.z };
			float[] hi = { mx.x, mx.y, mx.z };
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				if (d[i] == 0f) {
					if (o[i] < lo[i] || o[i] > hi[i]) { dist = 0f; return false; }
					continue;
				}
				float t0 = (lo[i] - o[i]) / d[i], t1 = (hi[i] - o[i]) / d[i];
				near = Mathf.Max(near, Mathf.Min(t0, t1));
				far = Mathf.Min(far, Mathf.Max(t0, t1));
			}
			dist = near;
			return near <= far && near >= 0f;
		}

		internal static void Simulate(float dt) {
			foreach (Rigidbody rb in Engine.Live<Rigidbody>()) {
				if (rb.isKinematic) {
					continue;
				}
				// Unlike Unity, where a body falls under gravity by default and contacts push
				// bodies apart, a body here moves only by velocity damped as 1/(1 + drag·dt) and
				// passes through what it touches.
				rb.velocity = rb.velocity * (1f / (1f + rb.drag * dt));
				rb.transform.position = rb.transform.position + rb.velocity * dt;
			}

			List<Collider> cols = new List<Collider>();
			foreach (Collider c in Engine.Live<Collider>()) {
				if (c.enabled) {
					cols.Add(c);
				}
			}
			List<Rigidbody> bodies = cols.ConvertAll(c => c.attachedRigidbody);
			List<Bounds> bounds = cols.ConvertAll(c => c.bounds);

			HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
			List<int> entered = new List<int>();
			for (int i = 0; i < cols.Count; i++) {
				for (int j = i + 1; j < cols.Count; j++) {
					// Contact is an overlap of world-aligned bounds, not of the shapes Unity
					// tests, so two spheres touch as soon as their boxes do.
					if ((bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j] || !bounds[i].Intersects(bounds[j])) {
						continue;
					}
					touching.Add((cols[i], cols[j]));
					if (!msTouching.Contains((cols[i], cols[j])) && !msTouching.Contains((cols[j], cols[i]))) {
						entered.Add(i);
						entered.Add(j);
					}
				}
			}
			msTouching = touching;

			for (int k = 0; k < entered.Count; k += 2) {
				int i = entered[k], j = entered[k + 1];
				Collider a = cols[i], b = cols[j];
				if (a.isTrigger || b.isTrigger) {
					a.gameObject.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
					b.gameObject.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
				} else {
					a.gameObject.SendMessage("OnCollisionEnter", new Collision(b, bodies[j], bodies[i]), SendMessageOptions.DontRequireReceiver);
					b.gameObject.SendMessage("OnCollisionEnter", new Collision(a, bodies[i], bodies[j]), SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
