// Stand-in for com.google.zxing (the old C# port of ZXing): thrown when no code can be read.
using System;

namespace com.google.zxing
{
    public sealed class ReaderException : Exception
    {
        internal ReaderException(string message)
            : base(message)
        {
        }
    }
}
