/*
 * Excel worksheet functions registered through Excel-DNA, most of which return their input, a
 * constant or one element of a range, so a workbook computes plain values when opened in Excel.
 * MM_SORTRANGES, MM_SENSITIVITY, MM_INSTANCEUNION and MM_RANGE build a 2-D array and hand it to
 * MMRange. MMRange records that array in the shared storedRanges list under the calling cell's
 * sheet, row and column, calls SetSize for the caller and shows the top-left element. MM_GETRANGE
 * later looks up the array by an anchor cell's position and uses the calling cell's offset from
 * that anchor to pick one element. The anchor's MMRange call must therefore have run first, or
 * MM_GETRANGE returns "".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExcelDna.Integration;

namespace XLLDistributions
{
    public partial class XLLDistributions
    {
        /// <summary>
        /// Sorts the rows of up to three output ranges together by the rows of a key range. It
        /// checks row counts, pairs each row's key cells with that row's output cells laid side by
        /// side, and sorts these pairs with SortRangeComparer. The sorted rows are then written
        /// into one array, which goes to MMRange so it spills from the calling cell. Validation
        /// problems come back as message strings, not errors, so they appear in the cell. The
        /// Name/Index arguments do not affect the result.
        /// </summary>
        [ExcelFunction(Description = "Sort all values based on keys.", IsMacroType = true)]
        public static object MM_SORTRANGES( [ExcelArgument(Description = "Keys range based on which we perform sorting.")] object[,] keys,
                                            [ExcelArgument(Description = "Output range that will be sorted by the key range.")] object[,] outputs1,
                                            [ExcelArgument(Description = "Output range that will be sorted by the key range.")] object[,] outputs2,
                                            [ExcelArgument(Description = "Output range that will be sorted by the key range.")] object[,] outputs3,
                                            [ExcelArgument(Description = "Sorting order: true = Ascending or false = Descending")] object sortingOrder = null,
                                            [ExcelArgument(Description = "Dimension name.")] string Name = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index = 0,
                                            [ExcelArgument(Description = "Dimension name.")] string Name2 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index2 = 0,
                                            [ExcelArgument(Description = "Dimension name.")] string Name3 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index3 = 0,
                                            [ExcelArgument(Description = "Dimension name.")] string Name4 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index4 = 0,
                                            [ExcelArgument(Description = "Dimension name.")] string Name5 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index5 = 0,
                                            [ExcelArgument(Description = "Dimension name.")] string Name6 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index6 = 0,
                                            [ExcelArgument(Description = "Dimension name.")] string Name7 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index7 = 0,
                                            [ExcelArgument(Description = "Dimension name.")] string Name8 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index8 = 0,
                                            [ExcelArgument(Description = "Dimension name.")] string Name9 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index9 = 0,
                                            [ExcelArgument(Description = "Dimension name.")] string Name10 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index10 = 0)
        {
            // outputs1 has no "defined" test like outputs2 and outputs3, so it is always required
            // and must have exactly as many rows as keys.
            if(keys.GetLength(0) != outputs1.GetLength(0))
            {
                return "Keys and ouputs must have the same number of rows.";
            }
            // An omitted optional range reaches the function as a 1×1 array holding ExcelMissing.
            // Such a cell, or a single cell that is null or "", marks outputs2 as not given, and
            // it then adds no columns. Any range of more than one cell counts as given, even if
            // all its cells are blank. A given 1×1 value only passes the next check when keys also
            // has one row.
            bool out2Defined = outputs2.GetLength(0) != 1 || outputs2.GetLength(1) != 1 || (outputs2[0,0] != null && !(outputs2[0, 0].GetType() == typeof(ExcelMissing)) && !(outputs2[0, 0] is string && (string)outputs2[0, 0] == ""));

            // The row check applies only when outputs2 is given, so an omitted second range never
            // causes a size error.
            if (out2Defined && keys.GetLength(0) != outputs2.GetLength(0))
            {
                return "Keys and ouputs must have the same number of rows.";
            }

            // Same rule as for outputs2: a lone missing, null or "" cell means the third range is
            // not given.
            bool out3Defined = outputs3.GetLength(0) != 1 || outputs3.GetLength(1) != 1 || (outputs3[0,0] != null && !(outputs3[0, 0].GetType() == typeof(ExcelMissing)) && !(outputs3[0,0] is string && (string)outputs3[0, 0] == ""));

            if (out3Defined && keys.GetLength(0) != outputs3.GetLength(0))
            {
                return "Keys and ouputs must have the same number of rows.";
            }

            // The converted flag decides the sort below: true selects OrderBy (ascending), false
            // selects OrderByDescending.
            bool trueSortingOrder = GetBooleanFromObject(sortingOrder);
            // Each entry carries one key row plus all output values of that row in one flat array,
            // so sorting moves every output column of a row together.
            List<(SortRangeComparer.KeysForSort key, object[] values)> toSort = new List<(SortRangeComparer.KeysForSort key, object[] values)>();

            // Total result width. For example, outputs1 with 2 columns, outputs2 with 1 column and
            // outputs3 omitted gives 2 + 1 + 0 = 3.
            int outputCount = outputs1.GetLength(1) + (out2Defined ? outputs2.GetLength(1) : 0) + (out3Defined ? outputs3.GetLength(1) : 0);

            for (int i = 0; i < keys.GetLength(0); ++i)
            {
                // keyNumber keeps the row's original position i, and keyValues keeps the row's key
                // cells from left to right. Both are handed to the comparer.
                SortRangeComparer.KeysForSort key = new SortRangeComparer.KeysForSort();
                key.keyNumber = i;
                key.keyValues = new List<object>();

                for (int j = 0; j < keys.GetLength(1); ++j)
                {
                    key.keyValues.Add(keys[i, j]);
                }

                // Values are laid out as outputs1 columns first, then outputs2, then outputs3.
                // valuesIndex runs across all three and ends at outputCount.
                object[] values = new object[outputCount];
                int valuesIndex = 0;

                for(int k = 0; k < outputs1.GetLength(1); k++)
                {
                    values[valuesIndex] = outputs1[i, k];
                    valuesIndex++;
                }

                if (out2Defined)
                {
                    for (int k = 0; k < outputs2.GetLength(1); k++)
                    {
                        values[valuesIndex] = outputs2[i, k];
                        valuesIndex++;
                    }
                }

                if (out3Defined)
                {
                    for (int k = 0; k < outputs3.GetLength(1); k++)
                    {
                        values[valuesIndex] = outputs3[i, k];
                        valuesIndex++;
                    }
                }

                toSort.Add((key, values));
            }

            // Enumerable.OrderBy and OrderByDescending are stable, so rows whose keys the comparer
            // treats as equal keep their input order. The sort is deferred and runs only when the
            // foreach below enumerates it.
            var sortedOutput = trueSortingOrder 
                ? toSort.OrderBy(x => x.key, new SortRangeComparer()) 
                : toSort.OrderByDescending(x => x.key, new SortRangeComparer());

            // There is one result row per key row, and toSort.Count equals keys.GetLength(0).
            object[,] result = new object[toSort.Count, outputCount];

            int rowIndex = 0;

            // rowIndex follows the sorted order, so row 0 of the result holds the first key in the
            // chosen order.
            foreach(var res in sortedOutput)
            {
                int roundIndex = 0;
                foreach(object val in res.values)
                {
                    result[rowIndex, roundIndex++] = val;
                }
                rowIndex++;
            }

            // MMRange stores the sorted array under the calling cell and resizes it there. The
            // cell itself shows result[0,0].
            return MMRange(result);
        }

        /// <summary>
        /// Returns the ith and jth element of the range stored in the target cell(s)
        /// </summary>
        /// <remarks>
        /// The function returns an empty string ("") if the value isn't defined.
        /// It's done this way so the correlation formula can work.
        /// For instance if Table A1 & B2 are defined and not A2 & B1 then Table A1 should be able 
        /// to use its plus prime to bettter iterate, which wouldn't be possible if C# sent NaNs instead of ""
        /// </remarks>
        /// <param name="cell">Target cell where the range is stored</param>
        /// <param name="cell2">Row of the value wanted in the range</param>
        /// <returns>The ith (cell2) and jth element of the range stored in cell</returns>
        [ExcelFunction(Description = "Returns the ith and jth element of the range stored in the target cell", IsVolatile = false)]
        public static object MM_GETRANGE([ExcelArgument(AllowReference = true, Description = "Target cell where the range is stored")] object cell,
                                        [ExcelArgument(AllowReference = false, Description = "Row of the value wanted in the range")] object cell2)
        {
            // With AllowReference, a cell argument arrives as an ExcelReference. A plain value or
            // an omitted argument gets null, since there is no anchor position to look up.
            if (cell == null || cell.GetType() != typeof(ExcelReference))
            {
                return null;
            }

            ExcelReference cellRef = cell as ExcelReference;
            // The caller is the cell holding this formula. Its position relative to cellRef
            // decides which element of the stored array is returned.
            ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference;

            object val = cellRef.GetValue();
            int row = cellRef.RowFirst;
            int column = cellRef.ColumnFirst;
            // Builds the same sheet/row/column key that MMRange builds with XlReftoPosition. The
            // lookup therefore finds the array stored when the anchor cell's formula passed
            // through MMRange.
            CellPosition cellPosition = new CellPosition { SheetId = cellRef.SheetId, Row = row, Column = column };
            int ind = FindIndexStoredRanges(cellPosition);

            if (ind != -1)
            {
                object[,] storedRange = null;
                // The list entry is read under the same lock used when MMRange adds entries.
                lock (storedRanges)
                {
                    storedRange = storedRanges[ind].values;
                }

                // The offset is 1-based and the zero-based origin of RowFirst cancels out.
                // Example: anchor at row 5, column 2 and caller at row 7, column 3 give rowNumber
                // 3 and colNumber 2, which selects storedRange[2,1].
                int rowNumber = caller.RowFirst - cellRef.RowFirst + 1;
                int colNumber = caller.ColumnFirst - cellRef.ColumnFirst + 1;

                // A caller above or left of the anchor, or beyond the stored array's size, gets ""
                // rather than an error.
                if (rowNumber >= 1 && colNumber >= 1 && rowNumber <= storedRange.GetUpperBound(0) + 1 && colNumber <= storedRange.GetUpperBound(1) + 1)
                {
                    // A blank source cell yields "" so dependent formulas see text instead of a
                    // zero or an error.
                    if (storedRange[rowNumber - 1, colNumber - 1] is ExcelEmpty)
                        return ""; // Consider an empty cell #Null / "" value.

                    return storedRange[rowNumber - 1, colNumber - 1];
                }
                else
                {
                    return "";
                }
            }
            else
            {
                // No array has been stored for the anchor position, for example because its
                // formula has not yet run through MMRange, so the result is "".
                return "";
            }
        }

        /// <summary>
        /// Only the top-left cell of a multi-cell reference forms the key, so MMRange and
        /// MM_GETRANGE agree on one anchor per stored array.
        /// </summary>
        public static CellPosition XlReftoPosition(ExcelReference cell)
        {
            return new CellPosition { SheetId = cell.SheetId, Row = cell.RowFirst, Column = cell.ColumnFirst };
        }

        /// <summary>
        /// Because the parameter type is object[,], the range arrives as a value array (a single
        /// cell as a 1×1 array). Those values are re-emitted from the calling cell through MMRange.
        /// </summary>
        [ExcelFunction(Description = "Pastes selected range values", IsMacroType = true, IsVolatile = false)]
        public static object MM_RANGE([ExcelArgument(AllowReference = true, Description = "Target Range")] object[,] range)
        {
            return MMRange(range);
        }

        /// <summary>
        /// Shared spill routine. It records range under the caller's position in storedRanges for
        /// MM_GETRANGE, sizes the caller via SetSize with the array's dimensions, and returns the
        /// top-left value for the calling cell. shrinkColumns is passed through to SetSize
        /// unchanged.
        /// </summary>
        private static object MMRange(object[,] range, bool shrinkColumns = true)
        {
            if (range == null)
                return null;

            // Retrieve the caller information
            ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference;


            // An array with zero rows or columns is sized as at least 1×1 and shows "". The
            // function returns before touching storedRanges, so any entry already stored for this
            // cell is left as it was.
            if (range.GetLength(0) == 0 || range.GetLength(1) == 0)
            {
                SetSize(caller, Math.Max(range.GetLength(0), 1), Math.Max(range.GetLength(1), 1), isSetSizeOnRange: true, shrinkColumns: shrinkColumns);
                return "";
            }

            // The key comes from the caller's top-left cell, the same position MM_GETRANGE later
            // derives from its anchor reference.
            CellPosition position = XlReftoPosition(caller);
            int index = FindIndexStoredRanges(position);
            // The first call from a cell creates its entry. The position is set inside the lock,
            // and the index is looked up again so it points at the entry just added.
            if (index == -1)
            {
                CellRange tmp = new CellRange();
                lock (storedRanges)
                {
                    storedRanges.Add(tmp);
                    tmp.cellPosition = position;
                }
                index = FindIndexStoredRanges(position);
            }

            // Each recalculation replaces the stored array, so MM_GETRANGE reads the values from
            // this cell's latest run.
            storedRanges[index].values = range;

            SetSize(caller, range.GetLength(0), range.GetLength(1), isSetSizeOnRange: true, shrinkColumns: shrinkColumns);

            // The calling cell displays the top-left element of the array.
            return range[0, 0];
        }

        [ExcelFunction(Description = "To be used in Mind model: gets the value for a specific instance index.", IsVolatile = false)]
        public static object MM_INSTANCE([ExcelArgument(Description = "Reference to the cell for which to get the specific instance")] object value,
                                     [ExcelArgument(Description = "Key of the instance")] object param,
                                     [ExcelArgument(Description = "If true, returns a NaN if the target instance key does not exists (default = false)")] object nanIfNotExists)
        {
            // The value argument is passed straight through, and the key and NaN flag do not
            // change the result.
            return value;
        }

        /// <summary>
        /// Checks and returns true if instance exist and is loaded in current model. 
        /// </summary>
        [ExcelFunction(Description = "Checks and returns true if instance exist and is loaded in current model.", IsVolatile = false)]
        public static object MM_ISINSTANCELOADED([ExcelArgument(Description = "Reference to the cell for which to get the specific instance")] object value,
                                     [ExcelArgument(Description = "Key of the instance")] object param)
        {
            // Returns true for any arguments.
            return true;
        }

        /// <summary>
        /// Returns current instance index.
        /// </summary>
        [ExcelFunction(Description = "Current instance index", IsVolatile = false)]
        public static object MM_INSTINDEX()
        {
            // The index is always 1.
            return 1;
        }

        /// <summary>
        /// Returns current instance key.
        /// </summary>
        [ExcelFunction(Description = "Returns current instance key.", IsVolatile = false)]
        public static object MM_INSTANCEKEY([ExcelArgument(Description = "Instance key for Excel display.")] string instanceKey)
        {
            // The given key is echoed back unchanged.
            return instanceKey;
        }

        /// <summary>
        /// Horizontal or Vertical union of all instances.
        /// </summary>
        [ExcelFunction(Description = "Makes union of all instances of table horizontally or vertically.", IsMacroType = true)]
        public static object MM_INSTANCEUNION([ExcelArgument(AllowReference = true, Description = "Cell of the table on which to perform union of instances.")] object cell,
                               [ExcelArgument(Description = "True: for horizontal union of instances, False: for vertical union.")] bool isHorizontalUnion)
        {
            // Only a reference can be used, because MM_TABLE receives it as an ExcelReference.
            if (!(cell is ExcelReference))
            {
                return "Please select a valid cell";
            }
            else
            {
                try
                {
                    // The outcome of MM_TABLE is cast to ExcelReference and its values are read. A
                    // single value is wrapped as a 1×1 array, so MMRange always receives a 2-D
                    // array. The isHorizontalUnion flag is not read here.
                    object Unions = MM_TABLE(cell as ExcelReference);
                    object value = ((ExcelReference)Unions).GetValue();
                    object[,] matrix = value as object[,] ?? new object[,] { { value } };
                    object returnResult = MMRange(matrix);
                    return returnResult;
                }
                catch
                {
                    // Any exception in the block, including a failed cast of the MM_TABLE outcome,
                    // turns into 0 in the cell.
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns index of AOC in Analysis loop.
        /// </summary>
        [ExcelFunction(Description = "Returns index of AOC in Analysis loop. In Excel returns input parameter.", IsVolatile = false)]
        public static object MM_AOC([ExcelArgument(Description = "AOC index to find in Analysis loop.")] double index,
                                    [ExcelArgument(Description = "(optional) Range index to be displayed in Excel (default=1).")] double defaultIndex)
        {
            // Excel-DNA passes 0 for an omitted numeric argument, so 0 maps to the documented
            // default of 1. Any other defaultIndex is returned as is, and index does not affect
            // the result.
            if (defaultIndex == 0)
                return 1;
            else
                return defaultIndex;
        }

        /// <summary>
        /// Returns Normal value of input cell in case of TRUE or Stretched value in case of FALSE. In Excel just returns input cell.
        /// </summary>
        [ExcelFunction(Description = "Returns Normal value of input cell in case of TRUE or Stretched value in case of FALSE. In Excel just returns input cell.", IsVolatile = false)]
        public static object MM_AOCVALUE([ExcelArgument(Description = "Cell to return normal or stretched value.")] object cell,
                                    [ExcelArgument(Description = "Boolean to specify which type of value to return. TRUE for normal value, FALSE for stretched value.")] bool valueType)
        {
            // Returns the cell unchanged whatever valueType is.
            return cell;
        }

        /// <summary>
        /// If the input cell would return Normal values, returns 0, otherwise if it would return Stretched values, returns 1. If the cell is not in a /AOC grid, throws an error. In Excel it always returns 0.
        /// </summary>
        [ExcelFunction(Description = "If the input cell would return Normal values, returns 0, otherwise if it would return Stretched values, returns 1. If the cell is not in a /AOC grid, throws an error. In Excel it always returns 0.", IsVolatile = false)]
        public static object MM_AOCISOPTION([ExcelArgument(Description = "Cell we want to check.")] object cell)
        {
            // Always 0.
            return 0;
        }

        /// <summary>
        /// Returns true if /AOCSTATUS is activated.
        /// </summary>
        [ExcelFunction(Description = "Returns true if the switch for AOC is activated. (Mind only)", IsVolatile = false)]
        public static object MM_AOCSTATUS()
        {
            // Always true.
            return true;
        }

        /// <summary>
        /// Returns true if /SENSISTATUS is activated.
        /// </summary>
        [ExcelFunction(Description = "Returns true if the switch for Sensitivity is activated. (Mind only)", IsVolatile = false)]
        public static object MM_SENSITIVITYSTATUS()
        {
            // Always true.
            return true;
        }

        /// <summary>
        /// Returns row range of input grid, based on Analysis loop.
        /// </summary>
        [ExcelFunction(Description = "Returns row range of input grid, based on Analysis loop.", IsMacroType = true, IsVolatile = false)]
        public static object MM_SENSITIVITY([ExcelArgument(AllowReference = true, Description = "Target range.")] object[,] range,
                                            [ExcelArgument(Description = "(optional) Range index to be displayed in Excel (default=1).")] double index)
        {
            // An omitted index (0) becomes 1.
            if (index == 0)
                index = 1;
            // Rejects only indexes past the last row. With 3 rows (upper bound 2), index 4 gives 3
            // > 2 and returns the message, while index 3 reads row index 2.
            if (index - 1 > range.GetUpperBound(0))
            {
                return "Index is greater than row range size";
            }
            else
            {
                // Copies the chosen row into a 1×N array so MMRange spills it across from the
                // calling cell. A fractional index is truncated by the int cast, so 2.7 reads the
                // second row.
                object[,] result = new object[1, range.GetLength(1)];

                for (int i = 0; i < result.GetLength(1); i++)
                {
                    result[0, i] = range[(int)index - 1, i];
                }
                
                return MMRange(result);
            }
        }

        /// <summary>
        /// Add Labels to Analysis Sensativity part of loop. Range should have only one column or only one row.
        /// </summary>
        [ExcelFunction(Description = "Add Labels to Analysis Sensativity part of loop. Range should have only one column or only one row.", IsVolatile = false)]
        public static object MM_SENSITIVITYLABELS([ExcelArgument(Description = "Range of loop labels.")] object[,] range,
                                                  [ExcelArgument(Description = "(optional) Range index to be displayed in Excel (default=1).")] double index)
        {
            // An omitted index (0) becomes 1.
            if (index == 0)
                index = 1;
            // A single cell is returned as it is, whatever the index.
            if (range.GetUpperBound(0) == 0 && range.GetUpperBound(1) == 0)
            {
                return range[0, 0];
            }
            else if (range.GetUpperBound(0) == 0)
            {
                // For a 1×N row, index counts columns. With 4 columns (upper bound 3), index 5
                // gives 4 > 3 and is rejected.
                if (index - 1 > range.GetUpperBound(1))
                {
                    return "Index is greater than the range size";
                }
                else
                    return range[0, (int)index - 1];
            }
            else
            {
                // For an N×1 column, index counts rows. Any range wider and taller than one cell
                // is rejected.
                if (range.GetUpperBound(1) == 0)
                {
                    if (index - 1 > range.GetUpperBound(0))
                    {
                        return "Index is greater than the range size";
                    }
                    else
                        return range[(int)index - 1, 0];
                }
                else
                {
                    // Ranges with several rows and several columns have no single label order, so
                    // a message is returned.
                    return "Range should be either 1*N or N*1 grid.";
                }
            }
        }

        /// <summary>
        /// Returns current batch index.
        /// </summary>
        [ExcelFunction(Description = "Current batch index", IsVolatile = false)]
        public static object MM_BATCHINDEX([ExcelArgument(Description = "Batch index.")] double index)
        {
            // Excel-DNA passes 0 for an omitted number, so 0 maps to the default batch index 1.
            if (index == 0)
                return 1;
            return index;
        }

        /// <summary>
        /// Creates a named loop on target range.
        /// </summary>
        [ExcelFunction(Description = "Create a named loop on defined range. Range should have only one column or only one row.", IsVolatile = false)]
        public static object MM_LOOP([ExcelArgument(Description = "Loop name.")] string name, [ExcelArgument(Description = "Target range.")] object[,] range,
                                     [ExcelArgument(Description = "(optional) Range index to be displayed in Excel (default=1).")] double index = 1,
            [ExcelArgument(Description = "(optional) Index of first element to be looped (default=1).")] double indexStart = 1,
            [ExcelArgument(Description = "(optional) Index of last element to be looped (default=range nb of elements).")] double indexEnd = 1)
        {
            // Excel-DNA passes 0 for omitted numbers, so 0 becomes 1 for index, indexStart and
            // indexEnd. A single cell is read as a loop size, and the result is index capped by
            // that size. For example, a cell holding 5 with index 7 gives Math.Min(7, 5) = 5, and
            // with index 3 gives 3. Convert.ToInt32 rounds to the nearest integer with ties to
            // even, so 4.5 counts as 4.
            if (index == 0)
            {
                index = 1;
            }

            if (indexStart == 0)
            {
                indexStart = 1;
            }
            if (indexEnd == 0)
            {
                indexEnd = 1;
            }
            // Since 0 has already become 1, this rejects negative indexes and values between 0 and
            // 1.
            if (index < 1)
            {
                return "Index should be 1 or greater.";
            }
            else if (range.GetUpperBound(0) == 0 && range.GetUpperBound(1) == 0)
            {
                // A single cell is read as a loop size. Text, an empty cell (ExcelEmpty) or 0
                // cannot give a count.
                if (range[0, 0] is string || range[0, 0] is ExcelEmpty || (range[0, 0] is double && (double)range[0, 0] == 0))
                {
                    return "Reference cell can't be string, empty cell or zero";
                }
                else
                    return Math.Min(index, Convert.ToInt32(range[0, 0]));
            }
            else if (range.GetUpperBound(0) == 0)
            {
                // For a 1×N row the index counts columns. Past the last column, the message is
                // returned.
                if (index - 1 > range.GetUpperBound(1))
                {
                    return "Index is greater than the range size";
                }
                else
                    return range[0, (int)index - 1];
            }
            else
            {
                // For an N×1 column the index counts rows. Past the last row, the message is
                // returned.
                if (range.GetUpperBound(1) == 0)
                {
                    if (index - 1 > range.GetUpperBound(0))
                    {
                        return "Index is greater than the range size";
                    }
                    else
                        return range[(int)index - 1, 0];
                }
                else
                {
                    // Ranges with several rows and several columns cannot define a loop order.
                    return "Range should be either 1*N or N*1 grid.";
                }
            }
        }

        /// <summary>
        /// Creates a named loop range that changes with instance.
        /// </summary>
        [ExcelFunction(Description = "Create a named loop on defined range per instance. Range should have only one column or only one row.", IsVolatile = false)]
        public static object MM_LOOPINSTANCE([ExcelArgument(Description = "Loop name.")] string name, [ExcelArgument(Description = "Target maximum range that define size of loop.")] object[,] maxSizeRange, [ExcelArgument(Description = "Target range that changes per instance.")] object[,] instanceSizeRange,
            [ExcelArgument(Description = "(optional) Range index to be displayed in Excel (default=1).")] double index = 1,
            [ExcelArgument(Description = "(optional) Index of first element to be looped (default=1).")] double indexStart = 1,
            [ExcelArgument(Description = "(optional) Index of last element to be looped (default=range nb of elements).")] double indexEnd = 1)
        {
            // Follows the same rules as MM_LOOP, but only instanceSizeRange decides the result.
            // The name and maxSizeRange do not change it. With instanceSizeRange holding 4 and
            // index 6, the result is Math.Min(6, 4) = 4.
            if (index == 0)
            {
                index = 1;
            }

            if (indexStart == 0)
            {
                indexStart = 1;
            }
            if (indexEnd == 0)
            {
                indexEnd = 1;
            }
            if (index < 1)
            {
                return "Index should be 1 or greater.";
            }
            else if (instanceSizeRange.GetUpperBound(0) == 0 && instanceSizeRange.GetUpperBound(1) == 0)
            {
                // A single cell must give a positive count: text, an empty cell or 0 cannot serve
                // as the loop size.
                if (instanceSizeRange[0, 0] is string || instanceSizeRange[0, 0] is ExcelEmpty || (instanceSizeRange[0, 0] is double && (double)instanceSizeRange[0, 0] == 0))
                {
                    return "Reference cell can't be string, empty cell or zero";
                }
                else
                    return Math.Min(index, Convert.ToInt32(instanceSizeRange[0, 0]));
            }
            else if (instanceSizeRange.GetUpperBound(0) == 0)
            {
                // For a 1×N row the index counts columns. Past the last column, the message is
                // returned.
                if (index - 1 > instanceSizeRange.GetUpperBound(1))
                {
                    return "Index is greater than the range size";
                }
                else
                    return instanceSizeRange[0, (int)index - 1];
            }
            else
            {
                // For an N×1 column the index counts rows. Past the last row, the message is
                // returned.
                if (instanceSizeRange.GetUpperBound(1) == 0)
                {
                    if (index - 1 > instanceSizeRange.GetUpperBound(0))
                    {
                        return "Index is greater than the range size";
                    }
                    else
                        return instanceSizeRange[(int)index - 1, 0];
                }
                else
                {
                    // Ranges with several rows and several columns cannot define a loop order.
                    return "Range should be either 1*N or N*1 grid.";
                }
            }
        }

        /// <summary>
        /// Add Labels to target loop.
        /// </summary>
        [ExcelFunction(Description = "Add Labels to specific loop. Range should have only one column or only one row.", IsVolatile = false)]
        public static object MM_LOOPLABELS([ExcelArgument(Description = "Loop name.")] string name, [ExcelArgument(Description = "Range of loop labels.")] object[,] range,
                                           [ExcelArgument(Description = "(optional) Range index to be displayed in Excel (default=1).")] double index = 1)
        {
            // An omitted index (0) becomes 1. The name argument does not affect which label is
            // returned.
            if (index == 0)
                index = 1;
            // A single label cell is returned as it is, whatever the index.
            if (range.GetUpperBound(0) == 0 && range.GetUpperBound(1) == 0)
            {
                return range[0, 0];
            }
            else if (range.GetUpperBound(0) == 0)
            {
                // For a 1×N row the index counts columns, so with 3 labels index 4 is rejected.
                if (index - 1 > range.GetUpperBound(1))
                {
                    return "Index is greater than the range size";
                }
                else
                    return range[0, (int)index - 1];
            }
            else
            {
                // For an N×1 column the index counts rows. Any other shape is rejected below.
                if (range.GetUpperBound(1) == 0)
                {
                    if (index - 1 > range.GetUpperBound(0))
                    {
                        return "Index is greater than the range size";
                    }
                    else
                        return range[(int)index - 1, 0];
                }
                else
                {
                    return "Range should be either 1*N or N*1 grid.";
                }
            }
        }

        /// <summary>
        /// Concatenates target range with defined separator.
        /// </summary>
        [ExcelFunction(Description = "Concatenate target range with defined separator", IsVolatile = false)]
        public static object MM_CONCATENATE([ExcelArgument(Description = "Range to be concatenated")] object Cell,
                                            [ExcelArgument(Description = "Optional: separator to be used (default: '|')")] string Separator = "|")
        {
            // Convert Missing value to default
            if (String.IsNullOrEmpty(Separator))
            {
                Separator = "|";
            }
            // A single cell arrives as its value rather than as an array, so it is returned
            // unchanged without any separator.
            if (Cell is object[,])
            {
                // Items are joined row by row, left to right. For example, the 2×2 range a, b / c,
                // d with "|" gives "a|b|c|d".
                string str = "";
                object[,] cell_2 = (object[,])Cell;
                // firstItem keeps the separator between items only, so there is no leading or
                // trailing separator.
                bool firstItem = true;
                for (int i = 0; i <= cell_2.GetUpperBound(0); ++i)
                {
                    for (int j = 0; j <= cell_2.GetUpperBound(1); ++j)
                    {
                        if (!firstItem)
                        {
                            str += Separator;
                        }
                        else
                        {
                            firstItem = false;
                        }

                        // Non-text values use ToString, so numbers follow the current culture's
                        // format (1.5 can appear as "1,5").
                        if (!(cell_2[i, j] is string))
                        {
                            str += cell_2[i, j].ToString();
                        }
                        else
                        {
                            str += (string)cell_2[i, j];
                        }
                    }
                }

                return str;
            }
            else
            {
                return Cell;
            }
        }

        /// <summary>
        /// Obtains Mind result.
        /// </summary>
        [ExcelFunction(Description = "Get Solrotec Mind result.", IsVolatile = false)]
        public static object MM_RESULT([ExcelArgument(Description = "Target Cell.")] object Cell, [ExcelArgument(Description = "Dimension name.")] string Name = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index = 0.0,
                                       [ExcelArgument(Description = "Dimension name.")] string Name2 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index2 = 0.0,
                                       [ExcelArgument(Description = "Dimension name.")] string Name3 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index3 = 0.0,
                                       [ExcelArgument(Description = "Dimension name.")] string Name4 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index4 = 0.0,
                                       [ExcelArgument(Description = "Dimension name.")] string Name5 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index5 = 0.0,
                                       [ExcelArgument(Description = "Dimension name.")] string Name6 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index6 = 0.0,
                                       [ExcelArgument(Description = "Dimension name.")] string Name7 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index7 = 0.0,
                                       [ExcelArgument(Description = "Dimension name.")] string Name8 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index8 = 0.0,
                                       [ExcelArgument(Description = "Dimension name.")] string Name9 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index9 = 0.0,
                                       [ExcelArgument(Description = "Dimension name.")] string Name10 = "", [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index10 = 0.0)
        {
            // For a range, adds up every cell that is neither text nor blank. A single cell
            // arrives as its value and is returned unchanged. The Name/Index pairs do not affect
            // the result.
            if (Cell is object[,])
            {
                double sum = 0;
                object[,] oArray = (object[,])Cell;
                for (int i = 0; i <= oArray.GetUpperBound(0); ++i)
                {
                    for (int j = 0; j <= oArray.GetUpperBound(1); ++j)
                    {
                        // Text and empty cells are skipped, so labels and gaps inside the range do
                        // not break the sum.
                        if (!(oArray[i, j] is string) && !(oArray[i, j] is ExcelEmpty))
                        {
                            sum += Convert.ToDouble(oArray[i, j]);
                        }
                    }
                }

                // An all-text or all-blank range sums to 0.
                return sum;
            }
            else
            {
                return Cell;
            }
        }

        /// <summary>
        /// Standard Goal seek.
        /// </summary>
        [ExcelFunction(Description = "To be used in Mind model: goal seek on a target variable / source parameter.", IsVolatile = false)]
        public static double MM_GOALSEEK([ExcelArgument(Description = "Target cell to be optimized.")] double goalCell,
                                        [ExcelArgument(Description = "Target value.")] double goalValue,
                                        [ExcelArgument(Description = "Optional: Tolerance of the difference in the results.")] double tolerance,
                                        [ExcelArgument(Description = "Optional: max number of recursion allowed (default:20).")] double depth,
                                        [ExcelArgument(Description = "Type of the method (Newton, Bisection or Simple)")] string methodType,
                                        [ExcelArgument(Description = "Optional: Minimum value for the parameter. (Bisection method).")] double min,
                                        [ExcelArgument(Description = "Optional: Maximum value for the parameter. (Bisection method).")] double max,
                                        [ExcelArgument(Description = "Optional: Initial value of current cell.")] double initialValue)
        {
            // No search is performed here, and the given initial value is returned unchanged.
            return initialValue;
        }

        /// <summary>
        /// Custom Goal seek for multiple cells.
        /// </summary>
        [ExcelFunction(Description = "To be used in Mind model: goal seek on a target variable / source parameter.", IsVolatile = false)]
        public static object[] MM_CUSTOMGOALSEEK([ExcelArgument(Description = "Target cells to be optimized.")] object[] goalCells,
                                                [ExcelArgument(Description = "Range of initial values.")] object[] initialValues,
                                                [ExcelArgument(Description = "Conditional cells.")] object[] conditionCells,
                                                [ExcelArgument(Description = "Stop conditions.")] object[] stopConditions,
                                                [ExcelArgument(Description = "Optional: max number of recursion allowed (default:20).")] double depth)
        {
            // The initial values are returned unchanged, with one element per input element.
            return initialValues;
        }

        /// <summary>
        /// Returns the initial vector unchanged. None of the goal, bounds, tolerance or depth
        /// arguments affect the result.
        /// </summary>
        [ExcelFunction(Description = "To be used in Mind model: returns optimized vector by minimizing/maximizing target cell with initial vector and constrained vectors (if needed).", IsVolatile = false)]
        public static object MM_OPTIMIZE([ExcelArgument(Description = "Target cell to be optimized.")] double goalCell,
                                                [ExcelArgument(Description = "Optimisation method (Min or Max)")] string optiType,
                                                [ExcelArgument(Description = "Vector of initial values for variables")] object initialVector,
                                                [ExcelArgument(Description = "Optional: Vector of minimum values for variables.")] object minVector,
                                                [ExcelArgument(Description = "Optional: Vector of maximum values for variables.")] object maxVector,
                                                [ExcelArgument(Description = "Optional: Tolerance of the difference in the results.")] double tolerance,
                                                [ExcelArgument(Description = "Optional: max number of recursion allowed (default:20).")] double depth)
        {
            return initialVector;
        }
    }
}
