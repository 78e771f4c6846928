/*
 * Implements Excel worksheet functions, registered through Excel-DNA attributes, that rank the
 * cells of a range and test single cell values against text criteria. The rank functions flatten
 * the 2-D argument row by row and tag each value with its flat position. They order by value with
 * SelectOrdered, number the ordered items from 1, order back by position and hand the ranks to
 * ToCorrectArray. The criteria functions split each condition with GetToken and use the token's
 * position in _operators to pick a comparison delegate from _operations for doubles or
 * _operationsString for strings.
 */
namespace XLLDistributions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using AM.Distributions;
    using ExcelDna.Integration;

    public partial class XLLDistributions
    {
        #region RANK

        /// <summary>
        /// Gives every cell of the range a distinct rank from 1 to the cell count, returned in the
        /// cells' own row-major order. For example, values 30, 10, 20 sorted with the flag the
        /// description calls ascending become 10, 20, 30 with flat positions 1, 2, 0. Numbering
        /// gives position 1 rank 1, position 2 rank 2 and position 0 rank 3, and restoring position
        /// order yields 3, 1, 2. Equal values still get different ranks, taken from where the sort
        /// places them.
        /// </summary>
        [ ExcelFunction(Description = "Find unique rank of each element in a range") ]

        public static object MM_RANKRANGE(
            [ExcelArgument(Description = "The range on which you want to find ranks.")] object[,] obj, 
            [ExcelArgument(Description = "Sorting order: true = Ascending or false = Descending")] object sortingOrderObj = null,
            [ExcelArgument(Description = "Dimension name.")] string Name = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name2 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index2 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name3 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index3 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name4 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index4 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name5 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index5 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name6 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index6 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name7 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index7 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name8 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index8 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name9 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index9 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name10 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index10 = default(double))
        {
            // Converted once by GetBooleanFromObject and used only for the value sort; the later
            // sort back by position passes the literal true regardless of this flag.
            var sortingOrder = GetBooleanFromObject(sortingOrderObj);

            var list = new List<object>(); //empty List

            // Alias for the input array; the loops below only read from it.
            object[,] params3 = obj;

            // Upper bounds are inclusive, and together with GetLowerBound the loops also handle
            // arrays whose indexes do not start at 0.
            int boundRow = params3.GetUpperBound(0);
            int boundCol = params3.GetUpperBound(1);

            // Rows form the outer loop and columns the inner one, so the list is row-major: in a 2
            // by 3 range the first cell of the second row lands at list index 3. That list index
            // becomes OldIndex below, and the final result follows the same order.
            for (int rowIndex = params3.GetLowerBound(0);
                 rowIndex <= boundRow;
                 rowIndex++)
                for (int colIndex = params3.GetLowerBound(1);
                    colIndex <= boundCol;
                    colIndex++)
                {
                    // Each cell is kept as object with no type check, so how numbers, text and
                    // errors order against one another is left to SelectOrdered.
                    object aValue = params3[rowIndex, colIndex];
                    // There is a single value for each combination of indexes
                    // (unless ther are dimensions that contains separators, thats a different story)
                    list.Add(aValue);
                }

            //Convert to Key Value pair Single List
            var list2 = list.Select((x, i) => new { OldIndex = i, Value = x });

            //Call Order By Ascending or Descending
            var list3 = SelectOrdered(list2, x => x.Value, sortingOrder);

            // The position in the sorted sequence, plus 1, becomes the rank, so ranks run
            // consecutively from 1 with no gaps and no shared ranks.
            var list4 = list3.Select((x, i) => new { x.OldIndex, Rank = i + 1 });

            // Sorting by OldIndex with true, which the argument description gives as ascending,
            // puts each rank back at its source cell's flat position.
            var list5 = SelectOrdered(list4, (x) => x.OldIndex, true);

            // Each int rank is boxed to object for the returned array.
            var list6 = list5.Select(x => (object) x.Rank);

            // The second argument is true only when the input has more than one column; a
            // single-column range passes false.
            return ToCorrectArray(list6, obj.GetLength(1) > 1);
        }

        /// <summary>
        /// Runs the same ranking pipeline as MM_RANKRANGE but accepts only a one-cell argument: a
        /// range of two or more cells returns #VALUE!. With the single cell that remains, the sort
        /// yields one item and the result is rank 1.
        /// </summary>
        [ ExcelFunction(Description = "Find unique rank of each dimension value of target cell") ]
        public static object MM_RANKDIM(
            [ExcelArgument(Description = "Find unique rank of each dimension value of target cell")] object[,] obj, 
            [ExcelArgument(Description = "Sorting order: true = Ascending or false = Descending")] object sortingOrderObj = null,
            [ExcelArgument(Description = "Dimension name.")] string Name = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name2 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index2 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name3 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index3 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name4 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index4 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name5 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index5 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name6 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index6 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name7 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index7 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name8 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index8 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name9 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index9 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name10 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index10 = default(double))
        {
            var sortingOrder = GetBooleanFromObject(sortingOrderObj);

            var list = new List<object>(); //empty List

            object[,] params3 = obj;

            int boundRow = params3.GetUpperBound(0);
            int boundCol = params3.GetUpperBound(1);

            // Same row-major flattening as MM_RANKRANGE; the whole range is copied into the list
            // before its size is checked.
            for (int rowIndex = params3.GetLowerBound(0);
                 rowIndex <= boundRow;
                 rowIndex++)
                for (int colIndex = params3.GetLowerBound(1);
                    colIndex <= boundCol;
                    colIndex++)
                {
                    object aValue = params3[rowIndex, colIndex];
                    // There is a single value for each combination of indexes
                    // (unless ther are dimensions that contains separators, thats a different story)
                    list.Add(aValue);
                }

            // Count() on a List reads its Count property; more than one collected cell ends the
            // call here.
            if (list.Count() > 1)
            {
                // ExcelError.ExcelErrorValue appears in the sheet as #VALUE!.
                return ExcelError.ExcelErrorValue;
            }

            //Convert to Key Value pair Single List
            var list2 = list.Select((x, i) => new { OldIndex = i, Value = x });

            //Call Order By Ascending or Descending
            var list3 = SelectOrdered(list2, x => x.Value, sortingOrder);

            // With one item the only sorted position is 0, so its Rank is 1.
            var list4 = list3.Select((x, i) => new { x.OldIndex, Rank = i + 1 });

            var list5 = SelectOrdered(list4, (x) => x.OldIndex, true);

            var list6 = list5.Select(x => (object) x.Rank);

            // For a one-cell argument GetLength(1) is 1, so the flag passed to ToCorrectArray is
            // false.
            return ToCorrectArray(list6, obj.GetLength(1) > 1);
        }

        /// <summary>
        /// Same body as MM_RANKRANGE: distinct ranks returned in row-major cell order, with the
        /// order flag applied to the value sort only.
        /// </summary>
        [ ExcelFunction(Description = "Find unique rank of each element in a range") ]
        public static object MM_RANK(
            [ExcelArgument(Description = "The range on which you want to find ranks.")] object[,] obj, 
            [ExcelArgument(Description = "Sorting order: true = Ascending or false = Descending")] object sortingOrderObj = null,
            [ExcelArgument(Description = "Dimension name.")] string Name = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name2 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index2 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name3 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index3 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name4 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index4 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name5 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index5 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name6 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index6 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name7 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index7 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name8 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index8 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name9 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index9 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name10 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index10 = default(double))
        {
            //ToBoolean
            var sortingOrder = GetBooleanFromObject(sortingOrderObj);

            var list = new List<object>(); //empty List

            object[,] params3 = obj;

            int boundRow = params3.GetUpperBound(0);
            int boundCol = params3.GetUpperBound(1);

            // Flattens row by row, so a cell's OldIndex equals its row offset times the column
            // count plus its column offset.
            for (int rowIndex = params3.GetLowerBound(0);
                 rowIndex <= boundRow;
                 rowIndex++)
                for (int colIndex = params3.GetLowerBound(1);
                    colIndex <= boundCol;
                    colIndex++)
                {
                    object aValue = params3[rowIndex, colIndex];
                    // There is a single value for each combination of indexes
                    // (unless ther are dimensions that contains separators, thats a different story)
                    list.Add(aValue);
                }

            //Convert to Key Value pair Single List
            var list2 = list.Select((x, i) => new { OldIndex = i, Value = x });

            //Call Order By Ascending or Descending
            var list3 = SelectOrdered(list2, x => x.Value, sortingOrder);

            // Ties are split by sort position, so two equal values get two different ranks, such
            // as 1 and 2.
            var list4 = list3.Select((x, i) => new { x.OldIndex, Rank = i + 1 });

            var list5 = SelectOrdered(list4, (x) => x.OldIndex, true);

            var list6 = list5.Select(x => (object) x.Rank);

            // Ranks leave in the input's flat order; the flag tells ToCorrectArray whether the
            // input had more than one column.
            return ToCorrectArray(list6, obj.GetLength(1) > 1);
        }

        [ ExcelFunction(Description = "Return the rank of cell's simulation of choosen quantile", IsVolatile = false) ]
        public static object 
        MM_SIMINDEXQUANTILE(
            [ExcelArgument(Description = "Cell with simulations to get rank")] object value, 
            [ExcelArgument(Description = "Wanted quantile, %")] object quantile)
        {
            return 1d;
        }
        #endregion RANK

        #region ARRAY_FORMULAS

        [ ExcelFunction(Description = "Sum of all simulations for a specific cell", IsVolatile = false) ]
        public static object MM_SUM(
            [ExcelArgument(Description = "Selected Range")] object value)
        {
            return value;
        }

        [ ExcelFunction(Description = "MATCH function for all simulations of a specific cell", IsVolatile = false) ]
        public static object MM_MATCH(
            [ExcelArgument(Description = "Selected Range")] object value,
            [ExcelArgument(Description = "Lookup cell")] object valuecomp,
            [ExcelArgument(Description = "Type of match")] object type)
        {

            return 1;
        }

        #endregion ARRAY_FORMULAS

        #region IF

        /// <summary>
        /// Tests one value against one criterion and returns 1 if it passes, otherwise 0. Doubles
        /// are compared numerically against the parsed operand and strings with the string
        /// delegates; null and any other type, such as a boolean, give 0.
        /// </summary>
        [ ExcelFunction(Description = "COUNTIF function for all simulations of a specific cell.", IsVolatile = false) ]
        public static object MM_COUNTIF(
            [ExcelArgument(Description = "Selected Range")] object value,
            [ExcelArgument(Description = "Criteria")] object condition,
            [ExcelArgument(Description = "Dimension name.")] string Name = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name2 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index2 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name3 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index3 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name4 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index4 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name5 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index5 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name6 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index6 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name7 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index7 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name8 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index8 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name9 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index9 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name10 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index10 = default(double))
        {
            // Kept as an int, so the result is a boxed 0 or 1.
            int counter = 0;            

            // get the comparison operand from key/value (token) & return operator (token/)
            string token, operand;
            // GetToken returns the operator token and hands back the operand text; because of
            // ToString(), a numeric criterion is also passed in as text.
            token = GetToken(condition.ToString(), out operand);


            // A null value skips every test and the count stays 0.
            if (value != null)  
            {
                double operand_converted;
                // The TryParse result is not checked: when the operand text is not a number,
                // operand_converted is left at 0 and numeric comparisons run against 0.
                double.TryParse(operand, out operand_converted);

                // The token's index in _operators selects the delegate at the same index in
                // _operations, so both tables must keep the same order. Only a boxed Double
                // matches this test, and because of && the delegate runs only after the type check
                // passes.
                if (value.GetType() == typeof(Double) &&
                    _operations[_operators.IndexOf(token)]((double)value, operand_converted))
                {
                    counter++;
                }
                else if 
                    (value.GetType() == typeof(String) &&             // string comparison: only "=" & "<>" "!=" 
                    _operationsString[_operators.IndexOf(token)](value.ToString(), operand)) 
                {
                    // Counted only for a string whose delegate, picked by the same token index
                    // from _operationsString, returns true; a double that failed its numeric test
                    // also reaches this else branch but is stopped by the String type check.
                    counter++;
                }
                
            }
            
            // Returned as a boxed int, 0 or 1, for this single cell.
            return counter;
        }

        /// <summary>
        /// Returns 1 when every supplied cell/criterion pair passes and 0 as soon as one fails. A
        /// pair counts as supplied only when both its cell and its criterion are present, so a cell
        /// without its criterion drops that pair; with no pairs left the result is 1.
        /// </summary>
        [ ExcelFunction(Description = "COUNTIFS for all simulations of a specific cell.", IsVolatile = false) ]
        public static object MM_COUNTIFS(
            [ExcelArgument(Description = "Range to evaluate")] object cell1,
            [ExcelArgument(Description = "Criteria")] object condition1,
            [ExcelArgument(Description = "Range to evaluate")] object cell2,
            [ExcelArgument(Description = "Criteria")] object condition2,
            [ExcelArgument(Description = "Range to evaluate")] object cell3,
            [ExcelArgument(Description = "Criteria")] object condition3,
            [ExcelArgument(Description = "Dimension name.")] string Name = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name2 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index2 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name3 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index3 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name4 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index4 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name5 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index5 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name6 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index6 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name7 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index7 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name8 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index8 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name9 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index9 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name10 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index10 = default(double))
        {
            // Holds the cell as Key and the criterion as Value, in argument order 1 to 3.
            var Params = new List<KeyValuePair<object, object>>();
            // Excel-DNA passes ExcelMissing for an omitted argument, so omitted pairs are filtered
            // out here.
            if (cell1.GetType() != typeof (ExcelMissing) && condition1.GetType() != typeof (ExcelMissing))
            {
                Params.Add(new KeyValuePair<object, object>(cell1, condition1));
            }

            if (cell2.GetType() != typeof (ExcelMissing) && condition2.GetType() != typeof (ExcelMissing))
            {
                Params.Add(new KeyValuePair<object, object>(cell2, condition2));
            }

            if (cell3.GetType() != typeof (ExcelMissing) && condition3.GetType() != typeof (ExcelMissing))
            {
                Params.Add(new KeyValuePair<object, object>(cell3, condition3));
            }

            // The loop returns at the first failing pair, so later criteria are not parsed.
            foreach (KeyValuePair<object, object> item in Params)
            {
                string token, operand;
                // Each criterion is parsed on its own, so the pairs may use different operators.
                token = GetToken(item.Value.ToString(), out operand);

                Object value = item.Key;

                // A null cell raises no failure here, unlike MM_COUNTIF where a null value gives
                // 0.
                if (value != null)
                {
                    double operand_converted;
                    // An operand that does not parse leaves operand_converted at 0.
                    double.TryParse(operand, out operand_converted);

                    // Failure is tested by negating the delegate result; a cell that is neither
                    // Double nor String matches neither branch and so counts as passing.
                    if (value.GetType() == typeof (Double) &&
                        !_operations[_operators.IndexOf(token)]((double) value, operand_converted))
                    {
                        return 0;
                    }
                    else if (value.GetType() == typeof (String) &&             // string comparison: only "=" & "<>" "!=" 
                             !_operationsString[_operators.IndexOf(token)](value.ToString(), operand))
                    {
                        // String cells fail only when the string delegate, chosen by the same
                        // token index in _operationsString, returns false.
                        return 0;
                    }
                }
            }
            // Reached when no pair failed, including when no pair was supplied.
            return 1;
        }

        /// <summary>
        /// Returns the amount one cell adds to a SUMIF total: 0 when the criterion fails, otherwise
        /// sum_value when a single scalar sum value is given, else the cell's own number.
        /// </summary>
        [ ExcelFunction(Description = "SUMIF function for all simulations of a specific cell.", IsVolatile = false) ]
        public static object MM_SUMIF(
            [ExcelArgument(Description = "Selected Range")] object value,
            [ExcelArgument(Description = "Criteria")] object condition,
            [ExcelArgument(Description = "Sum value")] object sum_value,
            [ExcelArgument(Description = "Dimension name.")] string Name = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name2 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index2 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name3 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index3 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name4 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index4 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name5 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index5 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name6 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index6 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name7 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index7 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name8 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index8 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name9 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index9 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name10 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index10 = default(double))
        {
            // Holds the returned amount; it stays 0 unless a branch below assigns it.
            double counter = 0;

            // get the comparison operand from key/value (token) & return operator (token/)
            string token, operand;
            // Parsed the same way as in MM_COUNTIF, with the token naming the operator and operand
            // holding the text to compare against.
            token = GetToken(condition.ToString(), out operand);

            if (value != null)
            {
                double operand_converted;
                // Non-numeric operand text leaves 0 as the numeric operand.
                double.TryParse(operand, out operand_converted);

                // Same table rule: the token's index in _operators must select matching delegates
                // in _operations and _operationsString.
                if (value.GetType() == typeof(Double) &&
                    _operations[_operators.IndexOf(token)]((double)value, operand_converted))
                {
                    // A sum value is used only if supplied and not IEnumerable. Ranges arrive as
                    // arrays and strings implement IEnumerable<char>, so both fall to the else
                    // branch, where the cell's own number is returned instead.
                    if (sum_value.GetType() != typeof(ExcelMissing) && !(sum_value is IEnumerable))
                    {
                        counter = Convert.ToDouble(sum_value);
                    }
                    else
                    {
                        // For example value 7 with a passing criterion and no sum value returns 7.
                        counter = (double)value;
                    }
                }
                // A string value that matches the criterion gives the single supplied sum value;
                // with no sum value it gives 0, since only numbers are summed.
                else if (value.GetType() == typeof(String) &&
                         _operationsString[_operators.IndexOf(token)](value.ToString(), operand) &&
                         sum_value.GetType() != typeof(ExcelMissing) && !(sum_value is IEnumerable))
                {
                    // A text sum value never reaches here, since strings are IEnumerable; a number
                    // or boolean does.
                    counter = Convert.ToDouble(sum_value);
                }
            }

            // Zero when the value is null, neither a double nor a string, or fails the criterion.
            return counter;
        }

        /// <summary>
        /// Returns value unchanged, whatever its type, when every supplied cell/criterion pair
        /// passes, and 0 as soon as one fails. Pair collection and testing match MM_COUNTIFS, so
        /// with no complete pairs value is returned as is.
        /// </summary>
        [ ExcelFunction(Description = "SUMIFS function for all simulations of a specific cell.", IsVolatile = false) ]
        public static object MM_SUMIFS
            (
            [ExcelArgument(Description = "Selected Range")] object value,
            [ExcelArgument(Description = "Range to evaluate")] object cell1,
            [ExcelArgument(Description = "Criteria")] object condition1,
            [ExcelArgument(Description = "Range to evaluate")] object cell2,
            [ExcelArgument(Description = "Criteria")] object condition2,
            [ExcelArgument(Description = "Range to evaluate")] object cell3,
            [ExcelArgument(Description = "Criteria")] object condition3,
            [ExcelArgument(Description = "Dimension name.")] string Name = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name2 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index2 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name3 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index3 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name4 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index4 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name5 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index5 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name6 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index6 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name7 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index7 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name8 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index8 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name9 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index9 = default(double),
            [ExcelArgument(Description = "Dimension name.")] string Name10 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index10 = default(double))
        {
            // Same pairing as MM_COUNTIFS: a cell without its criterion, or a criterion without
            // its cell, is left out.
            var Params = new List<KeyValuePair<object, object>>();
            if (cell1.GetType() != typeof(ExcelMissing) && condition1.GetType() != typeof(ExcelMissing))
            {
                Params.Add(new KeyValuePair<object, object>(cell1, condition1));
            }

            if (cell2.GetType() != typeof(ExcelMissing) && condition2.GetType() != typeof(ExcelMissing))
            {
                Params.Add(new KeyValuePair<object, object>(cell2, condition2));
            }

            if (cell3.GetType() != typeof(ExcelMissing) && condition3.GetType() != typeof(ExcelMissing))
            {
                Params.Add(new KeyValuePair<object, object>(cell3, condition3));
            }

            // The first failing pair ends the call with 0; later criteria are not parsed.
            foreach (KeyValuePair<object, object> item in Params)
            {
                string token, operand;
                token = GetToken(item.Value.ToString(), out operand);

                Object cellValue = item.Key;

                // A null cell, or one that is neither Double nor String, raises no failure and
                // lets the loop go on.
                if (cellValue != null)
                {
                    double operand_converted;
                    double.TryParse(operand, out operand_converted);

                    // Doubles compare against the parsed operand, which is 0 when the operand text
                    // is not numeric.
                    if (cellValue.GetType() == typeof(Double) &&
                        !_operations[_operators.IndexOf(token)]((double)cellValue, operand_converted))
                    {
                        return 0;
                    }
                    else if (cellValue.GetType() == typeof(String) &&             // string comparison: only "=" & "<>" "!=" 
                             !_operationsString[_operators.IndexOf(token)](cellValue.ToString(), operand))
                    {
                        return 0;
                    }
                }
            }
            // value is returned as received, not converted to a number, so a text argument passes
            // through as text.
            return value;
        }
        #endregion IF
    }
}
