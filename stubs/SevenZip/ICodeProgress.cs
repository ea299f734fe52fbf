// Stand-in for the LZMA SDK for C# (SevenZip core): the progress callback of a coder.
namespace SevenZip
{
    public interface ICodeProgress
    {
        void SetProgress(long inSize, long outSize);
    }
}
