/*
 * Checks the distribution, copula, random-generator and actuarial library directly. Distribution
 * tests run the density, CDF and inverse CDF against one another and against MathNet.Numerics
 * reference distributions. The mean/standard-deviation (_MS) and truncated forms are checked
 * against the plain ones. Copula and generator tests rely on fixed seeds for repeatable draws, and
 * on seeds in [0,1] that pin every draw to a fixed value. Argument errors are expected as
 * exceptions, apart from the NaN and 0 cases listed.
 */
using System;
using System.Linq;
using AM.Distributions;
using Xunit;

namespace XLLDistributions.Tests
{
    /// <summary>
    /// The AM.Distributions library, called as its callers call it.
    /// </summary>
    public class LibraryTests
    {
        [Theory]
        [InlineData("Bernoulli", 1, 0.3, 0, 0)]
        [InlineData("Binomial", 4, 10, 0.4, 0)]
        [InlineData("Beta", 0.3, 2, 3, 0)]
        [InlineData("ChiSquared", 3, 4, 0, 0)]
        [InlineData("ContinuousUniform", 0.5, 0, 2, 0)]
        [InlineData("Erlang", 1.2, 3, 2, 0)]
        [InlineData("Exponential", 0.5, 2, 0, 0)]
        [InlineData("FisherSnedecor", 1.2, 5, 10, 0)]
        [InlineData("Gamma", 4, 3, 2, 0)]
        [InlineData("Geometric", 3, 0.3, 0, 0)]
        [InlineData("HyperGeometric", 2, 20, 7, 5)]
        [InlineData("InverseGamma", 1, 3, 2, 0)]
        [InlineData("Laplace", 0.7, 0, 1, 0)]
        [InlineData("LogNormal", 1.3, 0, 0.5, 0)]
        [InlineData("NegativeBinomial", 4, 3, 0.4, 0)]
        [InlineData("Normal", 1.96, 0, 1, 0)]
        [InlineData("Pareto", 1.5, 1, 3, 0)]
        [InlineData("PERT", 2.5, 0, 6, 2)]
        [InlineData("Poisson", 2, 3, 0, 0)]
        [InlineData("Rayleigh", 1.5, 2, 0, 0)]
        [InlineData("StudentT", 2, 1, 2, 5)]
        [InlineData("Triangular", 2, 0, 4, 1)]
        [InlineData("Weibull", 1, 1.5, 2, 0)]
        public void InverseCdfUndoesCdf(string name, double x, double param1, double param2, double param3)
        {
            // The CDF is called with the lower-cased name, so names are matched without regard to
            // case; the positive density keeps each x inside the support.
            Assert.Contains(name, _C_SDistributions.SupportedDistributions);
            double p = _C_SDistributions.CDF(name.ToLower(), x, param1, param2, param3);
            Assert.True(_C_SDistributions.PDF(name, x, param1, param2, param3) > 0);
            Assert.InRange(p, 1e-6, 1);
            // The inverse must recover x to 8 decimals, which also holds for the discrete cases
            // such as Binomial at 4.
            Assert.Equal(x, _C_SDistributions.INVCDF(name, p, param1, param2, param3), 8);
        }

        [Fact]
        public void DistributionFunctionsRejectWhatTheyCannotTake()
        {
            Assert.Throws<ArgumentException>(() => _C_SDistributions.PDF("Nope", 1, 1));
            Assert.Throws<ArgumentException>(() => _C_SDistributions.CDF("Nope", 1, 1));
            Assert.Throws<ArgumentException>(() => _C_SDistributions.INVCDF("Normal", 1.5, 0, 1));
            // A non-integer trial count, 10.5, is rejected.
            Assert.Throws<ArgumentException>(() => _C_SDistributions.CDF("Binomial", 2, 10.5, 0.4));
            Assert.Throws<ArgumentException>(() => _C_SDistributions.PDF("Geometric", 0, 0.3));
            Assert.Throws<ArgumentException>(() => _C_SDistributions.INVCDF("Geometric", 0.5, 1));
            // Gamma with a second parameter of 0 gives NaN from the inverse instead of throwing,
            // and Bernoulli with 0.3 at p = 0.5 gives 0.
            Assert.True(double.IsNaN(_C_SDistributions.INVCDF("Gamma", 0.5, 3, 0)));
            Assert.Equal(0, _C_SDistributions.INVCDF("Bernoulli", 0.5, 0.3));
        }

