using UnityEngine;

/// <summary>
/// Plays the game's interface sounds through the AudioSource on its object: one clip per
/// SoundType, in the enum's order.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class MasterAudio : MonoBehaviour
{
	public enum SoundType
	{
		CashSound,
		FailedSound
	}

	private static MasterAudio msInstance;

	public AudioClip[] clips;

	void Awake()
	{
		msInstance = this;
	}

	public static void PlaySound(SoundType type)
	{
		// Silent when the singletons are not loaded.
		if (msInstance == null) {
			return;
		}
		msInstance.audio.clip = msInstance.clips[(int)type];
		msInstance.audio.Play();
	}
}
