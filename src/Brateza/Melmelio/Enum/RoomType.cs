namespace Brateza.Melmelio.Enum
{
    /// <summary>
    /// Kind of apartment. The server sends it as a number: Normal = 0, Combination = 1.
    /// </summary>
    public enum RoomType
    {
        Normal = 0,
        Combination = 1
    }
}
