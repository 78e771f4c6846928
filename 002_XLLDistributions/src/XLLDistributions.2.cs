using System;
using ExcelDna.Integration;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM.Distributions;
using System.Linq.Expressions;

namespace XLLDistributions
{
    public partial class XLLDistributions
    {
        #region Utilies
        /// <summary>
        /// Return the last non-empty cell in a range
        /// </summary>
        /// <param name="cell">Range for which to find the last cell. If it is not an ExcelReference, returns it</param>
        /// <param name="cellIndex">Index in the "isRow" direction of the first empty cell</param>
        /// <param name="isRow">True if direction is on the row-axis, false if it is on the column-axis</param>
        /// <param name="isRange">Indicates if you want to keep also the last non-empty cell. If false, only a matrix will be considered. </param>
        /// <returns>An Excel Reference to the last cell</returns>
        private static object GetLastCell(object cell, out int cellIndex, bool isRow = false, bool isRange = false)
        {
            //if cell is not an Excel Reference return it!
            if (cell == null || cell.GetType() != typeof(ExcelReference))
            {
                // A value that is not a reference cannot be walked, so it is returned unchanged
                // and cellIndex is 0.
                cellIndex = 0;
                return cell;
            }

            ExcelReference res = (ExcelReference)cell;
            int rowFirst = res.RowFirst;
            int colFirst = res.ColumnFirst;
            int rowLast = res.RowLast;
            int colLast = res.ColumnLast;
            int rowF = rowFirst;
            int colF = colFirst;

            IntPtr sheet = res.SheetId;
            // The loop tests the cell after the first one before anything else, so the first cell
            // is never checked and is counted as filled even when it is empty.
            do
            {
                if (isRow)
                    rowFirst++;
                else
                    colFirst++;
                res = new ExcelReference(rowFirst, rowFirst, colFirst, colFirst, sheet);
            } while (!IsEmpty(res));

            // After the loop, rowFirst or colFirst points at the first empty cell. Stepping back
            // one gives the last filled cell, and cellIndex keeps the index of the empty one.
            if (isRow)
            {
                rowFirst--;
                cellIndex = rowFirst + 1;
            }
            else
            {
                colFirst--;
                cellIndex = colFirst + 1;
            }
            if (isRow)
            {
                // With isRange false, only the final row (or column) is returned. With isRange
                // true, the reference spans from the original start to the last filled cell.
                if (!isRange)
                {
                    colF = colLast;
                    rowF = rowFirst;
                }
                res = new ExcelReference(rowF, rowFirst, colF, colLast, sheet);
            }
            else
            {
                if (!isRange)
                {
                    colF = colFirst;
                    rowF = rowLast;
                }
                res = new ExcelReference(rowF, rowLast, colF, colFirst, sheet);
            }
            return res;
        }

        /// <summary>
        /// Transform bounds to conversible doubles. "" results in infinite values.
        /// </summary>
        /// <param name="bound">The 'lower' argument that has been passed to the function</param>
        /// <returns>Double containing the given argument if not empty, negative or positive infinity if empty.</returns>
        private static double GetTruncatedBound(object bound, bool isLower)
        {
            double boundDouble;
            if (isLower)
                boundDouble = Double.NegativeInfinity;
            else
                boundDouble = Double.PositiveInfinity;
            // An empty string means no bound, so the result is an infinite value. Other text is
            // parsed with the current culture, and Double.Parse throws on text it cannot read.
            if (bound.ToString() != "")
                boundDouble = Double.Parse(bound.ToString());
            return boundDouble;
        }

        /// <summary>
        /// Transform object to boolean
        /// </summary>
        /// <param name="boolean">Boolean object</param>
        /// <returns>Boolean given as parameter or true if it is missing</returns>
        private static bool GetBooleanFromObject(object boolean)
        {
            // A missing argument defaults to true. Any other value goes through Convert.ToBoolean,
            // which throws for text other than "True" or "False".
            return (boolean is ExcelMissing) ? true : Convert.ToBoolean(boolean);
        }

        /// <summary>
        /// Order data with a given key function in a chosen direction
        /// </summary>
        /// <typeparam name="TTarget">Type of target</typeparam>
        /// <typeparam name="TKey">Type of key</typeparam>
        /// <param name="data">Data to be sorted</param>
        /// <param name="keySelector">Delegates columns or rows, or... or things like that</param>
        /// <param name="sortingOrder">True if in ascending order, false in descending order</param>
        /// <returns></returns>
        private static IOrderedEnumerable<TTarget> SelectOrdered<TTarget, TKey>(IEnumerable<TTarget> data, Func<TTarget, TKey> keySelector, bool sortingOrder)
        {
            if (sortingOrder)
                return data.OrderBy(keySelector);
            else
                return data.OrderByDescending(keySelector);
        }

