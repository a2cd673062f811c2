using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The argument checks and readers the barcode functions (BC_QRCODE, BC_DATAMATRIX, BC_PDF417 and the
    /// linear ones) share. A failed check
    /// sets #VALUE! on the call and returns false.
    /// </summary>
    internal static class FunctionArgChecks
    {
        /// <summary>
        /// The value to encode (argument 0) must be given and not empty; the colour and background
        /// colour (1, 2) must be text when given.
        /// </summary>
        public static bool CheckValueAndColors(ICalcState state, IEvaluationContext args)
        {
            if (args.IsMissing(0) || string.IsNullOrEmpty(args.GetText(state, 0)))
            {
                state.Error = CalcError.Value;
                return false;
            }
            for (int index = 1; index <= 2; index++)
            {
                if (!args.IsMissing(index) && !args.IsOmitted(index) && args.GetCellInfo(state, index).Kind == CellValueType2.Error)
                {
                    state.Error = CalcError.Value;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A number argument that may also say "auto" (a QR code's version or mask): the number,
        /// or autoValue for "auto" and for anything that is no number.
        /// </summary>
        public static int GetNumberOrAuto(CalcValue value, int autoValue)
        {
            if (value.Kind == CellValueType2.Number)
            {
                return (int)value.Number;
            }
            if (value.Kind == CellValueType2.Text && value.TextIndex == -1
                && int.TryParse(value.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
            {
                return number;
            }
            return autoValue;
        }

        /// <summary>
        /// The quiet zone from four number arguments from index on (left, right, top, bottom); a
        /// side not given stays unset, so the renderer's default applies.
        /// </summary>
        public static QuietZone ReadQuietZone(ICalcState state, IEvaluationContext args, int index)
        {
            return new QuietZone
            {
                Left = Side(state, args, index),
                Right = Side(state, args, index + 1),
                Top = Side(state, args, index + 2),
                Bottom = Side(state, args, index + 3),
            };
        }

        /// <summary>
        /// A linear barcode's caption font from six arguments from index on, in BarcodeFont's JSON
        /// order (font family, font style, font weight, text decoration, text align, font size); null,
        /// as the barcode models leave it, when none of the six is given, so the renderer's caption
        /// font applies.
        /// </summary>
        public static BarcodeFont ReadFont(ICalcState state, IEvaluationContext args, int index)
        {
            bool given = false;
            for (int i = index; i < index + 6; i++)
            {
                if (!args.IsMissing(i) && !args.IsOmitted(i))
                {
                    given = true;
                }
            }
            if (!given)
            {
                return null;
            }
            return new BarcodeFont
            {
                FontFamily = args.GetText(state, index),
                FontStyle = args.GetText(state, index + 1),
                FontWeight = args.GetText(state, index + 2),
                TextDecoration = args.GetText(state, index + 3),
                TextAlign = args.GetText(state, index + 4),
                FontSize = (int)args.GetNumber(state, index + 5),
            };
        }

        private static int? Side(ICalcState state, IEvaluationContext args, int index)
        {
            if (args.IsMissing(index) || args.IsOmitted(index))
            {
                return null;
            }
            return (int)args.GetNumber(state, index);
        }

        /// <summary>
        /// A text argument that is "auto" or a whole number from min to max.
        /// </summary>
        public static bool IsAutoOrInRange(ICalcState state, string text, IEvaluationContext args, int min, int max)
        {
            if (string.Equals(text, BarcodeBase.Auto, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
            {
                return IsInRange(state, number, args, min, max);
            }
            state.Error = CalcError.Value;
            return false;
        }

        /// <summary>
        /// A whole number from min to max (a structure's or connection's number).
        /// </summary>
        public static bool IsInRange(ICalcState state, int value, IEvaluationContext args, int min, int max)
        {
            if (value < min || value > max)
            {
                state.Error = CalcError.Value;
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// The symbol sizes of an ECC200 Data Matrix (BC_DATAMATRIX's ecc200SymbolSize): chosen by the
    /// data (square or rectangular), or fixed, in modules.
    /// </summary>
    internal enum DataMatrixSymbolSize
    {
        squareAuto, rectangularAuto,
        square10, square12, square14, square16, square18, square20, square22, square24, square26,
        square32, square36, square40, square44, square48, square52, square64, square72, square80,
        square88, square96, square104, square120, square132, square144,
        rectangular8x18, rectangular8x32, rectangular12x26, rectangular12x36, rectangular16x36, rectangular16x48,
    }

    /// <summary>
    /// How an ECC200 Data Matrix encodes its text (BC_DATAMATRIX's ecc200EncodingMode).
    /// </summary>
    internal enum DataMatrixEncodingMode
    {
        auto, ASCII, C40, Text, X12, EDIFACT, Base256,
    }

    /// <summary>
    /// The symbol sizes of an ECC000-140 Data Matrix (BC_DATAMATRIX's ecc000_140SymbolSize), in modules.
    /// </summary>
    internal enum DataMatrixEcc000SymbolSize
    {
        auto,
        square9, square11, square13, square15, square17, square19, square21, square23, square25,
        square27, square29, square31, square33, square35, square37, square39, square41, square43,
        square45, square47, square49,
    }
}
