namespace Brateza.Web.Enum
{
    /// <summary>
    /// Result of one server request.
    /// </summary>
    public enum ServerResponse
    {
        Success,
        Fail
    }
}
