// Stand-in for the LZMA SDK for C# (SevenZip core): the progress callback in the coders'
// signatures; the project passes none, so the coders report no progress.
namespace SevenZip
{
    public interface ICodeProgress
    {
        void SetProgress(long inSize, long outSize);
    }
}
