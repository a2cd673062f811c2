using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>What every conditional format of a range has: its cells, kind, number format, priority, stop-if-true.</summary>
    public interface IFormatConditionBase
    {
        IRange AppliesTo { get; set; }

        FormatConditionType Type { get; }

        string NumberFormat { get; set; }

        int Priority { get; set; }

        bool StopIfTrue { get; set; }

        void Delete();

        void SetFirstPriority();

        void SetLastPriority();
    }

    /// <summary>A cell value, expression, text or date conditional format, with its differential format.</summary>
    public interface IFormatCondition : IFormatConditionBase
    {
        IBorders Borders { get; }

        IFont Font { get; }

        IInterior Interior { get; }

        object Formula1 { get; set; }

        object Formula2 { get; set; }

        FormatConditionOperator Operator { get; set; }

        TimePeriods DateOperator { get; set; }

        string Text { get; set; }

        ContainsOperator TextOperator { get; set; }
    }

    /// <summary>A colour scale conditional format.</summary>
    public interface IColorScale : IFormatConditionBase
    {
        IColorScaleCriteria ColorScaleCriteria { get; }
    }

    /// <summary>An above/below average conditional format.</summary>
    public interface IAboveAverage : IFormatConditionBase
    {
        AboveBelow AboveBelow { get; set; }

        IBorders Borders { get; }

        IFont Font { get; }

        IInterior Interior { get; }

        int NumStdDev { get; set; }
    }

    /// <summary>A data bar conditional format.</summary>
    public interface IDataBar : IFormatConditionBase
    {
        IFormatColor AxisColor { get; }

        DataBarAxisPosition AxisPosition { get; set; }

        IDataBarBorder BarBorder { get; }

        IFormatColor BarColor { get; }

        DataBarFillType BarFillType { get; set; }

        DataBarDirection Direction { get; set; }

        IConditionValue MaxPoint { get; }

        IConditionValue MinPoint { get; }

        INegativeBarFormat NegativeBarFormat { get; }

        int PercentMax { get; set; }

        int PercentMin { get; set; }

        bool ShowValue { get; set; }
    }

    /// <summary>The conditional formats of a range.</summary>
    public interface IFormatConditions
    {
        int Count { get; }

        object this[int index] { get; }

        void Delete();
    }

    /// <summary>The format of a range as it is drawn (conditional formats, merges and hidden cells taken in).</summary>
    public interface IDisplayFormat
    {
        bool AddIndent { get; }

        bool FormulaHidden { get; }

        HorizontalAlignment HorizontalAlignment { get; }

        int IndentLevel { get; }

        bool Locked { get; }

        bool MergeCells { get; }

        int Orientation { get; }

        ReadingOrder ReadingOrder { get; }

        bool ShrinkToFit { get; }

        VerticalAlignment VerticalAlignment { get; }

        bool WrapText { get; }

        IBorders Borders { get; }

        IFont Font { get; }

        IInterior Interior { get; }

        string NumberFormat { get; }

        IStyle Style { get; }
    }

    /// <summary>
    /// The conditional formats of a range (its FormatConditions): the wrappers made for it (d),
    /// over the range they were asked for. A wrapper deleted from the sheet leaves d too.
    /// </summary>
    internal class ConditionKind : IFormatConditions
    {
        public readonly List<FormatConditionBase> d = new List<FormatConditionBase>();

        public readonly RangeImpl range;

        public ConditionKind(RangeImpl range)
        {
            this.range = range;
        }

        public int Count => d.Count;

        public object this[int index] => d[index];

        /// <summary>Deletes every conditional format of the range (each wrapper leaves d as it goes).</summary>
        public void Delete()
        {
            foreach (var condition in d.ToArray())
                condition.Delete();
        }
    }
}
