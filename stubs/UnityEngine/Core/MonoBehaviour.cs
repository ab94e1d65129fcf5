// Stands in for UnityEngine.MonoBehaviour and Unity's coroutines (YieldInstruction, WaitForSeconds,
// Coroutine). A coroutine runs to its first yield at once, then is resumed after Update each frame:
// null waits one frame, WaitForSeconds scaled time, a Coroutine its end, an IEngineWait (WWW) while
// KeepWaiting, and a yielded IEnumerator runs nested.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

	public class MonoBehaviour : Behaviour {
		public Coroutine StartCoroutine(IEnumerator routine) {
			if (!mGameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			Coroutine.msAll.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(IEnumerator routine) {
			foreach (Coroutine c in Coroutine.msAll) {
				if (c.mOwner == this && c.mRoutine == routine) {
					c.mDone = true;
				}
			}
		}

		public void StopCoroutine(Coroutine routine) {
			if (routine != null && routine.mOwner == this) {
				routine.mDone = true;
			}
		}

		public void StopAllCoroutines() { Coroutine.StopAll(this); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction {
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float mSeconds;

		public WaitForSeconds(float seconds) {
			mSeconds = seconds;
		}
	}

	public sealed class Coroutine : YieldInstruction {
		internal static List<Coroutine> msAll = new List<Coroutine>();

		internal MonoBehaviour mOwner;
		internal IEnumerator mRoutine;
		internal bool mDone;
		private Stack<IEnumerator> mStack = new Stack<IEnumerator>();
		private object mWait;
		private float mUntil;
		private int mFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			mOwner = owner;
			mRoutine = routine;
			mStack.Push(routine);
		}

		private bool Ready {
			get {
				if (Engine.FrameCount <= mFrame) {
					return false;
				}
				if (mWait is WaitForSeconds) {
					return Time.time >= mUntil;
				}
				if (mWait is Coroutine c) {
					return c.mDone;
				}
				if (mWait is IEngineWait w) {
					return !w.KeepWaiting;
				}
				return true;
			}
		}

		internal void Step() {
			while (!mDone) {
				IEnumerator top = mStack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					mDone = true;
					return;
				}
				if (!more) {
					mStack.Pop();
					mDone = mStack.Count == 0;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) {
					mStack.Push(nested);
					continue;
				}
				mWait = y;
				mFrame = Engine.FrameCount;
				if (y is WaitForSeconds w) {
					mUntil = Time.time + w.mSeconds;
				}
				return;
			}
		}

		// Coroutines stop with their behaviour's destruction or its object's deactivation.
		internal static void StepAll() {
			foreach (Coroutine c in msAll.ToArray()) {
				if (c.mDone) {
					continue;
				}
				if (c.mOwner == null || !c.mOwner.mGameObject.activeInHierarchy) {
					c.mDone = true;
				} else if (c.Ready) {
					c.Step();
				}
			}
			msAll.RemoveAll(c => c.mDone);
		}

		internal static void StopAll(MonoBehaviour owner) {
			foreach (Coroutine c in msAll) {
				if (c.mOwner == owner) {
					c.mDone = true;
				}
			}
		}
	}
}
