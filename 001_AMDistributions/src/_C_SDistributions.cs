/*
 * Evaluates densities or mass functions, cumulative probabilities and their inverses for the
 * distributions in SupportedDistributions. Each distribution is chosen by a case-insensitive name
 * and takes up to three positional parameters, whose meaning GETPARAMNAME reports. Most of the
 * work goes to MathNet.Numerics; the private helpers add integer checks, discrete inverses found
 * by stepping k upward, and closed forms for PERT, Laplace, Weibull, Erlang and inverse gamma. The
 * _MS variants first turn a mean and standard deviation into native parameters through GETPARAM1
 * and GETPARAM2, and the _TRUNCATED variants rescale by the CDF mass between two bounds.
 * ChiSquareTest builds equal-probability cells from INVCDF or INVCDF_MS and returns a fit p-value.
 */
using System;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
namespace AM.Distributions
{
    /// <summary>
    /// Class that contains all of the distribution functions 
    /// </summary>
    public class _C_SDistributions
    {
        /// <summary>
        /// Error message if distribution input is wrong
        /// </summary>
        private const string Error_DistNotFound = "Distribution not found.";

        /// <summary>
        /// Error message if test types is wrong
        /// </summary>
        private const string Error_TestTypeNotFound = "Test type not found";

        /// <summary>
        /// Error message if x not on [0, 1]
        /// </summary>
        private const string Error_x01 = "x must be beetween 0 and 1.";

        /// <summary>
        /// Error message if distribution parameters are not integers
        /// </summary>
        private const string Error_NotAnInteger = "k and n must be integers.";

        /// <summary>
        /// Error message if distribution parameters are not integers
        /// </summary>
        private const string Error_NotAnIntegerCDF = "n must be integer.";

        /// <summary>
        /// Error message if distribution parameters are not integers
        /// </summary>
        private const string Error_Hypergeometric_params = "N,K,n must be integers.";

        /// <summary>
        /// Error message if alpha is out of range [0.01, 0.2]
        /// </summary>
        private const string Error_alpha_not_defined = "alpha must be in the range [0.01, 0.2]";

        /// <summary>
        /// Error message if test type is out of range
        /// </summary>
        private const string Error_small_sample = "The size of the sample should be greater than 50";

        /// <summary>
        /// Threshold of 1e-12 with two uses. INVCDF_MS and INVCDF_MS_TRUNCATED treat a standard
        /// deviation this small as a point mass: the test is absolute when the mean is 0 and
        /// relative to the mean otherwise. ChiSquareTest puts its lowest cut point at this
        /// probability instead of 0, because for an unbounded distribution probability 0 would map
        /// to an infinite quantile.
        /// </summary>
        private const double VALUE_LOW = 0.000000000001;

        /// <summary>
        /// All supported distributions
        /// </summary>
        public static readonly string[] SupportedDistributions =
        {
            "Bernoulli",
            "Beta",
            "Binomial",
            "ChiSquared",
            "ContinuousUniform",
            "Erlang",
            "Exponential",
            "FisherSnedecor",
            "Gamma",
            "Geometric",
            "HyperGeometric",
            "InverseGamma",
            "Laplace",
            "LogNormal",
            "NegativeBinomial",
            "Normal",
            "Pareto",
            "PERT",
            "Poisson",
            "Rayleigh",
            "StudentT",
            "Triangular",
            "Weibull"
        };

        /// <summary>
        /// Returns the mass at k for a Bernoulli variable with success probability p. k arrives as
        /// a double so that PDF can pass x straight through.
        /// </summary>
        private static double BernoulliPMF(double p, double k)
        {
            // Casting to int loses nothing only for whole numbers, so 1.0 passes this test and 0.5
            // does not.
            if ((int)k == k)
            {
                return Bernoulli.PMF(p, (int)k);
            }
            // A non-integer k, such as 0.5, gets mass 0 instead of an exception, since a mass
            // function is zero between integers.
            return 0;
        }
        private static double BernoulliInvCDF(double p, double x)
        {
            // Outcome 0 has probability 1 - p, so any x below 1 - p maps to 0 and every other x
            // maps to 1. With p = 0.3, x = 0.5 gives 0, x = 0.8 gives 1, and x exactly 0.7 gives
            // 1.
            return x < 1 - p ? 0 : 1;
        }
        private static double BinomialPMF(double n, double p, double k)
        {
            // Truncation goes toward zero, so k = 2.7 is evaluated as 2 and k = -0.5 as 0.
            k = Math.Truncate(k);
            // The trial count n must be a whole number; a non-integer n throws with
            // Error_NotAnIntegerCDF even on this mass-function path.
            if ((int)n == n)
                return Binomial.PMF(p, (int)n, (int)k);
            throw new ArgumentException(Error_NotAnIntegerCDF);
        }
        /// <summary>
        /// Unlike the mass function, x is passed through as a double, so the steps between integers
        /// are left to MathNet's CDF.
        /// </summary>
        private static double BinomialCDF(double n, double p, double x)
        {
            if ((int)n == n)
                return Binomial.CDF(p, (int)n, x);
            throw new ArgumentException(Error_NotAnIntegerCDF);
        }
        private static double BinomialInvCDF(double n, double p, double x)
        {
            // Finds the smallest k with CDF(k) >= x by testing k = 0, 1, 2 and so on, so the cost
            // grows with the answer. With n = 10, p = 0.5 and x = 0.5, CDF(4) is about 0.377 and
            // CDF(5) about 0.623, so the result is 5. With x = 0 the result is 0 at once.
            int k = 0;
            // Every step goes through BinomialCDF, so a non-integer n throws on the first test,
            // before any stepping.
            while (BinomialCDF(n, p, k) < x)
            {
                k++;
            }
            return k;
        }
        /// <summary>
        /// Uniform density on [a, b] with a tolerance at the ends. An x that lies just outside a
        /// bound because of rounding is moved onto that bound, so it gets the interior density 1/(b
        /// - a) instead of MathNet's value outside the support.
        /// </summary>
        private static double ContinuousUniformPDF(double a, double b, double x)
        {
            // Set in both outside branches. It means "x counts as equal to the nearest bound",
            // whichever bound that is.
            bool equalsLeft = false;
            // Inside the closed interval no adjustment is needed and MathNet gives the density
            // directly.
            if ((x >= a) && (x <= b))
            {
                equalsLeft = false;
                return ContinuousUniform.PDF(a, b, x);
            }
            else if (x < a)
            {
                // A ratio test cannot be used when either value is 0. In that case the absolute
                // difference must be below double.Epsilon, which in practice holds only for exact
                // equality.
                if ((x == 0) || (a == 0))
                {
                    equalsLeft = Math.Abs(x - a) < double.Epsilon;
                }
                else
                {
                    // Otherwise equality is relative, with |x/a - 1| below 1e-15. With a = 1 and x
                    // = 0.9999999999999999 the ratio is off by about 1.1e-16, so x is treated as a
                    // and the result is 1/(b - a).
                    equalsLeft = Math.Abs(x / a - 1) < Math.Pow(10, -15);
                }
                if (equalsLeft)
                {
                    return ContinuousUniform.PDF(a, b, a);
                }
                else
                {
                    // A point that is truly outside is still passed to MathNet, which returns its
                    // own value for points beyond the support.
                    return ContinuousUniform.PDF(a, b, x);
                }

            }
            else if (x > b)
            {
                // Same test as for the left bound, applied to b. When x is NaN every comparison
                // above is false, so only the final else is reached.
                if ((x == 0) || (b == 0))
                {
                    equalsLeft = Math.Abs(x - b) < double.Epsilon;
                }
                else
                {
                    equalsLeft = Math.Abs(x / b - 1) < Math.Pow(10, -15);

                }

                if (equalsLeft)
                {
                    return ContinuousUniform.PDF(a, b, b);
                }
                else
                {
                    return ContinuousUniform.PDF(a, b, x);
                }

            }

            else return ContinuousUniform.PDF(a, b, x);


        }

