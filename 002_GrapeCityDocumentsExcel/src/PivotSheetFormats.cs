using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What the pivot files ask of the sheet's and workbook's formats, over the classes that stand:
    /// the other version reached them through the sheet ('(CalcEngine)Sheet.Tables' the sheet's
    /// per-cell format store with aoc(number formats) and anv(range, style); the workbook's
    /// number format table 'NumberFormats' with GetFormatId(code) and Items[id].FormatCode). Here
    /// the sheet is Worksheet2 (Worksheet3's one implementer): its format store is Charts
    /// (IWorksheetOperations, SheetFormatStore), the workbook's style sheet Book.Events.sr
    /// (StyleSheet: uc the number formats, apc a code's index, added when new).
    /// </summary>
    internal static class PivotSheetFormats
    {
        private static Worksheet2 Sheet(Worksheet3 sheet)
        {
            return (Worksheet2)sheet;
        }

        private static StyleSheet Styles(Worksheet3 sheet)
        {
            return Sheet(sheet).Book.Events.sr;
        }

        /// <summary>The index of a number format code in the workbook's table (added when new).</summary>
        public static int GetFormatId(Worksheet3 sheet, string formatCode)
        {
            return Styles(sheet).apc(formatCode);
        }

        /// <summary>The code of the number format at the index ("General" for an index the table does not hold or an empty slot).</summary>
        public static string GetFormatCode(Worksheet3 sheet, int formatId)
        {
            DeferredValueType[] formats = Styles(sheet).uc;
            if (formats == null || formatId < 0 || formatId >= formats.Length || string.IsNullOrEmpty(formats[formatId].FormulaText))
            {
                return "General";
            }
            return formats[formatId].FormulaText;
        }

        /// <summary>
        /// Gives each range of the map the number format whose index the map holds for it (the
        /// pivot's label and value formats); negative indexes give none.
        /// </summary>
        public static void ApplyNumberFormats(Worksheet3 sheet, RangeMap<int> formatIds)
        {
            RangeMap<string> codes = new RangeMap<string>(null, true);
            foreach (KeyValuePair<int, CalcOperand> group in formatIds.ay())
            {
                if (group.Key >= 0)
                {
                    codes.ad(group.Value, GetFormatCode(sheet, group.Key));
                }
            }
            Sheet(sheet).Charts.SetItems(codes);
        }

        /// <summary>
        /// Gives the range's cells the style (the other version's anv, which its ClearFormats calls
        /// where Worksheet2.CenterRange calls SetCellFormat).
        /// </summary>
        public static void ApplyStyle(Worksheet3 sheet, CellRange5 range, CellFormat4 style)
        {
            Sheet(sheet).Charts.SetCellFormat(range, style);
        }
    }
}
