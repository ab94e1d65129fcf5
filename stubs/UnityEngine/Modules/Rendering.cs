// Stands in for Unity's rendering types (Renderer, MeshRenderer, Material, Texture, Texture2D, TextMesh):
// they hold the values the game sets; nothing is drawn.
namespace UnityEngine {

	public class Material : Object {
		public Color color = Color.white;

		public Material() {}

		public Material(Material source) {
			name = source.name;
			color = source.color;
		}

		public void SetColor(string propertyName, Color value) {
			if (propertyName == "_Color") {
				color = value;
			}
		}
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material material;
	}

	public class MeshRenderer : Renderer {}

	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}

		// No pixels are kept: nothing reads them back.
		public void SetPixel(int x, int y, Color color) {}
		public void Apply() {}
	}

	public class TextMesh : Component {
		public string text;
	}
}
