// Stand-in for the PoolManager pooling asset (PoolManager, SpawnPoolsDict, SpawnPool): working replacement with real pooling.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class PoolManager
{
	public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
}

public class SpawnPoolsDict
{
	Dictionary<string, SpawnPool> mPools = new Dictionary<string, SpawnPool>();

	public SpawnPool this[string key] {
		get {
			SpawnPool pool;
			if (!mPools.TryGetValue(key, out pool)) {
				throw new KeyNotFoundException(string.Format("A Pool with the name '{0}' not found. Pools={1}", key, string.Join(", ", mPools.Keys)));
			}
			return pool;
		}
	}

	public int Count {
		get { return mPools.Count; }
	}

	public bool ContainsKey(string poolName) {
		return mPools.ContainsKey(poolName);
	}

	public bool TryGetValue(string poolName, out SpawnPool spawnPool) {
		return mPools.TryGetValue(poolName, out spawnPool);
	}

	// A pool that wakes under a name already taken replaces the old one.
	internal void Add(SpawnPool pool) {
		mPools[pool.poolName] = pool;
	}

	internal void Remove(SpawnPool pool) {
		SpawnPool current;
		if (mPools.TryGetValue(pool.poolName, out current) && current == (object) pool) {
			mPools.Remove(pool.poolName);
		}
	}
}

public class SpawnPool : MonoBehaviour
{
	public string poolName = "";
	/// <summary>
	/// Has no effect in this stub, while in PoolManager it keeps the pool's object alive across
	/// scene loads.
	/// </summary>
	public bool dontDestroyOnLoad = false;
	/// <summary>
	/// Not read in this stub, while in PoolManager it caps how long a spawned particle system waits
	/// before it is despawned.
	/// </summary>
	public float maxParticleDespawnTime = 300;

	List<Transform> mSpawned = new List<Transform>();
	Dictionary<Transform, Transform> mPrefabOf = new Dictionary<Transform, Transform>();
	Dictionary<Transform, List<Transform>> mDespawned = new Dictionary<Transform, List<Transform>>();
	int mInstanceCount;

	void Awake() {
		if (string.IsNullOrEmpty(poolName)) {
			poolName = gameObject.name.Replace("Pool", "").Replace("(Clone)", "");
		}
		PoolManager.Pools.Add(this);
	}

	void OnDestroy() {
		PoolManager.Pools.Remove(this);
	}

	public Transform Spawn(Transform prefab) {
		return Spawn(prefab, prefab.position, prefab.rotation);
	}

	// Reuses a despawned instance of the prefab, or makes one under the pool; then OnSpawned.
	public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot) {
		Transform inst = null;
		List<Transform> free;
		if (mDespawned.TryGetValue(prefab, out free)) {
			free.RemoveAll(t => t == null);
			if (free.Count > 0) {
				inst = free[free.Count - 1];
				free.RemoveAt(free.Count - 1);
			}
		}
		if (inst == null) {
			var go = Object.Instantiate(prefab.gameObject, pos, rot);
			inst = go.transform;
			inst.name = prefab.name + (++mInstanceCount).ToString("000");
			inst.parent = transform;
			mPrefabOf[inst] = prefab;
		}
		inst.position = pos;
		inst.rotation = rot;
		mSpawned.Add(inst);
		inst.gameObject.SetActive(true);
		inst.gameObject.SendMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
		return inst;
	}

	// Sends OnDespawned, deactivates the instance and keeps it for the next Spawn of its prefab.
	public void Despawn(Transform instance) {
		if (!mSpawned.Remove(instance)) {
			Debug.LogError(string.Format("SpawnPool {0} (Despawn): The given instance '{1}' is not spawned by this pool.", poolName, instance == null ? "null" : instance.name));
			return;
		}
		instance.gameObject.SendMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
		instance.gameObject.SetActive(false);
		Transform prefab = mPrefabOf[instance];
		List<Transform> free;
		if (!mDespawned.TryGetValue(prefab, out free)) {
			free = new List<Transform>();
			mDespawned[prefab] = free;
		}
		free.Add(instance);
	}

	public void Despawn(Transform instance, float seconds) {
		StartCoroutine(DespawnAfter(instance, seconds));
	}

	IEnumerator DespawnAfter(Transform instance, float seconds) {
		yield return new WaitForSeconds(seconds);
		if (IsSpawned(instance)) {
			Despawn(instance);
		}
	}

	public void DespawnAll() {
		mSpawned.RemoveAll(t => t == null);
		foreach (var inst in mSpawned.ToArray()) {
			Despawn(inst);
		}
	}

	public bool IsSpawned(Transform instance) {
		return mSpawned.Contains(instance);
	}
}
