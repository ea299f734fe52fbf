/*
 * Serializes the furniture arrangement under a scene object into a binary MemoryStream.
 * exportArrangement writes the version, the sorted unique furniture marker strings and the sliced
 * meshes. It then writes one record per flattened transform, followed by the furniture and
 * furniture group records gathered from those transforms' children.
 * exportArrangementWithIntermediateNode moves markers and material nodes under room and apartment
 * nodes, hides the other non-apartment nodes and calls exportArrangement without rewinding. It
 * then appends fake lights through the static tempWriter and restores the scene. Nearly every
 * optional section is preceded by a bool flag or a count, so a reader must consume fields in
 * exactly this order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brateza.Extension.Unity;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Static registry of sliced prefab objects keyed by prefab relative path. init replaces the map
/// with an empty one; deinit sets it to null, which makes exportSlicedMeshes write false instead of
/// a mesh section.
/// </summary>
public class SliceObjectDatabase
{
    /// <summary>
    /// Starts non-null, so exports work even before init is called.
    /// </summary>
    private static Dictionary<string, GameObject> sliceObjMap = new Dictionary<string, GameObject>();

    public static Dictionary<string, GameObject> SliceObjMap
    {
        get { return SliceObjectDatabase.sliceObjMap; }
        private set { SliceObjectDatabase.sliceObjMap = value; }
    }

    public static void init()
    {
        SliceObjMap = new Dictionary<string, GameObject>();
    }

    public static void deinit()
    {
        SliceObjMap = null;
    }
}


public class Tools_Arrangement
{
    /// <summary>
    /// Major, Minor and Build are the first three ints of every stream.
    /// </summary>
    public static readonly int Major = 1;
    public static readonly int Minor = 8;
    /// <summary>
    /// Build is a static readonly field that is not assigned in this class, so it is written as 0.
    /// </summary>
    public static readonly int Build;

    /// <summary>
    /// Set at the end of exportArrangement to the writer of the stream just produced;
    /// exportArrangementWithIntermediateNode reads it afterwards to append more data to that same
    /// stream.
    /// </summary>
    public static BinaryWriter tempWriter;

    public delegate void ExtraExport(BinaryWriter writer);

    /// <summary>
    /// Section separator; it is written once after the marker strings and twice after the sliced
    /// meshes.
    /// </summary>
    public static string MarkerString = "------Marker------";

    /// <summary>
    /// Temporarily reshapes the scene, exports, appends fake lights and then restores the scene.
    /// The stream returned is rewound to position 0.
    /// </summary>
    public static MemoryStream exportArrangementWithIntermediateNode(GameObject go, ITools_Arrangement_Helper helper)
    {
        // FindObjectsOfType only returns active objects, so inactive markers elsewhere in the
        // scene are not reparented.
        var fmObjArray = Object.FindObjectsOfType(typeof(FurnitureMarker));
        int original_furnitureMarkersCount = fmObjArray.Length;


        var furnitureMarkerObjList = new List<GameObject>();
        for (int i = 0; i < original_furnitureMarkersCount; ++i)
        {
            var fm = fmObjArray[i] as FurnitureMarker;
            furnitureMarkerObjList.Add(fm.gameObject);
        }

        var matNodeArray = Object.FindObjectsOfType(typeof (MatExportNode));
        int matNodesCount = matNodeArray.Length;
        var matNodeObjList = new List<GameObject>();
        for (int i = 0; i < matNodesCount; ++i)
        {
            var matNode = matNodeArray[i] as MatExportNode;
            var apNode = matNode.GetComponent<ApartmentNode>();
            // Material nodes that are themselves apartment nodes stay where they are and are not
            // recorded.
            if (apNode == null)
                matNodeObjList.Add(matNode.gameObject);
        }

        int adjusted_matNodesCount = matNodeObjList.Count;
        int sumObjList = original_furnitureMarkersCount + adjusted_matNodesCount;

        // Holds original parents: markers at indices 0..n-1 and material nodes after them. For
        // example, with 3 markers and 2 material nodes, the material nodes' parents sit at indices
        // 3 and 4.
        var fmOldParents = new Transform[sumObjList];
        var roomsNodeTrans = GameObject.Find(InteConstants.ROOMS_IN_SCENE).transform;

        for (int i = 0; i < original_furnitureMarkersCount; ++i)
        {
            Transform curr = furnitureMarkerObjList[i].transform;
            Transform roomTrans = Utils.GetChildOfRoot(roomsNodeTrans, curr);
            Transform furnNodeTrans = roomTrans.Find(InteConstants.FURNITURES_NODE);
            Transform tempParentTrans = curr.parent;
            // Each marker is moved under the furnitures node of the room that Utils.GetChildOfRoot
            // picks for it under the rooms node.
            curr.parent = furnNodeTrans;

            fmOldParents[i] = tempParentTrans;
        }

        for (int i = 0; i < adjusted_matNodesCount; ++i)
        {
            Transform curr = matNodeObjList[i].transform;
            // Walks up from the node's own parent chain to the nearest ApartmentNode. If none
            // exists it returns null, and assigning a null parent moves the node to the scene
            // root.
            Transform apNodeTrans = searchForApartmentNode(curr);
            Transform tempParentTrans = curr.parent;
            curr.parent = apNodeTrans;
            fmOldParents[i + original_furnitureMarkersCount] = tempParentTrans;
        }

        var transformList = new List<Transform>();
        // Collects transforms under go; with the default helper, markers and non-apartment
        // material nodes are excluded, as are their subtrees.
        flattenHierarchy(null, transformList, helper, go);

        var extraTransFormList = new List<Transform>();
        foreach (var trans in transformList)
        {
            var apartmentNode = trans.GetComponent<ApartmentNode>();

            // Every collected node without an ApartmentNode is hidden during the export.
            if (apartmentNode == null)
            {
                extraTransFormList.Add(trans);
            }
        }

        var disabledRenderers = new List<Renderer>();
        foreach (var trans in extraTransFormList)
        {
            var matExportNode = trans.GetComponent<MatExportNode>();

            // Renderers on material export nodes are left as they are.
            if (matExportNode == null)
            {
                var renderer = trans.GetComponent<Renderer>();
                // Only renderers that were enabled are recorded, so the restore step leaves
                // originally disabled renderers off.
                if (renderer != null && renderer.enabled)
                {
                    renderer.enabled = false;
                    disabledRenderers.Add(renderer);
                }
            }

        }
        foreach (var trans in extraTransFormList)
        {
            // Deactivation makes exportArrangement's flattenHierarchy (activeSelf) and its child
            // scan (activeInHierarchy) skip these nodes.
            trans.gameObject.SetActive(false);
        }

        // Passing false leaves the stream position at its end, so the fake light data written
        // below is appended rather than overwriting the start.
        MemoryStream stream = exportArrangement(go, helper, false);

        // This reactivates the objects and turns back on the renderers turned off above.
        foreach (var trans in extraTransFormList)
        {
            trans.gameObject.SetActive(true);
        }
        foreach (var renderer in disabledRenderers)
        {
            renderer.enabled = true;
        }

        // This local copies the static field, which now holds the writer exportArrangement just
        // used on this stream.
        BinaryWriter tempWriter = Tools_Arrangement.tempWriter;

        FakeLightNode[] fakeLightArray = Object.FindObjectsOfType<FakeLightNode>();
        int fakeLightCnt = fakeLightArray.Length;

        // Fake light section: a count, then for each light its name, its parent path, its local
        // transform and the light properties of its subtree.
        tempWriter.Write(fakeLightCnt);
        for (int i = 0; i < fakeLightCnt; i++)
        {
            GameObject currGO = fakeLightArray[i].gameObject;
            Transform currTrans = currGO.transform;
            
            tempWriter.Write(currGO.name);
            string parentPath = Utils.getChainName_for_GameObject_find(currTrans.parent);
            tempWriter.Write(parentPath);
            exportTransform(tempWriter, currTrans);


            Light[] lights = currGO.GetComponentsInChildren<Light>();
            MyIO.exportFullLightsProperty(lights, tempWriter);
        }

        // Rewinds only after the fake lights have been appended.
        stream.Position = 0;

        // Parents are restored using the same index layout as fmOldParents.
        for (int i = 0; i < original_furnitureMarkersCount; ++i)
        {
            GameObject obj = furnitureMarkerObjList[i];
            obj.transform.parent = fmOldParents[i];
        }

        for (int i = 0; i < adjusted_matNodesCount; ++i)
        {
            GameObject obj = matNodeObjList[i];
            obj.transform.parent = fmOldParents[i + original_furnitureMarkersCount];
        }
        return stream;
    }

    /// <summary>
    /// Builds the full record set in a new stream. The writer is left undisposed and stored in
    /// tempWriter so callers can keep writing; with resetStreamAtEnd false the position stays at
    /// the end.
    /// </summary>
    public static MemoryStream exportArrangement(GameObject go, ITools_Arrangement_Helper helper, bool resetStreamAtEnd = true)
    {
        var mStream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(mStream);
        writer.Write(Major);
        writer.Write(Minor);
        writer.Write(Build);
        // Includes inactive markers so the dedup and name rules below can see them.
        FurnitureMarker[] furnitureMarkers = go.GetComponentsInChildren<FurnitureMarker>(true);

        // Markers are grouped by their ToString text and the first of each group is kept. The
        // result is sorted by that text, so the order does not depend on hierarchy order.
        var removeDuplicate = from x in furnitureMarkers
            group x by x.ToString()
            into g
            select g.First();

        var nonDup = removeDuplicate.OrderBy(x => x.ToString()).ToList();
        // Keeps markers whose own object is active, plus any whose name starts with
        // "NormalMattress", even when inactive.
        var exportList = nonDup.FindAll(fm => fm.gameObject.activeSelf || fm.name.StartsWith ("NormalMattress"));
        writer.Write(exportList.Count());
        foreach (FurnitureMarker fm in exportList)
        {
            // Brand and type must be non-empty; the marker's string is passed to Assert.die as
            // context.
            Assert.die(!string.IsNullOrEmpty(fm.brand), fm.ToString());
            Assert.die(!string.IsNullOrEmpty(fm.type), fm.ToString());
            string transformString = fm.ToString();
            writer.Write(transformString);
        }
        writer.Write(MarkerString);


        exportSlicedMeshes(writer);
        writer.Write(MarkerString);
        writer.Write(MarkerString);
        // Now Export all object itself, but do some checking before we export.
        Object mainPrefab = helper.GetMainPrefab(go);

        var goList = new List<Transform>();
        flattenHierarchy(mainPrefab, goList, helper, go);
        int transListCnt = goList.Count;
        // Each record: full path, deco flag and data, changedFlag and its changes, relative-wall
        // flag and paths, material-change flag and data, material flag and data, then a count of
        // wallpaper children.
        writer.Write(transListCnt);

        var furnitureMarkerListInGoList = new List<Transform>();
        var furnitureGroupListInGoList = new List<FurnitureGroup>();

        for (int i = 0; i < transListCnt; i++)
        {
            Transform currTrans = goList[i];
            string currPath = currTrans.GetFullPath(null);
            writer.Write(currPath);

            DecoMarker dm = currTrans.GetComponent<DecoMarker>();
            if (dm != null)
            {
                writer.Write(true);
                // a decoMarker object
                exportDecoMarker(writer, dm);
            }
            else
            {
                writer.Write(false);
            }

            ApartmentNode apartNodeComp = currTrans.GetComponent<ApartmentNode>();

            // Nodes without an ApartmentNode write 0, and a 0 flag carries no change payload.
            int changedFlag = 0;
            if (apartNodeComp != null) changedFlag = apartNodeComp.changedFlag;

            writer.Write(changedFlag);

            if (changedFlag != 0) exportApartmentChanged(writer, changedFlag, currTrans);

            RelativeWallNode rwNode = currTrans.GetComponent<RelativeWallNode>();
            {
                if (rwNode != null)
                {
                    writer.Write(true);
                    var relList = rwNode.relativeWalls;
                    int relCnt = relList.Count;

                    writer.Write(relCnt);
                    for (int re = 0; re < relCnt; re++)
                    {
                        Transform reTrans = relList[re].transform;
                        var myRelPath = reTrans.GetFullPath(null);
                        writer.Write(myRelPath);
                    }
                }
                else
                {
                    writer.Write(false);
                }
            }

            MaterialChangeNode mc = currTrans.GetComponent<MaterialChangeNode>();
            if (mc)
            {
                writer.Write(true);
                exportChangedMaterial(writer, mc);
            }
            else
            {
                writer.Write(false);
            }

            MatExportNode me = currTrans.GetComponent<MatExportNode>();
            if (me != null)
            {
                writer.Write(true);
                Material mat = currTrans.renderer.sharedMaterial;
                exportMaterial(writer, mat, me);
            }
            else
            {
                writer.Write(false);
            }

            // then edit the child
            var childList = new List<Transform>();
            for (int j = 0, childCount = currTrans.childCount; j < childCount; j++)
            {
                Transform child = currTrans.GetChild(j);
                
                GameObject childGO = child.gameObject;
                // The flattern search will stop at found the inactive node. So that,
                // we don't consider checking the inactive node.
                if (!childGO.activeInHierarchy && !child.name.StartsWith("NormalMattress"))
                    continue;

                // A child with a marker is queued here once per parent record; its subtree is not
                // flattened, so it is not visited again as a record.
                FurnitureMarker fm = child.GetComponent<FurnitureMarker>();
                if (fm)
                {
                    furnitureMarkerListInGoList.Add(child);
                }

                FurnitureGroup fg = child.GetComponent<FurnitureGroup>();
                if (fg)
                    furnitureGroupListInGoList.Add(fg);

                MatExportNode matNode = child.GetComponent<MatExportNode>();
                ApartmentNode apartNode = child.GetComponent<ApartmentNode>();
                if (matNode != null && apartNode == null)
                {
                    childList.Add(child);
                }

            }
            int totalCnt = childList.Count;
            writer.Write(totalCnt);
            for (int c = 0; c < totalCnt; c++)
            {
                Transform child = childList[c];
                MatExportNode matNode = child.GetComponent<MatExportNode>();
                exportWallPaper(currTrans, child, writer, matNode);
            }
        }

        // Furniture records follow all hierarchy records, in the order the child scan found them.
        int furnitureMarkerCount = furnitureMarkerListInGoList.Count;
        writer.Write(furnitureMarkerCount);

        for (int i = 0; i < furnitureMarkerCount; i++)
        {
            var t = furnitureMarkerListInGoList[i];
            exportFurniture(writer, t.gameObject);
        }

        int furnitureGroupCount = furnitureGroupListInGoList.Count;
        writer.Write(furnitureGroupCount);

        for (int i=0; i<furnitureGroupCount; ++i)
        {
            var fg = furnitureGroupListInGoList[i];
            MyIO.exportFurnitureGroup(fg, writer);

            // We additionaly write furnitures for each furniture group.
            Transform t = fg.transform;
            // Without includeInactive, only active markers are returned, at any depth below the
            // group, including one on the group object itself.
            var fmList = t.GetComponentsInChildren<FurnitureMarker>();
            int subCnt = fmList.Length;
            writer.Write(subCnt);
            for (int j=0; j<subCnt; ++j)
            {
                exportFurniture(writer, fmList[j].gameObject);
            }
        }

        tempWriter = writer;
        if (resetStreamAtEnd) mStream.Position = 0;
        return mStream;
    }

    /// <summary>
    /// Export string "MarkerName", value
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="dm"></param>
    private static void exportDecoMarker(BinaryWriter writer, DecoMarker dm)
    {
        // The enum is written by name as a string.
        DecoType type = dm.DecoType;
        string name = dm.DecoName;

        writer.Write(type.ToString());
        // BinaryWriter.Write(string) throws on null, so a missing name is written as an empty
        // string.
        if (name == null) name = string.Empty;
        writer.Write(name);
    }

    public static void exportApartmentChanged(BinaryWriter writer, int changedFlag, Transform aTrans)
    {

        // Flag bits are tested in a fixed order: transform, UV, renderer, collider, light. For
        // example, a flag with the transform and renderer bits set writes position, rotation and
        // scale, then one bool.
        bool transformChanged = (changedFlag & ApartmentNode.TransformChangedFlag) != 0;

        if (transformChanged)
            exportTransform(writer, aTrans);

        bool UVChanged = (changedFlag & ApartmentNode.UVChangedFlag) != 0;

        if (UVChanged)
            exportUV(writer, aTrans);


        bool RendererEnableFlag = (changedFlag & ApartmentNode.RendererEnableChangedFlag) != 0;
        if (RendererEnableFlag)
        {
            var myRenderer = aTrans.GetComponent<Renderer>();
            writer.Write(myRenderer.enabled);
        }

        bool ColliderEnableFlag = (changedFlag & ApartmentNode.ColliderEnableChangedFlag) != 0;

        if (ColliderEnableFlag)
        {
            var myCollider = aTrans.GetComponent<Collider>();
            writer.Write(myCollider.enabled);
        }

        bool LightChangedFlag = (changedFlag & ApartmentNode.LightChangedFlag) != 0;
        if (LightChangedFlag)
        {
            var myLight = aTrans.GetComponent<Light>();
            // The light is exported with an empty string array as the second argument.
            MyIO.exportSingleLight(myLight, new string[]{}, writer);
        }
    }


    /// <summary>
    /// Values are local, so they are relative to whatever the parent is at export time, including
    /// the temporary parents set by exportArrangementWithIntermediateNode.
    /// </summary>
    public static void exportTransform(BinaryWriter writer, Transform aTrans)
    {
        MyIO.exportVector3(aTrans.localPosition, writer);
        MyIO.exportQuat(aTrans.localRotation, writer);
        MyIO.exportVector3(aTrans.localScale, writer);
    }

    /// <summary>
    /// Writes a presence flag, then the shared mesh's first UV set when a MeshFilter exists.
    /// </summary>
    public static void exportUV(BinaryWriter writer, Transform aTrans)
    {
        MeshFilter meshFilter = aTrans.GetComponent<MeshFilter>();
        if (meshFilter != null)
        {
            writer.Write(true);
            Mesh aMesh = meshFilter.sharedMesh;
            Vector2[] uvs = aMesh.uv;
            MyIO.exportVector2Array(uvs, writer);
        }
        else
        {
            writer.Write(false);
        }
    }

    public static void exportChangedMaterial(BinaryWriter writer, MaterialChangeNode mc)
    {
        // The change type is written by name. Only the Material and Color types carry a payload;
        // any other type writes just the name.
        MaterialChangeNode.ChangeType t = mc.changeType;
        writer.Write(t.ToString());
        if (t == MaterialChangeNode.ChangeType.Material)
        {
            writer.Write(mc.relPath);
        }
        else if (t == MaterialChangeNode.ChangeType.Color)
        {
            MyIO.exportColor(mc.color, writer);
        }
    }


    /// <summary>
    /// Writes material and shader names, then three count-prefixed key/value maps, then scale, then
    /// an optional rough color behind a flag.
    /// </summary>
    public static void exportMaterial(BinaryWriter writer, Material mat, MatExportNode me)
    {
        writer.Write(mat.name);
        writer.Write(mat.shader.name);
        int texCnt = me.texturePathDict.Count;
        writer.Write(texCnt);
        foreach (var pair in me.texturePathDict)
        {
            writer.Write(pair.Key);
            writer.Write(pair.Value);
        }

        int colorCnt = me.colorDict.Count;
        writer.Write(colorCnt);
        foreach (var pair in me.colorDict)
        {
            writer.Write(pair.Key);
            MyIO.exportColor(pair.Value, writer);
        }

        int floatCnt = me.floatDict.Count;
        writer.Write(floatCnt);
        foreach (var pair in me.floatDict)
        {
            writer.Write(pair.Key);
            writer.Write(pair.Value);
        }

        MyIO.exportVector2(me.scale, writer);

        // roughColor is nullable; its value is written only when present.
        if (me.roughColor != null)
        {
            writer.Write(true);
            MyIO.exportColor(me.roughColor.Value, writer);
        }
        else
        {
            writer.Write(false);
        }
    }

    /// <summary>
    /// Writes the node name, its local transform, vertices, triangles and both UV sets (no normals
    /// or tangents), then its shared material with the node's export settings.
    /// </summary>
    private static void exportWallPaper(Transform apartTrans, Transform matTrans, BinaryWriter writer, MatExportNode me)
    {
        writer.Write(matTrans.name);
        exportTransform(writer, matTrans);
        var mf = matTrans.GetComponent<MeshFilter>();
        var m = mf.sharedMesh;
        MyIO.exportVector3Array(m.vertices, writer);
        MyIO.exportIntArray(m.triangles, writer);
        MyIO.exportVector2Array(m.uv, writer);
        MyIO.exportVector2Array(m.uv2, writer);
        MeshRenderer mr = matTrans.GetComponent<MeshRenderer>();
        Material mat = mr.sharedMaterial;
        exportMaterial(writer, mat, me);
    }

    private static void exportSlicedMeshes(BinaryWriter writer)
    {
        if (SliceObjectDatabase.SliceObjMap != null)
        {
            writer.Write(true);
            // Entries whose GameObject compares equal to null, which for Unity objects includes
            // destroyed ones, are dropped before the count is written, so the count matches the
            // entries that follow.
            var prefabRelPathList = new List<string>(SliceObjectDatabase.SliceObjMap.Keys.Where(
                prefabRelPath =>
                {
                    return SliceObjectDatabase.SliceObjMap[prefabRelPath] != null;
                }
                ));
            writer.Write(prefabRelPathList.Count);
            foreach (string prefabRelPath in prefabRelPathList)
            {
                writer.Write(prefabRelPath);
                var go = SliceObjectDatabase.SliceObjMap[prefabRelPath];
                exportMesh(go, writer);
            }
        }
        else
        {
            writer.Write(false);
        }
    }

    /// <summary>
    /// Writes every active transform in the subtree, the root included. Each entry is a name, a
    /// local transform, and a flag followed by mesh data when a MeshFilter is present.
    /// </summary>
    private static void exportTransformAndMesh(GameObject go, BinaryWriter writer)
    {
        Transform[] allTrans = go.GetComponentsInChildren<Transform>();
        int transCnt = allTrans.Length;
        writer.Write(transCnt);
        for (int i = 0; i < transCnt; i++)
        {
            Transform t = allTrans[i];
            writer.Write(t.name);
            exportTransform(writer, t);
            var mf = t.GetComponent<MeshFilter>();
            if (mf != null)
            {
                writer.Write(true);
                exportSingleMesh(mf.sharedMesh, writer);
            }
            else
            {
                writer.Write(false);
            }
        }
    }

    /// <summary>
    /// Writes only a count and raw mesh data, with no names, so a reader can match meshes only by
    /// their order in GetComponentsInChildren.
    /// </summary>
    private static void exportMesh(GameObject go, BinaryWriter writer)
    {
        MeshFilter[] allMeshFilter = go.GetComponentsInChildren<MeshFilter>();
        int transCnt = allMeshFilter.Length;
        writer.Write(transCnt);
        for (int i = 0; i < transCnt; i++)
        {
            MeshFilter mf = allMeshFilter[i];
            exportSingleMesh(mf.sharedMesh, writer);
        }
    }

    /// <summary>
    /// Full mesh layout: vertices, triangles, normals, tangents, uv, uv2.
    /// </summary>
    private static void exportSingleMesh(Mesh mesh, BinaryWriter writer)
    {
        MyIO.exportVector3Array(mesh.vertices, writer);
        MyIO.exportIntArray(mesh.triangles, writer);
        MyIO.exportVector3Array(mesh.normals, writer);
        MyIO.exportVector4Array(mesh.tangents, writer);
        MyIO.exportVector2Array(mesh.uv, writer);
        MyIO.exportVector2Array(mesh.uv2, writer);
    }

    /// <summary>
    /// Go up the tree to find apartmentNode componenet. Return null when it's fail.
    /// </summary>
    /// <param name="aTrans"></param>
    /// <returns></returns>
    private static Transform searchForApartmentNode(Transform aTrans)
    {
        if (aTrans == null)
            return null;
        var apNode = aTrans.GetComponent<ApartmentNode>();
        if (apNode != null)
            return aTrans;
        else
            return searchForApartmentNode(aTrans.parent);
    }

    /// <summary>
    /// Writes the marker string, the active flag, the world-space center, the local transform, and
    /// then the optional export-data, nine-slice, furniture-change, door-frame and light sections
    /// in that order.
    /// </summary>
    private static void exportFurniture(BinaryWriter writer, GameObject go)
    {
        FurnitureMarker fm = go.GetComponent<FurnitureMarker>();
        writer.Write(fm.ToString());

        Transform t = go.transform;

        //we write this value so that, later we can readback and await this node.
        writer.Write(go.activeSelf);

        // The relative mesh child is preferred, and the FURNITURE_MESH child is used when it is
        // missing.
        Transform expectedFurnitureMeshTrans = t.Find(InteConstants.REL_FURNITURE_MESH);

        // There is a legacy model, we should make it down.
        if (expectedFurnitureMeshTrans == null)
            expectedFurnitureMeshTrans = t.Find(InteConstants.FURNITURE_MESH);

        // The center defaults to zero. When there is no mesh child, the exported center is the
        // furniture's own world position, because zero is transformed by its localToWorldMatrix.
        Vector3? center = new Vector3?(Vector3.zero);

        if (expectedFurnitureMeshTrans != null) 
        {
            // A center from Utils.averageCenterRecursive is transformed by the mesh child's
            // matrix; a null result falls back to the mesh child's own origin.
            center = Utils.averageCenterRecursive(expectedFurnitureMeshTrans, Matrix4x4.identity, true, true);
            if (center == null)
                center = new Vector3?(Vector3.zero);
        }

        Matrix4x4 mat = t.localToWorldMatrix;

        if (expectedFurnitureMeshTrans != null)
        {
            mat = expectedFurnitureMeshTrans.localToWorldMatrix;
        }

        Vector3 centerInWorldCoord = mat.MultiplyPoint3x4(center.Value);

        MyIO.exportVector3(centerInWorldCoord, writer);
        MyIO.exportVector3(t.localPosition, writer);
        MyIO.exportQuat(t.localRotation, writer);
        MyIO.exportVector3(t.localScale, writer);

        ExportData exportData = go.GetComponent<ExportData>();

        if (exportData)
        {
            writer.Write(true);
            // The cut values follow only their true flags, so a reader must check each flag before
            // reading its value.
            writer.Write((int)exportData.type);
            writer.Write(exportData.cutInX);
            if (exportData.cutInX)
            {
                writer.Write(exportData.cutXValue);
            }
            writer.Write(exportData.cutInY);
            if (exportData.cutInY) {
                writer.Write(exportData.cutYValue);
            }
        }
        else
        {
            writer.Write(false);
        }

        NineSliceExportNode nineSliceNode = go.GetComponent<NineSliceExportNode>();
        if (nineSliceNode)
        {
            writer.Write(true);
            exportTransformAndMesh(go, writer);
        }
        else
        {
            writer.Write(false);
        }

        // The error is only logged; both sections have already been written.
        if (exportData != null && nineSliceNode != null)
        {
            Debug.LogError("Not allow the ExportData and NineSliceExportNode exist together. " + go.name);
        }

        FurnitureChangeNode furnitureChange = go.GetComponent<FurnitureChangeNode>();

        if (furnitureChange)
        {
            writer.Write(true);
            // Includes inactive transforms, the root first, with no names; a reader must rely on
            // matching hierarchy order.
            Transform[] trans = go.GetComponentsInChildren<Transform>(true);
            int transCnt = trans.Length;
            writer.Write(transCnt);

            for (int i = 0; i < transCnt; i++)
            {
                exportTransform(writer, trans[i]);
            }
        }
        else
        {
            writer.Write(false);
        }

        DoorToFrameNode doorFrame = go.GetComponent<DoorToFrameNode>();
        if (doorFrame)
        {
            writer.Write(true);
            string doorFramePath;

            // A null or empty path is written as an empty string.
            if (!String.IsNullOrEmpty(doorFrame.DoorFramePath))
                doorFramePath = doorFrame.DoorFramePath;
            else
            {
                doorFramePath = string.Empty;
            }
            writer.Write(doorFramePath);
        }
        else
        {
            writer.Write(false);
        }

        Transform lightTrans = go.transform.Find(InteConstants.REL_FURNITURE_LIGHT);

        if (lightTrans != null)
        {
            var lights = lightTrans.GetComponentsInChildren<Light>();
            MyIO.exportLightsProperty(lights, writer);
        }
        else
        {
            // Writes a single int 0 in place of the light data when there is no light child.
            writer.Write(0);
        }
    }

    /// <summary>
    /// Depth-first, parent before children. An object that is not activeSelf stops its whole
    /// subtree, and an object the helper reports as another prefab is left out along with its
    /// subtree.
    /// </summary>
    public static void flattenHierarchy(Object mainPrefab, List<Transform> flatten, ITools_Arrangement_Helper helper, GameObject go)
    {
        bool isActive = go.activeSelf;

        if (!isActive) return;

        bool isAnotherPrefab = helper.Check_isAnotherPrefab(mainPrefab, go);

        if (!isAnotherPrefab)
        {
            Transform trans = go.transform;

            // because we will reparent the children. So we don't call trans.childCount
            // and trans.GetChild everytime. 

            flatten.Add(trans);
            for (int i = 0, childCnt = trans.childCount; i < childCnt; i++)
            {
                Transform child = trans.GetChild(i);
                flattenHierarchy(mainPrefab, flatten, helper, child.gameObject);
            }
        }
    }

    private static Transform changeParent(Transform currParentTrans)
    {
        Transform returnParentTrans = currParentTrans;
        if (currParentTrans != null)
        {
            Transform grandFatherTrans = currParentTrans.parent;
            if (grandFatherTrans != null && grandFatherTrans.name == InteConstants.ROOMS_NODE)
            {
                returnParentTrans = currParentTrans.Find(InteConstants.FURNITURES_NODE);
            }
            else if (grandFatherTrans != null && grandFatherTrans.name == InteConstants.FURNITURE_PLACEMENT)
            {
                Transform greatGrandFatherTrans = grandFatherTrans.parent;
                if (greatGrandFatherTrans != null)
                {
                    Transform greatGreatGrandFatherTrans = greatGrandFatherTrans.parent;
                    if (greatGreatGrandFatherTrans != null && greatGreatGrandFatherTrans.name == "Windowsill")
                    {
                        returnParentTrans = grandFatherTrans.parent;
                    }
                }
            }
        }
        return returnParentTrans;
    }
}