        /// <summary>
        /// Truncates k like the other discrete mass functions. PDF rejects k below 1 before this
        /// helper is called.
        /// </summary>
        private static double GeometricPMF(double p, double k)
        {
            k = Math.Truncate(k);
            return Geometric.PMF(p, (int)k);
        }
        private static double GeometricInvCDF(double p, double x)
        {
            // Finds the smallest k, counting up from 0, whose geometric CDF reaches x. With p =
            // 0.5 and x = 0.7 the CDF is 0.5 at k = 1 and 0.75 at k = 2, so the result is 2.
            int k = 0;
            // The search depends on this check. With p = 0 the CDF never rises, so the loop could
            // not stop; p = 1 is refused as well.
            if (p <= 0 || p >= 1)
            {
                throw new ArgumentException("p: parameter should be between 0 and 1");
            }
            while (Geometric.CDF(p, k) < x)
            {
                k++;
            }
            return k;
        }
        private static double HypergeometricPMF(double N, double K, double n, double k)
        {
            // k is truncated, but N, K and n must be whole numbers or an ArgumentException with
            // Error_Hypergeometric_params is thrown. The order is population N, successes K, draws
            // n.
            k = Math.Truncate(k);
            if ((int)K == K && (int)N == N && (int)n == n)
                return Hypergeometric.PMF((int)N, (int)K, (int)n, (int)k);
            throw new ArgumentException(Error_Hypergeometric_params);
        }
        private static double HypergeometricCDF(double N, double K, double n, double k)
        {
            // Same integer rule as the mass function, but k is passed through as a double.
            if ((int)K == K && (int)N == N && (int)n == n)
                return Hypergeometric.CDF((int)N, (int)K, (int)n, k);
            throw new ArgumentException(Error_Hypergeometric_params);
        }
        private static double HypergeometricInvCDF(double N, double K, double n, double x)
        {

            // A draw count of zero is refused before the search begins.
            if (n == 0)
            {
                throw new ArgumentException("Third parameter n for Hypergeometric Inverse CDF should not be equal to zero");
            }
            // Linear search from 0 for the smallest k whose hypergeometric CDF reaches x. Each
            // step repeats the integer checks in HypergeometricCDF.
            int k = 0;
            while (HypergeometricCDF(N, K, n, k) < x)
            {
                k++;
            }
            return k;
        }
        private static double InverseGammaInvCDF(double a, double b, double x)
        {
            // If X is inverse gamma with shape a and scale b, then b/X is Gamma(a, 1). So P(X <=
            // t) = 1 - P(a, b/t), where P is the regularized lower gamma, and solving P(a, b/t) =
            // 1 - x gives t = b / P⁻¹(a, 1 - x). With a = 3, b = 2 and x = 0.5 this is 2 divided
            // by the Gamma(3) median, about 2 / 2.674 ≈ 0.748.
            return (b / SpecialFunctions.GammaLowerRegularizedInv(a, 1.0 - x));
        }
        private static double ErlangPDF(double k, double lambda, double x)
        {
            // The shape k must be a whole number; lambda is the rate, as the 1/lambda scale in
            // ErlangInvCDF shows.
            if ((int)k == k)
                return Erlang.PDF((int)k, lambda, x);
            throw new ArgumentException(Error_NotAnIntegerCDF);
        }
        private static double ErlangCDF(double k, double lambda, double x)
        {
            // Same integer rule for the cumulative probability.
            if ((int)k == k)
                return Erlang.CDF((int)k, lambda, x);
            throw new ArgumentException(Error_NotAnIntegerCDF);
        }
        private static double PERTPDF(double lower, double upper, double mode, double x)
        {
            // PERT density, computed as a beta distribution stretched over [lower, upper]. The
            // bounds are checked before the mode, so a swapped pair reports that error first.
            // Equal bounds pass both checks.
            if (upper < lower)
            {
                throw new ArgumentException("The upper value should be bigger than lower");
            }
            if (mode > upper || mode < lower)
            {
                throw new ArgumentException("The mode should be between lower and upper value");
            }
            // These are alpha = 1 + 4(mode - lower)/(upper - lower) and beta = 1 + 4(upper -
            // mode)/(upper - lower) over a common denominator, so alpha + beta is always 6. With
            // lower 0, upper 6 and mode 3, both are 3.
            double alpha = (4 * mode + upper - 5 * lower) / (upper - lower);
            double beta = (5 * upper - lower - 4 * mode) / (upper - lower);
            // This is the standard beta density of (x - lower)/(upper - lower) divided by the
            // range, folded into a single expression: (x - l)^(alpha-1) (u - x)^(beta-1) /
            // (B(alpha, beta) (u - l)^(alpha+beta-1)).
            return Math.Pow(x - lower, alpha - 1) * Math.Pow(upper - x, beta - 1) / (SpecialFunctions.Beta(alpha, beta) * Math.Pow(upper - lower, alpha + beta - 1));
        }
        private static double PERTCDF(double lower, double upper, double mode, double x)
        {
            //beta distrubution function (general)
            if (upper < lower)
            {
                throw new ArgumentException("The upper value should be bigger than lower");
            }
            if (mode > upper || mode < lower)
            {
                throw new ArgumentException("The mode should be between lower and upper value");
            }
            // Uses the same shape values as PERTPDF, so the density and the cumulative probability
            // describe the same distribution.
            double alpha = (4 * mode + upper - 5 * lower) / (upper - lower);
            double beta = (5 * upper - lower - 4 * mode) / (upper - lower);
            // Maps x onto [0, 1]. With lower 0 and upper 6, x = 3 becomes 0.5, and the regularized
            // incomplete beta with alpha = beta = 3 at 0.5 is 0.5.
            double y = (x - lower) / (upper - lower);
            return SpecialFunctions.BetaRegularized(alpha, beta, y);
        }
        private static double PERTInvCDF(double lower, double upper, double mode, double p)
        {
            if (upper < lower)
            {
                throw new ArgumentException("The upper value should be bigger than lower");
            }
            if (mode > upper || mode < lower)
            {
                throw new ArgumentException("The mode should be between lower and upper value");
            }
            double alpha = (4 * mode + upper - 5 * lower) / (upper - lower);
            double beta = (5 * upper - lower - 4 * mode) / (upper - lower);

            // Inverts the standard beta on [0, 1] first; the result is rescaled on the next line.
            double x = Beta.InvCDF(alpha, beta, p);
            // Maps the unit-interval quantile back to the original range. With alpha = beta = 3
            // the median is 0.5, and 0.5 × 6 + 0 gives 3 on [0, 6].
            return x * (upper - lower) + lower;
        }
        private static double LaplaceInvCDF(double a, double b, double x)
        {
            // For a positive scale b this test reduces to ln(2x) < 0, meaning x < 0.5. That lower
            // half uses a + b ln(2x), and the rest uses a - b ln(2 - 2x). With a = 0 and b = 1, x
            // = 0.25 gives about -0.693 and x = 0.75 about 0.693; x = 0.5 gives a.
            if (Math.Log(2 * x) * b + a < a)
            {
                return Math.Log(2 * x) * b + a;
            }
            return -Math.Log(2 - 2 * x) * b + a;
        }
        private static double NegativeBinomialPMF(double r, double p, double k)
        {
            // Truncates k; r and p are passed to MathNet unchanged.
            k = Math.Truncate(k);
            return NegativeBinomial.PMF(r, p, (int)k);
        }
        private static double NegativeBinomialInvCDF(double r, double p, double x)
        {
            // Two-phase search. It first jumps in blocks of 10000 while the CDF at the end of the
            // next block is still below x, then steps by 1. If the answer is 25003, the jumps stop
            // at k = 20000 because CDF(30000) already reaches x, and single steps then run from
            // 20000 to 25003.
            int k = 0;
            int limit = 10000;
            // The probe sits at the end of the next block, so k only ever moves to a point whose
            // CDF is still below x. The single steps therefore still return the smallest
            // qualifying k.
            while (NegativeBinomial.CDF(r, p, k + limit) < x)
            {
                k += limit;
            }
            while (NegativeBinomial.CDF(r, p, k) < x)
            {
                k++;
            }
            return k;
        }
        private static double PoissonPMF(double lambda, double k)
        {
            // Truncates k like the other discrete mass functions.
            k = Math.Truncate(k);
            return Poisson.PMF(lambda, (int)k);
        }
        private static double PoissonInvCDF(double lambda, double x)
        {
            // Smallest k from 0 whose Poisson CDF reaches x. With lambda = 2 and x = 0.5 the CDF
            // is about 0.135, 0.406 and 0.677 at k = 0, 1 and 2, so the result is 2.
            int k = 0;
            while (Poisson.CDF(lambda, k) < x)
            {
                k++;
            }
            return k;
        }
        private static double WeibullInvCDF(double k, double lambda, double x)
        {
            // Closed-form Weibull quantile λ(-ln(1 - x))^(1/k). With k = 1 and λ = 2 it is the
            // exponential quantile, so x = 1 - e⁻¹ ≈ 0.632 gives 2. x = 1 gives positive infinity.
            return lambda * Math.Pow(-Math.Log(1 - x), 1 / k);
        }
        private static double ErlangInvCDF(double k, double lambda, double x)
        {
            // Erlang is a gamma with shape k and rate λ, so its quantile is the inverse
            // regularized lower gamma divided by λ. Unlike ErlangPDF and ErlangCDF, this helper
            // does not check that k is a whole number.
            return SpecialFunctions.GammaLowerRegularizedInv(k, x) / lambda;
        }

        #region Distribution functions
        /// <summary>
        /// Returns distribution PDF
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        /// <param name="x"></param>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <param name="param3"></param>
        /// <returns></returns>
        public static double PDF(string distribution, double x, double param1, double param2 = 0, double param3 = 0)
        {
            // Names are compared after ToUpper, so "normal" and "Normal" both match, and both
            // spellings of the uniform name reach the same case. A null name throws
            // NullReferenceException from ToUpper; any other unknown name throws ArgumentException
            // with Error_DistNotFound. Parameters are positional, in the order GETPARAMNAME lists.
            switch (distribution.ToUpper())
            {
                case "BERNOULLI":
                    // Discrete distributions return a mass, not a density, through the helpers
                    // that truncate or check k.
                    return BernoulliPMF(param1, x);
                case "BINOMIAL":
                    return BinomialPMF(param1, param2, x);
                case "BETA":
                    return Beta.PDF(param1, param2, x);
                case "CHISQUARED":
                    return ChiSquared.PDF(param1, x);
                case "CONTINOUSUNIFORM":
                case "CONTINUOUSUNIFORM":
                    return ContinuousUniformPDF(param1, param2, x);
                case "EXPONENTIAL":
                    return Exponential.PDF(param1, x);
                case "FISHERSNEDECOR":
                    return FisherSnedecor.PDF(param1, param2, x);
                case "ERLANG":
                    return ErlangPDF(param1, param2, x);
                case "GEOMETRIC":
                    // Only the density path requires k >= 1 for the geometric; CDF and INVCDF have
                    // no such check.
                    if (x < 1)
                        throw new ArgumentException("k must be greater or equal to 1");
                    return GeometricPMF(param1, x);
                case "HYPERGEOMETRIC":
                    return HypergeometricPMF(param1, param2, param3, x);
                case "INVERSEGAMMA":
                    return InverseGamma.PDF(param1, param2, x);
                case "LAPLACE":
                    return Laplace.PDF(param1, param2, x);
                case "NORMAL":
                    return Normal.PDF(param1, param2, x);
                case "NEGATIVEBINOMIAL":
                    return NegativeBinomialPMF(param1, param2, x);
                case "LOGNORMAL":
                    return LogNormal.PDF(param1, param2, x);
                case "PARETO":
                    return Pareto.PDF(param1, param2, x);
                case "GAMMA":
                    // param2 is the scale θ in this class, while MathNet's Gamma takes a rate, so
                    // 1/param2 is passed; θ = 2 becomes rate 0.5. CDF and INVCDF invert it the
                    // same way, which keeps GETMEAN's k·θ and GETPARAM2's s²/m consistent.
                    return Gamma.PDF(param1, 1 / param2, x);
                case "PERT":
                    return PERTPDF(param1, param2, param3, x);
                case "POISSON":
                    return PoissonPMF(param1, x);
                case "RAYLEIGH":
                    return Rayleigh.PDF(param1, x);
                case "STUDENTT":
                    // StudentT takes location, scale and degrees of freedom in that order,
                    // matching GETPARAMNAME.
                    return StudentT.PDF(param1, param2, param3, x);
                case "TRIANGULAR":
                    return Triangular.PDF(param1, param2, param3, x);
                case "WEIBULL":
                    return Weibull.PDF(param1, param2, x);
                default:
                    throw new ArgumentException(Error_DistNotFound);
            }
        }

