namespace Brateza.Message
{
    /// <summary>
    /// A control that shows data page by page.
    /// </summary>
    public interface IPageControl
    {
    }
}
