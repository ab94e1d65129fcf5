using UnityEngine;
using UnityEngine.UI;
public class Rotating : MonoBehaviour
{

	public Vector3 speed = Vector3.zero;

	// Update is called once per frame
	void Update()
	{
		// Speed is degrees per second about the local axes, so the rate does not depend on frame
		// rate.
		transform.Rotate(speed * Time.deltaTime, Space.Self);
	}
}
