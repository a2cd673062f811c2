/*
 * Holds one threshold of a conditional format: its CfvoType kind, its value and whether the bound
 * is inclusive. From these it derives whether the value is a formula and whether the kind is
 * automatic. ColorScaleSettings is a ConditionalFormat2 carrying a CellState palette and a list of
 * color indexes created on first read.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace GrapeCity.Documents.Excel
{
    #region ConditionalFormattingThreshold

    /// <summary>
    /// Represents threshold value setting.
    /// </summary>
    internal partial class ThresholdValue
    {
        /// <summary>
        /// the type of threshold value
        /// </summary>
        public CfvoType Kind;

        public bool IsFormula
        {
            get
            {
                // Only a string longer than one character that starts with '=' counts, so a lone =
                // is a literal.
                return Value != null && (Value is string) && Value.ToString().Length > 1 && Value.ToString()[0] == '=';
            }
        }

        /// <summary>
        /// value
        /// </summary>
        public object Value;

        public bool IsInclusive = true;

        public bool IsAutomatic
        {
            get
            {
                return Kind == CfvoType.Min || Kind == CfvoType.Max || Kind == CfvoType.AutoMin || Kind == CfvoType.AutoMax;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ThresholdValue()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ThresholdValue(object value, CfvoType type = CfvoType.Percent, bool isInclusive = true)
        {
            this.Kind = type;
            this.Value = value;
            this.IsInclusive = isInclusive;
        }

        public ThresholdValue Clone()
        {
            // Value is assigned as it is, so a reference-type value is shared between the two
            // instances.
            return new ThresholdValue(this.Value, this.Kind, this.IsInclusive);
        }
    }
    #endregion

    #region Conditional formatting Gradient base rule
    internal class ColorScaleSettings : ConditionalFormat2
    {
        private CellState _schema;
        private System.Collections.Generic.List<int> _scheme;
        public CellState Palette
        {
            get { return this._schema; }
            set
            {
                this._schema = value;
            }
        }

        public System.Collections.Generic.List<int> ColorIndexes
        {
            get
            {
                // The list is created on first read, so ColorIndexes never returns null.
                if (_scheme == null)
                    _scheme = new System.Collections.Generic.List<int>();
                return _scheme;
            }
        }
    }
    #endregion
}
