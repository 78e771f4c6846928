/*
 * Holds the text constants for a set of spreadsheet functions and the private helpers that reshape
 * Excel range data for them. The helpers cover blank-cell tests, wildcard and comparison-operator
 * parsing, relative double comparison, joining ranges side by side or stacked, and keeping rows or
 * columns of several ranges according to a key. Range arguments arrive as zero-based object[,]
 * arrays in which blank or omitted cells are ExcelEmpty or ExcelMissing, so IsEmptyCell and
 * IsEmptyRange drive most decisions. AddAllRanges folds its arguments through AddRange one at a
 * time. FilterDim validates its inputs and hands off to Filter, which builds an oversized buffer,
 * fills it with the kept rows or columns, trims it and returns what MMRange gives back.
 * FindIndexStoredRanges scans the shared storedRanges list while holding a lock on that list.
 */
using System;
using System.Runtime.InteropServices;
using ExcelDna.Integration;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace XLLDistributions
{
    public partial class XLLDistributions
    {
        #region XLFunctionParameterDescriptions

        /// <summary>
        /// Each constant in this region is fixed text describing a spreadsheet function or one of
        /// its arguments. A function's text and its argument texts share a prefix, such as
        /// DescMMMIX with DescMMMIX1 and DescMMMIX2. Being const, none of them can change at run
        /// time.
        /// </summary>
        private const string DescMMMIX = "Performs a mix on 2 ranges, having one full occurence of range 2 per occurence of range 1";

        private const string DescMMMIX1 = "First range to be mixed";

        private const string DescMMMIX2 = "Second range to be mixed";

        private const string DescMMLEFTINNERJOIN = "Performs a LEFT INNER JOIN similar to SQL on the selected ranges & keys";

        private const string DescMMLEFTOUTERJOIN = "Performs a LEFT OUTER JOIN similar to SQL on the selected ranges & keys";

        private const string DescMMRIGHTINNERJOIN = "Performs a RIGHT INNER JOIN similar to SQL on the selected ranges & keys";

        private const string DescMMRIGHTOUTERJOIN = "Performs a LEFT INNER JOIN similar to SQL on the selected ranges & keys";

        private const string DescMMJoinFilter1 = "First range key";

        private const string DescMMJoinFilter2 = "Second range key";

        private const string DescMMJoinRange1 = "First range";

        private const string DescMMJoinRange2 = "Second range";

        private const string DescMMReadRange = "Returns the ith and jth element of the range stored in the target cell";

        private const string DescMMReadRange1 = "Target cell where the range is stored";

        private const string DescMMReadRange2 = "Row of the value wanted in the range";

        private const string DescMMReadRange3 = "Column of the value wanted in the range";

        private const string DescMMTABLECELL = "First cell of the table to be returned";

        private const string DescMMTABLE = "Returns the range corresponding to the full table, starting from selected cell. The table should contain no empty cell in first row and first column";

        private const string DescMMREADTABLE = "Returns the range of elements of the table corresponding to the combination of criteria, checking these criteria in first column";

        private const string DescMMREADTABLENAN = "Returns the range of elements of the table corresponding to the combination of criteria, checking these criteria in first column. Returns NaN if nothing corresponds to the criterias.";

        private const string DescMMRT1 = "Range containing the whole table, including headers";

        private const string DescMMRT2 = "Field to be returned";

        private const string DescMMRT3 = "First range, to be tested in first column of the table";

        private const string DescMMRT4 = "Second range, to be tested in second column of the table";

        private const string DescMMRT5 = "Third range, to be tested in third column of the table";

        private const string DescMMRT6 = "Fourth range, to be tested in fourth column of the table";

        private const string DescMMRT7 = "Fifth range, to be tested in fifth column of the table";

        private const string DescMMRT8 = "Sixth range, to be tested in sixth column of the table";

        private const string DescPSOPTI = "Performs goalseek to return target rate equivalent to giving a defined profit sharing taking into accounts guaranteed rates";

        private const string DescPSO1 = "Guaranteed rates (as a column)";

        private const string DescPSO2 = "Mathematical reserves net of profit sharing (as a column)";

        private const string DescPSO3 = "Defined total profit sharing";

        private const string DescPSO4 = "Precision wanted (0.01 recommended)";

        private const string DescMMCOLUMN = "Return full non-empty column range starting at the target cell or range";

        private const string DescMMROW = "Return full non-empty row range starting at the target cell or range";

        private const string DescMMCRFIRST = "Target cell or range";

        private const string DescMMRangeRange = "Target Range";

        private const string DescMMSetSizeRows = "Number of rows";

        private const string DescMMSetSizeCols = "Number of columns";

        private const string DescMMRange = "Pastes selected range values";

        private const string DescMMUR1 = "1st Range to filter according to the key";

        private const string DescMMUR2 = "2nd Range to filter according to the key";

        private const string DescMMUR3 = "3d Range to filter according to the key";

        private const string DescMMUR = "Range to filter according to the key";

        private const string DescMMFF = "Range indicating which row or column to keep based on 1 and 0 (must be a 1 column or 1 row range)";

        private const string DescMMEF = "Range from which duplicates have to be removed (must be a 1 column or 1 row range)";

        private const string DescMMFFDim = "Cell indicating which rows to keep based on 1 and 0";

        private const string DescMMSetSize = "Cell inside target grid (is not supposed to be used inside another function).";

        private const string DescMMHUnion = "Unions 2-3 ranges horizontally (is not supposed to be used inside another function).";

        private const string DescMMVUnion = "Unions 2-3 ranges vertically (is not supposed to be used inside another function).";

        private const string DescMMExtract = "Removes duplicates from the key range and filters the output ranges accordingly (is not supposed to be used inside another function).";

        private const string DescMMFilter = "Filters the desired ranges according to the first column range or row range (is not supposed to be used inside another function)";

        private const string DescMMFilterDim = "Filters the desired rows according to the key row parameter. Both rows need to have the same dimensions. Returns a result without dimensions as dimensions are flattened. (is not supposed to be used inside another function)";

        private const string DescMMUR1Dim = "1st Row to filter on all dimensions according to the key";

        private const string DescMMUR2Dim = "2nd Row to filter on all dimensions according to the key";

        private const string DescMMURDim = "Row to filter on all dimensions according to the key";

        private const string DescINSKEY = "Returns current instance key.";

        private const string DescINSKEYPARAM = "Instance key for Excel display.";

        private const string DescINSUNION = "Makes union of all instances of table horizontally or vertically.";

        private const string DescINSUNIONRANGE = "Cell of the table on which to perform union of instances.";

        private const string DescINSUNIONISHORIZ = "True: for horizontal union of instances, False: for vertical union.";

        private const string DescMMSort = "Sorts the range. This function is DEPRECATED, please use MM_SORTRANGE or MM_SORTDIM instead.";

        private const string DescMMSortRange = "Sorts the range.";

        private const string DescMMSortDim = "Sorts the values of the dimension of target cell.";

        private const string DescMMRank = "Find unique rank of each element in a range";

        private const string DescMMRankDim = "Find unique rank of each dimension value of target cell";

        private const string DescMMM = "Saves a copy of a range in a cell. Useful for performance if a range is often called.";

        private const string DescMMMR = "Target range.";

        private const string DescMMConcatenateSeparator = "Optional: separator to be used (default: '|')";

        private const string DescMMConcatenate = "Concatenate target range with defined separator";

        private const string DescMMConcatenateParam = "Range to be concatenated";

        private const string DescINSIN = "Current instance index";

        private const string DescISINSLOADED = "Checks and returns true if instance exist and is loaded in current model.";

        private const string DescBATCHINDEX = "Current batch index";

        private const string DescLE = "Life expectancy for an individual";

        private const string DescLE1 = "List of qx starting from desired age";

        private const string DescLE2 = "Qx offset parameter (default = 1)";

        private const string DescLE3 = "Qx ceil (default = 1)";

        private const string DescLE4 = "Mid period calculation? (default = False)";

        private const string DescParamName = "Index of the parameter to be returned";

        private const string DescModelName = "Returns the model name";

        private const string DescParamIndex = "Return the name of the nth parameter";

        private const string DescABRM = "To be used in Mind mode: return the desired risk measure. In Excel as there is only one simulation return the risk measures for just 1 simulation";

        private const string DescABRMValue = "Reference to the cell for which to calculate the risk measure";

        private const string DescABRMRM = "Name of the Risk measure to be used (Mean, StdDev, VaR, TVaR, RuinProb)";

        private const string DescABRMParam = "In case of VaR and TVar: quantile desired. In case of RuinProb: ruin limit value. Otherwise unused";

        private const string DescABRMInstance = "(optional) Index of the desired instance.";

        private const string DescGETRM = "Get the list of available risk measures for Mind";

        private const string DescMMIN = "To be used in Mind model: gets the value for a specific instance index.";

        private const string DescMMGS = "To be used in Mind model: goal seek on a target variable / source parameter.";

        private const string DescMMOP = "To be used in Mind model: returns optimized vector by minimizing/maximizing target cell with initial vector and constrained vectors (if needed).";

        private const string DescMMGS1 = "Type of the method (Newton, Bisection or Simple)";

        private const string DescMMGS2 = "Target cell to be optimized.";

        private const string DescMMGS3 = "Target value.";

        private const string DescMMGS4 = "Optional: Tolerance of the difference in the results.";

        private const string DescMMGS5 = "Optional: max number of recursion allowed (default:20).";

        private const string DescMMGS6 = "Optional: Minimum value for the parameter. (Bisection method).";

        private const string DescMMGS7 = "Optional: Maximum value for the parameter. (Bisection method).";

        private const string DescMMGS8 = "Optional: Initial value of current cell.";

        private const string DescMMCGS2 = "Target cells to be optimized.";

        private const string DescMMCGS5 = "Optional: max number of recursion allowed (default:20).";

        private const string DescMMCGS8 = "Range of initial values.";

        private const string DescMMCGS9 = "Stop conditions.";

        private const string DescMMCGS10 = "Conditional cells.";
        
        private const string DescMMOP1 = "Target cell to be optimized.";

        private const string DescMMOP2 = "Optimisation method (Min or Max)";

        private const string DescMMOP3 = "Vector of initial values for variables";

        private const string DescMMOP4 = "Optional: Vector of minimum values for variables.";

        private const string DescMMOP5 = "Optional: Vector of maximum values for variables.";

        private const string DescMMOP6 = "Optional: Tolerance of the difference in the results.";

        private const string DescMMOP7 = "Optional: max number of recursion allowed (default:20).";

        private const string DescMMLL = "Add Labels to specific loop. Range should have only one column or only one row.";

        private const string DescMMLLN = "Loop name.";

        private const string DescMMLLL = "Range of loop labels.";

        private const string DescMMD = "Create a named loop on defined range. Range should have only one column or only one row.";


        private const string DescMMD1 = "Loop name.";

        private const string DescMMD2 = "Target range.";

        private const string DescMMD3 = "(optional) Range index to be displayed in Excel (default=1).";

        private const string DescMMD4 = "(optional) Index of first element to be looped (default=1).";

        private const string DescMMD5 = "(optional) Index of last element to be looped (default=range nb of elements).";

        private const string DescMMDI = "Create a named loop on defined range per instance. Range should have only one column or only one row.";

        private const string DescMMDI1 = "Loop name.";

        private const string DescMMDI2 = "Target maximum range that define size of loop.";

        private const string DescMMDI3 = "Target range that changes per instance.";

        private const string DescMMFlattenDim = "Flattens all dimensions of target range into one single table";

        private const string DescMMFD1 = "Range that we will flatten.";

        private const string DescMMFD2 = "True: insert one column for each dimension to identify the current dimension(s) of each line, False: don't do anything else.";

        private const string DescMMGroupBy = "Groups all values based on keys and according to choosen grouping type (SUM, AVG, MIN, MAX).";

        private const string DescMMGB1 = "Keys range based on which we perform grouping.";

        private const string DescMMGB2 = "Values range that we group based on grouping type.";

        private const string DescMMGB3 = "Type of grouping (SUM, AVG, MIN, MAX). Default is SUM.";

        private const string DescMMSortRanges = "Sort all values based on keys.";

        private const string DescMMSR1 = "Keys range based on which we perform sorting.";

        private const string DescMMSR2 = "Output range that will be sorted by the key range.";

        private const string DescAOC = "Returns index of AOC in Analysis loop. In Excel returns input parameter.";

        private const string DescAOC1 = "AOC index to find in Analysis loop.";

        private const string DescAOC2 = "(optional) Range index to be displayed in Excel (default=1).";

        private const string DescAOCVALUE = "Returns Normal value of input cell in case of TRUE or Stretched value in case of FALSE. In Excel just returns input cell.";

        private const string DescAOCVALUE1 = "Cell to return normal or stretched value.";

        private const string DescAOCVALUE2 = "Boolean to specify which type of value to return. TRUE for normal value, FALSE for stretched value.";

        private const string DescAOCISOPTION = "If the input cell would return Normal values, returns 0, otherwise if it would return Stretched values, returns 1. If the cell is not in a /AOC grid, throws an error. In Excel it always returns 0.";

        private const string DescAOCISOPTION1 = "Cell we want to check.";

        private const string DescAOCSTATUS = "Returns true if the switch for AOC is activated. (Mind only)";

        private const string DescSENSITVITYSTATUS = "Returns true if the switch for Sensitivity is activated. (Mind only)";

        private const string DescSENS = "Returns row range of input grid, based on Analysis loop.";

        private const string DescSENS1 = "Target range.";

        private const string DescSENSLABELS = "Add Labels to Analysis Sensativity part of loop. Range should have only one column or only one row.";

        private const string DescSENSLABELS1 = "Range of loop labels.";

        private const string DescSENSINDEX = "(optional) Range index to be displayed in Excel (default=1).";

        private const string DescBI1 = "Batch index.";

        private const string DescDN = "The name of the dimension.";

        private const string DescMMLC = "Returns the index of the last non empty column in the grid.";

        private const string DescMMLCC = "Returns the cell of the last non empty column in the grid.";

        private const string DescMMLR = "Returns the index of the last non empty row in the grid.";

        private const string DescMMLRC = "Returns the cell of the last non empty row in the grid.";

        private const string DescMMLRT = "Cell inside the target grid.";

        private const string DescMMR = "Get Solrotec Mind result.";

        private const string DescMMSRange = "The range on which you want to perform sorting.";

        private const string DescMMSCell = "The cell on which you want to perform sorting of dimension values.";

        private const string DescMMRRange = "The range on which you want to find ranks.";

        private const string DescMMRCell = "The cell on which you want to find ranks of dimension values.";

        private const string DescMMR1 = "Target Cell.";

        private const string DescMMR2 = "Dimension name.";

        private const string DescMMR3 = "Dimension index (starting from 1).";

        private const string DescMMSUM = "Sum of all simulations for a specific cell";

        private const string DescMMMATCH = "MATCH function for all simulations of a specific cell";

        private const string DescMMCOUNTIF = "COUNTIF function for all simulations of a specific cell.";

        private const string DescMMCOUNTIFS = "COUNTIFS for all simulations of a specific cell.";

        private const string DescMMSUMIF = "SUMIF function for all simulations of a specific cell.";

        private const string DescMMSUMIFS = "SUMIFS function for all simulations of a specific cell.";

        private const string DescMMAVERAGEIF = "AVERAGEIF function for all simulations of a specific cell.";

        private const string DescMMAVERAGEIFS = "AVERAGEIFS function for all simulations of a specific cell.";

        private const string DescMMTYPE = "Type of match";

        private const string DescMMCELL = "Selected Range";

        private const string DescSearchCell = "Lookup cell";

        private const string DescEvaluateCell = "Range to evaluate";

        private const string DescSumCell = "Sum value";

        private const string DescAverageCell = "Average cell";

        private const string DescMMCOMPCELL = "Cell to compare with";

        private const string DescMMCRITERIA = "Criteria";

        private const string DescMMSIMINDEXQUANTILE = "Return the rank of cell's simulation of choosen quantile";

        private const string DescMMSIMVALUE = "Cell with simulations to get rank";

        private const string DescMMQUANTILE = "Wanted quantile, %";

        private const string DescMMINValue = "Reference to the cell for which to get the specific instance";

        private const string DescMMINParam = "Key of the instance";

        private const string DescMMINNaNMethod = "If true, returns a NaN if the target instance key does not exists (default = false)";

        private const string DescGETDIST = "Get the list of supported distributions. Result is a Matrix";

        private const string DescGETCOPULA = "Get the list of supported copulas. Result is a Matrix";

        private const string DescCOPULA = "Simulate a Copula based on selected random generator";

        private const string DescFCOPULA = "Copula type (Gaussian, Clayton, Independant)";

        private const string DescCOPULASETTINGS = "Copula settings";

        private const string DescNBCOP = "Number of random variables to be generated";

        private const string DescRANDOM = "Use SOLROTEC random number generator to return a number between 0 and 1 (excluded), for the desired seed";

        private const string DescRANDOMIZE = "Reinitialize SOLROTEC random number #dimension generator to the desired seed";

        private const string DescDIMENSION = "Dimension of random number generator. 0 is the created by default";

        private const string DescSimulationIndex = "Returns the index of current simulation during the run in Mind";

        private const string DescDimensionIndex = "Returns the index of current dimension during the run in Mind";

        private const string DescDimensionSize = "Returns the size of current dimension during the run in Mind";

        private const string DescFIXRS = "bool true if you want to fix the random seed, false otherwise";

        private const string DescSimu = "SOLROTEC simulation of the desired distribution";

        private const string DescSimuTruncated = "SOLROTEC simulation of the desired truncated distribution";

        private const string DescPDFTruncated = "SOLROTEC Truncated Probability Distribution Function (PDF)";

        private const string DescCDFTruncated = "SOLROTEC Truncated Cumulated Distribution Function (CDF)";

        private const string DescICDFTruncated = "SOLROTEC Truncated Inverse Cumulated Distribution Function (InvCDF)";

        private const string DescSSeed = " using Random Generator initialized by selected Seed";

        private const string DescPDF = "SOLROTEC Probability Distribution Function (PDF)";

        private const string DescCDF = "SOLROTEC Cumulated Distribution Function (CDF)";

        private const string DescICDF = "SOLROTEC Inverse Cumulated Distribution Function (InvCDF)";

        private const string DescDISTRIBUTIONFIT = "Perform distribution fit test with Test Type based on parameters";

        private const string DescDISTRIBUTIONFIT_MS = "Perform distribution fit test with Test Type based on mean and standard deviation";

        private const string DescGOODNESSOFFIT = "Check data fitting of observed sample to expected";

        private const string DescTestType = "Type of the test to be performed: Chi2 or KS";

        private const string DescDist = "Distribution Name (Beta, Gamma, Lognormal,Normal)";

        private const string DescMS = " from Mean and Std Dev";

        private const string DescSeed = "Initial seed of used random generator: if <0 takes clock, if >1 takes int of value, if 0<=seed<1 return the quantile corresponding to seed";

        private const string DescX = "Probability between 0 and 1";

        private const string DescCDFValue = "Value at which the CDF is evaluated";

        private const string DescPDFValue = "Value at which the PDF is evaluated";

        private const string DescAlpha = "Significance level alpha";

        private const string DescDF = "Degree of freedom";

        private const string DescSample = "Sample of random variables to test";

        private const string DescExpectedSample = "Expected sample of random variables";

        private const string DescMean = "Mean of the desired distribution";

        private const string DescStdDev = "Standard Deviation of the desired distribution";

        private const string DescCopulaParameters = "Selective parameters for some copulas";

        private const string DescParam1 = "Parameter1";

        private const string DescParam2 = "Parameter2";

        private const string DescParam3 = "Parameter3";

        private const string DescLowerBound = "Lower bound of x";

        private const string DescUpperBound = "Upper bound of x";

        private const string DescSortingOrder = "Sorting order: true = Ascending or false = Descending";

        private const string DescMMRandomSample = "Generates a range of random values in Mind (with or without replacement).";

        private const string DescMMRandomSampleP1 = "Optional. Possible values are boolean values TRUE/1 or FALSE/0. Default value is TRUE. (for Mind only).";

        private const string DescMMRandomSampleP2 = "Optional. Lower bound of possible values to generate from.";

        private const string DescMMRandomSampleP3 = "Optional. Upper bound of possible value to generate from.";
        #endregion

        #region XLFunctionDescriptions
        /// <summary>
        /// The constants indented beneath a function text describe that function's arguments in
        /// order; the extra indentation is only layout.
        /// </summary>
        private const string DescIFS = @"Returns a value that corresonds to the first TRUE condition.";
            /// <summary>
            /// Declared without an access modifier, so like its neighbours it is a private member
            /// of the class, not something nested under DescIFS.
            /// </summary>
            const string DescLogicalTest = @"Condition that evaluates to TRUE or FALSE.";
            const string DescValueIf = @"Result to be returned if corresponding logical test evaluates to TRUE.";

        /// <summary>
        /// Unlike its neighbours this holds an error message rather than a description text.
        /// </summary>
        private const string ifsErrorMissingResultValue = @"You've entered too few arguments for this function";

        private const string DescMatchOptimised = @"MM_MATCHOPTIMIZED function (can produce circular reference when badly used).";
            const string DescMatchOptimisedP1 = @"The value that you want to match in lookup_array.";
            const string DescMatchOptimisedP2 = @"The range of cells being searched.";
            const string DescMatchOptimisedP3 = @"Optional. The number -1, 0, or 1. The match_type argument specifies how Excel matches lookup_value with values in lookup_array. The default value for this argument is 1.";

        private const string DescVlookupOptimised = @"MM_VLOOKUPOPTIMIZED when you need to find things in a table or a range by row (can produce circular reference when badly used).";
            const string DescVlookupOptimisedP1 = @"The value you want to look up.";
            const string DescVlookupOptimisedP2 = @"The range of cells in which the VLOOKUP will search for the lookup_value and the return value. ";
            const string DescVlookupOptimisedP3 = @"The column number (starting with 1 for the left-most column of table_array) that contains the return value.";
            const string DescVlookupOptimisedP4 = @"Optional. A logical value that specifies whether you want VLOOKUP to find an approximate or an exact match";

        private const string DescHlookupOptimised = @"MM_HLOOKUPOPTIMIZED. Searches for a value in the top row of a table or an array of values, and then returns a value in the same column from a row you specify in the table or array. (can produce circular reference when badly used)";
            const string DescHlookupOptimisedP1 = @"The value to be found in the first row of the table. Lookup_value can be a value, a reference, or a text string.";
            const string DescHlookupOptimisedP2 = @"Table of information in which data is looked up. Use a reference to a range or a range name.";
            const string DescHlookupOptimisedP3 = @"he row number in table_array from which the matching value will be returned.";
            const string DescHlookupOptimisedP4 = @"Optional. A logical value that specifies whether you want HLOOKUP to find an exact match or an approximate match.";

        private const string DescCurrentUser = @"Returns the current user name.";

        private const string DescCurrentUserMail = @"Returns the current user mail. (Mind)";

        private const string DescLastChangedBy = @"Returns the user name who made the last change in project (Mind).";

        private const string DescLastChangedDate = @"Returns the date of last project change (Mind).";

        private const string DescLastChangedCellDate = @"Cell for which to return last changed date.";

        private const string DescLastChangedCellUser = @"Cell for which to return last user to make a change.";

        private const string DescLastChangedCellShowUserMail = @"Boolean to specify to show user name or user mail (userName by default, false value) (for Mind).";

        private const string DescHyperlink = @"Creates hyperlink to navigate to chosen cell in Mind.";

        private const string DescHyperLinkCell = @"Cell which we want to navigate to.";

        private const string DescBackupButton = @"Creates backup button for Mind use (Mind functionality).";

        private const string DescNameOfBackupButton = @"Name of backup button.";

        private const string DescMMCHECKLEI = @"Checks if LEI code is a valid code.";

        private const string DescParamMMCHECKLEI = @"LEI code to check.";
        #endregion

        #region Internal Utility Methods

        /// <summary>
        /// Relative tolerance for EqualEpsilon: two doubles count as equal when their gap is at
        /// most one billionth of the larger magnitude.
        /// </summary>
        private const double EPSILON = 1e-09;

        /// <summary>
        /// Find the cell matching the parameters in storedRanges
        /// </summary>
        /// <param name="cellPosition">position of cell</param>
        /// <returns>
        /// index count in storedRanges, returns -1 if not found.
        /// </returns>
        private static int FindIndexStoredRanges(CellPosition cellPosition)
        {
            // Locks on the storedRanges list itself, so this scan cannot interleave with other
            // code that takes the same lock on that list.
            lock (storedRanges)
            {
                // Linear scan in list order, so when several entries share a position the first
                // one wins, and cost grows with the number of stored ranges.
                for (int i = 0; i < storedRanges.Count; i++)
                {
                    CellRange current = storedRanges[i];
                    // The match is decided by isSame on the stored position, not by comparing the
                    // CellRange objects themselves.
                    if (current.cellPosition.isSame(cellPosition))
                    {
                        // Returning from inside the lock block still releases the lock on the way
                        // out.
                        return i;
                    }
                }
            }
            // Also the result when the list is empty.
            return -1; // No one is matching
        }

        // double comparison -> use epsilon to avoid rounding issue
        private static bool EqualEpsilon(double value1, double value2)
        {
            // Scales the allowed gap by the larger magnitude, so the tolerance is relative.
            // Example: 1e9 and 1e9 + 0.5 differ by 0.5, within 1e9 × 1e-9 = 1, and count as equal;
            // 0.001 and 0.0010001 differ by 1e-7, far above about 1e-12, and do not. Zero equals
            // only zero, since comparing 0 with 1e-20 allows a gap of 1e-29. A NaN on either side
            // gives false because every comparison with NaN is false.
            return Math.Abs(value1 - value2) <= Math.Max(Math.Abs(value1), Math.Abs(value2)) * EPSILON;
        }

        /// <summary>
        /// Converts a Wild char string expression into a regulard expression
        /// </summary>
        /// <param name="value">Wild char expression, can include * and ?</param>
        /// <returns>
        /// Regular expression string.
        /// </returns>
        private static string WildCardToRegular(string value)
        {
            // Regex.Escape turns the wildcard characters into \? and \*, which are then swapped
            // for . (exactly one character) and .* (any run, including none). The ^ and $ anchors
            // force the whole text to match. Example: "ab*?" becomes ^ab.*.$, so "abXY" matches
            // and "ab" does not. Every other regex character stays escaped and matches literally.
            return "^" + Regex.Escape(value).Replace("\\?", ".").Replace("\\*", ".*") + "$";
        }

        /// <summary>
        /// Gets the operator and value from the condition expression.
        /// </summary>
        /// <param name="expr">Expression to evaluate (contains both operator and value)</param>
        /// <returns>
        /// our_operator: operator part of the expression
        /// value: value and only value after the operator
        /// </returns>
        private static string GetToken(string expr, out string value)
        {
            // Exactly one branch below sets this, so the method always returns an operator,
            // falling back to "=" when no prefix is recognised.
            string our_operator = "";

            // Default: the whole expression is the value; only the operator branches trim it.
            value = expr;
            // An empty criterion means an equality test against empty text: operator "=" and an
            // empty value.
            if (expr.Length == 0)
            {
                value = "";
                return "=";
            }
            else
            {
                // A single character is never split, so ">" on its own yields operator "=" with
                // value ">". This check also keeps Substring(0, 2) below from running past the end
                // of a one-character string.
                if (expr.Length == 1)
                {
                    // The value keeps its default, the one character itself.
                    our_operator = "=";
                }
                else if (_operators.Contains(expr.Substring(0, 2)))
                {
                    // The two-character test comes first, so a prefix such as ">=" is taken whole
                    // if _operators holds it. Otherwise it would be read as ">" followed by the
                    // value "=5".
                    our_operator = expr.Substring(0, 2);
                    // The value is everything after the operator, e.g. ">=10" gives "10". Spaces
                    // after the operator are kept.
                    value = expr.Substring(2);
                }
                else if (_operators.Contains(expr.Substring(0, 1)))
                {
                    // Single-character operator, e.g. "<5" gives operator "<" and value "5" when
                    // _operators holds "<".
                    our_operator = expr.Substring(0, 1);
                    value = expr.Substring(1);
                }
                else
                {
                    // No recognised prefix: a plain criterion such as "abc" becomes an equality
                    // test on the whole text.
                    our_operator = "=";
                }
            }

            return our_operator;
        }

        /// <summary>
        /// Converts a string array into a 2d column array of strings.
        /// </summary>
        /// <param name="SingleArray">The single array</param>
        /// <returns>
        /// 2D array with only one column containing target values.
        /// </returns>
        private static object[,] SingleArrayToDoubleColumnArray(string[] SingleArray)
        {
            // One row per input element and a single column, so {"a","b"} becomes a 2×1 array; an
            // empty input gives a 0×1 array.
            string[,] outputarray = new string[SingleArray.Length, 1];
            for (int i = 0; i < SingleArray.Length; i++)
            {
                outputarray[i, 0] = SingleArray[i];
            }

            // Array covariance lets the string[,] be returned as object[,] without copying.
            // Writing a non-string value into the result later throws ArrayTypeMismatchException.
            object[,] srp2 = outputarray;
            return srp2;
        }

        /// <summary>
        /// Check if range is empty with size one but null inside
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns>
        /// true if empty, false otherwise
        /// </returns>
        private static bool IsEmptyRange(object[,] range)
        {
            // Fast path for a 1×1 range holding a blank or omitted cell. Only ExcelEmpty and
            // ExcelMissing count as empty, so a cell holding an empty string, a zero or an error
            // value makes the range non-empty.
            if (range.GetUpperBound(0) == 0 && range.GetUpperBound(1) == 0 && IsEmptyCell(range[0, 0]))
                return true;
            else
            {
                // General case: the first non-empty cell decides false at once. An array with a
                // zero-length dimension skips the loops and counts as empty.
                for (int i = 0; i < range.GetLength(0); i++)
                {
                    for (int j = 0; j < range.GetLength(1); j++)
                    {
                        if (!IsEmptyCell(range[i, j]))
                            return false;
                    }
                }

                // Reached only when every cell was blank or omitted.
                return true;
            }
        }

        /// <summary>
        /// Check if cell is empty
        /// </summary>
        /// <param name="value">The cell value.</param>
        /// <returns>
        /// <c>true</c> if empty or missing, <c>false</c> otherwise
        /// </returns>
        private static bool IsEmptyCell(object value)
        {
            // ExcelMissing stands for an omitted optional argument and ExcelEmpty for a blank
            // cell; null is not counted as empty here.
            return value is ExcelMissing || value is ExcelEmpty;
        }

        /// <summary>
        /// Add all the ranges horizontally or vertically (as params) and output the result.
        /// </summary>
        /// <param name="isHorizontal">are the ranges added horizontally or vertically?</param>
        /// <param name="ranges">The ranges to add, one or multiple</param>
        /// <returns>
        /// Addition result
        /// </returns>
        private static object[,] AddAllRanges(bool isHorizontal, params object[] ranges)
        {
            // The first argument is the starting base; the as-cast yields null for anything that
            // is not a 2D object array.
            object[,] orgRange = ranges[0] as object[,];
            // Index of the first argument still to be appended after the base.
            int iRangeIndexBase = 1;

            // Check if first element is Empty (Forces Override)
            if (IsEmptyRange(orgRange))
            {
                // When the base is blank, the first non-empty later range takes its place.
                // Otherwise AddRange would either join data to the blank 1×1 cell or reject it for
                // a size mismatch. Example: for (empty, A, B) the base becomes A and only B is
                // appended.
                for (int iRangeIndex = iRangeIndexBase; iRangeIndex < ranges.Length; iRangeIndex++)
                {
                    if (!IsEmptyRange(ranges[iRangeIndex] as object[,]))
                    {
                        orgRange = ranges[iRangeIndex] as object[,];
                        // Appending resumes after the range that became the base, so that range is
                        // not added twice.
                        iRangeIndexBase = iRangeIndex + 1;
                        break;
                    }
                }
            }

            // Start the addition 
            for (int iRangeIndex = iRangeIndexBase; iRangeIndex < ranges.Length; iRangeIndex++)
            {
                // Each step builds a new array, so ranges are joined left to right (or top to
                // bottom) in argument order, and AddRange skips empty ones. If every range is
                // blank, the blank first range is returned unchanged.
                orgRange = AddRange(orgRange, ranges[iRangeIndex] as object[,], isHorizontal);
            }

            return orgRange;
        }

        /// <summary>
        /// Add 2 ranges horizontally or vertically.
        /// Horizontally the ranges must have the same number of rows,
        /// vertically the same number of columns.
        /// </summary>
        /// <param name="orgRange">The input range</param>
        /// <param name="newRange">The new range.</param>
        /// <param name="isHorizontal">is the range to add horizontal or vertical?</param>
        /// <returns>
        /// concatenated range
        /// </returns>
        /// <exception cref="Exception">Different sizes of ranges</exception>
        private static object[,] AddRange(object[,] orgRange, object[,] newRange, bool isHorizontal = false)
        {
            // Nothing to add if the new range is empty
            if (IsEmptyRange(newRange))
                return orgRange;

            // Throws Exception if unbalanced
            if (!isHorizontal && orgRange.GetLength(1) != newRange.GetLength(1) ||
                 isHorizontal && orgRange.GetLength(0) != newRange.GetLength(0))
                throw new Exception("Different sizes of ranges");

            // The check above has already ensured equal row counts for a horizontal join and equal
            // column counts for a vertical one, since && binds tighter than ||. Example: stacking
            // a 2×3 range under a 2×2 range throws "Different sizes of ranges".
            object[,] outputRange;
            if (isHorizontal)
            {
                // A horizontal join keeps the row count and adds the column counts; the two upper
                // bounds plus 2 equal the sum of the two lengths. Example: 2×2 joined with 2×1
                // gives 2×3. The Math.Max equals either row count because they were checked to
                // match.
                outputRange =
                    new object[Math.Max(orgRange.GetUpperBound(0), newRange.GetUpperBound(0)) + 1, orgRange.GetUpperBound(1) + newRange.GetUpperBound(1) + 2];

                // Every output cell is visited once and filled from exactly one of the two
                // sources.
                for (int i = 0; i <= outputRange.GetUpperBound(0); i++)
                {
                    for (int j = 0; j <= outputRange.GetUpperBound(1); j++)
                    {
                        if (j <= orgRange.GetUpperBound(1) &&
                            i <= orgRange.GetUpperBound(0))
                        {
                            // Columns up to the original's last column copy the original range
                            // unchanged.
                            outputRange[i, j] = orgRange[i, j];
                        }
                        else if (i <= orgRange.GetUpperBound(0))
                        {
                            // Later columns come from the new range, shifted left by the
                            // original's width. With a 2-column original, output column 2 reads
                            // newRange column 0.
                            outputRange[i, j] = newRange[i, j - orgRange.GetUpperBound(1) - 1];
                        }
                    }
                }
            }
            else
            {
                // A vertical join adds the row counts and keeps the column count: a 2×3 range on
                // top of a 1×3 range gives 3×3.
                outputRange =
                    new object[orgRange.GetUpperBound(0) + newRange.GetUpperBound(0) + 2, Math.Max(orgRange.GetUpperBound(1), newRange.GetUpperBound(1)) + 1];

                for (int i = 0; i <= outputRange.GetUpperBound(0); i++)
                {
                    for (int j = 0; j <= outputRange.GetUpperBound(1); j++)
                    {
                        if (i <= orgRange.GetUpperBound(0) &&
                            j <= orgRange.GetUpperBound(1))
                        {
                            // Rows within the original's height copy the original range straight
                            // across.
                            outputRange[i, j] = orgRange[i, j];
                        }
                        else if (j <= orgRange.GetUpperBound(1))
                        {
                            // Later rows read the new range, shifted up by the original's height.
                            // With a 2-row original, output row 2 reads newRange row 0.
                            outputRange[i, j] = newRange[i - orgRange.GetUpperBound(0) - 1, j];
                        }
                    }
                }
            }

            // When something was appended the result is always a new array, and neither input is
            // modified.
            return outputRange;
        }

        /// <summary>
        /// Checks if reference is empty.
        /// </summary>
        /// <param name="refXL">Worksheet Range</param>
        /// <returns>
        /// true if empty, false otherwise
        /// </returns>
        private static bool IsEmpty(ExcelReference refXL)
        {
            // A reference whose first row index is 1048575 or higher is reported empty without
            // asking Excel for its value.
            if (refXL.RowFirst >= 1048575)
                return true;
            else
            {
                object a;
                // xlCoerce asks Excel for the current value behind the reference. TryExcel reports
                // failure through its return code instead of throwing, so the fallback below can
                // run.
                XlCall.XlReturn result = XlCall.TryExcel(XlCall.xlCoerce, out a, refXL);
                if (result == XlCall.XlReturn.XlReturnSuccess)
                {
                    // A blank cell coerces to ExcelEmpty. Any actual value, including an empty
                    // string from a formula, counts as non-empty.
                    return a == null || a is ExcelEmpty;
                }
                else
                {
                    // When the value cannot be read, the answer depends only on whether the
                    // reference lists any inner references, not on any cell contents.
                    return refXL.InnerReferences.Count > 0;
                }
            }
        }

        /// <summary>
        /// Filter all ranges in params using the key in specialFilter.
        /// Filter must be in a row.
        /// </summary>
        /// <param name="rangeFilter">Filter variable user-defined in Excel range</param>
        /// <param name="ranges">Ranges to filter in Excel range</param>
        /// <returns>
        /// Filtered range
        /// </returns>
        private static object FilterDim(object[,] rangeFilter, params object[] ranges)
        {
            // The key is rejected only when it spans more than one row and more than one column. A
            // single cell, a single row or a single column passes on to Filter.
            if (rangeFilter.GetUpperBound(0) != 0 && rangeFilter.GetUpperBound(1) != 0)
                return "Invalid key range: should be a single cell.";

            // Check the output ranges: must be a line
            int i = 0;
            // i counts every output argument, empty ones included, so the number in the message is
            // the argument's 1-based position among the outputs.
            foreach (object range in ranges)
            {
                i++;
                object[,] rangeArr = range as object[,];
                if (!IsEmptyRange(rangeArr))
                {
                    // Each non-empty output must be a single row of at least two cells, so a
                    // multi-row range or a lone cell is rejected. Blank outputs are skipped here
                    // and dropped later in Filter.
                    bool invalidOutput = rangeArr.GetUpperBound(0) != 0 || rangeArr.Length == 1;
                    if (invalidOutput)
                    {
                        return String.Format("Invalid output range {0}, it must be a row", i);
                    }
                }
            }

            // Passes isExtract = false, so rows or columns are kept by numeric nonzero key values
            // rather than by removing duplicate keys.
            return Filter(rangeFilter, false, ranges);
        }

        /// <summary>
        /// Filter all ranges in params using the key in specialFilter.
        /// Filter must be in a row.
        /// </summary>
        /// <param name="rangeFilter">Filter variable user-defined in Excel range</param>
        /// <param name="isExtract">If true, remove the duplicates of the rangeFilter</param>
        /// <param name="ranges">Ranges to filter in Excel range</param>
        /// <returns>
        /// Filtered range
        /// </returns>
        private static object Filter(object[,] rangeFilter, bool isExtract, params object[] ranges)
        {
            ExcelReference currentRef = XlCall.Excel(XlCall.xlfCaller) as ExcelReference;

            // Check the key filter: must be a column or a row
            bool isRow = rangeFilter.GetUpperBound(0) != 0 || rangeFilter.Length == 1;
            // isRow is true when the key runs down several rows or is a single cell; each key
            // entry then selects a row of every output. Otherwise the key is one row of several
            // cells, and each entry selects a column. A key both taller and wider than one cell is
            // refused with a message instead of an exception.
            if (isRow && rangeFilter.GetUpperBound(1) != 0)
            {
                return "Invalid key range: should be one column or one row.";
            }

            // Empty output ranges are left out, both of the output size and of the source ranges
            // that the output positions index.
            ranges = ranges.Where(range => !IsEmptyRange(range as object[,])).ToArray();

            // Despite the names, in the row case rowOutput is the total column count of all
            // outputs and colOutput the key length. In the column case colOutput is the total row
            // count of all outputs and rowOutput the key length.
            int sizeF, nbOutput, rowOutput = 0, colOutput = 0;
            if (isRow)
            {
                // Row case: one key entry per row, and the output width is the sum of all outputs'
                // column counts. Example: a 3-row key with outputs A (3×2) and B (3×1) gives sizeF
                // = 3 and 3 output columns.
                sizeF = rangeFilter.GetUpperBound(0) + 1;
                foreach (object range in ranges)
                {
                    object[,] rangeArr = range as object[,];
                    if (!IsEmptyRange(rangeArr))
                        rowOutput += rangeArr.GetUpperBound(1) + 1;
                }

                colOutput = sizeF;
                // nbOutput is the number of output cells written for each kept key: here, one per
                // column across all outputs.
                nbOutput = rowOutput;
            }
            else
            {
                // Column case: one key entry per column, and the output height is the sum of all
                // outputs' row counts.
                sizeF = rangeFilter.GetUpperBound(1) + 1;
                foreach (object range in ranges)
                {
                    object[,] rangeArr = range as object[,];
                    if (!IsEmptyRange(rangeArr))
                        colOutput += rangeArr.GetUpperBound(0) + 1;
                }

                rowOutput = sizeF;
                // Here each kept key writes one cell per row across all outputs.
                nbOutput = colOutput;
            }

            bool found = false;
            // These counters carry across iterations. In the row case nbFound counts kept rows and
            // nbFoundSec the column being written; in the column case the two swap roles.
            int nbFound = 0, nbOriginal = 0, nbFoundSec = 0;
            // Sized for the worst case where every key entry is kept: [key length, total columns]
            // in the row case and [total rows, key length] in the column case. It is trimmed after
            // the loop.
            object[,] rangeTmpFilter = new object[colOutput, rowOutput];
            // Holds the text forms of keys already seen and is used only when isExtract is set.
            // Each lookup is a linear scan, so extraction time grows with the square of the key
            // count.
            List<String> elementsToRemoveDupes = new List<String>();

            // Browse filter to remove / keep rows
            for (int i = 0; i < sizeF; i++)
            {
                object rangeFilterValue;
                if (isRow)
                {
                    // The row case reads the key down its first column, the column case along its
                    // first row.
                    rangeFilterValue = rangeFilter[i, 0];
                }
                else
                {
                    rangeFilterValue = rangeFilter[0, i];
                }

                // In extract mode the first occurrence of each key is kept and later repeats are
                // dropped. Keys are compared by their ToString() forms, so the number 1 and the
                // text "1" count as the same key. Example: keys a, b, a keep the first two rows.
                if (isExtract)
                {
                    found = true;
                    for (int j = 0; j < elementsToRemoveDupes.Count; j++)
                    {
                        if (elementsToRemoveDupes[j] == rangeFilterValue.ToString())
                        {
                            found = false;
                            break;
                        }
                    }

                    // Add if key was not found!
                    if (found)
                    {
                        elementsToRemoveDupes.Add(rangeFilterValue.ToString());
                    }
                }
                else
                {
                    // Otherwise a key keeps its row or column only when it is a number other than
                    // zero: 1, 2 or -1 keep, while 0, text and blank cells drop.
                    found = rangeFilterValue is double && ((double)rangeFilterValue) != 0;
                }

                if (found)
                {
                    // Opens a new output row (row case) or column (column case). The other counter
                    // restarts at 0 and is advanced once per output cell below.
                    if (isRow)
                    {
                        nbFound++;
                        nbFoundSec = 0;
                    }
                    else
                    {
                        nbFoundSec++;
                        nbFound = 0;
                    }

                    nbOriginal++;

                    // Browse all ranges to find corresponding line
                    int tmp = 0;
                    // tmp is the number of output columns (or rows) taken by ranges before
                    // iSpecificRange; both restart for each kept key.
                    int iSpecificRange = 0;
                    for (int j = 0; j < nbOutput; j++)
                    {
                        // Increment counter
                        if (isRow)
                        {
                            // The counter moves to the next output column (row case) or row
                            // (column case) before the write, so the write below uses it minus
                            // one.
                            nbFoundSec++;
                        }
                        else
                        {
                            nbFound++;
                        }

                        // Find target range
                        int iRow, iCol;
                        if (isRow)
                        {
                            // Walks forward through the outputs until position j falls inside the
                            // current range. Example with A (3×2) and B (3×1): j = 0 and 1 map to
                            // A columns 0 and 1. At j = 2 the test 2 − 0 > 1 moves tmp to 2 and
                            // the range to B, column 0.
                            while (j - tmp > (ranges[iSpecificRange] as object[,]).GetUpperBound(1))
                            {
                                tmp += (ranges[iSpecificRange] as object[,]).GetUpperBound(1) + 1;
                                iSpecificRange++;
                            }
                            // The row case reads row i of the selected output, so every output
                            // needs at least as many rows as the key has entries.
                            iRow = i;
                            iCol = j - tmp;
                        }
                        else
                        {
                            while (j - tmp > (ranges[iSpecificRange] as object[,]).GetUpperBound(0))
                            {
                                tmp += (ranges[iSpecificRange] as object[,]).GetUpperBound(0) + 1;
                                iSpecificRange++;
                            }
                            // The column case mirrors it, reading row j − tmp and column i of the
                            // selected output.
                            iRow = j - tmp;
                            iCol = i;
                        }

                        object currentValue = (ranges[iSpecificRange] as object[,])[iRow, iCol];
                        // Continuing the example with key 1, 0, 2: the first key fills output row
                        // 0 with A[0,0], A[0,1], B[0,0]. The zero skips source row 1, and the
                        // third key fills output row 1 from source row 2.
                        rangeTmpFilter[nbFound - 1, nbFoundSec - 1] = currentValue;
                    }
                }
            }

            // Get only the relevant part of the new array
            object[,] rangeFilterRemovedRows = null;
            // Trims to the kept count: nbFound rows by the full width in the row case, or the full
            // height by nbFoundSec columns in the column case. The example ends as a 2×3 array.
            if (isRow)
            {
                rangeFilterRemovedRows = new object[nbFound, rangeTmpFilter.GetUpperBound(1) + 1];
            }
            else
            {
                rangeFilterRemovedRows = new object[rangeTmpFilter.GetUpperBound(0) + 1, nbFoundSec];
            }

            // Copies the kept block from the top-left of the oversized buffer, where the kept rows
            // or columns were written contiguously.
            for (int i = 0; i <= rangeFilterRemovedRows.GetUpperBound(0); i++)
            {
                for (int j = 0; j <= rangeFilterRemovedRows.GetUpperBound(1); j++)
                {
                    rangeFilterRemovedRows[i, j] = rangeTmpFilter[i, j];
                }
            }

            // Reinitialize result
            rangeTmpFilter = rangeFilterRemovedRows;

            // When nothing was kept, the result becomes a one-cell array holding an empty string,
            // so MMRange never receives a zero-sized array.
            if (rangeTmpFilter.GetLength(0) == 0 || rangeTmpFilter.GetLength(1) == 0)
                rangeTmpFilter = new object[,] { { string.Empty } };

            // Put values in right range (if direct)
            object result = MMRange(rangeTmpFilter, true);
            // Returns whatever MMRange produces for the trimmed array with its second argument set
            // to true, not the array itself.
            return result;
        }
        #endregion
    }
}
