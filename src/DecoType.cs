/// <summary>
/// Kind of decoration marker, stored by name in arrangement files.
/// </summary>
public enum DecoType
{
    FlowPoint,
    DroplightHeightPt,
    FixedDroplightPt
}
