/// <summary>
/// Keeps the player data in a cloud save; every save read from the cloud is given through cloudSave.
/// </summary>
public interface ICloudSaveProvider {
	UniRx.IObservable<CloudSave> cloudSave { get; }
	void Save(CloudSave save);
	void Synchronize();
}
