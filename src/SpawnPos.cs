using UnityEngine;

/// <summary>
/// Where the menu's car stands; startPath leads from here onto the road.
/// </summary>
public class SpawnPos : MonoBehaviour {
	public SplinePath startPath;
}
