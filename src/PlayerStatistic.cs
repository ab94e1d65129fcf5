/*
 * Keeps a running total split into buckets, each with an id, a tick stamp and a credit count.
 * Local additions go to the bucket named by the container's device id, a start bucket with an
 * empty id carries the start balance, and the total is the sum of all credits, published through a
 * lazily built BehaviorSubject. Buckets serialize to comma-separated id and Base64 pairs, merge
 * per bucket by newest ticks, and are dropped by id through the two reset methods, which keep the
 * start bucket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UniRx;

public class PlayerStatistic : IPlayerDataEntry {

	/// <summary>
	/// One source of credits; its data string is 16 bytes, ticks then credits as 8-byte integers in
	/// machine byte order, encoded as Base64.
	/// </summary>
	public class Bucket {
		public string bucketId;
		public long ticks;
		public long credits;

		public Bucket(string bucketId, long ticks, long credits) {
			this.bucketId = bucketId;
			this.ticks = ticks;
			this.credits = credits;
		}

		public string GetDataString() {
			byte[] data = new byte[16];
			Buffer.BlockCopy(BitConverter.GetBytes(ticks), 0, data, 0, 8);
			Buffer.BlockCopy(BitConverter.GetBytes(credits), 0, data, 8, 8);
			return Convert.ToBase64String(data);
		}
	}

	/// <summary>
	/// Commas separate fields in the data string, so an id containing one would not load back as
	/// the same bucket.
	/// </summary>
	private static bool IsValidBucketId(string bucketId) {
		return (bucketId != null) && !bucketId.Contains(",");
	}

	private PlayerDataContainer mContainer;
	private string mKey;
	private string mKeyName;
	private long mStartBalance;
	private Bucket mStartBucket;
	private List<Bucket> mBuckets = new List<Bucket>();
	private BehaviorSubject<long> mTotal;

	public PlayerStatistic(PlayerDataContainer container, string key, long startBalance) {
		Assert.IsNotNull(container);
		Assert.IsFalse(string.IsNullOrEmpty(key));
		Assert.IsFalse(key.Contains("_"));

		mContainer = container;
		key = key.ToLower();
		mKeyName = key;
		// The stored key is "s_" plus the lowercase name, for example "Score" gives "s_score".
		mKey = "s_" + key;
		mStartBalance = startBalance;
		container.AddStatistic(this);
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

	private Bucket CreateOrGetBucket(string bucketId, long ticks, long credits) {
		Bucket bucket = GetBucket(bucketId);
		if (bucket != null) {
			return bucket;
		}
		bucket = new Bucket(bucketId, ticks, credits);
		mBuckets.Add(bucket);
		return bucket;
	}

	/// <summary>
	/// A null id means the local device's bucket, created empty on first use; any other id must
	/// already exist or an exception is thrown.
	/// </summary>
	private Bucket GetActiveBucket(string bucketId) {
		if (bucketId == null) {
			return CreateOrGetBucket(mContainer.deviceId, 0L, 0L);
		} else {
			Bucket bucket = GetBucket(bucketId);
			if (bucket == null) {
				throw new Exception("Bucket not found: " + bucketId);
			}
			return bucket;
		}
	}

	private long GetTotalBalance() {
		long total = 0L;
		for (int q = 0, m = mBuckets.Count; q < m; q++) {
			Bucket bucket = mBuckets[q];
			total += bucket.credits;
		}
		return total;
	}

	/// <summary>
	/// The first call adds the start bucket before summing, so the start balance is in the first
	/// published total: start balance 100 plus a device bucket of 20 gives 120. Later calls emit
	/// only when the sum changed.
	/// </summary>
	private void UpdateTotalBalance() {
		if (mTotal == null) {
			mStartBucket = CreateOrGetBucket(string.Empty, 0L, mStartBalance);
		}

		long total = GetTotalBalance();
		if (mTotal == null) {
			mTotal = new BehaviorSubject<long>(total);
		} else if(mTotal.Value != total) {
			mTotal.OnNext(total);
		}
	}

	public BehaviorSubject<long> Total {
		get {
			if (mTotal == null) {
				UpdateTotalBalance();
			}
			return mTotal;
		}
	}
	public long TotalValue {
		get {
			if (mTotal == null) {
				UpdateTotalBalance();
			}
			return mTotal.Value;
		}
	}

	/// <summary>
	/// Zero returns early and a negative amount fails the assert; the bucket's ticks are restamped
	/// so older stored copies of this bucket no longer replace it on merge.
	/// </summary>
	public void AddAmount(long amount, string bucketId = null) {
		if (amount == 0L) {
			return;
		}

		Assert.IsTrue(amount > 0L);
		Bucket bucket = GetActiveBucket(bucketId);
		bucket.credits += amount;
		bucket.ticks = mContainer.deviceManager.GetTicks();
		UpdateTotalBalance();
	}

	private void _UpdateBucket(string bucketId, long ticks, long credits) {
		Assert.IsTrue(IsValidBucketId(bucketId));
		Bucket bucket = CreateOrGetBucket(bucketId, 0L, 0L);
		// Incoming data replaces the bucket only when its ticks are not older: local ticks 50 with
		// 10 credits stays when data with ticks 40 and 30 credits arrives. The start bucket has
		// ticks 0, so any stored copy of it wins.
		if (ticks >= bucket.ticks) {
			bucket.ticks = ticks;
			bucket.credits = credits;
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
		// An odd count is only logged; the loop condition reads the complete pairs and skips the
		// unpaired last field.
		if (parts.Length % 2 != 0) {
			Debug.LogError("[PlayerBalance] bucket data corrupted");
		}

		if (mStartBucket == null) {
			mStartBucket = CreateOrGetBucket(string.Empty, 0L, mStartBalance);
		}

		for (int i = 0; i + 1 < parts.Length; i += 2) {
			try {
				string bucketId = parts[i + 0];
				byte[] source = Convert.FromBase64String(parts[i + 1]);
				// Payloads under 16 bytes and negative credits are skipped; a bad Base64 field
				// throws inside the try, is logged, and the remaining pairs still load.
				if (source.Length >= 16) {
					long ticks = BitConverter.ToInt64(source, 0);
					long credits = BitConverter.ToInt64(source, 8);
					if (credits >= 0L) {
						_UpdateBucket(bucketId, ticks, credits);
					}
				}
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

		UpdateTotalBalance();
	}

	/// <summary>
	/// Buckets with zero credits are left out, so the result can be an empty string; null is
	/// returned only while no bucket exists.
	/// </summary>
	public string ToDataString() {
		if (mBuckets.Count == 0) {
			return null;
		}

		IEnumerable<string> parts =
			from bucket in mBuckets
			where bucket.credits > 0L
			from part in new string[]{ bucket.bucketId, bucket.GetDataString() }
			select part;
		return string.Join(",", parts.ToArray());
	}

	public string ToCloudString() {
		return null;
	}

	/// <summary>
	/// Walks backwards so RemoveAt does not shift unvisited buckets, removes every bucket except
	/// the start bucket and records their ids in the set, which ApplyReset reads to drop the same
	/// ids.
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
			UpdateTotalBalance();
		}
	}

	/// <summary>
	/// Removes only buckets whose ids appear in the set, again keeping the start bucket.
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
			UpdateTotalBalance();
		}
	}
}
