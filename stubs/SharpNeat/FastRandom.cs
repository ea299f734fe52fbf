// Stand-in for SharpNeat.Utility.FastRandom (SharpNeat): a xorshift128 pseudo-random generator.
using System;

namespace SharpNeat.Utility
{
    public class FastRandom
    {
        private const double UIntToUnit = 1.0 / 4294967296.0;

        private uint x, y, z, w;

        public FastRandom()
            : this(Environment.TickCount)
        {
        }

        public FastRandom(int seed)
        {
            // Uses the seed as x unchanged, where SharpNeat's FastRandom first mixes it by
            // multiplication.
            x = (uint)seed;
            y = 842502087;
            z = 3579807591;
            w = 273326509;
        }

        public uint NextUInt()
        {
            uint t = x ^ (x << 11);
            x = y;
            y = z;
            z = w;
            w = w ^ (w >> 19) ^ t ^ (t >> 8);
            return w;
        }

        public byte NextByte()
        {
            return (byte)(NextUInt() >> 24);
        }

        public double NextDouble()
        {
            return NextUInt() * UIntToUnit;
        }

        public double NextDoubleNonZero()
        {
            return (NextUInt() + 1.0) * UIntToUnit;
        }
    }
}
