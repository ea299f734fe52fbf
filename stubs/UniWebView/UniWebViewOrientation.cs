// Stand-in for UniWebView 2 UniWebViewOrientation: the screen orientation passed when the insets are asked for.
public enum UniWebViewOrientation
{
    Portrait,
    LandScape,
}
