/*
 * Implements SQL-like joins of Excel ranges and exposes worksheet functions for distribution fit
 * tests, life expectancy and a profit-sharing goal seek, plus operator tables and key comparers
 * for criteria and sorting. A join call goes through Join, which checks each key range's shape,
 * turns row-shaped ranges into columns, and sorts each side's keys together with their output
 * rows. It then merges the two sorted sides, trims the result and hands it to MMRange, in the
 * orientation of the driving side's keys. The fit and life-expectancy functions only forward to
 * other classes and turn argument errors into cell text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExcelDna.Integration;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Excel;
using AM.Distributions;


namespace XLLDistributions
{
    public partial class XLLDistributions
    {
        static XoShiro256Random randGen = new XoShiro256Random(-1.0);
        /// <summary>
        /// Static, so it is shared by every call made through this class for as long as the class
        /// stays loaded.
        /// </summary>
        static List<CellRange> storedRanges = new List<CellRange>();
        public class CellPosition
        {
            public IntPtr SheetId { get; set; }
            public int Row { get; set; }
            public int Column { get; set; }

            /// <summary>
            /// Field-by-field equality: two positions match only when sheet handle, row and column
            /// are all equal.
            /// </summary>
            public bool isSame(CellPosition compare)
            {
                if (SheetId != compare.SheetId)
                    return false;

                if (Row != compare.Row)
                    return false;

                if (Column != compare.Column)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Emits only second-range rows whose key has a match, one line per matching pair, with
        /// Output2's columns placed before Output1's.
        /// </summary>
        [ExcelFunction(Description = "Performs a RIGHT INNER JOIN similar to SQL on the selected ranges & keys", IsVolatile = false)]
        public static object MM_RIGHTINNERJOIN(
            [ExcelArgument(Description = "First range key", AllowReference = true)]
            object[,] Key1, 
            [ExcelArgument(Description = "First range", AllowReference = true)]
            object[,] Output1,
            [ExcelArgument(Description = "Second range key", AllowReference = true)]
            object[,] Key2,
            [ExcelArgument(Description = "Second range", AllowReference = true)]
            object[,] Output2)
        {
            return Join(Key1, Key2, Output1, Output2, 2);       // Join with type=2 == Right Inner Join
        }

        [ExcelFunction(Description = "Performs a LEFT INNER JOIN similar to SQL on the selected ranges & keys", IsVolatile = false)]
        public static object MM_RIGHTOUTERJOIN(
            [ExcelArgument(Description = "First range key", AllowReference = true)]
            object[,] Key1,
            [ExcelArgument(Description = "First range", AllowReference = true)]
            object[,] Output1,
            [ExcelArgument(Description = "Second range key", AllowReference = true)]
            object[,] Key2,
            [ExcelArgument(Description = "Second range", AllowReference = true)]
            object[,] Output2)
        {
            // Like the inner join, but a second-range row with no match is still emitted once,
            // with empty strings in Output1's columns.
            return Join(Key1, Key2, Output1, Output2, 3);       // Join with type=3 == Right Outer Join
        }

        /// <summary>
        /// Only the first column is read. Unless the caller says all cells share one type, every
        /// key becomes a string (null stays null), so Array.Sort compares one type only.
        /// </summary>
        private static object[] Linearize1D(object[,] matrix, bool areSameType = false)
        {
            object[] toReturn = new object[matrix.GetUpperBound(0) + 1];

            for (int i = 0; i <= matrix.GetUpperBound(0); ++i)
            {
                object x = areSameType ? matrix[i, 0] : matrix[i, 0]?.ToString();

                toReturn[i] = x;
            }

            return toReturn;
        }

        /// <summary>
        /// The copy is jagged so that Array.Sort can move whole rows as single items alongside
        /// their keys.
        /// </summary>
        private static object[][] Linearize(object[,] matrix)
        {
            object[][] toReturn = new object[matrix.GetUpperBound(0) + 1][];

            for (int i = 0; i <= matrix.GetUpperBound(0); ++i)
            {
                object[] row = new object[matrix.GetUpperBound(1) + 1];

                for(int j = 0; j <= matrix.GetUpperBound(1); ++j)
                {
                    row[j] = matrix[i, j];
                }
                toReturn[i] = row;
            }

            return toReturn;
        }

        /// <summary>
        /// Checks only the first column, against the runtime type of its first cell.
        /// </summary>
        private static bool AreTheSameDataType(object[,] matrix)
        {
            Type firstType = matrix[0, 0].GetType();

            for (int i = 1; i <= matrix.GetUpperBound(0); ++i)
                if (firstType != matrix[i, 0].GetType())
                    return false;

            return true;
        }

        /// <summary>
        /// An r-by-c array becomes c-by-r; for example a 1x3 row becomes a 3x1 column.
        /// </summary>
        public static object[,] Transpose(object[,] matrix)
        {
            object[,] toReturn = new object[matrix.GetUpperBound(1) + 1, matrix.GetUpperBound(0) + 1];

            for (int i = 0; i < matrix.GetUpperBound(0) + 1; ++i)
                for (int j = 0; j < matrix.GetUpperBound(1) + 1; ++j)
                    toReturn[j, i] = matrix[i, j];

            return toReturn;
        }

        /// <summary>
        /// Gives the three-way result used by the merge in Join; text wins over numbers, so 10
        /// against "9" compares as strings and sorts before it.
        /// </summary>
        private static int CompareObject(object o1, object o2)
        {
            // string comparison if any of the objects is a string            
            if (o1 is string || o2 is string)
            {
                var val1 = o1 is string ? (string)o1 : o1.ToString();

                var val2 = o2 is string ? (string)o2 : o2.ToString();

                return string.Compare(val1, val2);
            }
            else if ((o1 is IConvertible) && (o2 is IConvertible))
            {
                // Any IConvertible pair is compared as doubles, so a bool true compares equal to
                // 1.0.
                double valueToTest1 = Convert.ToDouble(o1);

                double valueToTest2 = Convert.ToDouble(o2);

                if (valueToTest1 == valueToTest2)
                    return 0;
                else if (valueToTest1 > valueToTest2)
                    return 1;
                else
                    return -1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// joinType 0 and 1 drive the merge from the first side and 2 and 3 from the second; types
        /// 1 and 3 also emit unmatched driving rows. Each output range must be oriented like its
        /// key range, because the two are transposed together.
        /// </summary>
        private static object Join(object[,] key1, object[,] key2, object[,] output1, object[,] output2, byte joinType)
        {
            // True when the key range has more than one row. A key range with several rows and
            // several columns is rejected with a message returned as the cell value.
            bool isSame1 = (key1.GetUpperBound(0) != 0);

            if (isSame1 && key1.GetUpperBound(1) != 0)
            {
                return "Invalid key 1 range: should be one column or one row.";
            }

            bool isSame2 = (key2.GetUpperBound(0) != 0);

            if (isSame2 && key2.GetUpperBound(1) != 0)
            {
                return "Invalid key 2 range: should be one column or one row.";
            }

            /*          *********************
                        *   Linearize       *
                        *********************
            */
            if (!isSame1)
            {
                // A one-row key (or a single cell) is turned into a column, and its output range
                // is turned with it, so the rest of the code only handles column keys.
                key1 = Transpose(key1);
                output1 = Transpose(output1);
            }

            if (!isSame2)
            {
                key2 = Transpose(key2);
                output2 = Transpose(output2);
            }

            // Scratch buffer for the result, trimmed later to lineAdded. It starts at rows1 + rows2
            // lines, and doubles when duplicate keys on both sides pair into more lines.
            object[,] completeOutput = new object[key1.GetUpperBound(0) + key2.GetUpperBound(0) + 2, output1.GetUpperBound(1) + output2.GetUpperBound(1) + 2];

            // Checking types before conversion lets uniform numeric keys keep numeric sort order;
            // mixed keys fall back to string order.
            bool area = AreTheSameDataType(key1);

            var keys1 = Linearize1D(key1, area);

            var output = Linearize(output1);

            // Sorts the keys and reorders the output rows with them in the same permutation, so
            // keys1[k] still describes output[k].
            Array.Sort(keys1, output);

            area = AreTheSameDataType(key2);

            var keys2 = Linearize1D(key2, area);

            var output2Tab = Linearize(output2);

            Array.Sort(keys2, output2Tab);

            int lineAdded = 0;
            int i1 = 0;
            int i2 = 0;
            // Where the run of matching keys of the other side starts for the current driving row.
            int start1 = 0;
            int start2 = 0;

            bool haveBeenChanged = true;

            // Sorted merge. For example, for a type 2 join with keys2 = [A,B,B] and keys1 =
            // [B,B,C], A finds no match and is dropped. Each B from side 2 then pairs with both B
            // rows from side 1, giving four lines.
            while (i1 < keys1.Length || i2 < keys2.Length)
            {
                // Full buffer: doubling keeps growth amortised when duplicate keys give more pairs
                // than rows1 + rows2.
                if (lineAdded == completeOutput.GetLength(0))
                {
                    object[,] larger = new object[2 * lineAdded, completeOutput.GetLength(1)];
                    // Array.Copy walks a 2-D array in row-major order, and the column count is
                    // unchanged, so every old row lands on the same row index in the larger array.
                    Array.Copy(completeOutput, larger, completeOutput.Length);
                    completeOutput = larger;
                }

                if (joinType == 0 || joinType == 1)
                {
                    // Moves the other side forward past keys smaller than the current driving key.
                    // Any move marks that a new match run may begin.
                    while (i1 < keys1.Length && i2 < keys2.Length && CompareObject(keys1[i1], keys2[i2]) > 0) { i2++; haveBeenChanged = true; }

                    bool equality = (i1 < keys1.Length && i2 < keys2.Length) && (CompareObject(keys1[i1], keys2[i2]) == 0);

                    // A row is written for a match, or for an outer join when this driving row has
                    // not yet produced any line.
                    if (i1 < keys1.Length && (equality || (joinType == 1 && haveBeenChanged)))
                    {
                        // Records where the match run begins, so a later driving row with the same
                        // key can pair with the same run again.
                        if (equality && haveBeenChanged) start2 = i2;
                        for (int j = 0; j <= output1.GetUpperBound(1); ++j)
                        {
                            completeOutput[lineAdded, j] = output[i1][j];
                        }

                        for (int j = 0; j <= output2.GetUpperBound(1); ++j)
                        {
                            completeOutput[lineAdded, j + output1.GetUpperBound(1) + 1] = equality ? output2Tab[i2][j] : "";
                        }
                        
                        lineAdded++;

                        // After a match, the driving row stays put and the next candidate on the
                        // other side is tried; an unmatched outer row is done, so the driving side
                        // moves on.
                        if (!equality) ++i1;
                        else ++i2;

                        // Stays false while this driving row is inside a run of matches. This
                        // stops the row from also being written again as unmatched once the run
                        // ends.
                        haveBeenChanged = !equality;
                    }
                    else
                    {
                        // No further match and no outer row: this driving row is done. A next
                        // driving row with the same key pairs again with the same run of matches.
                        // Once the driving side is exhausted, no further output is possible.
                        i1++;
                        // If the row just finished had matches and the next driving key is equal,
                        // the other side is wound back to start2 to produce every
                        // duplicate-by-duplicate pair.
                        if (!haveBeenChanged && i1 < keys1.Length && CompareObject(keys1[i1], keys1[i1 - 1]) == 0) i2 = start2;
                        haveBeenChanged = true;

                        if (i1 >= keys1.Length)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Mirror of the branch above with the roles swapped: side 2 drives and side 1
                    // is the one moved forward and wound back.
                    while (i2 < keys2.Length && i1 < keys1.Length && CompareObject(keys2[i2], keys1[i1]) > 0) { i1++; haveBeenChanged = true; }

                    bool equality = (i1 < keys1.Length && i2 < keys2.Length) && (CompareObject(keys2[i2], keys1[i1]) == 0);

                    // Type 3 writes an unmatched side-2 row once, with blanks for side 1.
                    if (i2 < keys2.Length && (equality || (joinType == 3 && haveBeenChanged)))
                    {
                        if (equality && haveBeenChanged) start1 = i1;
                        for (int j = 0; j <= output2.GetUpperBound(1); ++j)
                        {
                            completeOutput[lineAdded, j] = output2Tab[i2][j];
                        }

                        for (int j = 0; j <= output1.GetUpperBound(1); ++j)
                        {
                            // Side 1's columns come after side 2's, so in a right join the driving
                            // side's columns lead.
                            completeOutput[lineAdded, j + output2.GetUpperBound(1) + 1] = equality ? output[i1][j] : "";
                        }
                        lineAdded++;

                        if (!equality) ++i2;
                        else ++i1;

                        haveBeenChanged = !equality;
                    }
                    else
                    {
                        i2++;
                        // Rewinds i1 to start1 so a repeated side-2 key pairs again with the whole
                        // run of equal side-1 keys.
                        if (!haveBeenChanged && i2 < keys2.Length && CompareObject(keys2[i2], keys2[i2 - 1]) == 0) i1 = start1;
                        haveBeenChanged = true;

                        if (i2 >= keys2.Length)
                        {
                            break;
                        }
                    }
                }
            }

            // Copies out only the lineAdded rows that were written. When nothing matched,
            // lineAdded is 0 and the array has zero rows.
            object[,] finalOutput = new object[lineAdded, output1.GetUpperBound(1) + output2.GetUpperBound(1) + 2];

            for(int i = 0; i < lineAdded; ++i)
            {
                for(int j = 0; j < output1.GetUpperBound(1) + output2.GetUpperBound(1) + 2; ++j)
                {
                    finalOutput[i, j] = completeOutput[i, j];
                }
            }

            // The result is turned back into rows only when the driving side's keys were given as
            // a row.
            if ((joinType <= 1 && !isSame1) || (joinType >= 2 && !isSame2))
            {
                return MMRange(Transpose(finalOutput), true);
            }
            else
            {
                return MMRange(finalOutput, true);
                
            }
        }

        [ExcelFunction(Description = "Perform distribution fit test with Test Type based on parameters", IsVolatile = false)]
        public static object MM_DISTRIBUTIONFIT(
                [ExcelArgument(Description = "Sample of random variables to test")]
                double[] sample,

                [ExcelArgument(Description = "Distribution Name (Beta, Gamma, Lognormal,Normal)")]
                string distName,

                [ExcelArgument(Description = "Parameter1")]
                double param1,

                [ExcelArgument(Description = "Parameter2")]
                double param2,

                [ExcelArgument(Description = "Parameter3")]
                double param3 = 0.0
                )
        {
            // Only ArgumentException is caught and its message is shown as the cell value; any
            // other exception passes on to the caller.
            try
            {
                return _C_SDistributions.MM_DISTRIBUTIONFIT(sample, distName, param1, param2, param3);
            }
            catch (ArgumentException ex)
            {
                return ex.Message;
            }
        }

        [ExcelFunction(Description = "Perform distribution fit test with Test Type based on parameters", IsVolatile = false)]
        public static object MM_DISTRIBUTIONFIT_MS(
                [ExcelArgument(Description = "Sample of random variables to test")]
                double[] sample,

                [ExcelArgument(Description = "Distribution Name (Beta, Gamma, Lognormal,Normal)")]
                string distName,

                [ExcelArgument(Description = "Mean of the desired distribution")]
                double mean,

                [ExcelArgument(Description = "Standard Deviation of the desired distribution")]
                double stdDev,

                [ExcelArgument(Description = "Parameter3")]
                double param3 = 0.0
                )
        {
            try
            {
                // Same as above, but the distribution is described by mean and standard deviation
                // rather than by its own parameters.
                return _C_SDistributions.MM_DISTRIBUTIONFIT_MS(sample, distName, mean, stdDev, param3);
            }
            catch (ArgumentException ex)
            {
                return ex.Message;
            }
        }

        [ExcelFunction(Description = "Returns the index of current dimension during the run in Mind", IsVolatile = false)]
        public static double MM_DIMINDEX([ExcelArgument(Description = "The name of the dimension.")] string name)
        {
            return 1.0;
        }

        [ExcelFunction(Description = "Returns the size of current dimension during the run in Mind", IsVolatile = false)]
        public static double MM_DIMSIZE([ExcelArgument(Description = "The name of the dimension.")] string name)
        {
            return 1.0;
        }

        /// <summary>
        /// Sums max(rate_i, X) * reserve_i over rows, reading first columns only. For example,
        /// rates [0.01, 0.03], reserves [100, 200] and X = 0.02 give 0.02*100 + 0.03*200 = 8.
        /// </summary>
        public static double CalcPS(double X, double[,] rangeTX, double[,] rangePM) 
        {
            double total = 0.0;

            for (int i = 0; i <= rangeTX.GetUpperBound(0); i++)
            {
                total += Math.Max(rangeTX[i, 0], X) * rangePM[i, 0];
            }

            return total;
        }

        [ExcelFunction(Description = "Performs goalseek to return target rate equivalent to giving a defined profit sharing taking into accounts guaranteed rates", IsVolatile = false)]
        public static object MM_PROFITSHARING_OPTI(
            [ExcelArgument(Description = "Guaranteed rates (as a column)")]
            double[,] rangeTX,
            [ExcelArgument(Description = "Mathematical reserves net of profit sharing (as a column)")]
            double[,] rangePM,
            [ExcelArgument(Description = "Defined total profit sharing")]
            double PB,
            [ExcelArgument(Description = "Precision wanted (0.01 recommended)")]
            double tolerance
            ) 
        {
            // Both grids must have the same number of rows, since CalcPS indexes them in step; a
            // mismatch throws rather than returning text.
            if (rangeTX.GetUpperBound(0) != rangePM.GetUpperBound(0))
            {
                throw new Exception("Error in profit sharing calculation: #rows of rates grid differs from #rows of MR grid");
            }

            if (double.IsNaN(PB))
            {
                return double.NaN;
            }

            double C = 0.02, valueGoalSeek = 0.0;
            int iter = 0;
            int maxIter = 200;

            //...initialisation of variables
            double min_bound = 0.0;
            double max_bound = 1e5;
            double x2 = double.MaxValue;

            double x1_l = min_bound;
            double x1_r = max_bound;
            double sum_mp = 0.0;

            for (int i = 0; i <= rangePM.GetUpperBound(0); ++i) sum_mp += rangePM[i, 0];

            // If the guaranteed rates alone already give at least PB, no extra rate is needed and
            // 0 is returned.
            bool inf = CalcPS(0, rangeTX, rangePM) - PB >= 0.0;

            // Also returns 0 when even the upper bound, applied to the total reserves, cannot
            // reach PB.
            if (sum_mp < PB / max_bound || inf)
                return 0.0;

            //...goalseek method
            do
            {
                // Bisection on [x1_l, x1_r]. With the CalcPS example above and PB = 10, f(0) = 7 -
                // 10 < 0, and the root is near 0.0333, where 300X = 10.
                C = (x1_l + x1_r) / 2.0;
                valueGoalSeek = CalcPS(C, rangeTX, rangePM) - PB;
                x2 = CalcPS(x1_r, rangeTX, rangePM) - PB;

                // A sign change between the midpoint and the right end means the root lies in [C,
                // x1_r], so the left end moves up; otherwise the right end moves down to C.
                if (Math.Sign(x2) != Math.Sign(valueGoalSeek))
                    x1_l = Math.Max(min_bound, C);
                else
                    x1_r = Math.Min(max_bound, C);

                iter++;

            } while (Math.Abs(valueGoalSeek) > tolerance && iter < maxIter);

            // Returns the last midpoint, either within tolerance or after 200 iterations.
            return C;
        }

        [ExcelFunction(Description = "Life expectancy for an individual", IsVolatile = false)]
        public static object MM_LIFEEXP(
            [ExcelArgument(Description = "List of qx starting from desired age")]
            double[,] qxGrid,
            [ExcelArgument(Description = "Qx offset parameter (default = 1)")]
            double coeff = 1.0,
            [ExcelArgument(Description = "Qx ceil (default = 1)")]
            double ceil = 1.0,
            [ExcelArgument(Description = "Mid period calculation? (default = False)")]
            double interpol = 0.0
        )
        {
            // A coefficient or ceiling passed as 0 is treated as the default 1.
            if (coeff == 0)
                coeff = 1;
            if (ceil == 0)
                ceil = 1;
            return _C_SActuarial.MM_LifeExp(qxGrid, coeff, ceil, interpol);
        }

        /// <summary>
        /// Parallel to _operations and _operationsString: the position of an operator here picks
        /// the delegate at the same position, so "&lt;=" (position 4) selects a1 &lt;= a2.
        /// </summary>
        private static List<string> _operators = new List<string> { "=", "<>", "<", ">", "<=", ">=" };

        /// <summary>
        /// Equality and inequality go through EqualEpsilon rather than ==; the four order tests use
        /// plain double comparison.
        /// </summary>
        private static Func<double, double, bool>[] _operations = {

            delegate(double a1, double a2){ return XLLDistributions.EqualEpsilon(a1,a2); },

            delegate(double a1, double a2){ return (!XLLDistributions.EqualEpsilon(a1,a2)); },
            
            delegate(double a1, double a2){ return (a1 < a2); } ,
            
            delegate(double a1, double a2){ return (a1 > a2); },
            
            delegate(double a1, double a2){return (a1 <= a2); },
            
            delegate(double a1, double a2){return (a1 >= a2); }
        };

        /// <summary>
        /// For text, "=" and "&lt;&gt;" test a1 against a regex built from the wildcard pattern a2.
        /// The order tests use culture-sensitive string.Compare.
        /// </summary>
        private static Func<string, string, bool>[] _operationsString = 
        {
            delegate(string a1, string a2){ return Regex.IsMatch(a1,WildCardToRegular(a2)); },
            
            delegate(string a1, string a2){ return (!Regex.IsMatch(a1,WildCardToRegular(a2))); },
            
            delegate(string a1, string a2){ return (string.Compare(a1,a2) < 0); } ,
            
            delegate(string a1, string a2){return (string.Compare(a1,a2) > 0); },
            
            delegate(string a1, string a2){return (string.Compare(a1,a2) <= 0); },
            
            delegate(string a1, string a2){return (string.Compare(a1,a2) >= 0); }
        };

        /// <summary>
        /// Pairs a cell position with a block of values, which starts as an empty 0x0 array.
        /// </summary>
        private class CellRange
        {
            public CellPosition cellPosition = new CellPosition();
            public object[,] values = new object[0, 0];
        }

        /// <summary>
        /// Class used to organize the original keys of a sort before sorting
        /// </summary>
        internal class OriginalKeyValues
        {
            public IList<object> GroupKeys { get; set; }
            public int[] AccumCounter { get; set; }
            public double[] NumberValues { get; set; }
        }

        private class CompareGroupKey : IComparer<OriginalKeyValues>
        {
            /// <summary>
            /// Compares keys one position at a time up to the shorter list, and the first
            /// difference decides the result. Lists that agree on their shared positions compare
            /// equal, whatever their lengths.
            /// </summary>
            public int Compare(OriginalKeyValues x, OriginalKeyValues y)
            {
                int iterations = Math.Min(x.GroupKeys.Count, y.GroupKeys.Count);
                int result;

                for (int i = 0; i < iterations; i++)
                {
                    if (x.GroupKeys[i] is double || y.GroupKeys[i] is double)
                    {
                        // A null next to a number counts as 0.
                        var c_x = (double)(x.GroupKeys[i] ?? 0d);
                        result = c_x.CompareTo((double)(y.GroupKeys[i] ?? 0d));
                    }
                    else if (x.GroupKeys[i] is string || y.GroupKeys[i] is string)
                    {
                        // A null next to text counts as the empty string.
                        result = string.Compare((string)(x.GroupKeys[i] ?? string.Empty), (string)(y.GroupKeys[i] ?? string.Empty));
                    }
                    else
                    {
                        // Positions holding neither a double nor a string do not affect the order.
                        result = 0;
                    }

                    if (result != 0)
                        return result;
                }

                return 0;
            }
        }

        private class SortRangeComparer : IComparer<SortRangeComparer.KeysForSort>
        {
            // Comparación personalizada que respeta tipos y considera números antes que texto
            public int Compare(KeysForSort x, KeysForSort y)
            {
                // Only the positions both lists have are compared; for example 5 against "a" gives
                // -1.
                int iterations = Math.Min(x.keyValues.Count, y.keyValues.Count);
                int result;

                for (int i = 0; i < iterations; i++)
                {
                    var xv = x.keyValues[i];
                    var yv = y.keyValues[i];

                    bool xIsDouble = xv is double;
                    bool yIsDouble = yv is double;

                    if (xIsDouble && yIsDouble)
                    {
                        var c_x = (double)(xv ?? 0d);
                        result = c_x.CompareTo((double)(yv ?? 0d));
                    }
                    else if (xIsDouble && !yIsDouble)
                    {
                        // Números antes que texto
                        result = -1;
                    }
                    else if (!xIsDouble && yIsDouble)
                    {
                        result = 1;
                    }
                    else
                    {
                        // Two non-numeric values are compared through ToString, with null read as
                        // an empty string.
                        var xs = xv?.ToString() ?? string.Empty;
                        var ys = yv?.ToString() ?? string.Empty;
                        result = string.Compare(xs, ys);
                    }

                    if (result != 0)
                        return result;
                }

                // When all compared keys are equal, keyNumber decides, so two distinct entries
                // never compare equal.
                return x.keyNumber.CompareTo(y.keyNumber);
            }

            public class KeysForSort
            {
                public int keyNumber;
                public List<object> keyValues;
            }
        }
    }

}
