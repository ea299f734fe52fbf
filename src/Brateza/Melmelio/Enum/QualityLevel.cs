namespace Brateza.Melmelio.Enum
{
    /// <summary>
    /// Requested render quality. The numbers follow Unity's quality presets and are kept in the
    /// saved Setting: Beautiful = 4, Fantastic = 5.
    /// </summary>
    public enum QualityLevel
    {
        Beautiful = 4,
        Fantastic = 5
    }
}
