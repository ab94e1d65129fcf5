using UnityEngine;

/// <summary>
/// A path through the child points of this object, in their order, travelled in duration seconds.
/// </summary>
public class SplinePath : MonoBehaviour {
	public float duration = 2f;

	public Transform[] Points {
		get {
			Transform[] points = new Transform[transform.childCount];
			for (int i = 0; i < points.Length; i++) {
				points[i] = transform.GetChild(i);
			}
			return points;
		}
	}
}
