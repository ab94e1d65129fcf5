// Stand-in for the Everyplay SDK (Everyplay, EveryplayThumbnailPool, EveryplayTextureUpdater): plain stand-in of the recording service.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Everyplay
{
	public delegate void RecordingStartedDelegate();
	public delegate void RecordingStoppedDelegate();
	public delegate void ThumbnailTextureReadyDelegate(Texture2D texture, bool portrait);

	public static event RecordingStartedDelegate RecordingStarted;
	public static event RecordingStoppedDelegate RecordingStopped;
	public static event ThumbnailTextureReadyDelegate ThumbnailTextureReady;

	static bool msRecording;
	static bool msPaused;
	static bool msHasRecording;
	static Dictionary<string, object> msMetadata = new Dictionary<string, object>();

	/// <summary>
	/// These give a fixed true here, while the SDK answers false where the device or platform
	/// cannot record.
	/// </summary>
	public static bool IsSupported() { return true; }
	public static bool IsRecordingSupported() { return true; }
	public static bool IsReadyForRecording() { return true; }
	public static bool IsRecording() { return msRecording; }
	public static bool IsPaused() { return msPaused; }

	public static void StartRecording() {
		if (msRecording) {
			return;
		}
		msRecording = true;
		msPaused = false;
		msMetadata.Clear();
		Console.WriteLine("[everyplay] recording started");
		if (RecordingStarted != null) {
			RecordingStarted();
		}
	}

	// Ends the recording; it becomes the last recording and one thumbnail of it is made.
	public static void StopRecording() {
		if (!msRecording) {
			return;
		}
		msRecording = false;
		msPaused = false;
		msHasRecording = true;
		Console.WriteLine("[everyplay] recording stopped");
		if (RecordingStopped != null) {
			RecordingStopped();
		}
		if (ThumbnailTextureReady != null) {
			// This texture is blank, while the SDK's thumbnails show frames taken from the
			// recording.
			ThumbnailTextureReady(new Texture2D(320, 180), false);
		}
	}

	public static void PauseRecording() {
		if (msRecording && !msPaused) {
			msPaused = true;
			Console.WriteLine("[everyplay] recording paused");
		}
	}

	public static void ResumeRecording() {
		if (msRecording && msPaused) {
			msPaused = false;
			Console.WriteLine("[everyplay] recording resumed");
		}
	}

	public static void SetMetadata(string key, object val) {
		msMetadata[key] = val;
	}

	/// <summary>
	/// Only logs the metadata, while the SDK opens its video player on the last recording.
	/// </summary>
	public static void PlayLastRecording() {
		if (!msHasRecording) {
			Console.WriteLine("[everyplay] no recording to play");
			return;
		}
		string meta = "";
		foreach (var kv in msMetadata) {
			meta += " " + kv.Key + "=" + kv.Value;
		}
		Console.WriteLine("[everyplay] playing the last recording" + meta);
	}

	public static void Show() {
		Console.WriteLine("[everyplay] showing the Everyplay community");
	}
}

// Keeps the thumbnails of the current recording (made when it stops).
public class EveryplayThumbnailPool : MonoBehaviour
{
	public int thumbnailCount = 4;

	public Texture2D[] thumbnailTextures { get; private set; }
	public int availableThumbnailCount { get; private set; }

	void Awake() {
		thumbnailTextures = new Texture2D[thumbnailCount];
		Everyplay.RecordingStarted += OnRecordingStarted;
		Everyplay.ThumbnailTextureReady += OnThumbnailReady;
	}

	void OnDestroy() {
		Everyplay.RecordingStarted -= OnRecordingStarted;
		Everyplay.ThumbnailTextureReady -= OnThumbnailReady;
	}

	void OnRecordingStarted() {
		availableThumbnailCount = 0;
	}

	void OnThumbnailReady(Texture2D texture, bool portrait) {
		if (availableThumbnailCount < thumbnailTextures.Length) {
			thumbnailTextures[availableThumbnailCount++] = texture;
		}
	}
}

// Shows the latest thumbnail texture (kept in texture).
public class EveryplayTextureUpdater : MonoBehaviour
{
	public Texture2D texture;

	void Awake() {
		Everyplay.ThumbnailTextureReady += OnThumbnailReady;
	}

	void OnDestroy() {
		Everyplay.ThumbnailTextureReady -= OnThumbnailReady;
	}

	void OnThumbnailReady(Texture2D thumbnail, bool portrait) {
		texture = thumbnail;
	}
}
