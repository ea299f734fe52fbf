/*
 * Swaps a placeholder object for a furniture model downloaded at runtime. Start hides the
 * placeholder's children and runs loadU3dModel. That coroutine fetches an asset bundle and has
 * ProcessLoadedModel instantiate it beside the placeholder. It then downloads each facade texture
 * that ProcessLoadedModel collected into textureUrl_facadeMaterials and applies it.
 * loadSingleModel is another path: it imports a model from a downloaded bundle and, optionally, a
 * second zip archive through Tools_ModelImporter, and both coroutines end the same way: the
 * component removes itself and the placeholder is restored, destroyed or deactivated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FurnitureReplacer : MonoBehaviour
{
	private const int SLOW_LOAD_TIME = 3;
	[HideInInspector]
	public Brateza.Melmelio.Model.FurnitureData furnitureData;
	public Transform loadingParent;
	public Camera mainCam;
	public bool syncPosition = true;
	public bool keepInScreenCentre;
	public bool needPushAway;
	public bool destroyReplaced;
	/// <summary>
	/// When true, loadSingleModel downloads and imports the .zip archive after the bundle.
	/// </summary>
	public bool needLoadNormalTexture = true;
	private bool needUpdateCubemap = true;
	[HideInInspector]
	public event EventHandler AfterFileLoad;

	private RunTimePreference db;
	private HashSet<string> pendingToLoadTexture;
	private Dictionary<string, List<MaterialTexProperty>> allMaterialTexProperty;
	private HashSet<Material> materialWithErrorShader;
	private Dictionary<Material, List<Renderer>> useAfterTextureLoaded;
	private Dictionary<int, Mesh> furnitureMeshes;
	private List<GameObject> furnitureGameObjects;
	private Transform myTransform;
	/// <summary>
	/// Maps each texture URL to the facade materials that use it; ParseFacadeInfo fills it inside
	/// ProcessLoadedModel and loadU3dModel then downloads each key once.
	/// </summary>
	private Dictionary<string, List<FacadeMaterial>> textureUrl_facadeMaterials;
	public bool UpdateCubemap
	{
		get
		{
			return needUpdateCubemap;
		}
		set
		{
			needUpdateCubemap = value;
		}
	}

	public System.Action onBeginImportSecond;
	public System.Action onEndImportSecond;

	private void resetAll()
	{
		pendingToLoadTexture = new HashSet<string>();
		allMaterialTexProperty = new Dictionary<string, List<MaterialTexProperty>>();
		materialWithErrorShader = new HashSet<Material>();
		useAfterTextureLoaded = new Dictionary<Material, List<Renderer>>();
		furnitureMeshes = new Dictionary<int, Mesh>();
		furnitureGameObjects = new List<GameObject>();
	}

	private void Start()
	{
		db = RunTimePreference.Instance;
		myTransform = transform;
		textureUrl_facadeMaterials = new Dictionary<string, List<FacadeMaterial>>();
		// Children stay hidden while loading; every ending branch shows them again except the one
		// that destroys the placeholder.
		UIHelper.ActiveChildren(myTransform, false);
		StartCoroutine(loadU3dModel());
	}

	/// <summary>
	/// This method is to load prefab by asset bundle.
	/// </summary>
	public IEnumerator loadU3dModel()
	{
		// Stays true only when the bundle download fails, and then selects the branch that
		// restores the placeholder instead of replacing it.
		bool updateCubemap = true;
		string brand = furnitureData.brand;
		string type = furnitureData.type;
		string prefabName = furnitureData.prefabName;
		using (WWW www = Loader.LoadAssetBundle(db.furnitureBasePath, brand, prefabName, ".bundle", "?v" + furnitureData.Version))
		{
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				updateCubemap = false;
				Transform newObject = ProcessLoadedModel(www, brand, type, prefabName, db.furnitureBasePath);
				// Unity's overloaded null check is true here once the placeholder has been
				// destroyed during the download, so the new model is discarded.
				if (myTransform == null)
				{
					if (newObject != null)
					{
						Destroy(newObject.gameObject);
					}

					yield break;
				}

				if (textureUrl_facadeMaterials != null)
				{
					// Keys are copied into an array so the loop does not enumerate the dictionary
					// across the yields below.
					string[] textureUrls = new string[textureUrl_facadeMaterials.Count];
					textureUrl_facadeMaterials.Keys.CopyTo(textureUrls, 0);
					foreach (string textureUrl in textureUrls)
					{
						using (WWW textureWww = new WWW(textureUrl))
						{
							yield return textureWww;

							if (string.IsNullOrEmpty(textureWww.error))
							{
								Texture2D texture = SceneMeshLoaderBase.ProcessU3DTexture(textureWww);
								List<FacadeMaterial> facadeMaterials = textureUrl_facadeMaterials[textureWww.url];
								foreach (FacadeMaterial facadeMaterial in facadeMaterials)
								{
									facadeMaterial.SetTexture(texture);
								}
							}
						}
					}
				}
				// On success the sender is the new model's Transform, while the failure branch
				// below sends this component, so handlers can tell the two cases apart.
				if (AfterFileLoad != null)
					AfterFileLoad(newObject, EventArgs.Empty);
			}

			// Destroy takes effect only at the end of the frame, so the lines below still run.
			Destroy(this);
			if (updateCubemap)
			{
				if (AfterFileLoad != null)
					AfterFileLoad(this, EventArgs.Empty);
				UIHelper.ActiveChildren(myTransform, true);
			}
			else if (destroyReplaced)
			{
				Destroy(gameObject);
			}
			else
			{
				// The replacement succeeded but the placeholder is kept: the object itself is
				// deactivated while its children are switched back on.
				gameObject.SetActive(false);
				UIHelper.ActiveChildren(myTransform, true);
			}
		}
	}

	/// <summary>
	/// Places the bundle's main asset as a sibling of the placeholder, with its local position and
	/// rotation and unit scale, then tags it with the furniture data and registers its facade
	/// textures. It needs myTransform, set in Start, and a FurnitureFacadeInfo component on the
	/// prefab.
	/// </summary>
	public Transform ProcessLoadedModel(WWW www, string brand, string type, string prefabName, string furnitureFileBase)
	{
		AssetBundle bundle = www.assetBundle;
		GameObject loadedGameObject = bundle.mainAsset as GameObject;
		GameObject goHolder = Instantiate(loadedGameObject) as GameObject;
		goHolder.name = prefabName;
		Transform t = goHolder.transform;
		t.parent = myTransform.parent;
		t.localPosition = myTransform.localPosition;
		t.localRotation = myTransform.localRotation;
		t.localScale = Vector3.one;

		FurnitureFacadeInfo script = goHolder.GetComponent<FurnitureFacadeInfo>();

		string physicalPlatform = string.Empty;
		if (!SceneMeshLoaderBase.isPNGExt)
		{
			physicalPlatform = "/android";
		}

		// For example, base "base/" and brand "B" give "base/B/android/texture" when isPNGExt is
		// false and "base/B/texture" otherwise.
		string textureBasePath = furnitureFileBase + brand + physicalPlatform + "/texture";
		script.ParseFacadeInfo(textureBasePath, brand, textureUrl_facadeMaterials, "?v" + furnitureData.Version, !SceneMeshLoaderBase.isPNGExt);
		FurnitureDataWrapper wrapper = goHolder.AddComponent<FurnitureDataWrapper>();
		wrapper.fData = furnitureData;
		FurnitureMarker marker = goHolder.AddComponent<FurnitureMarker>();
		marker.brand = furnitureData.brand;
		marker.type = furnitureData.type;
		marker.prefabName = furnitureData.prefabName;

		Light[] lights = goHolder.GetComponentsInChildren<Light>();
		foreach (Light l in lights)
		{
			l.enabled = false;
		}

		// Once the copy exists, the bundle's own asset is destroyed (the true flag allows
		// destroying assets) and the bundle is unloaded with false, which keeps instantiated
		// objects; the sweep and GC then free memory.
		DestroyImmediate(loadedGameObject, true);
		bundle.Unload(false);
		Resources.UnloadUnusedAssets();
		GC.Collect();
		return t;
	}

	/// <summary>
	/// This method is to load prefab by file.
	/// </summary>
	public IEnumerator loadSingleModel()
	{
		// Stays true when the download fails or when importFirst throws, because the exception is
		// swallowed before the flag is cleared.
		bool updateCubemap = true;
		string brand = furnitureData.brand;
		string type = furnitureData.type;
		string prefabName = furnitureData.prefabName;

		// For example, base "base/", type "sofa" and brand "B" give "base/sofa/B/".
		string basePath = db.furnitureBasePath + type + "/" + brand + "/";

		string url_bundle = basePath + prefabName + ".bundle" + "?v" + furnitureData.Version;

		using (WWW www = new WWW(url_bundle))
		{
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				using (System.IO.BinaryReader bundleReader = SevenZipHelper.byteArrayToReader(www.bytes))
				{
					Transform newObject = null;
					try
					{
						// The same mesh and object collections are passed again to importSecond,
						// so the second pass builds on this one.
						newObject = Tools_ModelImporter.importFirst(prefabName, bundleReader, furnitureMeshes, furnitureGameObjects, -4097, null);

						updateCubemap = false;

						if (myTransform == null && newObject != null)
						{
							Destroy(newObject.gameObject);
						}
					}
					catch (Exception)
					{
					}
				}
			}

			// Runs even if the bundle pass failed; it only requires the placeholder to still
			// exist.
			if (needLoadNormalTexture && myTransform != null)
			{
				string url_zip = basePath + prefabName + ".zip" + "?v" + furnitureData.Version;

				using (WWW zipWww = new WWW(url_zip))
				{
					yield return zipWww;

					if (string.IsNullOrEmpty(zipWww.error) && myTransform != null)
					{
						using (System.IO.BinaryReader zipReader = SevenZipHelper.byteArrayToReader(zipWww.bytes))
						{
							if (onBeginImportSecond != null)
							{
								onBeginImportSecond();
							}

							try
							{
								Tools_ModelImporter.importSecond(prefabName, zipReader, furnitureMeshes, furnitureGameObjects,
															 basePath + "texture/", pendingToLoadTexture,
															 allMaterialTexProperty, materialWithErrorShader, useAfterTextureLoaded, 0);
							}
							catch (Exception ex)
							{
								// onEndImportSecond runs on both success and failure so it always
								// pairs with onBeginImportSecond; the rethrow then ends the
								// coroutine before the cleanup below.
								if (onEndImportSecond != null)
								{
									onEndImportSecond();
								}

								throw ex;
							}

							if (onEndImportSecond != null)
							{
								onEndImportSecond();
							}
						}
					}
				}
			}

			// Same ending as loadU3dModel: restore on failure, otherwise destroy or deactivate the
			// placeholder.
			Destroy(this);
			if (updateCubemap)
			{
				if (AfterFileLoad != null)
					AfterFileLoad(this, EventArgs.Empty);
				UIHelper.ActiveChildren(myTransform, true);
			}
			else if (destroyReplaced)
			{
				Destroy(gameObject);
			}
			else
			{
				gameObject.SetActive(false);
				UIHelper.ActiveChildren(myTransform, true);
			}
		}
	}
}
