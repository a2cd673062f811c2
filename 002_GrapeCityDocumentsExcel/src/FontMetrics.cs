/*
 * Static helpers for spreadsheet layout and formula handling: font width lookup, converting column
 * widths between character units and pixels, point/pixel/inch/EMU/angle conversions, quote
 * handling in text, truthiness tests and comparison of reference values. GetFontWidth tries a
 * per-size table first and falls back to ComputeFontWidth. Every pixel and inch conversion gets
 * its DPI from GetScreenDpi, which caches the value separately on each thread. WrapQuotedSections
 * and UnwrapQuotedSections both rely on the range stack built by FindQuotedRanges. AreValuesEqual
 * falls back to AreEquivalentReferences.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Linq;
namespace GrapeCity.Documents.Excel
{
    internal static partial class FontMetrics
    {
        /// <summary>
        /// ThreadStatic gives each thread its own cache, so each thread computes the DPI once on
        /// its first call.
        /// </summary>
        [System.ThreadStatic]
        private static double? cachedScreenDpi;

        public const double FontScaleFactor = 1000.0;
        public static bool IsNearInteger(string fontName, double fontSize)
		{
			// The name is not used; this is true when the size is within 0.075 of an integer on
			// either side, e.g. 10.93 (11 − 10.93 = 0.07).
			if (fontSize - Math.Floor(fontSize) <= 0.075 || Math.Ceiling(fontSize) - fontSize <= 0.075)
			{
				return true;
			}
			return false;
		}

		public static double GetFontWidth(string fontName, double fontSize, RenderTarget target)
		{
			bool nearInteger = false;
			// Both checks can set size; for an exact integer both pass and give the same value.
			// Example: 10.95 snaps to 11, while 10.5 matches neither and goes to the fallback.
			int size = (int)fontSize;
			if (fontSize - Math.Floor(fontSize) <= 0.075)
			{
				nearInteger = true;
				size = (int)Math.Floor(fontSize);
			}
			if (Math.Ceiling(fontSize) - fontSize <= 0.075)
			{
				nearInteger = true;
				size = (int)Math.Ceiling(fontSize);
			}
			double width;
			Dictionary<string, double> widths;
			if (nearInteger && FontWidthsBySize.TryGetValue(size, out widths) && widths.TryGetValue(fontName, out width))
			{
				if (target != 0)
				{
					return PointsToPixels(width);
				}
				return width;
			}
			// Fallback when no snapped size applies or the size/name pair is missing from the
			// table; conversion to pixels still depends only on target.
			width = FontMetrics.ComputeFontWidth(fontName, fontSize, RenderTarget.Screen);
			if (target != 0)
			{
				return PointsToPixels(width);
			}
			return width;
		}

		public static double ComputeFontWidth(string fontName, double fontSize, RenderTarget target)
		{
			double width = 0.0;
			// The size-11 table is tried only for exactly 11; a missing or zero entry falls
			// through to the default table, and then to the "Calibri" entry.
			if (fontSize == 11.0)
			{
				Size11FontWidths.TryGetValue(fontName, out width);
			}
			if (width == 0.0 && !DefaultFontWidths.TryGetValue(fontName, out width))
			{
				DefaultFontWidths.TryGetValue("Calibri", out width);
			}
			if (target == RenderTarget.Pdf)
			{
				// Rescales a 96-per-inch value to 72 per inch for PDF output.
				width = width / 96.0 * 72.0;
			}
			// Widths are stored per 1000 units of font size, e.g. 500 at size 12 gives
			// Math.Round(6.0) = 6.
			return Math.Round(fontSize / 1000.0 * width);
		}

		public static double GetDefaultColumnWidth(string fontName, double fontSize)
		{
			return 20.0;
		}

		public static double ToPixelWidth(double width, double maxDigitWidth, bool includePadding)
		{
			if (includePadding)
			{
				// Width is first truncated to 1/256 of a character, scaled by the digit width and
				// rounded to the nearest pixel. Example: width 8.43 with digit width 7 gives 59;
				// padding ceil(7/4)*2+1 = 5 brings it to 64, which is then rounded up to a
				// multiple of 8, so 64.
				double padding = Math.Ceiling(maxDigitWidth / 4.0) * 2.0 + 1.0;
				return Math.Ceiling((Math.Floor(Math.Floor(width * 256.0) / 256.0 * maxDigitWidth + 0.5) + padding) / 8.0) * 8.0;
			}
			return Math.Floor(Math.Floor(width * 256.0) / 256.0 * maxDigitWidth + 0.5);
		}

		public static double FromPixelWidth(double pixels, double maxDigitWidth, bool includePadding)
		{
			// Zero and negative pixel counts return 0.
			if (pixels < double.Epsilon)
			{
				return 0.0;
			}
			if (includePadding)
			{
				// With padding, the result is rounded to the nearest 1/256 of a character, e.g. 64
				// px at digit width 7 gives 2341/256 ≈ 9.1445; without padding, pixels are floored
				// and the result is truncated.
				return Math.Floor(pixels / maxDigitWidth * 256.0 + 0.5) / 256.0;
			}
			return Math.Floor(Math.Floor(pixels) / maxDigitWidth * 256.0) / 256.0;
		}

		public static double PixelsToPoints(double value)
		{
			return value * GetScreenDpi() / PointsPerInch;
		}

		public static double PointsToPixels(double value, int digits = -1)
		{
			double result = value * PointsPerInch / GetScreenDpi();
			// Rounding happens only when a non-negative digit count is passed; the default -1
			// keeps full precision.
			if (digits >= 0)
			{
				result = Math.Round(result, digits);
			}
			return result;
		}

		public static long PointsToEmu(double value)
		{
			// 12700 EMU per point; Convert.ToInt64 rounds to the nearest integer, not toward zero.
			return Convert.ToInt64(12700.0 * value);
		}

		public static double ToOoxmlAngle(double value)
		{
			// OOXML stores angles in 60000ths of a degree.
			return value * 60000.0;
		}

		public static double FromOoxmlAngle(double value)
		{
			return value / 60000.0;
		}

		public static double EmuToPoints(long value)
		{
			return (double)value * 72.0 / 914400.0;
		}

		public static double InchesToPoints(double value)
		{
			return value * 72.0;
		}

		public static double PointsToInches(double value)
		{
			return value / 72.0;
		}

		public static double ToPointsByUnit(double value, string unit)
		{
			if (unit == "pt")
			{
				return PixelsToPoints(value);
			}
			if (unit == "in")
			{
				return InchesToPixels(value);
			}
			return 0.0;
		}

		public static double InchesToPixels(double value)
		{
			return value * GetScreenDpi();
		}

		public static double GetScreenDpi()
		{
			if (cachedScreenDpi.HasValue)
			{
				return cachedScreenDpi.Value;
			}
			cachedScreenDpi = ComputeScreenDpi();
			return cachedScreenDpi.Value;
		}

		private static double ComputeScreenDpi()
		{
			return 96.0;
		}

		public static double DegreesToRadians(double value)
		{
			return value * Math.PI / 180.0;
		}

		public static double RadiansToDegrees(double value)
		{
			return value * 180.0 / Math.PI;
		}

		public static double ParseNumberWithUnit(string text)
		{
			double result;
			// Plain numbers parse with the invariant culture. Otherwise the last two characters
			// are treated as a unit and dropped, e.g. "12pt" gives 12. The remaining text must
			// then parse, or double.Parse throws. Text of two characters or fewer gives 0.
			if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
			{
				if (text.Length > 2)
				{
					result = double.Parse(text.Remove(text.Length - 2), CultureInfo.InvariantCulture);
				}
				else
				{
					result = 0.0;
				}
			}
			return result;
		}

        public static string WrapQuotedSections(string text)
        {
	        // Ranges come off the stack last-found first, so insertions near the end never shift
	        // the indices of ranges still to be handled. Inserting at Y before X keeps X valid.
	        foreach (var range in FindQuotedRanges(text))
	        {
		        if (range.X != -1 && range.Y != -1)
		        {
			        text = text.Insert(range.Y, "'");
			        text = text.Insert(range.X, "'");
		        }
	        }
	        return text;
        }

		public static string UnwrapQuotedSections(string text)
		{
			foreach (var range in FindQuotedRanges(text))
			{
				if (range.X != -1 && range.Y != -1)
				{
					// Removes the closing quote before the opening one for the same index-shift
					// reason as in WrapQuotedSections.
					text = text.Remove(range.Y, 1);
					text = text.Remove(range.X, 1);
				}
			}
			return text;
		}

		private static Stack<IntPoint> FindQuotedRanges(string text)
		{
			char[] array = text.ToCharArray();
			Stack<IntPoint> stack = new Stack<IntPoint>();
			int start = -1;
			int escaped = 0;
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] == '\'')
				{
					if (start < 0)
					{
						start = i;
					}
					else if (start + 1 == i)
					{
						escaped++;
					}
					else if (escaped == 0)
					{
						IntPoint range = new IntPoint(start, i);
						stack.Push(range);
						start = -1;
					}
					else
					{
						escaped--;
					}
				}
			}
			return stack;
		}

		public static bool IsLetFunction(string name)
		{
			return string.Equals(name, "LET", StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsLambdaFunction(string name)
		{
			return string.Equals(name, "LAMBDA", StringComparison.OrdinalIgnoreCase);
		}

		public static bool CompareStrings(string source, string value, FormatContext context)
		{
			// True when the call on the context returns zero or more.
			return context.h.d(source, value, CompareOptions.OrdinalIgnoreCase) >= 0;
		}

		public static void PushAll<T>(Stack<T> target, Stack<T> source)
		{
			// ToArray lists items in pop order, so the source's top is pushed first and the
			// source's order ends up reversed on target; source itself is not changed.
			foreach (T item in source.ToArray())
			{
				target.Push(item);
			}
		}

        public static string UnescapeXml(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // Only these five named entities are replaced; numeric character references are left
            // as they are.
            if (text.Contains('&'))
            {
                // "&amp;" is replaced last so that "&amp;lt;" becomes "&lt;" and not "<".
                return text.Replace("&apos;", "'")
                    .Replace("&quot;", "\"")
                    .Replace("&gt;", ">")
                    .Replace("&lt;", "<")
                    .Replace("&amp;", "&");
            }

            return text;
        }
        
        public static bool IsTrueValue(object value)
		{
			string text = value as string;
			if (text != null)
			{
				return IsTrueString(text);
			}
			if (value is bool)
			{
				bool flag = (bool)value;
				return flag;
			}
			// Only int and long equal to 1 count as true; other numeric types, such as a double
			// 1.0, return false.
			if (value is int)
			{
				int number = (int)value;
				return number == 1;
			}
			if (value is long)
			{
				long longNumber = (long)value;
				return longNumber == 1;
			}
			return false;
		}

		public static bool IsTrueString(string text)
		{
			bool result;
			// bool.TryParse accepts "true"/"false" in any case; otherwise only text that parses to
			// the integer 1 counts as true.
			if (bool.TryParse(text, out result))
			{
				return result;
			}
			int number;
			return int.TryParse(text, out number) && number == 1;
		}

        public static CellReference ClampRange(CellRange5 range, ICalcState state, CellReference reference)
        {
            var sheet = state.Sheet;
            // A sheet name in the reference switches the lookup to that sheet in the state's
            // workbook.
            if (!string.IsNullOrEmpty(reference.SheetName))
            {
                sheet = state.Sheet.Workbook.dv(reference.SheetName, true);
            }

            if (range.EndColumn > sheet.dr.Value)
            {
                range.ColumnCount = sheet.dr.Value - range.Column;
            }

            if (range.EndRow > sheet.dq.Value)
            {
                range.RowCount = sheet.dq.Value - range.Row;
            }

            return new CellReference
            {
                SheetIndex = reference.SheetIndex,
                SheetName = reference.SheetName,
                LastSheetName = reference.LastSheetName,
                StartRow = range.Row,
                StartColumn = range.Column,
                EndRow = range.EndRow - 1,
                EndColumn = range.EndColumn - 1
            };
        }
        
        public static bool IsReferenceValue(object value)
        {
	        return value is KeyedValue || value is ItemProperties;
        }
        
        internal static bool AreEquivalentReferences(object a, object b)
        {
	        KeyedValue firstKeyed = a as KeyedValue;
	        if (firstKeyed != null)
	        {
		        var secondKeyed = b as KeyedValue;
		        if (secondKeyed != null)
			        return firstKeyed.Id == secondKeyed.Id && string.Equals(firstKeyed.Name, secondKeyed.Name, StringComparison.Ordinal);
	        }

	        ItemProperties firstItem = a as ItemProperties;
	        if (firstItem != null)
	        {
		        ItemProperties secondItem = b as ItemProperties;
		        if (secondItem != null)
			        return firstItem.Index == secondItem.Index && string.Equals(firstItem.Label, secondItem.Label, StringComparison.Ordinal);
	        }

	        return false;
        }
        
		internal static bool AreValuesEqual(object first, object second)
		{
			// A null on either side, even when both are null, means not equal.
			if (first == null || second == null)
			{
				return false;
			}
			return first == second || object.Equals(first, second) || AreEquivalentReferences(first, second);
		}

		internal static string GetReferenceText(object value, FormatContext context)
		{
			KeyedValue keyed = value as KeyedValue;
			if (keyed != null)
			{
				string name = keyed.Name;
				if (string.IsNullOrEmpty(name))
				{
					// An empty name falls back to localized default text for the context's
					// culture; non-reference values give null.
					return GrapeCity.Documents.Excel.Resources.LocalizedMessages.GetDefaultPictureDisplayText((CultureInfo)context);
				}
				return name;
			}
			ItemProperties item = value as ItemProperties;
			if (item != null)
			{
				string label = item.Label;
				if (string.IsNullOrEmpty(label))
				{
					return GrapeCity.Documents.Excel.Resources.LocalizedMessages.GetDefaultPictureDisplayText((CultureInfo)context);
				}
				return label;
			}
			return null;
		}
    }
}
