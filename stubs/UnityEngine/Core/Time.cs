// Stands in for UnityEngine.Time: advanced by Engine.Frame; deltaTime is the frame's dt times
// timeScale, realtimeSinceStartup sums the unscaled dt.
using System;

namespace UnityEngine {

	public static class Time {
		private static float msTimeScale = 1f;

		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		/// <summary>
		/// This stub only stores maximumDeltaTime and Advance never limits dt by it, unlike Unity,
		/// where it caps each frame's deltaTime.
		/// </summary>
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static int frameCount { get { return Engine.FrameCount; } }

		public static float timeScale {
			get { return msTimeScale; }
			set { msTimeScale = Math.Max(0f, value); }
		}

		internal static void Advance(float dt) {
			unscaledDeltaTime = dt;
			realtimeSinceStartup += dt;
			deltaTime = dt * msTimeScale;
			time += deltaTime;
		}

		internal static void Reset() {
			msTimeScale = 1f;
			deltaTime = unscaledDeltaTime = time = realtimeSinceStartup = 0f;
			maximumDeltaTime = 1f / 3f;
		}
	}
}
