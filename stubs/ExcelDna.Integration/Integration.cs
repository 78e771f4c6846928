// STAND-IN: replaces the parts of Excel-DNA's integration library that the add-in calls
// (ExcelDna.Integration is not served by the registry here). Only the called members exist;
// the work that Excel does behind them is done by the one in-memory sheet in Worksheet.cs.
using System;
using System.Collections.Generic;

namespace ExcelDna.Integration
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExcelFunctionAttribute : Attribute
    {
        public string Description { get; set; }
        public bool IsVolatile { get; set; }
        public bool IsMacroType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class ExcelArgumentAttribute : Attribute
    {
        public string Description { get; set; }
        public bool AllowReference { get; set; }
    }

    /// <summary>
    /// An argument that was left out of the formula.
    /// </summary>
    public sealed class ExcelMissing
    {
        public static readonly ExcelMissing Value = new ExcelMissing();
        private ExcelMissing() { }
        public override string ToString() { return ""; }
    }

    /// <summary>
    /// The value of a cell that holds nothing.
    /// </summary>
    public sealed class ExcelEmpty
    {
        public static readonly ExcelEmpty Value = new ExcelEmpty();
        private ExcelEmpty() { }
        public override string ToString() { return ""; }
    }

    public enum ExcelError
    {
        ExcelErrorValue,
        ExcelErrorRef,
        ExcelErrorName,
        ExcelErrorNA
    }

    /// <summary>
    /// A block of cells of the sheet; rows and columns count from 0.
    /// </summary>
    public class ExcelReference
    {
        public int RowFirst { get; }
        public int RowLast { get; }
        public int ColumnFirst { get; }
        public int ColumnLast { get; }
        public IntPtr SheetId { get; }
        public List<ExcelReference> InnerReferences { get; } = new List<ExcelReference>();

        public ExcelReference(int rowFirst, int rowLast, int columnFirst, int columnLast, IntPtr sheetId)
        {
            RowFirst = rowFirst;
            RowLast = rowLast;
            ColumnFirst = columnFirst;
            ColumnLast = columnLast;
            SheetId = sheetId;
        }

        public object GetValue()
        {
            return Worksheet.GetValue(this);
        }

        public bool SetValue(object value)
        {
            Worksheet.SetValue(this, value);
            return true;
        }
    }

    public static class XlCall
    {
        public enum XlReturn
        {
            XlReturnSuccess,
            XlReturnFailed
        }

        public const int xlCoerce = 1;
        public const int xlfCaller = 2;
        public const int xlfGetWorkspace = 3;
        public const int xlfGetCell = 4;
        public const int xlfGetFormula = 5;
        public const int xlfFormulaConvert = 6;
        public const int xlfReftext = 7;
        public const int xlfMatch = 8;
        public const int xlfHlookup = 9;
        public const int xlfVlookup = 10;
        public const int xlcEcho = 11;
        public const int xlcFormulaFill = 12;

        public static object Excel(int xlFunction, params object[] parameters)
        {
            return Worksheet.Call(xlFunction, parameters);
        }

        public static XlReturn TryExcel(int xlFunction, out object result, params object[] parameters)
        {
            try
            {
                result = Worksheet.Call(xlFunction, parameters);
                return XlReturn.XlReturnSuccess;
            }
            catch (Exception)
            {
                result = ExcelError.ExcelErrorValue;
                return XlReturn.XlReturnFailed;
            }
        }
    }

    public static class ExcelDnaUtil
    {
        public static object Application { get; } = new Microsoft.Office.Interop.Excel.Application();
    }

    public static class ExcelAsyncUtil
    {
        /// <summary>
        /// Keeps the macro; the host runs the queue when its calculation is over, as Excel does.
        /// </summary>
        public static void QueueAsMacro(Action macro)
        {
            Worksheet.Macros.Enqueue(macro);
        }
    }
}
