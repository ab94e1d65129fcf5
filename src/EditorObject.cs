using UnityEngine;


/// <summary>
/// Drop this onto game objects which are only used by editor scripts.
/// Upon game start, it will simply be deactivated.
/// </summary>
public class EditorObject : MonoBehaviour
{
	void Awake ()
	{
		// Runs in Awake, before any Start, so the object never appears during play.
		gameObject.SetActive(false);		
	}
}
