/*
 * Poses the object once, on start, at a point in its animation clip.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimationFrame : MonoBehaviour {
	/// <summary>
	/// Fraction of clip length; 0.5 of a 2-second clip samples at 1 second.
	/// </summary>
	public float relPosition = 1.0f;

	void Start () {
		gameObject.SampleAnimation(animation.clip, animation.clip.length * relPosition);
	}
}
