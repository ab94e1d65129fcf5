using UnityEngine;

/// <summary>
/// Records the races through Everyplay: started at the race start, paused while a menu or offer
/// is over the race, stopped at game over. Lives in the singletons object beside the
/// EveryplayThumbnailPool that keeps the recording's thumbnails.
/// </summary>
public class EveryplayManager : MonoBehaviour
{
	public static EveryplayManager Instance
	{
		get;
		private set;
	}

	void Awake()
	{
		Instance = this;
	}

	public bool IsRecording()
	{
		return Everyplay.IsRecording();
	}

	public void StartRecording()
	{
		if (Everyplay.IsRecordingSupported() && !Everyplay.IsRecording()) {
			Everyplay.StartRecording();
		}
	}

	public void PauseRecording()
	{
		// Called every frame while the pause menu shows.
		if (Everyplay.IsRecording() && !Everyplay.IsPaused()) {
			Everyplay.PauseRecording();
		}
	}

	public void ResumeRecording()
	{
		if (Everyplay.IsRecording() && Everyplay.IsPaused()) {
			Everyplay.ResumeRecording();
		}
	}

	public void StopRecording()
	{
		if (Everyplay.IsRecording()) {
			Everyplay.StopRecording();
		}
	}

	public void Show()
	{
		Everyplay.Show();
	}
}
