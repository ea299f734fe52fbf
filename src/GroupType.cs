/// <summary>
/// Kind of furniture set, stored by name in arrangement files.
/// </summary>
public enum GroupType
{
    None,
    BedSet
}
