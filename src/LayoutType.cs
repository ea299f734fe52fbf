/// <summary>
/// Layout mode of an ExportData, stored as an Int32 in arrangement files.
/// </summary>
public enum LayoutType
{
}
