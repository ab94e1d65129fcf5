// Stand-in for the Unity Analytics plugin (UnityEngine.Cloud.Analytics) and Fabric Answers: plain stand-in that logs each event with its data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Cloud.Analytics
{
	/// <summary>
	/// Every call here only writes a line to the console, while the plugin sends the data to the
	/// Unity Analytics service.
	/// </summary>
	public static class UnityAnalytics
	{
		internal static string Format(IEnumerable<KeyValuePair<string, object>> data) {
			return data == null ? "" : " {" + string.Join(", ", data.Select(kv => kv.Key + "=" + kv.Value)) + "}";
		}

		public static void StartSDK(string appId) {
			Console.WriteLine("[analytics] started, app " + appId);
		}

		public static void SetUserId(string userId) {
			Console.WriteLine("[analytics] user " + userId);
		}

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) {
			Console.WriteLine("[analytics] " + customEventName + Format(eventData));
		}

		public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature) {
			Console.WriteLine(string.Format("[analytics] transaction {0} {1} {2}", productId, amount, currency));
		}
	}
}

namespace Fabric.Answers
{
	public class Answers
	{
		public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null) {
			Console.WriteLine("[answers] " + eventName + UnityEngine.Cloud.Analytics.UnityAnalytics.Format(customAttributes));
		}
	}
}
