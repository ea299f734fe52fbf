// Stand-in for com.google.zxing (the old C# port of ZXing): the text read from a code.
namespace com.google.zxing
{
    public sealed class Result
    {
        private readonly string text;

        internal Result(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return text; }
        }
    }
}
