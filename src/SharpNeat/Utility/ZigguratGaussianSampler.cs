using System;

namespace SharpNeat.Utility
{
    /// <summary>
    /// Draws standard normal samples with the Ziggurat method over 128 precomputed blocks; the
    /// tables are built once in the constructor.
    /// </summary>
    public class ZigguratGaussianSampler
    {
        readonly FastRandom _rng;
        private const int __blockCount = 128;

        // Marsaglia & Tsang's magic R constant, used to define recursion down the left side
        // of the distribution towards its tail.
        private const double __R = 3.442619855899;

        // Area of each block of the 128 blocks, being 127 rectangles topped by a curved region.
        private const double __A = 0.00991256303526217;

        // Look-up tables for the Ziggurat. LUTs x and y.
        readonly double[] _x, _y;

        // LUT stored as 32-bit unsigned int x components. Used as an optimization to avoid
        // a cast to double and a multiplication in a hot path.
        readonly uint[] _xComp;

        // Multiplier used to transform a random unsigned integer x component value into a double
        // precision number. The result is a value in the range [0,1].
        const double __UIntToU = 2.3283064370807974E-10;

        readonly double _A_Div_Y0;

        public ZigguratGaussianSampler()
            : this(new FastRandom())
        {}

        public ZigguratGaussianSampler(int seed)
            : this(new FastRandom(seed))
        {}

        /// <summary>
        /// Construct an instance with the provided RNG source.
        /// </summary>
        public ZigguratGaussianSampler(FastRandom rng)
        {
            _rng = rng;

            // allocate look-up tables.
            _x = new double[__blockCount+1];
            _y = new double[__blockCount];

            // Calculate values for the top of the LUT. The left-most section and leftover area are handle specially.
            _x[0] = __R;
            _y[0] = GaussianPdfDenorm(__R);

            // Handle the leftover area for x=0.
            _x[1] = __R;
            // Each y step adds A/x, so that each block has width x and height step, giving area A.
            _y[1] = _y[0] + __A/_x[1];

            // General case.
            for(int i=2; i < __blockCount; i++)
            {
                _x[i] = GaussianPdfDenormInv(_y[i-1]);
                _y[i] = _y[i-1] + __A/_x[i];
            }

            // Set the last element in the x array to zero.
            _x[__blockCount] = 0.0;

            // Some extra precalcs for the first block/rectangle.
            _A_Div_Y0 = __A/_y[0];

            // Populate the x-component LUT.
            _xComp = new uint[__blockCount];
            // The first entry is scaled differently from the rest because block 0's rectangle
            // width is A/y0 rather than R, so this is the fraction of draws that land inside it
            // instead of in the tail.
            _xComp[0] = (uint)((__R * _y[0] / __A) * uint.MaxValue);
            for(int i=1; i < __blockCount-1; i++)
            {   
                // Entry i is the ratio x[i+1]/x[i], scaled to 32 bits; a draw below it lies fully
                // under the next block up and needs no PDF test.
                _xComp[i] = (uint)(_x[i+1]/_x[i] * uint.MaxValue);
            }
            // The top block has x[128] = 0, so no draw falls inside its rectangle, and every draw
            // there takes the wedge test.
            _xComp[__blockCount-1] = 0;
        }

        #region Instance Methods

        /// <summary>
        /// Generate a sample from a normal distribution using the Ziggurat method.
        /// </summary>
        public double NextSample()
        {
            for(;;)
            {
                // One byte supplies both the 7-bit block index (0..127) and the sign bit, so the
                // 128-block table size and the mask must change together.
                byte u = _rng.NextByte();

                // The index into the LUTs is the lower 7 bits.
                int index = u & 0x7F;

                // Bit #7 is the sign bit.
                double sign = ((u & (1 << 7)) != 0) ? 1.0 : -1.0;

                // Next 32 bits are our sample's x component value.
                uint uintX = _rng.NextUInt();

                // The first block is handled by its own special case.
                if(index == 0)
                {
                    if(uintX < _xComp[0])
                    {   // This is the fastest route - we're within the area of the first block rectangle.
                        double x1 = (uintX * __UIntToU) * _A_Div_Y0;
                        return x1 * sign;
                    }

                    // We're in the tail. Handle using Marsaglia’s tail algorithm.
                    double x2 = SampleTail();
                    return x2 * sign;
                }

                // Not the first block.
                if(uintX < _xComp[index])
                {   // Common case. We're within the rectangular area of the block and no further checks are required. 
                    return (uintX * __UIntToU * _x[index]) * sign;
                }

                // We're in the wedge of the block or the extreme tail.
                double x = uintX * __UIntToU * _x[index];

                // For wedges of the blocks we accept/reject the sample by testing if it is under the PDF curve.
                if((_y[index-1] + (_y[index]-_y[index-1]) * _rng.NextDouble()) < GaussianPdfDenorm(x))
                {
                    return x * sign;
                }

                // We rejected the sample. Go around again.
            }
        }

        /// <summary>
        /// Generate a sample from a normal distribution using the Ziggurat method, where the distribution
        /// is defined by the provided mean and standard deviation values.
        /// </summary>
        public double NextSample(double mu, double sigma)
        {
            // Scales a standard normal draw; for example mu=10, sigma=2 and a draw of 0.5 gives
            // 11.
            return mu + (NextSample() * sigma);
        }
        #endregion

        #region Small private helpers

        double SampleTail()
        {
            double x,y;
            do
            {
                // Both logs need a value in (0,1], so the nonzero variant keeps Log from returning
                // infinity.
                x = -Math.Log(_rng.NextDoubleNonZero()) / __R;
                y = -Math.Log(_rng.NextDoubleNonZero());
            }
            while((y+y) < (x*x));

            // The tail sample always exceeds R, which continues the distribution past the base
            // block.
            return __R + x;
        }

        /// <summary>
        /// Normal distribution probability density function.
        /// </summary>
        double GaussianPdfDenorm(double x)
        {
            // The normalising constant is left out; the table and the acceptance test both use
            // this same scale.
            return Math.Exp(-(x*x / 2.0));
        }

        /// <summary>
        /// Inverse of the normal distribution probability density function.
        /// </summary>
        double GaussianPdfDenormInv(double y)
        {
            return Math.Sqrt(-2.0 * Math.Log(y));
        }
        #endregion
    }
}
