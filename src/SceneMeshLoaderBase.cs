/*
 * Loads an apartment scene in stages: it builds download URLs for the apartment, arrangement,
 * shader, cubemap, light cookie, lightmap, skybox, furniture, material and texture files, then
 * decodes the bytes that come back. Each Prepare method fills a string array of URLs, and the
 * matching Process method takes the downloaded LoadInfo, plus the same array index i for
 * multi-file stages. The stages depend on one another. The apartment first file attaches
 * ApartmentNode to every scene node, and the arrangement reader needs it. The arrangement file
 * fills the furniture list that sizes every furniture array. The second files and materials queue
 * texture paths that PrepareTextureLoader turns into URLs. ProcessFurnitureFirstFile gives each
 * placeholder its template before ProcessPlaceHolder_n_FinalizeFurniture clones it. Shared
 * collections link materials and renderers to the textures and replacement materials they wait
 * for.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Brateza.Helper;
using Brateza.Web;
using Brateza.Melmelio.Model;
using Brateza.Extension.Unity;

using Color = UnityEngine.Color;
using Texture = UnityEngine.Texture;
using Texture2D = UnityEngine.Texture2D;
using Material = UnityEngine.Material;
using Component = UnityEngine.Component;
using Cubemap = UnityEngine.Cubemap;
using GameObject = UnityEngine.GameObject;
using Transform = UnityEngine.Transform;
using MeshFilter = UnityEngine.MeshFilter;
using Mesh = UnityEngine.Mesh;
using Renderer = UnityEngine.Renderer;
using MeshRenderer = UnityEngine.MeshRenderer;
using Shader = UnityEngine.Shader;
using AssetBundle = UnityEngine.AssetBundle;

/// <summary>
/// Several fields are static (cubemapGOList, apartmentGameObjects, textureResizeRatio, isPNGExt,
/// NeedLoadFakeLight). Constructing a new loader therefore resets or overwrites them for every user
/// of the class, not just this instance.
/// </summary>
public class SceneMeshLoaderBase {
	
	/// <summary>
	/// Called once per finished placeholder in ProcessPlaceHolder_n_FinalizeFurniture with the
	/// cloned object and the placeholder's data, before the FurnitureMarker is added to the clone.
	/// </summary>
	public delegate void ProcessDataForSecondFile(GameObject actualGO, DataForSecondFile data);
	/// <summary>
	/// Called right after ProcessDataForSecondFile for the same clone, so it sees the clone before
	/// its FurnitureMarker and ExportData are attached.
	/// </summary>
	public delegate void PostProcessFurniture(GameObject actualGO);
	
	public static List<GameObject> cubemapGOList ;
	/// <summary>
	/// Chooses how texture bytes are decoded. When true, raw image bytes go through GetTexture, are
	/// resized by textureResizeRatio and compressed. When false, the main asset of an asset bundle
	/// is used.
	/// </summary>
	public static bool isPNGExt = false;
	/// <summary>
	/// When true, the arrangement reader also reads the fake light section after the furniture
	/// groups, but only if the stream still has data.
	/// </summary>
	public static bool NeedLoadFakeLight = false;

	private string arrangeFilePath;
	private string arrangeFileName;
	private string apartmentFilePath;
	private string furnitureFilePath;
	private string addiUnityFilePath;
	private string designFileBase;
	
	private string originalStyle;
	private string textureFileBase;
	private string roomName;

	private string skyBoxFileName;
	private string apartmentVersion;
	private string arrangeVersion;
	private string version;
	private string skyBoxVersion;

	/// <summary>
	/// Texture paths still to download, possibly carrying a "?v" version suffix. Filled by
	/// importMaterial and the second-file or JSON stages, and snapshotted by PrepareTextureLoader.
	/// </summary>
	public HashSet<string> pendingToLoadTexture;
	/// <summary>
	/// Maps a texture path, without query suffix, to every MaterialTexProperty that has a slot
	/// waiting for it. setAndReplaceMaterial uses it to fill slots as textures arrive.
	/// </summary>
	public Dictionary<string, List<MaterialTexProperty>> allMaterialTexProperty;
	/// <summary>
	/// Materials built with a substitute shader. replaceDullMaterial uses it only to log an error
	/// for each renderer that receives such a material.
	/// </summary>
	public HashSet<Material> materialWithErrorShader;
	/// <summary>
	/// Maps each built material to the renderers that get it as sharedMaterial once all its
	/// textures are in. Materials with no textures are assigned during PrepareTextureLoader_static.
	/// </summary>
	public Dictionary<Material, List<Renderer>> useAfterTextureLoaded;
	/// <summary>
	/// Snapshot of pendingToLoadTexture. Index i here matches textureLoader[i] and the i later
	/// passed to ProcessTexture.
	/// </summary>
	private string[] pendingToLoadTextureArray;
	/// <summary>
	/// Texture URLs parallel to pendingToLoadTextureArray. Slots for empty paths and cubemap or
	/// glass flags stay null.
	/// </summary>
	public string[] textureLoader;
	
	/// <summary>
	/// Relative paths of replacement material assets still to download, filled only for entries of
	/// type ChangeType.Material that are not skipped.
	/// </summary>
	public HashSet<string> pendingToLoadMaterial;
	/// <summary>
	/// Maps each replacement material path to the renderers that receive it, ordered through
	/// AddRendererByPriority with priority 2.
	/// </summary>
	public Dictionary<string, List<Renderer>> useForMaterialChange;
	/// <summary>
	/// Snapshot of pendingToLoadMaterial; index i matches changeMaterialLoader[i] and the i given
	/// to ProcessChangeMaterial.
	/// </summary>
	private string[] pendingToLoadMaterialArray;
	public string[] changeMaterialLoader;

	/// <summary>
	/// Renderers grouped by a flat color. Each group gets one dull material of that color in
	/// PrepareChangeMaterialLoader, with no download.
	/// </summary>
	public Dictionary<Color, List<Renderer>> useForColorChange;
	
	/// <summary>
	/// Apartment meshes keyed by int. The first file fills this and the second file reads it, so
	/// both stages must use the same loader instance.
	/// </summary>
	public Dictionary<int, Mesh> apartmentMeshes;
	public static List<GameObject> apartmentGameObjects;
	public string[] apartmentInfoLoader;
	public string[] apartmentLoader;
	/// <summary>
	/// Path given to importFirst. PrepareApartmentFirstFile sets it to the apartment folder;
	/// PrepareApartmentSecondLoader sets it to the full second-file URL.
	/// </summary>
	public string apartmentLoadingPath;
	public string[] arrangeLoader;
	public string[] shaderLoader;
	public string[] cubemapLoader;
	public string[] lightCookieLoader;

	/// <summary>
	/// Furniture arrays are parallel to toLoadFurnitureNames and allocated with toLoadFurnitureCnt
	/// entries in PrepareFurnitureFirstFileLoader. Each later furniture stage uses the same index
	/// i.
	/// </summary>
	public Dictionary<int, Mesh>[] furnitureMeshes;
	public List<GameObject>[] furnitureGameObjects;
    public string[] toLoadFurnitureNames;
    public int toLoadFurnitureCnt = 0;
    /// <summary>
    /// URL of each furniture first file, passed to importFirst as its path.
    /// </summary>
    public string[] loadingPath;
	/// <summary>
	/// Reassigned by every furniture Prepare method, so it only holds the URLs of the most recently
	/// prepared furniture stage.
	/// </summary>
	public string[] furnitureLoader;
	
	public string[] lightmapLoader;

	public string[] skyBoxLoader;
	public Dictionary<string, List<Transform>> prefabRelPath_and_placeHolder;
	/// <summary>
	/// Applied only in PNG mode, to textures decoded by GetTexture; the constructor overwrites it
	/// for all loaders.
	/// </summary>
	private static float textureResizeRatio = 1f;
	/// <summary>
	/// Meshes for sliced furniture, keyed by the cut key that ExportData.AppendWithCutInfo
	/// produces. Filled from the arrangement file and read by importFurniture.
	/// </summary>
	private Dictionary<string, Mesh[]> slicedMeshMap;


	/// <summary>
	/// Furniture path ("brand/type/prefabName") mapped to a version number. Each furniture URL gets
	/// "?v" plus this number; paths without an entry get no suffix.
	/// </summary>
	public Dictionary<string, int> furnitureVersionDict;

	/// <summary>
	/// Arrangement file version, read from its header. Utils.GetVersion combines the three parts so
	/// readers can test against thresholds such as 1.6.0, 1.7.0 and 1.8.0 to decide which optional
	/// fields exist.
	/// </summary>
	public int version_major;
	public int version_minor;
	public int version_build;

	/// <summary>
	/// Version given to requested furniture that the product service did not return, so every
	/// requested path still gets a versioned URL.
	/// </summary>
	private int orphanVersion;
	

	/// <summary>
	/// Every version is stored with a "?v" prefix so it can be appended to a URL as a query. For
	/// example, apartmentVersion "12" becomes "?v12", and the empty default becomes "?v". A
	/// non-null reArrangeVersion replaces arrangeVersion. The constructor also writes static state:
	/// RoomsPossessions.FurnitureFilePath and textureResizeRatio.
	/// </summary>
	public SceneMeshLoaderBase(string arrangeFilePath, string arrangeFileName,
								string apartmentFilePath, string furnitureFilePath,
								string addiUnityFilePath,
								string designFileBase, string originalStyle,
								string reArrangeVersion=null,
								string skyBoxFileName=null, string apartmentVersion = "",
								string arrangeVersion = "" , string version = "",
								 string skyBoxVersion="",string roomName=null,float textureResizeRatio = 1f,int orphanVersion=0){
		this.arrangeFilePath = arrangeFilePath;
		this.arrangeFileName = arrangeFileName;
		this.apartmentFilePath = apartmentFilePath;
		this.furnitureFilePath = furnitureFilePath;
		RoomsPossessions.FurnitureFilePath = furnitureFilePath;

		this.addiUnityFilePath = addiUnityFilePath;
		this.designFileBase = designFileBase;		
		this.originalStyle = originalStyle;
		this.roomName = roomName;
		this.skyBoxFileName = skyBoxFileName;
		this.apartmentVersion = string.Format("?v{0}", apartmentVersion);
		if(reArrangeVersion != null){
			this.arrangeVersion = string.Format("?v{0}", reArrangeVersion);			
		}else{
			this.arrangeVersion = string.Format("?v{0}", arrangeVersion);			
		}
		this.version = string.Format("?v{0}", version);
		this.skyBoxVersion = string.Format("?v{0}", skyBoxVersion);
		this.orphanVersion = orphanVersion;
		SceneMeshLoaderBase.textureResizeRatio = textureResizeRatio;
		
		Initialize();
	}

	public static readonly string QueryInfoSplitter = ";";
	/// <summary>
	/// Stops through Assert.die when a required path is null. It builds the style texture folder as
	/// designFileBase + originalStyle + "texture/" and creates every shared collection empty, so
	/// Initialize must run before any Prepare or Process call.
	/// </summary>
	private void Initialize(){
		Assert.die(arrangeFilePath != null, null);
		Assert.die(arrangeFileName != null, null);
		Assert.die(apartmentFilePath != null, null);
		Assert.die(furnitureFilePath != null, null);
		Assert.die(apartmentVersion != null, null);
		textureFileBase = designFileBase + originalStyle + "texture/";
		
		// The static lists are replaced, not cleared, so code still holding the old list objects
		// no longer sees what this loader adds.
		cubemapGOList = new List<GameObject> ();
		pendingToLoadTexture = new HashSet<string>();
		allMaterialTexProperty = new Dictionary<string, List<MaterialTexProperty>>();
		materialWithErrorShader = new HashSet<Material>();
		useAfterTextureLoaded = new Dictionary<Material, List<Renderer>>();
		
		pendingToLoadMaterial = new HashSet<string>();
		useForMaterialChange = new Dictionary<string, List<Renderer>>();
		useForColorChange = new Dictionary<Color, List<Renderer>>();
		
		apartmentMeshes = new Dictionary<int, Mesh>();
		apartmentGameObjects = new List<GameObject>();
		prefabRelPath_and_placeHolder = new Dictionary<string, List<Transform>>();
		slicedMeshMap = new Dictionary<string, Mesh[]>();
		furnitureVersionDict = new Dictionary<string, int>();
	}

	/// <summary>
	/// Picks the first or second apartment file by extension, converts the path with
	/// Tools_Path.getURL, then appends the version query after conversion.
	/// </summary>
	public string GetApartmentFileURL(bool isFirst){
		if(isFirst)
			return Tools_Path.getURL(apartmentFilePath + InteConstants.EXPORT_ROUGHCAST + InteConstants.FIRST_FILE_EXT) + apartmentVersion;
		else
			return Tools_Path.getURL(apartmentFilePath + InteConstants.EXPORT_ROUGHCAST + InteConstants.SECOND_FILE_EXT) + apartmentVersion;
	}

    public string GetArrangementFileURL(){
		return Tools_Path.getURL(arrangeFilePath + arrangeFileName + InteConstants.ARRANGE_FILE_EXT) + arrangeVersion;
	}
	
	/// <summary>
	/// Returns null when no additional Unity folder was given. PrepareShaderLoader then sets
	/// shaderLoader to null so the stage can be skipped.
	/// </summary>
	public string GetShaderFileURL(){
		if(addiUnityFilePath == null){
			return null;
		}
		string fileName = GetAddiUnityFileUrl(InteConstants.ADDIUNITYFILE_SHADERS);
		return Tools_Path.getURL(fileName) + version;
	}
	
	public string GetCubemapFileURL() {
		if(addiUnityFilePath == null){
			return null;
		}
		string fileName = GetAddiUnityFileUrl(InteConstants.ADDIUNITYFILE_CUBEMAP);
		return Tools_Path.getURL(fileName) + version;
	}
	
	public string GetLightCookieURL() {
		if(addiUnityFilePath == null){
			return null;
		}
		string fileName = GetAddiUnityFileUrl(InteConstants.ADDIUNITYFILE_LIGHTCOOKIES);
		return Tools_Path.getURL(fileName) + version;
	}
	
	/// <summary>
	/// Inserts the platform folder between the base path and the file name: addiUnityFilePath +
	/// PLATFORM + fileName. The cubemap, shader and light cookie URLs all use this.
	/// </summary>
	public string GetAddiUnityFileUrl(string fileName){
		return string.Format("{0}{1}{2}", addiUnityFilePath, InteConstants.PLATFORM, fileName);
	}
	
	public string GetLightMapURL() {
		return Tools_Path.getURL(arrangeFilePath + arrangeFileName + InteConstants.LIGHTMAP_FILE_EXT) + arrangeVersion;
	}
	
	/// <summary>
	/// Returns null when no skybox file was named. PrepareSkyboxLoader still wraps that null in a
	/// one-element array.
	/// </summary>
	public string GetSkyBoxURL() {
		Assert.die(addiUnityFilePath != null, null);
		if(skyBoxFileName == null)
			return null;
		
		return Tools_Path.getURL(addiUnityFilePath + skyBoxFileName) + skyBoxVersion;
	}

	/// <summary>
	/// The info file sits in the arrangement folder under the fixed name "info.json" and uses the
	/// arrangement version.
	/// </summary>
	public void PrepareApartmentInfoFile(){
		string path = arrangeFilePath;
		string fileName = "info.json";
		string versionStr = arrangeVersion;
		string url = Tools_Path.getURL(path + fileName) + versionStr;
			
		apartmentInfoLoader = new [] { url };
	}

	public ApartmentInfo ProcessApartmentInfo(LoadInfo loadInfo){
		// The info file is decoded as UTF-8 JSON and mapped to ApartmentInfo with LitJson.
		string content = System.Text.Encoding.UTF8.GetString(loadInfo.bytes);
		ApartmentInfo apartmentInfo = JsonMapper.ToObject<ApartmentInfo>(content);
		return apartmentInfo;
	}
	
	public void PrepareApartmentFirstFile() {
		string url = GetApartmentFileURL(true);

		apartmentLoadingPath = apartmentFilePath;
		apartmentLoader = new [] { url };
	}
	
	/// <summary>
	/// The reader from SevenZipHelper is handed to importFirst, which builds the apartment
	/// hierarchy and fills apartmentMeshes and apartmentGameObjects. Every transform in the
	/// flattened hierarchy then gets an ApartmentNode. The arrangement reader calls
	/// GetComponent&lt;ApartmentNode&gt;() on nodes it finds and writes changedFlag, so this stage
	/// must come first.
	/// </summary>
	public Transform ProcessApartmentFirstFile(LoadInfo loadInfo, int lightCullingMask = 0) {
		using(var reader = SevenZipHelper.byteArrayToReader(loadInfo.bytes)){
			Transform rootTrans = Tools_ModelImporter.importFirst(apartmentLoadingPath, reader, apartmentMeshes, 
					apartmentGameObjects, lightCullingMask);
			List<Transform> allTransforms = new List<Transform>();
			Tools_Arrangement.flattenHierarchy(null, allTransforms, new Tools_Arrangement_Helper(), rootTrans.gameObject);
			foreach (var child in allTransforms) {
				child.gameObject.AddComponent<ApartmentNode>();
			}
			return rootTrans;
		}
	}

	public void PrepareArrangeLoader() {
		string url = GetArrangementFileURL();
		arrangeLoader = new [] { url };
	}

    public void ProcessArrangeFile(LoadInfo loadInfo){
		ProcessArrangeFile(loadInfo.bytes);
	}

	/// <summary>
	/// Stream order: three version ints, a count of possession paths, then the possessions; a
	/// marker; a sliced-mesh flag and optional sliced meshes; a marker; a second marker string;
	/// then the apartment nodes, furniture and groups. Each Assert.die stops on a marker mismatch,
	/// which shows the stream is out of step.
	/// </summary>
	public void ProcessArrangeFile(byte[] bytes){
		using(var reader = SevenZipHelper.byteArrayToReader(bytes)){

			version_major = reader.ReadInt32();
			version_minor = reader.ReadInt32();
			version_build = reader.ReadInt32();
			
			int furniturePossessions = reader.ReadInt32();
			for(int i = 0 ; i < furniturePossessions ; i ++){
				string possession = reader.ReadString();
				// Each possession path registered here becomes part of the load list that
				// ProcessApartNode_n_AttachVirtualFurniture later reads from RoomsPossessions.
				RoomsPossessions.AddPossessions(possession);
			}

			string marker = reader.ReadString();
			Assert.die(marker == Tools_Arrangement.MarkerString, "Marker not correct");
			bool hasSliceAttr = reader.ReadBoolean();
			if (hasSliceAttr) {
				this.slicedMeshMap = importSlicedMeshes(reader);
			}
			marker = reader.ReadString();
			Assert.die(marker == Tools_Arrangement.MarkerString, "Marker not correct");
			string filename = reader.ReadString();
			Assert.die(filename == Tools_Arrangement.MarkerString, "Marker not correct");
			int trash = 0;
			
			ProcessApartNode_n_AttachVirtualFurniture(reader, ref trash);
		}
	}

	/// <summary>
	/// Reads a count, then a name and a mesh array for each entry. A repeated name overwrites the
	/// earlier entry.
	/// </summary>
	static Dictionary<string, Mesh[]> importSlicedMeshes(BinaryReader reader) {
		var map = new Dictionary<string, Mesh[]>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++) {
			string name = reader.ReadString();
			Mesh[] meshes = importMesh(reader);
			map[name] = meshes;
		}
		return map;
	}

	/// <summary>
	/// Each entry is a name, local position, rotation and scale, plus an optional mesh behind a
	/// boolean. When the flag is false, the NineSliceInfo holds a null mesh. A repeated name
	/// overwrites the earlier entry.
	/// </summary>
	static void importTransformAndMesh(BinaryReader reader, Dictionary<string, NineSliceInfo> infoDict) {
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++) {
			string name = reader.ReadString();
			Vector3 lp = MyIO.importVector3(reader);
			Quaternion lr = MyIO.importQuat(reader);
			Vector3 ls = MyIO.importVector3(reader);
			Mesh mesh = null;
			bool hasMesh = reader.ReadBoolean();
			if (hasMesh) {
				mesh = new Mesh();
				importSingleMesh(reader, mesh);
			}
			NineSliceInfo info = new NineSliceInfo(mesh, lp, lr, ls);
			infoDict[name] = info;
		}
	}

	/// <summary>
	/// A count-prefixed array of meshes, each read by importSingleMesh in order.
	/// </summary>
	static Mesh[] importMesh(BinaryReader reader) {
		int count = reader.ReadInt32();
		Mesh[] meshes = new Mesh[count];
		for (int i = 0; i < count; i++) {
			Mesh mesh = new Mesh();
			importSingleMesh(reader, mesh);
			meshes[i] = mesh;
		}
		return meshes;
	}

	/// <summary>
	/// The field order must match the writer exactly: vertices, triangles, normals, tangents, uv,
	/// uv2. Vertices are set before triangles because Unity rejects triangle indices beyond the
	/// current vertex count.
	/// </summary>
	static void importSingleMesh(BinaryReader reader, Mesh mesh) {
		mesh.vertices = MyIO.importVector3Array(reader, false);
		mesh.triangles = MyIO.importIntArray(reader, false );
		mesh.normals = MyIO.importVector3Array(reader, false );
		mesh.tangents = MyIO.importVector4Array(reader, false );
		mesh.uv = MyIO.importVector2Array(reader, false );
		mesh.uv2 = MyIO.importVector2Array(reader, false );
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Reads the apartment node entries, then loose furniture, then furniture groups, then optional
	/// fake lights. Every field is read even when the named scene object does not exist, so the
	/// stream stays aligned. The version from the header decides which optional fields are present.
	/// </summary>
	private void ProcessApartNode_n_AttachVirtualFurniture(BinaryReader reader, ref int index){
		int version = Utils.GetVersion(version_major, version_minor, version_build);
		bool onlyLoadSpecialRoom = false;
		// The rooms container must exist in the scene. onlyLoadSpecialRoom becomes true only when
		// roomName is set and Transform.Find locates it under that container.
		Transform rooms = GameObject.Find(InteConstants.ROOMS_IN_SCENE).transform;
		if(!string.IsNullOrEmpty(roomName)){
			Transform goTransform = rooms.Find(roomName);
			if(goTransform){
				onlyLoadSpecialRoom = true;
			}
		}
		// Despite its name, true means the current entries belong to a room other than roomName.
		// It is passed as the skip argument, so change materials and textures of other rooms are
		// not queued. It changes only on entries whose object is a direct child of the rooms
		// container; later entries keep the value from the latest such room entry.
		bool isRelevantRoom = false;

		int number = reader.ReadInt32();
		for(int i = 0 ; i < number ; i ++){
			string path = reader.ReadString();

			// A missing object gives null here. The readers below take the null and still consume
			// their bytes.
			GameObject go = GameObject.Find(path);
			if(onlyLoadSpecialRoom && go){
				var parent = go.transform.parent;
				if(parent == rooms){
					if(go.name == roomName){
						isRelevantRoom = false;
					} else {
						isRelevantRoom = true;
					}
				}
			}
			// Decoration markers exist only in files of version 1.6.0 or later. Older files have
			// no flag byte here.
			if(version >= Utils.GetVersion (1,6,0)) {
                bool hasDecoMarker = reader.ReadBoolean();
                if (hasDecoMarker) {
                    importDecoMarker(reader, go);
                }
            }
			// changedFlag is a bit mask. Its set bits tell importApartmentChanged which sections
			// follow, and it is also stored on the node's ApartmentNode.
			int changedFlag = reader.ReadInt32();
			ApartmentNode apartmentNode;
			if(go){
				 apartmentNode = go.GetComponent<ApartmentNode>();
				 apartmentNode.changedFlag = changedFlag;
			}

			if(changedFlag != 0){
				importApartmentChanged(reader, changedFlag, go);
			}

			bool hasRelativeWall = reader.ReadBoolean();
			if(hasRelativeWall){
				importRelativeWall(reader, go, apartmentGameObjects);
			}
			bool hasChangeMaterial = reader.ReadBoolean();
			if(hasChangeMaterial){
				importChangeMaterial(reader, go, isRelevantRoom);
			}

			bool hasMaterial = reader.ReadBoolean();
			if(hasMaterial){
				importMaterial(reader, go, isRelevantRoom);
			}

			// Each wallpaper is read even when the node is missing. importWallPaper then discards
			// the object but still reads its material.
			int wallPaperCnt = reader.ReadInt32();
			for(int j = 0 ; j < wallPaperCnt ; j ++){
				if(go){
					importWallPaper(reader, go.transform, isRelevantRoom);
				}else{
					importWallPaper(reader, null, isRelevantRoom);
				}
			}
		}
		int furnitureCnt = reader.ReadInt32();
		for(int i = 0 ; i < furnitureCnt ; i ++){
			importFurniture(reader, onlyLoadSpecialRoom, version);
		}
		// Each group gets a fresh FurnitureGroup object with a reset transform. Its children are
		// read as ordinary furniture with the group as parent, and importFurniture moves the group
		// under a room's furniture node.
		int groupCnt = reader.ReadInt32();
		for(int i = 0 ; i < groupCnt ; i ++){
			GameObject groupGO = new GameObject(InteConstants.FURNITURE_GROUP);
			groupGO.transform.Reset();
			FurnitureGroup furnitureGroup = groupGO.AddComponent<FurnitureGroup>();
			MyIO.importFurnitureGroup(furnitureGroup, reader);

			int groupChildCnt = reader.ReadInt32();
			for(int j = 0 ; j < groupChildCnt ; j ++){
				importFurniture(reader, onlyLoadSpecialRoom, version, groupGO.transform);
			}
		}

		// The load list is taken only after all furniture is read, because importFurniture adds
		// possessions. toLoadFurnitureCnt sizes every furniture array in the Prepare stages.
		toLoadFurnitureNames = RoomsPossessions.GetAllPossessionList();
        toLoadFurnitureCnt = toLoadFurnitureNames.Length;

		// PeekChar returns -1 at the end of the stream, so files without a fake light section are
		// accepted. Each light is parented under an object found by name, then given its transform
		// and light properties.
		if(NeedLoadFakeLight && reader.PeekChar() != -1){
			int fakeLightCnt = reader.ReadInt32();
			for(int i = 0 ; i < fakeLightCnt ; i ++){
				string name = reader.ReadString();
				string parentName = reader.ReadString();
				GameObject parent = GameObject.Find(parentName);
				GameObject fakeLightGO = new GameObject(name);
				Transform trans = fakeLightGO.transform;
				trans.parent = parent.transform;
				importTransform(reader, trans);

				MyIO.importFullLightsProperty_addMode(fakeLightGO, reader);
				fakeLightGO.AddComponent<FakeLightNode>();
			}
		}
	}

	/// <summary>
	/// The stored global position is offset by the apartment root's position. A ray cast straight
	/// down from one unit above it then picks the room whose "Floor" it hits. For example, a stored
	/// (2,0,3) with the root at (10,0,0) casts from (12,1,3). If no room is found, no placeholder
	/// is made, but all of the furniture's data is still read.
	/// </summary>
	private void importFurniture(BinaryReader reader, bool loadSpecialRoom, int currVersion, Transform parent = null) {
        string prefabRelPath = reader.ReadString();

		bool enable = true;
		// The enabled flag exists only from version 1.7.0 and defaults to true for older files. It
		// is applied last, with SetActive.
		if(currVersion >= Utils.GetVersion(1, 7, 0)){
			enable = reader.ReadBoolean();
		}
		Vector3 globalPosition = MyIO.importVector3(reader);
		Vector3 localPosition = MyIO.importVector3(reader);
		Quaternion localRotation = MyIO.importQuat(reader);
		Vector3 localScale = MyIO.importVector3(reader);
		GameObject rootApartment = GameObject.Find(InteConstants.ROOT_IN_SCENE);
		globalPosition += rootApartment.transform.position;
		Transform curRoom = Brateza.Helper.RoomHelper.DetectRoom(new Ray(globalPosition + Vector3.up, Vector3.down), "Floor", true, true);
		
		
		// A valid path has exactly three parts, for example "b/t/p" becomes ["b","t","p"] for
		// brand, type and prefab name. Any other count logs an error and leaves the marker and
		// data fields unset.
		string[] furnitureInfo = splitPrefabRelPath(prefabRelPath);
		bool hasPartition = true;
		if(furnitureInfo == null || furnitureInfo.Length != 3){
			Debug.LogError(string.Format("{0} not valid.", prefabRelPath));
			hasPartition = false;
		}
		
		GameObject go = null;
		if(curRoom){
			go = new GameObject();
			FurnitureMarker marker = go.AddComponent<FurnitureMarker>();
			if(hasPartition){
				marker.brand = furnitureInfo[0];
				marker.type = furnitureInfo[1];
				marker.prefabName = furnitureInfo[2];
				go.name = marker.prefabName;
			}
			Transform trans = go.transform;
			// For grouped furniture, the child goes under the group, and the group is moved under
			// the furniture node of the child's room. Every child repeats this, so the group ends
			// up in the room of its last child that found a room.
			if(parent){
				trans.parent = parent;
                if (curRoom) {
                    Transform furnitureRoot = curRoom.FindChild(InteConstants.FURNITURES_NODE);
					parent.parent = furnitureRoot;
				}
			} else if(curRoom){
                Transform furnitureRoot = curRoom.FindChild(InteConstants.FURNITURES_NODE);
				trans.parent = furnitureRoot;
			}
			// Local values are applied after parenting, so they are relative to the group or the
			// room's furniture node.
			trans.localPosition = localPosition;
			trans.localRotation = localRotation; 
			trans.localScale = localScale;
		} else {
			Debug.LogError(string.Format("{0} not belong to any room, with global position is ({1}, {2}, {3}).",
					prefabRelPath, globalPosition.x, globalPosition.y, globalPosition.z));
		}
		
		// Export data gives the layout type and optional X and Y cut values. Each cut value is
		// present only when its flag is true.
		bool hasExportData = reader.ReadBoolean();
		if(hasExportData){
			LayoutType layoutType = (LayoutType)reader.ReadInt32();
			bool cutX = reader.ReadBoolean();
			float cutXValue = 0;
			if(cutX){
				cutXValue = reader.ReadSingle();
			}
			bool cutY = reader.ReadBoolean();
			float cutYValue = 0;
			if(cutY){
				cutYValue = reader.ReadSingle();
			}
			if(go){
				ExportData data = go.AddComponent<ExportData>();
				data.type = layoutType;
				data.cutInX = cutX;
				if(data.cutInX){
					data.cutXValue = cutXValue;
				}
				data.cutInY = cutY;
				if(data.cutInY){
					data.cutYValue = cutYValue;
				}
				// The cut key built from the prefab path and cut values must match a key read into
				// slicedMeshMap from the arrangement header. Otherwise an error is logged and
				// slicedMesh stays unset.
				if (data.IsCut ()) {
                    string slicedMeshKey = data.AppendWithCutInfo(prefabRelPath);
                    if (slicedMeshMap.ContainsKey(slicedMeshKey)) {
						data.slicedMesh = slicedMeshMap[slicedMeshKey];
                    } else {
                        Debug.LogError(string.Format("{0} 's {1} sliceMesh not found", prefabRelPath, slicedMeshKey));
                    }
				}
			}

		}

		bool hasNineSliceData = reader.ReadBoolean();
		if(hasNineSliceData) {
			var infoDict = new Dictionary<string, NineSliceInfo>();
			importTransformAndMesh(reader, infoDict);
			if (go) {
				NineSliceExportNode nineSliceNode = go.AddComponent<NineSliceExportNode>();
				nineSliceNode.infoDict = infoDict;
			}
		}

		// Change data is cnt sets of local position, rotation and scale, stored as three parallel
		// arrays on a FurnitureChangeNode.
		bool hasChangeData = reader.ReadBoolean();
		if(hasChangeData){
			int cnt = reader.ReadInt32();
			Vector3[] lps = new Vector3[cnt];
			Quaternion[] lrs = new Quaternion[cnt];
			Vector3[] lss = new Vector3[cnt];

			for(int i = 0 ; i < cnt ; i ++){
				lps[i] = MyIO.importVector3(reader);
				lrs[i] = MyIO.importQuat(reader);
				lss[i] = MyIO.importVector3(reader);
			}

			if(go){
				FurnitureChangeNode fChangeNode = go.AddComponent<FurnitureChangeNode>();
				fChangeNode.localPosition = lps;
				fChangeNode.localRotation = lrs;
				fChangeNode.localScale = lss;
			}
		}
		// The door frame path exists only from version 1.8.0.
		if(currVersion >= Utils.GetVersion(1, 8, 0)){
			bool hasFrameAttr = reader.ReadBoolean();
			if(hasFrameAttr){
				string doorFramePath = reader.ReadString();
				if(go){
					DoorToFrameNode dNode = go.AddComponent<DoorToFrameNode>();
					dNode.DoorFramePath = doorFramePath;
				}
			}
		}

		// DataForSecondFile reads the light intensities from the stream. Without a placeholder,
		// the else branch consumes the same bytes, a count followed by two floats per light, so
		// the stream stays aligned.
		if(go) {
			DataForSecondFile data = go.AddComponent<DataForSecondFile>();
			data.ReadLightIntensity(reader);
			if(hasPartition){
				data.brand = furnitureInfo[0];
				data.type = furnitureInfo[1];
				data.prefabName = furnitureInfo[2];
			}
		} else {
			int lightCnt = reader.ReadInt32();
			for(int i = 0 ; i < lightCnt ; i ++){
				reader.ReadSingle();
				reader.ReadSingle();
			}
		}
		
        // The placeholder is registered under its room and prefab path. ProcessFurnitureFirstFile
        // and the finalize step find it through RoomsPossessions by that path.
        if(go){
			RoomsPossessions.AddPossessions(curRoom, prefabRelPath, go.transform);
			go.SetActive(enable);
        }
    }

	/// <summary>
	/// An unparseable type string logs an error and falls back to FlowPoint, and the name is still
	/// read. An existing DecoMarker is reused with a warning. The three listed types hide the
	/// object's renderer.
	/// </summary>
	private static void importDecoMarker(BinaryReader reader, GameObject go) 
	{
		string decoTypeStr = reader.ReadString();
		DecoType type = DecoType.FlowPoint;
		try{
			type = (DecoType)Enum.Parse(typeof(DecoType), decoTypeStr);
		} catch (Exception e){
			Debug.LogException(e);
			Debug.LogError( string.Format("Cannot convert to DecoType , Type : {0} !", decoTypeStr) );
		}
		
		string decoName =  reader.ReadString(); 
		if(go){
            DecoMarker decoMarker = go.GetComponent<DecoMarker>();
            if (decoMarker==null)
            {
                decoMarker = go.AddComponent<DecoMarker>();
            }else
            {
                Debug.LogWarning(string.Format("DecoMarker exist in {0}.", go.name));
            }      
            decoMarker.DecoType = type;
            decoMarker.DecoName = decoName;
            switch ( type )
            {
                case DecoType.FlowPoint:
                case DecoType.DroplightHeightPt:
                case DecoType.FixedDroplightPt:
                    {
                        Renderer renderer = go.GetComponent<Renderer>();
                        if ( renderer != null)
                        {
                            renderer.enabled = false;
                        }
                    }
                    break;
            }
        }
    }

	/// <summary>
	/// Sections are read in a fixed order, each only when its bit is set: transform, UV, renderer
	/// enabled, collider enabled, light. Transform and UV bytes are consumed even without an
	/// object. When there is no object, the light reader receives a null light.
	/// </summary>
	private static void importApartmentChanged(BinaryReader reader, 
		int changedFlag, GameObject go) {
		bool hasTransformChanged = (changedFlag & ApartmentNode.TransformChangedFlag) != 0;
		if(hasTransformChanged){
			if(go){
				importTransform(reader, go.transform);
			}else{
				importTransform(reader, null);
			}
		}
		bool hasUVChanged = (changedFlag & ApartmentNode.UVChangedFlag) != 0;
		if(hasUVChanged){
			importUV(reader, go);
		}
		bool hasRendererEnableChanged = (changedFlag & ApartmentNode.RendererEnableChangedFlag) != 0;
		if(hasRendererEnableChanged){
			bool enable = reader.ReadBoolean();
			if(go){
				Renderer renderer = go.GetComponent<Renderer>();
				renderer.enabled = enable;
			}

		}
		bool hasColliderEnableChanged = (changedFlag & ApartmentNode.ColliderEnableChangedFlag) != 0;
		if(hasColliderEnableChanged){
			bool enable = reader.ReadBoolean();
			if(go){
				Collider collider = go.GetComponent<Collider>();
				collider.enabled = enable;
			}
		}
		bool hasLightChanged = (changedFlag & ApartmentNode.LightChangedFlag) != 0;
		if(hasLightChanged){
			Light light = null; 
			if(go){
				light = go.GetComponent<Light>();
			}
			MyIO.importSingleLight(light, reader);
		}
	}
	/// <summary>
	/// Always reads position, rotation and scale, but applies them only when a transform is given.
	/// Callers use this to skip data for missing objects.
	/// </summary>
	private static void importTransform(BinaryReader reader, Transform aTrans) {
		Vector3 lp = MyIO.importVector3(reader);
		Quaternion lr = MyIO.importQuat(reader);
		Vector3 ls = MyIO.importVector3(reader);
		
		if(aTrans){
			aTrans.localPosition = lp;
			aTrans.localRotation = lr;
			aTrans.localScale = ls;
		}
	}
	/// <summary>
	/// Translated UVs are written to sharedMesh, so every object sharing that mesh shows the
	/// change.
	/// </summary>
	private static void importUV(BinaryReader reader, GameObject go){
		bool beingTranslated = reader.ReadBoolean ();
		if (beingTranslated) {
			var uvs = MyIO.importVector2Array (reader, false );
			if (go) {
				MeshFilter filter = go.GetComponent<MeshFilter> ();
				if (filter != null) {
					Mesh mesh = filter.sharedMesh;
					mesh.uv = uvs;
				}
			}
		}
	}
	
	/// <summary>
	/// Relative wall paths that match no scene object are dropped. The node is attached only when
	/// the current object exists.
	/// </summary>
	private void importRelativeWall(BinaryReader reader, GameObject currGameObject, List<GameObject> apartmentGameObjects) {
		int count = reader.ReadInt32();
		List<GameObject> relativeWalls = new List<GameObject>();
		for(int i = 0 ; i < count ; i ++){
			string apartmentPath = reader.ReadString();
			GameObject relativeGO = GameObject.Find(apartmentPath);
			if(relativeGO){
				relativeWalls.Add(relativeGO);
			}
		}

		if(currGameObject){
			RelativeWallNode relativeWallNode = currGameObject.AddComponent<RelativeWallNode>();
			relativeWallNode.relativeWalls = relativeWalls;
		}
	}

	/// <summary>
	/// Reads a single material path. Unless skipped, it queues the path and registers the object's
	/// renderer with priority 2. It then always adds a MaterialChangeNode, so currGameObject must
	/// be non-null.
	/// </summary>
	private void importChangeMaterialOldVersion(BinaryReader reader, GameObject currGameObject, bool skip = false) {
		string relativePath = reader.ReadString();
		if(!skip){
			if(! pendingToLoadMaterial.Contains(relativePath)){
				pendingToLoadMaterial.Add(relativePath);
			}
			Renderer apartmentRenderer = currGameObject.GetComponent<Renderer>();
			if(apartmentRenderer == null){
				apartmentRenderer = currGameObject.AddComponent<Renderer>();
			}
			if(!useForMaterialChange.ContainsKey(relativePath)){
				useForMaterialChange[relativePath] = new List<Renderer>();
			}
			List<Renderer> siblingList = useForMaterialChange[relativePath];
			Tools_ModelImporter.AddRendererByPriority(siblingList, apartmentRenderer, 2);
		}
		MaterialChangeNode materialChangeNode = currGameObject.AddComponent<MaterialChangeNode>();
		materialChangeNode.relPath = relativePath;
	}

	/// <summary>
	/// The change type is stored as an enum name. An unknown name logs an error, becomes None, and
	/// reads nothing more. Material reads a path and queues it unless skipped; Color reads a color
	/// and always registers the renderer for a flat color material. The MaterialChangeNode records
	/// whichever value applies.
	/// </summary>
	private void importChangeMaterial(BinaryReader reader, GameObject currGameObject, bool skip = false) {
		string typeName = reader.ReadString();
		MaterialChangeNode.ChangeType type = MaterialChangeNode.ChangeType.None;
		try{
			type = (MaterialChangeNode.ChangeType)Enum.Parse(typeof(MaterialChangeNode.ChangeType), typeName);
		} catch (Exception e) {
			Debug.LogException(e);
			Debug.LogError( string.Format("Cannot convert to ChangeType , Type : {0} !", typeName) );
		}
		
		if(type == MaterialChangeNode.ChangeType.Material) {
			string relativePath = reader.ReadString();
			
			if(currGameObject){
				Renderer apartmentRenderer = currGameObject.GetComponent<Renderer>();
				if(!apartmentRenderer){
					apartmentRenderer = currGameObject.AddComponent<Renderer>();
				}
				if(!skip){
					if(! pendingToLoadMaterial.Contains(relativePath) ){
						pendingToLoadMaterial.Add(relativePath);
					}
					addRendererToList(useForMaterialChange, relativePath, apartmentRenderer, 2);
				}
				
				MaterialChangeNode materialChangeNode = currGameObject.AddComponent<MaterialChangeNode>();
				materialChangeNode.relPath = relativePath;
			}
		} else if(type == MaterialChangeNode.ChangeType.Color){
			var color = MyIO.importColor(reader);
			if(currGameObject){
				Renderer apartmentRenderer = currGameObject.GetComponent<Renderer>();
				if(!apartmentRenderer){
					apartmentRenderer = currGameObject.AddComponent<Renderer>();
				}
				addRendererToList(useForColorChange, color, apartmentRenderer, 2);
				MaterialChangeNode materialChangeNode = currGameObject.AddComponent<MaterialChangeNode>();
				materialChangeNode.color = color;
			}
		}
	}

	/// <summary>
	/// Creates the renderer list for a key on first use. AddRendererByPriority handles the
	/// ordering: material changes use priority 2 and texture-dependent materials use priority 1.
	/// </summary>
	private void addRendererToList<T>(Dictionary<T, List<Renderer>> dict,
						T key, Renderer rdr, int priority){
		if(!dict.ContainsKey(key)){
			dict[key] = new List<Renderer>();
		}
		List<Renderer> list = dict[key];
		Tools_ModelImporter.AddRendererByPriority(list, rdr, priority);
	}
	
	/// <summary>
	/// Builds a material for the node and records its textures, colors, floats, scale and rough
	/// color on a MatExportNode. Values are always read from the stream, even without an object, so
	/// the stream stays aligned. If ShaderManager returns a shader with a different name, the
	/// material is flagged in materialWithErrorShader and adjusted by AdjustSpecialShader.
	/// </summary>
	private void importMaterial(BinaryReader reader, GameObject currGameObject, bool skip = false) {
		string matName = reader.ReadString();
		string shaderName = reader.ReadString();
			
		Material apartmentMaterial = null;
		MatExportNode matExportNode = null;
		if(currGameObject){
			Shader targetShader = ShaderManager.GetShader(shaderName);
			Boolean toReplace = shaderName != targetShader.name;

            apartmentMaterial = new Material(targetShader);
			apartmentMaterial.name = matName;
			
			if(toReplace) {
				materialWithErrorShader.Add(apartmentMaterial);
				Debug.LogError("Missing shader: " + shaderName + ", for file: " + currGameObject.name + ", Mat ID: " + apartmentMaterial.GetInstanceID());
			}

			if(shaderName != targetShader.name){
				ShaderManager.AdjustSpecialShader(apartmentMaterial, targetShader.name);
			}
			
			matExportNode = currGameObject.AddComponent<MatExportNode>();
			matExportNode.texturePathDict = new Dictionary<string, string>();
			matExportNode.colorDict = new Dictionary<string, Color>();
			matExportNode.floatDict = new Dictionary<string, float>();
			matExportNode.roughColor = null;
		}

		int texCount = reader.ReadInt32();
		// One MaterialTexProperty holds a slot for each texture property of this material. The
		// same object is added once to the waiting list of each texture it uses.
		MaterialTexProperty materialTexProperty = new MaterialTexProperty(texCount);
		for(int i = 0 ; i < texCount ; i ++){
			string propName = reader.ReadString();
			string texPath = reader.ReadString();
			if(currGameObject){
				matExportNode.texturePathDict.Add(propName, texPath);
				
				string texName = null;
				// Paths with fewer than four segments resolve against the style texture folder.
				// Otherwise the first three segments select a folder. For example "x/y/z/wood"
				// resolves "wood" against designFileBase + "x/y/z/" + TEXTURE_SUB_PATH.
				string[] nameSplitted = texPath.Split( new char[]{ '/', '/' }, StringSplitOptions.RemoveEmptyEntries);
				string tempTextureFileBase = null;
				if (nameSplitted.Length < 4){
					texName = Tools_ModelImporter.GetPathFromTextureName(texPath, textureFileBase);
				} else {
					string brand = nameSplitted [0] + "/" + nameSplitted [1] + "/" + nameSplitted [2] + "/";
					string textureName = nameSplitted [3];

					tempTextureFileBase = designFileBase + brand + InteConstants.TEXTURE_SUB_PATH;
					texName = Tools_ModelImporter.GetPathFromTextureName(textureName, tempTextureFileBase);
				}

				if(!skip){
					if(! pendingToLoadTexture.Contains(texName)){
						pendingToLoadTexture.Add(texName);
					}
					if(!allMaterialTexProperty.ContainsKey(texName)){
						allMaterialTexProperty[texName] = new List<MaterialTexProperty>();
					}
					List<MaterialTexProperty> materialTexPropList = allMaterialTexProperty[texName];
				
					// The Contains check stops this material from being listed twice under one
					// texture when two of its properties use the same file.
					if(! materialTexPropList.Contains(materialTexProperty)){
						materialTexPropList.Add(materialTexProperty);
						materialTexProperty.mat = apartmentMaterial;
					}
					materialTexProperty.propName[i] = propName;
					materialTexProperty.texPath[i] = texName;
				}
			}
		}
		Tools_ModelImporter.OnImportMaterialTexProperty (materialTexProperty);
	
		// Dictionary.Add throws if the stream repeats a color or float name for one material.
		int colorCnt = reader.ReadInt32();
		for(int i = 0 ; i < colorCnt ; i ++){
			string name = reader.ReadString();
			Color color = MyIO.importColor(reader);
			if(currGameObject){
				matExportNode.colorDict.Add(name, color);
				apartmentMaterial.SetColor(name, color);
			}
		}

		int floatCnt = reader.ReadInt32();
		for(int i = 0 ; i < floatCnt ; i ++){
			string name = reader.ReadString();
			float fValue = reader.ReadSingle();
			if(currGameObject){
				matExportNode.floatDict.Add(name, fValue);
				apartmentMaterial.SetFloat(name, fValue);
			}
		}
	
		Vector2 matScale = MyIO.importVector2(reader);
		if(currGameObject){
			matExportNode.scale = matScale;
			apartmentMaterial.mainTextureScale = matScale;
		} 
		bool hasRoughColor = reader.ReadBoolean();
		if(hasRoughColor){
			Color color = MyIO.importColor(reader);
			if(currGameObject){
				matExportNode.roughColor = color;
			} 
		}

		// A renderer gets the new material directly only when it had no MeshRenderer. An existing
		// renderer keeps its current material until replaceDullMaterial swaps it in after the
		// textures load. The rough color is written to whatever sharedMaterial the renderer holds
		// now.
		if(!skip){
			if (currGameObject) {
				MeshRenderer renderer = currGameObject.GetComponent<MeshRenderer> ();
				if (renderer == null) {
					renderer = currGameObject.AddComponent<MeshRenderer> ();
					renderer.material = apartmentMaterial;
				}
				if (null != matExportNode) {
					if (hasRoughColor)
					{
						renderer.sharedMaterial.color = matExportNode.roughColor.Value;
					}
				}
				Tools_ModelImporter.OnImportMaterial(renderer.sharedMaterial, apartmentMaterial, renderer);
				if (!useAfterTextureLoaded.ContainsKey(apartmentMaterial)) {
					useAfterTextureLoaded[apartmentMaterial] = new List<Renderer>();
				}
				List<Renderer> siblingList = useAfterTextureLoaded[apartmentMaterial];
				Tools_ModelImporter.AddRendererByPriority(siblingList, renderer, 1);
			}
		}
	}

	/// <summary>
	/// Each wallpaper becomes a new child object with its own mesh. UV2 for lightmaps exists from
	/// version 1.5.0, and normals are recalculated rather than read. Without a parent, the object
	/// is destroyed, which Unity defers to the end of the frame, and its material is read with a
	/// null object only to advance the stream.
	/// </summary>
	private void importWallPaper(BinaryReader reader, Transform apartTrans, bool skip = false) {
		int version = Utils.GetVersion(version_major, version_minor, version_build);
		GameObject go = new GameObject();
		go.name = reader.ReadString();
		Transform trans = go.transform;
		trans.parent = apartTrans;
		importTransform(reader, trans);

		Mesh mesh = new Mesh();
		mesh.vertices = MyIO.importVector3Array(reader, false);
		mesh.triangles = MyIO.importIntArray(reader, false);
		mesh.uv = MyIO.importVector2Array(reader, false);

		int lightMapVersion = Utils.GetVersion(1,5,0);
		if(version >= lightMapVersion){
			mesh.uv2 = MyIO.importVector2Array(reader, false);
		}
		
		mesh.RecalculateNormals();

		var mf = go.AddComponent<MeshFilter> ();
		mf.mesh = mesh;
		if(apartTrans){
			importMaterial(reader, go, skip);
		} else {
			GameObject.Destroy(go);
			importMaterial(reader, null, skip);
		}

	}
	
	/// <summary>
	/// Splits on both slash kinds and drops empty segments, so "a//b\c" gives ["a","b","c"].
	/// </summary>
	public static string[] splitPrefabRelPath(String prefabPath) {
		string[] ret = prefabPath.Split(new char[]{'\\', '/'}, StringSplitOptions.RemoveEmptyEntries);
		return ret;
	}
	
	/// <summary>
	/// Returns the dictionary keys in its enumeration order.
	/// </summary>
	private string[] convertToStringArray(Dictionary<string, List<Transform>> dict) {
		Dictionary<string, List<Transform>>.KeyCollection keys = dict.Keys;
		int cnt = keys.Count;
		string[] ret = new string[cnt];
		keys.CopyTo(ret, 0);
		return ret;
	}

    public delegate void FurnituresDelegate(FurnitureData[] furnitures, int size, int pageCount = 0);


    /// <summary>
    /// 填写属性FurnitureVersionDict
    /// </summary>
    public void GetFurnitureDatas(string[] furnitures, Action<FurnitureData[]> onGetData, Action onError = null)
    {
		// The server rows are passed to onGetData only after their versions, and the orphan
		// fallback for unreturned paths, are recorded. Callers can build versioned URLs inside the
		// callback.
		GetFurnitureInfo(furnitures, (datas, size, count) => {
			GetFurnitureVersions(datas, furnitures, furnitureVersionDict);
			if(onGetData != null){
				onGetData(datas);
			}
		}, onError);
	}

    /// <summary>
    /// Joins the paths with QueryInfoSplitter; for example ["a/b/c","d/e/f"] becomes "a/b/c;d/e/f".
    /// Parse failures call onError, log the message and then rethrow the exception.
    /// </summary>
    public void GetFurnitureInfo(string[] furnitureInfos,FurnituresDelegate completed, Action onError)
    {
		string furnituresArg = string.Join(QueryInfoSplitter, furnitureInfos);	
		WebManager.GetProductInfo(string.Empty, furnituresArg, (ServerPageInOut pageInOut) => {
			try{
				JsonModel<PageResult<FurnitureData>> json = JsonMapper.ToObject<JsonModel<PageResult<FurnitureData>>>(pageInOut.result);
				// An error reply calls onError instead of completed.
				if (!json.IsError)
				{
                    completed(json.Data.Datas, json.Data.Count, json.Data.PageCount);
				}
				else if (onError != null)
				{
					onError();
				}
            } catch(Exception ex) {
                if (onError !=null)
                {
				    onError();
                }
                Debug.LogError("Get Furniture Info : "+ ex.Message);
				throw ex;
			}
        });
	}

	/// <summary>
	/// Keys each returned row as "brand/type/prefabName". A later row for the same path overwrites
	/// the earlier one, and each row's version is also registered with RoomsPossessions. Requested
	/// paths the server did not return get orphanVersion. When the server returned no rows at all,
	/// nothing is recorded.
	/// </summary>
	private void GetFurnitureVersions(FurnitureData[] furnitureDatas, string[] furnitures, Dictionary<string, int> furnitureVersionDict){
		if(furnitureDatas != null) {
			for(int i = 0 ; i < furnitureDatas.Length; i++){
				FurnitureData fd = furnitureDatas[i];
				string path = string.Format("{0}/{1}/{2}", fd.brand, fd.type, fd.prefabName);
                RoomsPossessions.AddPossessions(path, fd.Version);
                if (furnitureVersionDict.ContainsKey(path))
                {
                    furnitureVersionDict[path] = fd.Version;
                }
                else
                {
                    furnitureVersionDict.Add(path, fd.Version);
                }
			}
			for(int i = 0 ; i < furnitures.Length; i ++){
				string file = furnitures[i];
                if (!furnitureVersionDict.ContainsKey(file))
                {
                    furnitureVersionDict.Add(file, orphanVersion);
                }
			}				
		}
	}

	/// <summary>
	/// Allocates all parallel furniture arrays for the current load list. A known version adds a
	/// suffix such as "?v3", while a null versionStr concatenates as nothing.
	/// </summary>
	public void PrepareFurnitureFirstFileLoader() {
		furnitureMeshes = new Dictionary<int, Mesh>[toLoadFurnitureCnt];
		furnitureGameObjects = new List<GameObject>[toLoadFurnitureCnt];
		loadingPath = new string[toLoadFurnitureCnt];
		furnitureLoader = new string[toLoadFurnitureCnt];

        for (int i = 0; i < toLoadFurnitureCnt; i ++){
			string possession = toLoadFurnitureNames[i];
            
            string versionStr = null;
            if (furnitureVersionDict != null && furnitureVersionDict.ContainsKey(possession))
            {
                versionStr = string.Format("?v{0}", furnitureVersionDict[possession]);
            }
            string url = Tools_Path.getURL(furnitureFilePath + possession + InteConstants.FIRST_FILE_EXT) + versionStr;
			
			loadingPath[i] = url;
			furnitureLoader[i] = url;
			furnitureMeshes[i] = new Dictionary<int, Mesh>();
			furnitureGameObjects[i] = new List<GameObject>();
		}
	}
	
	/// <summary>
	/// importFirst builds a template hierarchy for furniture i. Every live placeholder for the same
	/// path then receives it as prefabLikeGameObject and is cloned. The template is deactivated
	/// afterwards, so only the clones show.
	/// </summary>
	public void ProcessFurnitureFirstFile(LoadInfo loadInfo, int i, int lightCullingMask = 0) {
		using(var reader = SevenZipHelper.byteArrayToReader(loadInfo.bytes)){
			List<GameObject> items = furnitureGameObjects[i];
			Transform rootTrans = Tools_ModelImporter.importFirst(loadingPath[i], reader, furnitureMeshes[i], items, lightCullingMask);
			
			GameObject current = rootTrans.gameObject;
			string furniturePath = toLoadFurnitureNames[i];
			List<Transform> placeHolders = RoomsPossessions.GetPossessionsTransforms(furniturePath);
			foreach (var placeHolder in placeHolders) {
				// Unity's overloaded bool test skips placeholders already destroyed.
				if(placeHolder) {
					DataForSecondFile component = placeHolder.GetComponent<DataForSecondFile>();
					
					component.prefabLikeGameObject = current;
					component.MakeClone();
				}
			}

			rootTrans.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// A null loader marks the cubemap stage as absent when there is no additional Unity folder.
	/// </summary>
	public void PrepareCubemapLoader() {
		string url = GetCubemapFileURL();
		if(url != null){
			cubemapLoader = new[] { url };
		} else {
			cubemapLoader = null;
		}
	}
	
	/// <summary>
	/// The cubemap table is rebuilt on each call. Each key wraps the cubemap name in STAR_FLAG on
	/// both sides, for example STAR_FLAG + "sky" + STAR_FLAG. Unload(false) keeps the loaded
	/// cubemaps alive, and UnloadUnusedAssets then frees what nothing references.
	/// </summary>
	public void ProcessCubemapFile(LoadInfo loadInfo) {
		Tools_ModelImporter.cubemapDict = new Dictionary<string, Cubemap>();
		AssetBundle assetBundle = null;
		try{
			assetBundle = loadInfo.GetAssetBundle();
			UnityEngine.Object[] objects = assetBundle.LoadAll();
			foreach(UnityEngine.Object obj in objects){
				Cubemap cubemap = obj as Cubemap;
				if(null != cubemap){
					string cubemapKey = string.Format("{0}{1}{0}", InteConstants.STAR_FLAG, cubemap.name);
					Tools_ModelImporter.cubemapDict[cubemapKey] = cubemap;
				}
			}
		} finally {
			if(null != assetBundle){
				assetBundle.Unload(false);
			} 

			Resources.UnloadUnusedAssets();

		}

	}
	
	public void PrepareLightCookieLoader() {
		string url = GetLightCookieURL();
		if(url != null){
			lightCookieLoader = new[] { url };
		} else {
			lightCookieLoader = null;
		}
	}
	
	/// <summary>
	/// The cookie table is rebuilt on each call and keyed by asset name; a later asset with the
	/// same name overwrites an earlier one.
	/// </summary>
	public void ProcessLightCookie(LoadInfo loadInfo) {
		Tools_ModelImporter.lightCookieDict = new Dictionary<string, Texture>();
		AssetBundle assetBundle = null;
		try{
			assetBundle = loadInfo.GetAssetBundle();
			UnityEngine.Object[] objects = assetBundle.LoadAll();
			foreach(UnityEngine.Object obj in objects){
				Texture texture = obj as Texture;
				string cookieName = texture.name;
				Tools_ModelImporter.lightCookieDict[cookieName] = texture;
			}
		} finally {
			if(null != assetBundle){
				assetBundle.Unload(false);
			}
		}
	}


	public void PrepareShaderLoader() {
		string url = GetShaderFileURL();
		if(url != null){
			shaderLoader = new[] { url };
		} else {
			shaderLoader = null;
		}
	}
	
	public static void ProcessShaderFile(LoadInfo loadInfo) {
		AssetBundle assetBundle = loadInfo.GetAssetBundle();
#pragma warning disable CS0618
        ShaderManager.Init(assetBundle);
#pragma warning restore CS0618
    }

	public void PrepareApartmentSecondLoader() {
		string url = GetApartmentFileURL(false);
			
		apartmentLoadingPath = url;
		apartmentLoader = new [] { url };
	}

	public void ProcessApartmentSecondFile(LoadInfo loadInfo){
		ProcessApartmentSecondFile(loadInfo.bytes);
	}

	/// <summary>
	/// importSecond fills the apartment materials and collects texture names from the apartment's
	/// "texture/" folder into curTexSet. AddVersionsToTexturePath then queues them with the
	/// apartment version.
	/// </summary>
	public void ProcessApartmentSecondFile(byte[] bytes){
		HashSet<string> curTexSet = new HashSet<string>();
		using(var reader = SevenZipHelper.byteArrayToReader(bytes)){
			Tools_ModelImporter.importSecond(apartmentFilePath, reader, apartmentMeshes,
					apartmentGameObjects, apartmentFilePath + "texture/", curTexSet,
					allMaterialTexProperty, materialWithErrorShader,
                    useAfterTextureLoaded);
		}

		Tools_ModelImporter.AddVersionsToTexturePath (curTexSet, apartmentVersion, pendingToLoadTexture);
	}


	/// <summary>
	/// Replaces the first-stage URLs in furnitureLoader with second-file URLs for the same indices.
	/// </summary>
	public void PrepareFurnitureSecondFileLoader()
	{
		furnitureLoader = new string[toLoadFurnitureCnt];
		for (int i = 0; i < toLoadFurnitureCnt; i++){
			string possession = toLoadFurnitureNames[i];
			string versionStr = null;
            if (furnitureVersionDict != null && furnitureVersionDict.ContainsKey(possession))
            {
                versionStr = string.Format("?v{0}", furnitureVersionDict[possession]);
            }
            string url = Tools_Path.getURL(furnitureFilePath + possession + InteConstants.SECOND_FILE_EXT) + versionStr;
			furnitureLoader[i] = url;

		}
	}

	public void ProcessFurnitureSecondFile(LoadInfo loadInfo, int i)
	{
		ProcessFurnitureSecondFile(loadInfo.bytes, i);
	}
	/// <summary>
	/// Textures for this furniture come from its brand folder. For example, brand "b" gives
	/// furnitureFilePath + "b/texture/". They are queued with this furniture's own version suffix.
	/// </summary>
	public void ProcessFurnitureSecondFile(byte[] bytes, int i){
		using(var reader = SevenZipHelper.byteArrayToReader(bytes)) {
			string currPossession = toLoadFurnitureNames[i];
			string[] parts = splitPrefabRelPath(currPossession);
			string brand = parts[0];
			string texPath = string.Format("{0}{1}/texture/", furnitureFilePath, brand);
			
			string versionStr = null;
            if (furnitureVersionDict != null && furnitureVersionDict.ContainsKey(currPossession))
            {
                versionStr = string.Format("?v{0}", furnitureVersionDict[currPossession]);
            }

            HashSet<string> curTexSet = new HashSet<string> ();
			Tools_ModelImporter.importSecond(currPossession, reader, furnitureMeshes[i], furnitureGameObjects[i],
					texPath, curTexSet, allMaterialTexProperty, materialWithErrorShader,  useAfterTextureLoaded
                    );

			Tools_ModelImporter.AddVersionsToTexturePath (curTexSet, versionStr, pendingToLoadTexture);
		}
	}

	/// <summary>
	/// versionStr starts as an empty string here, and the path is converted by
	/// genPathDependonPlatform before the extension is added. Facade materials are cleared so this
	/// stage starts with none registered.
	/// </summary>
	public void PrepareFurnitureU3dFileLoader()
	{
		furnitureLoader = new string[toLoadFurnitureCnt];
		for (int i = 0; i < toLoadFurnitureCnt; i++)
		{
			string possession = toLoadFurnitureNames[i];
			string versionStr = string.Empty;
            if (furnitureVersionDict != null && furnitureVersionDict.ContainsKey(possession))
            {
                versionStr = string.Format("?v{0}", furnitureVersionDict[possession]);
            }

			possession = Tools_Path.genPathDependonPlatform (possession);
			string url = Tools_Path.getURL(furnitureFilePath + possession + InteConstants.UNITY3D_EXTENSION) + versionStr;
			furnitureLoader[i] = url;
		}

        FacadeMaterial.ClearAllFacadeMaterials();
	}

	/// <summary>
	/// Clears pendingToLoadTexture, so after the JSON stage the texture list holds only names from
	/// the JSON files.
	/// </summary>
	public void PrepareFurnitureJsonFileLoader(){
		furnitureLoader = new string[toLoadFurnitureCnt];
		for (int i = 0; i < toLoadFurnitureCnt; i++) {
			string possession = toLoadFurnitureNames[i];
			string versionStr = null;
            if (furnitureVersionDict != null && furnitureVersionDict.ContainsKey(possession))
            {
                versionStr = string.Format("?v{0}", furnitureVersionDict[possession]);
            }

            string url = Tools_Path.getURL(furnitureFilePath + possession + InteConstants.JSON_FILE_EXT) + versionStr;
			furnitureLoader[i] = url;
		}
        pendingToLoadTexture.Clear();
    }

	/// <summary>
	/// A JSON parse failure logs an error and skips this furniture. Texture names are rewritten in
	/// place to full paths; for example "wood" becomes furnitureFilePath + "b/texture/wood" +
	/// PNG_EXTENSION for brand "b".
	/// </summary>
	public void ProcessFurnitureJsonFile(string jsonText, int i){
		string currPossession = toLoadFurnitureNames[i];
		string[] parts = splitPrefabRelPath(currPossession);
		string brand = parts[0];
		var texPath = string.Format("{0}{1}/texture/", furnitureFilePath, brand);

		FSFilesJsonInfo data = null;
		try{
			data = LitJson.JsonMapper.ToObject<FSFilesJsonInfo>(jsonText);
		}catch(Exception ex){
			Debug.LogError(string.Format("{0} Error :{1}", currPossession, ex.Message));
			return;
		}
		if (data != null && data.TextureFileNames != null) {
	        List<string> texFileNames = data.TextureFileNames;
	        for (int j = 0, N = texFileNames.Count; j < N; j++) {
	            String texFileName = texFileNames[j];
	            texFileNames[j] = string.Format("{0}{1}{2}", texPath, texFileName, InteConstants.PNG_EXTENSION);
	        }

			string versionStr = null;
            if (furnitureVersionDict != null && furnitureVersionDict.ContainsKey(currPossession))
            {
                versionStr = string.Format("?v{0}", furnitureVersionDict[currPossession]);
            }
            Tools_ModelImporter.AddVersionsToTexturePath (texFileNames, versionStr, pendingToLoadTexture);
		}
	}
	
	/// <summary>
	/// Passes an empty version string, because versions were already attached when the paths were
	/// queued.
	/// </summary>
	public void PrepareTextureLoader() {
		PrepareTextureLoader_static (pendingToLoadTexture, allMaterialTexProperty, materialWithErrorShader,
				useAfterTextureLoaded,
				string.Empty,
				out pendingToLoadTextureArray, out textureLoader);

	}

	/// <summary>
	/// Gathers the texture URLs of the facade materials of each non-null room group. Duplicates are
	/// removed and first-seen order is kept.
	/// </summary>
	public static void PrepareTextureLoader_RoomDepend_Static(Transform[] currRoomGroups, out string[] textureLoader){
		List<string> allFacadeMaterialUrl = new List<string>(8);
		foreach (var group in currRoomGroups) {
			if(group){
				List<string> facadeMaterialUrls = FacadeMaterial.GetTextureUrls(group.name);
				foreach (var url in facadeMaterialUrls) {
					if (!allFacadeMaterialUrl.Contains(url)) {
						allFacadeMaterialUrl.Add(url);
					}
				}
			}
		}

		textureLoader = new string[allFacadeMaterialUrl.Count];
		allFacadeMaterialUrl.CopyTo(textureLoader);
	}

	/// <summary>
	/// Takes a snapshot of the pending textures and builds URLs from it. Materials that need no
	/// textures are assigned at once. Cubemap flags are then resolved from the cubemap table
	/// instead of being downloaded.
	/// </summary>
	public static void PrepareTextureLoader_static(HashSet<string> pendingToLoadTexture, 
		Dictionary<string, List<MaterialTexProperty>> allMaterialTexProperty,
		HashSet<Material> materialWithErrorShader,
		Dictionary<Material, List<Renderer>> useAfterTextureLoaded,
          string versionString,
		out string[] pendingToLoadTextureArray,
		out string[] textureLoader) {

 		int cnt = pendingToLoadTexture.Count;
		pendingToLoadTextureArray = new string[cnt];
		pendingToLoadTexture.CopyTo(pendingToLoadTextureArray);
		
		textureLoader = new string[cnt];
		for(int i = 0 ; i < cnt ; i ++){
			string relPath = pendingToLoadTextureArray[i];
			// Empty paths and the special flags get no URL, so their textureLoader slots stay
			// null.
			if(relPath != string.Empty 
				&& relPath != InteConstants.CUBEMAP1_FLAG 
				&& relPath != InteConstants.CUBEMAP2_FLAG 
				&& relPath != InteConstants.GLASS_SPEC_FLAG) {
				string url = Tools_Path.getURL(relPath) + versionString;
				
				textureLoader[i] = url;
			}
		}
		
		// allMat starts with every registered material. Any material with at least one texture
		// slot is struck out. The rest need no download and reach their renderers immediately, for
		// example a material with only colors and floats.
		Dictionary<Material, List<Renderer>>.KeyCollection matKeys = useAfterTextureLoaded.Keys;
		Material[] allMat = new Material[matKeys.Count];
		matKeys.CopyTo(allMat, 0);
		
		Dictionary<string, List<MaterialTexProperty>>.ValueCollection values = allMaterialTexProperty.Values;
		foreach(List<MaterialTexProperty> materialTexPropList in values){
			foreach(MaterialTexProperty currMat in materialTexPropList){
				if(currMat.actualTexture.Length != 0){
					int idx = Array.IndexOf(allMat, currMat.mat);
					if(idx != -1){
						allMat[idx] = null;
					}
				}
			}
		}
		foreach (var mat in allMat) {
			if(mat != null){
				replaceDullMaterial(materialWithErrorShader, useAfterTextureLoaded, mat);
			}
		}
		// A cubemap flag that is among the pending textures is fed to setAndReplaceMaterial like a
		// downloaded texture. If no cubemap was loaded, null is passed, and the slot still counts
		// as loaded.
		for(int i = 0 ; i < InteConstants.CubemapFlagArray.Length ; i ++){
			string cubemapStr = InteConstants.CubemapFlagArray[i];
			int cubeIdx = System.Array.IndexOf(pendingToLoadTextureArray, cubemapStr);
			if(cubeIdx != -1){
				Texture cubemap = null;
				if(Tools_ModelImporter.cubemapDict != null
					&& Tools_ModelImporter.cubemapDict.ContainsKey(cubemapStr)){
						cubemap = Tools_ModelImporter.cubemapDict[cubemapStr];
				}
				setAndReplaceMaterial(cubemapStr, allMaterialTexProperty, materialWithErrorShader, useAfterTextureLoaded, (Texture)cubemap);
			}
		}
	}

	/// <summary>
	/// Strips any query suffix, so "a/b.png?v3" matches "a/b.png". Each empty slot with this path
	/// takes the texture and raises loadedTextureCnt. When the count reaches waitToLoadTextureCnt,
	/// setProperty runs and the material goes to its renderers. A null texture still counts, so the
	/// material is finished without it.
	/// </summary>
	private static void setAndReplaceMaterial(string texName, Dictionary<string, List<MaterialTexProperty>> allMaterialTexProperty,
			HashSet<Material> materialWithErrorShader,
			Dictionary<Material, List<Renderer>> useAfterTextureLoaded,
			Texture texture){
		int index = texName.IndexOf('?');
		if (index != -1 )
		{
			texName = texName.Substring(0, index);
		}
		List<MaterialTexProperty> currMatList = allMaterialTexProperty[texName];
		foreach(MaterialTexProperty currMat in currMatList){
			for(int i = 0 ; i < currMat.waitToLoadTextureCnt ; i ++){
				if(texName == currMat.texPath[i]){
                    // CUBEMAP1_FLAG marks the material as using a realtime cube map.
                    // replaceDullMaterial then adds a CubeMapNode to each of its renderers.
                    if (texName == InteConstants.CUBEMAP1_FLAG)
                    {
                        currMat.isRealtimeCubeMap = true;
                    }
                    if (!currMat.actualTexture[i]){
						currMat.actualTexture[i] = texture;
						currMat.loadedTextureCnt ++;
					}
				}
			}
			if(currMat.loadedTextureCnt > currMat.waitToLoadTextureCnt){
				Debug.LogError("Error on: " + currMat.mat.name + " loadedTextureCnt > waitToLoadTextureCnt");
			}
			if(currMat.loadedTextureCnt == currMat.waitToLoadTextureCnt){
				currMat.setProperty();

				Material targetMat = currMat.mat;
				replaceDullMaterial(materialWithErrorShader, useAfterTextureLoaded, targetMat, currMat.isRealtimeCubeMap);
			}
		}
	}

	/// <summary>
	/// i must be the same index used in textureLoader, because the name is taken from the matching
	/// snapshot slot.
	/// </summary>
	public void ProcessTexture(LoadInfo loadInfo, int i)
	{
		string texName = pendingToLoadTextureArray[i];
		textureLoaded_static (loadInfo, texName, allMaterialTexProperty, materialWithErrorShader, useAfterTextureLoaded);
	}

	/// <summary>
	/// Every facade material registered under this request's URL receives the decoded texture.
	/// </summary>
	public static void ProcessU3DTexture(WWW www, int i)
	{
		var texture = ProcessU3DTexture(www);
		var facadeMaterials = FacadeMaterial.GetFacadeMaterials(www.url);
		foreach (var item in facadeMaterials)
		{
			item.SetTexture(texture);
		}
	}

	/// <summary>
	/// In PNG mode the bytes are decoded, resized and compressed, and the unresized copy is
	/// destroyed. Otherwise the bundle's main asset is used, and Unload(false) keeps that texture
	/// alive.
	/// </summary>
	public static Texture2D ProcessU3DTexture(WWW www)
	{
		Texture2D ret = null;
		var loadInfo = (LoadInfo)www;
		if (isPNGExt)
		{
			byte[] bytes = loadInfo.bytes;
		    Texture2D temp = GetTexture(bytes);
		    ret = TextureHelper.GetResizeTexture(temp, textureResizeRatio);
		    GameObject.Destroy(temp);
			if (null == ret)
			{
				Debug.LogError(string.Format("Load texture Fail. "));
			} else {
				ret.Compress(true);
			}
			
			return ret;

		}
		else
		{
			AssetBundle assetBundle = loadInfo.GetAssetBundle();
			if(null != assetBundle){
				ret = assetBundle.mainAsset as Texture2D;
			}
			assetBundle.Unload(false);
		}
		return ret;
	}
	
	/// <summary>
	/// A null loadInfo or a failed decode still calls setAndReplaceMaterial with a null texture, so
	/// the materials waiting on this name are finished without it. The bundle is unloaded with
	/// false in the finally block, which keeps the extracted texture.
	/// </summary>
	public static void textureLoaded_static (LoadInfo loadInfo,
				string texName,
				Dictionary<string, List<MaterialTexProperty>> allMaterialTexProperty,
				HashSet<Material> materialWithErrorShader,
				Dictionary<Material, List<Renderer>> useAfterTextureLoaded) {

		AssetBundle assetBundle = null;
		try {
			Texture2D texture = null;
			if (null != loadInfo) {
				if (isPNGExt) {
					byte[] bytes = loadInfo.bytes;
					Texture2D temp = GetTexture (bytes);
		            texture = TextureHelper.GetResizeTexture(temp, textureResizeRatio);
		            GameObject.Destroy(temp);
					if (null == texture) {
						Debug.LogError(string.Format("Load texture {0} [PNG:{1}] Fail. ", texName, isPNGExt));
					} else {
						texture.Compress(true);
					}
				} else {
					assetBundle = loadInfo.GetAssetBundle ();
					if (null != assetBundle) {
						texture = assetBundle.mainAsset as Texture2D;
					}
				}
			}
			setAndReplaceMaterial (texName, allMaterialTexProperty, materialWithErrorShader,
					useAfterTextureLoaded, texture);
		} finally {
			if (null != assetBundle) {
				assetBundle.Unload (false);
			}
		}
	}

    /// <summary>
    /// Reads an optional footer from the end of the buffer: a key in the last 4 bytes, then height,
    /// width and name length in the 4-byte blocks before it, with the UTF-8 name just before those.
    /// For example, with 1000 bytes and a name length of 6, the name occupies bytes 978 to 983.
    /// LoadImage resizes the texture to the encoded image, so the 100x100 size only matters until
    /// it runs. Null or fewer than 4 bytes returns null.
    /// </summary>
    public static Texture2D GetTexture (byte[] bytes)
	{
		if(bytes != null && bytes.Length >= 4 ){
			int count = bytes.Length;
			int key = System.BitConverter.ToInt32 (bytes, count - 4);

			if (key == InteConstants.PNG_KEY) {
				int height = System.BitConverter.ToInt32 (bytes, count - 8);
				int width = System.BitConverter.ToInt32 (bytes, count - 12);

				int nameLength = System.BitConverter.ToInt32 (bytes, count - 16);
				int nameStart = count - 16 - nameLength;
				string name = System.Text.Encoding.UTF8.GetString (bytes, nameStart, nameLength);
				var t2d = new Texture2D (width, height);
				t2d.LoadImage (bytes);
				t2d.name = name;
				return t2d;
			}
			
			var temp = new Texture2D (100, 100);
			temp.LoadImage (bytes);
			return temp;
		}
		return null;
	}

    /// <summary>
    /// Gives the material to every non-null renderer registered for it. A material with no
    /// registered renderers is ignored. Substitute-shader materials log one error per renderer.
    /// </summary>
    private static void replaceDullMaterial (HashSet<Material> materialWithErrorShader,
		Dictionary<Material, List<Renderer>> useAfterTextureLoaded, Material mat, bool isRealtimeCubeMap = false) {
		bool hasError = materialWithErrorShader.Contains(mat);
		if (useAfterTextureLoaded.ContainsKey(mat)) {
			List<Renderer> toBeChanged = useAfterTextureLoaded[mat];
            foreach (var renderer in toBeChanged)
            {
                if (null == renderer)
                {
                    continue;
                }
                renderer.sharedMaterial = mat;
                if (isRealtimeCubeMap)
                {
                    GameObject thisGo = renderer.gameObject;
                    if (thisGo.GetComponent<CubeMapNode>() == null)
                    {
                        thisGo.AddComponent<CubeMapNode>();
                    }
                }
                if (hasError)
                {
                    Debug.LogError(Utils.getChainName(renderer.transform) +
                        " use a error shader, Mat ID: " + mat.GetInstanceID());
                }
            }
		}
	}

	/// <summary>
	/// Builds URLs as addiUnityFilePath + relative path + version, leaving null slots for empty
	/// paths. Color groups need no download, so each gets its dull material here.
	/// </summary>
	public void PrepareChangeMaterialLoader() {
		int cnt = pendingToLoadMaterial.Count;
		pendingToLoadMaterialArray = new string[cnt];
		pendingToLoadMaterial.CopyTo(pendingToLoadMaterialArray);
		
		changeMaterialLoader = new string[cnt];
		for(int i = 0 ; i < cnt ; i ++){
			string relPath = pendingToLoadMaterialArray[i];
			if(!string.IsNullOrEmpty(relPath)){
				string fullPath = addiUnityFilePath + relPath;

				string url = Tools_Path.getURL(fullPath) + version;
				
				changeMaterialLoader[i] = url;
			}
		}
		foreach (var item in useForColorChange){
			Material mat = Utils.GetDullMaterialWithColor(item.Key);
			replaceMaterial(mat, item.Value);
		}
	}
	
	/// <summary>
	/// A null loadInfo is ignored. Otherwise the material is recorded through
	/// MaterialChangeNode.UpdateUsedMaterial and applied, and the bundle is unloaded with false
	/// even if that throws, which keeps the material itself.
	/// </summary>
	public void ProcessChangeMaterial(LoadInfo loadInfo, int i) {
		if(loadInfo != null){
			string fullPath = pendingToLoadMaterialArray[i];
			try{
				Material material = loadInfo.GetMainAsset<Material>();
				MaterialChangeNode.UpdateUsedMaterial(fullPath, material);
				changeMaterial(material, fullPath, useForMaterialChange);
			} finally {
				loadInfo.Unload(false);
			}
		}
	}
	
	/// <summary>
	/// A path with no waiting renderers leaves the scene unchanged.
	/// </summary>
	private void changeMaterial(Material material,
				string fullPath,
				Dictionary<string, List<Renderer>> useForMaterialChange) {
		if(useForMaterialChange.ContainsKey(fullPath)) {
			List<Renderer> toBeChanged = useForMaterialChange[fullPath];

			replaceMaterial(material, toBeChanged);
			}

	}
	
	/// <summary>
	/// Skips renderers destroyed since registration and sets sharedMaterial on the rest.
	/// </summary>
	private void replaceMaterial (Material material, List<Renderer> rdrList) {
		foreach(var renderer in rdrList) {
			if(null == renderer) {
				continue;
			}
			renderer.sharedMaterial = material;
		}
	}

	/// <summary>
	/// Builds one lightmap URL per room group in the arrangement folder, using the arrangement
	/// version, because no special room is passed.
	/// </summary>
	public void PrepareLightmapLoader (ApartmentTools.RoomManager roomMgr,
			ApartmentInfo apartmentInfo) {
		string path = GetLightmapPath();
		string versionStr = GetLightmapVersion();
		lightmapLoader = GetLightmapLoader(roomMgr, apartmentInfo, null, path, versionStr);
	}

	public string GetLightmapPath(){
		return arrangeFilePath;
	}
	public string GetLightmapVersion(){
		return arrangeVersion;
	}

	/// <summary>
	/// Returns an empty array unless both the room manager and the info are given. With a special
	/// room, one URL is named after its room group joined by the info's separator and placed in the
	/// PLATFORM folder. Otherwise there is one URL per group name in apartmentInfo.RoomGroups.
	/// </summary>
	public static string[] GetLightmapLoader(ApartmentTools.RoomManager roomMgr, ApartmentInfo apartmentInfo, 
			Transform specialRoom, string lightmapPath, string lightmapVersion) {
		string[] lightmapLoader = new string[0];
		if(roomMgr != null && apartmentInfo != null){
			string separator = apartmentInfo.Separator;
			if(specialRoom != null){
				Transform[] specialRoomGroup = roomMgr.FindRoomGroup(specialRoom);
				string roomName = ApartmentTools.RoomManager.FormatTransformNames(specialRoomGroup, separator);
				string url = Tools_Path.getURL(lightmapPath + InteConstants.PLATFORM + roomName + InteConstants.LIGHTMAP_FILE_EXT) + lightmapVersion;
				lightmapLoader = new string[] { url };
			} else {
				string[] groupNames = apartmentInfo.RoomGroups;
				lightmapLoader = new string[groupNames.Length];
				for(int i = 0 ; i < groupNames.Length; i++){
					string groupName = groupNames[i];
					lightmapLoader[i] = Tools_Path.getURL(lightmapPath + groupName + InteConstants.LIGHTMAP_FILE_EXT) + lightmapVersion;
				}
			}
		}
		return lightmapLoader;
	}

	/// <summary>
	/// With no room given, index i selects a group name, and its first segment before the separator
	/// identifies the room group; for example "A_B" with separator "_" gives "A". The manager
	/// switches to that group before the lightmap data is imported into it.
	/// </summary>
	public static void ProcessLightMap (LoadInfo loadInfo, int i, ApartmentTools.RoomManager roomMgr,
			ApartmentInfo apartmentInfo, Transform room, bool appendMode) {
		if(loadInfo == null || roomMgr == null || apartmentInfo == null){
			return;
		}
		
		AssetBundle assetBundle = loadInfo.GetAssetBundle();
		try{
			Transform[] rooms = null;
			bool dontMatter = room == null;
			if(dontMatter){
				string separator = apartmentInfo.Separator;
				string[] groupNames = apartmentInfo.RoomGroups;
				rooms = roomMgr.FindRoomGroupByName(groupNames[i].Split(new string[]{separator}, StringSplitOptions.RemoveEmptyEntries)[0]);
			} else {
				rooms = roomMgr.FindRoomGroup(room);
			}
			roomMgr.SwitchToRoomGroup(rooms);
			ApartmentTools.Lightmap.LightmapImporter.Import(rooms, assetBundle, appendMode);
		} finally {
			if(null != assetBundle){
				assetBundle.Unload(false);
			} 
		}
	}
	
	/// <summary>
	/// For every placeholder of every possession, the method clones the template and runs both
	/// hooks. It then adds a FurnitureMarker, copies the ExportData, registers a cut clone in
	/// SliceObjectDatabase under the marker text plus cut info, and adds a NineSliceExportNode when
	/// the placeholder had one. Finally it applies the light intensities and destroys the
	/// placeholder. An exception is logged for that placeholder and the loop continues.
	/// </summary>
	public void ProcessPlaceHolder_n_FinalizeFurniture(ProcessDataForSecondFile processDataForSecondFile = null, PostProcessFurniture postProcessor = null) {

        foreach (var furniturePossession in RoomsPossessions.GetAllPossessionList())
        {
            List<Transform> placeHolders = RoomsPossessions.GetPossessionsTransforms(furniturePossession);
            foreach (var placeHolder in placeHolders)
            {
                try
                {
                    var component = placeHolder.GetComponent<DataForSecondFile>();
                    if (component.prefabLikeGameObject == null)
                    {
                        Assert.die(false, "prefabLikeGameObject is null: " + component.brand + "/" + component.type + "/" + component.prefabName);
                        continue;
                    }
                    component.MakeClone();
                    var currGO = component.actualGameObject;
                    if (processDataForSecondFile != null)
                    {
                        processDataForSecondFile(currGO, component);
                    }
                    if (postProcessor != null)
                    {
                        postProcessor(currGO);
                    }
                    FurnitureMarker marker = currGO.AddComponent<FurnitureMarker>();
                    marker.brand = component.brand;
                    marker.type = component.type;
                    marker.prefabName = component.prefabName;

                    ExportData exportData = placeHolder.GetComponent<ExportData>();
                    if (exportData != null)
                    {
                        if (exportData.IsCut())
                        {
                            string info = exportData.AppendWithCutInfo(marker.ToString());
                            SliceObjectDatabase.SliceObjMap[info] = currGO;
                        }

                        var newExportData = currGO.AddComponent<ExportData>();
                        newExportData.copyFrom(exportData);

                    }
                    var nineSliceNode = placeHolder.GetComponent<NineSliceExportNode>();
                    if (nineSliceNode != null)
                    {
                        currGO.AddComponent<NineSliceExportNode>();
                    }

                    component.ApplyLightIntensityToActualOne();
                    
                    // In the Windows editor the placeholder is destroyed immediately; elsewhere
                    // Destroy defers it to the end of the frame.
                    if (UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
                    {
                        GameObject.DestroyImmediate(placeHolder.gameObject);
                    }
                    else
                    {
                        GameObject.Destroy(placeHolder.gameObject);
                    }
                } catch (Exception e)
                {
                    Debug.Log(placeHolder);
                    Debug.LogException(e);
                }
            }
        }
	}

	/// <summary>
	/// The array holds a null entry when no skybox file was named.
	/// </summary>
	public void PrepareSkyboxLoader() {
		string url = GetSkyBoxURL();
		skyBoxLoader = new[] { url };
	}
	
	/// <summary>
	/// The bundle's main asset becomes the scene skybox; a main asset that is not a Material sets
	/// the skybox to null.
	/// </summary>
	public void ProcessSkybox(LoadInfo loadInfo) {
		AssetBundle assetBundle = null;
		try{
			assetBundle = loadInfo.GetAssetBundle();
			UnityEngine.Object mainAsset = assetBundle.mainAsset;
			Material skyboxMat = mainAsset as Material;
			RenderSettings.skybox = skyboxMat;
		} finally {
			if(null != assetBundle){
				assetBundle.Unload(false);
			}
		}
	}

	/// <summary>
	/// Destroys every template object recorded in the furniture first stage. Call it after
	/// ProcessPlaceHolder_n_FinalizeFurniture, since that step clones from these objects.
	/// </summary>
	public void DestroyPrefabLikeGameObject(){
		if(furnitureGameObjects != null){
			foreach(var furnitureGameObject in furnitureGameObjects){
				if(furnitureGameObject != null){
					foreach(var go in furnitureGameObject){
						if (UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
						{
							GameObject.DestroyImmediate (go);
						}
						else
						{
							GameObject.Destroy (go);
						}
					}
				}
			}
		}
	}
}
