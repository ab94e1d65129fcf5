// Stands in for UnityEngine.Debug: every log line goes to the console, prefixed with its kind.
using System;

namespace UnityEngine {

	public static class Debug {
		public static void Log(object message) { Write("[log] ", message); }
		/// <summary>
		/// The context is ignored; Unity uses it only to select the object in the editor.
		/// </summary>
		public static void Log(object message, Object context) { Write("[log] ", message); }
		public static void LogWarning(object message) { Write("[warning] ", message); }
		public static void LogWarning(object message, Object context) { Write("[warning] ", message); }
		public static void LogError(object message) { Write("[error] ", message); }
		public static void LogError(object message, Object context) { Write("[error] ", message); }
		public static void LogException(Exception exception) { Write("[exception] ", exception); }
		public static void LogException(Exception exception, Object context) { Write("[exception] ", exception); }

		private static void Write(string prefix, object message) {
			Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
		}
	}
}
