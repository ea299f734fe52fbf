/*
 * Default helper: GetMainPrefab returns null, and Check_isAnotherPrefab reports furniture markers
 * and non-apartment material export nodes as separate prefabs. flattenHierarchy then skips them,
 * and exportArrangement's child scan exports them instead.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Default implementation. It's for editor
/// </summary>
public class Tools_Arrangement_Helper : ITools_Arrangement_Helper
{
    #region ITools_Arrangement_Helper Members

    public Object GetMainPrefab(GameObject go)
    {
        return null;
    }

    public bool Check_isAnotherPrefab(Object mainPrefab, GameObject go)
    {
        bool isOurFurniture = false;

        FurnitureMarker fm = go.GetComponent<FurnitureMarker>();
        isOurFurniture = fm != null;
        
        if (!isOurFurniture)
        {
            MatExportNode matNode = go.GetComponent<MatExportNode>();
            ApartmentNode apartNode = go.GetComponent<ApartmentNode>();
            isOurFurniture = matNode != null && apartNode == null;
        }
        return isOurFurniture;
    }

    #endregion


}
