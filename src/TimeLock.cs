using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stops game time while locked. Each object holds its own lock and game time runs again only
/// when no lock is held; a destroyed object gives its lock back.
/// </summary>
public class TimeLock : MonoBehaviour
{
	private static HashSet<TimeLock> msLocks = new HashSet<TimeLock>();
	private static float msTimeScale = 1.0f;

	public void Lock()
	{
		if (!msLocks.Add(this)) {
			return;
		}
		if (msLocks.Count == 1) {
			msTimeScale = Time.timeScale;
			Time.timeScale = 0.0f;
		}
	}

	public void Unlock()
	{
		if (!msLocks.Remove(this)) {
			return;
		}
		if (msLocks.Count == 0) {
			Time.timeScale = msTimeScale;
		}
	}

	void OnDestroy()
	{
		Unlock();
	}
}