        [Theory]
        [InlineData("Normal", 2, 1.5, 0)]
        [InlineData("Gamma", 3, 2, 0)]
        [InlineData("LogNormal", 0.2, 0.5, 0)]
        [InlineData("Exponential", 2, 0, 0)]
        [InlineData("Beta", 2, 3, 0)]
        [InlineData("FisherSnedecor", 12, 10, 0)]
        [InlineData("StudentT", 1, 2, 5)]
        public void MeanAndStdDevFormGivesBackTheParameters(string name, double param1, double param2, double param3)
        {
            // The _MS functions take a mean and standard deviation in place of the native
            // parameters; GETPARAM1 and GETPARAM2 convert back, and the remaining forms must agree
            // with the native ones at the 0.7 quantile.
            double mean = _C_SDistributions.GETMEAN(name, param1, param2, param3);
            double stdDev = _C_SDistributions.GETSTDDEV(name, param1, param2, param3);
            Assert.Equal(param1, _C_SDistributions.GETPARAM1(name, mean, stdDev, param3), 9);
            Assert.Equal(param2, _C_SDistributions.GETPARAM2(name, mean, stdDev, param3), 9);
            double x = _C_SDistributions.INVCDF(name, 0.7, param1, param2, param3);
            Assert.Equal(x, _C_SDistributions.INVCDF_MS(name, 0.7, mean, stdDev, param3), 8);
            Assert.Equal(0.7, _C_SDistributions.CDF_MS(name, x, mean, stdDev, param3), 8);
            Assert.Equal(_C_SDistributions.PDF(name, x, param1, param2, param3), _C_SDistributions.PDF_MS(name, x, mean, stdDev, param3), 8);
        }

        [Fact]
        public void PointMassReturnsTheMean()
        {
            // A standard deviation of 0 collapses to the mean, even when the truncation bounds, 5
            // and 6, exclude it.
            Assert.Equal(4, _C_SDistributions.INVCDF_MS("Normal", 0.9, 4, 0));
            Assert.Equal(4, _C_SDistributions.INVCDF_MS_TRUNCATED("Normal", 0.9, 4, 0, 0, 5, 6));
        }

