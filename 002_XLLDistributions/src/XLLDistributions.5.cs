/*
 * Excel worksheet functions, registered through Excel-DNA attributes, that let a workbook compute
 * in plain Excel: single-simulation risk measures, table and row or column discovery from a
 * starting cell, a first-TRUE selector, pass-through calls to Excel's own lookup functions, an LEI
 * checksum test, user and time values from the local environment, and sorting of a range's values.
 * No function here writes shared state, so call order does not matter. The range functions all
 * route through GetLastCell, with its first flag picking rows (true) or columns (false) as
 * MM_TABLE pairs them. The three sort functions share one pipeline: flatten the input, order it
 * with SelectOrdered, and reshape it with ToCorrectArray, while GetBooleanFromObject turns the
 * order argument into the direction flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExcelDna.Integration;

namespace XLLDistributions
{
    public partial class XLLDistributions
    {
        /// <summary>
        /// Gives the chosen risk measure for one sampled value. With only one simulation the
        /// distribution is the single point value itself, so the mean, VaR and TVaR at any quantile
        /// all equal it, the standard deviation is 0, and the ruin probability can only be 0 or 1.
        /// </summary>
        [ExcelFunction(Description = "To be used in Mind mode: return the desired risk measure. In Excel as there is only one simulation return the risk measures for just 1 simulation", IsVolatile = false)]
        public static object MM_RM(
            [ExcelArgument(Description = "Reference to the cell for which to calculate the risk measure")] double value,
            [ExcelArgument(Description = "Name of the Risk measure to be used (Mean, StdDev, VaR, TVaR, RuinProb)")] string RM,
            [ExcelArgument(Description = "In case of VaR and TVar: quantile desired. In case of RuinProb: ruin limit value. Otherwise unused")] double param = 0.0,
            [ExcelArgument(Description = "Dimension name.")] string Name = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index = 0,
            [ExcelArgument(Description = "Dimension name.")] string Name2 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index2 = 0,
            [ExcelArgument(Description = "Dimension name.")] string Name3 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index3 = 0,
            [ExcelArgument(Description = "Dimension name.")] string Name4 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index4 = 0,
            [ExcelArgument(Description = "Dimension name.")] string Name5 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index5 = 0,
            [ExcelArgument(Description = "Dimension name.")] string Name6 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index6 = 0,
            [ExcelArgument(Description = "Dimension name.")] string Name7 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index7 = 0,
            [ExcelArgument(Description = "Dimension name.")] string Name8 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index8 = 0,
            [ExcelArgument(Description = "Dimension name.")] string Name9 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index9 = 0,
            [ExcelArgument(Description = "Dimension name.")] string Name10 = "",
            [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index10 = 0)
        {
            // ToUpper makes the match case-insensitive, so "ruinprob" and "RuinProb" both land
            // here. Only RuinProb and StdDev get special handling; every other name takes the
            // final branch.
            if (RM.ToUpper() == "RUINPROB")
            {
                // Ruin means falling strictly below the limit held in param. For example, value 50
                // with param 100 returns 1, while value 100 with param 100 returns 0.
                if (value < param)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else if (RM.ToUpper() == "STDDEV")
            {
                // A single outcome has no spread, so the standard deviation is zero whatever the
                // value.
                return 0;
            }
            else
            {
                // Mean, VaR, TVaR and any unrecognised or misspelled measure name all return the
                // input value unchanged, so a typo in RM gives no error.
                return value;
            }
        }

        /// <summary>
        /// Builds a reference to a block whose top-left corner is the given cell. The bottom edge
        /// comes from one GetLastCell row lookup and the right edge from one column lookup, both
        /// starting at that cell.
        /// </summary>
        [ExcelFunction(Description = "Returns the range corresponding to the full table, starting from selected cell. The table should contain no empty cell in first row and first column", IsVolatile = false)]
        public static object MM_TABLE(
            [ExcelArgument(AllowReference = true, Description = "First cell of the table to be returned")]object cell)
        {
            // A typed constant or a computed value arrives as something other than an
            // ExcelReference, and the caller gets a text message rather than an Excel error.
            if (!(cell is ExcelReference)) return "Please select a cell";
            var cellExcel = (ExcelReference)cell;
            int maxRow;
            // The first flag is true for the row lookup here and false for the column lookup
            // below; the second flag is false because only the out value is needed.
            GetLastCell(cell, out maxRow, true, false);
            int maxColumn;
            GetLastCell(cell, out maxColumn, false, false);

            // ExcelReference bounds are zero-based and inclusive. Subtracting one from each out
            // value gives the last row and column, so the code treats those values as one-based
            // positions. The sheet is taken from the input cell, so the result stays on that
            // sheet.
            return new ExcelReference(cellExcel.RowFirst, maxRow - 1, cellExcel.ColumnFirst, maxColumn - 1, cellExcel.SheetId);
        }

        /// <summary>
        /// Returns the object produced by GetLastCell itself, with the row flag and the second flag
        /// both true. MM_LASTROWCELL makes the same row lookup with the second flag false.
        /// </summary>
        [ExcelFunction(Description = "Return full non-empty column range starting at the target cell or range", IsVolatile = false)]
        public static object MM_COLUMN(
            [ExcelArgument(AllowReference = true, Description = "Target cell or range")]object cell)
        {
            int maxRow;
            return GetLastCell(cell, out maxRow, true, true);
        }

        /// <summary>
        /// The column counterpart of MM_COLUMN: the same call with the first flag false, returning
        /// GetLastCell's object instead of its out value.
        /// </summary>
        [ExcelFunction(Description = "Return full non-empty row range starting at the target cell or range", IsVolatile = false)]
        public static object MM_ROW(
            [ExcelArgument(AllowReference = true, Description = "Target cell or range")]object cell)
        {
            int maxCol;
            return GetLastCell(cell, out maxCol, false, true);
        }

        /// <summary>
        /// Returns the position from GetLastCell's out parameter and discards the object it
        /// returns. The flags match MM_TABLE's row lookup, which takes one off the same value to
        /// get a zero-based row.
        /// </summary>
        [ExcelFunction(Description = "Returns the index of the last non empty column in the grid.", IsVolatile = false)]
        public static object MM_LASTROW(
            [ExcelArgument(AllowReference = true, Description = "Cell inside the target grid.")]object cell)
        {
            int i;
            GetLastCell(cell, out i, true, false);
            return i;
        }

        /// <summary>
        /// Makes the same call as MM_LASTROW but returns GetLastCell's object instead of the
        /// position.
        /// </summary>
        [ExcelFunction(Description = "Returns the cell of the last non empty column in the grid.", IsVolatile = false)]
        public static object MM_LASTROWCELL(
            [ExcelArgument(AllowReference = true, Description = "Cell inside the target grid.")]object cell)
        {
            int i;
            return GetLastCell(cell, out i, true, false);
        }

        /// <summary>
        /// Column lookup with both flags false, as in MM_TABLE. Only the out value is returned.
        /// </summary>
        [ExcelFunction(Description = "Returns the index of the last non empty column in the grid.", IsVolatile = false)]
        public static object MM_LASTCOLUMN(
            [ExcelArgument(AllowReference = true, Description = "Cell inside the target grid.")]object cell)
        {
            int i;
            GetLastCell(cell, out i, false, false);
            return i;
        }

        /// <summary>
        /// Returns GetLastCell's object from a column lookup (first flag false), not from a row
        /// lookup.
        /// </summary>
        [ExcelFunction(Description = "Returns the cell of the last non empty row in the grid.", IsVolatile = false)]
        public static object MM_LASTCOLUMNCELL(
            [ExcelArgument(AllowReference = true, Description = "Cell inside the target grid.")]object cell)
        {
            int i;
            return GetLastCell(cell, out i, false, false);
        }

        /// <summary>
        /// Takes up to twelve condition and result pairs and returns the result paired with the
        /// first TRUE condition. Excel-DNA passes omitted arguments as ExcelMissing, so the
        /// trailing unused pairs are harmless.
        /// </summary>
        [ExcelFunction(Description = "Returns a value that corresonds to the first TRUE condition.", IsVolatile = false)]
        public static object IFS(
            [ExcelArgument(Description = "Condition that evaluates to TRUE or FALSE.")] object condition1,
            [ExcelArgument(Description = "Result to be returned if corresponding logical test evaluates to TRUE.")] object cell1,
            [ExcelArgument(Description = "Condition that evaluates to TRUE or FALSE.")] object condition2,
            [ExcelArgument(Description = "Result to be returned if corresponding logical test evaluates to TRUE.")] object cell2,
            [ExcelArgument(Description = "Condition that evaluates to TRUE or FALSE.")] object condition3,
            [ExcelArgument(Description = "Result to be returned if corresponding logical test evaluates to TRUE.")] object cell3,
            [ExcelArgument(Description = "Condition that evaluates to TRUE or FALSE.")] object condition4,
            [ExcelArgument(Description = "Result to be returned if corresponding logical test evaluates to TRUE.")] object cell4,
            [ExcelArgument(Description = "Condition that evaluates to TRUE or FALSE.")] object condition5,
            [ExcelArgument(Description = "Result to be returned if corresponding logical test evaluates to TRUE.")] object cell5,
            [ExcelArgument(Description = "Condition that evaluates to TRUE or FALSE.")] object condition6,
            [ExcelArgument(Description = "Result to be returned if corresponding logical test evaluates to TRUE.")] object cell6,
            [ExcelArgument(Description = "Condition that evaluates to TRUE or FALSE.")] object condition7,
            [ExcelArgument(Description = "Result to be returned if corresponding logical test evaluates to TRUE.")] object cell7,
            [ExcelArgument(Description = "Condition that evaluates to TRUE or FALSE.")] object condition8,
            [ExcelArgument(Description = "Result to be returned if corresponding logical test evaluates to TRUE.")] object cell8,
            [ExcelArgument(Description = "Condition that evaluates to TRUE or FALSE.")] object condition9,
            [ExcelArgument(Description = "Result to be returned if corresponding logical test evaluates to TRUE.")] object cell9,
            [ExcelArgument(Description = "Condition that evaluates to TRUE or FALSE.")] object condition10,
            [ExcelArgument(Description = "Result to be returned if corresponding logical test evaluates to TRUE.")] object cell10,
            [ExcelArgument(Description = "Condition that evaluates to TRUE or FALSE.")] object condition11,
            [ExcelArgument(Description = "Result to be returned if corresponding logical test evaluates to TRUE.")] object cell11,
            [ExcelArgument(Description = "Condition that evaluates to TRUE or FALSE.")] object condition12,
            [ExcelArgument(Description = "Result to be returned if corresponding logical test evaluates to TRUE.")] object cell12
            )
        {
            // The two lists are built in the same order, so index i always pairs condition i with
            // result i.
            var conditions = new List<object> { condition1, condition2, condition3, condition4, condition5, condition6, condition7, condition8, condition9, condition10, condition11, condition12 };
            var cells = new List<object> { cell1, cell2, cell3, cell4, cell5, cell6, cell7, cell8, cell9, cell10, cell11, cell12 };
            for (int i = 0; i < conditions.Count; i++)
            {
                var condition = conditions[i];
                var cell = cells[i];
                // Conditions are read in order, and the first given one that is not a bool ends
                // the search with #VALUE!, even when a later pair would be TRUE. An omitted
                // condition arrives as ExcelMissing and is passed over.
                if (condition is bool castedCondition)
                {
                    // The loop returns at the first TRUE, so later pairs are never read. With
                    // condition1 FALSE, condition2 TRUE and cell2 equal to 5, the result is 5 even
                    // if condition3 is also TRUE.
                    if (castedCondition)
                        return cell is ExcelMissing ? ifsErrorMissingResultValue : cell;
                }
                else if (!(condition is ExcelMissing))
                    return ExcelError.ExcelErrorValue;
            }
            // Reached when every condition is FALSE or omitted, including a call with no pairs at
            // all.
            return ExcelError.ExcelErrorNA;
        }

        /// <summary>
        /// Hands the lookup to Excel's built-in MATCH through the C API. Because lookup_array is
        /// declared object[,], Excel-DNA passes the range's values, not a reference to it.
        /// </summary>
        [ExcelFunction(Description = "MM_MATCHOPTIMIZED function (can produce circular reference when badly used).", IsVolatile = false)]
        public static object MM_MATCHOPTIMIZED(
            [ExcelArgument(Description = "The value that you want to match in lookup_array.")] object lookup_value,
            [ExcelArgument(Description = "The range of cells being searched.")] object[,] lookup_array,
            [ExcelArgument(Description = "Optional. The number -1, 0, or 1. The match_type argument specifies how Excel matches lookup_value with values in lookup_array. The default value for this argument is 1.")] object match_type)
        {
            // All three arguments are passed through as they are, so an omitted match_type reaches
            // Excel as a missing argument and Excel applies its own default. Any error MATCH
            // produces, such as #N/A, is returned unchanged.
            return XlCall.Excel(XlCall.xlfMatch, lookup_value, lookup_array, match_type);
        }

        [ExcelFunction(Description = "MM_HLOOKUPOPTIMIZED. Searches for a value in the top row of a table or an array of values, and then returns a value in the same column from a row you specify in the table or array. (can produce circular reference when badly used)", IsVolatile = false)]
        public static object MM_HLOOKUPOPTIMIZED(
            [ExcelArgument(Description = "The value to be found in the first row of the table. Lookup_value can be a value, a reference, or a text string.")] object lookup_value,
            [ExcelArgument(Description = "Table of information in which data is looked up. Use a reference to a range or a range name.")] object[,] table_array,
            [ExcelArgument(Description = "he row number in table_array from which the matching value will be returned.")] object row_index_num,
            [ExcelArgument(Description = "Optional. A logical value that specifies whether you want HLOOKUP to find an exact match or an approximate match.")] object range_lookup)
        {
            // Same pass-through pattern as MM_MATCHOPTIMIZED, calling Excel's HLOOKUP with the
            // table supplied as an array of values.
            return XlCall.Excel(XlCall.xlfHlookup, lookup_value, table_array, row_index_num, range_lookup);
        }

        [ExcelFunction(Description = "MM_VLOOKUPOPTIMIZED when you need to find things in a table or a range by row (can produce circular reference when badly used).", IsVolatile = false)]
        public static object MM_VLOOKUPOPTIMIZED(
            [ExcelArgument(Description = "The value you want to look up.")] object lookup_value,
            [ExcelArgument(Description = "The range of cells in which the VLOOKUP will search for the lookup_value and the return value. ")] object[,] table_array,
            [ExcelArgument(Description = "The column number (starting with 1 for the left-most column of table_array) that contains the return value.")] object col_index_num,
            [ExcelArgument(Description = "Optional. A logical value that specifies whether you want VLOOKUP to find an approximate or an exact match")] object range_lookup)
        {
            // Same pass-through pattern, calling Excel's VLOOKUP. Bounds on col_index_num and the
            // choice of exact or approximate match are left to Excel.
            return XlCall.Excel(XlCall.xlfVlookup, lookup_value, table_array, col_index_num, range_lookup);
        }

        /// <summary>
        /// Tests an LEI with the ISO 7064 MOD 97-10 check: letters are turned into two-digit
        /// numbers, and the resulting digit string must leave remainder 1 when divided by 97. The
        /// result is 1 or 0 as a double, not a bool.
        /// </summary>
        [ExcelFunction(Description = "Checks if LEI code is a valid code.", IsVolatile = false)]
        public static object MM_CHECKLEI(
            [ExcelArgument(Description = "LEI code to check.")] object leiCodeValue)
        {
            // Null and empty input both become an empty string, which then fails the length test
            // and returns 0.
            string lei = leiCodeValue?.ToString() ?? string.Empty;
            // Only exactly 20 characters can pass. Surrounding spaces are not trimmed, so a padded
            // code fails here.
            if (string.IsNullOrEmpty(lei) || lei.Length != 20) return 0d;

            // The last two characters are the check digits, which must lie between 02 and 98.
            string checkDigitsPart = lei.Substring(lei.Length - 2);

            // Non-numeric check digits, and the values 00, 01 and 99, fail before the full
            // checksum is computed.
            if (!int.TryParse(checkDigitsPart, out int checkDigits) || checkDigits < 2 || checkDigits > 98) return 0d;

            var sb = new StringBuilder();
            // The loop walks the whole code, check digits included, and builds the numeric string
            // the checksum runs on.
            foreach (char c in lei)
            {
                int cInt = (int)c;
                // Digits are copied as they are. An uppercase letter becomes its code minus 55, so
                // 'A' (65) gives 10 and 'Z' (90) gives 35; "AB" expands to "1011". Lowercase
                // letters and any other character end the check with 0.
                if (cInt >= (int)'0' && cInt <= (int)'9') sb.Append(c);
                else if (cInt >= (int)'A' && cInt <= (int)'Z') sb.Append(cInt - 55);
                else return 0d;
            }
            // Each letter adds two digits, so the string can reach 38 digits. That is far beyond
            // the range of long, which is why BigInteger is used; parsing cannot fail because only
            // ASCII digits were appended.
            System.Numerics.BigInteger leiNumber = System.Numerics.BigInteger.Parse(sb.ToString());

            // A valid code leaves remainder exactly 1. For the short string "1011", the remainder
            // is 1011 − 970 = 41, so such a value would fail.
            var remainder = System.Numerics.BigInteger.Remainder(leiNumber, 97);
            return remainder == 1 ? 1d : 0d;
        }

        /// <summary>
        /// Environment.UserName is the operating-system logon name of the user running the Excel
        /// process.
        /// </summary>
        [ExcelFunction(Description = "Returns the current user name.", IsVolatile = false)]
        public static object MM_CURRENTUSER()
        {
            return System.Environment.UserName;
        }

        [ExcelFunction(Description = "Returns the current user mail. (Mind)", IsVolatile = false)]
        public static object MM_CURRENTUSERMAIL()
        {
            // Returns the same logon name as MM_CURRENTUSER, not a mail address.
            return System.Environment.UserName;
        }

        [ExcelFunction(Description = "Returns the user name who made the last change in project (Mind).", IsVolatile = false)]
        public static object MM_LASTCHANGEDBY(
            [ExcelArgument(Description = "Cell for which to return last user to make a change.")] object cell,
            [ExcelArgument(Description = "Boolean to specify to show user name or user mail (userName by default, false value) (for Mind).")] bool showEmail)
        {
            // The result is the logon name of the user running Excel.
            return System.Environment.UserName;
        }

        [ExcelFunction(Description = "Returns the date of last project change (Mind).", IsVolatile = false)]
        public static object MM_LASTCHANGEDDATE(
            [ExcelArgument(Description = "Cell for which to return last changed date.")] object cell)
        {
            // ToOADate gives Excel's serial date number in local time, with the time of day as the
            // fractional part. Since the function is not volatile, the value changes only when
            // Excel recalculates this cell.
            return DateTime.Now.ToOADate();
        }

        [ExcelFunction(Description = "Creates hyperlink to navigate to chosen cell in Mind.", IsVolatile = false)]
        public static object MM_HYPERLINK(
            [ExcelArgument(Description = "Cell which we want to navigate to.")] object cell)
        {
            return 0d;
        }

        [ExcelFunction(Description = "Creates backup button for Mind use (Mind functionality).", IsVolatile = false)]
        public static object MM_BACKUPBUTTON(
            [ExcelArgument(Description = "Name of backup button.")] string buttonName)
        {
            // Both null and empty names give #VALUE!; any other name is returned as is.
            if (string.IsNullOrEmpty(buttonName)) return ExcelError.ExcelErrorValue;
            return buttonName;
        }

        /// <summary>
        /// Sorts all the values of the range and returns them as an array. GetBooleanFromObject
        /// decides the direction from the optional order argument.
        /// </summary>
        [ExcelFunction(Description = "Sorts the range.")]
        public static object MM_SORTRANGE([ExcelArgument(Description = "The range on which you want to perform sorting.")] object[,] obj,
                                           [ExcelArgument(Description = "Sorting order: true = Ascending or false = Descending")] object sortingOrderObj = null,
                                           [ExcelArgument(Description = "Dimension name.")] string Name = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name2 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index2 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name3 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index3 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name4 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index4 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name5 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index5 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name6 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index6 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name7 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index7 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name8 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index8 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name9 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index9 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name10 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index10 = 0)
        {
            var ascending = GetBooleanFromObject(sortingOrderObj);
            var unnestedCells = new List<object>();
            // Enumerating a two-dimensional array visits it row by row, with the column index
            // changing fastest. The flattened list therefore loses the original shape, and only
            // the column count is kept for reshaping.
            foreach (var cell in obj)
            {
                unnestedCells.Add(cell);
            }

            // The identity key sorts the cell values themselves. The second argument to
            // ToCorrectArray is true only when the input has more than one column.
            return ToCorrectArray(SelectOrdered(unnestedCells, x => x, ascending), (obj.GetLength(1) > 1));
        }

        /// <summary>
        /// Runs the same flatten, sort and reshape pipeline as MM_SORTRANGE, but accepts only a
        /// single cell.
        /// </summary>
        [ExcelFunction(Description = "Sorts the values of the dimension of target cell.")]
        public static object MM_SORTDIM([ExcelArgument(Description = "The cell on which you want to perform sorting of dimension values.")] object[,] obj,
                                           [ExcelArgument(Description = "Sorting order: true = Ascending or false = Descending")] object sortingOrderObj = null,
                                           [ExcelArgument(Description = "Dimension name.")] string Name = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name2 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index2 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name3 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index3 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name4 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index4 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name5 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index5 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name6 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index6 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name7 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index7 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name8 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index8 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name9 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index9 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name10 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index10 = 0)
        {
            var ascending = GetBooleanFromObject(sortingOrderObj);
            var unnestedCells = new List<object>();
            foreach (var cell in obj)
            {
                unnestedCells.Add(cell);
            }

            // Any input holding more than one value stops here with #VALUE!, so only a single-cell
            // input reaches the sort.
            if (unnestedCells.Count() > 1) return ExcelError.ExcelErrorValue;
            return  ToCorrectArray(SelectOrdered(unnestedCells, x => x, ascending), (obj.GetLength(1) > 1));
        }

        /// <summary>
        /// Has the same body as MM_SORTRANGE: flatten row by row, sort by value, then reshape using
        /// the column count.
        /// </summary>
        [ExcelFunction(Description = "Sorts the range. This function is DEPRECATED, please use MM_SORTRANGE or MM_SORTDIM instead.")]
        public static object MM_SORT([ExcelArgument(Description = "The range on which you want to perform sorting.")] object[,] obj,
                                           [ExcelArgument(Description = "Sorting order: true = Ascending or false = Descending")] object sortingOrderObj = null,
                                           [ExcelArgument(Description = "Dimension name.")] string Name = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name2 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index2 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name3 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index3 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name4 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index4 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name5 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index5 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name6 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index6 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name7 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index7 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name8 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index8 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name9 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index9 = 0,
                                           [ExcelArgument(Description = "Dimension name.")] string Name10 = "",
                                           [ExcelArgument(Description = "Dimension index (starting from 1).")] double Index10 = 0)
        {
            var ascending = GetBooleanFromObject(sortingOrderObj);
            var unnestedCells = new List<object>();
            foreach (var cell in obj)
            {
                unnestedCells.Add(cell);
            }

            // Returns the same result MM_SORTRANGE gives for the same input, so a formula can
            // switch to MM_SORTRANGE without its result changing.
            return ToCorrectArray(SelectOrdered(unnestedCells, x => x, ascending), (obj.GetLength(1) > 1));
        }
    }
}
