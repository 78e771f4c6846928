/*
 * Xoshiro256** generator that derives from System.Random, with its state kept in a
 * CurrSeedsXoShiro record. SolrotecRandomize turns a 32-bit int seed into the 256-bit state
 * through four splitmix64 steps. A seed in [0,1] instead pins NextDouble to that value and leaves
 * the state words untouched. GetNextDouble01 takes 53 bits per step under Locker and redraws on
 * zero.
 */
using System;

namespace AM.Distributions
{
    [Serializable]
    public class XoShiro256Random : Random, IMindRandom
    {
        
        /// <summary>
        /// 2^-53: the top 53 bits of a 64-bit output times this give a double in [0,1) with a full
        /// mantissa.
        /// </summary>
        private const double REAL_UNIT_UINT = 1.0 / (1UL << 53);

        private const double VALUE_LOW = 1E-16;
        public CurrSeedsXoShiro CurrSeeds { get; set; }
        public object Locker { get; }

        public XoShiro256Random(double init = -1)
        {
            CurrSeeds = new CurrSeedsXoShiro();
            Locker = new object();

            SolrotecRandomize(init);
        }

        public double GetSeed() {
            if (CurrSeeds.seedInit >= 0 && CurrSeeds.seedInit <= 1) return CurrSeeds.seedInit;
            // usedSeed is the integer part for seeds above 1 and the int-cast tick count for
            // negative seeds.
            return CurrSeeds.usedSeed;
        }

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

        /// <summary>
        /// Adds a fixed increment to x and returns a mixed copy of it; the ref parameter carries
        /// the counter from one call to the next, so the four calls below give four different
        /// mixes.
        /// </summary>
        private static ulong Splitmix64(ref ulong x)
        {
            var z = (x += 0x9E3779B97F4A7C15);
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EB;
            return z ^ (z >> 31);
        }

        public double SolrotecRandomize(double seed)
        {
            CurrSeeds.seedInit = seed;
            if (seed < 0)
            {
                // Tick counts above int.MaxValue wrap to negative ints, and the later ulong cast
                // sign-extends them.
                CurrSeeds.usedSeed = (int) GetTickCount();
            }
            else
            {
                // A seed in [0,1] is a pinned output, not a seed, so the state is not derived from
                // it.
                if (seed <= 1)
                {
                    CurrSeeds.usedSeed = 0;
                    return seed;
                }

                // For example, 42.9 gives a usedSeed of 42.
                CurrSeeds.usedSeed = (int) seed;
            }

            var s = (ulong) CurrSeeds.usedSeed;
            CurrSeeds.State0 = Splitmix64(ref s);
            CurrSeeds.State1 = Splitmix64(ref s);
            CurrSeeds.State2 = Splitmix64(ref s);
            CurrSeeds.State3 = Splitmix64(ref s);

            return seed;
        }

        public override double NextDouble()
        {
            if (CurrSeeds.seedInit >= 0 && CurrSeeds.seedInit <= 1)
            {
                if (CurrSeeds.seedInit == 0) return VALUE_LOW;

                if (CurrSeeds.seedInit == 1) return 1 - VALUE_LOW;

                return CurrSeeds.seedInit;
            }

            return GetNextDouble01();
        }

        /// <summary>
        /// k must be between 1 and 63; the callers use 7 and 45.
        /// </summary>
        static ulong RotateLeft(ulong x, int k) {
            return (x << k) | (x >> (64 - k));
        }

        public double GetNextDouble01()
        {
            double value = 0;
            lock (Locker)
            {
                // The output comes from State1 before the update: rotl(State1*5, 7)*9, keeping its
                // top 53 bits.
                value = (RotateLeft(CurrSeeds.State1 * 5, 7) * 9 >> 11) * REAL_UNIT_UINT;
                // Kept from the old State1 because the lines below overwrite it.
                var t = CurrSeeds.State1 << 17;

                CurrSeeds.State2 ^= CurrSeeds.State0;
                CurrSeeds.State3 ^= CurrSeeds.State1;
                CurrSeeds.State1 ^= CurrSeeds.State2;
                CurrSeeds.State0 ^= CurrSeeds.State3;
                CurrSeeds.State2 ^= t;
                CurrSeeds.State3 = RotateLeft(CurrSeeds.State3, 45);

                // A zero is redrawn through the re-entrant lock, so the result is in (0,1).
                if (value == 0)
                {
                    value = GetNextDouble01();
                }
            }

            return value;
        }
    }
}
