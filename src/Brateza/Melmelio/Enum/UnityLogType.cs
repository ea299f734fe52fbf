namespace Brateza.Melmelio.Enum
{
    /// <summary>
    /// Category of an uploaded log entry, sent as its number.
    /// </summary>
    public enum UnityLogType
    {
    }
}
