// Short example of the AM.Distributions library:
//   dotnet run --project examples/Distributions -- DISTRIBUTION X PARAM1 [PARAM2] [PARAM3]
// prints PDF, CDF, INVCDF (of X taken as a probability when it lies in [0,1]), the mean and
// standard deviation, and a 3x3 Clayton copula drawn with XoShiro256Random(42).
using System;
using System.Globalization;
using System.Linq;
using AM.Distributions;

namespace Distributions
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: dotnet run --project examples/Distributions -- DISTRIBUTION X PARAM1 [PARAM2] [PARAM3]");
                Console.Error.WriteLine("distributions: " + string.Join(", ", _C_SDistributions.SupportedDistributions));
                return 2;
            }
            string name = args[0];
            double[] numbers = args.Skip(1).Select(text => double.Parse(text, CultureInfo.InvariantCulture)).Concat(new double[3]).ToArray();
            double x = numbers[0], param1 = numbers[1], param2 = numbers[2], param3 = numbers[3];

            Console.WriteLine("PDF({0})    = {1}", x, _C_SDistributions.PDF(name, x, param1, param2, param3));
            Console.WriteLine("CDF({0})    = {1}", x, _C_SDistributions.CDF(name, x, param1, param2, param3));
            if (x >= 0 && x <= 1)
                Console.WriteLine("INVCDF({0}) = {1}", x, _C_SDistributions.INVCDF(name, x, param1, param2, param3));
            Console.WriteLine("mean       = {0}", _C_SDistributions.GETMEAN(name, param1, param2, param3));
            Console.WriteLine("std dev    = {0}", _C_SDistributions.GETSTDDEV(name, param1, param2, param3));

            double[,] copula = _C_SCopulas.GenerateCopula(new XoShiro256Random(42), "Clayton", 3, null, 2);
            Console.WriteLine("Clayton copula (theta 2, seed 42):");
            for (int i = 0; i < 3; i++)
                Console.WriteLine("  " + string.Join("  ", Enumerable.Range(0, 3).Select(j => copula[i, j].ToString("F6", CultureInfo.InvariantCulture))));
            return 0;
        }
    }
}
