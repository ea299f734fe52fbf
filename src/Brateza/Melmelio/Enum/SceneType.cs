namespace Brateza.Melmelio.Enum
{
    /// <summary>
    /// Kind of scene. The server sends it as a number: AutoArrange = 0, AutoArrangeNoLightMap = 1,
    /// SingleStyleDemo = 2, DemoList = 3.
    /// </summary>
    public enum SceneType
    {
        AutoArrange = 0,
        AutoArrangeNoLightMap = 1,
        SingleStyleDemo = 2,
        DemoList = 3
    }
}
