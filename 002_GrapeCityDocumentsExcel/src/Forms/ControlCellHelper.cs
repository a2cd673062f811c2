/*
 * Reads and writes the worksheet cell a form control is linked to. The link is stored as a
 * reference string in binding.Parent.Label and mirrored to Drawing.at.bw; ResolveRange turns that
 * string into a range, and the value helpers read its top-left cell and convert whatever it holds
 * into a number or a tri-state boolean. Two small flag helpers map between a bool and
 * binding.Parent.Span.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel.Forms
{
    internal class ControlCellHelper
    {
        /// <summary>The number parser a linked cell's text is read with (it keeps no state).</summary>
        private static readonly NumberParser2 numberParser = new NumberParser2();

        /// <summary>
        /// References without '!' are taken as names or addresses on the control's own sheet;
        /// references with '!' are parsed as a formula and resolve only when they name a worksheet
        /// of this workbook.
        /// </summary>
        public static IRange ResolveRange(string reference, ControlCollection controls)
        {
            var sheet = controls.Worksheet;
            string text;
            int num;
            IWorksheet worksheet;
            IRange obj;
            // Null, empty and single-character references resolve to nothing.
            if (reference == null || reference.Length < 2)
            {
                return null;
            }

            if (reference.IndexOf('!') == -1)
            {
                worksheet = sheet;
            }
            else if (reference.Length >= 5)
            {
                // A sheet-qualified reference shorter than 5 characters is treated as
                // unresolvable. The rest is compiled with the workbook's protection and culture,
                // and only the first ArrayRef node of the result is used.
                var compiler = new FormulaCompiler();
                var workbookImpl = sheet.Workbook;
                var calcEngine = (Workbook2)((SpreadsheetDocument)((Workbook)workbookImpl).Model);
                var formula = compiler.a(reference, new ParseOptions2(calcEngine.Protection, 0, 0, FormulaKind.General, false, false, false, false, calcEngine.Culture, false));
                if (formula == null)
                {
                    return null;
                }

                var cellRef = formula.GetNodes<ArrayRef>().FirstOrDefault();
                if (cellRef == null)
                {
                    return null;
                }

                var refInfo = cellRef.n;
                text = refInfo.iwe;
                // The value read into text is later used as the worksheet name; it is cleared on
                // refInfo before the reference is turned back into a string, so that string is
                // built without it.
                refInfo.iwe = null;
                reference = refInfo.g(0, 0, null);
                if (string.IsNullOrEmpty(text))
                {
                    return null;
                }

                num = refInfo.iwd;
                // A zero or negative iwd means the name is looked up among this workbook's
                // worksheets, and an unknown name gives null.
                if (num <= 0)
                {
                    worksheet = workbookImpl.Worksheets[text];
                    if (worksheet == null)
                    {
                        return null;
                    }
                }
                else
                {
                    // A positive iwd (an external book, counted from 1) is never resolved to a
                    // range. The book's reference is built and null is returned.
                    calcEngine.GetSheetRef(num - 1, false, text);
                    return null;
                }
            }
            else
            {
                return null;
            }

            obj = RangeFactory.CreateFromName((DrawingSheetHost)worksheet, reference);
            return obj;
        }

        public static IRange GetLinkedRange(FormContextBinding binding, ControlCollection controls)
        {
            return ControlCellHelper.ResolveRange(binding.Parent.Label, controls);
        }

        public static IRange GetSingleCell(FormContextBinding binding, ControlCollection controls)
        {
            IRange iRange;
            iRange = ControlCellHelper.GetLinkedRange(binding, controls);
            if (iRange == null)
            {
                return null;
            }

            // A multi-cell link is reduced to its top-left cell.
            if (iRange.RowCount == 1 && iRange.ColumnCount == 1)
            {
                return iRange;
            }

            return iRange[0, 0];
        }

        public static void SetCellValue(IRange range, object value)
        {
            if (range == null)
            {
                return;
            }

            if (range.RowCount == 1 && range.ColumnCount == 1)
            {
                range.Value = value;
            }
            else
            {
                range[0, 0].Value = value;
            }
        }

        public static int? GetIntValue(FormContextBinding binding, ControlCollection controls)
        {
            double num;
            num = GetDoubleValue(binding, controls);
            // NaN covers both a missing link and unreadable content. Truncation moves toward zero:
            // 3.9 gives 3 and -3.9 gives -3, while 3e9 lies past the int range and gives null.
            if (double.IsNaN(num) || num > 2147483647.0 || num < -2147483648.0)
            {
                return null;
            }

            return (int)Math.Truncate(num);
        }

        public static double GetDoubleValue(FormContextBinding binding, ControlCollection controls)
        {
            double result;
            var iRange = GetSingleCell(binding, controls);
            string text;
            // Starting from NaN means any value type not handled below, and any error other than
            // #N/A, reads as NaN.
            result = double.NaN;
            if (iRange != null)
            {
                if (iRange.Value is double)
                {
                    result = (double)iRange.Value;
                }
                else if (iRange.Value is string)
                {
                    if (!numberParser.c((string)iRange.Value, out result, out text, ((SpreadsheetDocument)((Workbook)controls.Worksheet.Workbook).Model).Culture))
                    {
                        result = double.NaN;
                    }
                }
                else if (iRange.Value is DateTime)
                {
                    result = DateConversion.c((DateTime)iRange.Value);
                }
                else if (iRange.Value is CalcError)
                {
                    if ((CalcError)iRange.Value == CalcError.NA)
                    {
                        // #N/A and an empty cell both count as 0, and true and false count as 1
                        // and 0.
                        result = 0.0;
                    }
                }
                else if (iRange.Value is bool)
                {
                    result = (!(bool)iRange.Value) ? 0 : 1;
                }
                else if (iRange.Value == null)
                {
                    result = 0.0;
                }

            }

            return result;
        }

        public static bool TryGetBoolValue(FormContextBinding binding, ControlCollection controls, out bool? value)
        {
            bool result;
            var iRange = ControlCellHelper.GetSingleCell(binding, controls);
            double num1 = double.NaN;
            string text;
            result = false;
            if (iRange == null)
            {
                value = null;
                return false;
            }

            if (iRange.Value is double)
            {
                num1 = (double)iRange.Value;
                result = true;
            }
            else if (iRange.Value is string)
            {
                // An unparsable string leaves result false, so the method returns false with a
                // null value.
                result = numberParser.c((string)iRange.Value, out num1, out text, ((SpreadsheetDocument)((Workbook)controls.Worksheet.Workbook).Model).Culture);
            }
            else if (iRange.Value is DateTime)
            {
                num1 = DateConversion.c((DateTime)iRange.Value);
                result = true;
            }
            else
            {
                if (iRange.Value is bool)
                {
                    value = (bool)iRange.Value;
                    return true;
                }

                // #N/A is a successful read of the mixed state (null); other errors fall through
                // with result still false and fail.
                if (iRange.Value is CalcError)
                {
                    if ((CalcError)iRange.Value == CalcError.NA)
                    {
                        value = null;
                        return true;
                    }
                }
                else if (iRange.Value == null)
                {
                    value = false;
                    return true;
                }
            }

            if (!result)
            {
                value = null;
                return false;
            }

            // Numbers become booleans by a threshold: 1 and 2 give true, 0 and 0.5 give false, and
            // -0.5 gives true because it lies below the small negative bound.
            value = num1 >= 0.999999761465 || num1 < -1.192675E-07;
            return true;
        }

        public static void SetLinkedRange(FormContextBinding binding, IRange range, IWorksheet sheet)
        {
            if (range == null)
            {
                binding.Parent.Label = null;
                binding.Drawing.at.bw = null;
            }
            else
            {
                string text;
                // The address is formatted in A1 style relative to sheet, and the same string goes
                // to both the model and the drawing record, so GetLinkedRange reads back what was
                // set here.
                text = ((RangeImpl)range).a(true, true, ReferenceStyle.A1, null, sheet);
                binding.Parent.Label = text;
                binding.Drawing.at.bw = text;
            }
        }

        public static bool IsUnselected(FormContextBinding binding)
        {
            return binding.Parent.Span != 1;
        }

        public static void ApplyStateFlag(FormContextBinding binding, bool flag, bool linked)
        {
            var withBlock = binding.Parent;
            // Passing true clears Span to null and false sets it to 1, so IsUnselected afterwards
            // returns flag; the drawing record gets the inverse, in bn when linked is true and
            // otherwise in bo.
            withBlock.Span = flag ? (int?)null : 1;
            var withBlock1 = binding.Drawing.at;
            if (linked)
            {
                withBlock1.bn = !flag;
            }
            else
            {
                withBlock1.bo = !flag;
            }
        }
    }
}
