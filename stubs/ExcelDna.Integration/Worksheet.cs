// STAND-IN: Excel's side of the add-in, which these machines lack. One in-memory sheet
// (SheetId 1) of cells, each with a value and optionally formula text; the calling cell; the
// queue of macros; and the Excel functions that the add-in calls through XlCall, computed from
// the sheet. The host (examples/Host) loads the cells, sets the caller, runs the macros when its
// calculation is over and then calculates the cells that the macros wrote formulas into.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ExcelDna.Integration
{
    public class Cell
    {
        public object Value;
        public string Formula;
    }

    public static class Worksheet
    {
        public const string SheetName = "Sheet1";
        public static readonly IntPtr SheetId = new IntPtr(1);

        /// <summary>
        /// The non-empty cells by (row, column), counted from 0, in row-major order.
        /// </summary>
        public static readonly SortedDictionary<(int Row, int Column), Cell> Cells = new SortedDictionary<(int Row, int Column), Cell>();

        public static readonly Queue<Action> Macros = new Queue<Action>();

        /// <summary>
        /// Cells whose formula was written by a macro and must be calculated again.
        /// </summary>
        public static readonly SortedSet<(int Row, int Column)> Recalculate = new SortedSet<(int Row, int Column)>();

        public static ExcelReference Caller { get; set; }

        // A1 reference inside formula text; a quoted string matches first and is left as it is.
        private static readonly Regex A1InFormula = new Regex("\"[^\"]*\"|(?<![A-Za-z0-9_.])(\\$?)([A-Z]{1,3})(\\$?)([0-9]+)(?![A-Za-z0-9_(\\[])");
        private static readonly Regex A1Cell = new Regex("^\\$?([A-Z]{1,3})\\$?([0-9]+)$", RegexOptions.IgnoreCase);
        private static readonly Regex R1C1Cell = new Regex("^R(\\[-?[0-9]+\\]|[0-9]+)C(\\[-?[0-9]+\\]|[0-9]+)$", RegexOptions.IgnoreCase);

        public static void Clear()
        {
            Cells.Clear();
            Macros.Clear();
            Recalculate.Clear();
            Caller = null;
        }

        internal static object Call(int function, object[] args)
        {
            switch (function)
            {
                case XlCall.xlfCaller:
                    return Caller;
                case XlCall.xlCoerce:
                    return GetValue((ExcelReference)args[0]);
                case XlCall.xlfGetWorkspace:
                    // 4: is the R1C1 reference style on? Excel's default is A1.
                    if (Convert.ToInt32(args[0]) == 4)
                        return false;
                    break;
                case XlCall.xlfGetCell:
                    if (Convert.ToInt32(args[0]) == 41)
                        return FormulaText((ExcelReference)args[1]);
                    break;
                case XlCall.xlfGetFormula:
                    return FormulaText((ExcelReference)args[0]);
                case XlCall.xlfFormulaConvert:
                    // From A1 to R1C1, relative to the given cell; the reference types are kept.
                    if ((bool)args[1] && !(bool)args[2] && args[3] is ExcelMissing)
                    {
                        ExcelReference origin = (ExcelReference)args[4];
                        return MapA1((string)args[0], (columnFixed, column, rowFixed, row) =>
                            "R" + (rowFixed ? (row + 1).ToString() : "[" + (row - origin.RowFirst) + "]") +
                            "C" + (columnFixed ? (column + 1).ToString() : "[" + (column - origin.ColumnFirst) + "]"));
                    }
                    break;
                case XlCall.xlfReftext:
                    return SheetName + "!" + Address((ExcelReference)args[0], true);
                case XlCall.xlcEcho:
                    return true;
                case XlCall.xlcFormulaFill:
                    ExcelReference target = (ExcelReference)args[1];
                    for (int r = target.RowFirst; r <= target.RowLast; r++)
                        for (int c = target.ColumnFirst; c <= target.ColumnLast; c++)
                            WriteFormula(r, c, (string)args[0]);
                    return true;
                case XlCall.xlfMatch:
                    return Match(args[0], (object[,])args[1], args[2]);
                case XlCall.xlfHlookup:
                    return Lookup(args[0], (object[,])args[1], args[2], args[3], true);
                case XlCall.xlfVlookup:
                    return Lookup(args[0], (object[,])args[1], args[2], args[3], false);
            }
            throw new NotSupportedException("Excel function " + function + " is not in the stand-in");
        }

        /// <summary>
        /// The value of one cell (ExcelEmpty when it holds nothing), or an object[,] for a block.
        /// </summary>
        public static object GetValue(ExcelReference reference)
        {
            object[,] values = new object[reference.RowLast - reference.RowFirst + 1, reference.ColumnLast - reference.ColumnFirst + 1];
            for (int i = 0; i < values.GetLength(0); i++)
            {
                for (int j = 0; j < values.GetLength(1); j++)
                {
                    Cells.TryGetValue((reference.RowFirst + i, reference.ColumnFirst + j), out Cell cell);
                    values[i, j] = cell?.Value ?? ExcelEmpty.Value;
                }
            }
            return values.Length == 1 ? values[0, 0] : values;
        }

        /// <summary>
        /// Writes a value, or an object[,] cell by cell, over the block; null clears a cell's
        /// value and formula.
        /// </summary>
        public static void SetValue(ExcelReference reference, object value)
        {
            for (int r = reference.RowFirst; r <= reference.RowLast; r++)
            {
                for (int c = reference.ColumnFirst; c <= reference.ColumnLast; c++)
                {
                    object cellValue = value is object[,] values ? values[r - reference.RowFirst, c - reference.ColumnFirst] : value;
                    if (cellValue == null || cellValue is ExcelEmpty)
                        Cells.Remove((r, c));
                    else
                        Cells[(r, c)] = new Cell { Value = cellValue };
                }
            }
        }

        private static void WriteFormula(int row, int column, string formula)
        {
            Cells[(row, column)] = new Cell { Formula = formula };
            Recalculate.Add((row, column));
        }

        private static string FormulaText(ExcelReference reference)
        {
            Cells.TryGetValue((reference.RowFirst, reference.ColumnFirst), out Cell cell);
            return cell?.Formula ?? Text(cell?.Value);
        }

        /// <summary>
        /// Copy and paste: each destination cell takes the source cell's formula with its relative
        /// A1 references moved by the offset ($ keeps that part), or the source cell's value.
        /// </summary>
        internal static void Copy(ExcelReference source, ExcelReference destination)
        {
            int height = source.RowLast - source.RowFirst + 1, width = source.ColumnLast - source.ColumnFirst + 1;
            for (int r = destination.RowFirst; r <= destination.RowLast; r++)
            {
                for (int c = destination.ColumnFirst; c <= destination.ColumnLast; c++)
                {
                    int sourceRow = source.RowFirst + (r - destination.RowFirst) % height;
                    int sourceColumn = source.ColumnFirst + (c - destination.ColumnFirst) % width;
                    Cells.TryGetValue((sourceRow, sourceColumn), out Cell cell);
                    if (cell?.Formula != null)
                        WriteFormula(r, c, MapA1(cell.Formula, (columnFixed, column, rowFixed, row) =>
                            (columnFixed ? "$" : "") + ColumnName(columnFixed ? column : column + c - sourceColumn) +
                            (rowFixed ? "$" : "") + ((rowFixed ? row : row + r - sourceRow) + 1)));
                    else
                        SetValue(new ExcelReference(r, r, c, c, SheetId), cell?.Value);
                }
            }
        }

        /// <summary>
        /// Rewrites each A1 reference of a formula, given whether its column and row are fixed
        /// ($) and their numbers counted from 0.
        /// </summary>
        private static string MapA1(string formula, Func<bool, int, bool, int, string> map)
        {
            return A1InFormula.Replace(formula, m => !m.Groups[2].Success ? m.Value :
                map(m.Groups[1].Value == "$", ColumnNumber(m.Groups[2].Value) - 1, m.Groups[3].Value == "$", int.Parse(m.Groups[4].Value) - 1));
        }

        /// <summary>
        /// Reads "A1", "$A$1:$C$3", "Sheet1!$A$1" or "R6C6:R[1]C[2]" (relative parts from the
        /// given cell); null when the text is no reference.
        /// </summary>
        public static ExcelReference ParseReference(string text, ExcelReference relativeTo)
        {
            string[] parts = text.Substring(text.IndexOf('!') + 1).Split(':');
            (int Row, int Column)? first = ParseCell(parts[0], relativeTo), last = ParseCell(parts[parts.Length - 1], relativeTo);
            if (parts.Length > 2 || first == null || last == null)
                return null;
            return new ExcelReference(Math.Min(first.Value.Row, last.Value.Row), Math.Max(first.Value.Row, last.Value.Row),
                Math.Min(first.Value.Column, last.Value.Column), Math.Max(first.Value.Column, last.Value.Column), SheetId);
        }

        private static (int Row, int Column)? ParseCell(string text, ExcelReference relativeTo)
        {
            Match m = A1Cell.Match(text);
            if (m.Success && int.Parse(m.Groups[2].Value) > 0)
                return (int.Parse(m.Groups[2].Value) - 1, ColumnNumber(m.Groups[1].Value.ToUpperInvariant()) - 1);
            m = R1C1Cell.Match(text);
            if (m.Success)
                return (R1C1Part(m.Groups[1].Value, relativeTo?.RowFirst ?? 0), R1C1Part(m.Groups[2].Value, relativeTo?.ColumnFirst ?? 0));
            return null;
        }

        private static int R1C1Part(string part, int origin)
        {
            return part.StartsWith("[") ? origin + int.Parse(part.Trim('[', ']')) : int.Parse(part) - 1;
        }

        private static int ColumnNumber(string letters)
        {
            int number = 0;
            foreach (char letter in letters)
                number = number * 26 + letter - 'A' + 1;
            return number;
        }

        private static string ColumnName(int column)
        {
            string name = "";
            for (int n = column + 1; n > 0; n = (n - 1) / 26)
                name = (char)('A' + (n - 1) % 26) + name;
            return name;
        }

        /// <summary>
        /// "A1", "$A$1", or "A1:C4" for a block.
        /// </summary>
        public static string Address(ExcelReference reference, bool absolute = false)
        {
            string dollar = absolute ? "$" : "";
            string first = dollar + ColumnName(reference.ColumnFirst) + dollar + (reference.RowFirst + 1);
            if (reference.RowFirst == reference.RowLast && reference.ColumnFirst == reference.ColumnLast)
                return first;
            return first + ":" + dollar + ColumnName(reference.ColumnLast) + dollar + (reference.RowLast + 1);
        }

        /// <summary>
        /// A value as Excel shows it in a cell.
        /// </summary>
        public static string Text(object value)
        {
            switch (value)
            {
                case double number:
                    return number.ToString(CultureInfo.InvariantCulture);
                case bool logical:
                    return logical ? "TRUE" : "FALSE";
                case ExcelError error:
                    return error == ExcelError.ExcelErrorNA ? "#N/A" : error == ExcelError.ExcelErrorRef ? "#REF!" : error == ExcelError.ExcelErrorName ? "#NAME?" : "#VALUE!";
                default:
                    return value?.ToString() ?? "";
            }
        }

        /// <summary>
        /// Excel's MATCH: type 1 (default) finds the largest value not above the lookup value in
        /// ascending data, 0 the first equal one, -1 the smallest value not below it in descending
        /// data. Text is compared without regard to case.
        /// </summary>
        private static object Match(object value, object[,] array, object type)
        {
            if (array.GetLength(0) > 1 && array.GetLength(1) > 1)
                return ExcelError.ExcelErrorNA;
            List<object> items = new List<object>();
            foreach (object item in array)
                items.Add(item);
            int position = Position(value, items, type is ExcelMissing ? 1 : Math.Sign(Convert.ToDouble(type)));
            return position < 0 ? ExcelError.ExcelErrorNA : (object)(double)(position + 1);
        }

        /// <summary>
        /// Excel's HLOOKUP (horizontal) or VLOOKUP: the match in the first row or column, exact when
        /// range_lookup is FALSE, else approximate on sorted data.
        /// </summary>
        private static object Lookup(object value, object[,] table, object index, object rangeLookup, bool horizontal)
        {
            int line = (int)Convert.ToDouble(index);
            if (line < 1)
                return ExcelError.ExcelErrorValue;
            if (line > table.GetLength(horizontal ? 0 : 1))
                return ExcelError.ExcelErrorRef;
            bool exact = rangeLookup is ExcelEmpty || (!(rangeLookup is ExcelMissing) && !Convert.ToBoolean(rangeLookup));
            List<object> keys = new List<object>();
            for (int i = 0; i < table.GetLength(horizontal ? 1 : 0); i++)
                keys.Add(horizontal ? table[0, i] : table[i, 0]);
            int position = Position(value, keys, exact ? 0 : 1);
            if (position < 0)
                return ExcelError.ExcelErrorNA;
            return horizontal ? table[line - 1, position] : table[position, line - 1];
        }

        private static int Position(object value, List<object> items, int matchType)
        {
            int found = -1;
            for (int i = 0; i < items.Count; i++)
            {
                int? order = Compare(items[i], value);
                if (order == null)
                    continue;
                if (matchType == 0)
                {
                    if (order == 0)
                        return i;
                }
                else if (order * matchType <= 0)
                    found = i;
                else
                    break;
            }
            return found;
        }

        private static int? Compare(object item, object value)
        {
            if (item is double a && value is double b)
                return a.CompareTo(b);
            if (item is string s && value is string t)
                return Math.Sign(string.Compare(s, t, StringComparison.OrdinalIgnoreCase));
            if (item is bool p && value is bool q)
                return p.CompareTo(q);
            return null;
        }
    }
}
