using UnityEngine;

/// <summary>
/// Tells Tools_Arrangement which prefab a scene object comes from.
/// </summary>
public interface ITools_Arrangement_Helper
{
    Object GetMainPrefab(GameObject go);

    bool Check_isAnotherPrefab(Object mainPrefab, GameObject go);
}
