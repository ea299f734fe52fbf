/*
 * Stores a mesh with the local position, rotation and scale to place it. The static helpers walk
 * up the transform hierarchy to the nearest node, itself included, that carries a FurnitureMarker,
 * then prepare that node by removing its ExportData and making sure it has a NineSliceExportNode.
 */
using UnityEngine;

public class NineSliceInfo
{
    public Mesh mesh;

    public Vector3 localPosition;
    public Quaternion localRotation;
    public Vector3 localScale;

    public NineSliceInfo(Mesh mesh, Vector3 localPosition, Quaternion localRotation, Vector3 localScale)
    {
        this.mesh = mesh;

        this.localPosition = localPosition;
        this.localRotation = localRotation;
        this.localScale = localScale;
    }

    /// <summary>
    /// Iterative form of SearchForFurnitureNode with the same result; furnTrans stays null when no
    /// ancestor carries a FurnitureMarker.
    /// </summary>
    public static void FindFurnitureNode(Transform aTrans, out Transform furnTrans)
    {
        furnTrans = null;

        bool found = false;
        while (null != aTrans && !found)
        {
            FurnitureMarker marker = aTrans.GetComponent<FurnitureMarker>();
            if (null == marker)
            {
                aTrans = aTrans.parent;
            }
            else
            {
                found = true;
                furnTrans = aTrans;
            }
        }
    }

    /// <summary>
    /// A null transform does nothing. DestroyImmediate removes the component at once rather than at
    /// frame end. An added NineSliceExportNode starts with a null infoDict.
    /// </summary>
    public static void PostProcessForCut(Transform furnTrans)
    {
        if (null != furnTrans)
        {
            ExportData exportData = furnTrans.GetComponent<ExportData>();
            if (null != exportData)// remove export data from prefab
            {
                GameObject.DestroyImmediate(exportData);
            }
            NineSliceExportNode sliceNode = furnTrans.GetComponent<NineSliceExportNode>();
            if (null == sliceNode)
            {
                furnTrans.gameObject.AddComponent<NineSliceExportNode>();
            }
        }
    }

    /// <summary>
    /// Recursive version: returns the first transform from aTrans upward with a FurnitureMarker, or
    /// null after passing the root.
    /// </summary>
    public static Transform SearchForFurnitureNode(Transform aTrans)
    {
        if (null == aTrans)
        {
            return null;
        }
        FurnitureMarker marker = aTrans.GetComponent<FurnitureMarker>();
        if (null != marker)
        {
            return aTrans;
        }
        else
        {
            return SearchForFurnitureNode(aTrans.parent);
        }
    }
}