        /// <summary>
        /// Returns distribution CDF
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        /// <param name="x"></param>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <param name="param3"></param>
        /// <returns></returns>
        public static double CDF(string distribution, double x, double param1, double param2 = 0, double param3 = 0)
        {
            // Uses the same name matching and parameter order as PDF.
            switch (distribution.ToUpper())
            {
                case "BERNOULLI":
                    // At x = 1 the Bernoulli CDF is 1 for any p, so the result is returned without
                    // calling MathNet.
                    if (x == 1)
                        return 1;
                    return Bernoulli.CDF(param1, x);
                case "BINOMIAL":
                    return BinomialCDF(param1, param2, x);
                case "BETA":
                    return Beta.CDF(param1, param2, x);
                case "CHISQUARED":
                    return ChiSquared.CDF(param1, x);
                case "CONTINOUSUNIFORM":
                case "CONTINUOUSUNIFORM":
                    return ContinuousUniform.CDF(param1, param2, x);
                case "EXPONENTIAL":
                    return Exponential.CDF(param1, x);
                case "FISHERSNEDECOR":
                    return FisherSnedecor.CDF(param1, param2, x);
                case "ERLANG":
                    return ErlangCDF(param1, param2, x);
                case "GEOMETRIC":
                    // The geometric CDF receives x as a double, with no truncation or lower-bound
                    // check, unlike the density case.
                    return Geometric.CDF(param1, x);
                case "HYPERGEOMETRIC":
                    return HypergeometricCDF(param1, param2, param3, x);
                case "INVERSEGAMMA":
                    return InverseGamma.CDF(param1, param2, x);
                case "LAPLACE":
                    return Laplace.CDF(param1, param2, x);
                case "NORMAL":
                    return Normal.CDF(param1, param2, x);
                case "NEGATIVEBINOMIAL":
                    return NegativeBinomial.CDF(param1, param2, x);
                case "LOGNORMAL":
                    return LogNormal.CDF(param1, param2, x);
                case "PARETO":
                    return Pareto.CDF(param1, param2, x);
                case "GAMMA":
                    // Converts scale to rate in the same way as PDF.
                    return Gamma.CDF(param1, 1 / param2, x);
                case "PERT":
                    return PERTCDF(param1, param2, param3, x);
                case "POISSON":
                    return Poisson.CDF(param1, x);
                case "RAYLEIGH":
                    return Rayleigh.CDF(param1, x);
                case "STUDENTT":
                    return StudentT.CDF(param1, param2, param3, x);
                case "TRIANGULAR":
                    return Triangular.CDF(param1, param2, param3, x);
                case "WEIBULL":
                    return Weibull.CDF(param1, param2, x);
                default:
                    throw new ArgumentException(Error_DistNotFound);
            }
        }
        /// <summary>
        /// Returns distribution Inverse CDF
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        /// <param name="p"></param>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <param name="param3"></param>
        /// <returns></returns>
        public static double INVCDF(string distribution, double p, double param1, double param2 = 0, double param3 = 0)
        {
            // The range check runs before dispatch, so every distribution rejects p outside [0, 1]
            // with an ArgumentException. INVCDF_TRUNCATED returns 0 for such p instead.
            if (p < 0 || p > 1)
                throw new ArgumentException(Error_x01);
            switch (distribution.ToUpper())
            {
                case "BERNOULLI":
                    // Discrete quantiles come from helpers that return the smallest whole k whose
                    // CDF reaches p, as a double.
                    return BernoulliInvCDF(param1, p);
                case "BINOMIAL":
                    return BinomialInvCDF(param1, param2, p);
                case "BETA":
                    return Beta.InvCDF(param1, param2, p);
                case "CHISQUARED":
                    return ChiSquared.InvCDF(param1, p);
                case "CONTINOUSUNIFORM":
                case "CONTINUOUSUNIFORM":
                    return ContinuousUniform.InvCDF(param1, param2, p);
                case "ERLANG":
                    return ErlangInvCDF(param1, param2, p);
                case "EXPONENTIAL":
                    return Exponential.InvCDF(param1, p);
                case "FISHERSNEDECOR":
                    return FisherSnedecor.InvCDF(param1, param2, p);
                case "GEOMETRIC":
                    return GeometricInvCDF(param1, p);
                case "HYPERGEOMETRIC":
                    return HypergeometricInvCDF(param1, param2, param3, p);
                case "INVERSEGAMMA":
                    return InverseGammaInvCDF(param1, param2, p);
                case "LAPLACE":
                    return LaplaceInvCDF(param1, param2, p);
                case "NORMAL":
                    return Normal.InvCDF(param1, param2, p);
                case "NEGATIVEBINOMIAL":
                    return NegativeBinomialInvCDF(param1, param2, p);
                case "LOGNORMAL":
                    return LogNormal.InvCDF(param1, param2, p);
                case "PARETO":
                    return Pareto.InvCDF(param1, param2, p);
                case "GAMMA":
                    // A zero scale would become an infinite rate through 1/param2, so NaN is
                    // returned at once. The PDF and CDF Gamma cases have no such guard.
                    if (param2 == 0)
                        return double.NaN;
                    return Gamma.InvCDF(param1, 1 / param2, p);
                case "PERT":
                    return PERTInvCDF(param1, param2, param3, p);
                case "POISSON":
                    return PoissonInvCDF(param1, p);
                case "RAYLEIGH":
                    return Rayleigh.InvCDF(param1, p);
                case "STUDENTT":
                    return StudentT.InvCDF(param1, param2, param3, p);
                case "TRIANGULAR":
                    return Triangular.InvCDF(param1, param2, param3, p);
                case "WEIBULL":
                    return WeibullInvCDF(param1, param2, p);
                default:
                    throw new ArgumentException(Error_DistNotFound);
            }
        }
        #endregion

        /// <summary>
        /// PDF of distribution in a MEAN, STDDEV form
        /// </summary>
        /// <param name="distribution">name of the distribution</param>
        /// <param name="x"></param>
        /// <param name="mean"></param>
        /// <param name="stdDev"></param>
        /// <param name="param3"></param>
        /// <returns></returns>
        public static double PDF_MS(string distribution, double x, double mean, double stdDev = 0, double param3 = 0)
        {
            // Converts mean and stdDev into native parameters, then evaluates. param3 goes both
            // into the converters, where it means draw count, mode or degrees of freedom depending
            // on the distribution, and on to PDF unchanged. "Normal" with mean 1 and stdDev 2
            // becomes PDF("Normal", x, 1, 2).
            return PDF(distribution, x, GETPARAM1(distribution, mean, stdDev, param3), GETPARAM2(distribution, mean, stdDev, param3), param3);
        }

        /// <summary>
        /// CDF of distribution in a MEAN, STDDEV form
        /// </summary>
        /// <param name="distribution"></param>
        /// <param name="x"></param>
        /// <param name="mean"></param>
        /// <param name="stdDev"></param>
        /// <param name="param3"></param>
        /// <returns></returns>
        public static double CDF_MS(string distribution, double x, double mean, double stdDev = 0, double param3 = 0)

        {
            // Uses the same conversion as PDF_MS. "Gamma" with mean 4 and stdDev 2 becomes CDF
            // with shape 4 and scale 1.
            return CDF(distribution, x, GETPARAM1(distribution, mean, stdDev, param3), GETPARAM2(distribution, mean, stdDev, param3), param3);
        }

        /// <summary>
        /// INVCDF of distribution in a MEAN, STDDEV form
        /// </summary>
        /// <param name="distribution"></param>
        /// <param name="p"></param>
        /// <param name="mean"></param>
        /// <param name="stdDev"></param>
        /// <param name="param3"></param>
        /// <returns></returns>
        public static double INVCDF_MS(string distribution, double p, double mean, double stdDev = 0, double param3 = 0)
        {
            // A near-zero spread is treated as a point mass, so the mean is returned for every p
            // without calling the converters, several of which throw on stdDev = 0. The p range
            // check in INVCDF is also skipped on this path. Mean 5 with stdDev 1e-13 gives a ratio
            // of 2e-14, below VALUE_LOW, so the result is 5.
            if (mean == 0)
            {
                if (Math.Abs(stdDev) < VALUE_LOW)
                {
                    return mean;
                }
            }
            else
            {
                if (Math.Abs(stdDev / mean) < VALUE_LOW)
                {
                    return mean;
                }
            }
            // For some distributions, such as Weibull and PERT, GETPARAM2 calls GETPARAM1 again
            // internally, so the first parameter is computed twice.
            return INVCDF(distribution, p, GETPARAM1(distribution, mean, stdDev, param3), GETPARAM2(distribution, mean, stdDev, param3), param3);
        }

        /// <summary>
        /// PDF of distribution with left and right bounds
        /// </summary>
        /// <param name="distribution">name of the distribution</param>
        /// <param name="x"></param>
        /// <param name="param1">left parameter of distribution</param>
        /// <param name="param2">right parameter of distribution</param>
        /// <param name="param3"></param>
        /// <param name="lowerBound">lower bound</param>
        /// <param name="upperBound">upper bound</param>
        /// <returns></returns>
        public static double PDF_TRUNCATED(string distribution, double x, double param1, double param2 = 0, double param3 = 0, double lowerBound = double.NegativeInfinity, double upperBound = double.PositiveInfinity)
        {
            // Outside the bounds the truncated density is 0; the bounds themselves count as
            // inside.
            if (x < lowerBound || x > upperBound)
            {
                return 0;
            }
            else
            {
                double value = PDF(distribution, x, param1, param2, param3);
                // An infinite bound skips its CDF call and uses 0 or 1, so with both defaults the
                // result equals PDF.
                double leftIntegral = 0;
                double rightIntegral = 1;
                if (lowerBound != double.NegativeInfinity)
                {
                    leftIntegral = CDF(distribution, lowerBound, param1, param2, param3);
                }
                if (upperBound != double.PositiveInfinity)
                {
                    rightIntegral = CDF(distribution, upperBound, param1, param2, param3);
                }
                // Divides the density by the mass kept between the bounds. Normal(0, 1) cut at
                // lowerBound 0 keeps 1 - 0.5 = 0.5, so every density value doubles. Bounds that
                // enclose no mass make the divisor zero.
                return value / (rightIntegral - leftIntegral);
            }
        }

