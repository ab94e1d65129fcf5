/// <summary>
/// The compressed player data and its Base64 string, as saved locally and in the cloud.
/// </summary>
public class CloudSave {

	private byte[] mData;
	private string mDataString;

	public byte[] data { get { return mData; } }
	public string dataString { get { return mDataString; } }
	public bool isEmpty { get { return mData == null || mData.Length == 0; } }

	public void SetData(byte[] data, string dataString) {
		mData = data;
		mDataString = dataString;
	}
}
