/*
 * Serializable record of four strings: brand, type, prefabName, mayaName.
 */
using UnityEngine;

[System.Serializable]
public class UploadItem
{
    public string brand;
    public string type;
    public string prefabName;
    public string mayaName;
}
