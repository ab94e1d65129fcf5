using System;
using UnityEngine;

/// <summary>
/// Device id kept in PlayerPrefs (made on first use) and ticks from the UTC clock.
/// </summary>
public class DeviceManager : IDeviceManager {

	private static readonly string ksDeviceIdKey = "DeviceId";
	private static DeviceManager msInstance;

	private long mLastTicks;

	public static DeviceManager Instance {
		get {
			if (msInstance == null) {
				msInstance = new DeviceManager();
			}
			return msInstance;
		}
	}

	public static string DeviceId { get { return Instance.GetDeviceId(); } }

	public string GetDeviceId() {
		string deviceId = PlayerPrefs.GetString(ksDeviceIdKey);
		if (string.IsNullOrEmpty(deviceId)) {
			deviceId = ForceDeviceChange();
		}
		return deviceId;
	}

	/// <summary>
	/// Never the same value twice and never lower than before, so a later change always wins a merge
	/// against an earlier one of this device.
	/// </summary>
	public long GetTicks() {
		mLastTicks = Math.Max(DateTime.UtcNow.Ticks, mLastTicks + 1);
		return mLastTicks;
	}

	/// <summary>
	/// The id is used as a bucket id and in transactions, so it holds neither "," nor ";".
	/// </summary>
	public string ForceDeviceChange() {
		string deviceId = Guid.NewGuid().ToString("N");
		PlayerPrefs.SetString(ksDeviceIdKey, deviceId);
		PlayerPrefs.Save();
		return deviceId;
	}
}
