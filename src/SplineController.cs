using UnityEngine;

/// <summary>
/// Moves its object along a SplinePath in Duration seconds: a Catmull-Rom curve through the
/// points' positions, the rotation blended from point to point.
/// </summary>
public class SplineController : MonoBehaviour {
	public float Duration = 2f;
	public bool AutoStart = true;
	// Closes the path back to its first point.
	public bool AutoClose = false;
	// Hides the path's points once it is in use.
	public bool HideOnExecute = true;
	// An even pace along the whole path instead of the same time for every point to point part.
	public bool ForceAverageVelocity = false;

	private const int Samples = 16;

	private SplinePath mPath;
	private Vector3[] mPositions;
	private Quaternion[] mRotations;
	private float[] mDistances;
	private float mTime;
	private bool mRunning;
	private bool mReversed;

	/// <summary>
	/// Takes the path and its duration; the object stays where it is until FollowSpline.
	/// </summary>
	public void SetPath(SplinePath path) {
		mPath = path;
		mRunning = false;
		mPositions = null;
		if (path == null) {
			return;
		}

		Duration = path.duration;

		Transform[] points = path.Points;
		if (points.Length == 0) {
			return;
		}

		int count = points.Length + ((AutoClose && points.Length > 1) ? 1 : 0);
		mPositions = new Vector3[count];
		mRotations = new Quaternion[count];
		for (int i = 0; i < count; i++) {
			Transform point = points[i % points.Length];
			mPositions[i] = point.position;
			mRotations[i] = point.rotation;
		}

		// Path length at each sample, so an even pace can find its place on the curve.
		int segments = count - 1;
		mDistances = new float[segments * Samples + 1];
		for (int i = 1; i < mDistances.Length; i++) {
			mDistances[i] = mDistances[i - 1] + (Sample((float)i / Samples) - Sample((float)(i - 1) / Samples)).magnitude;
		}

		if (HideOnExecute) {
			path.gameObject.SetActive(false);
		}
	}

	void Start() {
		if (AutoStart && mPath != null) {
			FollowSpline();
		}
	}

	public void FollowSpline(bool reversed = false) {
		if (mPositions == null) {
			return;
		}

		mReversed = reversed;
		mTime = 0f;
		mRunning = true;
		Apply(0f);
	}

	void Update() {
		if (!mRunning) {
			return;
		}

		mTime += Time.deltaTime;
		float t = (Duration > 0f) ? Mathf.Clamp01(mTime / Duration) : 1f;
		Apply(t);

		if (t >= 1f) {
			mRunning = false;
		}
	}

	void Apply(float t) {
		if (mReversed) {
			t = 1f - t;
		}

		int segments = mPositions.Length - 1;
		float u = t * segments;

		if (ForceAverageVelocity && segments > 0) {
			float distance = t * mDistances[mDistances.Length - 1];
			int i = 1;
			while (i < mDistances.Length - 1 && mDistances[i] < distance) {
				i++;
			}
			float part = mDistances[i] - mDistances[i - 1];
			float f = (part > 0f) ? (distance - mDistances[i - 1]) / part : 0f;
			u = (i - 1 + Mathf.Clamp01(f)) / Samples;
		}

		transform.position = Sample(u);

		int segment = Mathf.Min((int)u, Mathf.Max(segments - 1, 0));
		transform.rotation = (segments > 0)
			? Quaternion.Slerp(mRotations[segment], mRotations[segment + 1], u - segment)
			: mRotations[0];
	}

	/// <summary>
	/// The curve at u, where u counts the point to point parts (0 .. number of points - 1).
	/// </summary>
	Vector3 Sample(float u) {
		int segments = mPositions.Length - 1;
		if (segments <= 0) {
			return mPositions[0];
		}

		int i = Mathf.Min((int)u, segments - 1);
		float s = u - i;

		Vector3 p0 = mPositions[Mathf.Max(i - 1, 0)];
		Vector3 p1 = mPositions[i];
		Vector3 p2 = mPositions[i + 1];
		Vector3 p3 = mPositions[Mathf.Min(i + 2, segments)];

		return 0.5f * ((2f * p1) + (p2 - p0) * s + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (s * s) + (3f * p1 - p0 - 3f * p2 + p3) * (s * s * s));
	}
}
