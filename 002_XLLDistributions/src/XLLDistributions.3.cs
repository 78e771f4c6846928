/*
 * Exposes Excel worksheet functions through Excel-DNA attributes. Most of them pass their range
 * arguments unchanged to shared helpers of the partial class: GenericReadTable, AddAllRanges,
 * Filter, FilterDim, SetSize and MMRange. The horizontal and vertical union functions differ only
 * in the boolean given to AddAllRanges, and the filter and duplicate-removal functions differ only
 * in the boolean given to Filter. The grouping function does its own work. It builds one composite
 * text key per key row and accumulates numeric value cells per group in an OriginalKeyValues
 * entry. It then turns mixed-type key columns into text, sorts the groups with CompareGroupKey and
 * returns a keys-plus-values grid through MMRange.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ExcelDna.Integration;

namespace XLLDistributions
{
	
	public partial class XLLDistributions
	{
		#region Read table and ranges tools
		
		/// <summary>
		/// Passes the table, the header and the six comparison ranges to GenericReadTable in the
		/// same order, with true as the last argument. What that flag changes is decided inside
		/// GenericReadTable.
		/// </summary>
		[ExcelFunction(Description = "Returns the range of elements of the table corresponding to the combination of criteria, checking these criteria in first column. Returns NaN if nothing corresponds to the criterias.", IsVolatile = false)]
		public static object MM_READTABLENAN([ExcelArgument(Description = "Range containing the whole table, including headers", AllowReference = true)] object[,] rangeTable,
			[ExcelArgument(Description = "Field to be returned")]object header,
			[ExcelArgument(Description = "First range, to be tested in first column of the table", AllowReference = true)] object[,] comparison1,
			[ExcelArgument(Description = "Second range, to be tested in second column of the table", AllowReference = true)] object[,] comparison2,
			[ExcelArgument(Description = "Third range, to be tested in third column of the table", AllowReference = true)] object[,] comparison3,
			[ExcelArgument(Description = "Fourth range, to be tested in fourth column of the table", AllowReference = true)] object[,] comparison4,
			[ExcelArgument(Description = "Fifth range, to be tested in fifth column of the table", AllowReference = true)] object[,] comparison5,
			[ExcelArgument(Description = "Sixth range, to be tested in sixth column of the table", AllowReference = true)] object[,] comparison6)
		{
			// The comparison ranges keep their positions, so comparisonN is always the Nth
			// criterion that GenericReadTable receives.
			return GenericReadTable(rangeTable, header, comparison1, comparison2, comparison3, comparison4, comparison5, comparison6, true);
		}
		
		#endregion
		
		#region Array tools
		
		/// <summary>
		/// The fifteen ranges go to AddAllRanges in parameter order, so the order the user lists
		/// them in is the order that AddAllRanges receives.
		/// </summary>
		[ExcelFunction(Description = "Unions 2-3 ranges horizontally (is not supposed to be used inside another function).", IsVolatile = false)]
		public static object MM_HUNION(
			[ExcelArgument(Description = "1st Range to filter according to the key", AllowReference = true)]object[,] rangeOutput,
			[ExcelArgument(Description = "2nd Range to filter according to the key", AllowReference = true)]object[,] rangeOutput2,
			[ExcelArgument(Description = "3d Range to filter according to the key", AllowReference = true)]object[,] rangeOutput3,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput4,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput5,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput6,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput7,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput8,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput9,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput10,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput11,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput12,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput13,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput14,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput15)
		{
			// The leading true is the only thing that separates this call from the one in
			// MM_VUNION.
			var res = AddAllRanges(true, rangeOutput, rangeOutput2, rangeOutput3, rangeOutput4, rangeOutput5, rangeOutput6, rangeOutput7, rangeOutput8, rangeOutput9, rangeOutput10, rangeOutput11, rangeOutput12, rangeOutput13, rangeOutput14, rangeOutput15);
			// The combined array goes back to Excel through MMRange with true, the same way the
			// other array-returning functions here return their results.
			return MMRange(res, true);
		}
		
		/// <summary>
		/// Same body as MM_HUNION except for the boolean handed to AddAllRanges.
		/// </summary>
		[ExcelFunction(Description = "Unions 2-3 ranges vertically (is not supposed to be used inside another function).", IsVolatile = false)]
		public static object MM_VUNION(
			[ExcelArgument(Description = "1st Range to filter according to the key", AllowReference = true)]object[,] rangeOutput,
			[ExcelArgument(Description = "2nd Range to filter according to the key", AllowReference = true)]object[,] rangeOutput2,
			[ExcelArgument(Description = "3d Range to filter according to the key", AllowReference = true)]object[,] rangeOutput3,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput4,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput5,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput6,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput7,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput8,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput9,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput10,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput11,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput12,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput13,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput14,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] rangeOutput15)
		{
			// Passing false here, where MM_HUNION passes true, is what selects the other direction
			// of joining inside AddAllRanges.
			var res = AddAllRanges(false, rangeOutput, rangeOutput2, rangeOutput3, rangeOutput4, rangeOutput5, rangeOutput6, rangeOutput7, rangeOutput8, rangeOutput9, rangeOutput10, rangeOutput11, rangeOutput12, rangeOutput13, rangeOutput14, rangeOutput15);
			return MMRange(res, true);
		}
		
		#endregion
		
		#region Filters
		
		/// <summary>
		/// Key and the fifteen output ranges go to Filter with false as the second argument.
		/// MM_REMOVEDUPLICATES makes the same call with true.
		/// </summary>
		[ExcelFunction(Description = "Filters the desired ranges according to the first column range or row range (is not supposed to be used inside another function)", IsVolatile = false)]
		public static object MM_FILTER(
			[ExcelArgument(Description = "Range indicating which row or column to keep based on 1 and 0 (must be a 1 column or 1 row range)", AllowReference = true)]object[,] Key,
			[ExcelArgument(Description = "1st Range to filter according to the key", AllowReference = true)]object[,] Output1,
			[ExcelArgument(Description = "2nd Range to filter according to the key", AllowReference = true)]object[,] Output2,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output3,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output4,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output5,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output6,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output7,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output8,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output9,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output10,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output11,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output12,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output13,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output14,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output15)
		{
			// The false flag is the only difference from MM_REMOVEDUPLICATES, so any change to
			// Filter's signature affects both functions.
			return Filter(Key, false, Output1, Output2, Output3, Output4, Output5, Output6, Output7, Output8, Output9, Output10, Output11, Output12, Output13, Output14, Output15);
		}
		
		/// <summary>
		/// Unlike MM_FILTER, this passes no boolean flag and calls FilterDim instead of Filter. The
		/// key and output ranges keep their order.
		/// </summary>
		[ExcelFunction(Description = "Filters the desired rows according to the key row parameter. Both rows need to have the same dimensions. Returns a result without dimensions as dimensions are flattened. (is not supposed to be used inside another function)", IsVolatile = false)]
		public static object MM_FILTERDIM(
			[ExcelArgument(Description = "Cell indicating which rows to keep based on 1 and 0", AllowReference = true)]object[,] Key,
			[ExcelArgument(Description = "1st Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output1,
			[ExcelArgument(Description = "2nd Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output2,
			[ExcelArgument(Description = "Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output3,
			[ExcelArgument(Description = "Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output4,
			[ExcelArgument(Description = "Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output5,
			[ExcelArgument(Description = "Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output6,
			[ExcelArgument(Description = "Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output7,
			[ExcelArgument(Description = "Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output8,
			[ExcelArgument(Description = "Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output9,
			[ExcelArgument(Description = "Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output10,
			[ExcelArgument(Description = "Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output11,
			[ExcelArgument(Description = "Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output12,
			[ExcelArgument(Description = "Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output13,
			[ExcelArgument(Description = "Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output14,
			[ExcelArgument(Description = "Row to filter on all dimensions according to the key", AllowReference = true)]object[,] Output15)
		{
			// Output1 through Output15 reach FilterDim in the same order as the parameters.
			return FilterDim(Key, Output1, Output2, Output3, Output4, Output5, Output6, Output7, Output8, Output9, Output10, Output11, Output12, Output13, Output14, Output15);
		}
		
		/// <summary>
		/// Shares Filter with MM_FILTER and differs only in the true passed as its second argument.
		/// </summary>
		[ExcelFunction(Description = "Removes duplicates from the key range and filters the output ranges accordingly (is not supposed to be used inside another function).", IsVolatile = false)]
		public static object MM_REMOVEDUPLICATES(
			[ExcelArgument(Description = "Filters the desired ranges according to the first column range or row range (is not supposed to be used inside another function)", AllowReference = true)]object[,] Key,
			[ExcelArgument(Description = "1st Range to filter according to the key", AllowReference = true)]object[,] Output1,
			[ExcelArgument(Description = "2nd Range to filter according to the key", AllowReference = true)]object[,] Output2,
			[ExcelArgument(Description = "3d Range to filter according to the key", AllowReference = true)]object[,] Output3,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output4,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output5,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output6,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output7,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output8,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output9,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output10,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output11,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output12,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output13,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output14,
			[ExcelArgument(Description = "Range to filter according to the key", AllowReference = true)]object[,] Output15)
		{
			// The true flag is what separates this call from MM_FILTER's.
			return Filter(Key, true, Output1, Output2, Output3, Output4, Output5, Output6, Output7, Output8, Output9, Output10, Output11, Output12, Output13, Output14, Output15);
		}

		#endregion

		#region Grid tools

		/// <summary>
		/// IsMacroType = true registers the function with macro-sheet rights in Excel-DNA. The body
		/// relies on this when it queries its caller.
		/// </summary>
		[ExcelFunction(Description= "Cell inside target grid (is not supposed to be used inside another function).", IsMacroType = true)]
		public static object MM_SETSIZE([ExcelArgument(Description = "Number of rows")]double nbRows,
										[ExcelArgument(Description = "Number of columns")]double nbCols)
		{
			// xlfCaller returns the reference of the calling cell, and the as cast gives null when
			// the caller is not an ExcelReference. nbRows and nbCols stay doubles because Excel
			// passes numbers as doubles. The four trailing booleans are fixed for this function.
			return SetSize(XlCall.Excel(XlCall.xlfCaller) as ExcelReference, nbRows, nbCols, false, false, true, true);
		}

		#endregion

		#region Flatten range based on dimensions
		
		/// <summary>
		/// The body reads only keys and returns it through MMRange with true. The withLoopKeys,
		/// name and index parameters do not take part in this body.
		/// </summary>
		[ExcelFunction(Description = "Flattens all dimensions of target range into one single table", IsMacroType = true)]
		public static object MM_FLATTENDIM([ExcelArgument(Description = "Range that we will flatten.")]object[,] keys,
		                                   [ExcelArgument(Description = "True: insert one column for each dimension to identify the current dimension(s) of each line, False: don't do anything else.")]bool withLoopKeys = false,
		                                   [ExcelArgument(Description = "Dimension name.")]string Name = "",
		                                   [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index = 0,
		                                   [ExcelArgument(Description = "Dimension name.")]string Name2 = "",
		                                   [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index2 = 0,
		                                   [ExcelArgument(Description = "Dimension name.")]string Name3 = "",
		                                   [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index3 = 0,
		                                   [ExcelArgument(Description = "Dimension name.")]string Name4 = "",
		                                   [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index4 = 0,
		                                   [ExcelArgument(Description = "Dimension name.")]string Name5 = "",
		                                   [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index5 = 0,
		                                   [ExcelArgument(Description = "Dimension name.")]string Name6 = "",
		                                   [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index6 = 0,
		                                   [ExcelArgument(Description = "Dimension name.")]string Name7 = "",
		                                   [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index7 = 0,
		                                   [ExcelArgument(Description = "Dimension name.")]string Name8 = "",
		                                   [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index8 = 0,
		                                   [ExcelArgument(Description = "Dimension name.")]string Name9 = "",
		                                   [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index9 = 0,
		                                   [ExcelArgument(Description = "Dimension name.")]string Name10 = "",
		                                   [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index10 = 0)
		{
			// The keys array goes to MMRange unchanged.
			return MMRange(keys, true);
		}
		
		#endregion
		
		#region Group By
		
		/// <summary>
		/// Example with SUM: key rows A, B, A and one value column 1, 2, 3 give two groups, A with
		/// 1 + 3 = 4 and B with 2. With MIN, A gives 1; with AVG, A gives 4 / 2 = 2. The rows come
		/// back sorted by CompareGroupKey, with the key columns followed by the value columns.
		/// </summary>
		[ExcelFunction(Description = "Groups all values based on keys and according to choosen grouping type (SUM, AVG, MIN, MAX).", IsMacroType = true)]
		public static object MM_GROUPBY([ExcelArgument(Description = "Keys range based on which we perform grouping.")]object[,] keys,
		                                [ExcelArgument(Description = "Values range that we group based on grouping type.")]object[,] values,
		                                [ExcelArgument(Description = "Type of grouping (SUM, AVG, MIN, MAX). Default is SUM.")]string type = "SUM",
		                                [ExcelArgument(Description = "Dimension name.")]string Name = "",
		                                [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index = 0,
		                                [ExcelArgument(Description = "Dimension name.")]string Name2 = "",
		                                [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index2 = 0,
		                                [ExcelArgument(Description = "Dimension name.")]string Name3 = "",
		                                [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index3 = 0,
		                                [ExcelArgument(Description = "Dimension name.")]string Name4 = "",
		                                [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index4 = 0,
		                                [ExcelArgument(Description = "Dimension name.")]string Name5 = "",
		                                [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index5 = 0,
		                                [ExcelArgument(Description = "Dimension name.")]string Name6 = "",
		                                [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index6 = 0,
		                                [ExcelArgument(Description = "Dimension name.")]string Name7 = "",
		                                [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index7 = 0,
		                                [ExcelArgument(Description = "Dimension name.")]string Name8 = "",
		                                [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index8 = 0,
		                                [ExcelArgument(Description = "Dimension name.")]string Name9 = "",
		                                [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index9 = 0,
		                                [ExcelArgument(Description = "Dimension name.")]string Name10 = "",
		                                [ExcelArgument(Description = "Dimension index (starting from 1).")]double Index10 = 0)
		{
			// Only row counts must match, because row i of keys labels row i of values. Column
			// counts may differ. On a mismatch the function returns a text message that Excel
			// shows in the cell.
			if (keys.GetLength(0) != values.GetLength(0))
				return "For correct GroupBy rows should have same size.";
			
			// An empty type defaults to SUM. Any other string that is not exactly "MIN" or "MAX"
			// also reaches the summing branch below.
			if (type == string.Empty)
				type = "SUM";
			
			// The dictionary maps the composite text key to the group's accumulators, so rows with
			// equal key text merge into one group.
			var output = new Dictionary<string, OriginalKeyValues>();
			for (int i=0; i<keys.GetLength(0); i++)
			{
				// The key joins each key cell's ToString with a ¤ after it. A row of "X" and 2.0
				// becomes "X¤2¤" before trimming.
				var key = string.Empty;
				for(int j=0; j<keys.GetLength(1);j++)
				{
					key = key + keys[i,j].ToString() + "¤";
				}
				// Drops the trailing separator, so "X¤2¤" becomes "X¤2". This needs at least one
				// key column to leave a character to remove.
				key = key.Remove(key.Length -1, 1);
				
				// Only the first row of a group creates its entry. Later rows with the same key
				// text add to the existing accumulators.
				if (!output.ContainsKey(key))
				{
					// The original cell objects are kept, not their text, so numeric keys stay
					// doubles for the type check and the sort further down.
					var keysArray = new List<object>();
					for(int j=0; j<keys.GetLength(1);j++)
					{
						keysArray.Add(keys[i,j]);
					}
					// Both arrays have one slot per value column and start at zero. A value column
					// with no numeric cell therefore ends with 0 in every mode.
					var originalKeyValue = new OriginalKeyValues() {
						GroupKeys = keysArray,
						AccumCounter = new int[values.GetLength(1)],
						NumberValues = new double[values.GetLength(1)]
					};
					output.Add(key, originalKeyValue);
				}
				
				// Each value column is folded into its own slot j, independently of the other
				// value columns.
				for(int j=0; j<values.GetLength(1);j++)
				{
					var val = values[i,j];
					// Only double cells count. Text, booleans, errors and empty cells add nothing
					// to the counter or the total, so they do not lower an AVG or count as 0 for
					// MIN.
					if (val is double)
					{
						var elem = output[key];
						// AccumCounter counts the numeric cells of each value column in the
						// group. AVG divides by it, and MIN/MAX use it to spot the column's first
						// numeric cell.
						elem.AccumCounter[j]++;
						// The type check is an exact, case-sensitive string match, so "min" falls
						// through to summing.
						if (type == "MIN")
						{
							// On the first numeric cell the value replaces the zero start. Without
							// this, a group whose numbers are all positive would report MIN as 0.
							if (elem.AccumCounter[j] == 1)
								elem.NumberValues[j] = (double)val;
							else
								elem.NumberValues[j] = Math.Min((double)val, elem.NumberValues[j]);
						} else if (type == "MAX")
						{
							// Same first-cell rule as MIN. Without it, a group whose numbers are
							// all negative would report MAX as 0.
							if (elem.AccumCounter[j] == 1)
								elem.NumberValues[j] = (double)val;
							else
								elem.NumberValues[j] = Math.Max((double)val, elem.NumberValues[j]);
						}
						else 
							elem.NumberValues[j] += (double)val;
						// Stores the entry back under the same key after its arrays have been
						// updated.
						output[key] = elem;
					}
				}
			}
			
			// Checks each key column across all groups. A column stays as it is only if every
			// group holds a double or null there. Otherwise the whole column is turned into text,
			// so all groups carry the same kind of value before sorting.
			for (int j=0; j<keys.GetLength(1);j++)
			{
				var isDouble = true;

				foreach (var elem in output)
				{
					
					// One non-null, non-double key, such as text or a boolean, is enough to mark
					// the column as mixed. The scan stops at that point.
					if (elem.Value.GroupKeys[j] != null && !(elem.Value.GroupKeys[j] is double))
					{
						isDouble = false;
						break;
					}
				}
				
				if (!isDouble)
				{
					foreach (var elem in output)
					{
						// In a mixed column, null becomes an empty string and other values become
						// their ToString. Keys 3.0 and "A" become "3" and "A".
						elem.Value.GroupKeys[j] = (elem.Value.GroupKeys[j] == null) ? string.Empty : elem.Value.GroupKeys[j].ToString();
					}
				}
			}
			
			// Groups are ordered by their OriginalKeyValues with the CompareGroupKey comparer.
			// LINQ OrderBy is stable, so groups that compare equal keep their dictionary
			// enumeration order.
			var result = output.OrderBy(x => x.Value, new CompareGroupKey());
			// One row per distinct group. The width is the key columns plus the value columns, so
			// three key columns and two value columns give five output columns.
			var outputRes = new object[output.Count, keys.GetLength(1) + values.GetLength(1)];
			
			var count = 0;
			// count is the output row and advances once per group in sorted order.
			foreach (var elem in result)
			{
				var counter = 0;
				
				// counter runs across the row. The key cells fill the leftmost columns, and the
				// value slots continue from the same counter.
				foreach(var key in elem.Value.GroupKeys)
					outputRes[count,counter++] = key;
				
				for (int j = 0; j < elem.Value.NumberValues.Length; j++)
				{
					var value = elem.Value.NumberValues[j];
					// AVG is applied only here, after all the summing, by dividing each slot by
					// its column's counter. The zero check stops a division by zero for a column
					// that had no numeric cells, and such a column keeps its sum of 0.
					if (type == "AVG" && elem.Value.AccumCounter[j] != 0)
						value = value / elem.Value.AccumCounter[j];
					// The written value is the sum, minimum or maximum, or for AVG the quotient.
					// Example: a slot of 9 with a counter of 3 writes 3.
					outputRes[count,counter++] = value;
				}
				
				count++;
			}
			
			// The filled grid goes back to Excel through MMRange with true, like the other array
			// results in this class.
			return MMRange(outputRes, true);
		}
		#endregion
	}
}