        /// <summary>
        /// CDF of distribution with left and right bounds
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        /// <param name="x"></param>
        /// <param name="param1">left parameter of distribution</param>
        /// <param name="param2">right parameter of distribution</param>
        /// <param name="param3"></param>
        /// <param name="lowerBound">lower bound</param>
        /// <param name="upperBound">upper bound</param>
        /// <returns></returns>
        public static double CDF_TRUNCATED(string distribution, double x, double param1, double param2 = 0, double param3 = 0, double lowerBound = double.NegativeInfinity, double upperBound = double.PositiveInfinity)
        {
            // Below lowerBound nothing has accumulated, and above upperBound everything has.
            if (x < lowerBound)
            {
                return 0;
            }
            else if (x > upperBound)
            {
                return 1;
            }
            else
            {
                double value = CDF(distribution, x, param1, param2, param3);
                double leftIntegral = 0;
                double rightIntegral = 1;
                if (lowerBound != double.NegativeInfinity)
                {
                    leftIntegral = CDF(distribution, lowerBound, param1, param2, param3);
                }
                if (upperBound != double.PositiveInfinity)
                {
                    rightIntegral = CDF(distribution, upperBound, param1, param2, param3);
                }
                // Computes (F(x) - F(l)) / (F(u) - F(l)). For Normal(0, 1) with lowerBound 0 and x
                // = 1 this is (0.8413 - 0.5) / 0.5 ≈ 0.683.
                return (value - leftIntegral) / (rightIntegral - leftIntegral);
            }
        }

        /// <summary>
        /// INVCDF of distribution with left and right bounds
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        /// <param name="p"></param>
        /// <param name="param1">left parameter of distribution</param>
        /// <param name="param2">right parameter of distribution</param>
        /// <param name="param3"></param>
        /// <param name="lowerBound">lower bound</param>
        /// <param name="upperBound">upper bound</param>
        /// <returns></returns>
        public static double INVCDF_TRUNCATED(string distribution, double p, double param1, double param2 = 0, double param3 = 0, double lowerBound = double.NegativeInfinity, double upperBound = double.PositiveInfinity)
        {
            // An out-of-range p returns 0 here instead of the exception INVCDF throws.
            if (p < 0 || p > 1)
            {
                return 0;
            }
            else
            {
                double leftIntegral = 0;
                double rightIntegral = 1;
                if (lowerBound != double.NegativeInfinity)
                {
                    leftIntegral = CDF(distribution, lowerBound, param1, param2, param3);
                }
                if (upperBound != double.PositiveInfinity)
                {
                    rightIntegral = CDF(distribution, upperBound, param1, param2, param3);
                }
                // Maps p from the truncated scale onto the untruncated range [F(l), F(u)] and
                // inverts there. For Normal(0, 1) with lowerBound 0, p = 0.5 becomes 0.5 × 0.5 +
                // 0.5 = 0.75, whose quantile is about 0.674.
                double true_p = (p * (rightIntegral - leftIntegral)) + leftIntegral;
                return INVCDF(distribution, true_p, param1, param2, param3);
            }
        }

        /// <summary>
        /// PDF of distribution with left and right bounds and MEAN, STDDEV form
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        /// <param name="x"></param>
        /// <param name="mean">mean on distribution</param>
        /// <param name="stdDev">stdDev on distribution</param>
        /// <param name="param3"></param>
        /// <param name="lowerBound">lower bound</param>
        /// <param name="upperBound">upper bound</param>
        /// <returns></returns>
        public static double PDF_MS_TRUNCATED(string distribution, double x, double mean, double stdDev = 0, double param3 = 0, double lowerBound = double.NegativeInfinity, double upperBound = double.PositiveInfinity)
        {
            // mean and stdDev are converted before truncation, and the bounds act on x in native
            // units. The truncated distribution therefore generally no longer has the mean and
            // stdDev that were passed in.
            return PDF_TRUNCATED(distribution, x, GETPARAM1(distribution, mean, stdDev, param3), GETPARAM2(distribution, mean, stdDev, param3), param3, lowerBound, upperBound);
        }

        /// <summary>
        /// CDF of distribution with left and right bounds and MEAN, STDDEV form
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        /// <param name="x"></param>
        /// <param name="mean">mean on distribution</param>
        /// <param name="stdDev">stdDev on distribution</param>
        /// <param name="param3"></param>
        /// <param name="lowerBound">lower bound</param>
        /// <param name="upperBound">upper bound</param>
        /// <returns></returns>
        public static double CDF_MS_TRUNCATED(string distribution, double x, double mean, double stdDev = 0, double param3 = 0, double lowerBound = double.NegativeInfinity, double upperBound = double.PositiveInfinity)
        {
            // Uses the same conversion and bound handling as PDF_MS_TRUNCATED, applied through
            // CDF_TRUNCATED.
            return CDF_TRUNCATED(distribution, x, GETPARAM1(distribution, mean, stdDev, param3), GETPARAM2(distribution, mean, stdDev, param3), param3, lowerBound, upperBound);
        }

        /// <summary>
        /// INVCDF of distribution with left and right bounds and MEAN, STDDEV form
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        /// <param name="p"></param>
        /// <param name="mean">mean on distribution</param>
        /// <param name="stdDev">stdDev on distribution</param>
        /// <param name="param3"></param>
        /// <param name="lowerBound">lower bound</param>
        /// <param name="upperBound">upper bound</param>
        /// <returns></returns>
        public static double INVCDF_MS_TRUNCATED(string distribution, double p, double mean, double stdDev = 0, double param3 = 0, double lowerBound = double.NegativeInfinity, double upperBound = double.PositiveInfinity)
        {
            // Same point-mass shortcut as INVCDF_MS. The mean is returned even if it lies outside
            // [lowerBound, upperBound], because the bounds are not consulted on this path.
            if (mean == 0)
            {
                if (Math.Abs(stdDev) < VALUE_LOW)
                {
                    return mean;
                }
            }
            else
            {
                if (Math.Abs(stdDev / mean) < VALUE_LOW)
                {
                    return mean;
                }
            }
            // Converts first, then inverts with truncation through INVCDF_TRUNCATED.
            return INVCDF_TRUNCATED(distribution, p, GETPARAM1(distribution, mean, stdDev, param3), GETPARAM2(distribution, mean, stdDev, param3), param3, lowerBound, upperBound);
        }

