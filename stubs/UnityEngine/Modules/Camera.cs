// Stands in for Unity's Camera, CameraClearFlags and RenderSettings: nothing renders; the camera maps
// between world and screen by perspective math (screen origin bottom-left, looking along +z local).
namespace UnityEngine {

	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public static class RenderSettings {
		public static bool fog;
	}

	public class Camera : Behaviour {
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public int cullingMask = -1;

		public static Camera main {
			get {
				foreach (Camera c in Engine.Live<Camera>()) {
					if (c.enabled && c.gameObject.tag == "MainCamera") {
						return c;
					}
				}
				return null;
			}
		}

		private float TanHalfFov { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
		private float Aspect { get { return (float)Screen.width / Screen.height; } }

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float t = TanHalfFov;
			// The projection spans the whole Screen, as Unity's does for a camera with the default
			// full-screen viewport; this stub has no viewport rect.
			float nx = p.x / (p.z * t * Aspect), ny = p.y / (p.z * t);
			return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, p.z);
		}

		public Ray ScreenPointToRay(Vector3 position) {
			float t = TanHalfFov;
			Vector3 dir = new Vector3((2f * position.x / Screen.width - 1f) * t * Aspect, (2f * position.y / Screen.height - 1f) * t, 1f);
			Quaternion q = transform.rotation;
			return new Ray(transform.position + q * (dir * nearClipPlane), (q * dir).normalized);
		}
	}
}
