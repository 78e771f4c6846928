/*
 * Xorshift128 generator that derives from System.Random so library samplers can draw from it, with
 * all mutable state kept in a CurrSeedsXOR record. SolrotecRandomize sets X from the caller's seed
 * or the tick count and resets Y, Z and W to fixed constants. A seed in [0,1] pins NextDouble to
 * that value instead of drawing. Any other seed makes NextDouble step the state under Locker
 * through GetNextDouble01.
 */
using System;

namespace AM.Distributions {
    [Serializable]
    public class XORShift4096Random :  Random , IMindRandom {
        
        /// <summary>
        /// Scales a non-negative 31-bit int into [0,1): 0x7FFFFFFF times this is 1 - 2^-31.
        /// </summary>
        private const double REAL_UNIT_INT = 1.0 / (int.MaxValue + 1.0);
        private const double REAL_UNIT_UINT = 1.0 / (uint.MaxValue + 1.0);

        private const uint Y = 842502087;
        private const uint Z = 3579807591;
        private const uint W = 273326509;

        /// <summary>
        /// Lets the pinned seeds 0 and 1 still give values strictly inside (0,1).
        /// </summary>
        private const double VALUE_LOW = 1E-16;
        public CurrSeedsXOR CurrSeeds { get; set; }
        public object Locker { get; }

        public XORShift4096Random(double init = -1) {
            CurrSeeds = new CurrSeedsXOR();
            Locker = new object();

            SolrotecRandomize(init);
        }

        /// <summary>
        /// For an unpinned generator this is the current X word, which equals the seed only until
        /// the first draw.
        /// </summary>
        public double GetSeed() {
            if (CurrSeeds.seedInit >= 0 && CurrSeeds.seedInit <= 1) {
                return CurrSeeds.seedInit;
            }

            return CurrSeeds.StateX;
        }
        
        /// <summary>
        /// Environment.TickCount is a signed int that can be negative; adding uint.MaxValue brings
        /// it into uint range, e.g. -5 becomes 4294967290.
        /// </summary>
        public uint GetTickCount() {
            long t = Environment.TickCount;

            while (t >= uint.MaxValue) {
                t = t - uint.MaxValue;
            }

            while (t < 0) {
                t = t + uint.MaxValue;
            }

            return Convert.ToUInt32(t);
        }

        public double SolrotecRandomize(double seed) {
            if (seed < 0) {
                CurrSeeds.xInit = GetTickCount();
            } else {
                // The cast drops the fraction, so a pinned seed such as 0.7 gives an X of 0.
                CurrSeeds.xInit = (uint) seed;
            }

            // The raw seed, negative ones included, is what NextDouble and GetSeed test to decide
            // whether the generator is pinned.
            CurrSeeds.seedInit = seed;
            CurrSeeds.StateX = CurrSeeds.xInit;
            CurrSeeds.StateY = Y;
            CurrSeeds.StateZ = Z;
            CurrSeeds.StateW = W;

            return seed;
        }

        public override double NextDouble() {
            if (CurrSeeds.seedInit >= 0 && CurrSeeds.seedInit <= 1) {

                if (CurrSeeds.seedInit == 0) {
                    return VALUE_LOW;
                }

                if (CurrSeeds.seedInit == 1) {
                    return 1 - VALUE_LOW;
                }

                return CurrSeeds.seedInit;
            }
            
            return GetNextDouble01();
        }

        public double GetNextDouble01() {
            double value = 0;
            lock (Locker) {
                uint t = CurrSeeds.StateX ^ (CurrSeeds.StateX << 11);
                CurrSeeds.StateX = CurrSeeds.StateY;
                CurrSeeds.StateY = CurrSeeds.StateZ;
                CurrSeeds.StateZ = CurrSeeds.StateW;

                // New W is W ^ (W >> 19) ^ t ^ (t >> 8); masking to 31 bits gives a non-negative
                // int, so the result lies in [0,1).
                value =   REAL_UNIT_INT * (int)(0x7FFFFFFF & (CurrSeeds.StateW = CurrSeeds.StateW ^ (CurrSeeds.StateW >> 19) ^ (t ^ (t >> 8))));
                
                // A zero is redrawn (the lock is re-entrant on the same thread), so the result is
                // in (0,1).
                if (value == 0) {
                    value = GetNextDouble01();
                }
            }
            
            return value;
        }
    }
}
