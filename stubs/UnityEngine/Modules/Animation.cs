// Stands in for Unity's animation module (legacy Animation, Animator, AnimationClip, AnimationState,
// AnimationEvent, AnimationCurve): clips run for their length, pose their localPosition curves and send
// their events as messages.
using System.Collections.Generic;

namespace UnityEngine {

	public class AnimationEvent {
		public float time;
		public string functionName;
	}

	public class AnimationClip : Object {
		public float length { get; set; }

		private List<AnimationEvent> mEvents = new List<AnimationEvent>();

		public AnimationEvent[] events { get { return mEvents.ToArray(); } }

		public void AddEvent(AnimationEvent evt) {
			mEvents.Add(evt);
		}

		private List<(string path, string property, AnimationCurve curve)> mCurves = new List<(string, string, AnimationCurve)>();

		// Transform curves of "localPosition.x|y|z" of the object at relativePath ("" = the animated object).
		public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve) {
			mCurves.Add((relativePath, propertyName, curve));
		}

		// Poses the object at that time of the clip (sends no events).
		public void SampleAnimation(GameObject go, float time) {
			foreach (var c in mCurves) {
				Transform t = c.path.Length == 0 ? go.transform : go.transform.Find(c.path);
				Vector3 p = t.localPosition;
				float v = c.curve.Evaluate(time);
				if (c.property.EndsWith("x")) p.x = v; else if (c.property.EndsWith("y")) p.y = v; else p.z = v;
				t.localPosition = p;
			}
		}

		// Events in (from, to], or [from, to] on the first step of a play, go to the owner's object.
		internal void SendEvents(Component owner, float from, float to, bool first) {
			foreach (AnimationEvent e in mEvents) {
				if ((first ? e.time >= from : e.time > from) && e.time <= to) {
					owner.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	// Only straight curves (Linear) are made, so Evaluate interpolates, held at the end values.
	public class AnimationCurve {
		private float mTimeStart, mValueStart, mTimeEnd, mValueEnd;

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			return new AnimationCurve { mTimeStart = timeStart, mValueStart = valueStart, mTimeEnd = timeEnd, mValueEnd = valueEnd };
		}

		public float Evaluate(float time) {
			return Mathf.Lerp(mValueStart, mValueEnd, Mathf.InverseLerp(mTimeStart, mTimeEnd, time));
		}
	}

	public class AnimationState {
		public float time;
		public float speed = 1f;

		internal bool mPlaying;
		internal bool mFirst;

		public AnimationState(AnimationClip clip) {
			this.clip = clip;
		}

		public AnimationClip clip { get; private set; }
		public string name { get { return clip.name; } }
		public float length { get { return clip.length; } }

		// Advances up to the clip's end and sends the events passed; true once at the end.
		internal bool Step(Component owner, float dt) {
			float from = time;
			time = Mathf.Min(time + dt * speed, clip.length);
			clip.SampleAnimation(owner.gameObject, time);
			clip.SendEvents(owner, from, time, mFirst);
			mFirst = false;
			return time >= clip.length;
		}
	}

	public class Animation : Behaviour {
		public AnimationClip clip;

		private AnimationState mState;

		private AnimationState State {
			get {
				if (mState == null || mState.clip != clip) {
					mState = new AnimationState(clip);
				}
				return mState;
			}
		}

		public AnimationState this[string name] { get { return clip != null && clip.name == name ? State : null; } }

		public bool isPlaying { get { return mState != null && mState.mPlaying; } }

		public bool Play() {
			if (clip == null) {
				return false;
			}
			AnimationState s = State;
			if (s.time >= s.length) {
				s.time = 0f;
			}
			s.mPlaying = true;
			s.mFirst = true;
			return true;
		}

		internal static void StepAll(float dt) {
			foreach (Animation a in Engine.Live<Animation>()) {
				AnimationState s = a.mState;
				if (a.enabled && s != null && s.mPlaying && s.Step(a, dt)) {
					// A clip that plays once stops at its end and rewinds, as Unity's default wrap mode.
					s.mPlaying = false;
					s.time = 0f;
				}
			}
		}
	}

	public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

	// States are registered by the host (AddState); the first one is the default state, played whenever
	// the animator becomes enabled. A state that reaches its end stays there.
	public class Animator : Behaviour {
		public float speed = 1f;
		public AnimatorUpdateMode updateMode;

		[SerializeField]
		private List<string> mStateNames = new List<string>();
		[SerializeField]
		private List<AnimationClip> mStateClips = new List<AnimationClip>();

		private string mCurrentName;
		private AnimationState mCurrent;
		private int mStep = int.MinValue;
		private static int msStep;

		public void AddState(string stateName, AnimationClip clip) {
			mStateNames.Add(stateName);
			mStateClips.Add(clip);
		}

		// As Unity: a state that is already playing continues from its current time.
		public void Play(string stateName) {
			if (mCurrent != null && mCurrentName == stateName) {
				return;
			}
			int i = mStateNames.IndexOf(stateName);
			if (i < 0) {
				Debug.LogWarning("Animator.GotoState: State could not be found");
				return;
			}
			mCurrentName = stateName;
			mCurrent = new AnimationState(mStateClips[i]) { mFirst = true };
			mStep = msStep;
		}

		internal static void StepAll(float dt) {
			msStep++;
			foreach (Animator a in Engine.Live<Animator>()) {
				if (!a.enabled) {
					continue;
				}
				if (a.mStep != msStep - 1 && a.mStateNames.Count > 0) {
					a.mCurrentName = null;
					a.Play(a.mStateNames[0]);
				}
				a.mStep = msStep;
				if (a.mCurrent != null) {
					a.mCurrent.Step(a, (a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : dt) * a.speed);
				}
			}
		}
	}
}
