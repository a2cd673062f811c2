using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    internal sealed partial class TextFormatter
    {
        private IFormatter formatter;

        /// <summary>The format as an IFormatter (what the layout and the charts format numbers with).</summary>
        public IFormatter akh()
        {
            return formatter ??= new View(this);
        }

        /// <summary>The General format fitted to the room a cell has (the print layout measures with it).</summary>
        public GeneralFitter GetFormatterForGeneral() => new GeneralFitter(engine);

        /// <summary>
        /// Lays a number out in the General format within a width: the full General text when it
        /// fits (or the room is unlimited), else fewer digits, else scientific notation, and null
        /// when nothing fits (the cell then shows #).
        /// </summary>
        internal sealed class GeneralFitter
        {
            private readonly NumberFormatEngine engine;

            public GeneralFitter(NumberFormatEngine engine)
            {
                this.engine = engine;
            }

            public string Format(double value, ViewModel.IWidthMeasure measure, double availableWidth)
            {
                string text = engine.FormatGeneral(value);
                if (measure == null || measure.Unlimited || availableWidth <= 0 || measure.MeasureWidth(text) <= availableWidth)
                    return text;
                for (int room = text.Length - 1; room > 0; room--)
                {
                    string shorter = engine.FormatGeneral(value, room);
                    if (measure.MeasureWidth(shorter) <= availableWidth)
                        return shorter;
                }
                return null;
            }
        }

        /// <summary>
        /// The IFormatter face of a cell number format: the text and colour of a value, the kind of
        /// values it shows (dates, times, numbers), and for General the number fitted to the room a
        /// cell has.
        /// </summary>
        private sealed class View : IFormatter
        {
            private readonly TextFormatter owner;

            public View(TextFormatter owner)
            {
                this.owner = owner;
            }

            private NumberFormatEngine Engine => owner.engine;

            public string Source => Engine.Code;

            public ValueKind3 StorageType => Engine.IsDateTime ? (Engine.HasDateParts ? ValueKind3.DateTime : ValueKind3.TimeSpan) : ValueKind3.Double;

            public ValueKind3 rz => StorageType;

            public FormatResultKind ResultKind => Engine.HasColor ? FormatResultKind.ColorizedSections : FormatResultKind.NumberOrText;

            public bool IsColorSection => Engine.HasColor;

            public bool HasNumericOutput => !Engine.IsText;

            private static FormatResult Result(string text, ColorName? color)
            {
                return new FormatResult { g = new[] { new FormattedSection { a = text, b = color } } };
            }

            public FormatResult Format(string value) => Result(Engine.FormatText(value), Engine.GetColor(value));

            public FormatResult Format(double value) => Result(Engine.FormatNumber(value), Engine.GetColor(value));

            public FormatResult Format(double value, bool setDatType) => Format(value);

            public FormatResult Format(double value, RoundingMode resultMetadata, double originalValue)
            {
                return Result(FormatNumber(value, resultMetadata, originalValue), Engine.GetColor(value));
            }

            public string FormatText(string value) => Engine.FormatText(value);

            public IReadOnlyList<FormattedSection> GetSections(double value) => Format(value).g;

            public string FormatNumber(double value) => Engine.FormatNumber(value);

            public string FormatNumber(double value, out ColorName? color)
            {
                color = Engine.GetColor(value);
                return Engine.FormatNumber(value);
            }

            public string FormatNumber(double value, bool isLargeNumber) => Engine.FormatNumber(value);

            public string akp(double value, bool isLargeNumber) => FormatNumber(value, isLargeNumber);

            /// <summary>
            /// General fits the number to the cell: fewer digits (or scientific notation) until
            /// the text measures within the cell's width; other formats show the value in full.
            /// </summary>
            public string FormatNumber(double value, RoundingMode resultMetadata, double originalValue)
            {
                string text = Engine.FormatNumber(value);
                if (!Engine.IsGeneral || resultMetadata == null || resultMetadata.Width <= 0)
                    return text;
                for (int room = text.Length - 1; room > 0 && resultMetadata.MeasureTextWidth(text) > resultMetadata.Width; room--)
                    text = Engine.FormatNumber(value, room);
                return text;
            }

            public bool IsAlwaysVisible(double value) => !IsHidden(value);

            /// <summary>A section of nothing (as in ;;;) hides the value.</summary>
            public bool IsHidden(double value) => Engine.FormatNumber(value).Length == 0;

            public bool IsBold(double value) => false;

            public bool IsEmpty(double value) => Engine.FormatNumber(value).Length == 0;

            public ColorName? GetColor(double value) => Engine.GetColor(value);

            public ColorName? GetColor(string value) => Engine.GetColor(value);

            /// <summary>Numbers (and dates) stand to the right, text under a text format to the left.</summary>
            public HorizontalAlignment2 GetAlignment(double value) => Engine.IsText ? HorizontalAlignment2.Left : HorizontalAlignment2.Right;

            public IFormatter WithFormat(double value) => this;

            public FormatResultKind GetResultKind(double value) => ResultKind;

            public FormatResultKind GetResultKind(string value) => ResultKind;
        }
    }
}
