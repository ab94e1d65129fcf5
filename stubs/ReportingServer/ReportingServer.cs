// Stand-in for the game's reporting server (session, token and purchase endpoints): plain stand-in on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

public static class ReportingServer
{
	public class Request
	{
		public string path;
		public Dictionary<string, string> fields = new Dictionary<string, string>();
	}

	// Every request received, oldest first (lock it while reading from another thread).
	public static readonly List<Request> Requests = new List<Request>();

	static HttpListener msListener;
	static string msActionFile;

	// Starts listening on a free loopback port and returns the base URL. The session answer is the content
	// of actionFile (else of the file env REPORTING_ACTIONS names), "{}" without one.
	public static string Start(string actionFile = null) {
		Stop();
		msActionFile = actionFile ?? Environment.GetEnvironmentVariable("REPORTING_ACTIONS");
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint) probe.LocalEndpoint).Port;
		probe.Stop();
		string url = "http://127.0.0.1:" + port + "/";
		msListener = new HttpListener();
		msListener.Prefixes.Add(url);
		msListener.Start();
		// Off the caller's synchronization context, so a test host does not wait on the endless loop.
		HttpListener listener = msListener;
		System.Threading.Tasks.Task.Run(() => Listen(listener));
		return url;
	}

	public static void Stop() {
		if (msListener != null) {
			msListener.Close();
			msListener = null;
		}
	}

	static async void Listen(HttpListener listener) {
		while (listener.IsListening) {
			HttpListenerContext ctx;
			try {
				ctx = await listener.GetContextAsync();
			}
			catch (Exception) {
				return;
			}
			try {
				Answer(ctx);
			}
			catch (Exception e) {
				Console.WriteLine("[server] request failed: " + e.Message);
			}
		}
	}

	static void Answer(HttpListenerContext ctx) {
		var req = new Request { path = ctx.Request.Url.AbsolutePath };
		var query = HttpUtility.ParseQueryString(ctx.Request.Url.Query);
		foreach (string k in query.AllKeys) {
			if (k != null) req.fields[k] = query[k];
		}
		if (ctx.Request.HasEntityBody) {
			// A form post (URL-encoded, as WWWForm sends it).
			var form = HttpUtility.ParseQueryString(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd());
			foreach (string k in form.AllKeys) {
				if (k != null) req.fields[k] = form[k];
			}
		}
		lock (Requests) {
			Requests.Add(req);
		}
		var line = new StringBuilder("[server] " + req.path.Trim('/'));
		foreach (var kv in req.fields) {
			line.Append(" " + kv.Key + "=" + kv.Value);
		}
		Console.WriteLine(line);

		string answer = null;
		int status = 200;
		switch (req.path) {
			case "/session":
				answer = !string.IsNullOrEmpty(msActionFile) && File.Exists(msActionFile) ? File.ReadAllText(msActionFile) : "{}";
				break;
			case "/token":
				answer = "{}";
				break;
			case "/purchase":
				// It cannot verify a store receipt.
				answer = "{\"valid\": false}";
				break;
			default:
				status = 404;
				answer = "{}";
				break;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(answer);
		ctx.Response.StatusCode = status;
		ctx.Response.ContentType = "application/json";
		ctx.Response.ContentLength64 = bytes.Length;
		ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		ctx.Response.Close();
	}
}
