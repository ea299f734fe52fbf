using UnityEngine;

/// <summary>
/// The Utils helpers in the extension form that the apartment tools call on a Transform.
/// </summary>
public static class UtilsExtension
{
    public static string getChainName(this Transform aTrans)
    {
        return Utils.getChainName(aTrans);
    }

    public static Transform searchTransByPrefix(this Transform trans, string prefix)
    {
        return Utils.searchTransByPrefix(trans, prefix);
    }

    public static MyBound findMinMaxRecursive(this Transform aTrans, Matrix4x4 parentMat)
    {
        return Utils.findMinMaxRecursive(aTrans, parentMat);
    }

    public static Mesh GetMesh(this Transform aTrans)
    {
        return Utils.GetMesh(aTrans);
    }
}
