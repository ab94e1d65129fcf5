using UnityEngine;
using System.Collections;

/// <summary>
/// The reward after a watched video: rockets strike the crash scene around the player's car, then
/// the strike removes itself (PlayerCar waits for that before game over).
/// </summary>
public class PostGameRocketStrike : MonoBehaviour {
	public Explosion explosion;
	public int rockets = 5;
	public float interval = 0.5f;
	public float spread = 10f;

	IEnumerator Start() {
		for (int i = 0; i < rockets; i++) {
			yield return new WaitForSeconds(interval);

			PlayerCar player = PlayerCar.active;
			if (player == null) {
				break;
			}

			Vector3 offset = new Vector3(Random.Range(-spread, spread), 0f, Random.Range(-spread, spread));
			Instantiate(explosion, player.transform.position + offset, Quaternion.identity);
		}

		Destroy(gameObject);
	}
}