        /// <summary>
        /// getparam1 using mean and std_dev
        /// only for distribution functions
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        /// <param name="mean">mean</param>
        /// <param name="stdDev">standard deviation</param>
        /// <param name="param3"></param>
        public static double GETPARAM1(string distribution, double mean, double stdDev, double param3 = 0)
        {
            // Each case solves the distribution's mean and variance formulas for its first native
            // parameter, and parameters that must be whole numbers are rounded. param3 is read
            // only by the hypergeometric (draw count), PERT and triangular (mode) cases. Some
            // cases here call GETPARAM2, and some GETPARAM2 cases call back into this method, so a
            // change on one side can alter the other.
            switch (distribution.ToUpper())
            {
                // The mean of a Bernoulli variable is p itself, so it must lie in [0, 1].
                // GETPARAM2 returns 0 because there is no second parameter.
                case "BERNOULLI":
                    if (mean < 0 || mean > 1)
                    {
                        throw new ArgumentException("Mean must be between 0 and 1");
                    }
                    return mean;
                case "BINOMIAL":
                    // p is computed first by GETPARAM2 as 1 - s²/m; this case then returns n.
                    double param2_temp = GETPARAM2(distribution, mean, stdDev);
                    if (mean == 0 || param2_temp == 0)
                    {
                        throw new ArgumentException("Mean and p must not be 0");
                    }
                    // n = round(m/p). Mean 4 with stdDev √2.4 gives p = 0.4 and n = round(10) =
                    // 10. Because n is rounded and p is not, n·p can differ slightly from the mean
                    // passed in.
                    return Math.Round(mean / param2_temp);
                case "BETA":
                    if (stdDev == 0 || mean == 0)
                    {
                        throw new ArgumentException("StdDev and Mean must not be 0");
                    }
                    // Algebraically this is α = m(m(1 - m)/s² - 1). Mean 0.5 with variance 0.05
                    // gives α = 0.5 × (5 - 1) = 2, and GETPARAM2 then gives β = 2 × (1/0.5 - 1) =
                    // 2.
                    return (-Math.Pow(mean, 3) - mean * Math.Pow(stdDev, 2) + Math.Pow(mean, 2)) / Math.Pow(stdDev, 2);
                case "CHISQUARED":
                    return mean;
                case "CONTINOUSUNIFORM":
                case "CONTINUOUSUNIFORM":
                    // A uniform on [a, b] has stdDev (b - a)/√12, so the interval reaches √3·s on
                    // each side of the mean. Mean 0 and stdDev 1 give about [-1.732, 1.732].
                    return mean - stdDev * Math.Sqrt(3);
                case "EXPONENTIAL":
                    if (mean == 0)
                    {
                        throw new ArgumentException("Mean must not be 0");
                    }
                    // Rate λ = 1/mean, so mean 2 gives 0.5. stdDev is not used.
                    return 1 / mean;
                case "FISHERSNEDECOR":
                    if (mean == 1)
                    {
                        throw new ArgumentException("Mean must not be 1");
                    }
                    // Only the case where mean and stdDev are both zero is refused here.
                    if (stdDev == 0 && mean == 0)
                    {
                        throw new ArgumentException("Mean and stdDev must not be 0");
                    }
                    // Computes d1 from mean and stdDev in closed form and rounds it to a whole
                    // number. d2 comes from GETPARAM2 as round(2m/(m - 1)), so mean 1.25 gives d2
                    // = 10.
                    return Math.Round(8 * Math.Pow(mean, 2) / Math.Pow(mean - 1, 2) * ((2 * mean) / (mean - 1) - 2) / (Math.Pow(stdDev, 2) * Math.Pow(2 / (mean - 1), 2) * ((-2 * mean + 4) / (mean - 1)) - (8 * Math.Pow(mean, 2) / Math.Pow(mean - 1, 2))));
                case "ERLANG":
                    if (stdDev == 0)
                    {
                        throw new ArgumentException("StdDev must not be 0");
                    }
                    // Erlang has mean k/λ and variance k/λ², so k = round(m²/s²) and GETPARAM2
                    // gives λ = m/s². Mean 4 and stdDev 2 give k = 4 and λ = 1.
                    return Math.Round(Math.Pow(mean, 2) / Math.Pow(stdDev, 2));
                case "GEOMETRIC":
                    if (mean == 0)
                    {
                        throw new ArgumentException("Mean must not be 0");
                    }
                    // p = 1/mean, which matches GETMEAN's 1/p. Mean 4 gives p = 0.25, and stdDev
                    // is ignored.
                    return 1 / mean;
                case "HYPERGEOMETRIC":
                    double denominatorHyper = stdDev * stdDev * param3 - mean * param3 + Math.Pow(mean, 2);
                    if (denominatorHyper == 0)
                    {
                        throw new ArgumentException("denominator must not be 0");
                    }
                    // Solves for the population N using the draw count n = param3, then rounds.
                    // For N = 20, K = 10 and n = 5 the mean is 2.5 and the variance about 0.98684;
                    // the numerator is about -26.316 and denominatorHyper about -1.316, giving 20.
                    // GETPARAM2 then gives K = round(2.5 × 20 / 5) = 10.
                    return Math.Round((stdDev * stdDev * param3 + Math.Pow(mean, 2) * param3 - mean * Math.Pow(param3, 2)) / denominatorHyper);
                case "INVERSEGAMMA":
                    if (stdDev == 0)
                    {
                        throw new ArgumentException("StdDev must not be 0");
                    }
                    // Inverse gamma has mean β/(α - 1) and variance mean²/(α - 2), so α = m²/s² +
                    // 2 and β = m(m²/s² + 1). Mean 1 and stdDev 1 give α = 3 and β = 2.
                    return Math.Pow(mean, 2) / Math.Pow(stdDev, 2) + 2;
                case "NORMAL":
                    return mean;
                case "NEGATIVEBINOMIAL":
                    // GETPARAM2 is called here for its check and its value p = m/s². stdDev 0
                    // throws inside GETPARAM2, and mean 0 makes p zero and throws below.
                    double param2_temp_NegativeBinomial = GETPARAM2("NEGATIVEBINOMIAL", mean, stdDev, 0);
                    if (param2_temp_NegativeBinomial == 0)
                    {
                        throw new ArgumentException("p must not be 0");
                    }
                    // r = m²/(s² - m), which is positive only when the variance exceeds the mean.
                    // Mean 2 and variance 4 give p = 0.5 and r = 2, and GETMEAN's r(1 - p)/p
                    // returns 2.
                    return Math.Pow(mean, 2) / (Math.Pow(stdDev, 2) - mean);
                case "LAPLACE":
                    return mean;
                case "LOGNORMAL":
                    if (mean <= 0)
                    {
                        throw new ArgumentException("mean must be positive");
                    }
                    // Location μ = ln(m²/√(s² + m²)), with σ = √ln(1 + s²/m²) from GETPARAM2. Mean
                    // 1 and variance e - 1 give σ = 1 and μ = -0.5, and exp(μ + σ²/2) returns 1.
                    return Math.Log(Math.Pow(mean, 2) / Math.Sqrt(Math.Pow(stdDev, 2) + Math.Pow(mean, 2)));
                case "GAMMA":
                    if (stdDev == 0)
                    {
                        throw new ArgumentException("StdDev must not be 0");
                    }
                    // Shape k = m²/s², with scale θ = s²/m from GETPARAM2. Mean 4 and stdDev 2
                    // give k = 4 and θ = 1.
                    return Math.Pow(mean, 2) / Math.Pow(stdDev, 2);
                case "PARETO":
                    double param2_temp_Pareto = GETPARAM2(distribution, mean, stdDev);
                    if (param2_temp_Pareto == 0)
                    {
                        throw new ArgumentException("alpha must not be 0");
                    }
                    // Scale xm = m(α - 1)/α, where GETPARAM2 gives α = 1 + √(1 + m²/s²). Mean 3
                    // and variance 3 give α = 3 and xm = 2, and α·xm/(α - 1) returns 3.
                    return mean * (param2_temp_Pareto - 1) / param2_temp_Pareto;
                case "PERT":
                    // With mode c = param3, the PERT mean (l + 4c + u)/6 and variance (m - l)(u -
                    // m)/7 reduce to a quadratic in the lower bound l, and this is its
                    // discriminant. Lower 0, upper 6 and mode 3 give mean 3 and variance 9/7, so
                    // the discriminant is 36 - 4 × 0 = 36.
                    double alpha = Math.Pow(4 * param3 - 6 * mean, 2) - 4 * (5 * Math.Pow(mean, 2) - 4 * param3 * mean - 7 * Math.Pow(stdDev, 2));
                    // The smaller root is taken as the lower bound; the example gives (18 - 12 -
                    // 6)/2 = 0, and GETPARAM2 then gives upper = 18 - 0 - 12 = 6. A negative
                    // discriminant makes Math.Sqrt return NaN.
                    return ((6 * mean - 4 * param3 - Math.Sqrt(alpha)) / 2);
                case "POISSON":
                    return mean;
                case "RAYLEIGH":
                    // Rayleigh has mean σ√(π/2), so σ = m√(2/π); mean 1 gives about 0.798.
                    return mean * Math.Sqrt(2 / System.Math.PI);
                case "STUDENTT":
                    // The StudentT location equals its mean. Scale comes from GETPARAM2, and the
                    // degrees of freedom arrive as param3.
                    return mean;
                case "TRIANGULAR":
                    // Same approach for the triangular distribution: mean (l + u + c)/3 and
                    // variance (l² + u² + c² - lu - uc - lc)/18 give a quadratic in l. Lower 0,
                    // upper 6 and mode 3 give mean 3 and variance 1.5, so top = 324 - 12 × 0 =
                    // 324.
                    double top = Math.Pow(3 * param3 - 9 * mean, 2) - 12 * (3 * Math.Pow(param3, 2) + 9 * Math.Pow(mean, 2) - 9 * mean * param3 - 18 * Math.Pow(stdDev, 2));
                    // Takes the smaller root: (27 - 3·3 - 18)/6 = 0. GETPARAM2 then gives upper =
                    // 9 - 0 - 3 = 6.
                    return (9 * mean - 3 * param3 - Math.Sqrt(top)) / 6;
                case "WEIBULL":
                    if (mean == 0)
                    {
                        throw new ArgumentException("mean must not be 0");
                    }
                    // Sets shape k to s/m raised to the power -1.086. A ratio of 1 gives k = 1,
                    // and GETPARAM2 then gives λ = m/Γ(2) = m.
                    return Math.Pow(stdDev / mean, -1.086);
                default:
                    throw new ArgumentException(Error_DistNotFound);
            }
        }

