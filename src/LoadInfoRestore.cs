/*
 * A component that only stores loaded settings as serialized fields and has no behavior. The seven
 * strings start empty rather than null, and both flags default to false.
 */
using System;
using UnityEngine;
using ApartmentTools.Node;

/// <summary>
/// 恢复到Level.xml载入的属性信息
/// </summary>
public class LoadInfoRestore : MonoBehaviour
{
    public Boolean needReplace;
    public Boolean Active;

    public String apartmentBase = string.Empty;
    public String furnitureBase = string.Empty;
    public String arrangeFileBase = string.Empty;
    public String designFileBase = string.Empty;
    public String originalStyle = string.Empty;
    public string ApartmentInfo = string.Empty;
    public string StyleInfo = string.Empty;

    public LoadInfoRestore()
    {
    }

}
