/*
 * Runs the add-in's worksheet functions through an in-process host and checks what the worksheet
 * ends up showing. Run loads lines such as "A1 =FORMULA" or "B2 7" into the host and then
 * calculates the whole sheet. Eval evaluates one formula on its own. Returns, Shows and Formula
 * all turn results into text through Show, so each expectation is a plain string. Tests that use
 * Run replace the sheet they build on. Because the add-in keeps static state between calls, the
 * assembly-level attribute keeps the tests from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM.Distributions;
using ExcelDna.Integration;
using Host;
using Xunit;

// The add-in keeps shared static state (stored ranges, the calling cell).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XLLDistributions.Tests
{
    /// <summary>
    /// The add-in's worksheet functions, called the way the host calls them for Excel.
    /// </summary>
    public class AddInTests
    {
        /// <summary>
        /// Each line is a cell address, a space, and then either a constant or a formula beginning
        /// with "="; Calculate runs after every line is loaded, so formulas can refer to cells
        /// loaded after them.
        /// </summary>
        private static void Run(params string[] lines)
        {
            ExcelHost.Load(lines);
            ExcelHost.Calculate();
        }

        /// <summary>
        /// Evaluates with Z99 as the calling cell, so functions that read their caller get a fixed
        /// cell that none of the tests load.
        /// </summary>
        private static object Eval(string formula)
        {
            return ExcelHost.Evaluate(formula, Worksheet.ParseReference("Z99", null));
        }

        /// <summary>
        /// Compares text rather than objects, so a number, an error, a reference and an array are
        /// all checked the same way.
        /// </summary>
        private static void Returns(string expected, string formula)
        {
            Assert.Equal(expected, Show(Eval(formula)));
        }

        /// <summary>
        /// What a cell or a block of cells shows after the calculation.
        /// </summary>
        private static string Shows(string address)
        {
            // A single address yields one value, while a block such as A1:B2 yields a 2-D array
            // that Show prints in braces.
            return Show(Worksheet.GetValue(Worksheet.ParseReference(address, null)));
        }

        private static string Formula(string address)
        {
            // Cells is keyed by the zero-based (row, column) of the reference, so A2 is (1, 0); a
            // cell that was never written makes the lookup throw rather than return an empty
            // formula.
            ExcelReference cell = Worksheet.ParseReference(address, null);
            return Worksheet.Cells[(cell.RowFirst, cell.ColumnFirst)].Formula;
        }

        /// <summary>
        /// Renders results as expected strings: references become addresses, scalars go through
        /// Worksheet.Text, and arrays print rows separated by ";" and columns by ",". For example,
        /// {1,2;3,4} is two rows of two, and an empty cell prints as nothing, so "{,}" is one row
        /// of two blanks.
        /// </summary>
        private static string Show(object value)
        {
            if (value is ExcelReference reference)
                return Worksheet.Address(reference);
            if (!(value is object[,] values))
                return Worksheet.Text(value);
            return "{" + string.Join(";", Enumerable.Range(0, values.GetLength(0)).Select(i =>
                string.Join(",", Enumerable.Range(0, values.GetLength(1)).Select(j => Worksheet.Text(values[i, j]))))) + "}";
        }

        [Fact]
        public void ListsSpillIntoTheirGrids()
        {
            Run("A1 =MM_DISTRIBUTIONSLIST()", "C1 =MM_RISKMEASURESLIST()", "E1 =MM_COPULASLIST()");
            // The 23 rows A1:A23 are expected to hold the library's distribution names in library
            // order, and E1:E8 the copula names, so the add-in lists stay tied to the library
            // lists.
            Assert.Equal("{" + string.Join(";", _C_SDistributions.SupportedDistributions) + "}", Shows("A1:A23"));
            Assert.Equal("{Mean;StdDev;VaR;TVaR;RuinProb}", Shows("C1:C5"));
            Assert.Equal("{" + string.Join(";", _C_SCopulas.SupportedCopulas()) + "}", Shows("E1:E8"));
            // Every cell a spill writes holds a MM_GETRANGE formula in R1C1 form that points back
            // at the spilling cell; A24, one row past the list, stays empty.
            Assert.Equal("=MM_GETRANGE(R1C1,R1C1)", Formula("A23"));
            Assert.Equal("", Shows("A24"));
        }

        [Fact]
        public void ParameterNameOrMessage()
        {
            Returns("sigma: standard deviation", "=MM_PARAMNAME(\"Normal\",2)");
            // An unknown distribution comes back as a message string, not an error value.
            Returns("Distribution not found.", "=MM_PARAMNAME(\"Nope\",1)");
        }

        [Fact]
        public void TableLookupByCriteria()
        {
            Run("A1 Key", "B1 Year", "C1 Rate", "A2 a", "B2 1", "C2 0.1", "A3 a", "B3 2", "C3 0.2", "A4 b", "B4 1", "C4 0.3");
            // The criteria are matched against the columns after the header column in order, so
            // "a",2 matches Key=a and Year=2 and yields 0.2; a column of keys with Year=1 yields
            // one rate per key.
            Returns("0.2", "=MM_READTABLE(A1:C4,\"Rate\",\"a\",2)");
            Returns("{0.1;0.3}", "=MM_READTABLE(A1:C4,\"Rate\",{\"a\";\"b\"},1)");
            Returns("Combination of criteria not found in selected table.", "=MM_READTABLE(A1:C4,\"Rate\",\"c\")");
            // "Key" is a header, not a data value, so it matches no row and the header row itself
            // is never searched.
            Returns("Combination of criteria not found in selected table.", "=MM_READTABLE(A1:C4,\"Rate\",\"Key\")");
            // The NAN variant replaces the not-found message with #N/A.
            Returns("#N/A", "=MM_READTABLENAN(A1:C4,\"Rate\",\"c\")");
            Returns("Header Cost not found in selected table", "=MM_READTABLE(A1:C4,\"Cost\",\"a\")");
            Returns("Invalid table", "=MM_READTABLE(A1:A4,\"Key\",\"a\")");
            // Two criteria ranges of different shapes, a column and a row, are rejected.
            Returns("Invalid comparison ranges", "=MM_READTABLE(A1:C4,\"Rate\",{\"a\";\"b\"},{1,2})");
        }

        [Fact]
        public void UnionsSpillSideBySideAndStacked()
        {
            // HUNION places ranges side by side and VUNION stacks them. The D10 union joins a 2x1
            // range with a 1x2 range, and the expected #VALUE! shows that mismatched heights are
            // not padded.
            Run("A1 1", "A2 2", "B1 10", "B2 20", "D1 =MM_HUNION(A1:A2,B1:B2)", "D5 =MM_VUNION(A1:B1,A2:B2,A1:B1)", "D10 =MM_HUNION(A1:A2,A1:B1)");
            Assert.Equal("{1,10;2,20}", Shows("D1:E2"));
            Assert.Equal("{1,10;2,20;1,10}", Shows("D5:E7"));
            Assert.Equal("#VALUE!", Shows("D10"));
        }

        [Fact]
        public void KeyFiltersKeepChosenOrFirstRows()
        {
            // Key 1 keeps a row and key 0 drops it; in the A12 formula an empty argument in the
            // output list is skipped, so it yields the same two rows as A1.
            Run("A1 =MM_FILTER({1;0;1},{\"a\";\"b\";\"c\"},{1;2;3})", "A5 =MM_FILTERDIM({1,0,1},{\"a\",\"b\",\"c\"})",
                "A8 =MM_REMOVEDUPLICATES({\"x\";\"y\";\"x\"},{1;2;3})", "A12 =MM_FILTER({1;0;1},{\"a\";\"b\";\"c\"},,{1;2;3})");
            Assert.Equal("{a,1;c,3}", Shows("A1:B2"));
            Assert.Equal("{a,1;c,3}", Shows("A12:B13"));
            Assert.Equal("{a,c}", Shows("A5:B5"));
            // REMOVEDUPLICATES keeps the first row of each repeated key, so "x" keeps 1 and drops
            // 3.
            Assert.Equal("{1;2}", Shows("A8:A9"));
            Returns("Invalid key range: should be one column or one row.", "=MM_FILTER({1,0;0,1},{1;2})");
            Returns("Invalid output range 1, it must be a row", "=MM_FILTERDIM({1,0},{1;2})");
        }

        [Fact]
        public void SetSizeCopiesItsFormulaOverTheGrid()
        {
            // SETSIZE(3,2) spills zeros over 3 rows and 2 columns starting at B2; the cells just
            // below (B5:C5) and just to the right (D2:D3) must stay blank.
            Run("B2 =MM_SETSIZE(3,2)");
            Assert.All(new[] { "B2", "C2", "B3", "C3", "B4", "C4" }, cell => Assert.Equal("=MM_SETSIZE(3,2)", Formula(cell)));
            Assert.Equal("{0,0;0,0;0,0}", Shows("B2:C4"));
            Assert.Equal("{,}", Shows("B5:C5"));
            Assert.Equal("{;}", Shows("D2:D3"));
        }

        [Fact]
        public void FlattenSpillsTheRange()
        {
            Run("A1 =MM_FLATTENDIM({1,2;3,4},TRUE)");
            Assert.Equal("{1,2;3,4}", Shows("A1:B2"));
        }

        [Fact]
        public void GroupBySumsByKeyInKeyOrder()
        {
            // Keys come out sorted ("a" before "b") and the values of equal keys are summed: b
            // gets 1+3=4.
            Run("A1 =MM_GROUPBY({\"b\";\"a\";\"b\"},{1;2;3})");
            Assert.Equal("{a,2;b,4}", Shows("A1:B2"));
            Returns("For correct GroupBy rows should have same size.", "=MM_GROUPBY({\"a\";\"b\"},{1})");
        }

        [Fact]
        public void GroupByAggregatesEachValueColumnOnItsOwn()
        {
            // With two value columns each column is aggregated on its own: AVG gives 1.5 and 15,
            // MIN gives 1 and 10, MAX gives 3 and 20.
            Run("A1 =MM_GROUPBY({\"A\";\"A\"},{1,10;2,20},\"AVG\")", "A4 =MM_GROUPBY({\"A\";\"A\"},{3,10;1,20},\"MIN\")",
                "A7 =MM_GROUPBY({\"A\";\"A\"},{3,10;1,20},\"MAX\")");
            Assert.Equal("{A,1.5,15}", Shows("A1:C1"));
            Assert.Equal("{A,1,10}", Shows("A4:C4"));
            Assert.Equal("{A,3,20}", Shows("A7:C7"));
        }

        [Fact]
        public void SortRangesMovesRowsWithTheirKeys()
        {
            // Rows are sorted by the first range and the output ranges move with their keys; the
            // trailing FALSE sorts descending, and blank arguments before it are skipped.
            Run("A1 =MM_SORTRANGES({3;1;2},{\"c\";\"a\";\"b\"},{30;10;20})", "A5 =MM_SORTRANGES({3;1;2},{\"c\";\"a\";\"b\"},,,FALSE)");
            Assert.Equal("{a,10;b,20;c,30}", Shows("A1:B3"));
            Assert.Equal("{c;b;a}", Shows("A5:A7"));
            Returns("Keys and ouputs must have the same number of rows.", "=MM_SORTRANGES({1;2},{1})");
        }

        [Fact]
        public void StoredRangeIsReadBackThroughGetRange()
        {
            // The range stored by MM_RANGE at F6 is read back through the MM_GETRANGE formulas the
            // spill writes; GETRANGE given a number rather than a reference leaves its cell with a
            // null value.
            Run("F6 =MM_RANGE({1,2;3,4})", "A1 =MM_GETRANGE(F6,F6)", "A2 =MM_GETRANGE(5,5)");
            Assert.Equal("{1,2;3,4}", Shows("F6:G7"));
            Assert.Equal("=MM_GETRANGE(R6C6,R6C6)", Formula("G7"));
            Assert.Equal("", Shows("A1"));
            Assert.Null(Worksheet.Cells[(1, 0)].Value);
        }

        [Fact]
        public void SpillClearsWhatIsLeftPastItsGrid()
        {
            // A1 spills two rows, after which B1, B2 and A3 are expected blank, while C3 and A5
            // keep their constants.
            Run("A1 =MM_RANGE({1;2})", "B1 9", "B2 9", "A3 7", "C3 8", "A5 5");
            Assert.Equal("{1;2}", Shows("A1:A2"));
            Assert.Equal("{;}", Shows("B1:B2"));
            Assert.Equal("", Shows("A3"));
            Assert.Equal("5", Shows("A5"));
            Assert.Equal("8", Shows("C3"));
        }

        [Fact]
        public void SortValues()
        {
            // A row input stays a row and a column stays a column; a scalar becomes a one-element
            // array, and SORTDIM rejects a two-column row.
            Returns("{1,2,3}", "=MM_SORTRANGE({3,1,2})");
            Returns("{3;2;1}", "=MM_SORTRANGE({3;1;2},FALSE)");
            Returns("{a;b}", "=MM_SORT({\"b\";\"a\"})");
            Returns("{5}", "=MM_SORTDIM(5)");
            Returns("#VALUE!", "=MM_SORTDIM({1,2})");
        }

        [Fact]
        public void RanksAreUniqueInInputOrder()
        {
            // Ranks count from the smallest unless FALSE is passed; ties are broken by input
            // order, so the two 10s get ranks 3 and 4 rather than a shared rank.
            Returns("{3,1,2}", "=MM_RANKRANGE({30,10,20})");
            Returns("{1;3;2;4}", "=MM_RANK({30;10;20;10},FALSE)");
            Returns("{1}", "=MM_RANKDIM(7)");
            Returns("#VALUE!", "=MM_RANKDIM({1;2})");
        }

        [Fact]
        public void ConditionalCountAndSum()
        {
            Returns("1", "=MM_COUNTIF(5,\">3\")");
            // A criterion that differs from the value only past twelve decimals still counts as
            // equal, so "<>" rejects 5.
            Returns("0", "=MM_COUNTIF(5,\"<>5.000000000001\")");
            Returns("1", "=MM_COUNTIF(\"Apple\",\"A?p*\")");
            // "?" and "*" act as wildcards, but "." is literal; ">a" compares text, so "b" passes.
            Returns("0", "=MM_COUNTIF(\"abc\",\"a.c\")");
            Returns("1", "=MM_COUNTIF(\"b\",\">a\")");
            Returns("0", "=MM_COUNTIFS(5,\">3\",2,\"<1\")");
            // A trailing criterion whose range argument is left empty is expected to be ignored,
            // so the count stays 1.
            Returns("1", "=MM_COUNTIFS(5,\">=5\",\"x\",\"x\",,\"<0\")");
            Returns("2", "=MM_SUMIF(5,\">3\",2)");
            // Without a sum range, the tested range itself is summed, and text in it adds 0.
            Returns("5", "=MM_SUMIF(5,\">3\")");
            Returns("2", "=MM_SUMIF(\"x\",\"x\",2)");
            Returns("0", "=MM_SUMIF(\"x\",\"x\")");
            Returns("0", "=MM_SUMIF(\"x\",\"y\",2)");
            // SUMIFS takes the sum range first and then pairs of range and criterion; all of them
            // must hold for 7 to be added.
            Returns("7", "=MM_SUMIFS(7,5,\">3\",\"x\",\"=x\")");
            Returns("0", "=MM_SUMIFS(7,5,\"<3\")");
        }

        [Fact]
        public void JoinsSpillMatchedRows()
        {
            // The third and fourth ranges drive the join: keys 2, 3 and 4 with values x, y, z are
            // matched against keys 1, 2 and 3 carrying a, b and c. The inner join drops 4, while
            // the outer join keeps it with a blank partner.
            Run("A1 1", "A2 2", "A3 3", "B1 a", "B2 b", "B3 c", "C1 2", "C2 3", "C3 4", "D1 x", "D2 y", "D3 z",
                "A6 =MM_RIGHTINNERJOIN(A1:A3,B1:B3,C1:C3,D1:D3)", "A10 =MM_RIGHTOUTERJOIN(A1:A3,B1:B3,C1:C3,D1:D3)");
            Assert.Equal("{x,b;y,c}", Shows("A6:B7"));
            Assert.Equal("{x,b;y,c;z,}", Shows("A10:B12"));
            // Every driving row pairs with every match of its key, duplicates on either side.
            Run("F1 =MM_RIGHTINNERJOIN({\"x\";\"y\"},{\"b\";\"c\"},{\"x\";\"x\";\"y\"},{1;2;3})",
                "F6 =MM_RIGHTOUTERJOIN({\"x\";\"y\"},{\"b\";\"c\"},{\"x\";\"x\";\"z\"},{1;2;3})",
                "F10 =MM_RIGHTINNERJOIN({\"x\";\"x\"},{\"b\";\"c\"},{\"x\";\"x\";\"x\"},{1;2;3})");
            Assert.Equal("{1,b;2,b;3,c}", Shows("F1:G3"));
            Assert.Equal("{1,b;2,b;3,}", Shows("F6:G8"));
            Assert.Equal("{1,b;1,c;2,b;2,c;3,b;3,c}", Shows("F10:G15"));
            Returns("Invalid key 1 range: should be one column or one row.", "=MM_RIGHTINNERJOIN({1,2;3,4},{1,2;3,4},{1},{1})");
        }

        [Fact]
        public void SheetNavigation()
        {
            Run("B2 1", "C2 2", "D2 3", "B3 4", "C3 5", "D3 6", "B4 7", "C4 8", "D4 9");
            // Starting at B2, the table extends over the filled block to D4; LASTROW and
            // LASTCOLUMN return one-based numbers (4 for row 4 and column D).
            Returns("B2:D4", "=MM_TABLE(B2)");
            Returns("B2:B4", "=MM_COLUMN(B2)");
            Returns("B2:D2", "=MM_ROW(B2)");
            Returns("4", "=MM_LASTROW(B2)");
            Returns("B4", "=MM_LASTROWCELL(B2)");
            Returns("4", "=MM_LASTCOLUMN(B2)");
            Returns("D2", "=MM_LASTCOLUMNCELL(B2)");
            Returns("Please select a cell", "=MM_TABLE(5)");
        }

        [Fact]
        public void InstanceUnionSpillsTheTable()
        {
            // The table found from B2 is spilled from F1; a number in place of a cell gives the
            // message in the cell.
            Run("B2 1", "C2 2", "B3 3", "C3 4", "F1 =MM_INSTANCEUNION(B2,TRUE)", "F5 =MM_INSTANCEUNION(7,TRUE)");
            Assert.Equal("{1,2;3,4}", Shows("F1:G2"));
            Assert.Equal("Please select a valid cell", Shows("F5"));
        }

        [Fact]
        public void LoopsAndLabelsPickTheIndexedElement()
        {
            // SENSITIVITY takes a one-based row of a 2-D range: index 2 picks {3,4}.
            Run("A1 =MM_SENSITIVITY({1,2;3,4},2)");
            Assert.Equal("{3,4}", Shows("A1:B1"));
            Returns("Index is greater than row range size", "=MM_SENSITIVITY({1,2},2)");
            // LOOP uses a one-based index into a single row or column; a scalar is returned
            // whatever the index, here 9.
            Returns("20", "=MM_LOOP(\"L\",{10;20;30},2)");
            Returns("30", "=MM_LOOP(\"L\",{10,20,30},3)");
            Returns("5", "=MM_LOOP(\"L\",5,9)");
            Returns("Index should be 1 or greater.", "=MM_LOOP(\"L\",{1;2},-1)");
            Returns("Index is greater than the range size", "=MM_LOOP(\"L\",{1;2},3)");
            Returns("Range should be either 1*N or N*1 grid.", "=MM_LOOP(\"L\",{1,2;3,4})");
            Returns("Reference cell can't be string, empty cell or zero", "=MM_LOOP(\"L\",\"x\")");
            Returns("b", "=MM_LOOPINSTANCE(\"L\",{1;2},{\"a\",\"b\"},2)");
            Returns("y", "=MM_LOOPLABELS(\"L\",{\"x\";\"y\"},2)");
            Returns("q", "=MM_SENSITIVITYLABELS({\"p\",\"q\"},2)");
        }

        [Fact]
        public void LoopOnAnEmptyCellAnswersWithTheMessage()
        {
            // An empty referenced cell is rejected with the same message as text or zero.
            Run("A1 =MM_LOOP(\"L\",C1)", "A2 =MM_LOOPINSTANCE(\"L\",C1,C1)");
            Assert.Equal("Reference cell can't be string, empty cell or zero", Shows("A1"));
            Assert.Equal("Reference cell can't be string, empty cell or zero", Shows("A2"));
        }

        [Fact]
        public void ConcatenateJoinsRowByRow()
        {
            // A 2-D range is joined row by row, with "-" as the separator given here; "|" is the
            // expected default.
            Returns("a-1-b-2", "=MM_CONCATENATE({\"a\",1;\"b\",2},\"-\")");
            Returns("a|b", "=MM_CONCATENATE({\"a\",\"b\"})");
            Returns("5", "=MM_CONCATENATE(5)");
        }

        [Fact]
        public void ResultAndRiskMeasureForOneRun()
        {
            // Text and empty cells are skipped when summing, so 1 and 3 give 4.
            Returns("4", "=MM_RESULT({1,\"x\",3})");
            Run("A1 1", "A3 3");
            Returns("4", "=MM_RESULT(A1:A3)");
            Returns("7", "=MM_RESULT(7)");
            // RuinProb with threshold 5 gives 1 for 4 and 0 for 5, and the measure name is not
            // case-sensitive; for a single value, StdDev is 0 and VaR is the value itself.
            Returns("1", "=MM_RM(4,\"RuinProb\",5)");
            Returns("0", "=MM_RM(5,\"ruinprob\",5)");
            Returns("0", "=MM_RM(3,\"StdDev\")");
            Returns("3", "=MM_RM(3,\"VaR\",0.99)");
        }

        [Fact]
        public void IfsReturnsTheFirstTrueCondition()
        {
            Returns("2", "=IFS(FALSE,1,TRUE,2,TRUE,3)");
            // Twelve false pairs, 24 arguments, give #N/A, as does a single false pair.
            Returns("#N/A", "=IFS(" + string.Join(",", Enumerable.Repeat("FALSE,1", 12)) + ")");
            Returns("#N/A", "=IFS(FALSE,1)");
            Returns("#VALUE!", "=IFS(\"x\",1,TRUE,2)");
            Returns("You've entered too few arguments for this function", "=IFS(TRUE,)");
        }

        [Fact]
        public void ExcelLookups()
        {
            Run("A1 a", "A2 B", "A3 c");
            // MATCH with type 0 finds "b" against "B", so the comparison ignores case; HLOOKUP
            // with no range flag matches 2.5 approximately to the column of 2.
            Returns("2", "=MM_MATCHOPTIMIZED(\"b\",A1:A3,0)");
            Returns("y", "=MM_VLOOKUPOPTIMIZED(2,{1,\"x\";2,\"y\";3,\"z\"},2,FALSE)");
            Returns("y", "=MM_HLOOKUPOPTIMIZED(2.5,{1,2,3;\"x\",\"y\",\"z\"},2)");
        }

        [Fact]
        public void LeiCheckDigits()
        {
            // Only the exact 20-character upper-case string passes; a changed check digit, lower
            // case, a missing character or check digits "99" all give 0.
            Returns("1", "=MM_CHECKLEI(\"5493001KJTIIGC8Y1R12\")");
            Returns("0", "=MM_CHECKLEI(\"5493001KJTIIGC8Y1R13\")");
            Returns("0", "=MM_CHECKLEI(\"5493001kjtiigc8y1r12\")");
            Returns("0", "=MM_CHECKLEI(\"5493001KJTIIGC8Y1R1\")");
            Returns("0", "=MM_CHECKLEI(\"5493001KJTIIGC8Y1R99\")");
        }

        [Fact]
        public void DistributionFitOfASheetColumn()
        {
            // The 300 cells hold Normal(2,1) quantiles at (i+0.5)/300, written with round-trip
            // invariant formatting so the values read back exactly. Fitting Normal(2,1) must score
            // above 0.99, while the mean-and-standard-deviation form with mean 5 must score below
            // 1e-6.
            Run(Enumerable.Range(0, 300).Select(i => "A" + (i + 1) + " " + _C_SDistributions.INVCDF("Normal", (i + 0.5) / 300, 2, 1).ToString("R", System.Globalization.CultureInfo.InvariantCulture))
                .Concat(new[] { "C1 =MM_DISTRIBUTIONFIT(A1:A300,\"Normal\",2,1)", "C2 =MM_DISTRIBUTIONFIT_MS(A1:A300,\"Normal\",5,1)",
                    "C3 =MM_DISTRIBUTIONFIT(A1:A300,\"Nope\",2,1)" }).ToArray());
            Assert.True((double)Worksheet.GetValue(Worksheet.ParseReference("C1", null)) > 0.99);
            Assert.True((double)Worksheet.GetValue(Worksheet.ParseReference("C2", null)) < 1e-6);
            Assert.Equal("Distribution not found.", Shows("C3"));
        }

        [Fact]
        public void ProfitSharingRateByBisection()
        {
            // The answer must be within 1e-9 tolerance of 0.02, checked to 9 decimals; rate and
            // amount ranges of different lengths give #VALUE!.
            Assert.Equal(0.02, (double)Eval("=MM_PROFITSHARING_OPTI({0.01;0.03},{100;200},8,1e-9)"), 9);
            Returns("0", "=MM_PROFITSHARING_OPTI({0.01;0.03},{100;200},5,0.01)");
            Returns("#VALUE!", "=MM_PROFITSHARING_OPTI({0.01;0.03},{100},8,0.01)");
        }

        [Fact]
        public void LifeExpectancyWithItsDefaults()
        {
            // With no extra arguments the add-in is expected to match the library call with 1 and
            // 1, shown below as 1.98.
            Assert.Equal(1.98, (double)Eval("=MM_LIFEEXP({0.1;0.2;0.5})"), 12);
            Assert.Equal(1.52, (double)Eval("=MM_LIFEEXP({0.1;0.2;0.5},2,0.5)"), 12);
        }

        [Theory]
        [InlineData("=MM_INSTANCE(5,\"k\")", "5")]
        [InlineData("=MM_ISINSTANCELOADED(5,\"k\")", "TRUE")]
        [InlineData("=MM_INSTINDEX()", "1")]
        [InlineData("=MM_INSTANCEKEY(\"k\")", "k")]
        [InlineData("=MM_AOC(3,)", "1")]
        [InlineData("=MM_AOC(3,2)", "2")]
        [InlineData("=MM_AOCVALUE(7,TRUE)", "7")]
        [InlineData("=MM_AOCISOPTION(7)", "0")]
        [InlineData("=MM_AOCSTATUS()", "TRUE")]
        [InlineData("=MM_SENSITIVITYSTATUS()", "TRUE")]
        [InlineData("=MM_BATCHINDEX()", "1")]
        [InlineData("=MM_BATCHINDEX(3)", "3")]
        [InlineData("=MM_GOALSEEK(1,2,0,0,\"Newton\",0,0,5)", "5")]
        [InlineData("=MM_CUSTOMGOALSEEK({1;2},{4;5},,,)", "{4,5}")]
        [InlineData("=MM_OPTIMIZE(1,\"Min\",{1,2})", "{1,2}")]
        [InlineData("=MM_SIMINDEXQUANTILE(9,0.5)", "1")]
        [InlineData("=MM_SUM(5)", "5")]
        [InlineData("=MM_MATCH(1,2,0)", "1")]
        [InlineData("=MM_DIMINDEX(\"d\")", "1")]
        [InlineData("=MM_DIMSIZE(\"d\")", "1")]
        [InlineData("=MM_HYPERLINK(A1)", "0")]
        [InlineData("=MM_BACKUPBUTTON(\"b\")", "b")]
        [InlineData("=MM_BACKUPBUTTON()", "#VALUE!")]
        public void ModelEngineFunctionsAnswerForOneRun(string formula, string expected)
        {
            Returns(expected, formula);
        }

        [Fact]
        public void UserAndChangeInfo()
        {
            // Both user functions and LASTCHANGEDBY return the account name of the running
            // process; the date is an OLE Automation date within a minute of now.
            Returns(Environment.UserName, "=MM_CURRENTUSER()");
            Returns(Environment.UserName, "=MM_CURRENTUSERMAIL()");
            Returns(Environment.UserName, "=MM_LASTCHANGEDBY(A1,TRUE)");
            Assert.InRange((double)Eval("=MM_LASTCHANGEDDATE(A1)"), DateTime.Now.AddMinutes(-1).ToOADate(), DateTime.Now.AddMinutes(1).ToOADate());
        }
    }
}