        /// <summary>
        /// getparam2 using mean and std_dev
        /// only for distribution functions
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        /// <param name="mean">mean</param>
        /// <param name="stdDev">standard deviation</param>
        /// <param name="param3">third parameter of distribution</param>
        public static double GETPARAM2(string distribution, double mean, double stdDev, double param3 = 0)
        {
            // Returns the second native parameter. Distributions without one return 0, which PDF,
            // CDF and INVCDF ignore for those names.
            switch (distribution.ToUpper())
            {
                case "BERNOULLI":
                    return 0;
                case "BINOMIAL":
                    if (mean == 0)
                    {
                        throw new ArgumentException("Mean must not be 0");
                    }
                    // The binomial variance n·p(1 - p) equals m(1 - p), so p = 1 - s²/m.
                    return (1.0 - ((stdDev * stdDev) / (mean)));
                case "BETA":
                    if (mean == 0)
                    {
                        throw new ArgumentException("Mean must not be 0");
                    }
                    // β = α(1/m - 1), which makes α/(α + β) equal to m.
                    return GETPARAM1(distribution, mean, stdDev) * ((1 / mean) - 1);
                case "CHISQUARED":
                    return 0;
                case "CONTINOUSUNIFORM":
                case "CONTINUOUSUNIFORM":
                    // The right bound lies √3·s above the mean, mirroring GETPARAM1.
                    return stdDev * Math.Sqrt(3) + mean;
                case "EXPONENTIAL":
                    return 0;
                case "FISHERSNEDECOR":
                    if (mean == 1)
                    {
                        throw new ArgumentException("Mean must not be 1");
                    }
                    // Rounded because d2 counts degrees of freedom; mean 1.25 gives 10.
                    return Math.Round((2 * mean / (mean - 1)));
                case "ERLANG":
                    if (stdDev == 0)
                    {
                        throw new ArgumentException("StdDev must not be 0");
                    }
                    // The rate λ = m/s² is not rounded; only k must be a whole number.
                    return mean / (stdDev * stdDev);
                case "HYPERGEOMETRIC":
                    double N = GETPARAM1(distribution, mean, stdDev, param3);
                    if (param3 == 0)
                    {
                        throw new ArgumentException("n must not be 0");
                    }
                    // The share of successes K/N equals m/n, so K = round(m·N/n), using N from
                    // GETPARAM1.
                    return Math.Round((mean * N) / param3);
                case "LAPLACE":
                    // Laplace variance is 2b², so b = s/√2.
                    return stdDev / Math.Sqrt(2);
                case "NORMAL":
                    return stdDev;
                case "NEGATIVEBINOMIAL":
                    if (stdDev == 0)
                    {
                        throw new ArgumentException("Standard Deviation must not be 0");
                    }
                    // p = m/s², from negative binomial mean r(1 - p)/p and variance r(1 - p)/p².
                    return mean / Math.Pow(stdDev, 2);
                case "GEOMETRIC":
                    return 0;
                case "INVERSEGAMMA":
                    if (stdDev == 0)
                    {
                        throw new ArgumentException("Standard Deviation must not be 0");
                    }
                    // β = m(m²/s² + 1), the partner of α = m²/s² + 2.
                    return mean * (Math.Pow(mean, 2) / Math.Pow(stdDev, 2) + 1);
                case "LOGNORMAL":
                    if (mean <= 0)
                    {
                        throw new ArgumentException("mean must be positive");
                    }
                    // σ = √ln(1 + s²/m²); the log-normal needs a positive mean for this to hold.
                    return Math.Sqrt(Math.Log(Math.Pow(stdDev, 2) / Math.Pow(mean, 2) + 1));
                case "PARETO":
                    if (stdDev == 0)
                    {
                        throw new ArgumentException("StdDev must not be 0");
                    }
                    // α = 1 + √(1 + m²/s²) from the Pareto mean and variance. The root is at least
                    // 1, so for finite inputs α is at least 2.
                    double alpha_pareto = (2 + Math.Sqrt(4 + 4 * Math.Pow(mean, 2) / Math.Pow(stdDev, 2))) / 2;
                    if (alpha_pareto < 2)
                    {
                        throw new ArgumentException("For Pareto Inverse CDF alpha must be greater then 2");
                    }
                    return alpha_pareto;
                case "PERT":
                    double p1 = GETPARAM1(distribution, mean, stdDev, param3);
                    // The upper bound follows from the PERT mean: u = 6m - l - 4c.
                    return (6 * mean - p1 - 4 * param3);
                case "GAMMA":
                    if (stdDev == 0)
                    {
                        throw new ArgumentException("Standard Deviation must not be 0");
                    }
                    // θ = s²/m, so shape × scale returns m and shape × scale² returns s².
                    return Math.Pow(stdDev, 2) / mean;
                case "POISSON":
                    return 0;
                case "RAYLEIGH":
                    return 0;
                case "STUDENTT":
                    if (param3 == 0)
                    {
                        throw new ArgumentException("The degree of freedom should be greater then 0");
                    }
                    // Scale σ = s√((ν - 2)/ν), from variance σ²ν/(ν - 2). ν = 3 and s = √3 give σ
                    // = 1. Only ν = 0 is refused here.
                    return stdDev * Math.Sqrt((param3 - 2) / param3);
                case "TRIANGULAR":
                    double p_param1 = GETPARAM1(distribution, mean, stdDev, param3);
                    // The upper bound follows from the triangular mean: u = 3m - l - c.
                    return 3 * mean - p_param1 - param3;
                case "WEIBULL":
                    double param1_Weibull = GETPARAM1(distribution, mean, stdDev);
                    if (param1_Weibull == 0)
                    {
                        throw new ArgumentException("k must not be 0");
                    }
                    // λ = m/Γ(1 + 1/k), which inverts the Weibull mean λΓ(1 + 1/k).
                    return mean / SpecialFunctions.Gamma(1 + 1 / param1_Weibull);
                default:
                    throw new ArgumentException(Error_DistNotFound);
            }
        }

        /// <summary>
        /// Naming of distribution parameters
        /// only for distribution functions
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        /// <param name="param_numb">number of parameter</param>
        public static string GETPARAMNAME(string distribution, int param_numb)
        {
            // Returns a label of the form "symbol: meaning" for parameter 1, 2 or 3, in the
            // positional order the evaluators use. A number the distribution does not have returns
            // an empty string; an unknown name throws.
            switch (distribution.ToUpper())
            {
                case "BERNOULLI":
                    if (param_numb == 1)
                        return "p: success probability";
                    return "";
                case "BINOMIAL":
                    if (param_numb == 1)
                        return "n: number of trials";
                    else if (param_numb == 2)
                        return "p: success probability";
                    return "";
                case "BETA":
                    if (param_numb == 1)
                        return "alpha: shape parameter";
                    else if (param_numb == 2)
                        return "beta: shape parameter";
                    return "";
                case "CHISQUARED":
                    if (param_numb == 1)
                        return "k: degrees of freedom";
                    return "";
                case "CONTINOUSUNIFORM":
                case "CONTINUOUSUNIFORM":
                    if (param_numb == 1)
                        return "a: left bound of the interval";
                    else if (param_numb == 2)
                        return "b: right bound of the interval";
                    return "";
                case "EXPONENTIAL":
                    if (param_numb == 1)
                        return "lambda: distribution rate";
                    return "";
                case "FISHERSNEDECOR":
                    if (param_numb == 1)
                        return "d1: degrees of freedom";
                    else if (param_numb == 2)
                        return "d2: degrees of freedom";
                    return "";
                case "ERLANG":
                    if (param_numb == 1)
                        return "k: distribution shape";
                    else if (param_numb == 2)
                        return "lambda: distribution rate";
                    return "";
                case "GEOMETRIC":
                    if (param_numb == 1)
                    {
                        return "p: success probability";
                    }

                    return "";
                case "HYPERGEOMETRIC":
                    if (param_numb == 1)
                        return "N: population size";
                    else if (param_numb == 2)
                        return "K: number of successes within the population";
                    else if (param_numb == 3)
                        return "n: number of draws without replacement";
                    return "";
                case "INVERSEGAMMA":
                    if (param_numb == 1)
                        return "alpha: distribution shape";
                    else if (param_numb == 2)
                        return "beta: distribution scale";
                    return "";
                case "LAPLACE":
                    if (param_numb == 1)
                        return "mu: distribution location";
                    else if (param_numb == 2)
                        return "b: distribution scale";
                    return "";
                case "NEGATIVEBINOMIAL":
                    if (param_numb == 1)
                        return "r: number of successes required to stop the experiment";
                    else if (param_numb == 2)
                        return "p: success probability";
                    return "";
                case "NORMAL":
                    if (param_numb == 1)
                        return "mu: mean";
                    else if (param_numb == 2)
                        return "sigma: standard deviation";
                    return "";
                case "LOGNORMAL":
                    if (param_numb == 1)
                        return "mu: distribution location";
                    else if (param_numb == 2)
                        return "sigma: distribution scale";
                    return "";
                case "PARETO":
                    if (param_numb == 1)
                        return "xm: distribution scale";
                    else if (param_numb == 2)
                        return "alpha: distribution shape";
                    return "";
                // The second label is a scale θ, which matches the 1/param2 conversion the
                // evaluators apply before calling MathNet.
                case "GAMMA":
                    if (param_numb == 1)
                        return "k: distribution shape";
                    else if (param_numb == 2)
                        return "theta: distribution scale";
                    return "";
                case "PERT":
                    if (param_numb == 1)
                        return "lower: lower bound";
                    else if (param_numb == 2)
                        return "upper: upper bound";
                    else if (param_numb == 3)
                        return "mode: most frequent value";
                    return "";
                case "POISSON":
                    if (param_numb == 1)
                        return "lambda: distribution parameter";
                    return "";
                case "RAYLEIGH":
                    if (param_numb == 1)
                        return "sigma: distribution scale";
                    return "";
                case "STUDENTT":
                    if (param_numb == 1)
                        return "mu: distribution location";
                    else if (param_numb == 2)
                        return "sigma: distribution scale";
                    else if (param_numb == 3)
                        return "v: degrees of freedom";
                    return "";
                case "TRIANGULAR":
                    if (param_numb == 1)
                        return "lower: lower bound";
                    else if (param_numb == 2)
                        return "upper: upper bound";
                    else if (param_numb == 3)
                        return "mode: most frequent value";
                    return "";
                case "WEIBULL":
                    if (param_numb == 1)
                        return "k: distribution shape";
                    else if (param_numb == 2)
                        return "lambda: distribution scale";
                    return "";
                default:
                    throw new ArgumentException(Error_DistNotFound);
            }
        }

        /// <summary>
        /// Number of parameters of distribution
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        public static int GETPARAMNUMBER(string distribution)
        {
            // These counts match the non-empty labels in GETPARAMNAME. ChiSquareTest subtracts the
            // count when computing degrees of freedom, so changing a count changes every fit
            // p-value for that distribution.
            switch (distribution.ToUpper())
            {
                case "BERNOULLI":
                    return 1;
                case "BINOMIAL":
                    return 2;
                case "BETA":
                    return 2;
                case "CHISQUARED":
                    return 1;
                case "CONTINOUSUNIFORM":
                case "CONTINUOUSUNIFORM":
                    return 2;
                case "EXPONENTIAL":
                    return 1;
                case "FISHERSNEDECOR":
                    return 2;
                case "ERLANG":
                    return 2;
                case "GEOMETRIC":
                    return 1;
                case "HYPERGEOMETRIC":
                    return 3;
                case "INVERSEGAMMA":
                    return 2;
                case "LAPLACE":
                    return 2;
                case "NEGATIVEBINOMIAL":
                    return 2;
                case "NORMAL":
                    return 2;
                case "LOGNORMAL":
                    return 2;
                case "PARETO":
                    return 2;
                case "GAMMA":
                    return 2;
                case "PERT":
                    return 3;
                case "POISSON":
                    return 1;
                case "RAYLEIGH":
                    return 1;
                case "STUDENTT":
                    return 3;
                case "TRIANGULAR":
                    return 3;
                case "WEIBULL":
                    return 2;
                default:
                    throw new ArgumentException(Error_DistNotFound);
            }
        }

