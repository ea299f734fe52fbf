namespace Brateza.Log
{
    /// <summary>
    /// Log severity, from the least to the most severe.
    /// </summary>
    public enum Level
    {
        Info,
        Warning,
        Error,
        Fatal
    }
}
