using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A vehicle on the autobahn: the player's car or traffic. It drives along its lane until it
/// crashes, then slides on as a physics body.
/// </summary>
public class Car : MonoBehaviour {
	private static List<Car> msCars = new List<Car>();

	public float speed = 35f;
	public float acceleration = 0f;
	public float length = 4.5f;
	// Added to the player's damage (times PlayerCar.DamageMultiplicator) when this car is wrecked
	// after the player's crash.
	public float damage = 1000f;
	public Quaternion modelRotation = Quaternion.identity;
	public Quaternion modelRotationReversed = new Quaternion(0f, 1f, 0f, 0f);
	public float laneChangeTime = 0.25f;
	public float spinTime = 1f;
	public float spinHeight = 3f;
	public AudioSource engineSound;
	[HideInInspector]
	public bool spinning;

	private Autobahn mAutobahn;
	private AutobahnPart mPart;
	private float mBahnPosition;
	private float mScoredBahnPosition;
	private int mLane;
	private int mFromLane;
	private int mChangingLane;
	private float mLaneChange;
	private float mSpin;
	private bool mReversed;
	private bool mCrashed;
	private Lane.CarEntry mLaneEntry;
	private Vector3 mRoadPosition;
	private Vector3 mCameraOffset;
	private bool mCameraOffsetSet;

	/// <summary>
	/// Cars on the road, crashed ones included, for explosions to find.
	/// </summary>
	public static List<Car> OnRoad {
		get { return msCars; }
	}

	public Autobahn Autobahn {
		get { return mAutobahn; }
	}

	public AutobahnPart AutobahnPart {
		get { return mPart; }
	}

	public float BahnPosition {
		get { return mBahnPosition; }
		set { mBahnPosition = value; }
	}

	/// <summary>
	/// The furthest position reached before a crash.
	/// </summary>
	public float ScoredBahnPosition {
		get { return mScoredBahnPosition; }
	}

	/// <summary>
	/// Lanes run -3..-1 and 1..3; while a change runs this is already the target lane.
	/// </summary>
	public int Lane {
		get { return mLane; }
		set { mLane = value; mFromLane = value; }
	}

	/// <summary>
	/// The direction (-1 or 1) of the lane change under way, 0 when none.
	/// </summary>
	public int ChangingLane {
		get { return mChangingLane; }
	}

	public bool Reversed {
		get { return mReversed; }
		set { mReversed = value; }
	}

	public bool HasCrashed {
		get { return mCrashed; }
	}

	public Lane.CarEntry LaneEntry {
		get { return mLaneEntry; }
		set { mLaneEntry = value; }
	}

	/// <summary>
	/// Joins the car to the road with a clean crash, lane-change and spin state; pooled traffic cars
	/// come here again on every reuse.
	/// </summary>
	public void Init(Autobahn autobahn, AutobahnPart part) {
		mAutobahn = autobahn;
		mPart = part;
		mCrashed = false;
		mChangingLane = 0;
		spinning = false;
		mSpin = 0f;
		mReversed = false;
		mLaneEntry = null;
		mScoredBahnPosition = 0f;
		mCameraOffsetSet = false;

		if (rigidbody != null) {
			rigidbody.isKinematic = true;
			rigidbody.velocity = Vector3.zero;
		}

		if (!msCars.Contains(this)) {
			msCars.Add(this);
		}
	}

