/// <summary>
/// Player-side copy of the editor's shader property kinds, in the editor's order, since
/// FacadeProperty keeps them as serialized numbers: Color = 0, Vector = 1, Float = 2, Range = 3,
/// TexEnv = 4.
/// </summary>
public enum ShaderPropertyType
{
    Color = 0,
    Vector = 1,
    Float = 2,
    Range = 3,
    TexEnv = 4
}