        /// <summary>
        /// Convert a single-dimension array to a squared one, by repeating rows of columns the correct number of times
        /// </summary>
        /// <param name="singleArray">1-dimensional array to convert</param>
        /// <returns>Squared array containing all the copies of the rows or columns</returns>
        private static object[,] ToDoubleArray(IEnumerable<object> singleArray)
        {
            // Each row is the input rotated left by its row index. For example, [a,b,c] gives rows
            // a b c / b c a / c a b. An empty input gives a 0×0 array.
            int size = singleArray.Count(), i, j;
            object[,] squaredArray = new object[size, size];
            for (i = 0; i < size; i++)
            {
                for (j = 0; j < size; j++)
                    squaredArray[i, j] = singleArray.ElementAt((i + j) % size);
            }
            return squaredArray;
        }

        /// <summary>
        /// Convert a single-dimension array to an array with its correct dimensions
        /// </summary>
        /// <param name="singleArray">1-dimensional array to convert</param>
        /// <param name="isHorizontal">True if array is horizontal, false if it is vertical</param>
        /// <returns>Array containing the resulting converted array</returns>
        private static object[,] ToCorrectArray(IEnumerable<object> singleArray, bool isHorizontal)
        {
            int size = singleArray.Count(), i;
            object[,] cArray;
            if (isHorizontal)
            {
                cArray = new object[1, size];
                for (i = 0; i < size; i++)
                    cArray[0, i] = singleArray.ElementAt(i);
            }
            else
            {
                cArray = new object[size, 1];
                for (i = 0; i < size; i++)
                    cArray[i, 0] = singleArray.ElementAt(i);
            }
            return cArray;
        }

        /// <summary>
        /// Comparison between two objects to test if they have the same value
        /// </summary>
        /// <param name="obj1">First object to compare</param>
        /// <param name="obj2">Second object to compare</param>
        /// <returns>True if both object have the same value, false otherwise</returns>
        private static bool IsEqual(object obj1, object obj2)
        {
            // A string only matches another string, compared case-sensitively.
            if (obj1 is string)
            {
                if (obj2 is string)
                    return (string)obj1 == (string)obj2;
                else
                    return false;
            }
            else if (obj2 is string)
                return false;
            else
            {
                // Any two Excel errors count as equal, whatever their error codes, and an error
                // never equals a number.
                if (obj1 is ExcelError || obj2 is ExcelError)
                    return (obj1 is ExcelError) && (obj2 is ExcelError);
                double val1 = 0;
                if (!(obj1 is ExcelMissing) && !(obj1 is ExcelEmpty))
                {
                    val1 = Convert.ToDouble(obj1);
                }
                double val2 = 0;
                if (!(obj2 is ExcelMissing) && !(obj2 is ExcelEmpty))
                {
                    val2 = Convert.ToDouble(obj2);
                }
                return val1 == val2;
            }
        }

