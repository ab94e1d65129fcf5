// Stands in for Unity's WWW and WWWForm: real HTTP through one shared HttpClient, started at once;
// a coroutine that yields a WWW waits until it is done. Redirects lets the host point URL prefixes elsewhere.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {

	public class WWWForm {
		internal List<KeyValuePair<string, string>> mFields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) {
			mFields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	public class WWW : IEngineWait {
		public static Dictionary<string, string> Redirects = new Dictionary<string, string>();

		private static readonly HttpClient msClient = new HttpClient();

		private volatile bool mDone;

		public WWW(string url) : this(url, (HttpContent)null) {}

		public WWW(string url, WWWForm form) : this(url, new FormUrlEncodedContent(form.mFields)) {}

		private WWW(string url, HttpContent content) {
			foreach (KeyValuePair<string, string> r in Redirects) {
				if (url.StartsWith(r.Key, StringComparison.Ordinal)) {
					url = r.Value + url.Substring(r.Key.Length);
					break;
				}
			}
			this.url = url;
			Run(content);
		}

		public string url { get; private set; }
		public string text { get; private set; } = "";
		public string error { get; private set; }
		public bool isDone { get { return mDone; } }

		bool IEngineWait.KeepWaiting { get { return !mDone; } }

		public static string EscapeURL(string s) {
			return WebUtility.UrlEncode(s);
		}

		private async void Run(HttpContent content) {
			try {
				HttpResponseMessage response = content == null
					? await msClient.GetAsync(url).ConfigureAwait(false)
					: await msClient.PostAsync(url, content).ConfigureAwait(false);
				text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				if (!response.IsSuccessStatusCode) {
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch (Exception e) {
				error = e.Message;
			}
			mDone = true;
		}
	}
}