        /// <summary>
        /// Returns a mean of distribution
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <param name="param3"></param>        
        public static double GETMEAN(string distribution, double param1, double param2 = 0, double param3 = 0)
        {
            // Validates native parameters and returns the mean; it is the reverse direction of
            // GETPARAM1 and GETPARAM2. Most invalid inputs throw ArgumentException, while Normal
            // returns param1 without checks.
            switch (distribution.ToUpper())
            {
                case "BERNOULLI":
                    if (param1 <= 0 || param1 >= 1)
                    {
                        throw new ArgumentException("p should be between 0 and 1");
                    }
                    return param1;
                case "BETA":
                    if (param1 <= 0 || param2 <= 0)
                    {
                        throw new ArgumentException("alpha and beta should be greater than 0");
                    }
                    return param1 / (param1 + param2);
                case "BINOMIAL":
                    if (param1 == (int)param1 && param1 > 0)
                    {
                        if (param2 <= 0 || param2 >= 1)
                        {
                            throw new ArgumentException("p should be between 0 and 1");
                        }
                        // n must be a positive whole number and p must lie strictly between 0 and
                        // 1; the mean is n·p, for example 10 × 0.4 = 4.
                        return param1 * param2;
                    }
                    throw new ArgumentException("n should be an integer");
                case "CHISQUARED":
                    if (param1 != (int)param1 || param1 <= 0)
                    {
                        throw new ArgumentException("k should be an integer");
                    }
                    return param1;
                case "CONTINOUSUNIFORM":
                case "CONTINUOUSUNIFORM":
                    if (param1 > param2)
                    {
                        throw new ArgumentException("a should be smaller than b");
                    }
                    return (param1 + param2) / 2;
                case "ERLANG":
                    if (param1 != (int)param1 || param1 <= 0)
                    {
                        throw new ArgumentException("k should be an integer");
                    }
                    if (param2 <= 0)
                    {
                        throw new ArgumentException("lambda should be greater than 0");
                    }
                    return param1 / param2;
                case "EXPONENTIAL":
                    if (param1 <= 0)
                    {
                        throw new ArgumentException("lambda should be greater than 0");
                    }
                    return 1 / param1;
                case "FISHERSNEDECOR":
                    if (param1 <= 0)
                    {
                        throw new ArgumentException("d1 should be greater than 0");
                    }
                    if (param2 <= 2)
                    {
                        throw new ArgumentException("d2 should be greater than 2");
                    }
                    return param2 / (param2 - 2);
                case "GAMMA":
                    if (param1 <= 0 || param2 <= 0)
                    {
                        throw new ArgumentException("alpha and beta should be greater than 0");
                    }
                    // Shape × scale, consistent with the θ convention used in PDF, CDF and INVCDF.
                    return param1 * param2;
                case "GEOMETRIC":
                    if (param1 <= 0 || param1 >= 1)
                    {
                        throw new ArgumentException("p should be between 0 and 1");
                    }
                    return 1 / param1;
                case "HYPERGEOMETRIC":
                    if (param1 == (int)param1 && param2 == (int)param2 && param3 == (int)param3 && param1 > 0 && param2 > 0 && param3 > 0)
                    {
                        // N must be at least K and at least n. The mean is nK/N, for example 5 ×
                        // 10 / 20 = 2.5.
                        if (param1 < param2 || param1 < param3)
                        {
                            throw new ArgumentException("K and n should be smaller than N");
                        }
                        return param3 * param2 / param1;
                    }
                    throw new ArgumentException("N,K and n should be an integer");
                case "INVERSEGAMMA":
                    if (param2 <= 0)
                    {
                        throw new ArgumentException("beta should be greater than 0");
                    }
                    if (param1 <= 1)
                    {
                        throw new ArgumentException("alpha should be greater than 1");
                    }
                    return param2 / (param1 - 1);
                case "LAPLACE":
                    if (param2 <= 0)
                    {
                        throw new ArgumentException("b should be greater than 0");
                    }
                    return param1;
                case "LOGNORMAL":
                    if (param2 <= 0)
                    {
                        throw new ArgumentException("sigma should be greater than 0");
                    }
                    return Math.Exp(param1 + Math.Pow(param2, 2) / 2);
                case "NEGATIVEBINOMIAL":
                    if (param1 == (int)param1 && param1 > 0)
                    {
                        if (param2 <= 0 || param2 >= 1)
                        {
                            throw new ArgumentException("p should be between 0 and 1");
                        }
                        // Mean r(1 - p)/p, the same relation GETPARAM1 and GETPARAM2 solve; r = 2
                        // and p = 0.5 give 2.
                        return param1 * (1 - param2) / param2;
                    }
                    throw new ArgumentException("n should be an integer");
                case "NORMAL":
                    return param1;
                case "PARETO":
                    if (param1 <= 0)
                    {
                        throw new ArgumentException("xm should be greater than 0");
                    }
                    if (param2 <= 1)
                    {
                        throw new ArgumentException("alpha should be greater than 1");
                    }
                    return param2 * param1 / (param2 - 1);
                case "PERT":
                    if (param2 < param1)
                    {
                        throw new ArgumentException("The upper bound should be greater than lower bound");
                    }
                    if (param3 < param1 || param3 > param2)
                    {
                        throw new ArgumentException("The mode should be between lower and upper bound");
                    }
                    // PERT mean (l + 4c + u)/6; lower 0, upper 6 and mode 3 give 3.
                    return (param1 + 4 * param3 + param2) / 6;
                case "POISSON":
                    if (param1 <= 0)
                    {
                        throw new ArgumentException("lambda should be greater than 0");
                    }
                    return param1;
                case "RAYLEIGH":
                    if (param1 <= 0)
                    {
                        throw new ArgumentException("sigma should be greater than 0");
                    }
                    return param1 * Math.Sqrt(System.Math.PI / 2);
                case "STUDENTT":
                    // A Student t mean exists only for ν > 1, so smaller ν throws; otherwise the
                    // location is the mean.
                    if (param3 <= 1)
                    {
                        throw new ArgumentException("v should be greater than 1");
                    }
                    return param1;
                case "TRIANGULAR":
                    if (param2 <= param1)
                    {
                        throw new ArgumentException("upper bound should be greater than lower bound");
                    }
                    if (param3 > param2 || param3 < param1)
                    {
                        throw new ArgumentException("The mode should be between thw lower and upper bounds");
                    }
                    return (param1 + param2 + param3) / 3;
                case "WEIBULL":
                    if (param1 <= 0 || param2 <= 0)
                    {
                        throw new ArgumentException("lambda and k should be greater than 0");
                    }
                    // Weibull mean λΓ(1 + 1/k); k = 1 gives λ.
                    return param2 * SpecialFunctions.Gamma(1 + 1 / param1);
                default:
                    throw new ArgumentException(Error_DistNotFound);
            }
        }

