using UnityEngine;

/// <summary>
/// One downloaded file, from a WWW or from raw bytes, as the Process* loaders read it.
/// </summary>
public class LoadInfo
{
    private WWW www;
    private byte[] data;
    private AssetBundle assetBundle;

    public static explicit operator LoadInfo(WWW www)
    {
        return null == www ? null : new LoadInfo { www = www };
    }

    public static explicit operator LoadInfo(byte[] bytes)
    {
        return null == bytes ? null : new LoadInfo { data = bytes };
    }

    public byte[] bytes
    {
        get { return null != www ? www.bytes : data; }
    }

    public bool hasError
    {
        get { return null != www ? !string.IsNullOrEmpty(www.error) : null == data; }
    }

    public AssetBundle GetAssetBundle()
    {
        if (null == assetBundle)
        {
            assetBundle = null != www ? www.assetBundle : AssetBundle.CreateFromMemoryImmediate(data);
        }
        return assetBundle;
    }

    public T GetMainAsset<T>() where T : Object
    {
        return GetAssetBundle().mainAsset as T;
    }

    public void Unload(bool unloadAllLoadedObjects)
    {
        if (null != assetBundle)
        {
            assetBundle.Unload(unloadAllLoadedObjects);
            assetBundle = null;
        }
    }
}
