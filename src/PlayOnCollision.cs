/*
 * Plays its audio once per spawn when hit by a rigidbody object tagged withTag.
 */
using UnityEngine;

public class PlayOnCollision : MonoBehaviour {
	public string withTag;
	
	private bool mPlayed;

	
	void OnSpawned() {
		mPlayed = false;
	}

	void OnCollisionEnter(Collision collision) {
		if (mPlayed) {
			return;
		}
		
		if (collision.rigidbody != null && collision.gameObject.tag == withTag) {
			audio.Play();
			mPlayed = true;
		}
	}
}
