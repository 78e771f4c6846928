// Does Excel's part for the add-in, and no more: loads a sheet file into the stand-in sheet,
// registers the add-in's [ExcelFunction] methods as Excel-DNA does, calculates the formula cells
// with each cell as the caller, runs the queued macros when the calculation is over (as Excel
// does), calculates the cells they wrote formulas into, and prints what came back.
//
// Sheet file: one cell per line, "A1 content"; blank lines and lines starting with # are skipped.
// Content is a number, TRUE/FALSE, text (bare or in double quotes) or a formula =NAME(arg,...),
// whose arguments are numbers, "text", TRUE/FALSE, references (A1, $A$1, A1:C3, R6C6), array
// constants ({1,2;3,4}) or nothing (a missing argument). No nested calls, no operators.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ExcelDna.Integration;

namespace Host
{
    /// <summary>
    /// Holds its state in the static Worksheet and in Formulas, so Load must run before Calculate,
    /// and Evaluate leaves Worksheet.Caller pointing at the last cell it calculated.
    /// </summary>
    public static class ExcelHost
    {
        /// <summary>
        /// Bounds the calculate-then-run-macros rounds, so macros that keep writing formulas cannot
        /// loop forever; cells still waiting after the tenth round stay uncalculated.
        /// </summary>
        private const int MaxRounds = 10;

        /// <summary>
        /// Every public static method marked [ExcelFunction] in the add-in's assembly, keyed by
        /// method name without regard to case, so =pdf(...) finds PDF; ToDictionary throws at type
        /// initialization if two such methods share a name, overloads included.
        /// </summary>
        public static readonly Dictionary<string, MethodInfo> Functions = typeof(XLLDistributions.XLLDistributions).Assembly.GetTypes()
            .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .Where(method => method.GetCustomAttribute<ExcelFunctionAttribute>() != null)
            .ToDictionary(method => method.Name, StringComparer.OrdinalIgnoreCase);

