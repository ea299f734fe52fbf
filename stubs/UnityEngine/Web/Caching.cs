// Stand-in for UnityEngine.Caching (Unity 4 API), headless: the bundle cache of LoadFromCacheOrDownload, which this program never fills, so cleaning it always succeeds.
namespace UnityEngine
{
    public sealed class Caching
    {
        private Caching()
        {
        }

        public static bool CleanCache()
        {
            return true;
        }
    }
}
