// Stands in for Unity UI (uGUI 4.6-5.1: Graphic, MaskableGraphic, RawImage, Text, Button) and the engine
// types it rests on (RectTransform, CanvasGroup, UIVertex): nothing is drawn; a graphic whose vertices are
// dirty gets OnFillVBO once per frame and keeps the vertices.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public struct UIVertex {
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;

		public static UIVertex simpleVert = new UIVertex { color = Color.white };
	}

	public class CanvasGroup : Component {
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}

	public class RectTransform : Transform {
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		// Size is sizeDelta plus the anchors' share of the parent rect; origin at the pivot.
		public Rect rect {
			get {
				Vector2 size = sizeDelta;
				Transform parent = gameObject.transform.parent;
				RectTransform pr = parent != null ? parent.GetComponent<RectTransform>() : null;
				if (pr != null) {
					Rect r = pr.rect;
					size = new Vector2(size.x + r.width * (anchorMax.x - anchorMin.x), size.y + r.height * (anchorMax.y - anchorMin.y));
				}
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
	}
}

namespace UnityEngine.UI {

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : MonoBehaviour {
		protected static Texture2D s_WhiteTexture = new Texture2D(4, 4) { name = "UnityWhite" };

		[SerializeField]
		private Color mColor = Color.white;
		private bool mVerticesDirty = true;

		public List<UIVertex> LastVertices { get; private set; }

		public Color color {
			get { return mColor; }
			set { mColor = value; SetVerticesDirty(); }
		}

		public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

		public virtual Texture mainTexture { get { return s_WhiteTexture; } }

		public virtual void SetVerticesDirty() {
			mVerticesDirty = true;
		}

		public virtual void SetMaterialDirty() {}

		public virtual void SetNativeSize() {}

		public Rect GetPixelAdjustedRect() {
			return rectTransform.rect;
		}

		protected virtual void OnEnable() {
			SetVerticesDirty();
		}

		// Unity's default: one quad over the rect in the graphic's color.
		protected virtual void OnFillVBO(List<UIVertex> vbo) {
			Rect r = GetPixelAdjustedRect();
			UIVertex vert = UIVertex.simpleVert;
			vert.color = color;
			vert.position = new Vector2(r.xMin, r.yMin); vert.uv0 = new Vector2(0f, 0f); vbo.Add(vert);
			vert.position = new Vector2(r.xMin, r.yMax); vert.uv0 = new Vector2(0f, 1f); vbo.Add(vert);
			vert.position = new Vector2(r.xMax, r.yMax); vert.uv0 = new Vector2(1f, 1f); vbo.Add(vert);
			vert.position = new Vector2(r.xMax, r.yMin); vert.uv0 = new Vector2(1f, 0f); vbo.Add(vert);
		}

		internal static void RebuildAll() {
			foreach (Graphic g in Engine.Live<Graphic>()) {
				if (g.enabled && g.mVerticesDirty) {
					g.mVerticesDirty = false;
					List<UIVertex> vbo = new List<UIVertex>();
					g.OnFillVBO(vbo);
					g.LastVertices = vbo;
				}
			}
		}
	}

	public abstract class MaskableGraphic : Graphic {}

	public class RawImage : MaskableGraphic {
		[SerializeField]
		private Texture mTexture;

		public Rect uvRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture {
			get { return mTexture; }
			set { mTexture = value; SetVerticesDirty(); }
		}

		public override Texture mainTexture { get { return mTexture == null ? s_WhiteTexture : mTexture; } }
	}

	public class Text : MaskableGraphic {
		[SerializeField]
		private string mText = "";

		public virtual string text {
			get { return mText; }
			set { mText = value; SetVerticesDirty(); }
		}
	}

	// Only the host wires a uGUI OnClick target here and invokes it for a tap.
	public class Button : Component {
		public class ButtonClickedEvent {
			private List<Action> mCalls = new List<Action>();

			public void AddListener(Action call) {
				mCalls.Add(call);
			}

			public void Invoke() {
				foreach (Action call in mCalls.ToArray()) {
					call();
				}
			}
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}
}
