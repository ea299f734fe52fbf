namespace ApartmentTools.Shape
{
    /// <summary>
    /// Winding of a polygon's vertices.
    /// </summary>
    public enum VertexLoopDir
    {
        Clockwise,
        AntiClockwise
    }
}
