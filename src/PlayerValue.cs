/*
 * Holds one timestamped double with a default, published through a BehaviorSubject created on
 * first write, load or subscription. Local writes stamp the current device ticks, while loaded
 * data goes through SyncValue, which picks the latest, minimum or maximum according to the
 * strategy chosen at construction. The value serializes as 16 bytes of ticks and double in Base64,
 * and an invariant-culture text form is produced as the cloud string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UniRx;

public class PlayerValue : IPlayerDataEntry {

	public enum SyncStrategy {
		Latest,
		Minimum,
		Maximum,
	}

	private PlayerDataContainer mContainer;
	private string mKey;
	private string mKeyName;
	private long mTicks;
	private BehaviorSubject<double> mValue;
	private double mDefaultValue;
	private SyncStrategy mSyncStrategy;

	public PlayerValue(PlayerDataContainer container, string key, double defaultValue = 0.0, SyncStrategy syncStrategy = SyncStrategy.Latest) {
		Assert.IsNotNull(container);
		Assert.IsFalse(string.IsNullOrEmpty(key));
		Assert.IsFalse(key.Contains("_"));

		mContainer = container;
		key = key.ToLower();
		mKeyName = key;
		mDefaultValue = defaultValue;
		mSyncStrategy = syncStrategy;
		// The strategy is encoded in the key prefix, so "Best" with Maximum is stored as
		// "v_max_best".
		if (mSyncStrategy == SyncStrategy.Minimum) {
			key = "v_min_" + key;
		} else if(mSyncStrategy == SyncStrategy.Maximum) {
			key = "v_max_" + key;
		} else {
			key = "v_" + key;
		}
		mKey = key;
		container.AddValue(this);
	}

	public string key { get { return mKey; } }
	public long ticks { get { return mTicks; } }
	public string keyName { get { return mKeyName; } }
	public double defaultValue { get { return mDefaultValue; } }
	public SyncStrategy syncStrategy { get { return mSyncStrategy; } }

	/// <summary>
	/// Creates the subject lazily with the default, at ticks 0 so that any stored value replaces it.
	/// </summary>
	private void _EnsureDefaultValue() {
		if (mValue == null) {
			mValue = new BehaviorSubject<double>(mDefaultValue);
			mTicks = 0L;
		}
	}

	/// <summary>
	/// Subscribers are notified only on a real change, but the ticks are updated even when the
	/// value is equal.
	/// </summary>
	private void SetValue(double value, long ticks) {
		if (mValue == null) {
			mValue = new BehaviorSubject<double>(value);
		} else if (mValue.Value != value) {
			mValue.OnNext(value);
		}
		mTicks = ticks;
	}
	
	/// <summary>
	/// The first value, or the first after a default at ticks 0, is always taken; after that Minimum
	/// and Maximum compare values and ignore ticks, Latest keeps ties in favour of the incoming value.
	/// </summary>
	public void SyncValue(double value, long ticks) {
		if (mValue == null || mTicks == 0L) {
			SetValue(value, ticks);
		} else if (mSyncStrategy == SyncStrategy.Minimum) {
			if (value < mValue.Value) {
				SetValue(value, ticks);
			}
		} else if (mSyncStrategy == SyncStrategy.Maximum) {
			if (value > mValue.Value) {
				SetValue(value, ticks);
			}
		} else if (ticks >= mTicks) {
			SetValue(value, ticks);
		}
	}

	public double Value {
		get {
			// Reading before any value exists returns the default without creating the subject.
			if (mValue == null) {
				return mDefaultValue;
			}
			return mValue.Value;
		}
		set {
			long ticks = mContainer.deviceManager.GetTicks();
			SetValue(value, ticks);
		}
	}
	/// <summary>
	/// Math.Round uses banker's rounding by default, so 2.5 gives 2 and 3.5 gives 4.
	/// </summary>
	public int ValueInt { get { return (int)Math.Round(Value); } }
	public long ValueLong { get { return (long)Math.Round(Value); } }

	public UniRx.IObservable<double> AsObservable {
		get {
			_EnsureDefaultValue();
			return mValue;
		}
	}
	public UniRx.IObservable<int> IntAsObservable { get { return AsObservable.Select(v => (int)Math.Round(v)).DistinctUntilChanged(); } }
	public UniRx.IObservable<long> LongAsObservable { get { return AsObservable.Select(v => (long)Math.Round(v)).DistinctUntilChanged(); } }

	public void UpdateFromDataString(string data) {
		if (string.IsNullOrEmpty(data)) {
			return;
		}
		try {
			byte[] source = Convert.FromBase64String(data);
			if (source.Length >= 16) {
				long ticks = BitConverter.ToInt64(source, 0);
				double value = BitConverter.ToDouble(source, 8);
				// Negative ticks, NaN and infinities are dropped; ticks are capped at the current
				// device ticks, so stored ticks 900 read with a clock at 700 sync as 700.
				if (ticks >= 0L && !double.IsNaN(value) && !double.IsInfinity(value)) {
					SyncValue(value, Math.Min(ticks, mContainer.deviceManager.GetTicks()));
				}
			}
		} catch(Exception e) {
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Null until a value exists; the byte layout matches what UpdateFromDataString reads back.
	/// </summary>
	public string ToDataString() {
		if (mValue == null) {
			return null;
		}
		byte[] data = new byte[16];
		Buffer.BlockCopy(BitConverter.GetBytes(mTicks), 0, data, 0, 8);
		Buffer.BlockCopy(BitConverter.GetBytes(Value), 0, data, 8, 8);
		return Convert.ToBase64String(data);
	}

	public string ToCloudString() {
		if (mValue != null) {
			return mValue.Value.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
		}
		return null;
	}

	/// <summary>
	/// Writes the default through the setter, so it carries the current ticks rather than 0 and
	/// older data no longer replaces it under Latest; the reset set is not used.
	/// </summary>
	public void ForceReset(HashSet<string> resetSet) {
		if (mValue == null) {
			return;
		}
		Value = mDefaultValue;
	}

	/// <summary>
	/// A value has no buckets to drop by id, so there is nothing to apply.
	/// </summary>
	public void ApplyReset(HashSet<string> resetSet) {
	}
}
