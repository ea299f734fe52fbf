/*
 * Two-way mapping between Unity's TextureFormat and MyTextureFormat that covers only ARGB32 and
 * RGBA32. Any other format maps to UNSUPPPRTED in one direction and to a false result in the
 * other. Both methods are static.
 */
using UnityEngine;

/// <summary>
/// 格式化unity的枚举类型TextureFormat,即更改其字符串表示
/// </summary>
public class TextureFormatExchange
{

    #region Static Methods (2) 

    /// <summary>
    /// 将UNITY自身的格式转换为项目使用的格式
    /// </summary>
    /// <param name="textureFormat">UNITY自身格式</param>
    /// <returns></returns>
    public static MyTextureFormat GetMyTextureFormat(TextureFormat textureFormat)
    {
        switch (textureFormat)
        {
            case TextureFormat.ARGB32:
                return MyTextureFormat.ARGB32;
            case TextureFormat.RGBA32:
                return MyTextureFormat.RGBA32;
            // E.g. TextureFormat.DXT1 gives MyTextureFormat.UNSUPPPRTED.
            default:
                return MyTextureFormat.UNSUPPPRTED;
        }

    }

    /// <summary>
    /// 尝试获取MyTextureFormat对应的TextureFormat
    /// </summary>
    /// <param name="myTextureFormat">自定义格式</param>
    /// <param name="textureFormat">UNITY格式</param>
    /// <returns></returns>
    public static bool TryGetTextureFormat(MyTextureFormat myTextureFormat, out TextureFormat textureFormat)
    {
        switch (myTextureFormat)
        {
            case MyTextureFormat.RGBA32:
                textureFormat = TextureFormat.RGBA32;
                break;
            case MyTextureFormat.ARGB32:
                textureFormat = TextureFormat.ARGB32;
                break;
            default:
                // An out parameter must be assigned on every path, so Alpha8 is only a filler;
                // callers must check the false return before using it.
                textureFormat = TextureFormat.Alpha8;
                return false;
        }

        return true;
    }

    #endregion Static Methods 

    /// <summary>
    /// The public constructor is empty, and instances carry no state.
    /// </summary>
    public TextureFormatExchange()
    {
    }
}
