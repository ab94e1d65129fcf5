/// <summary>
/// Keeps the whole player data as one string on this device.
/// </summary>
public interface ILocalSaveProvider {
	string ReadData();
	void WriteData(string data);
}
