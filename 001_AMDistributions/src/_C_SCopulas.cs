/*
 * Samples one vector from a named copula and returns it as a size-by-size matrix whose rows are
 * cyclic shifts of that vector. GenerateCopula upper-cases the name and sends it to a per-family
 * sampler. The Gaussian and t samplers push standard normals through the Cholesky factor of a
 * correlation matrix. The Clayton, Gumbel, Frank and Ali-Mikhail-Haq samplers transform uniforms
 * by one shared latent draw. Uniforms come from the passed IMindRandom, and the normal,
 * chi-squared and Student-t transforms go through _C_SDistributions.
 */
using System;
using MathNet.Numerics.Distributions;

namespace AM.Distributions
{
	public class _C_SCopulas
	{
		private const string Error_c01 = "Cannot calculate Cholesky Matrix as Matrix contains 0 in the diagonal";

		private const string Error_CopulaNotFound = "Copula not found";
		private const string Error_EmptyParams = "Copula parameters are empty";
		private const string Error_Param = "Invalid Copula parameter value";

		private const string Error_Matrix_dimensions = "Matrix dimensions must agree";

		private const string Error_SPSD_matrix = "Matrix is not symmetric positive defined";

		/// <summary>
		/// Each name, once upper-cased, matches a case in GenerateCopula.
		/// </summary>
		public static string[] SupportedCopulas()
		{
			return new string[]
			{
				"AliMikhailHaq",
				"Clayton",
				"Frank",
				"Gaussian",
				"Gumbel",
				"Independent",
				"InverseClayton",
				"tCopula"
			};
		}

		/// <summary>
		/// Unknown names give false here rather than throwing.
		/// </summary>
		public static bool HasAParameter(string copulaName)
		{
			switch (copulaName.ToUpper())
			{
				case "CLAYTON":
					return true;

				case "FRANK":
					return true;

				case "TCOPULA":
					return true;

				case "GUMBEL":
					return true;

				case "ALIMIKHAILHAQ":
					return true;

				case "INVERSECLAYTON":
					return true;

				default:
					return false;
			}
		}

