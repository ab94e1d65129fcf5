/*
 * A UI graphic that draws one quad whose UVs grow with the rect size, so the texture keeps a
 * constant pixel size scaled by screen DPI against a reference DPI instead of stretching.
 * OnFillVBO recomputes the UV rect on every vertex rebuild, and SetNativeSize reads the rect left
 * by the last rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class RawTiledImage : MaskableGraphic {

	[SerializeField]
	[FormerlySerializedAs("m_Tex")]
	private Texture m_Texture;
	
	public bool scaleWithDpi;

	private Rect m_UVRect = new Rect(0, 0, 1, 1);
	[SerializeField]
	private float m_ReferenceDpi = 163;

	[SerializeField]
	private Vector2 m_UVScale = Vector2.one;

	protected RawTiledImage() {}

	public override Texture mainTexture {
		get {
			return m_Texture == null ? s_WhiteTexture : m_Texture;
		}
	}
	
	public Texture texture {
		get {
			return m_Texture;
		}
		set {
			// Assigning the same texture is ignored, so no needless rebuild is queued.
			if (m_Texture == value) return;
			m_Texture = value;
			SetVerticesDirty();
			SetMaterialDirty();
		}
	}

	public Rect uvRect { get { return m_UVRect; } }

	public float referenceDpi {
		get { return m_ReferenceDpi; }
		set { m_ReferenceDpi = value; SetVerticesDirty(); }
	}

	public Vector2 uvScale {
		get { return m_UVScale; }
		set { m_UVScale = value; SetVerticesDirty(); }

	}

	public override void SetNativeSize() {
		Texture tex = mainTexture;
		if (tex != null) {
			int w = Mathf.RoundToInt(tex.width * this.uvRect.width);
			int h = Mathf.RoundToInt(tex.height * this.uvRect.height);
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(w, h);
		}
	}

	protected override void OnFillVBO(List<UIVertex> vbo) {
		Texture tex = mainTexture;
		if (tex != null) {
			float dpi = Screen.dpi;
			// An unknown DPI (0 or less), or scaling turned off, makes dpi equal referenceDpi,
			// which gives a ratio of 1.
			if (dpi <= 0 || !scaleWithDpi) {
				dpi = referenceDpi;
			}

			Rect adjustedRect = GetPixelAdjustedRect();

			// E.g. a 326x100 rect at 326 dpi with reference 163, uvScale 1 and a 64x64 texture
			// gives 163x50 pixels, so uvSize becomes about 2.55 x 0.78.
			Vector2 uvSize = adjustedRect.size * (referenceDpi / dpi);
			uvSize.Scale(uvScale);
			uvSize.Scale(new Vector2(1f / tex.width, 1f / tex.height));

			m_UVRect = new Rect(0, 0, uvSize.x, uvSize.y);
			
			var corners = Vector4.zero;
			int w = Mathf.RoundToInt(tex.width * this.uvRect.width);
			int h = Mathf.RoundToInt(tex.height * this.uvRect.height);
			// Odd sizes are rounded up to even, so the quad's far corner can fall just short of
			// the rect: w 163 gives 163/164, while h 50 gives 1.
			float evenW = ((w & 1) == 0) ? w : w + 1;
			float evenH = ((h & 1) == 0) ? h : h + 1;
			corners.x = 0;
			corners.y = 0;
			corners.z = w / evenW;
			corners.w = h / evenH;

			// Corners move from 0..1 fractions of the rect to local coordinates around the pivot.
			corners.x -= this.rectTransform.pivot.x;
			corners.y -= this.rectTransform.pivot.y;
			corners.z -= this.rectTransform.pivot.x;
			corners.w -= this.rectTransform.pivot.y;

			corners.x *= rectTransform.rect.width;
			corners.y *= rectTransform.rect.height;
			corners.z *= rectTransform.rect.width;
			corners.w *= rectTransform.rect.height;

			vbo.Clear();

			UIVertex vert = UIVertex.simpleVert;

			// Vertices go bottom-left, top-left, top-right, bottom-right, each with its matching
			// UV corner.
			vert.position = new Vector2(corners.x, corners.y);
			vert.uv0 = new Vector2(m_UVRect.xMin, m_UVRect.yMin);
			vert.color = color;
			vbo.Add(vert);

			vert.position = new Vector2(corners.x, corners.w);
			vert.uv0 = new Vector2(m_UVRect.xMin, m_UVRect.yMax);
			vert.color = color;
			vbo.Add(vert);

			vert.position = new Vector2(corners.z, corners.w);
			vert.uv0 = new Vector2(m_UVRect.xMax, m_UVRect.yMax);
			vert.color = color;
			vbo.Add(vert);

			vert.position = new Vector2(corners.z, corners.y);
			vert.uv0 = new Vector2(m_UVRect.xMax, m_UVRect.yMin);
			vert.color = color;
			vbo.Add(vert);
		}
	}
}
