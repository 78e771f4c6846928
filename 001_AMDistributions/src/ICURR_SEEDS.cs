namespace AM.Distributions
{
    /// <summary>
    /// Defines a property for managing and accessing the initial value of a random seed.
    /// </summary>
    public interface ICurrSeeds
    {
        double seedInit { get; set; }
    }

    /// <summary>
    /// Exposes a lock object so callers can serialize reseeding and draws on one shared generator.
    /// </summary>
    public interface IMindRandom
    {
        /// <summary>
        /// Callers should hold this lock across reseed-then-draw sequences to keep the sequence
        /// reproducible.
        /// </summary>
        object Locker { get; }
        double GetNextDouble01();
        double SolrotecRandomize(double seed);
        double GetSeed();
        double NextDouble();
    }
}