        /// <summary>
        /// Returns a stddev of a distrubution
        /// </summary>
        /// <param name="distribution">name of distribution</param>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <param name="param3"></param>       
        public static double GETSTDDEV(string distribution, double param1, double param2 = 0, double param3 = 0)
        {
            // Validates parameters much as GETMEAN does, then returns the square root of the
            // variance formula.
            switch (distribution.ToUpper())
            {
                case "BERNOULLI":
                    if (param1 <= 0 || param1 >= 1)
                    {
                        throw new ArgumentException("p should be between 0 and 1");
                    }
                    return Math.Sqrt(param1 * (1 - param1));
                case "BETA":
                    if (param1 <= 0 || param2 <= 0)
                    {
                        throw new ArgumentException("alpha and beta should be greater than 0");
                    }
                    return Math.Sqrt(param1 * param2 / ((Math.Pow(param1 + param2, 2)) * (param1 + param2 + 1)));
                case "BINOMIAL":
                    if (param1 == (int)param1)
                    {
                        if (param2 <= 0 || param2 >= 1)
                        {
                            throw new ArgumentException("p should be between 0 and 1");
                        }
                        // √(n·p(1 - p)); here n only has to be a whole number, while GETMEAN also
                        // requires it to be positive.
                        return Math.Sqrt(param1 * param2 * (1 - param2));
                    }
                    throw new ArgumentException("n should be an integer");
                case "CHISQUARED":
                    if (param1 != (int)param1)
                    {
                        throw new ArgumentException("k should be an integer");
                    }
                    return Math.Sqrt(2 * param1);
                case "CONTINOUSUNIFORM":
                case "CONTINUOUSUNIFORM":
                    if (param1 > param2)
                    {
                        throw new ArgumentException("a should be smaller than b");
                    }
                    return Math.Sqrt(Math.Pow(param2 - param1, 2) / 12);
                case "ERLANG":
                    if (param1 != (int)param1)
                    {
                        throw new ArgumentException("k should be an integer");
                    }
                    if (param2 <= 0)
                    {
                        throw new ArgumentException("lambda should be greater than 0");
                    }
                    // Equals √k/λ; k = 4 and λ = 1 give 2, matching the GETPARAM1 example.
                    return Math.Sqrt(param1 / Math.Pow(param2, 2));
                case "EXPONENTIAL":
                    if (param1 <= 0)
                    {
                        throw new ArgumentException("lambda should be greater than 0");
                    }
                    return Math.Sqrt(1 / Math.Pow(param1, 2));
                case "FISHERSNEDECOR":
                    if (param1 <= 0)
                    {
                        throw new ArgumentException("d1 should be greater than 0");
                    }
                    // The F variance exists only for d2 above 4, so d2 of 4 or less throws.
                    if (param2 <= 4)
                    {
                        throw new ArgumentException("d2 should be greater than 2");
                    }
                    return Math.Sqrt((2 * Math.Pow(param2, 2) * (param1 + param2 - 2)) / (param1 * Math.Pow(param2 - 2, 2) * (param2 - 4)));
                case "GAMMA":
                    if (param1 <= 0 || param2 <= 0)
                    {
                        throw new ArgumentException("alpha and beta should be greater than 0");
                    }
                    // √k·θ; k = 4 and θ = 1 give 2.
                    return Math.Sqrt(param1) * param2;
                case "GEOMETRIC":
                    if (param1 <= 0 || param1 >= 1)
                    {
                        throw new ArgumentException("p should be between 0 and 1");
                    }
                    return Math.Sqrt((1 - param1) / Math.Pow(param1, 2));
                case "HYPERGEOMETRIC":
                    if (param1 != (int)param1 || param2 != (int)param2 || param3 != (int)param3)
                    {
                        throw new ArgumentException("N,K and k should be an integer");
                    }
                    if (param1 < param2 || param1 < param3)
                    {
                        throw new ArgumentException("K and n should be smaller than N");
                    }
                    // √(nK(N - K)(N - n)/(N²(N - 1))); N = 20, K = 10 and n = 5 give √(7500/7600)
                    // ≈ 0.993.
                    return Math.Sqrt((param3 * param2 * (param1 - param2) * (param1 - param3)) / (Math.Pow(param1, 2) * (param1 - 1)));
                case "INVERSEGAMMA":
                    if (param2 <= 0)
                    {
                        throw new ArgumentException("beta should be greater than 0");
                    }
                    if (param1 <= 2)
                    {
                        throw new ArgumentException("alpha should be greater than 2");
                    }
                    // β/((α - 1)√(α - 2)); α = 3 and β = 2 give 1, matching the GETPARAM1 example.
                    return Math.Sqrt(Math.Pow(param2, 2) / (Math.Pow(param1 - 1, 2) * (param1 - 2)));
                case "LAPLACE":
                    if (param2 <= 0)
                    {
                        throw new ArgumentException("b should be greater than 0");
                    }
                    return Math.Sqrt(2 * Math.Pow(param2, 2));
                case "LOGNORMAL":
                    if (param2 <= 0)
                    {
                        throw new ArgumentException("sigma should be greater than 0");
                    }
                    return Math.Sqrt((Math.Exp(Math.Pow(param2, 2)) - 1) * Math.Exp(2 * param1 + Math.Pow(param2, 2)));
                case "NEGATIVEBINOMIAL":
                    if (param1 != (int)param1)
                    {
                        throw new ArgumentException("n should be an integer");
                    }
                    if (param2 <= 0 || param2 >= 1)
                    {
                        throw new ArgumentException("p should be between 0 and 1");
                    }
                    // √(r(1 - p)/p²); r = 2 and p = 0.5 give 2, matching the GETPARAM1 example.
                    return Math.Sqrt(param1 * (1 - param2) / Math.Pow(param2, 2));
                case "NORMAL":
                    return param2;
                case "PARETO":
                    if (param1 <= 0)
                    {
                        throw new ArgumentException("xm should be greater than 0");
                    }
                    if (param2 <= 2)
                    {
                        throw new ArgumentException("alpha should be greater than 2");
                    }
                    return Math.Sqrt(Math.Pow(param1, 2) * param2 / (Math.Pow(param2 - 1, 2) * (param2 - 2)));
                case "PERT":
                    if (param2 < param1)
                    {
                        throw new ArgumentException("The upper bound should be greater than lower bound");
                    }
                    if (param3 < param1 || param3 > param2)
                    {
                        throw new ArgumentException("The mode should be between lower and upper bound");
                    }
                    // The variable named alpha holds the PERT mean from GETMEAN, and the variance
                    // is (m - l)(u - m)/7. Lower 0, upper 6 and mode 3 give √(9/7) ≈ 1.134.
                    // GETPARAM1 inverts this same formula.
                    double alpha = GETMEAN(distribution, param1, param2, param3);
                    return Math.Sqrt((alpha - param1) * (param2 - alpha) / 7);
                case "POISSON":
                    if (param1 <= 0)
                    {
                        throw new ArgumentException("lambda should be greater than 0");
                    }
                    return Math.Sqrt(param1);
                case "RAYLEIGH":
                    if (param1 <= 0)
                    {
                        throw new ArgumentException("sigma should be greater than 0");
                    }
                    // σ√((4 - π)/2), written as the square root of the variance.
                    return Math.Sqrt((4 - System.Math.PI) / 2 * Math.Pow(param1, 2));
                case "STUDENTT":
                    if (param3 <= 2)
                    {
                        throw new ArgumentException("v should be greater than 2");
                    }
                    return param2 * Math.Sqrt(param3 / (param3 - 2));
                case "TRIANGULAR":
                    if (param2 <= param1)
                    {
                        throw new ArgumentException("upper bound should be greater than lower bound");
                    }
                    if (param3 > param2 || param3 < param1)
                    {
                        throw new ArgumentException("The mode should be between thw lower and upper bounds");
                    }
                    // Lower 0, upper 6 and mode 3 give √(27/18) ≈ 1.225, the variance 1.5 used in
                    // the GETPARAM1 example.
                    return Math.Sqrt((Math.Pow(param1, 2) + Math.Pow(param2, 2) + Math.Pow(param3, 2) - param1 * param2 - param2 * param3 - param1 * param3) / 18);
                case "WEIBULL":
                    if (param1 <= 0 || param2 <= 0)
                    {
                        throw new ArgumentException("lambda and k should be greater than 0");
                    }
                    // λ√(Γ(1 + 2/k) - Γ(1 + 1/k)²); k = 1 gives λ, as for an exponential.
                    return Math.Sqrt(Math.Pow(param2, 2) * (SpecialFunctions.Gamma(1 + 2 / param1) - Math.Pow(SpecialFunctions.Gamma(1 + 1 / param1), 2)));
                default:
                    throw new ArgumentException(Error_DistNotFound);
            }
        }
        #region Fit functions
        /// <summary>
        /// Chi-squared test to see if sample has distributionName distribution
        /// 
        /// Fit using parameters
        /// </summary>
        /// <param name="sample">sample</param>
        /// <param name="distributionName">distribution name</param>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <param name="param3"></param>
        /// <returns></returns>
        public static double MM_DISTRIBUTIONFIT(double[] sample, string distributionName, double param1, double param2, double param3)
        {
            // The parameters are native, so the cut points come from INVCDF directly.
            return ChiSquareTest(sample, distributionName, param1, param2, param3);
        }

        /// <summary>
        /// Chi-squared test to see if sample has distributionName distribution
        /// 
        /// Fit using mean and stddev
        /// </summary>
        /// <param name="sample">sample</param>
        /// <param name="distributionName">distribution name</param>
        /// <param name="mean">mean</param>
        /// <param name="stdDev">standard deviation</param>
        /// <param name="param3"></param>
        /// <returns></returns>
        public static double MM_DISTRIBUTIONFIT_MS(double[] sample, string distributionName, double mean, double stdDev, double param3)
        {
            // The flag makes ChiSquareTest read mean and stdDev and build its cut points through
            // INVCDF_MS.
            return ChiSquareTest(sample, distributionName, mean, stdDev, param3, true);
        }

        /// <summary>
        /// Chi-squared test to see if sample has distributionName distribution
        /// 
        /// The most versitile one
        /// </summary>
        /// <param name="sample">sample</param>
        /// <param name="distribution">name of distribution</param>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <param name="param3"></param>
        /// <param name="isFromMeanStdDev">If true param1 is mean and param2 is stdDev</param>
        /// <returns></returns>
        public static double ChiSquareTest(double[] sample, string distribution, double param1, double param2 = 0, double param3 = 0, bool isFromMeanStdDev = false)
        {
            //generate 16 equal probablilty intervals for Chi-Squared Statistic
            int intervalsNumb = 16;
            double prob;
            double chi2_result = 0;
            // The 16 cut points bound 15 cells, so frequncies has one slot fewer than z.
            double[] frequncies = new double[intervalsNumb - 1];
            double[] z = new double[intervalsNumb];
            double k_freedom;

            //fill z
            for (int i = 0; i < intervalsNumb; i++)
            {
                // Cut point i sits at probability i/15: 0, 1/15 ≈ 0.0667, and so on up to 1.
                double input_temp = (i) / ((double)intervalsNumb - 1);
                if (input_temp == 0.0)
                {
                    // Probability 0 is replaced by VALUE_LOW so the lowest cut point stays finite
                    // for unbounded distributions.
                    input_temp = VALUE_LOW;
                }
                else
                {
                    if (input_temp == 1.0)
                    {
                        // Probability 1 is replaced by 1 - 1e-12 for the same reason at the upper
                        // end.
                        input_temp = 0.999999999999;
                    }
                }
                // On the mean/stdDev path, a negligible stdDev makes INVCDF_MS return the mean for
                // every cut point, so all 16 cut points are equal.
                if (isFromMeanStdDev)
                {
                    z[i] = INVCDF_MS(distribution, input_temp, param1, param2, param3);
                }
                else
                {
                    z[i] = INVCDF(distribution, input_temp, param1, param2, param3);
                }
            }

            //fill frequncies
            /*
             for each xi
                let fn[j] is where sample[j] falls into
             */
            for (int i = 0; i < sample.Length; i++)
            {
                int j = 0;
                // j counts the cut points strictly below the sample and stops at the first z[j] >=
                // sample. The cut points are nondecreasing because they are inverse CDF values at
                // increasing probabilities.
                while (j < z.Length && sample[i] > z[j])
                {
                    j++;
                }
                // j = 0 (at or below the lowest cut point) and j = 1 both land in cell 0, so cell
                // 0 also collects everything below the nudged lower end.
                if (j == 0)
                {
                    frequncies[0]++;
                }
                else if (j > frequncies.Length)
                {
                    // j = 16 means the sample is above every cut point, and it goes to the last
                    // cell, 14; j from 1 to 15 maps to cell j - 1.
                    frequncies[frequncies.Length - 1]++;
                }
                else
                {
                    frequncies[j - 1]++;
                }
            }

            //calculations of chi-squared test
            for (int i = 0; i < frequncies.Length; i++)
            {
                // Each term is (observed share - 1/15)^2 * 15 * n, which equals (O - E)^2 / E. An
                // empty sample divides 0 by 0, so every term and the result become NaN.
                chi2_result += Math.Pow(frequncies[i] / sample.Length - 1.0 / (intervalsNumb - 1), 2) * (intervalsNumb - 1) * sample.Length;
            }

            //Number of cells (15, between the 16 cut points) - number of parameters of distribution - 1
            k_freedom = frequncies.Length - GETPARAMNUMBER(distribution) - 1;
            // The result is the upper-tail probability of the statistic under a chi-squared
            // distribution with k_freedom degrees, for example 15 - 2 - 1 = 12 for Normal. The
            // lowercase name works because CDF upper-cases it. A statistic of 0 gives 1.
            prob = 1 - CDF("chisquared", chi2_result, k_freedom);

            // The value returned is a p-value, not the statistic; small values mean the sample
            // departs from the distribution.
            return prob;
        }
        #endregion
    }
}
