using UnityEngine;

/// <summary>
/// Starts downloads of furniture asset bundles, kept per brand under the furniture base.
/// </summary>
public static class Loader
{
    public static WWW LoadAssetBundle(string basePath, string brand, string prefabName, string ext, string query)
    {
        return new WWW(basePath + brand + "/" + prefabName + ext + query);
    }
}
