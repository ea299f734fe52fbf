namespace ApartmentTools.Shape
{
    /// <summary>
    /// Which side of an edge its normal points to, relative to the polygon's winding.
    /// </summary>
    public enum Edge2DNormalDirection
    {
        Toward,
        Opposite
    }
}
