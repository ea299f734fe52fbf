/*
 * Loads a batch of furniture models in three staged passes, each split into a Prepare call that
 * builds one URL per item and a Process call the caller makes for each downloaded result with the
 * same index. The first pass builds each model's hierarchy and meshes. The second reads the second
 * file into those same per-index mesh dictionaries and object lists and gathers the textures to
 * fetch. The texture pass then loads those textures into the gathered materials. The calls must
 * run in that order, since PrepareFurnitureFirstFileLoader allocates the per-index arrays the
 * later passes use.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModelLoaderBase {

	/// <summary>
	/// Relative prefab paths; Initialize asserts this is non-null, and its length later sets the
	/// item count.
	/// </summary>
	string[] furnitureFilePath = null;
	string versionString = "";

	/// <summary>
	/// These four collections are filled by the second-file pass and read by the texture pass.
	/// </summary>
	public HashSet<string> pendingToLoadTexture;
	public Dictionary <string, List<MaterialTexProperty>> allMaterialTexProperty;
	public HashSet<Material> materialWithErrorShader;
	public Dictionary <Material, List<Renderer>> useAfterTextureLoaded;

	public string[] pendingToLoadTextureArray = null;
	public string[] textureLoader = null;

	//iPlan
	public Dictionary<int, Mesh>[] furnitureMeshes = null;
	public List<GameObject>[] furnitureGameObjects = null;
	public int toLoadFurnitureCnt = 0;
	/// <summary>
	/// Keeps the first-file URL per index, while furnitureLoader is replaced with second-file URLs
	/// later.
	/// </summary>
	public string[] loadingPath = null;
	public string[] furnitureLoader = null;
	public GameObject[] LoadedGameObject = null;

	public ModelLoaderBase(string[] furnitureFilePath, string versionString="") {
		this.furnitureFilePath = furnitureFilePath;
		this.versionString = versionString;
		Initialize();
	}

	private void Initialize() {
		Assert.die(furnitureFilePath != null, null);
		pendingToLoadTexture = new HashSet<string>();
		allMaterialTexProperty = new Dictionary <string, List<MaterialTexProperty>>();
		materialWithErrorShader = new HashSet<Material>();
		useAfterTextureLoaded = new Dictionary<Material, List<Renderer>>();
	}
	
	public void PrepareFurnitureFirstFileLoader() {

		toLoadFurnitureCnt = furnitureFilePath.Length;
		furnitureMeshes = new Dictionary<int, Mesh>[toLoadFurnitureCnt];
		furnitureGameObjects = new List<GameObject>[toLoadFurnitureCnt];
		loadingPath = new string[toLoadFurnitureCnt];
		furnitureLoader = new string[toLoadFurnitureCnt];
		LoadedGameObject = new GameObject[toLoadFurnitureCnt];
		for (int i=0 ; i<toLoadFurnitureCnt ; i++) {
			//url若是本地，已经用Uri.EscapeUriSting处理，再拼接字符串后，需要再次处理成合法url格式，不然loader.text=null。
			string url = Tools_Path.getURL(furnitureFilePath[i] + InteConstants.FIRST_FILE_EXT) + versionString;
			loadingPath[i] = url;
			furnitureLoader[i] = url;
			furnitureMeshes[i] = new Dictionary<int, Mesh>();
			furnitureGameObjects[i] = new List<GameObject>();
		}
	}

	public void ProcessFurnitureFirstFile(LoadInfo loadInfo, int i, int lightCullingMask=0) {//lightCullingMask决定零件组中的mesh被哪些点光源照射，默认为几乎所有都照射，具体可见assets/script/utlis/staticclasses/lightingutlis.cs

		// A failed download leaves LoadedGameObject[i] null and skips this item.
		if (loadInfo.hasError)
			return;

		using (System.IO.BinaryReader br = SevenZipHelper.byteArrayToReader(loadInfo.bytes)) {
			Transform firstFileRoot = Tools_ModelImporter.importFirst(loadingPath[i], br, furnitureMeshes[i], furnitureGameObjects[i], lightCullingMask);
			GameObject model = firstFileRoot.gameObject;

			//取得模型的marker
			string prefabRelPath = furnitureFilePath[i];
			string[] parts = SceneMeshLoaderBase.splitPrefabRelPath(prefabRelPath);//都有brand
			// The last three parts become brand, type and prefab name: parts ending in b, c, d
			// give brand b, type c, name d, and fewer than three parts makes the index negative
			// and throws.
			int len = parts.Length;
			FurnitureMarker marker = model.AddComponent<FurnitureMarker>();
			marker.brand = parts[len - 3];
			marker.type = parts[len - 2];
			marker.prefabName = parts[len - 1];

			LoadedGameObject[i] = model;
		}
	}

	public void PrepareFurnitureSecondFileLoader() {
		// Relies on toLoadFurnitureCnt, so PrepareFurnitureFirstFileLoader must have run first.
		furnitureLoader = new string[toLoadFurnitureCnt];
		for (int i=0 ; i<toLoadFurnitureCnt ; i++) {
			//url若是本地，已经用Uri.EscapeUriSting处理，再拼接字符串后，需要再次处理成合法url格式，不然loader.text=null。
			string url = Tools_Path.getURL(furnitureFilePath[i] + InteConstants.SECOND_FILE_EXT) + versionString;
			furnitureLoader[i] = url;
		}
	}

	public void ProcessFurnitureSecondFile(LoadInfo loadInfo, int i) {

		if (loadInfo.hasError)
			return;

		using (System.IO.BinaryReader br = SevenZipHelper.byteArrayToReader(loadInfo.bytes)) {
			string prefabRelPath = furnitureFilePath[i];
			// Goes up two directory levels: for "x/b/c/name" the first call gives "x/b/c" and the
			// second "x/b", so textures are looked up under "x/b/texture/".
			string texturePath = System.IO.Path.GetDirectoryName( System.IO.Path.GetDirectoryName(prefabRelPath) ) + "/texture/";

			// Fills the meshes and objects built for index i by the first pass and adds any
			// textures to fetch to the shared collections.
			Tools_ModelImporter.importSecond(prefabRelPath, br, furnitureMeshes[i], furnitureGameObjects[i], texturePath, pendingToLoadTexture, allMaterialTexProperty, materialWithErrorShader, useAfterTextureLoaded);
		}

	}

	public void PrepareTextureLoader() {
		// Turns the pending set into pendingToLoadTextureArray and textureLoader; the index i
		// passed to ProcessTexture refers to this array.
		SceneMeshLoaderBase.PrepareTextureLoader_static(pendingToLoadTexture, allMaterialTexProperty, materialWithErrorShader, 
											useAfterTextureLoaded, versionString,
											out pendingToLoadTextureArray, out textureLoader);
	}
	
	public void ProcessTexture(LoadInfo loadInfo, int i) {
		string texUrl = pendingToLoadTextureArray[i];
		SceneMeshLoaderBase.textureLoaded_static(loadInfo, texUrl, allMaterialTexProperty, materialWithErrorShader, 
											useAfterTextureLoaded);
	}
}
