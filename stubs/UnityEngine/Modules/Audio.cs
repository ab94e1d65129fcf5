// Stands in for Unity's audio module (AudioClip, AudioSource, AudioListener): nothing is heard; a source
// "plays" for its clip's length (scaled by pitch) and logs one line per Play.
using System;

namespace UnityEngine {

	public class AudioClip : Object {
		public float length { get; set; }
	}

	public class AudioListener : Behaviour {
		public static float volume = 1f;
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public float dopplerLevel = 1f;
		public float minDistance = 1f;
		public float maxDistance = 500f;

		private bool mPlaying;
		private float mTime;

		public bool isPlaying { get { return mPlaying; } }

		public void Play() {
			if (clip == null || !enabled || !gameObject.activeInHierarchy) {
				return;
			}
			mPlaying = true;
			mTime = 0f;
			Console.WriteLine("[audio] play " + clip.name);
		}

		public void Stop() {
			mPlaying = false;
			mTime = 0f;
		}

		private void OnEnable() {
			if (playOnAwake) {
				Play();
			}
		}

		private void OnDisable() {
			Stop();
		}

		internal static void StepAll(float dt) {
			foreach (AudioSource s in Engine.Live<AudioSource>()) {
				if (!s.mPlaying) {
					continue;
				}
				s.mTime += dt * Mathf.Abs(s.pitch);
				if (s.clip == null || s.mTime >= s.clip.length) {
					if (s.loop && s.clip != null && s.clip.length > 0f) {
						s.mTime %= s.clip.length;
					} else {
						s.Stop();
					}
				}
			}
		}
	}
}