        // The formula text of each formula cell of the loaded file.
        private static readonly Dictionary<(int Row, int Column), string> Formulas = new Dictionary<(int Row, int Column), string>();

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project examples/Host -- SHEETFILE");
                return 2;
            }
            List<(int Row, int Column)> formulaCells = Load(File.ReadAllLines(args[0]));
            Dictionary<(int Row, int Column), object> results = Calculate();
            // Formulas keeps the text loaded from the file, so a cell that a macro later wrote
            // over still prints with its original formula and first result.
            foreach ((int Row, int Column) position in formulaCells)
                Console.WriteLine("{0} {1} -> {2}", Address(position), Formulas[position], Format(results[position]));
            Console.WriteLine();
            Console.WriteLine("Sheet:");
            // Cells is sorted by (row, column), so the sheet prints in row-major order with the
            // final values and the formulas the cells hold now.
            foreach (KeyValuePair<(int Row, int Column), Cell> cell in Worksheet.Cells)
                Console.WriteLine("{0} {1}{2}", Address(cell.Key), Format(cell.Value.Value), cell.Value.Formula == null ? "" : "  " + cell.Value.Formula);
            return 0;
        }

        /// <summary>
        /// Empties the sheet and loads the lines of a sheet file; returns the formula cells.
        /// </summary>
        public static List<(int Row, int Column)> Load(IEnumerable<string> lines)
        {
            Worksheet.Clear();
            Formulas.Clear();
            foreach (string line in lines.Select(text => text.Trim()).Where(text => text.Length > 0 && !text.StartsWith("#")))
            {
                // A null separator splits at whitespace, so "B2 =PDF(1, 2)" gives the address and
                // the rest whole, and a bare "B2" gives no content.
                string[] parts = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
                // With no caller, relative R1C1 parts count from row and column 0; a block such as
                // A1:B2 is accepted and only its top-left cell is used.
                ExcelReference cell = Worksheet.ParseReference(parts[0], null) ?? throw new FormatException("Not a cell: " + line);
                string content = parts.Length > 1 ? parts[1].Trim() : "";
                if (content.StartsWith("="))
                {
                    // The value stays null until Calculate evaluates the formula.
                    Worksheet.Cells[(cell.RowFirst, cell.ColumnFirst)] = new Cell { Formula = content };
                    Formulas[(cell.RowFirst, cell.ColumnFirst)] = content;
                }
                else
                    Worksheet.SetValue(cell, Constant(content));
            }
            // Tuples order by row, then column.
            return Formulas.Keys.OrderBy(position => position).ToList();
        }

        /// <summary>
        /// Calculates every formula cell in row-major order, runs the queued macros, then the
        /// cells they wrote formulas into, while anything is written. Returns each cell's first
        /// result, that of the formula it had before any macro wrote over it.
        /// </summary>
        public static Dictionary<(int Row, int Column), object> Calculate()
        {
            Dictionary<(int Row, int Column), object> results = new Dictionary<(int Row, int Column), object>();
            // Round 0 takes the formula cells in row-major order, so a formula that reads a
            // formula cell further down sees that cell's null value, which GetValue returns as
            // ExcelEmpty.
            List<(int Row, int Column)> pass = Worksheet.Cells.Where(cell => cell.Value.Formula != null).Select(cell => cell.Key).ToList();
            for (int round = 0; round < MaxRounds && pass.Count > 0; round++)
            {
                foreach ((int Row, int Column) position in pass)
                {
                    // Checked again because a macro or a function may have replaced the cell with
                    // a value or removed it.
                    if (Worksheet.Cells.TryGetValue(position, out Cell cell) && cell.Formula != null)
                    {
                        object result = Evaluate(cell.Formula, new ExcelReference(position.Row, position.Row, position.Column, position.Column, Worksheet.SheetId));
                        // TryAdd keeps the first result; later rounds change the cell's value but
                        // not this entry.
                        results.TryAdd(position, result);
                        cell.Value = CellValue(result);
                    }
                }
                // Cleared before the macros run, so the next pass holds just the cells that the
                // macros write formulas into; any added while formulas were calculated are
                // dropped.
                Worksheet.Recalculate.Clear();
                // A macro that queues another macro has it run in the same drain.
                while (Worksheet.Macros.Count > 0)
                    Worksheet.Macros.Dequeue()();
                // Recalculate is sorted, so later passes are row-major too.
                pass = Worksheet.Recalculate.ToList();
            }
            return results;
        }

        /// <summary>
        /// Calls the formula's function with the arguments converted as Excel-DNA converts them
        /// by the declared parameter types, the given cell being the caller.
        /// </summary>
        public static object Evaluate(string formula, ExcelReference caller)
        {
            int open = formula.IndexOf('(');
            // Needs the form =NAME(...) with a known name; "=PDF(1" or "=FOO(1)" gives #NAME?.
            if (!formula.StartsWith("=") || open < 0 || !formula.EndsWith(")") || !Functions.TryGetValue(formula.Substring(1, open - 1).Trim(), out MethodInfo function))
                return ExcelError.ExcelErrorName;
            // "=F()" gives no texts, so every parameter receives ExcelMissing.
            List<string> texts = Split(formula.Substring(open + 1, formula.Length - open - 2), ',');
            ParameterInfo[] parameters = function.GetParameters();
            // Extra arguments give #VALUE!; missing trailing ones become ExcelMissing below.
            if (texts.Count > parameters.Length)
                return ExcelError.ExcelErrorValue;
            object[] args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                object argument = i < texts.Count ? Argument(texts[i].Trim(), caller) : ExcelMissing.Value;
                // Argument returns null for a bare word that is neither a reference, a number nor
                // TRUE/FALSE, as Excel shows #NAME? for an unknown name.
                if (argument == null)
                    return ExcelError.ExcelErrorName;
                if (!TryConvert(argument, parameters[i], out args[i]))
                    return ExcelError.ExcelErrorValue;
            }
            // Set just before the call, so xlfCaller inside the function returns this cell.
            Worksheet.Caller = caller;
            try
            {
                return Normalize(function.Invoke(null, args));
            }
            catch (TargetInvocationException)
            {
                // Reflection wraps an exception thrown inside the function in
                // TargetInvocationException; other exceptions propagate to the caller.
                return ExcelError.ExcelErrorValue;
            }
        }

        /// <summary>
        /// Splits at the separators that stand outside quotes and braces.
        /// </summary>
        private static List<string> Split(string text, char separator)
        {
            List<string> parts = new List<string>();
            // Blank text yields no parts rather than one empty part, so "=F( )" has no arguments.
            if (text.Trim().Length == 0)
                return parts;
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                // Quotes switch the quoted state, and braces count only outside quotes, so
                // 1,"a,b",{1,2;3,4} splits into three parts.
                if (text[i] == '"')
                    quoted = !quoted;
                else if (!quoted && text[i] == '{')
                    depth++;
                else if (!quoted && text[i] == '}')
                    depth--;
                else if (!quoted && depth == 0 && text[i] == separator)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            // The last part is always added, so "1," gives "1" and "", the empty part becoming a
            // missing argument.
            parts.Add(text.Substring(start));
            return parts;
        }

        /// <summary>
        /// Tried in order: empty as missing, braces as an array constant, quotes as text, a
        /// reference, then a number or TRUE/FALSE; anything else gives null.
        /// </summary>
        private static object Argument(string text, ExcelReference caller)
        {
            if (text.Length == 0)
                return ExcelMissing.Value;
            if (text.StartsWith("{") && text.EndsWith("}"))
            {
                // Rows split at semicolons, columns at commas; {1,2;3,4} gives a 2x2 block of
                // doubles, its width taken from the first row.
                List<List<string>> rows = Split(text.Substring(1, text.Length - 2), ';').Select(row => Split(row, ',')).ToList();
                object[,] array = new object[rows.Count, rows[0].Count];
                for (int i = 0; i < rows.Count; i++)
                    for (int j = 0; j < rows[0].Count; j++)
                        array[i, j] = Constant(rows[i][j].Trim());
                return array;
            }
            if (text.StartsWith("\""))
                return Constant(text);
            // Relative R1C1 parts count from the caller, so R[1]C[0] is the cell below it.
            ExcelReference reference = Worksheet.ParseReference(text, caller);
            if (reference != null)
                return reference;
            object constant = Constant(text);
            return constant is string ? null : constant;
        }

        private static object Constant(string text)
        {
            // Order matters: "\"12\"" stays the text 12, "true" is a logical (bool.TryParse
            // ignores case), "1e3" is 1000, and anything else is kept as bare text.
            if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
                return text.Substring(1, text.Length - 2);
            if (bool.TryParse(text, out bool logical))
                return logical;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                return number;
            return text;
        }

        private static bool TryConvert(object argument, ParameterInfo parameter, out object value)
        {
            Type type = parameter.ParameterType;
            value = argument;
            if (type == typeof(object))
            {
                // An object parameter receives the ExcelReference itself only when its
                // ExcelArgument allows references; otherwise it gets the cell value or block, and
                // arrays and ExcelMissing pass as they are.
                if (argument is ExcelReference reference && parameter.GetCustomAttribute<ExcelArgumentAttribute>()?.AllowReference != true)
                    value = reference.GetValue();
                return true;
            }
            if (argument is ExcelReference block)
                argument = block.GetValue();
            // A one-cell reference yields a scalar, which is wrapped as a 1x1 block so scalars and
            // blocks take one path below.
            object[,] values = argument as object[,] ?? new object[,] { { argument } };
            if (type == typeof(object[,]))
                value = values;
            else if (type == typeof(object[]))
                value = values.Cast<object>().ToArray();
            else if (type == typeof(double[,]) || type == typeof(double[]))
            {
                // Every element must convert; a blank becomes 0, while text such as "abc" fails
                // the whole argument with #VALUE!.
                double[,] numbers = new double[values.GetLength(0), values.GetLength(1)];
                for (int i = 0; i < values.GetLength(0); i++)
                {
                    for (int j = 0; j < values.GetLength(1); j++)
                    {
                        if (!TryScalar(values[i, j], typeof(double), out object number))
                            return false;
                        numbers[i, j] = (double)number;
                    }
                }
                // Cast enumerates a 2D array row by row, so {1,2;3,4} becomes 1,2,3,4.
                value = type == typeof(double[]) ? numbers.Cast<double>().ToArray() : (object)numbers;
            }
            else
                return TryScalar(values[0, 0], type, out value);
            return true;
        }

        private static bool TryScalar(object value, Type type, out object result)
        {
            result = null;
            bool blank = value is ExcelMissing || value is ExcelEmpty;
            if (type == typeof(string))
                result = blank ? "" : value is ExcelError ? null : Worksheet.Text(value);
            else if (type == typeof(bool))
            {
                // Blanks are FALSE, any nonzero number is TRUE, and only the texts true and false
                // parse; other text leaves null and fails.
                if (blank)
                    result = false;
                else if (value is bool || value is double)
                    result = Convert.ToBoolean(value);
                else if (value is string text && bool.TryParse(text, out bool logical))
                    result = logical;
            }
            else if (blank || value is double || value is bool)
                result = Convert.ToDouble(blank ? 0d : value);
            else if (value is string text && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                result = number;
            // Casting truncates toward zero, so 2.9 reaches an int parameter as 2.
            if (result is double whole && type == typeof(int))
                result = (int)whole;
            // The exact type must match, so a parameter of any other type, which receives a double
            // here, fails the conversion.
            return result != null && result.GetType() == type;
        }

        /// <summary>
        /// Returned numbers become doubles and vectors one-row blocks, as Excel receives them.
        /// </summary>
        private static object Normalize(object result)
        {
            if (result is int number)
                return (double)number;
            if (!(result is Array array))
                return result;
            // A vector of n becomes a 1 x n block and a 2D array keeps its shape; elements are
            // normalized too, so int[] {1, 2} becomes {1.0, 2.0}.
            object[,] values = array.Rank == 1 ? new object[1, array.Length] : new object[array.GetLength(0), array.GetLength(1)];
            for (int i = 0; i < values.GetLength(0); i++)
                for (int j = 0; j < values.GetLength(1); j++)
                    values[i, j] = Normalize(array.Rank == 1 ? array.GetValue(j) : array.GetValue(i, j));
            return values;
        }

        /// <summary>
        /// What the one calling cell shows: the top-left element of an array or a reference.
        /// </summary>
        private static object CellValue(object result)
        {
            if (result is ExcelReference reference)
                result = reference.GetValue();
            if (result is object[,] values)
                return values.Length > 0 ? values[0, 0] : null;
            return result;
        }

        private static string Address((int Row, int Column) position)
        {
            return Worksheet.Address(new ExcelReference(position.Row, position.Row, position.Column, position.Column, Worksheet.SheetId));
        }

        private static string Format(object result)
        {
            if (result is ExcelReference reference)
                return Worksheet.Address(reference);
            if (!(result is object[,] values))
                return Worksheet.Text(result);
            // Text elements are quoted and others shown as cell text, giving for example
            // {1,"x";TRUE,#N/A}.
            IEnumerable<string> rows = Enumerable.Range(0, values.GetLength(0)).Select(i => string.Join(",",
                Enumerable.Range(0, values.GetLength(1)).Select(j => values[i, j] is string text ? "\"" + text + "\"" : Worksheet.Text(values[i, j]))));
            return "{" + string.Join(";", rows) + "}";
        }
    }
}
