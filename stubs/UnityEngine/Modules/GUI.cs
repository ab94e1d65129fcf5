// Stands in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIStyleState, GUISkin, GUIContent, Font,
// TextAnchor, FontStyle): nothing is drawn; each call of a frame is recorded for the host, and a Button
// returns true in the frame of a mouse-up inside its rect.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class Font : Object {}

	public class GUIContent {
		public string text;

		public GUIContent() {}

		public GUIContent(string text) {
			this.text = text;
		}
	}

	[Serializable]
	public class GUIStyleState {
		public Color textColor;
	}

	[Serializable]
	public class GUIStyle {
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public TextAnchor alignment;
		public Vector2 contentOffset;
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;

		// Approximation: every character is half the font size wide (Unity's default size is 13).
		public Vector2 CalcSize(GUIContent content) {
			float size = fontSize > 0 ? fontSize : 13;
			return new Vector2((content.text ?? "").Length * size * 0.5f, size);
		}
	}

	public class GUISkin {
		public GUIStyle button = new GUIStyle { name = "button" };
		public GUIStyle label = new GUIStyle { name = "label" };
	}

	// One recorded GUI call: Kind is "Label", "Button" or "Texture"; Rect in GUI coordinates (origin top-left);
	// Text is the label/button text or the texture's name; Style the style's name.
	public struct GuiRecord {
		public string Kind;
		public Rect Rect;
		public string Text;
		public string Style;
	}

	public static class GUI {
		public static Color color = Color.white;
		public static int depth;
		public static GUISkin skin = new GUISkin();

		private static List<GuiRecord> msCurrent = new List<GuiRecord>();

		public static IReadOnlyList<GuiRecord> LastFrame { get; private set; } = new List<GuiRecord>();

		internal static void BeginFrame() {
			msCurrent = new List<GuiRecord>();
		}

		internal static void EndFrame() {
			LastFrame = msCurrent;
		}

		private static void Add(string kind, Rect position, string text, GUIStyle style) {
			msCurrent.Add(new GuiRecord { Kind = kind, Rect = position, Text = text, Style = style != null ? style.name : null });
		}

		public static bool Button(Rect position, string text, GUIStyle style) {
			Add("Button", position, text, style);
			if (!Input.GetMouseButtonUp(0)) {
				return false;
			}
			Vector3 m = Input.mousePosition;
			return position.Contains(new Vector2(m.x, Screen.height - m.y));
		}

		public static bool Button(Rect position, string text) {
			return Button(position, text, skin.button);
		}

		public static void Label(Rect position, string text, GUIStyle style) {
			Add("Label", position, text, style);
		}

		public static void Label(Rect position, string text) {
			Label(position, text, skin.label);
		}

		public static void DrawTexture(Rect position, Texture image) {
			Add("Texture", position, image != null ? image.name : null, null);
		}
	}
}
