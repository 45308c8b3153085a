/*
 * Produces random long values by scaling System.Random's double output.
 */
using System;

namespace CyteTec.Numbers
{
    public class LongRandom
    {
        private Random random;

        public LongRandom()
        {
            this.random = new Random();
        }

        public long NextLong()
        {
            return this.NextLong(long.MinValue, long.MaxValue);
        }

        public long NextLong(long min, long max)
        {
            // offset lies in [-1, 1), and each bound is halved before adding so min + max is never
            // computed. For min 0 and max 10: middle is 5, halfRange is 5, and results run from 0
            // to 9 after truncation.
            double offset   = this.random.NextDouble() * 2.0 - 1.0;
            long middle     = min / 2L + max / 2L;
            long halfRange  = max - middle;
            return (long)(middle + halfRange * offset);
        }
    }
}
