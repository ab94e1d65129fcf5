/*
 * Keeps a set of unique string entries spread over buckets, each with an id, a tick stamp and its
 * own entries. New entries go to the device's bucket, an empty-id start bucket is created once
 * entries are read or loaded, and the distinct union of all buckets is published as an array
 * through a lazily built BehaviorSubject. Buckets serialize as semicolon-separated fields joined
 * by commas, merge by adding entries from data that is not older, and are dropped by id through
 * the reset methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UniRx;

public class PlayerUnion : IPlayerDataEntry {

	public class Bucket {
		public string bucketId;
		public long ticks;
		public HashSet<string> entries = new HashSet<string>();

		public Bucket(string bucketId, long ticks) {
			this.bucketId = bucketId;
			this.ticks = ticks;
		}

		/// <summary>
		/// Layout is id;Base64 of 8 tick bytes;entry;entry..., so a bucket holding "a" and "b"
		/// yields four fields.
		/// </summary>
		public string GetDataString() {
			byte[] data = new byte[8];
			Buffer.BlockCopy(BitConverter.GetBytes(ticks), 0, data, 0, 8);
			return string.Join(";", (new string[]{ bucketId, Convert.ToBase64String(data) }).Concat(entries).ToArray());
		}
	}

	/// <summary>
	/// A comma in an id would split that bucket into two parts on load.
	/// </summary>
	private static bool IsValidBucketId(string bucketId) {
		return (bucketId != null) && !bucketId.Contains(",");
	}

	private PlayerDataContainer mContainer;
	private string mKey;
	private string mKeyName;
	private Bucket mStartBucket;
	private List<Bucket> mBuckets = new List<Bucket>();
	private BehaviorSubject<string[]> mEntries;

	public PlayerUnion(PlayerDataContainer container, string key) {
		Assert.IsNotNull(container);
		Assert.IsFalse(string.IsNullOrEmpty(key));
		Assert.IsFalse(key.Contains("_"));

		mContainer = container;
		key = key.ToLower();
		mKeyName = key;
		// The stored key is "u_" plus the lowercase name.
		mKey = "u_" + key;
		container.AddUnion(this);
	}

	public string key { get { return mKey; } }
	public string keyName { get { return mKeyName; } }
	public IEnumerable<Bucket> buckets { get { return mBuckets; } }

	private Bucket GetBucket(string bucketId) {
		for (int q = 0, m = mBuckets.Count; q < m; q++) {
			if (mBuckets[q].bucketId == bucketId) {
				return mBuckets[q];
			}
		}
		return null;
	}

	private Bucket CreateOrGetBucket(string bucketId, long ticks) {
		Bucket bucket = GetBucket(bucketId);
		if (bucket != null) {
			return bucket;
		}
		bucket = new Bucket(bucketId, ticks);
		mBuckets.Add(bucket);
		return bucket;
	}

	private Bucket GetActiveBucket(string bucketId) {
		if (bucketId == null) {
			return CreateOrGetBucket(mContainer.deviceId, 0L);
		} else {
			Bucket bucket = GetBucket(bucketId);
			if (bucket == null) {
				throw new Exception("Bucket not found: " + bucketId);
			}
			return bucket;
		}
	}

	/// <summary>
	/// Flattens every bucket's entries and removes duplicates, so an entry present in two buckets
	/// appears once.
	/// </summary>
	private string[] GetAllEntries() {
		return
			(from bucket in mBuckets
			from entry in bucket.entries
			select entry).Distinct().ToArray();
	}

	/// <summary>
	/// The first call creates the start bucket. GetAllEntries builds a new array each time, so this
	/// reference comparison differs and subscribers receive every recomputed array.
	/// </summary>
	private void UpdateAllEntries() {
		if (mEntries == null) {
			mStartBucket = CreateOrGetBucket(string.Empty, 0L);
		}
		
		string[] entries = GetAllEntries();
		if (mEntries == null) {
			mEntries = new BehaviorSubject<string[]>(entries);
		} else if(mEntries.Value != entries) {
			mEntries.OnNext(entries);
		}
	}

	public BehaviorSubject<string[]> EntriesAsObservable {
		get {
			if (mEntries == null) {
				UpdateAllEntries();
			}
			return mEntries;
		}
	}
	public string[] Entries {
		get {
			if (mEntries == null) {
				UpdateAllEntries();
			}
			return mEntries.Value;
		}
	}
	public bool ContainsEntry(string entry) {
		if (string.IsNullOrEmpty(entry)) {
			return false;
		}
		return Entries.Contains(entry);
	}
	/// <summary>
	/// Maps each published array to a membership flag and emits only when the flag changes; an
	/// empty entry yields a single false.
	/// </summary>
	public UniRx.IObservable<bool> ContainsEntryAsObservable(string entry) {
		if (string.IsNullOrEmpty(entry)) {
			return Observable.Return(false);
		}
		return EntriesAsObservable.Select(e => e.Contains(entry)).DistinctUntilChanged();
	}

	/// <summary>
	/// Commas and semicolons delimit the data string, so entries containing them are refused; an
	/// entry already in any bucket returns false without touching ticks. A null bucket id targets
	/// the device bucket, any other id must exist or the call throws.
	/// </summary>
	public bool AddEntry(string entry, string bucketId = null) {
		if (string.IsNullOrEmpty(entry) || entry.Contains(",") || entry.Contains(";")) {
			return false;
		}
		if (Entries.Contains(entry)) {
			return false;
		}

		Bucket bucket = GetActiveBucket(bucketId);
		bucket.entries.Add(entry);
		bucket.ticks = mContainer.deviceManager.GetTicks();
		UpdateAllEntries();
		return true;
	}

	/// <summary>
	/// data[0] is the id, data[1] the Base64 ticks, the rest entries. When the incoming ticks are
	/// not older, the ticks are taken and the entries are added to those the bucket already holds;
	/// a merge never removes entries.
	/// </summary>
	private void _UpdateBucket(string[] data) {
		Assert.IsTrue(data.Length >= 2);
		string bucketId = data[0];
		long ticks = BitConverter.ToInt64(Convert.FromBase64String(data[1]), 0);

		Assert.IsTrue(IsValidBucketId(bucketId));
		Bucket bucket = CreateOrGetBucket(bucketId, 0L);
		if (ticks >= bucket.ticks) {
			bucket.ticks = ticks;
			for (int q = 2; q < data.Length; q++) {
				bucket.entries.Add(data[q]);
			}
		}
	}

	public void UpdateFromDataString(string data) {
		if (string.IsNullOrEmpty(data)) {
			return;
		}

		string[] parts = data.Split(',');
		if (parts.Length == 0) {
			return;
		}

		if (mStartBucket == null) {
			mStartBucket = CreateOrGetBucket(string.Empty, 0L);
		}

		// Each comma-separated part is one bucket; a part with fewer than two fields is skipped
		// and one that throws is logged without stopping the rest.
		for (int i = 0; i < parts.Length; i++) {
			try {
				string[] bucketFields = parts[i].Split(';');
				if (bucketFields.Length >= 2) {
					_UpdateBucket(bucketFields);
				}
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

		UpdateAllEntries();
	}

	/// <summary>
	/// Buckets without entries are omitted; null is returned only while no bucket exists.
	/// </summary>
	public string ToDataString() {
		if (mBuckets.Count == 0) {
			return null;
		}

		IEnumerable<string> parts =
			from bucket in mBuckets
			where bucket.entries.Count > 0
			select bucket.GetDataString();
		return string.Join(",", parts.ToArray());
	}

	public string ToCloudString() {
		return null;
	}

	/// <summary>
	/// Removes every bucket except the start bucket, walking backwards for RemoveAt, and adds their
	/// ids to the set for ApplyReset.
	/// </summary>
	public void ForceReset(HashSet<string> resetSet) {
		if (resetSet == null) {
			return;
		}
		bool changed = false;
		for (int i = mBuckets.Count - 1; i >= 0; i--) {
			Bucket bucket = mBuckets[i];
			if (string.IsNullOrEmpty(bucket.bucketId)) {
				continue;
			}
			resetSet.Add(bucket.bucketId);
			changed = true;
			mBuckets.RemoveAt(i);
		}
		if (changed) {
			UpdateAllEntries();
		}
	}

	/// <summary>
	/// Removes buckets other than the start bucket whose ids are in the set.
	/// </summary>
	public void ApplyReset(HashSet<string> resetSet) {
		if (resetSet == null) {
			return;
		}
		bool changed = false;
		for (int i = mBuckets.Count - 1; i >= 0; i--) {
			Bucket bucket = mBuckets[i];
			if (string.IsNullOrEmpty(bucket.bucketId) || !resetSet.Contains(bucket.bucketId)) {
				continue;
			}
			changed = true;
			mBuckets.RemoveAt(i);
		}
		if (changed) {
			UpdateAllEntries();
		}
	}
}
