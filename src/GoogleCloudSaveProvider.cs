using System;
using GooglePlayGames;
using UniRx;

/// <summary>
/// Keeps the player data in the Play Games saved game of the given name. Save only keeps what to
/// upload; Synchronize reads the saved game, gives it through cloudSave to be merged, then uploads.
/// </summary>
public class GoogleCloudSaveProvider : ICloudSaveProvider
{
	private string mFileName;
	private CloudSave mPendingSave;
	private Subject<CloudSave> mCloudSave = new Subject<CloudSave>();

	public GoogleCloudSaveProvider(string fileName)
	{
		mFileName = fileName;
	}

	public UniRx.IObservable<CloudSave> cloudSave { get { return mCloudSave; } }

	public void Save(CloudSave save)
	{
		mPendingSave = save;
	}

	/// <summary>
	/// Needs a signed-in player. The saved game is read before the upload, so data of another device
	/// is merged (and the merged data kept to upload) instead of being overwritten. When the read
	/// fails nothing is uploaded and the save waits for the next call.
	/// </summary>
	public void Synchronize()
	{
		if (!PlayGamesPlatform.Instance.IsAuthenticated()) {
			return;
		}

		PlayGamesPlatform.Instance.SavedGame.Read(mFileName, (bool ok, byte[] data) => {
			if (!ok) {
				return;
			}
			if (data != null && data.Length > 0) {
				var save = new CloudSave();
				save.SetData(data, Convert.ToBase64String(data));
				mCloudSave.OnNext(save);
			}

			var upload = mPendingSave;
			if (upload == null || upload.isEmpty) {
				return;
			}
			PlayGamesPlatform.Instance.SavedGame.Write(mFileName, upload.data, (bool written) => {
				if (written && mPendingSave == upload) {
					mPendingSave = null;
				}
			});
		});
	}
}
