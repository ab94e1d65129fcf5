// Stands in for UnityEngine.Random: int Range excludes max, float Range includes both ends; seedable.
namespace UnityEngine {

	public static class Random {
		private static int msSeed = System.Environment.TickCount;
		private static System.Random msRandom = new System.Random(msSeed);

		public static int seed {
			get { return msSeed; }
			set { msSeed = value; msRandom = new System.Random(value); }
		}

		/// <summary>
		/// NextDouble stays below 1, so neither this nor the float Range ever returns 1 or max;
		/// Unity's can.
		/// </summary>
		public static float value { get { return (float)msRandom.NextDouble(); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static int Range(int min, int max) {
			if (max > min) {
				return msRandom.Next(min, max);
			}
			return max < min ? msRandom.Next(max, min) + 1 : min;
		}

		public static Vector3 insideUnitSphere {
			get {
				Vector3 v;
				do {
					v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				} while (v.sqrMagnitude > 1f);
				return v;
			}
		}

		public static Vector3 onUnitSphere {
			get {
				Vector3 v;
				do {
					v = insideUnitSphere;
				} while (v.sqrMagnitude < 1e-4f);
				return v.normalized;
			}
		}
	}
}
