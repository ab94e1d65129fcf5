using UnityEngine;

/// <summary>
/// Sways the object back and forth around where it rests until Active is set to false.
/// </summary>
public class SimpleAnimation : MonoBehaviour {
	public Vector3 amplitude = new Vector3(0f, 0f, 0.5f);
	public float period = 1f;

	private Vector3 mRestPosition;
	private float mTime;
	private bool mActive = true;

	public bool Active {
		get { return mActive; }
		set {
			mActive = value;
			if (!value) {
				transform.localPosition = mRestPosition;
			}
		}
	}

	void Awake() {
		mRestPosition = transform.localPosition;
	}

	void Update() {
		if (!mActive) {
			return;
		}

		mTime += Time.deltaTime;
		transform.localPosition = mRestPosition + amplitude * Mathf.Sin(mTime * 2f * Mathf.PI / period);
	}
}
