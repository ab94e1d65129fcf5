/// <summary>
/// This device's id and the clock that stamps every player-data change.
/// </summary>
public interface IDeviceManager {
	string GetDeviceId();
	long GetTicks();
	/// <summary>
	/// Makes, keeps and returns a new device id.
	/// </summary>
	string ForceDeviceChange();
}