        [Fact]
        public void TruncatedFormsRescaleBetweenTheBounds()
        {
            double inf = double.PositiveInfinity;
            // The last three arguments are param3 and then the lower and upper bounds. Cutting the
            // standard Normal to [0, inf) keeps half the mass, so the density doubles inside the
            // bounds and is 0 below them.
            Assert.Equal(2 * _C_SDistributions.PDF("Normal", 0.5, 0, 1), _C_SDistributions.PDF_TRUNCATED("Normal", 0.5, 0, 1, 0, 0, inf), 12);
            Assert.Equal(0, _C_SDistributions.PDF_TRUNCATED("Normal", -0.5, 0, 1, 0, 0, inf));
            Assert.Equal(0, _C_SDistributions.CDF_TRUNCATED("Normal", -1, 0, 1, 0, 0, 1));
            Assert.Equal(1, _C_SDistributions.CDF_TRUNCATED("Normal", 2, 0, 1, 0, 0, 1));
            // On the symmetric interval [-1, 1], half the truncated mass lies below 0.
            Assert.Equal(0.5, _C_SDistributions.CDF_TRUNCATED("Normal", 0, 0, 1, 0, -1, 1), 12);
            // The truncated inverse at 0.5 on [0, inf) is the plain inverse at 0.5 + 0.5*0.5 =
            // 0.75; p = 1.5 gives 0 rather than throwing.
            Assert.Equal(_C_SDistributions.INVCDF("Normal", 0.75, 0, 1), _C_SDistributions.INVCDF_TRUNCATED("Normal", 0.5, 0, 1, 0, 0, inf), 12);
            Assert.Equal(0, _C_SDistributions.INVCDF_TRUNCATED("Normal", 1.5, 0, 1, 0, 0, inf));
            // Gamma(3, 2) has mean 3*2 = 6 and variance 3*2*2 = 12, so the _MS truncated calls
            // with 6 and sqrt(12) must match the native ones on [1, 9].
            Assert.Equal(_C_SDistributions.PDF_TRUNCATED("Gamma", 3, 3, 2, 0, 1, 9), _C_SDistributions.PDF_MS_TRUNCATED("Gamma", 3, 6, Math.Sqrt(12), 0, 1, 9), 12);
            Assert.Equal(_C_SDistributions.CDF_TRUNCATED("Gamma", 3, 3, 2, 0, 1, 9), _C_SDistributions.CDF_MS_TRUNCATED("Gamma", 3, 6, Math.Sqrt(12), 0, 1, 9), 12);
            Assert.Equal(_C_SDistributions.INVCDF_TRUNCATED("Gamma", 0.3, 3, 2, 0, 1, 9), _C_SDistributions.INVCDF_MS_TRUNCATED("Gamma", 0.3, 6, Math.Sqrt(12), 0, 1, 9), 9);
        }

        [Fact]
        public void MomentsFollowTheParametersThatThePdfTakes()
        {
            // MathNet's Gamma takes a rate, so 0.5 stands for scale 2. PERT with 0, 6, 3 is
            // Beta(3,3) stretched over [0, 6].
            var cases = new (string Name, double P1, double P2, double P3, MathNet.Numerics.Distributions.IContinuousDistribution Reference)[]
            {
                ("FisherSnedecor", 5, 10, 0, new MathNet.Numerics.Distributions.FisherSnedecor(5, 10)),
                ("StudentT", 1, 2, 5, new MathNet.Numerics.Distributions.StudentT(1, 2, 5)),
                ("Gamma", 3, 2, 0, new MathNet.Numerics.Distributions.Gamma(3, 0.5)),
                ("Weibull", 1.5, 2, 0, new MathNet.Numerics.Distributions.Weibull(1.5, 2)),
                ("InverseGamma", 4, 2, 0, new MathNet.Numerics.Distributions.InverseGamma(4, 2)),
                ("PERT", 0, 6, 3, new MathNet.Numerics.Distributions.Beta(3, 3)),
            };
            foreach (var c in cases)
            {
                // For PERT the moments scale by 6 and the density divides by 6, evaluated at 0.4*6
                // = 2.4; for the others the scale is 1.
                double scale = c.Name == "PERT" ? 6 : 1;
                Assert.Equal(c.Reference.Mean * scale, _C_SDistributions.GETMEAN(c.Name, c.P1, c.P2, c.P3), 9);
                Assert.Equal(c.Reference.StdDev * scale, _C_SDistributions.GETSTDDEV(c.Name, c.P1, c.P2, c.P3), 9);
                Assert.Equal(c.Reference.Density(0.4) / scale, _C_SDistributions.PDF(c.Name, 0.4 * scale, c.P1, c.P2, c.P3), 9);
            }
            Assert.Throws<ArgumentException>(() => _C_SDistributions.GETMEAN("Beta", -1, 2));
            Assert.Throws<ArgumentException>(() => _C_SDistributions.GETSTDDEV("StudentT", 0, 1, 2));
            Assert.Throws<ArgumentException>(() => _C_SDistributions.GETMEAN("Nope", 1));
        }