	public void DoUpdate(float deltaTime) {
		// Not on a road yet (the menu).
		if (mAutobahn == null) {
			return;
		}

		if (mCrashed) {
			UpdateCrashed();
			return;
		}

		speed += acceleration * deltaTime;
		mBahnPosition += (mReversed ? -speed : speed) * deltaTime;

		AutobahnPart part = mAutobahn.GetPart(mBahnPosition, mPart);

		// Traffic that has left the loaded road goes back to the pool once the autobahn allows it.
		bool offRoad = part == null || part.Removed || part.dummy ||
			mBahnPosition < part.Start || mBahnPosition >= part.Start + part.Length;
		if (offRoad && mLaneEntry != null && mAutobahn.CanDespawn(mPart, part, mReversed, mBahnPosition)) {
			Despawn();
			return;
		}

		if (part == null) {
			return;
		}
		mPart = part;

		float lane = mLane;
		if (mChangingLane != 0) {
			mLaneChange += deltaTime / laneChangeTime;
			if (mLaneChange >= 1f) {
				mChangingLane = 0;
				mFromLane = mLane;
			} else {
				lane = Mathf.Lerp(mFromLane, mLane, mLaneChange);
			}
		}

		mRoadPosition = part.GetCarPosition(mBahnPosition, lane);
		Vector3 pos = mRoadPosition;
		Quaternion rot = part.GetCarRotation(mBahnPosition) * (mReversed ? modelRotationReversed : modelRotation);

		// A spin turns the car once around in a hop over the traffic.
		if (spinning) {
			mSpin += deltaTime / spinTime;
			if (mSpin >= 1f) {
				spinning = false;
				mSpin = 0f;
			} else {
				rot = rot * Quaternion.Euler(0f, 360f * mSpin, 0f);
				pos.y += spinHeight * 4f * mSpin * (1f - mSpin);
			}
		}

		transform.position = pos;
		transform.rotation = rot;

		if (mBahnPosition > mScoredBahnPosition) {
			mScoredBahnPosition = mBahnPosition;
		}
	}

	/// <summary>
	/// After a crash the road position follows where the body slides.
	/// </summary>
	void UpdateCrashed() {
		if (rigidbody != null) {
			speed = rigidbody.velocity.magnitude;
		}

		if (mPart == null) {
			return;
		}

		float relX;
		AutobahnPart part = mAutobahn.GetPart(mPart.GetBahnPosition(transform.position, out relX), mPart);
		if (part != null) {
			mPart = part;
			mBahnPosition = part.GetBahnPosition(transform.position, out relX);
		}
	}

	void Despawn() {
		mLaneEntry.Lane.RemoveCarEntry(mLaneEntry);
		mLaneEntry = null;

		Autobahn autobahn = mAutobahn;
		mAutobahn = null;
		msCars.Remove(this);
		autobahn.VehiclesPool.Despawn(transform);
	}

	void OnDespawned() {
		mAutobahn = null;
		msCars.Remove(this);
	}

	void OnDestroy() {
		msCars.Remove(this);
	}

	public void ChangeLane(int direction) {
		if (mAutobahn == null || mCrashed || mChangingLane != 0) {
			return;
		}

		// There is no lane 0: 1 and -1 are neighbours.
		int target = mLane + direction;
		if (target == 0) {
			target += direction;
		}
		if (target < -3 || target > 3) {
			return;
		}

		mFromLane = mLane;
		mLane = target;
		mChangingLane = direction;
		mLaneChange = 0f;
	}

	/// <summary>
	/// The player crashes, and wrecks the car ahead, once its front reaches that car's rear.
	/// </summary>
	public void CheckCrashWithNextCar(Car nextCar) {
		if (nextCar == null || mCrashed || spinning) {
			return;
		}

		if (mBahnPosition + length * 0.5f >= nextCar.BahnPosition - nextCar.length * 0.5f) {
			Crash(1);
			nextCar.Crash(1);
		}
	}

