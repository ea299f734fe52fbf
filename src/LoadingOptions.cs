/// <summary>
/// Stage of a scene load, each with its share of the progress bar.
/// </summary>
public enum LoadingOptions
{
    Main,
    Furnitures,
    Textures
}
