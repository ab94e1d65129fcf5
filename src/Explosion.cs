using UnityEngine;

/// <summary>
/// Throws the cars around it away from its centre (wrecking the ones still driving), plays its sound
/// and removes itself when done.
/// </summary>
public class Explosion : MonoBehaviour {
	public float radius = 20f;
	public float force = 30f;
	public float duration = 2f;

	private float mTime;

	void Start() {
		if (audio != null) {
			audio.Play();
		}

		Vector3 centre = transform.position;
		Car[] cars = Car.OnRoad.ToArray();
		foreach (Car car in cars) {
			if (car == null) {
				continue;
			}

			float distance = (car.transform.position - centre).magnitude;
			if (distance < radius) {
				// Full force at the centre, none at the edge.
				car.Blast(centre, force * (1f - distance / radius));
			}
		}
	}

	void Update() {
		mTime += Time.deltaTime;
		if (mTime >= duration && (audio == null || !audio.isPlaying)) {
			Destroy(gameObject);
		}
	}
}