		public static bool HasACorrelationMatrix(string copulaName)
		{
			switch (copulaName.ToUpper())
			{
				case "GAUSSIAN":
					return true;

				case "TCOPULA":
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// GenerateFrankCopula also rejects theta above 10, which is not checked here; unknown
		/// names throw NotSupportedException.
		/// </summary>
		public static bool ValidateParameter(string copulaName, double parameter)
		{
			switch (copulaName.ToUpper())
			{
				case "GAUSSIAN":
				case "INDEPENDENT":
					return true;

				case "TCOPULA":
					return parameter >= 0;

				case "CLAYTON":
				case "INVERSECLAYTON":
					return parameter > 0;

				case "GUMBEL":
					return parameter >= 1;

				case "FRANK":
					return parameter > 0;

				case "ALIMIKHAILHAQ":
					return parameter >= 0 && parameter < 1;

				default:
					throw new NotSupportedException("NotSupporter " + copulaName + " copula");
			}
		}

		/// <summary>
		/// Result dimensions are swapped, so a 2x3 input gives a 3x2 output.
		/// </summary>
		public static double[,] Transpose(double[,] matrix)
		{
			double[,] NewMatrix = new double[matrix.GetUpperBound(1) + 1, matrix.GetUpperBound(0) + 1];

			for (int i = 0; i < matrix.GetUpperBound(0) + 1; i++)
			{
				for (int j = 0; j < matrix.GetUpperBound(1) + 1; j++)
				{
					NewMatrix[j, i] = matrix[i, j];
				}
			}

			return NewMatrix;
		}

		/// <summary>
		/// An (m x n) by (n x p) product gives (m x p); mismatched inner dimensions throw.
		/// </summary>
		public static double[,] MProduct(double[,] matrix1, double[,] matrix2)
		{
			if (matrix1.GetUpperBound(1) != matrix2.GetUpperBound(0))
			{
				throw new ArgumentException(Error_Matrix_dimensions);
			}
			double[,] newMatrix =
				new double[matrix1.GetUpperBound(0) + 1, matrix2.GetUpperBound(1) + 1];
			double prod = 0;
			for (int i = 0; i < matrix1.GetUpperBound(0) + 1; i++)
				for (int j = 0; j < matrix2.GetUpperBound(1) + 1; j++)
				{
					prod = 0;
					for (int k = 0; k < matrix1.GetUpperBound(1) + 1; k++)
						prod += matrix1[i, k] * matrix2[k, j];
					newMatrix[i, j] = prod;
				}

			return newMatrix;
		}

		/// <summary>
		/// Builds a lower-triangular factor L with L*L^T equal to the input, one column at a time;
		/// the upper triangle stays 0. For [[1,0.5],[0.5,1]]: L00 = 1, L10 = 0.5, L11 =
		/// sqrt(1-0.25) = 0.8660.
		/// </summary>
		public static double[,] GetCholeskyMatrix(double[,] matrix)
		{
			if (matrix.GetUpperBound(0) != matrix.GetUpperBound(1))
			{
				throw new ArgumentException(Error_Matrix_dimensions);
			}
			bool idius = false;

			int inputSize = matrix.GetUpperBound(0) + 1;

			double[,] outMatrix = new double[inputSize, inputSize];
			for (int i = 0; i < inputSize; i++)
				for (int j = 0; j < inputSize; j++)
					outMatrix[i, j] = 0;

			double sumA, prod;
			sumA = 0;
			prod = 0;
			for (int k = 0; k < inputSize; k++)
			{
				sumA = 0;
				for (int k1 = 0; k1 < k; k1++)
					sumA += Math.Pow(outMatrix[k, k1], 2);
				outMatrix[k, k] = matrix[k, k] - sumA;

				// A pivot of 0 or below has 1e-24 put in its place (its square root is 1e-12) to
				// compute the entries below it, and the diagonal is then set to 0.
				if (outMatrix[k, k] <= 0)
				{
					outMatrix[k, k] = Math.Pow(10, -24);
					idius = true;
				}

				outMatrix[k, k] = Math.Sqrt(outMatrix[k, k]);
				for (int i = k + 1; i < inputSize; i++)
				{
					prod = 0;
					for (int j = 0; j < k; j++)
						prod += outMatrix[k, j] * outMatrix[i, j];
					outMatrix[i, k] = (matrix[i, k] - prod) / outMatrix[k, k];
				}

				if (idius)
				{
					outMatrix[k, k] = 0;
					idius = false;
				}
			} // for k

			return outMatrix;
		}

		private static double[,] CreateNormalRandomMatrix(IMindRandom rng, int rows)
		{
			double[,] RandomMatrix = new double[rows, 1];

			for (int i = 0; i < rows; i++)
			{
				// Standard normals by inverse transform; NextDouble of both shown generators never
				// returns exactly 0 or 1.
				RandomMatrix[i, 0] = _C_SDistributions.INVCDF("normal", rng.NextDouble(), 0, 1, 0);
			}

			return RandomMatrix;
		}

		private static double[,] CreateUniformRandomMatrix(IMindRandom rng, int rows)
		{
			double[,] randomMatrix = new double[rows, 1];

			for (int i = 0; i < rows; i++)
			{
				randomMatrix[i, 0] = rng.NextDouble();
			}

			return randomMatrix;
		}

		public static double[,] GenerateCopula(IMindRandom rng
		                                       , string copula
		                                       , int size
		                                       , double[,] settings
		                                       , double parameter = 0)
		{
			// A size of 0 is treated as one component.
			if (size == 0)
			{
				size = 1;
			}
			double[,] copulaMatrix;
			double[,] resultMatrix;

			// A pinned generator (seedInit in [0,1]) fills every component with its pinned draw,
			// kept inside (0,1), and ignores the copula choice and its parameters. GetSeed alone
			// cannot tell it: an unpinned generator seeded with 1.5 also reports 1.
			double seedInit = rng is XORShift4096Random xorShift ? xorShift.CurrSeeds.seedInit
			                : rng is XoShiro256Random xoShiro ? xoShiro.CurrSeeds.seedInit : rng.GetSeed();
			if (seedInit >= 0 && seedInit <= 1)
			{
				copulaMatrix = new double[size, 1];
				for (int i = 0; i < size; i++) copulaMatrix[i, 0] = rng.NextDouble();
			}
			else
			{
				// Unknown names throw ArgumentException here, while ValidateParameter throws
				// NotSupportedException.
				switch (copula.ToUpper())
				{
					case "GAUSSIAN":
						copulaMatrix = GenerateGaussianCopula(rng, settings, size);
						break;

					case "INDEPENDENT":
						copulaMatrix = GenerateIndependentCopula(rng, size);
						break;

					case "TCOPULA":
						copulaMatrix = GenerateTCopula(rng, size, settings, parameter);
						break;

					case "CLAYTON":
						copulaMatrix = GenerateClaytonCopula(rng, size, parameter);
						break;

					case "INVERSECLAYTON":
						copulaMatrix = GenerateInverseClaytonCopula(rng, size, parameter);
						break;

					case "GUMBEL":
						// These samplers take a params array, so the single parameter is wrapped.
						copulaMatrix = GenerateGumbelCopula(rng, size, new[] {parameter});
						break;

					case "FRANK":
						copulaMatrix = GenerateFrankCopula(rng, size, new[] {parameter});
						break;

					case "ALIMIKHAILHAQ":
						copulaMatrix = GenerateAliMikhailHaqCopula(rng, size, new[] {parameter});
						break;

					default:
						throw new ArgumentException(Error_CopulaNotFound);
				}
			}

			resultMatrix = new double[size, size];

			for (int i = 0; i < size; i++)
			{
				for (int j = 0; j < size; j++)
				{
					// Row i is the vector rotated by i: for (a,b,c) the rows are (a,b,c), (b,c,a)
					// and (c,a,b).
					resultMatrix[i, j] = copulaMatrix[(i + j) % size, 0];
				}
			}

			return resultMatrix;
		}

		public static double[,] GenerateGaussianCopula(IMindRandom rng, double[,] correlationMatrix, int size)
		{
			if (size == 0)
			{
				// Any other size must equal the matrix dimension, or MProduct throws.
				size = correlationMatrix.GetUpperBound(0) + 1;
			}
			double[,] resultMatrix
				= MProduct(GetCholeskyMatrix(correlationMatrix), CreateNormalRandomMatrix(rng, size));

			for (int i = 0; i <= resultMatrix.GetUpperBound(0); i++)
			{
				// The standard normal CDF maps each correlated normal to a uniform.
				resultMatrix[i, 0] = _C_SDistributions.CDF("normal", resultMatrix[i, 0], 0, 1, 0);
			}

			return resultMatrix;
		}

		public static double[,] GenerateClaytonCopula(IMindRandom rng, int size, double parameter)
		{
			double alpha = parameter;

			if (alpha <= 0)
			{
				throw new ArgumentException(Error_Param);
			}

			// Marshall-Olkin form: X ~ Gamma(1/alpha, 1), then each U becomes (1 + (-ln
			// U)/X)^(-1/alpha). For alpha = 2, X = 0.5 and U = e^-1, this gives 3^-0.5 = 0.577.
			double[,] theCopulaMatrix = CreateUniformRandomMatrix(rng, size);
			Gamma g = new Gamma(1 / alpha, 1);
			// The cast throws if rng is not a System.Random, so the gamma draw uses the same
			// stream.
			g.RandomSource = (Random) rng;
			double X = g.Sample();

			for (int i = 0; i <= theCopulaMatrix.GetUpperBound(0); i++)
			{
				theCopulaMatrix[i, 0] = -Math.Log(theCopulaMatrix[i, 0]) / X;
				theCopulaMatrix[i, 0] = Math.Pow(1 + theCopulaMatrix[i, 0], -1 / alpha);
			}

			return theCopulaMatrix;
		}

		public static double[,] GenerateInverseClaytonCopula(IMindRandom rng, int size, double parameter)
		{
			double[,] resultMatrix = GenerateClaytonCopula(rng, size, parameter);

			for (int i = 0; i <= resultMatrix.GetUpperBound(0); i++)
			{
				// Reflecting each component gives the survival (rotated) Clayton copula.
				resultMatrix[i, 0] = 1 - resultMatrix[i, 0];
			}

			return resultMatrix;
		}

		public static double[,] GenerateIndependentCopula(IMindRandom rng, int size)
		{
			double[,] resultMatrix = new double[size, 1];
			for (int i = 0; i < size; i++)
			{
				resultMatrix[i, 0] = rng.NextDouble();
			}

			return resultMatrix;
		}

		public static double[,] GenerateTCopula(IMindRandom rng
		                                        , int size
		                                        , double[,] correlationMatrix
		                                        , double parameter)
		{
			if (size == 0)
			{
				size = correlationMatrix.GetUpperBound(0) + 1;
			}
			double[,] resultMatrix = MProduct(GetCholeskyMatrix(correlationMatrix)
			                                  , CreateNormalRandomMatrix(rng, size));
			// This check runs after the normals are drawn, so a rejected parameter still uses up
			// draws from rng.
			if (parameter < 0)
			{
				throw new ArgumentException(Error_Param);
			}

			// W is chi-squared with parameter degrees of freedom; scaling by sqrt(nu/W) makes the
			// correlated normals multivariate t, and the t CDF maps them back to uniforms.
			double random1 =
				_C_SDistributions.INVCDF("chisquared", rng.NextDouble(), parameter, 0, 0);

			for (int i = 0; i <= resultMatrix.GetUpperBound(0); i++)
			{
				resultMatrix[i, 0] = _C_SDistributions.CDF("studentT"
				                                           , Math.Sqrt(parameter / random1) * resultMatrix[i, 0], 0, 1
				                                           , parameter);
			}

			return resultMatrix;
		}

		public static double[,] GenerateGumbelCopula(IMindRandom rng, int size, params double[] parameters)
		{
			if (parameters.GetUpperBound(0) == -1)
			{
				throw new ArgumentException(Error_EmptyParams);
			}

			double theta = parameters[0];

			if (theta < 1)
			{
				throw new ArgumentException(Error_Param);
			}

			double[,] theCopulaMatrix = CreateUniformRandomMatrix(rng, size);
			// Positive stable latent with alpha 1/theta and scale cos(pi/(2 theta))^theta; this
			// static MathNet call draws from MathNet's default source, not from rng. Each U then
			// becomes exp(-((-ln U)/X)^(1/theta)).
			double X = MathNet.Numerics.Distributions.Stable.Sample(1 / theta, 1
			                                                        , Math.Pow(Math.Cos(Math.PI / (2 * theta)), theta)
			                                                        , 0);

			for (int i = 0; i <= theCopulaMatrix.GetUpperBound(0); i++)
			{
				theCopulaMatrix[i, 0] = -Math.Log(theCopulaMatrix[i, 0]) / X;
				theCopulaMatrix[i, 0] = Math.Exp(-Math.Pow(theCopulaMatrix[i, 0], 1 / theta));
			}

			return theCopulaMatrix;
		}

		public static double[,] GenerateFrankCopula(IMindRandom rng, int size, params double[] parameters)
		{
			int k = 1;
			double sum = 0;

			if (parameters.GetUpperBound(0) == -1)
			{
				throw new ArgumentException(Error_EmptyParams);
			}

			double theta = parameters[0];

			if ((theta <= 0) || (theta > 10))
			{
				throw new ArgumentException(Error_Param);
			}

			double[,] theCopulaMatrix = CreateUniformRandomMatrix(rng, size);
			double u01 = rng.NextDouble();

			// Picks k from the logarithmic series with p = 1 - e^-theta, whose terms are p^k/(k
			// theta). For theta = 1 the first term is 0.632, so u01 = 0.5 stops the loop at k = 2,
			// and the step below gives k = 1.
			while (sum < u01)
			{
				sum += (double) Math.Pow(1 - Math.Exp(-theta), k) / (k * theta);
				k++;
			}

			k--;

			for (int i = 0; i <= theCopulaMatrix.GetUpperBound(0); i++)
			{
				theCopulaMatrix[i, 0] = -Math.Log(theCopulaMatrix[i, 0]) / k;
				// Each U becomes -ln(1 + e^(-(-ln U)/k) (e^-theta - 1))/theta.
				theCopulaMatrix[i, 0] = -Math.Log(Math.Exp(-theCopulaMatrix[i, 0]) * (Math.Exp(-theta) - 1) + 1) / theta;
			}

			return theCopulaMatrix;
		}

		public static double[,] GenerateAliMikhailHaqCopula(IMindRandom rng, int size, params double[] parameters)
		{
			double k = 1;
			double sum = 0;

			if (parameters.GetUpperBound(0) == -1)
			{
				throw new ArgumentException(Error_EmptyParams);
			}

			double theta = parameters[0];

			if (theta < 0 || theta >= 1)
			{
				throw new ArgumentException(Error_Param);
			}

			double[,] theCopulaMatrix = CreateUniformRandomMatrix(rng, size);
			double u01 = rng.NextDouble();

			// Picks k from the geometric law P(k) = (1-theta) theta^(k-1); theta = 0 always gives
			// k = 1.
			while (sum < u01)
			{
				sum += (double) (1 - theta) * Math.Pow(theta, k - 1);
				k++;
			}

			k--;

			for (int i = 0; i <= theCopulaMatrix.GetUpperBound(0); i++)
			{
				theCopulaMatrix[i, 0] = -Math.Log(theCopulaMatrix[i, 0]) / k;
				// With theta = 0 this returns U itself, since exp(-ln U) = 1/U, so the components
				// are independent.
				theCopulaMatrix[i, 0] = (1 - theta) / (Math.Exp(theCopulaMatrix[i, 0]) - theta);
			}

			return theCopulaMatrix;
		}
	}
}
