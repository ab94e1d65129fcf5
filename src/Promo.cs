using UnityEngine;

public class Promo : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		// Start runs once, so the object hides itself on its first enabled frame.
		gameObject.SetActive(false);
	}
}
