/*
 * Serializable state record for XoShiro256Random: the seed as passed, the integer seed actually
 * used and the four 64-bit xoshiro state words.
 */
using System;

namespace AM.Distributions
{
    [Serializable]
    public class CurrSeedsXoShiro : ICurrSeeds
    {
        public double seedInit { get; set; }
        public int usedSeed { get; set; }
        public uint xInit { get; set; }
        public ulong State0 { get; set; }
        public ulong State1 { get; set; }
        public ulong State2 { get; set; }
        public ulong State3 { get; set; }
    }
}
