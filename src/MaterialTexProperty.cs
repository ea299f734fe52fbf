/*
 * Holds one material's texture slots as three parallel arrays indexed alike: property name,
 * texture path and loaded texture. setProperty pushes every slot's texture into the material and
 * Reset clears them; both need mat assigned first and loop up to waitToLoadTextureCnt, which the
 * constructor sets to the array length.
 */
using UnityEngine;

public class MaterialTexProperty {

	public Material mat = null;
	public string[] propName = null;
	public string[] texPath = null;
	public Texture[] actualTexture = null;
	public int waitToLoadTextureCnt = 0;
	public int loadedTextureCnt = 0;
	public bool isRealtimeCubeMap = false;

	public MaterialTexProperty(int texCount) {
		propName = new string[texCount];
		texPath = new string[texCount];
		actualTexture = new Texture[texCount];
		waitToLoadTextureCnt = texCount;
		loadedTextureCnt = 0;
	}

	public void setProperty () {
		for (int i=0 ; i<waitToLoadTextureCnt ; i++) {
			string prop = propName[i];
			mat.SetTexture(prop, actualTexture[i]);
		}
	}

	public void Reset () {
		loadedTextureCnt = 0;
		for (int i=0 ; i<waitToLoadTextureCnt ; i++) {
			string prop = propName[i];
			actualTexture[i] = null;
			mat.SetTexture(prop, null);
		}
	}
}