        /// <summary>
        /// Compare if the content of a xlRef is equal to a given range
        /// </summary>
        /// <param name="xlRef">Excel reference that has to be compared</param>
        /// <param name="range">Range that is compared with xlRef</param>
        /// <returns></returns>
        private static bool IsEqualRange(ExcelReference xlRef, object[,] range)
        {
            ExcelReference res;
            for (int i = xlRef.RowFirst; i <= xlRef.RowLast; i++)
            {
                for (int j = xlRef.ColumnFirst; j <= xlRef.ColumnLast; j++)
                {
                    // Each cell is read on its own, and range is indexed relative to xlRef, so
                    // range must be at least as large as xlRef.
                    res = new ExcelReference(i, i, j, j, xlRef.SheetId);
                    //if there is a difference, stop the function
                    if (!IsEqual(res.GetValue(), range[i - xlRef.RowFirst, j - xlRef.ColumnFirst]))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Converts an Excel Column number to its proper column name.
        /// </summary>
        /// <param name="columnNumber">Excel column number. (Range: 1-16384)</param>
        /// <returns>Excel column name. (Range: A-XFD)</returns>
        public static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string ColumnName = String.Empty;
            int modulo;

            // This is bijective base 26, with no zero digit. For example, 28 gives modulo 1 ('B'),
            // then dividend (28-1)/26 = 1 gives 'A', so the result is "AB". A value of 0 or below
            // returns an empty string.
            while (dividend > 0)
            {
                modulo = (dividend - 1) % 26;
                ColumnName = Convert.ToChar(65 + modulo).ToString() + ColumnName;
                dividend = (int)((dividend - modulo) / 26);
            }

            return ColumnName;
        }

        /// <summary>
        /// Create a reference of a cell given its row and column
        /// </summary>
        /// <param name="Row">Index of the row of that cell</param>
        /// <param name="Col">Index of the column of that cell</param>
        /// <returns>String corresponding to the formula of the cell</returns>
        private static string CreateA1Ref(int Row, int Col)
        {
            // Both parts are absolute, so a formula built from this reference does not shift when
            // it is filled or copied.
            return string.Format("${0}${1}", GetExcelColumnName(Col), Row);
        }

        /// <summary>
        /// Create a reference of a cell given its row and column
        /// </summary>
        /// <param name="Row">Index of the row of that cell</param>
        /// <param name="Col">Index of the column of that cell</param>
        /// <returns>String corresponding to the formula of the cell</returns>
        private static string CreateR1C1Ref(int Row, int Col)
        {
            return string.Format("R{0}C{1}", Row, Col);
        }

        /// <summary>
        /// Copies a formula from a range to another in Excel
        /// </summary>
        /// <param name="rangeFrom">Range to copy from</param>
        /// <param name="rangeTo">Range to copy to</param>
        private static void CopyFormula(ExcelReference rangeFrom, ExcelReference rangeTo)
        {
            Microsoft.Office.Interop.Excel.Application app = (Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application;
            // REFTEXT with true gives A1-style text that includes the sheet, which is the form
            // app.Range accepts, so the Interop copy lands on the right sheet.
            Microsoft.Office.Interop.Excel.Range copy = app.Range[XlCall.Excel(XlCall.xlfReftext, rangeFrom, true)];
            Microsoft.Office.Interop.Excel.Range paste = app.Range[XlCall.Excel(XlCall.xlfReftext, rangeTo, true)];
            copy.Copy(paste);
        }

        /// <summary>
        /// Extends formulas in a given range in Excel
        /// </summary>
        /// <param name="xlRef">Excel reference describing cell the extend formulas from</param>
        /// <param name="nbRows">Number of rows in the resulting grid</param>
        /// <param name="nbCols">Number of columns in the resulting grid</param>
        private static void ExtendFormulas(ExcelReference xlRef, int nbRows, int nbCols)
        {
            //This is a fix, if nbRows or nbCols put in parameter are less than 1, it will not compile
            if (nbRows < 1) nbRows = 1;
            if (nbCols < 1) nbCols = 1;
            //rows and columns of the cell, and the Excel sheet from where is called the function
            int r = xlRef.RowFirst;
            int c = xlRef.ColumnFirst;
            IntPtr sheet = xlRef.SheetId;
            try
            {
                // Screen updating is turned off for the many copies and is always turned back on
                // in finally, even when a copy throws.
                XlCall.Excel(XlCall.xlcEcho, false); //no need to show what is being changed
                ExcelReference from;
                ExcelReference to;
                bool isR1C1 = (bool)XlCall.Excel(XlCall.xlfGetWorkspace, 4);
                for (int i = 0; i < nbRows; i++)
                {
                    for (int j = 0; j < nbCols; j++)
                    {
                        // The origin cell holds the driving formula and is never overwritten.
                        if (!(i == 0 && j == 0))
                        {
                            from = new ExcelReference(r + i, r + i, c + j, c + j, sheet);
                            if (IsEmpty(from))
                            {
                                // copyStart is the first empty column of a run. j advances to the
                                // next filled column or to nbCols, so only gaps are filled and
                                // filled cells are kept.
                                int copyStart = j;
                                do
                                {
                                    j++;
                                    from = new ExcelReference(r + i, r + i, c + j, c + j, sheet);
                                } while (IsEmpty(from) && j < nbCols);
                                // If a whole row is empty, every column of the row above is copied
                                // down to the last grid row in one step, and nothing further is
                                // scanned.
                                if (copyStart == 0 && j == nbCols)
                                {
                                    for (int k = 0; k < nbCols; k++)
                                    {
                                        to = new ExcelReference(r + i - 1, r + i - 1, c + k, c + k, sheet);
                                        //The 'from' range is endless until another range is defined
                                        from = new ExcelReference(r + i, r + nbRows - 1, c + k, c + k, sheet);
                                        CopyFormula(to, from);
                                    }
                                    return;
                                }
                                else if (copyStart == 0)
                                {
                                    // A gap that starts in the first column takes its formula from
                                    // the cell above. Any other gap copies the filled cell to its
                                    // left, so relative references shift as in a manual fill.
                                    to = new ExcelReference(r + i - 1, r + i - 1, c, c, sheet);
                                }
                                else
                                {
                                    to = new ExcelReference(r + i, r + i, c + copyStart - 1, c + copyStart - 1, sheet);
                                }
                                from = new ExcelReference(r + i, r + i, c + copyStart, c + j - 1, sheet);
                                CopyFormula(to, from);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //output Exception msg in the cell whose formula generated the creation of the grid
                xlRef.SetValue(e.Message);
            }
            finally
            {
                XlCall.Excel(XlCall.xlcEcho, true); //get default settings back!
            }
        }


        /// <summary>
        /// Create the string of a formula of an Excel Cell
        /// </summary>
        /// <param name="isR1C1">Indicates if formula is "MM_GETOBECT(R1C1)" (true) or "MM_GETOBJECT($A$1)" (false)</param>
        /// <param name="xlRef">Excel Reference where the formula is to be created</param>
        /// <param name="row">Index of the row of xlRef</param>
        /// <param name="col">Index hte column of xlRef</param>
        /// <returns>String containing the formula of the Excel Reference in parameter</returns>
        private static string CreateFormula(bool isR1C1, ExcelReference xlRef, int row, int col)
        {
            string cellName;
            if (isR1C1)
                cellName = CreateR1C1Ref(row + 1, col + 1);
            else
                cellName = CreateA1Ref(row + 1, col + 1);

            dynamic dinus = ExcelDnaUtil.Application;
            // International index 5 is the list separator for the current locale (',' or ';').
            // Using it keeps the formula text valid where ';' separates arguments.
            char semicolumn = dinus.International[5, 0];

            // The same cell is passed as both arguments, for example =MM_GETRANGE($A$1,$A$1).
            string formula = string.Format("=MM_GETRANGE({0}{1}{2})", cellName, semicolumn, cellName);

            if (!isR1C1 && formula != "")
            {
                // FORMULA.CONVERT turns the A1 text into R1C1 relative to xlRef, because
                // GET.FORMULA and FORMULA.FILL here work with that form. The last false keeps the
                // reference absolute.
                formula = (string)XlCall.Excel(XlCall.xlfFormulaConvert, formula, true, false, ExcelMissing.Value, xlRef); //turn true boolean to R1C1 format, second false boolean to keep the reference absolute
            }

            return formula;
        }

        /// <summary>
        /// Test if a given range contains the same formula only except at the origin
        /// </summary>
        /// <param name="rangeFormula">Formula to test</param>
        /// <param name="refCell">Reference Cell of that range</param>
        /// <param name="rowfrom">Starting row</param>
        /// <param name="colfrom">Starting column</param>
        /// <param name="rowto">Ending row</param>
        /// <param name="colto">Ending column</param>
        /// <returns>True if the formulas of the cells in the range are correct (=MM_GETRANGE), false otherwise</returns>
        private static bool IsCorrectRangeFormula(string rangeFormula, ExcelReference refCell, int rowfrom, int colfrom, int rowto, int colto, bool notFirstCell = true)
        {
            for (int i = rowfrom; i <= rowto; i++)
            {
                for (int j = colfrom; j <= colto; j++)
                {
                    // By default the origin cell is skipped, since it holds the driving formula
                    // rather than the grid formula.
                    if (!(notFirstCell && i == rowfrom && j == colfrom))
                    {
                        ExcelReference xlRange = new ExcelReference(i, i, j, j, refCell.SheetId);
                        object res2 = null;
                        // TryExcel leaves res2 non-string when the call fails, so an unreadable
                        // cell counts as not matching.
                        XlCall.TryExcel(XlCall.xlfGetFormula, out res2, xlRange);
                        if (!(res2 is string && (string)res2 == rangeFormula))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Set the size of a cell grid in Excel, checks if the formula already exist or not
        /// </summary>
        /// <param name="xlRef">Excel reference for the first cell of the grid</param>
        /// <param name="nbRows">Number of rows of the grid</param>
        /// <param name="nbCols">Number of columns of the grid</param>
        private static void SetMM_READRANGE(ExcelReference xlRef, int nbRows, int nbCols)
        {
            //This is a fix, if nbRows or nbCols put in parameter are less than 1, it will not compile
            if (nbRows < 1) nbRows = 1;
            if (nbCols < 1) nbCols = 1;

            int r = xlRef.RowFirst, c = xlRef.ColumnFirst;
            IntPtr sheet = xlRef.SheetId;
            try
            {
                bool isR1C1 = (bool)XlCall.Excel(XlCall.xlfGetWorkspace, 4);
                string rangeFormula = CreateFormula(isR1C1, xlRef, r, c);

                // The fill runs only when some grid cell differs. Rewriting identical formulas
                // would trigger a recalculation on every call.
                if (!IsCorrectRangeFormula(rangeFormula, xlRef, r, c, r + nbRows - 1, c + nbCols - 1))
                {
                    // The first row is filled right of the origin, then all rows below are filled
                    // across the full width. Together these cover the grid except the origin.
                    if (nbCols > 1)
                    {
                        ExcelReference xlRefRowsFirst = new ExcelReference(r, r, c + 1, c + nbCols - 1, sheet);
                        XlCall.Excel(XlCall.xlcFormulaFill, rangeFormula, xlRefRowsFirst);
                    }

                    if (nbRows > 1)
                    {
                        ExcelReference xlRefColsFirst = new ExcelReference(r + 1, r + nbRows - 1, c, c + nbCols - 1, sheet);
                        XlCall.Excel(XlCall.xlcFormulaFill, rangeFormula, xlRefColsFirst);
                    }
                }
            }
            catch (Exception e)
            {
                xlRef.SetValue(e.Message);
            }
        }

        /// <summary>
        /// Check if array (already associated with the reference
        /// is empty or not.
        /// This will be improved if the number of values to be tested is high.
        /// </summary>
        /// <param name="target">Array to be tested as empty or not</param>
        /// <returns>True if array is empty, false otherwise</returns>
        private static bool isArrayEmpty(ExcelReference target)
        {
            object res = target.GetValue();
            if (res is object[,])
            {
                object[,] objs = (object[,])res;
                // GetUpperBound is inclusive, hence the use of <=. A single cell comes back as a
                // scalar rather than an array and is handled in the else branch.
                for (int i = 0; i <= objs.GetUpperBound(0); i++)
                {
                    for (int j = 0; j <= objs.GetUpperBound(1); j++)
                    {
                        if (objs[i, j] != null && !(objs[i, j] is ExcelEmpty))
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                return res == null || res is ExcelEmpty;
            }
            return true;
        }

        /// <summary>
        /// Remove the unnecessary rows and columns of the grid given in xlref
        /// </summary>
        /// <param name="xlRef">The first cell of a cell grid</param>
        /// <param name="nbRows">Number of rows of the grid</param>
        /// <param name="nbCols">Number of columns of the grid</param>
        /// <param name="shrinkColumn">Boolean indicating whether or not the right part of the grid is to be shrinked or not</param>
        private static void Shrink(ExcelReference xlRef, int nbRows, int nbCols, bool shrinkColumn = true)
        {
            //This is a fix, if nbRows or nbCols put in parameter are less than 1, it will not compile
            if (nbRows < 1) nbRows = 1;
            if (nbCols < 1) nbCols = 1;

            ExcelReference target = null;
            int r = xlRef.RowFirst, c = xlRef.ColumnFirst;
            IntPtr sheet = xlRef.SheetId;
            // Scanning starts at the first column past the grid. A column counts as used if any of
            // the nbRows grid rows holds a value, and the scan stops at the first fully empty
            // column.
            int j = nbCols - 1;
            int i = 0;
            bool cont = true;
            try
            {
                while (cont)
                {
                    j++;
                    cont = false;
                    for (i = 0; i < nbRows; i++)
                    {
                        target = new ExcelReference(r + i, r + i, c + j, c + j, sheet);
                        if (!IsEmpty(target))
                        {
                            cont = true;
                            break;
                        }
                    }
                }
                j--; //j now is the number of columns we need
                // df is the number of used columns past the grid. For example, with nbCols 3 and
                // columns 3 and 4 used, j ends at 4 and df is 2.
                int df = j - nbCols + 1; //number of columns we might have to remove
                if (shrinkColumn && df >= 1)
                {
                    target = new ExcelReference(r, r + nbRows - 1, c + nbCols, c + j, sheet); //go to last column position
                    object[,] emptyArray = new object[nbRows, df];
                    // Writing a null array over the range clears those cells' contents.
                    target.SetValue(emptyArray);
                }

                i = nbRows - 1;
                cont = true;
                while (cont)
                {
                    i++;
                    cont = false;
                    // The row scan covers the original width plus the df columns just cleared, so
                    // leftovers in that strip are also found.
                    for (j = 0; j < nbCols + df; j++)
                    {
                        target = new ExcelReference(r + i, r + i, c + j, c + j, sheet);
                        if (!IsEmpty(target))
                        {
                            cont = true;
                            break;
                        }
                    }
                }
                i--; //i now is the end
                if (i >= nbRows)
                {
                    
                    // The cleared block spans the nbCols+df scanned columns, c through
                    // c+nbCols+df-1, matching the width of the empty array.
                    target = new ExcelReference(r + nbRows, r + i, c, c + nbCols + df - 1, sheet);
                    object[,] emptyArray = new object[i - nbRows + 1, nbCols + df];
                    target.SetValue(emptyArray);

                }

           }
            catch (Exception e)
            {
                xlRef.SetValue(e.Message);
            }
}

        /// <summary>
        /// Resize cells at the right of first cell in order to display the entire matrix (dependence with MM_GETRANGE needed)
        /// </summary>
        /// <param name="firstCell">Cell where first object is located (MM_DATA typically)</param>
        /// <param name="nbRows">Number of rows to get</param>
        /// <param name="nbCols">Number of columns to get</param>
        private static object SetSize(
            [ExcelArgument(AllowReference = true, Description = "Cell inside the target grid.")] object firstCell,
            [ExcelArgument(Description = "Number of rows")] double nbRows,
            [ExcelArgument(Description = "Number of columns")] double nbCols,
            bool justShrink = false,
            bool isSetSizeOnRange = false,
            bool shrinkColumns = true,
            bool isFromSetSize = false)
        {
            if (firstCell == null || firstCell.GetType() != typeof(ExcelReference))
            {
                return "Invalid Cell Reference";
            }

            ExcelReference xlRef = (ExcelReference)firstCell;
            if (isFromSetSize)
            {
                // A grid whose origin sits directly below or right of another MM_SETSIZE cell is
                // left alone and returns 0, so only the outermost cell of such a block resizes the
                // grid.
                if (xlRef.RowFirst > 0)
                {
                    ExcelReference cellAboveFirst = new ExcelReference(xlRef.RowFirst - 1, xlRef.RowFirst - 1, xlRef.ColumnFirst, xlRef.ColumnFirst, xlRef.SheetId);
                    try
                    {
                        // GET.CELL type 41 gives the cell's formula text, so the MM_SETSIZE test
                        // is a plain substring search on that text.
                        object res = XlCall.Excel(XlCall.xlfGetCell, 41, cellAboveFirst);
                        string debut = "MM_SETSIZE(";

                        if (res is string && ((string)res).IndexOf(debut) != -1) //if the above cell is also a MM_SETSIZE
                        {
                            return 0d;
                        }
                    }
                    catch
                    {
                        return 0d;
                    }
                }
                if (xlRef.ColumnFirst > 0)
                {
                    ExcelReference cellBeforeFirst = new ExcelReference(xlRef.RowFirst, xlRef.RowFirst, xlRef.ColumnFirst - 1, xlRef.ColumnFirst - 1, xlRef.SheetId);
                    try
                    {
                        object res = XlCall.Excel(XlCall.xlfGetCell, 41, cellBeforeFirst);
                        string debut = "MM_SETSIZE(";

                        if (res is string && ((string)res).IndexOf(debut) != -1) //if the cell before is also a MM_SETSIZE
                        {
                            return 0d;
                        }
                    }
                    catch
                    {
                        return 0d;
                    }
                }
            }

            //for visible functions (MM_GETPRICE,MM_SIMULATEMETALIFE,...), we had to use ExcelAsyncUtil.QueueAsMacro
            //because we cannot change the size of the matrix in the context of the Calculation volatile only
            ExcelAsyncUtil.QueueAsMacro(delegate
            {
                try
                {

                    bool isR1C1 = (bool)XlCall.Excel(XlCall.xlfGetWorkspace, 4);

                    if (!justShrink)
                    {
                        if (isSetSizeOnRange)
                        {
                            // nbRows and nbCols are truncated toward zero by the cast, so 2.9
                            // gives 2. Values below 1 are raised to 1 inside the callees.
                            SetMM_READRANGE(xlRef, (int)nbRows, (int)nbCols);
                        }
                        else
                        {
                            ExtendFormulas(xlRef, (int)nbRows, (int)nbCols);
                        }
                    }

                    // Shrink always runs after any extension, so the grid first reaches the
                    // requested size and is then cut back to it.
                    Shrink(xlRef, (int)nbRows, (int)nbCols, shrinkColumns);

                }
                finally
                {
                }
            });
            return 0d;
        }

        /// <summary>
        /// Get the corresponding closing bracket
        /// </summary>
        /// <param name="expression">String containing the formula to search in</param>
        /// <param name="openingBracket">Character of the opening bracket to search</param>
        /// <param name="index">Index of the opening bracket in the given expression</param>
        /// <returns>Integer containing the index of the closing bracket corresponding to the given parameters</returns>
        private static int GetClosingBracket(string expression, char openingBracket, int index)
        {
            char closingBracket = ')';
            switch (openingBracket)
            {
                case '{':
                    closingBracket = '}';
                    break;
                case '[':
                    closingBracket = ']';
                    break;
                case '(':
                default:
                    closingBracket = ')';
                    break;
            }
            //If the character at "index" does not corresponds to the opening bracket given as parameter, we cannot go any further in the search
            if (expression[index] != openingBracket) return -1;
            //Check in all the stack of the expression (beginning at index) if we have the same amount of opening and closing brackets, of the type given in parameters
            Stack s = new Stack();
            // Only the chosen bracket type is counted. Other kinds, and brackets inside quoted
            // strings, are not treated specially.
            for (int i = index; i < expression.Length; i++)
            {
                if (expression[i] == openingBracket) //put the opening bracket in stack
                {
                    s.Push((int)expression[i]);
                }
                else if (expression[i] == closingBracket) //Pop the opening bracket from the stack until there is no opening bracket left in stack corresponding to closingBracket
                {
                    s.Pop(); //remove opening bracket from stack
                    if (s.Count == 0) //there are no brackets left
                    {
                        return i;
                    }
                }
            }
            return -1; //No closing bracket has been found
        }

        /// <summary>
        /// Check if the expression has a given formula and replace it if needed
        /// </summary>
        /// <param name="expression">String containing the formula in which the search is done</param>
        /// <param name="formula">Formula to search in expression</param>
        /// <param name="replace">Expression to replace formula in expression</param>
        /// <returns></returns>
        private static string ReplaceFormulaWithBrackets(string expression, string formula, string replace)
        {
            int index = expression.IndexOf(formula);
            if (index == -1) return expression;
            char openingBracket = '(';
            // formula is expected to end with its opening '(', since the bracket search starts at
            // its last character. For example, "MM_GETRANGE(" works.
            int endBracketIndex = GetClosingBracket(expression, openingBracket, index + formula.Length - 1);
            if (endBracketIndex == -1) return expression;
            string parameters = expression.Substring(index, endBracketIndex - index + 1);
            // string.Replace swaps every copy of the matched call text, not only the first
            // occurrence.
            return expression.Replace(parameters, replace);
        }
        #endregion

        #region MM_DISTRIBUTIONSLIST
        /// <summary>
        /// Get the list of the supported distributions
        /// </summary>
        /// <returns>One dimension array of string containing the list of the distributions</returns>
        [ExcelFunction(Description = "Get the list of supported distributions. Result is a Matrix", IsVolatile = false)]
        public static object MM_DISTRIBUTIONSLIST()
        {
            // MMRange and SingleArrayToDoubleColumnArray shape the list into a single column of
            // cells.
            return MMRange(SingleArrayToDoubleColumnArray(_C_SDistributions.SupportedDistributions), true);
        }
        #endregion

        #region MM_RISKMEASURESLIST
        /// <summary>
        /// Get the list of the various risk measures which can be computed/generated using Mind Of The Market
        /// </summary>
        /// <returns>A one-dimzension array containing a string list of risk measures that are supported</returns>
        [ExcelFunction(Description = "Get the list of available risk measures for Mind", IsVolatile = false)]
        public static object MM_RISKMEASURESLIST()
        {
            return MMRange(SingleArrayToDoubleColumnArray(new string[] { "Mean", "StdDev", "VaR", "TVaR", "RuinProb" }), true);
        }
        #endregion

        #region MM_COPULASLIST
        /// <summary>
        /// Get the list of the different Copulas you can create
        /// </summary>
        /// <returns>One dimension array of string containing the list of the copulas</returns>
        [ExcelFunction(Description = "Get the list of supported copulas. Result is a Matrix", IsVolatile = false)]
        public static object MM_COPULASLIST()
        {
            return MMRange(SingleArrayToDoubleColumnArray(_C_SCopulas.SupportedCopulas()), true);
        }
        #endregion

        #region MM_PARAMNAME
        /// <summary>
        /// Get the i-th parameter of the Distribution, where i is indicated in argument
        /// </summary>
        /// <param name="distName">Name of the distribution from which we want to get the i-th parameter</param>
        /// <param name="paramNumber">index of the parameter to be returned</param>
        /// <returns>Name of the i-th parameter of the Distribution</returns>
        [ExcelFunction(Description = "Index of the parameter to be returned", IsVolatile = false)]
        public static object MM_PARAMNAME(
            [ExcelArgument(Description = "Distribution Name (Beta, Gamma, Lognormal,Normal)")]string distName,
            [ExcelArgument(Description = "Return the name of the nth parameter")]int paramNumber)
        {
            try
            {
                // Only ArgumentException is turned into text in the cell. Other exceptions are
                // left to Excel-DNA.
                return _C_SDistributions.GETPARAMNAME(distName, paramNumber);
            }
            catch (ArgumentException e)
            {
                return e.Message;
            }
        }
        #endregion

        #region MM_READTABLE
        /// <summary>
        /// Find a value in a table, given a 'header', and criteria in 6 other columns (None of the criteria nor the header can be concatenated)
        /// </summary>
        /// <param name="rangeTable">Range containing the whole table, including headers</param>
        /// <param name="header">Field to be returned</param>
        /// <param name="comparison1">First range, to be tested in first column of the table</param>
        /// <param name="comparison2">Second range, to be tested in second column of the table</param>
        /// <param name="comparison3">Third range, to be tested in third column of the table</param>
        /// <param name="comparison4">Fourth range, to be tested in fourth column of the table</param>
        /// <param name="comparison5">Fifth range, to be tested in fifth column of the table</param>
        /// <param name="comparison6">Sixth range, to be tested in sixth column of the table</param>
        /// <returns>Object or array oject</returns>
        [ExcelFunction(Description = "Returns the range of elements of the table corresponding to the combination of criteria, checking these criteria in first column", IsVolatile = false)]
        public static object MM_READTABLE(
            [ExcelArgument(AllowReference = true, Description = "Range containing the whole table, including headers")] object[,] rangeTable,
            [ExcelArgument(Description = "Field to be returned")] object header,
            [ExcelArgument(AllowReference = true, Description = "First range, to be tested in first column of the table")] object[,] comparison1,
            [ExcelArgument(AllowReference = true, Description = "Second range, to be tested in second column of the table")] object[,] comparison2,
            [ExcelArgument(AllowReference = true, Description = "Third range, to be tested in third column of the table")] object[,] comparison3,
            [ExcelArgument(AllowReference = true, Description = "Fourth range, to be tested in fourth column of the table")] object[,] comparison4,
            [ExcelArgument(AllowReference = true, Description = "Fifth range, to be tested in fifth column of the table")] object[,] comparison5,
            [ExcelArgument(AllowReference = true, Description = "Sixth range, to be tested in sixth column of the table")] object[,] comparison6)
        {
            return GenericReadTable(rangeTable, header, comparison1, comparison2, comparison3, comparison4, comparison5, comparison6, false);
        }
        #endregion

        #region Generic methods for MM_READTABLE and MM_INTERPOLTABLE
        /// <summary>
        /// Find the values of a column of a table for every combination of the given criteria
        /// </summary>
        /// <param name="rangeTable">Range containing the whole table, including headers</param>
        /// <param name="header">Field to be returned</param>
        /// <param name="comparison1">Criteria for the first column of the table</param>
        /// <param name="comparison2">Criteria for the second column of the table</param>
        /// <param name="comparison3">Criteria for the third column of the table</param>
        /// <param name="comparison4">Criteria for the fourth column of the table</param>
        /// <param name="comparison5">Criteria for the fifth column of the table</param>
        /// <param name="comparison6">Criteria for the sixth column of the table</param>
        /// <param name="nanIfError">True to return #N/A on errors, false to return an error message</param>
        /// <returns>Single value or array of the found values</returns>
        private static object GenericReadTable(object[,] rangeTable, object header, object[,] comparison1, object[,] comparison2, object[,] comparison3, object[,] comparison4, object[,] comparison5, object[,] comparison6, bool nanIfError)
        {
            // A table needs a header row plus data and at least two columns, so a single row or
            // single column is rejected.
            if (rangeTable.GetUpperBound(0) == 0 || rangeTable.GetUpperBound(1) == 0)
            {
                if (nanIfError) return ExcelError.ExcelErrorNA;
                return "Invalid table";
            }
            // A missing optional range arrives as a 1×1 array holding ExcelMissing. That shape
            // passes this check and is flagged as missing below, so a missing first criterion is
            // ignored.
            if (comparison1.GetLength(0) == 0 || comparison1.GetLength(1) == 0)
            {
                if (nanIfError) return ExcelError.ExcelErrorNA;
                return "There should be at least one criteria passed.";
            }

            object[][,] comparisons = { comparison1, comparison2, comparison3, comparison4, comparison5, comparison6 };
            int nbCriteria = comparisons.Length;
            bool[] isMissing = new bool[nbCriteria];
            bool[] isSingle = new bool[nbCriteria];
            int nbRows = 0, nbCols = 0;
            for (int k = 0; k < nbCriteria; k++)
            {
                object[,] criteria = comparisons[k];
                // A 1×1 criterion is broadcast to every result cell. Larger criteria set the
                // result shape, which is the largest row and column count seen.
                if (criteria.GetLength(0) == 1 && criteria.GetLength(1) == 1)
                {
                    isSingle[k] = true;
                    if (criteria[0, 0] is ExcelMissing) isMissing[k] = true;
                }
                if (criteria.GetLength(0) > nbRows) nbRows = criteria.GetLength(0);
                if (criteria.GetLength(1) > nbCols) nbCols = criteria.GetLength(1);
            }

            //every criteria after the first one is either missing, a single value or as large as the result
            for (int k = 1; k < nbCriteria; k++)
            {
                object[,] criteria = comparisons[k];
                // A criterion that is neither single nor missing must exactly match the result
                // shape, or the indexing below would mix cells.
                if (!isMissing[k] && !isSingle[k] && (criteria.GetLength(0) != nbRows || criteria.GetLength(1) != nbCols))
                {
                    if (nanIfError) return ExcelError.ExcelErrorNA;
                    return "Invalid comparison ranges";
                }
            }

            //find the column of the header
            int headerCol = 0;
            // The header is matched with Equals on the boxed values, so the number 1 and the text
            // "1" differ, and text matching is case-sensitive.
            while (headerCol <= rangeTable.GetUpperBound(1) && !rangeTable[0, headerCol].Equals(header))
                headerCol++;
            if (headerCol > rangeTable.GetUpperBound(1))
            {
                if (nanIfError) return ExcelError.ExcelErrorNA;
                return "Header " + header + " not found in selected table";
            }

            object[,] result = new object[nbRows, nbCols];
            for (int r = 0; r < nbRows; r++)
            {
                for (int c = 0; c < nbCols; c++)
                {
                    // The first matching data row wins; row 0 is the header row.
                    for (int row = 1; row < rangeTable.GetLength(0); row++)
                    {
                        bool isMatch = true;
                        for (int k = 0; k < nbCriteria && isMatch; k++)
                        {
                            object[,] criteria = comparisons[k];
                            // A broadcast criterion always reads its single cell, while full-size
                            // criteria read the cell at the same position as the result.
                            int critRow = r > criteria.GetUpperBound(0) ? 0 : r;
                            int critCol = c > criteria.GetUpperBound(1) ? 0 : c;
                            //missing criteria and criteria beyond the table width are ignored
                            isMatch = isMissing[k] || k > rangeTable.GetUpperBound(1) || rangeTable[row, k].Equals(criteria[critRow, critCol]);
                        }
                        if (isMatch)
                        {
                            result[r, c] = rangeTable[row, headerCol];
                            break;
                        }
                    }
                    // A null cell means no row matched, since the table values come from Excel and
                    // are never null.
                    if (result[r, c] == null)
                    {
                        if (nanIfError)
                            result[r, c] = ExcelError.ExcelErrorNA;
                        else
                            result[r, c] = "Combination of criteria not found in selected table.";
                    }
                }
            }

            // A 1×1 result is returned as a scalar, so it shows as a plain value rather than an
            // array.
            if (result.GetLength(0) == 1 && result.GetLength(1) == 1)
                return result[0, 0];
            return result;
        }
        #endregion
    }
}
