// STAND-IN: replaces the two members of Excel's interop library that the add-in calls
// (Microsoft.Office.Interop.Excel is not served by the registry here), working on the one
// in-memory sheet of Worksheet.cs.
using ExcelDna.Integration;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        /// <summary>
        /// The whole sheet; Range["Sheet1!$A$1:$B$3"] gives one block of it.
        /// </summary>
        public Range Range { get; } = new Range(null);

        /// <summary>
        /// Excel's international settings by index; [5, 0] is the list separator.
        /// </summary>
        public InternationalSettings International { get; } = new InternationalSettings();
    }

    public class InternationalSettings
    {
        public char this[int index, int unused]
        {
            get { return index == 5 ? ',' : throw new System.NotSupportedException("International setting " + index); }
        }
    }

    public class Range
    {
        private readonly ExcelReference reference;

        internal Range(ExcelReference reference)
        {
            this.reference = reference;
        }

        public Range this[object address]
        {
            get { return new Range(Worksheet.ParseReference((string)address, null)); }
        }

        /// <summary>
        /// Copies the formulas of this block over the destination, as Excel's copy and paste does.
        /// </summary>
        public void Copy(object destination)
        {
            Worksheet.Copy(reference, ((Range)destination).reference);
        }
    }
}
