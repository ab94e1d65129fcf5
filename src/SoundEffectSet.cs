/*
 * Plays a random clip from the list through a pooled sound effect, then gives that copy this set's
 * doppler and distance values.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundEffectSet : MonoBehaviour 
{
	public SoundEffect soundEffect;	
	public float dopplerLevel = 1.0f;
	public float minDistance = 10.0f;
	public float maxDistance = 250.0f;
	public List<AudioClip> audioClips = new List<AudioClip>();
	
	public SoundEffect SpawnSoundEffect( Vector3 pos )
	{
		if(soundEffect == null || audioClips.Count == 0) {
			return null;
		}
		// The upper bound is exclusive, so with 3 clips the index is 0, 1 or 2.
		AudioClip audioClip = audioClips[ Random.Range( 0, audioClips.Count ) ];
		SoundEffect sfx = soundEffect.SpawnSoundEffect(pos, audioClip);
		if(sfx != null) {
			sfx.audio.dopplerLevel = dopplerLevel;
			sfx.audio.minDistance = minDistance;
			sfx.audio.maxDistance = maxDistance;
		}
		
		return sfx;
	}
};
