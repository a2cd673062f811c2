/*
 * Base for the number formatters. Every formatting overload throws NotSupportedException until a
 * subclass overrides it, while text input passes through unchanged. Subclasses set Source in their
 * constructors and declare ResultKind and IsColorSection. The visibility, boldness and emptiness
 * checks always answer false, and alignment defaults to right.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    internal abstract class NumberFormatBase2 : IFormatter
    {
        private string source;

        /// <inheritdoc />
        public virtual string Source
        {
            get => source;
            protected set => source = value;
        }

        public virtual ValueKind3 StorageType => ValueKind3.Double;

        /// <summary>
        /// Mirrors StorageType, so overriding StorageType changes both.
        /// </summary>
        public ValueKind3 rz => StorageType;

        /// <summary>
        /// Forwards to FormatNumber(double, bool), which throws unless a subclass overrides it.
        /// </summary>
        public string akp(double value, bool isLargeNumber) => FormatNumber(value, isLargeNumber);

        /// <summary>
        /// Wraps the text as a single section with only its text set.
        /// </summary>
        public virtual FormatResult Format(string value) => new FormatResult { g = new FormattedSection[] { new FormattedSection { a = value } } };

        public virtual string FormatText(string value) => value;

        public virtual FormatResult Format(double value, bool setDatType) => throw new System.NotSupportedException();

        public virtual FormatResult Format(double value) => throw new System.NotSupportedException();

        public virtual FormatResult Format(double value, RoundingMode resultMetadata, double originalValue) => throw new System.NotSupportedException();

        public virtual IReadOnlyList<FormattedSection> GetSections(double value) => throw new System.NotSupportedException();

        public virtual string FormatNumber(double value, out ColorName? color) => throw new System.NotSupportedException();

        public virtual string FormatNumber(double value, bool isLargeNumber) => throw new System.NotSupportedException();

        public virtual string FormatNumber(double value) => throw new System.NotSupportedException();

        public virtual string FormatNumber(double value, RoundingMode resultMetadata, double originalValue) => throw new System.NotSupportedException();

        /// <inheritdoc />
        public abstract FormatResultKind ResultKind { get; }

        /// <summary>
        /// These methods are non-virtual, so no subclass can override IsAlwaysVisible, IsHidden,
        /// IsBold or IsEmpty.
        /// </summary>
        public bool IsAlwaysVisible(double value) => false;

        public bool IsHidden(double value) => false;

        /// <inheritdoc />
        public virtual ColorName? GetColor(double value) => null;

        /// <inheritdoc />
        public virtual ColorName? GetColor(string value) => null;

        public virtual HorizontalAlignment2 GetAlignment(double value) => HorizontalAlignment2.Right;

        /// <inheritdoc />
        public abstract bool IsColorSection { get; }

        public bool IsBold(double value) => false;

        /// <summary>
        /// Returns this same instance for any value.
        /// </summary>
        public IFormatter WithFormat(double value) => this;

        /// <inheritdoc />
        public virtual bool HasNumericOutput => false;

        /// <summary>
        /// The value is ignored, and both overloads return ResultKind.
        /// </summary>
        public FormatResultKind GetResultKind(double value) => ResultKind;

        public FormatResultKind GetResultKind(string value) => ResultKind;

        public bool IsEmpty(double value) => false;
    }
}
