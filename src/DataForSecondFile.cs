/*
 * Stores light map and light data read from a BinaryReader, and rebuilds a live copy of a template
 * object. MakeClone destroys any previous copy and instantiates prefabLikeGameObject at this
 * object's local pose under the same parent. It then carries over sliced meshes, nine-slice
 * transforms, stored child transforms and a door-frame parent from this object's components. The
 * Read methods must run before the matching Apply methods, which pair stored entries with
 * renderers and lights by order and count, and both Apply methods need MakeClone to have set
 * actualGameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Brateza.Extension.Unity;

public class DataForSecondFile : MonoBehaviour {
	/// <summary>
	/// The template that MakeClone instantiates; actualGameObject holds the current copy.
	/// </summary>
	public GameObject prefabLikeGameObject;
	public GameObject actualGameObject;
	
	public int lightmapLen;
	/// <summary>
	/// Parallel with lightmapTilingOffset, with entry i going to the i-th renderer found under the
	/// mesh child.
	/// </summary>
	public int[] lightmapIndex;
	public Vector4[] lightmapTilingOffset;
	
	public int lightLen;
	public float[] lightIntensity;
	public float[] lightRange;
	
	public string brand;
	public string type;
	public string prefabName;

	/// <summary>
	/// Stream layout: an Int32 count, then for each entry an Int32 index followed by a Vector4 read
	/// through MyIO.importVector4, so a count of 2 reads two such pairs. A negative count makes the
	/// array allocation throw.
	/// </summary>
	public void ReadLightmapData(BinaryReader reader){
		lightmapLen = reader.ReadInt32();
		lightmapIndex = new int[lightmapLen];
		lightmapTilingOffset = new Vector4[lightmapLen];
		for(int i = 0; i < lightmapLen; i++){
			lightmapIndex[i] = reader.ReadInt32();
			lightmapTilingOffset[i] = MyIO.importVector4(reader);
		}
	}
	
	public void ReadLightIntensity(BinaryReader reader){
		// Stream layout: an Int32 count, then two floats per light, intensity first and range
		// second.
		lightLen = reader.ReadInt32();
		lightIntensity = new float[lightLen];
		lightRange = new float[lightLen];
		for(int i = 0; i < lightLen; ++i){
			lightIntensity[i] = reader.ReadSingle();
			lightRange[i] = reader.ReadSingle();
		}
	}

	public void MakeClone () {
		if(actualGameObject != null){
			// Destroy only removes the object later in the frame, so outside the Windows editor
			// the old copy may still exist briefly beside the new one.
			if(Application.platform == RuntimePlatform.WindowsEditor){
				DestroyImmediate(actualGameObject);
			}
			else{
				Destroy(actualGameObject);
			}
		}
		
		if(prefabLikeGameObject == null){
			Assert.die(false, "prefabLikeGameObject is null: " + brand + "/" + type + "/" + prefabName);
		}
		
		actualGameObject = Instantiate(prefabLikeGameObject) as GameObject;
		// Copies the template's name, so the copy lacks the "(Clone)" suffix that Instantiate
		// adds.
		actualGameObject.name = prefabLikeGameObject.name;
		
		Transform actualTransform = actualGameObject.transform;
		Transform selfTransform = transform;
		// The parent is set first so the local values below are taken in that parent's space,
		// putting the copy in this object's place.
		actualTransform.parent = selfTransform.parent;
		actualTransform.localPosition = selfTransform.localPosition;
		actualTransform.localRotation = selfTransform.localRotation;
		actualTransform.localScale = selfTransform.localScale;
		actualGameObject.SetActive(gameObject.activeSelf);

		ExportData exportData = GetComponent<ExportData>();
		if(exportData != null && exportData.slicedMesh != null){
			// Runs only when slicedMesh is set; SwitchMesh then hands slicedMesh[i] to the i-th
			// MeshFilter.
			ExportData copy = actualGameObject.AddComponent<ExportData>();
			copy.copyFrom(exportData);
			
			SwitchMesh(actualGameObject, exportData.slicedMesh);
		}
		
		NineSliceExportNode nineSliceExportNode = GetComponent<NineSliceExportNode>();
		if(nineSliceExportNode != null && nineSliceExportNode.infoDict != null){
			// The added component receives no data; infoDict is only applied to the children
			// below.
			actualGameObject.AddComponent<NineSliceExportNode>();
			SwitchTransformAndMesh(actualGameObject, nineSliceExportNode.infoDict);	
		}
		
		FurnitureChangeNode furnitureChangeNode = GetComponent<FurnitureChangeNode>();
		if(furnitureChangeNode != null 
		   && furnitureChangeNode.localPosition != null
		   && furnitureChangeNode.localRotation != null
		   && furnitureChangeNode.localScale != null){
			actualGameObject.AddComponent<FurnitureChangeNode>();
			// Includes inactive objects and the root itself, matched to the stored arrays by
			// position. Only the localPosition length is checked, so localRotation and localScale
			// must be at least as long.
			Transform[] transformArray = actualGameObject.GetComponentsInChildren<Transform>(true);
			Vector3[] localPosition = furnitureChangeNode.localPosition;
			Quaternion[] localRotation = furnitureChangeNode.localRotation;
			Vector3[] localScale = furnitureChangeNode.localScale;
			
			if(transformArray.Length != localPosition.Length){
				// On a count mismatch, nothing is changed; the mismatch is only logged.
				Debug.LogError(name + " Transform count conflict in FurnitureChange! source count : " + transformArray.Length + " change count : " + localPosition.Length);
			}
			else{
				int transformArrayLen = transformArray.Length;
				for(int i = 0; i < transformArrayLen; i++){
					Transform t = transformArray[i];
					t.localPosition = localPosition[i];
					t.localRotation = localRotation[i];
					t.localScale = localScale[i];
				}
			}

		}

		DoorToFrameNode doorNode = GetComponent<DoorToFrameNode>();
        if (doorNode != null)
        {
            var doorFramePath = doorNode.DoorFramePath;
            var doorToFrameNode = actualGameObject.AddComponent<DoorToFrameNode>();

            doorToFrameNode.DoorFramePath = doorFramePath;
            // GameObject.Find returns only active objects; if the frame or its collider child is
            // not found, the copy stays under this object's parent.
            var loaderFurnitureNode = GameObject.Find(doorFramePath);
            if (loaderFurnitureNode != null)
            {
                var colliderFurnitureNode = loaderFurnitureNode.transform.Find(InteConstants.FURNITURE_COLLIDER);
                if (colliderFurnitureNode != null)
                {
                    // Assigning parent this way keeps the copy's world pose, so its local values
                    // change to match the new parent.
                    actualGameObject.transform.parent = colliderFurnitureNode;
                }
            }

        }
        
		CubeMapNode.GrabCubeMapNodes(actualGameObject, SceneMeshLoaderBase.cubemapGOList);
	}
	
	void SwitchTransformAndMesh(GameObject go, System.Collections.Generic.Dictionary<string, NineSliceInfo> infoDict){
		// Without includeInactive, inactive children are skipped. Children are matched by name, so
		// same-named children all get the same info.
		Transform[] tArray = go.GetComponentsInChildren<Transform>();
		int tArrayLen = tArray.Length;
		for(int i = 0; i < tArrayLen; i ++){
			Transform t = tArray[i];
			string n = t.name;
			if(infoDict == null || false == infoDict.ContainsKey(n)){
				continue;
			}
			NineSliceInfo info = infoDict[n];
			t.localPosition = info.localPosition;
			t.localRotation = info.localRotation;
			t.localScale =	info.localScale;
			
			MeshFilter mf = t.GetComponent<MeshFilter>();
			Mesh m = info.mesh;
			// The collider is switched only together with the MeshFilter, and to the same mesh.
			if(mf != null && m != null){
				mf.sharedMesh = m;
				MeshCollider mc = t.GetComponent<MeshCollider>();
				if(mc != null){
					mc.sharedMesh = m;
				}
			}
		}
	}
	
	void SwitchMesh(GameObject go, Mesh[] meshArray){
		// Meshes are matched to active MeshFilters by position, so meshArray needs at least as
		// many entries as there are filters.
		MeshFilter[] meshFilterArray = go.GetComponentsInChildren<MeshFilter>();
		int mfLen = meshFilterArray.Length;
		for(int i = 0; i < mfLen; i++){
			MeshFilter mf = meshFilterArray[i];
			Mesh m = meshArray[i];
			mf.mesh = m;
			MeshCollider mc = mf.GetComponent<MeshCollider>();
			if(mc != null){
				mc.sharedMesh = m;
			}
		}
	}

	 #region  光照贴图 和光照
    /// <summary>
    /// 光照贴图
    /// </summary>
	public void ApplyLightmapDataToActualOne(){
		Assert.die(actualGameObject != null, null);
        // Renderers are paired with stored entries by order, so this hierarchy must yield them in
        // the same order as the stored arrays.
        Transform meshTrans = actualGameObject.transform.FindChild(InteConstants.REL_FURNITURE_MESH);
        Renderer[] renderList = meshTrans.GetComponentsInChildren<Renderer>();

        // Fallback: collects the renderer of every transform that GetAllChild returns.
        if (renderList.Length == 0) {

            Debug.LogError("GetComponentsInChildren is emtpy:" + actualGameObject.name);
            Transform[] allTransformList = meshTrans.GetAllChild();
            List<Renderer> renderers = new List<Renderer>();
            for (int i = 0; i < allTransformList.Length; i++)
            {
                if (null != allTransformList[i].renderer)
                {
                    renderers.Add(allTransformList[i].renderer);
                }
            }
            renderList = renderers.ToArray();

            Debug.LogError("get renderer return " + renderers.Count + " renderer . :" + actualGameObject.name);
        }

        int renderCount = renderList.Length;
        // All or nothing: with 3 renderers and lightmapLen 3, renderer i gets entry i; any count
        // mismatch applies nothing and is only logged.
        if (renderCount == lightmapLen) {
            for (int i = 0; i < renderCount; ++i) {
                Renderer r = renderList[i];
                r.lightmapIndex = lightmapIndex[i];
                r.lightmapTilingOffset = lightmapTilingOffset[i];
            }
        } else {

            Debug.LogError(string.Format("Light map length is different from the number of renderer: {0}/{1}/{2}", brand, type, prefabName));
        }
    }

    /// <summary>
    /// 光照 
    /// </summary>
    public void ApplyLightIntensityToActualOne() {
        Assert.die(actualGameObject != null, null);
        Transform actualLightNodeTransform = actualGameObject.transform.Find(InteConstants.REL_FURNITURE_LIGHT);
        // With no light child there is nothing to apply, and no error is logged.
        if (actualLightNodeTransform == null) {
            return;
        }
        Light[] lightList = actualLightNodeTransform.GetComponentsInChildren<Light>();
        int actualLightCount = lightList.Length;
        // Same all-or-nothing rule as the light map: the counts must match exactly.
        if (actualLightCount == lightLen) {
            for (int i = 0; i < actualLightCount; ++i) {
                Light light = lightList[i];
                light.intensity = lightIntensity[i];
                light.range = lightRange[i];
            }
        } else {
            Debug.LogError(string.Format("Light length is different from the number of renderer: {0}/{1}/{2}", brand, type, prefabName));
        }
    }
    #endregion 

}