	public void Crash(int reason) {
		if (mCrashed) {
			return;
		}
		mCrashed = true;
		mChangingLane = 0;
		spinning = false;

		if (mAutobahn != null) {
			Lane lane = mAutobahn.GetLane(mLane);
			if (lane != null) {
				lane.Crash();
			}
		}

		// A wreck leaves its lane while the lane's order is still intact.
		if (mLaneEntry != null) {
			mLaneEntry.Lane.RemoveCarEntry(mLaneEntry);
			mLaneEntry = null;
		}

		if (rigidbody != null) {
			Vector3 dir = (mPart != null) ? mPart.GetCarDirection(mBahnPosition) : transform.forward;
			rigidbody.isKinematic = false;
			rigidbody.velocity = dir * (mReversed ? -speed : speed);
		}

		if (engineSound != null) {
			engineSound.Stop();
		}

		SendMessage("OnCrashed", SendMessageOptions.DontRequireReceiver);

		SoundEffectSet sounds = GetComponent<SoundEffectSet>();
		if (sounds != null) {
			sounds.SpawnSoundEffect(transform.position);
		}

		AddDamage();
	}

	/// <summary>
	/// Every car wrecked after the player's crash counts for the player.
	/// </summary>
	void AddDamage() {
		PlayerCar player = PlayerCar.active;
		if (player == null || player.car == this || !player.car.HasCrashed) {
			return;
		}

		player.damageCaused += damage * player.DamageMultiplicator;
		player.crashesActive++;
		player.crashesTotal++;
	}

	/// <summary>
	/// Thrown away from an explosion: a driving car crashes, a wreck is damaged once more.
	/// </summary>
	public void Blast(Vector3 centre, float force) {
		if (!mCrashed) {
			Crash(2);
		} else {
			AddDamage();
		}

		// A car right at the centre has no direction to be thrown in.
		Vector3 away = transform.position - centre;
		away.y = 0f;
		if (rigidbody != null && away.sqrMagnitude > 0.01f) {
			rigidbody.velocity += away.normalized * force;
		}
	}

	public void OnCollisionEnter(Collision collision) {
		Touch(CarOf(collision.collider));
	}

	public void OnTriggerEnter(Collider other) {
		Touch(CarOf(other));
	}

	static Car CarOf(Component c) {
		if (c == null) {
			return null;
		}
		CarBodyDelegate body = c.GetComponent<CarBodyDelegate>();
		return (body != null) ? body.Delegate : c.GetComponent<Car>();
	}

	/// <summary>
	/// A crashed car that touches a car still driving crashes it.
	/// </summary>
	void Touch(Car other) {
		if (other == null || other == this) {
			return;
		}

		if (mCrashed && !other.mCrashed) {
			other.Crash(1);
		} else if (other.mCrashed && !mCrashed) {
			Crash(1);
		}
	}

	/// <summary>
	/// While driving the camera sits behind the car; after a crash its SmoothLookAt follows the car.
	/// </summary>
	public void UpdateCamera(GameObject camera) {
		if (camera == null) {
			return;
		}

		if (!mCrashed) {
			if (mPart != null) {
				mPart.UpdateCamera(camera, mRoadPosition, mBahnPosition, mLane, true);
			}
			return;
		}

		SmoothLookAt look = camera.GetComponent<SmoothLookAt>();
		if (look == null) {
			return;
		}

		if (!mCameraOffsetSet) {
			mCameraOffset = camera.transform.position - transform.position;
			mCameraOffsetSet = true;
		}
		look.target = transform;
		look.targetPos = transform.position + mCameraOffset;
	}

	public void StartEngineSoundOverTime(float time) {
		StartCoroutine(DoStartEngineSound(time));
	}

	IEnumerator DoStartEngineSound(float time) {
		if (engineSound == null) {
			yield break;
		}

		engineSound.loop = true;
		engineSound.volume = 0f;
		engineSound.Play();

		for (float t = 0f; t < time; t += Time.deltaTime) {
			if (mCrashed) {
				yield break;
			}
			engineSound.volume = t / time;
			yield return null;
		}
		engineSound.volume = 1f;

		// The engine now runs at full volume, so the idle loop of the menu stops.
		PlayerCar player = GetComponent<PlayerCar>();
		if (player != null) {
			player.StopEngineStartEngineSound();
		}
	}
}
