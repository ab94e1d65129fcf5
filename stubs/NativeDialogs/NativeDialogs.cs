// Stand-in for NativeDialogs, the phone's native message and progress dialogs: shows them on the console; the host presses a button.
using System;
using System.Collections.Generic;

public class NativeDialogs
{
	public class Dialog
	{
		public string title;
		public string message;
		public string[] buttons;
		public Action<string> callback;

		public override string ToString() {
			string s = string.Format("{0}: {1}", title, message);
			foreach (var b in buttons) {
				s += " [" + b + "]";
			}
			return s;
		}
	}

	static readonly NativeDialogs msInstance = new NativeDialogs();
	static List<Dialog> msOpen = new List<Dialog>();

	public static NativeDialogs Instance {
		get { return msInstance; }
	}

	// The dialog on top (the last one shown and not yet answered), or null.
	public static Dialog Open {
		get { return msOpen.Count > 0 ? msOpen[msOpen.Count - 1] : null; }
	}

	public static bool ProgressShowing { get; private set; }

	// Presses that button of the open dialog: it closes and its callback gets the button's text.
	public static bool Press(string buttonText) {
		Dialog d = Open;
		if (d == null || Array.IndexOf(d.buttons, buttonText) < 0) {
			Console.WriteLine("[dialog] no open dialog has the button [" + buttonText + "]");
			return false;
		}
		msOpen.Remove(d);
		Console.WriteLine("[dialog] pressed [" + buttonText + "]");
		if (d.callback != null) {
			d.callback(buttonText);
		}
		return true;
	}

	public void ShowMessageBox(string title, string message, string[] buttons, Action<string> callback) {
		var d = new Dialog { title = title, message = message, buttons = buttons ?? new string[0], callback = callback };
		msOpen.Add(d);
		Console.WriteLine("[dialog] " + d);
	}

	public void ShowProgressDialog(string title, string message) {
		ProgressShowing = true;
		Console.WriteLine(string.Format("[dialog] progress: {0}: {1}", title, message));
	}

	public void HideProgressDialog() {
		ProgressShowing = false;
		Console.WriteLine("[dialog] progress hidden");
	}
}
