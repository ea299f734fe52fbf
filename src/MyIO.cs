/*
 * Reads and writes geometry, transform, colour, light and scene-group data as raw binary through
 * BinaryWriter and BinaryReader. Arrays are stored as an int32 count followed by the elements, and
 * vectors, quaternions and colours as consecutive 32-bit floats. Array readers first pass the
 * count through readArrayLength, which rejects negative counts and, on seekable streams, counts
 * larger than the bytes left. No record carries a type tag or field names, so every import method
 * must read its fields in exactly the order the matching export wrote them, or every later read in
 * the stream is shifted.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// 几何体数组，需要 极限 读写速度
/// </summary>
public class MyIO
{
    /// <summary>
    /// 写整数数组
    /// </summary>
    public static void exportIntArray(int[] vec, BinaryWriter writer)
    {
        // A null array is written as count 0, the same bytes as an empty array, so the reader
        // cannot tell the two apart.
        if (vec == null)
        {
            writer.Write(0);
            return;
        }

        int num = vec.Length;
        writer.Write(num);
        for (int i = 0; i < num; i++)
        {
            writer.Write(vec[i]);
        }
    }

    /// <summary>
    /// 读整数数组
    /// </summary>
    public static int[] importIntArray(BinaryReader reader, bool useNullIfEmpty = false)
    {
        // 4 is the byte size of one int32, letting readArrayLength reject a count the remaining
        // bytes cannot hold before the array is allocated.
        int num = readArrayLength(reader, 4);

        // A zero count gives null only when the caller opts in; otherwise it gives an empty array.
        if (useNullIfEmpty == true && num == 0)
            return null;

        var vec = new int[num];
        for (int i = 0; i < num; i++)
        {
            vec[i] = reader.ReadInt32();
        }

        return vec;
    }

    /// <summary>
    /// 写两维向量数组
    /// </summary>
    public static void exportVector2Array(Vector2[] vec, BinaryWriter writer)
    {
        if (vec == null)
        {
            writer.Write(0);
            return;
        }

        int num = vec.Length;
        writer.Write(num);
        for (int i = 0; i < num; i++)
        {
            exportVector2(vec[i], writer);
        }
    }

    /// <summary>
    /// 读两维向量数组
    /// </summary>
    public static Vector2[] importVector2Array(BinaryReader reader, bool useNullIfEmpty = false)
    {
        // 8 bytes per element: two 32-bit floats, as exportVector2 writes them.
        int num = readArrayLength(reader, 8);

        if (useNullIfEmpty == true && num == 0)
            return null;

        var vec = new Vector2[num];
        for (int i = 0; i < num; i++)
        {
            vec[i] = importVector2(reader);
        }

        return vec;
    }

    /// <summary>
    /// 写三维向量数组
    /// </summary>
    public static void exportVector3Array(Vector3[] vec, BinaryWriter writer)
    {
        if (vec == null)
        {
            writer.Write(0);
            return;
        }

        int num = vec.Length;
        writer.Write(num);
        for (int i = 0; i < num; i++)
        {
            exportVector3(vec[i], writer);
        }
    }

    /// <summary>
    /// 读三维向量数组
    /// </summary>
    public static Vector3[] importVector3Array(BinaryReader reader, bool useNullIfEmpty = false)
    {
        // 12 bytes per element: three 32-bit floats, as exportVector3 writes them.
        int num = readArrayLength(reader, 12);

        if (useNullIfEmpty == true && num == 0)
            return null;

        var vec = new Vector3[num];
        for (int i = 0; i < num; i++)
        {
            vec[i] = importVector3(reader);
        }

        return vec;
    }

    /// <summary>
    /// 写四维向量数组
    /// </summary>
    public static void exportVector4Array(Vector4[] vec, BinaryWriter writer)
    {
        if (vec == null)
        {
            writer.Write(0);
            return;
        }

        int num = vec.Length;
        writer.Write(num);
        for (int i = 0; i < num; i++)
        {
            exportVector4(vec[i], writer);
        }
    }

    /// <summary>
    /// 读四维向量数组
    /// </summary>
    public static Vector4[] importVector4Array(BinaryReader reader, bool useNullIfEmpty = false)
    {
        // 16 bytes per element: four 32-bit floats, as exportVector4 writes them.
        int num = readArrayLength(reader, 16);

        if (useNullIfEmpty == true && num == 0)
            return null;

        var vec = new Vector4[num];
        for (int i = 0; i < num; i++)
        {
            vec[i] = importVector4(reader);
        }

        return vec;
    }

    /// <summary>
    /// 读数组长度，并确认剩余数据足够
    /// </summary>
    private static int readArrayLength(BinaryReader reader, int elementSize)
    {
        // Consumes the 4-byte count, so the stream is left at the first element for the caller's
        // loop.
        int num = reader.ReadInt32();
        // A negative count throws InvalidDataException rather than reaching the array allocation.
        if (num < 0)
            throw new InvalidDataException("Invalid array length: " + num);

        Stream stream = reader.BaseStream;
        // The size check runs only on seekable streams, because Length and Position are only
        // available there. The long cast keeps the product from overflowing int; e.g. a count of
        // 600,000,000 with 12-byte elements needs 7.2 billion bytes, beyond the int range.
        if (stream.CanSeek && (long)num * elementSize > stream.Length - stream.Position)
            throw new EndOfStreamException("Array length exceeds remaining data: " + num);

        return num;
    }

    /// <summary>
    /// 写四维向量
    /// </summary>
    public static void exportVector4(Vector4 vec, BinaryWriter writer)
    {
        // Writes x, y, z, w in that order, 16 bytes in all, matching the element size
        // importVector4Array checks.
        writer.Write(vec.x);
        writer.Write(vec.y);
        writer.Write(vec.z);
        writer.Write(vec.w);
    }

    /// <summary>
    ///  读四维向量
    /// </summary>
    public static Vector4 importVector4(BinaryReader reader)
    {
        // Reads the four floats in the order exportVector4 writes them and assigns every field
        // before the struct is returned.
        Vector4 vec;
        vec.x = reader.ReadSingle();
        vec.y = reader.ReadSingle();
        vec.z = reader.ReadSingle();
        vec.w = reader.ReadSingle();
        return vec;
    }

    /// <summary>
    ///  写三维向量
    /// </summary>
    public static void exportVector3(Vector3 vec, BinaryWriter writer)
    {
        // Writes x, y, z, 12 bytes, in the order importVector3 reads them.
        writer.Write(vec.x);
        writer.Write(vec.y);
        writer.Write(vec.z);
    }

    /// <summary>
    /// 读三维向量
    /// </summary>
    public static Vector3 importVector3(BinaryReader reader)
    {
        // Assigns all three fields directly from consecutive floats, matching exportVector3.
        Vector3 vec;
        vec.x = reader.ReadSingle();
        vec.y = reader.ReadSingle();
        vec.z = reader.ReadSingle();
        return vec;
    }

    /// <summary>
    /// 写两维向量
    /// </summary>
    public static void exportVector2(Vector2 vec, BinaryWriter writer)
    {
        // Writes x then y, 8 bytes, matching importVector2.
        writer.Write(vec.x);
        writer.Write(vec.y);
    }

    /// <summary>
    /// 读两维向量
    /// </summary>
    public static Vector2 importVector2(BinaryReader reader)
    {
        Vector2 vec;
        vec.x = reader.ReadSingle();
        vec.y = reader.ReadSingle();
        return vec;
    }

    /// <summary>
    /// 写四元数
    /// </summary>
    public static void exportQuat(Quaternion quat, BinaryWriter writer)
    {
        // Stores the quaternion in x, y, z, w order, the same 16-byte layout as a Vector4.
        writer.Write(quat.x);
        writer.Write(quat.y);
        writer.Write(quat.z);
        writer.Write(quat.w);
    }

    /// <summary>
    /// 读四元数
    /// </summary>
    public static Quaternion importQuat(BinaryReader reader)
    {
        // The values come back exactly as stored, with no normalisation applied.
        Quaternion quat;
        quat.x = reader.ReadSingle();
        quat.y = reader.ReadSingle();
        quat.z = reader.ReadSingle();
        quat.w = reader.ReadSingle();
        return quat;
    }

    public static void exportColor(Color color, BinaryWriter writer)
    {
        // Writes r, g, b, a as four floats, 16 bytes.
        writer.Write(color.r);
        writer.Write(color.g);
        writer.Write(color.b);
        writer.Write(color.a);
    }

    public static Color importColor(BinaryReader reader)
    {
        // Reads the channels in the order exportColor writes them.
        Color color;
        color.r = reader.ReadSingle();
        color.g = reader.ReadSingle();
        color.b = reader.ReadSingle();
        color.a = reader.ReadSingle();
        return color;
    }

    /// <summary>
    /// 写纹理
    /// </summary>
    public static void exportRoughBin(Color color, int width, int height, TextureFormat textureFormat, BinaryWriter writer)
    {
        // Record layout: a 16-byte colour, int32 width, int32 height, then an int32 format code.
        exportColor(color, writer);
        writer.Write(width);
        writer.Write(height);
        MyTextureFormat fmt = TextureFormatExchange.GetMyTextureFormat(textureFormat);
        // An unsupported format is only logged, and its code is still written below.
        if (fmt == MyTextureFormat.UNSUPPPRTED)
        {
            Debug.LogError(string.Format("{0} 是不被支持的贴图格式，请尝试重新导入贴图。", textureFormat));
        }
        // The project's own MyTextureFormat value is stored, not Unity's TextureFormat;
        // importRoughBin maps it back through TextureFormatExchange.
        writer.Write((int)fmt);
    }

    /// <summary>
    /// 读纹理
    /// </summary>
    public static void importRoughBin(out Color color, out int width, out int height, out TextureFormat textureFormat, BinaryReader reader)
    {
        // Reads colour, width, height and format code in the order exportRoughBin writes them.
        color = importColor(reader);
        width = reader.ReadInt32();
        height = reader.ReadInt32();
        MyTextureFormat fmt = (MyTextureFormat)reader.ReadInt32();
        // textureFormat is whatever TextureFormatExchange produces for the stored code.
        TextureFormatExchange.TryGetTextureFormat(fmt, out textureFormat);
    }

    #region new lightmap class
    /// <summary>
    /// The array form writes a count, then an int32 lightmap index and a 16-byte tiling offset per
    /// renderer.
    /// </summary>
    public static void exportLightMapIdxAndOffset(Renderer[] renderers, BinaryWriter writer)
    {
        writer.Write(renderers.Length);
        foreach (var rdr in renderers)
        {
            writer.Write(rdr.lightmapIndex);
            exportVector4(rdr.lightmapTilingOffset, writer);
        }
    }

    /// <summary>
    /// The single-renderer form writes no count; importLightMapIdxAndOffset reads this form.
    /// </summary>
    public static void exportLightMapIdxAndOffset(Renderer rdr, BinaryWriter writer)
    {
        writer.Write(rdr.lightmapIndex);
        exportVector4(rdr.lightmapTilingOffset, writer);
    }

    public static void importLightMapIdxAndOffset(Renderer rdr, BinaryReader reader, int lightmapIndexOffset = 0)
    {
        // Both values are read before rdr is checked, so the stream advances by the same 20 bytes
        // even when the renderer is missing.
        int index = reader.ReadInt32();
        Vector4 offset = importVector4(reader);
        if (rdr)
        {
            // Negative indices, such as -1, are kept as they are; others are shifted, e.g. index 2
            // with lightmapIndexOffset 5 becomes 7.
            if (index >= 0)
            {
                index += lightmapIndexOffset;
            }
            rdr.lightmapIndex = index;
            rdr.lightmapTilingOffset = offset;
        }
    }

    /// <summary>
    /// Writes a count, then intensity and range (8 bytes) for each light.
    /// </summary>
    public static void exportLightsProperty(Light[] lights, BinaryWriter writer)
    {
        writer.Write(lights.Length);
        foreach (var light in lights)
        {
            exportLightProperty(light, writer);
        }
    }

    public static void exportLightProperty(Light light, BinaryWriter writer)
    {
        writer.Write(light.intensity);
        writer.Write(light.range);
    }

    /// <summary>
    /// Each light is written with an empty list of valid cookies, so any light that has a cookie
    /// logs an error, though its name is still written.
    /// </summary>
    public static void exportFullLightsProperty(Light[] lights, BinaryWriter writer)
    {
        writer.Write(lights.Length);
        foreach (var light in lights)
        {
            exportSingleLight(light, new string[0], writer);
        }
    }

    /// <summary>
    /// Reads the count, then adds one new Light component to go for each record and fills it from
    /// the stream.
    /// </summary>
    public static void importFullLightsProperty_addMode(GameObject go, BinaryReader reader)
    {
        int num = reader.ReadInt32();
        for (int i = 0; i < num; i++)
        {
            Light light = go.AddComponent<Light>();
            importSingleLight(light, reader);
        }
    }

    /// <summary>
    /// Field order here must match importSingleLight exactly: type, colour, intensity, shadow
    /// settings, range, spot angle, render mode, culling mask, lightmapped flag, cookie name.
    /// </summary>
    public static void exportSingleLight(Light light, string[] validLightCookie, BinaryWriter writer)
    {
        writer.Write((int)light.type);
        exportColor(light.color, writer);
        writer.Write(light.intensity);
        writer.Write((int)light.shadows);
        writer.Write(light.shadowStrength);
        writer.Write(light.shadowBias);
        writer.Write(light.shadowSoftness);
        writer.Write(light.shadowSoftnessFade);
        writer.Write(light.range);
        writer.Write(light.spotAngle);
        writer.Write((int)light.renderMode);
        writer.Write(light.cullingMask);
        // The bool is written as a single byte, read back with ReadBoolean.
        writer.Write(light.alreadyLightmapped);
        // The cookie is stored by texture name only, and an empty string stands for no cookie.
        var cookieTex = light.cookie;
        if (cookieTex != null)
        {
            string cookieTexName = cookieTex.name;
            // A name missing from validLightCookie is logged but still written to the stream.
            if (System.Array.IndexOf(validLightCookie, cookieTexName) == -1)
            {
                Debug.LogError("Light cookie is not valid.");
            }
            writer.Write(cookieTexName);
        }
        else
        {
            writer.Write(string.Empty);
        }
    }

    public static void importSingleLight(Light light, BinaryReader reader)
    {
        // Every field is read before light is checked for null, so the record is fully consumed
        // either way.
        LightType lightType = (LightType)reader.ReadInt32();
        Color colorLight = importColor(reader);
        float lightIntensity = reader.ReadSingle();
        LightShadows l_shadows = (LightShadows)reader.ReadInt32();
        float l_shadowStrength = reader.ReadSingle();
        float l_shadowBias = reader.ReadSingle();
        float l_shadowSoftness = reader.ReadSingle();
        float l_shadowSoftnessFade = reader.ReadSingle();
        float lightRange = reader.ReadSingle();
        float lightSpotAngle = reader.ReadSingle();
        LightRenderMode lightRenderMode = (LightRenderMode)reader.ReadInt32();
        int lightCullingMask = reader.ReadInt32();
        bool alreadyLightmapped = reader.ReadBoolean();
        // ReadString matches BinaryWriter's length-prefixed string from exportSingleLight.
        string cookieTexName = reader.ReadString();

        if (light != null)
        {
            light.type = lightType;
            light.color = colorLight;
            light.intensity = lightIntensity;
            light.shadows = l_shadows;
            light.shadowStrength = l_shadowStrength;
            light.shadowBias = l_shadowBias;
            light.shadowSoftness = l_shadowSoftness;
            light.shadowSoftnessFade = l_shadowSoftnessFade;
            light.range = lightRange;
            light.spotAngle = lightSpotAngle;
            light.renderMode = lightRenderMode;
            light.cullingMask = lightCullingMask;
            light.alreadyLightmapped = alreadyLightmapped;
            // The cookie is resolved by name through Tools_ModelImporter.lightCookieDict; if the
            // dictionary is null or lacks the name, an error is logged and the light's cookie is
            // left unchanged.
            if (!string.IsNullOrEmpty(cookieTexName))
            {
                if (Tools_ModelImporter.lightCookieDict != null && Tools_ModelImporter.lightCookieDict.ContainsKey(cookieTexName))
                {
                    var cookieTex = Tools_ModelImporter.lightCookieDict[cookieTexName];
                    light.cookie = cookieTex;
                }
                else
                {
                    Debug.LogError("Cannot find light cookie : " + cookieTexName);
                }
            }
        }
    }
    #endregion
    #region FurnitureGroup

    public static void exportFurnitureGroup(FurnitureGroup fg, BinaryWriter writer)
    {
        // The group type is stored as its enum name, not its numeric value.
        writer.Write(fg.type.ToString());
    }

    public static void importFurnitureGroup(FurnitureGroup fg, BinaryReader reader)
    {
        string fTypeString = reader.ReadString();
        try
        {
            // Enum.Parse throws on a name that is not a member of GroupType.
            fg.type = (GroupType)System.Enum.Parse(typeof(GroupType), fTypeString);
        }
        catch (System.Exception e)
        {
            // On a parse failure the group falls back to GroupType.None and both the exception and
            // the offending string are logged.
            fg.type = GroupType.None;
            Debug.LogException(e);
            Debug.LogError("Cannot convert to GroupType , Type : " + fTypeString + " !");
        }
    }
    #endregion
}