        [Fact]
        public void ParameterNamesAndCounts()
        {
            // Every supported distribution has one to three parameters; the last one has a name
            // and the next index gives an empty string.
            Assert.All(_C_SDistributions.SupportedDistributions, name =>
            {
                int count = _C_SDistributions.GETPARAMNUMBER(name);
                Assert.InRange(count, 1, 3);
                Assert.NotEqual("", _C_SDistributions.GETPARAMNAME(name, count));
                Assert.Equal("", _C_SDistributions.GETPARAMNAME(name, count + 1));
            });
            Assert.Equal("k: distribution shape", _C_SDistributions.GETPARAMNAME("Weibull", 1));
            // Parameter names are looked up without regard to case.
            Assert.Equal("lambda: distribution scale", _C_SDistributions.GETPARAMNAME("weibull", 2));
            Assert.Equal("theta: distribution scale", _C_SDistributions.GETPARAMNAME("Gamma", 2));
            Assert.Equal("beta: distribution scale", _C_SDistributions.GETPARAMNAME("InverseGamma", 2));
            Assert.Throws<ArgumentException>(() => _C_SDistributions.GETPARAMNUMBER("Nope"));
        }

        [Fact]
        public void ChiSquareTellsRightFromWrongDistributions()
        {
            // The 1000 draws come from a seeded generator, so the p-values are the same on every
            // run.
            XoShiro256Random rng = new XoShiro256Random(7);
            double[] sample = Enumerable.Range(0, 1000).Select(i => _C_SDistributions.INVCDF("Normal", rng.NextDouble(), 0, 1)).ToArray();
            Assert.True(_C_SDistributions.ChiSquareTest(sample, "Normal", 0, 1) > 0.05);
            Assert.True(_C_SDistributions.ChiSquareTest(sample, "ContinuousUniform", -1, 1) < 1e-6);
            Assert.True(_C_SDistributions.MM_DISTRIBUTIONFIT(sample, "Normal", 3, 1, 0) < 1e-6);
            // Mean 0 and standard deviation 1 are also the native Normal parameters, so the _MS
            // fit must equal the plain test exactly.
            Assert.Equal(_C_SDistributions.ChiSquareTest(sample, "Normal", 0, 1), _C_SDistributions.MM_DISTRIBUTIONFIT_MS(sample, "Normal", 0, 1, 0));
            // One value in each of the 15 cells but the second, whose value sits in the first:
            // the statistic is 2, on 15 - 2 - 1 degrees of freedom.
            double[] shifted = Enumerable.Range(0, 15).Select(i => _C_SDistributions.INVCDF("Normal", (i == 1 ? 0.5 : i + 0.5) / 15, 0, 1)).ToArray();
            // The reference p-value is the chi-squared tail at 2 with 12 degrees of freedom.
            Assert.Equal(1 - MathNet.Numerics.Distributions.ChiSquared.CDF(12, 2), _C_SDistributions.ChiSquareTest(shifted, "Normal", 0, 1), 12);
        }

        /// <summary>
        /// A symmetric matrix with unit diagonal, used as the correlation input for the copulas
        /// that take one.
        /// </summary>
        private static readonly double[,] Correlation = { { 1, 0.5, 0.2 }, { 0.5, 1, 0.3 }, { 0.2, 0.3, 1 } };

