/*
 * Plays a clip from a pooled copy of this object, and that copy returns itself to the pool once
 * its audio source stops playing or is gone.
 */
using UnityEngine;

public class SoundEffect : MonoBehaviour 
{
	private void OnSpawned()
	{
		audio.dopplerLevel = 1.0f;
		audio.minDistance = 10.0f;
		audio.maxDistance = 250.0f;
	}
	
	public SoundEffect SpawnSoundEffect( Vector3 pos, AudioClip clip ) 
	{
        Transform xform = Autobahn.Instance.SoundEffectsPool.Spawn(transform, pos, Quaternion.identity);
		if(xform == null) {
			return null;
		}
		SoundEffect soundEffect = xform.GetComponent<SoundEffect>();
		soundEffect.audio.clip = clip;
		soundEffect.audio.Play();
		return soundEffect;
	}
	
	void Update() 
	{
		// Runs every frame, so a copy is despawned on the first frame after its clip ends.
		if(audio == null || !audio.isPlaying) {
			Autobahn.Instance.SoundEffectsPool.Despawn(transform);
		}
	}
}
