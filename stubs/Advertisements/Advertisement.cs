// Stand-in for Unity Ads (UnityEngine.Advertisements): plain stand-in of the ad service; an ad is ready once initialized and always watched to the end.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool isInitialized { get; private set; }

		public static bool isSupported {
			get { return true; }
		}

		public static void Initialize(string appId, bool testMode = false) {
			isInitialized = true;
			Console.WriteLine("[ads] initialized, game " + appId + (testMode ? " (test mode)" : ""));
		}

		public static bool IsReady(string zoneId = null) {
			return isInitialized;
		}

		public static void Show(string zoneId = null, ShowOptions options = null) {
			ShowResult result = ShowResult.Finished;
			if (IsReady(zoneId)) {
				Console.WriteLine("[ads] showing " + (zoneId ?? "the default zone") + ": watched to the end");
			} else {
				Console.WriteLine("[ads] not ready, nothing shown");
				result = ShowResult.Failed;
			}
			if (options != null && options.resultCallback != null) {
				options.resultCallback(result);
			}
		}
	}
}