        [Theory]
        [InlineData("AliMikhailHaq", 0.5)]
        [InlineData("Clayton", 2)]
        [InlineData("Frank", 3)]
        [InlineData("Gaussian", 0)]
        [InlineData("Gumbel", 1.5)]
        [InlineData("Independent", 0)]
        [InlineData("InverseClayton", 2)]
        [InlineData("tCopula", 4)]
        public void CopulaDrawsRotateOneVectorInZeroOne(string name, double parameter)
        {
            Assert.Contains(name, _C_SCopulas.SupportedCopulas());
            Assert.True(_C_SCopulas.ValidateParameter(name, parameter));
            // Each draw is 3x3 and every row i is row 0 rotated left by i, so a single vector in
            // (0, 1] fills the grid. Gumbel is left out of the repeat-with-the-same-seed check.
            double[,] copula = _C_SCopulas.GenerateCopula(new XoShiro256Random(42), name, 3, Correlation, parameter);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Assert.InRange(copula[i, j], 1e-300, 1);
                    Assert.Equal(copula[0, (i + j) % 3], copula[i, j]);
                }
            }
            if (name != "Gumbel")
                Assert.Equal(copula, _C_SCopulas.GenerateCopula(new XoShiro256Random(42), name, 3, Correlation, parameter));
        }

        [Fact]
        public void CopulaRulesAndErrors()
        {
            // Seeds inside [0,1] pin the generator, so every Clayton value equals the seed 0.3,
            // and seed 0 gives 1e-16. Seed 1.5 is outside that range and gives three distinct
            // values, one rotated vector.
            Assert.All(_C_SCopulas.GenerateCopula(new XoShiro256Random(0.3), "Clayton", 2, null, 2).Cast<double>(), value => Assert.Equal(0.3, value));
            Assert.All(_C_SCopulas.GenerateCopula(new XoShiro256Random(0), "Clayton", 2, null, 2).Cast<double>(), value => Assert.Equal(1e-16, value));
            Assert.Equal(3, _C_SCopulas.GenerateCopula(new XORShift4096Random(1.5), "Independent", 3, null).Cast<double>().Distinct().Count());
            Assert.Throws<ArgumentException>(() => _C_SCopulas.GenerateCopula(new XoShiro256Random(42), "Nope", 3, null));
            // Clayton rejects parameter 0 and Frank rejects 11; an unknown name throws
            // ArgumentException when generating but NotSupportedException when validating.
            Assert.Throws<ArgumentException>(() => _C_SCopulas.GenerateClaytonCopula(new XoShiro256Random(42), 3, 0));
            Assert.Throws<ArgumentException>(() => _C_SCopulas.GenerateFrankCopula(new XoShiro256Random(42), 3, 11));
            Assert.Throws<NotSupportedException>(() => _C_SCopulas.ValidateParameter("Nope", 1));
            Assert.False(_C_SCopulas.ValidateParameter("Gumbel", 0.5));
            Assert.False(_C_SCopulas.ValidateParameter("AliMikhailHaq", 1));
            // The name checks ignore case.
            Assert.True(_C_SCopulas.HasAParameter("clayton"));
            Assert.False(_C_SCopulas.HasAParameter("Gaussian"));
            Assert.True(_C_SCopulas.HasACorrelationMatrix("TCOPULA"));
            Assert.False(_C_SCopulas.HasACorrelationMatrix("Clayton"));
        }

        [Fact]
        public void GumbelMarginsAreUniform()
        {
            foreach (double theta in new[] { 1.1, 1.5, 3 })
            {
                XoShiro256Random rng = new XoShiro256Random(11);
                // A fresh generator with seed 11 for each theta; the mean of 20000 single draws
                // must fall within 0.015 of 0.5.
                double mean = Enumerable.Range(0, 20000).Average(i => _C_SCopulas.GenerateGumbelCopula(rng, 1, theta)[0, 0]);
                Assert.InRange(mean, 0.485, 0.515);
            }
        }

        [Fact]
        public void MatrixHelpers()
        {
            double[,] a = { { 4, 2 }, { 2, 3 } };
            double[,] l = _C_SCopulas.GetCholeskyMatrix(a);
            // The factor of {{4,2},{2,3}} is lower triangular, and L times its transpose must give
            // the input back.
            Assert.Equal(new double[,] { { 2, 0 }, { 1, Math.Sqrt(2) } }, l);
            double[,] product = _C_SCopulas.MProduct(l, _C_SCopulas.Transpose(l));
            Assert.All(Enumerable.Range(0, 4), k => Assert.Equal(a[k / 2, k % 2], product[k / 2, k % 2], 12));
            Assert.Equal(new double[,] { { 1 }, { 2 }, { 3 } }, _C_SCopulas.Transpose(new double[,] { { 1, 2, 3 } }));
            // The singular matrix {{1,1},{1,1}} yields {{1,0},{1,0}} rather than an exception;
            // products of mismatched shapes and non-square inputs throw.
            Assert.Equal(new double[,] { { 1, 0 }, { 1, 0 } }, _C_SCopulas.GetCholeskyMatrix(new double[,] { { 1, 1 }, { 1, 1 } }));
            Assert.Throws<ArgumentException>(() => _C_SCopulas.MProduct(a, new double[3, 1]));
            Assert.Throws<ArgumentException>(() => _C_SCopulas.GetCholeskyMatrix(new double[2, 3]));
        }

        [Fact]
        public void GeneratorsRepeatForASeedAndPinSeedsInZeroOne()
        {
            // Both generators must obey the same rules, so each rule is checked through one
            // factory per type.
            foreach (Func<double, IMindRandom> create in new Func<double, IMindRandom>[] { seed => new XORShift4096Random(seed), seed => new XoShiro256Random(seed) })
            {
                IMindRandom rng = create(42);
                double[] draws = Enumerable.Range(0, 1000).Select(i => rng.NextDouble()).ToArray();
                IMindRandom again = create(42);
                Assert.Equal(draws, Enumerable.Range(0, 1000).Select(i => again.NextDouble()));
                Assert.All(draws, d => Assert.True(d > 0 && d < 1));
                Assert.InRange(draws.Average(), 0.45, 0.55);
                Assert.True(draws.Distinct().Count() > 990);
                // Reseeding with 42 restarts the sequence at its first draw.
                rng.SolrotecRandomize(42);
                Assert.Equal(draws[0], rng.NextDouble());
                // A seed in [0,1] returns itself as the draw, with 0 and 1 moved inside to 1e-16
                // and 1 - 1e-16.
                Assert.Equal(0.25, create(0.25).NextDouble());
                Assert.Equal(0.25, create(0.25).GetSeed());
                Assert.Equal(1e-16, create(0).NextDouble());
                Assert.Equal(1 - 1e-16, create(1).NextDouble());
            }
            Assert.Equal(42, new XoShiro256Random(42).GetSeed());
            Assert.NotEqual(new XoShiro256Random(42).NextDouble(), new XoShiro256Random(43).NextDouble());
        }

        [Fact]
        public void LifeExpectancySumsSurvival()
        {
            // A column and a row of rates give the same result; 1.98 equals 0.9 + 0.9*0.8 +
            // 0.9*0.8*0.5, the running products of 1 - q.
            Assert.Equal(1.98, (double)_C_SActuarial.MM_LifeExp(new double[,] { { 0.1 }, { 0.2 }, { 0.5 } }, 1, 1), 12);
            Assert.Equal(1.98, (double)_C_SActuarial.MM_LifeExp(new double[,] { { 0.1, 0.2, 0.5 } }, 1, 1), 12);
            double mid = Math.Sqrt(0.9) + Math.Sqrt(0.9) * Math.Sqrt(0.8 * 0.9);
            // With a fourth argument of 1, the expected value is written as a sum of square roots
            // of the same survival factors.
            Assert.Equal(mid, (double)_C_SActuarial.MM_LifeExp(new double[,] { { 0.1 }, { 0.2 } }, 1, 1, 1), 12);
            Assert.Equal(1.52, (double)_C_SActuarial.MM_LifeExp(new double[,] { { 0.1 }, { 0.2 }, { 0.5 } }, 2, 0.5), 12);
        }
    }
}
