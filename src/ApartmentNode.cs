/*
 * Records an object's pending changes as bits in changedFlag. Each flag constant is a distinct
 * power of two, so flags combine with | and are tested with &.
 */
using UnityEngine;
using ApartmentTools.Shape;

public class ApartmentNode : MonoBehaviour{
	public static readonly int TransformChangedFlag = 1;
	public static readonly int UVChangedFlag = 2;
	public static readonly int UV2ChangedFlag = 4;
	public static readonly int NormalChangedFlag = 8;
	public static readonly int TangentChangedFlag = 16;
	public static readonly int VerticeAndTriangleChangedFlag = 32;
	public static readonly int RendererEnableChangedFlag = 64;
	public static readonly int ColliderEnableChangedFlag = 128;
    public static readonly int MeshColliderChangedFlag = 256;
	public static readonly int LightChangedFlag = 512;
    /// <summary>
    /// For example, TransformChangedFlag | UVChangedFlag stores 3.
    /// </summary>
    public int changedFlag;
}
