namespace Brateza.Melmelio.Enum
{
    /// <summary>
    /// How far a scheme is arranged. Exchanged with the server as a number: Original = 0,
    /// Arranging = 1.
    /// </summary>
    public enum ArrangeStep
    {
        Original = 0,
        Arranging = 1
    }
}
