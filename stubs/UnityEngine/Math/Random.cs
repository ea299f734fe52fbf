// Stand-in for UnityEngine.Random (Unity 4 API), headless: a shared pseudo-random generator.
namespace UnityEngine
{
    public sealed class Random
    {
        private static readonly System.Random generator = new System.Random();
        private static readonly object sync = new object();

        private const long Steps = 1L << 24;

        public static float value
        {
            get
            {
                lock (sync)
                {
                    return (float)(generator.NextInt64(0, Steps + 1) / (double)Steps);
                }
            }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            long span = (long)max - min;
            long offset;
            lock (sync)
            {
                offset = generator.NextInt64(0, span > 0 ? span : -span);
            }
            return span > 0 ? (int)(min + offset) : (int)(min - offset);
        }
    }
}
