// Stand-in for UniWebView 2 UniWebViewMessage: a navigation to a registered url scheme, passed to the script instead of being loaded.
public struct UniWebViewMessage
{
    private readonly string mRawMessage;

    public UniWebViewMessage(string rawMessage)
    {
        mRawMessage = rawMessage;
    }

    public string rawMessage
    {
        get { return mRawMessage; }
    }
}
