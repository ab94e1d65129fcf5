// The example: builds the scene, then reads one command a line from stdin and runs frames of 1/30 s.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	/// <summary>
	/// Each simulated frame advances game time by 1/30 s, so "frames 30" runs one second of play.
	/// </summary>
	const float FrameTime = 1f / 30f;

	public static void Main() {
		// When GAME_DATA_DIR is unset or empty, the data folder falls back to ./data.
		// REPORTING_ACTIONS is passed on unchanged and is null when unset.
		string data = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
		SceneBuilder.Boot(string.IsNullOrEmpty(data) ? "./data" : data, Environment.GetEnvironmentVariable("REPORTING_ACTIONS"));
		string line;
		// Input ends at end of stream and Quit then runs here. A "quit" command returns from Main
		// early after Run has already called Quit, so Quit runs once on either path.
		while ((line = Console.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0) {
				continue;
			}
			Console.WriteLine("> " + line);
			if (!Run(line)) {
				return;
			}
		}
		Quit();
	}

	// One command; false after quit.
	public static bool Run(string line) {
		// With a count of 2 the argument keeps its own spaces. For example, "click 100 200" gives
		// the command "click" and the argument "100 200".
		string[] words = line.Split(' ', 2);
		string arg = words.Length > 1 ? words[1].Trim() : "";
		// A failing command, such as "frames abc" throwing FormatException, is printed and the
		// loop goes on reading.
		try {
			switch (words[0]) {
			case "frames": Frames(int.Parse(arg)); break;
			// Key names match whatever their letter case, so "key space" and "key Space" queue the
			// same KeyCode.
			case "key": Input.QueueKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
			case "click":
				string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				// The y given is subtracted from the screen height. On a 720-pixel-high screen,
				// "click 100 50" queues the mouse at (100, 670). Only the mouse is queued, not a
				// touch.
				Tap(new Vector2(Number(xy[0]), Screen.height - Number(xy[1])), false);
				break;
			case "tap": TapObject(arg); break;
			case "swipe": Swipe(arg); break;
			case "button": PressButton(arg); break;
			case "dialog": NativeDialogs.Press(arg); break;
			case "pause": Engine.ApplicationPause(true); break;
			case "resume": Engine.ApplicationPause(false); break;
			case "show": Show(arg); break;
			case "screen": PrintScreen(); break;
			case "quit": Quit(); return false;
			default: Console.WriteLine("unknown command: " + words[0]); break;
			}
		}
		catch (Exception e) {
			Console.WriteLine("[error] " + e);
		}
		return true;
	}

	public static void Frames(int n) {
		for (int i = 0; i < n; i++) {
			Engine.Frame(FrameTime);
		}
	}

	static void Quit() {
		Engine.ApplicationQuit();
		ReportingServer.Stop();
	}

	/// <summary>
	/// The invariant culture makes "1.5" parse the same under every system locale.
	/// </summary>
	static float Number(string s) {
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	// Down in one frame, up in the next, as mouse and (for taps on the scene) as touch.
	static void Tap(Vector2 p, bool touch) {
		// Each Frames(1) call consumes what was queued before it, so the press and the release
		// land in separate frames. Touches always use finger id 0.
		Input.QueueMouse(p, true);
		if (touch) {
			Input.QueueTouch(0, p, TouchPhase.Began);
		}
		Frames(1);
		Input.QueueMouse(p, false);
		if (touch) {
			Input.QueueTouch(0, p, TouchPhase.Ended);
		}
		Frames(1);
	}

	static void TapObject(string name) {
		GameObject go = FindObject(name);
		// WorldToScreenPoint puts depth in z, so z <= 0 means the object lies behind Camera.main.
		Vector3 p = go != null ? Camera.main.WorldToScreenPoint(go.transform.position) : Vector3.zero;
		if (go == null || p.z <= 0f) {
			Console.WriteLine(go == null ? "no object " + name : name + " is behind the camera");
			return;
		}
		Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "tap at screen ({0:0}, {1:0})", p.x, p.y));
		Tap(new Vector2(p.x, p.y), true);
	}

	static void Swipe(string direction) {
		Vector2 from = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
		// Any direction other than "left" or "right", including an empty one, swipes 200 pixels
		// upward.
		Vector2 delta = direction == "left" ? new Vector2(-200f, 0f) : direction == "right" ? new Vector2(200f, 0f) : new Vector2(0f, 200f);
		Input.QueueTouch(0, from, TouchPhase.Began);
		Frames(1);
		// The Moved touch sits halfway along the path, so a swipe spans three frames: began, moved
		// and ended.
		Input.QueueTouch(0, from + delta * 0.5f, TouchPhase.Moved);
		Frames(1);
		Input.QueueTouch(0, from + delta, TouchPhase.Ended);
		Frames(1);
	}

	static void PressButton(string name) {
		// The first live button whose object name matches is taken, and its onClick fires directly
		// without any input being queued.
		Button button = Engine.Live<Button>().FirstOrDefault(b => b.gameObject.name == name);
		if (button == null) {
			Console.WriteLine("no active UI button " + name);
			return;
		}
		button.onClick.Invoke();
	}

	// An active object of that name if there is one, else any.
	static GameObject FindObject(string name) {
		GameObject[] all = Engine.Find(name).ToArray();
		// When no object has the name, this returns null.
		return all.FirstOrDefault(go => go.activeInHierarchy) ?? all.FirstOrDefault();
	}

	static string Vec(Vector3 v) {
		// Adding 0f turns -0 into +0, so a zero component prints as "0.00" and never as "-0.00".
		return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", v.x + 0f, v.y + 0f, v.z + 0f);
	}

	static void Show(string name) {
		GameObject[] all = Engine.Find(name).ToArray();
		// No return is needed here, because the loop below does nothing for an empty array.
		if (all.Length == 0) {
			Console.WriteLine("no object " + name);
		}
		foreach (GameObject go in all) {
			Transform t = go.transform;
			Console.WriteLine(string.Format("{0}: {1}, position {2}, rotation {3}, components [{4}]", go.name,
				go.activeInHierarchy ? "active" : "inactive", Vec(t.position), Vec(t.rotation.eulerAngles),
				string.Join(", ", go.GetComponents<Component>().Select(Describe))));
		}
	}

	// The type name, with the state worth seeing for a few kinds.
	static string Describe(Component c) {
		string name = c.GetType().Name;
		// A Renderer shows its material only when it has one, and an AudioSource shows its clip
		// only while playing.
		if (c is Renderer r && r.material != null) {
			return name + "(" + r.material.name + ")";
		}
		if (c is TextMesh t) {
			return name + "(\"" + t.text + "\")";
		}
		if (c is Checkbox box) {
			return name + (box.Checked ? "(checked)" : "(unchecked)");
		}
		if (c is RawTiledImage img && img.LastVertices != null) {
			return name + "(" + string.Join(" ", img.LastVertices.Select(v => Vec(v.position) + "uv" + Vec(v.uv0))) + ")";
		}
		if (c is AudioSource a && a.isPlaying) {
			return name + "(playing " + a.clip.name + ")";
		}
		return name;
	}

	static void PrintScreen() {
		// The output order is: GUI records from the last frame, every live TextMesh, enabled uGUI
		// Texts, the open native dialog if any, and live buttons.
		Console.WriteLine("-- screen (frame " + Engine.FrameCount + ")");
		foreach (GuiRecord r in GUI.LastFrame) {
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} [{1:0},{2:0} {3:0}x{4:0}] \"{5}\" {6}",
				r.Kind, r.Rect.x, r.Rect.y, r.Rect.width, r.Rect.height, r.Text, r.Style));
		}
		foreach (TextMesh t in Engine.Live<TextMesh>()) {
			Console.WriteLine(string.Format("TextMesh {0}: \"{1}\"", t.gameObject.name, t.text));
		}
		foreach (Text t in Engine.Live<Text>().Where(t => t.enabled)) {
			Console.WriteLine(string.Format("Text {0}: \"{1}\"", t.gameObject.name, t.text));
		}
		if (NativeDialogs.Open != null) {
			Console.WriteLine("Dialog " + NativeDialogs.Open);
		}
		foreach (Button b in Engine.Live<Button>()) {
			Console.WriteLine("UI Button " + b.gameObject.name);
		}
		Console.WriteLine("--");
	}
}
