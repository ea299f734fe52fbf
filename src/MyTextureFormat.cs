/// <summary>
/// The project's own texture format code. Written to files as an Int32: UNSUPPPRTED = 0,
/// ARGB32 = 1, RGBA32 = 2.
/// </summary>
public enum MyTextureFormat
{
    UNSUPPPRTED = 0,
    ARGB32 = 1,
    RGBA32 = 2
}
