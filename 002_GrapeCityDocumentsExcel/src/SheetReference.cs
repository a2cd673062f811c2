using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Stores a reference containing cells in a workbook. (e.g.-Sheet1!A1:D1)
    /// </summary>
    internal struct SheetReference
    {
        /// <summary>
        /// A value indicating worksheet to which this reference belongs.
        /// </summary>
        public IWorksheet3 Sheet;

        /// <summary>
        /// A value indicating ReferenceText of this reference.
        /// </summary>
        public string Name;

        /// <summary>
        /// Duplicates this instance as a new reference with workbook from passed sheet that has been duplicated from this reference's worksheet.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public SheetReference RebindSheet(IWorksheet3 source, IWorksheet3 target)
        {
            SheetReference tR = this;
            if ((object)Sheet == (object)source)
                tR.Sheet = target;
            else if ((object)source.Workbook != (object)target.Workbook)
                tR.Sheet = null;
            return tR;
        }
    }

    internal static class ValueKindConverter
    {
        /// <summary>
        /// Creates ValueTypes from an ExpectedValueTypes.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ValueTypes ToValueKind(ExpectedValueTypes value) => (ValueTypes)value;
    }
}
