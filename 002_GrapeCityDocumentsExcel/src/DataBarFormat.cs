using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A data bar conditional formatting rule: a bar in each cell whose length follows the cell's
    /// value between the rule's lower and upper thresholds (ikb[0], ikb[1]). Its settings under
    /// the letters the rule API uses and the names the readers use:
    /// ar/Color/BarFillColor/FillColor the bar colour, @as/ShowValue whether the value is shown, av/MinLength
    /// and aw/MaxLength the shortest and longest bar in percent of the cell, au/Gradient/
    /// GradientFill a gradient bar, ax/Border/ShowBorder a bar border, ay/Direction, az/
    /// NegativeBarColorSameAsPositive and ba/NegativeBarBorderColorSameAsPositive, bb/AxisPosition,
    /// bc/BorderColor, bd/AxisColor, be/NegativeBorderColor, bf/NegativeFillColor.
    /// at is set while the rule has no extension part (the base rule of a file without one); bx, the
    /// extended flag, is its opposite: only extended rules have the options beyond colour, value
    /// and thresholds.
    /// </summary>
    internal class DataBarFormat : ThresholdRule
    {
        public ThemeColor2 ar;

        public bool @as = true;

        public bool at;

        public int av = 10;

        public int aw = 90;

        public bool au = true;

        public bool ax;

        public ReadingDirection ay = ReadingDirection.Context;

        public bool az;

        public bool ba = true;

        public CenterMode bb = CenterMode.Automatic;

        public ThemeColor2 bc;

        public ThemeColor2 bd;

        public ThemeColor2 be;

        public ThemeColor2 bf;

        public List<ThresholdValue> ikb = new List<ThresholdValue>();

        /// <summary>The extension entries the rule was read with, kept as they were read.</summary>
        public List<object> ExtensionItems = new List<object>();


        public DataBarFormat()
        {
            this.r = ConditionalRuleType.DataBar;
        }

        public bool bx => !this.at;

        public ThemeColor2 Color { get => ar; set => ar = value; }

        public ThemeColor2 BarFillColor { get => ar; set => ar = value; }

        public ThemeColor2 FillColor { get => ar; set => ar = value; }

        public bool ShowValue { get => @as; set => @as = value; }

        public int MinLength { get => av; set => av = value; }

        public int MaxLength { get => aw; set => aw = value; }

        public bool Gradient { get => au; set => au = value; }

        public bool GradientFill { get => au; set => au = value; }

        public bool Border { get => ax; set => ax = value; }

        public bool ShowBorder { get => ax; set => ax = value; }

        public ReadingDirection Direction { get => ay; set => ay = value; }

        public bool NegativeBarColorSameAsPositive { get => az; set => az = value; }

        public bool NegativeBarBorderColorSameAsPositive { get => ba; set => ba = value; }

        public CenterMode AxisPosition { get => bb; set => bb = value; }

        public ThemeColor2 BorderColor { get => bc; set => bc = value; }

        public ThemeColor2 AxisColor { get => bd; set => bd = value; }

        public ThemeColor2 NegativeBorderColor { get => be; set => be = value; }

        public ThemeColor2 NegativeFillColor { get => bf; set => bf = value; }

        public List<ThresholdValue> Thresholds { get => ikb; set => ikb = value; }

        public List<ThresholdValue> iqp { get => ikb; set => ikb = value; }

        /// <summary>A bar needs a lower and an upper threshold.</summary>
        protected override bool HasThresholds => this.ikb.Count >= 2;

        /// <summary>
        /// The bar of a cell: the rule's colours and lengths with the two threshold values it is
        /// measured between (MinLength/MaxLength of the bar are those values; the percents bound
        /// its length), the negative colour being the bar colour when the rule says so.
        /// </summary>
        public override ConditionalFormat Evaluate(int rowIdx, int colIdx, object v, FormatContext context)
        {
            ConditionalFormat result = new ConditionalFormat();
            if (this.thresholds != null && v != null && this.ikb.Count >= 2 && CellValueConverter.b(v, context) != null)
            {
                double low = this.thresholds.Get(this.ikb[0], rowIdx, colIdx);
                double high = this.thresholds.Get(this.ikb[1], rowIdx, colIdx);
                result.DataBar = new DataBarRule
                {
                    BarColor = this.ar,
                    MinLength = Math.Min(low, high),
                    MaxLength = Math.Max(low, high),
                    ShowValue = this.@as,
                    MinPercent = this.bx ? this.av : 0,
                    MaxPercent = this.bx ? this.aw : 100,
                    ShowBorder = this.bx && this.ax,
                    GradientFill = !this.bx || this.au,
                    BorderColor = this.bc,
                    NegativeColor = this.bx && !this.az ? this.bf : this.ar,
                };
            }
            result.UpdateFlags();
            return result;
        }

        public override ConditionalFormat2 Clone()
        {
            DataBarFormat copy = (DataBarFormat)base.Clone();
            copy.ikb = this.ikb.Select(t => t.Clone()).ToList();
            copy.ExtensionItems = new List<object>(this.ExtensionItems);
            copy.ResetThresholds();
            return copy;
        }
    }

    /// <summary>
    /// A rule measured against thresholds over its cells (data bars, icon sets): it applies to a
    /// cell holding a number once it has the thresholds it needs, and keeps the thresholds' values
    /// (their lowest and highest numbers) until they are reset.
    /// </summary>
    internal abstract class ThresholdRule : ConditionalFormat2
    {
        protected RuleThresholds thresholds;

        /// <summary>Whether the rule has the thresholds it needs.</summary>
        protected abstract bool HasThresholds { get; }

        public override bool CanApply(Worksheet3 wb, int row, int column, object value)
        {
            if (value == null || !this.HasThresholds || CellValueConverter.b(value, wb.Workbook.Culture) == null)
            {
                return false;
            }
            if (this.thresholds == null)
            {
                this.thresholds = new RuleThresholds(wb, this.Context);
            }
            return true;
        }

        public override void ResetThresholds()
        {
            this.thresholds = null;
        }

        public override void ResetCache()
        {
            this.ResetThresholds();
        }
    }

    /// <summary>
    /// The values the thresholds of a data bar or icon set rule stand for over the rule's cells
    /// (its sheet and cells given by the rule); the lowest and highest numbers of the cells are
    /// read once (a rule drops the object when its thresholds are reset).
    /// </summary>
    internal sealed class RuleThresholds
    {
        private readonly Worksheet3 sheet;

        private readonly CellRangeList cells;

        private double? lowest;

        private double? highest;

        public RuleThresholds(Worksheet3 sheet, CellRangeList cells)
        {
            this.sheet = sheet;
            this.cells = cells;
        }

        /// <summary>
        /// The value a threshold stands for over the rule's cells: their lowest or highest number,
        /// a number or formula result, a percent of the way from the lowest to the highest, or a
        /// percentile of the numbers.
        /// </summary>
        public double Get(ThresholdValue threshold, int row, int column)
        {
            switch (threshold.Kind)
            {
                case CfvoType.Min:
                case CfvoType.AutoMin:
                    this.LoadBounds();
                    return this.lowest.Value;
                case CfvoType.Max:
                case CfvoType.AutoMax:
                    this.LoadBounds();
                    return this.highest.Value;
            }
            ValidationValue given = new ValidationValue(threshold.Value, this.cells.FirstRow, this.cells.FirstColumn, this.sheet.Workbook.Culture, ValidationType.Custom);
            double number = given.GetNumericValue(this.sheet as ICalcHost, row, column) ?? 0;
            switch (threshold.Kind)
            {
                case CfvoType.Percent:
                    this.LoadBounds();
                    return this.lowest.Value + (this.highest.Value - this.lowest.Value) * number * 0.01;
                case CfvoType.Percentile:
                    double[] numbers = this.sheet.GetNumericValues(this.cells).OrderBy(d => d).ToArray();
                    if (numbers.Length == 0)
                    {
                        return 0;
                    }
                    double position = (numbers.Length - 1) * number * 0.01;
                    int below = Math.Max(0, Math.Min(numbers.Length - 1, (int)Math.Floor(position)));
                    int above = Math.Min(numbers.Length - 1, below + 1);
                    return numbers[below] + (position - below) * (numbers[above] - numbers[below]);
                default:
                    return number;
            }
        }

        private void LoadBounds()
        {
            if (this.lowest.HasValue && this.highest.HasValue)
            {
                return;
            }
            double[] numbers = this.sheet.GetNumericValues(this.cells).ToArray();
            this.lowest = numbers.Length == 0 ? 0 : numbers.Min();
            this.highest = numbers.Length == 0 ? 0 : numbers.Max();
        }
    }
}
