/*
 * Pairs a texture with a path; the helper turns both slash kinds into underscores, e.g.
 * "a/b\c.png" to "a_b_c.png".
 */
using UnityEngine;

public class TextureInfo
{
    public string path;
    public Texture texture;

    public static string textureRelPathToFileName(string originalPath)
    {
        return originalPath.Replace("/", "_").Replace("\\", "_");
    }
}
