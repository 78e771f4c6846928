/*
 * Plain state record for XORShift4096Random: the seed as passed, the derived start word and the
 * four 32-bit xorshift state words.
 */
namespace AM.Distributions
{
	public class CurrSeedsXOR : ICurrSeeds
	{
		public double seedInit { get; set; }
		public uint xInit { get; set; }
		public uint StateX { get; set; }
		public uint StateY { get; set; }
		public uint StateZ { get; set; }
		public uint StateW { get; set; }
		public int index { get; set; } = 0;
	}
}
