// Stands in for UnityEngine.Application and UnityEngine.SystemInfo on a phone build that is playing.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine {

	public static class Application {
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static int loadedLevel { get; internal set; }
		public static string persistentDataPath { get { return Path.GetFullPath(Engine.DataFolder); } }

		// Inside a frame the load happens at the end of that frame, as in Unity; outside one, at once.
		public static void LoadLevel(int index) { Engine.LoadLevel(index); }

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }

		// The host decides when to stop; it sends OnApplicationQuit through Engine.ApplicationQuit.
		public static void Quit() { Debug.Log("Application.Quit"); }
	}

	public static class SystemInfo {
		public static string deviceUniqueIdentifier {
			get {
				byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}
}
