// Stands in for UnityEngine.Input (keys, mouse, touches), fed by the host through the Queue* calls:
// what is queued shows in the next frame; one mouse event and one touch per finger per frame.
using System.Collections.Generic;

namespace UnityEngine {

	public enum TouchPhase {
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch {
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	public enum KeyCode {
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
		Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		RightShift = 303,
		LeftShift = 304
	}

	public static class Input {
		private static List<KeyCode> msQueuedKeys = new List<KeyCode>();
		private static List<KeyCode> msKeys = new List<KeyCode>();
		private static List<(Vector2 pos, bool down)> msQueuedMouse = new List<(Vector2, bool)>();
		private static List<Touch> msQueuedTouches = new List<Touch>();
		private static Dictionary<int, Vector2> msFingers = new Dictionary<int, Vector2>();
		private static Touch[] msTouches = new Touch[0];
		private static Vector3 msMousePosition;
		private static bool msMouseDown, msMouseUp, msMouseHeld;

		public static bool multiTouchEnabled { get; set; } = true;
		public static Vector3 mousePosition { get { return msMousePosition; } }
		public static int touchCount { get { return msTouches.Length; } }
		public static Touch[] touches { get { return (Touch[])msTouches.Clone(); } }

		public static Touch GetTouch(int index) { return msTouches[index]; }
		public static bool GetKeyDown(KeyCode key) { return msKeys.Contains(key); }
		/// <summary>
		/// GetKey is true only in the frame a queued key shows up, the same as GetKeyDown, whereas
		/// Unity's GetKey stays true for every frame the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) { return msKeys.Contains(key); }
		/// <summary>
		/// Only button 0 is modelled here, so buttons 1 and 2 always give false, while Unity
		/// reports the right and middle buttons too.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && msMouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && msMouseUp; }
		public static bool GetMouseButton(int button) { return button == 0 && msMouseHeld; }

		public static void QueueKey(KeyCode k) { msQueuedKeys.Add(k); }

		// Screen coordinates, origin bottom-left.
		public static void QueueMouse(Vector2 screenPos, bool down) { msQueuedMouse.Add((screenPos, down)); }

		public static void QueueTouch(int fingerId, Vector2 screenPos, TouchPhase phase, int tapCount = 1) {
			msQueuedTouches.Add(new Touch { fingerId = fingerId, position = screenPos, phase = phase, tapCount = tapCount });
		}

		internal static void BeginFrame() {
			msKeys = msQueuedKeys;
			msQueuedKeys = new List<KeyCode>();

			msMouseDown = msMouseUp = false;
			if (msQueuedMouse.Count > 0) {
				var m = msQueuedMouse[0];
				msQueuedMouse.RemoveAt(0);
				msMousePosition = m.pos;
				msMouseDown = m.down;
				msMouseUp = !m.down;
				msMouseHeld = m.down;
			}

			List<Touch> now = new List<Touch>();
			List<Touch> later = new List<Touch>();
			foreach (Touch t in msQueuedTouches) {
				if (now.Exists(o => o.fingerId == t.fingerId)) {
					later.Add(t);
					continue;
				}
				Touch touch = t;
				Vector2 last;
				touch.deltaPosition = t.phase != TouchPhase.Began && msFingers.TryGetValue(t.fingerId, out last) ? t.position - last : Vector2.zero;
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
					msFingers.Remove(t.fingerId);
				} else {
					msFingers[t.fingerId] = t.position;
				}
				now.Add(touch);
			}
			msQueuedTouches = later;
			msTouches = now.ToArray();
		}

		internal static void Reset() {
			msQueuedKeys.Clear();
			msKeys.Clear();
			msQueuedMouse.Clear();
			msQueuedTouches.Clear();
			msFingers.Clear();
			msTouches = new Touch[0];
			msMousePosition = Vector3.zero;
			msMouseDown = msMouseUp = msMouseHeld = false;
			multiTouchEnabled = true;
		}
	}
}
