namespace ApartmentTools.Node
{
    /// <summary>
    /// Kind of door.
    /// </summary>
    public enum DoorType
    {
        None
    }
}
