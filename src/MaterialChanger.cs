/*
 * Swaps this object's renderer material among inspector-filled lists, by name, at random or by
 * stepping. materialNames and materials are matched by index, and every change goes through
 * MaterialIndex.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialChanger : MonoBehaviour {
	public List<string> materialNames = new List<string>();
	public List<Material> materials = new List<Material>();
	private int mCurMaterial;

	public int MaterialIndex {
		get {
			return mCurMaterial;
		}
		// An out-of-range index sets the selection to -1 and leaves the renderer's current
		// material unchanged.
		set {
			if (value >= 0 && value < materials.Count) {
				mCurMaterial = value;
				gameObject.renderer.material = materials[value];
			} else {
				mCurMaterial = -1;
			}
		}
	}

	public string MaterialName {
		get {
			if (mCurMaterial < 0 || mCurMaterial >= materialNames.Count) {
				return null;
			}
			return materialNames[ mCurMaterial ];
		}
	}
	
	public void ChangeMaterial(string name) {
		if (gameObject.renderer == null) {
			return;
		}
		int i = materialNames.IndexOf(name);
		if (i != -1) {
			MaterialIndex = i;
		}
	}

	public void RandomizeMaterial() {
		if (gameObject.renderer == null || materials.Count == 0) {
			return;
		}
		MaterialIndex = Random.Range(0, materials.Count);
	}

	public void StepMaterial(int rel) {
		int numMat = materials.Count;
		if (numMat == 0) {
			return;
		}

		// Wraps in both directions: with 3 materials, index 0 and rel -1 gives (-1 % 3 + 3) % 3 =
		// 2.
		MaterialIndex = ((mCurMaterial + rel) % numMat + numMat) % numMat;
	}
}
