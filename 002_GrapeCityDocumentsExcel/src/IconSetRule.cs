// ConditionalFormatValue is ThresholdValue under the letters the conditional formatting reader
// uses (iqo its kind, b its value, c whether the value itself counts: gte), and ValueObjectType
// is CfvoType (the kinds of a cfvo: min, max, num, percent, formula, percentile, autoMin, autoMax).
global using ConditionalFormatValue = GrapeCity.Documents.Excel.ThresholdValue;
global using ValueObjectType = GrapeCity.Documents.Excel.CfvoType;

using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An icon set conditional formatting rule: each cell shows the icon of the highest threshold
    /// its value reaches (iqu/Thresholds, lowest first; a threshold counts its own value unless
    /// IsInclusive is off). b/IconSet is the set, Icons/IsCustom a set of icons picked one by one,
    /// @as/ShowValue whether the value is shown beside the icon, bh whether the thresholds are
    /// percents (the file's percent attribute) and bi whether the icons go in reverse order.
    /// </summary>
    internal class IconSetRule : ThresholdRule
    {
        public IconSetType2 b = IconSetType2.Icon3TrafficLights1;

        public bool @as = true;

        public bool bh = true;

        public bool bi;

        public List<ThresholdValue> iqu = new List<ThresholdValue>();

        public ItemList Icons;

        public bool IsCustom;


        public IconSetRule()
        {
            this.r = ConditionalRuleType.IconSet;
        }

        public IconSetType2 IconSet { get => b; set => b = value; }

        public bool ShowValue { get => @as; set => @as = value; }

        public List<ThresholdValue> Thresholds { get => iqu; set => iqu = value; }

        /// <summary>Icons need at least one threshold.</summary>
        protected override bool HasThresholds => this.iqu.Count > 0;

        /// <summary>
        /// The icon of a cell: the position of the highest threshold the value reaches (counted
        /// from the end when the order is reversed), taken from the custom icons when the rule has
        /// them; the value is hidden when the rule shows icons only.
        /// </summary>
        public override ConditionalFormat Evaluate(int rowIdx, int colIdx, object v, FormatContext context)
        {
            ConditionalFormat result = new ConditionalFormat();
            double? value = v == null ? null : CellValueConverter.b(v, context);
            if (this.thresholds != null && value.HasValue && this.iqu.Count > 0)
            {
                int index = 0;
                for (int i = 1; i < this.iqu.Count; i++)
                {
                    double limit = this.thresholds.Get(this.iqu[i], rowIdx, colIdx);
                    if (this.iqu[i].IsInclusive ? value.Value >= limit : value.Value > limit)
                    {
                        index = i;
                    }
                }
                if (this.bi)
                {
                    index = this.iqu.Count - 1 - index;
                }
                if (this.IsCustom && this.Icons != null && index < this.Icons.Count)
                {
                    result.IconSet = this.Icons[index];
                }
                else
                {
                    result.IconSet = new IconSetSpec { Icon = this.b, IconIndex = index };
                }
                if (!this.@as)
                {
                    result.HideText = true;
                }
            }
            result.UpdateFlags();
            return result;
        }

        public override ConditionalFormat2 Clone()
        {
            IconSetRule copy = (IconSetRule)base.Clone();
            copy.iqu = this.iqu.Select(t => t.Clone()).ToList();
            copy.Icons = this.Icons?.Clone();
            copy.ResetThresholds();
            return copy;
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>The letters the conditional formatting reader gives a threshold.</summary>
    internal partial class ThresholdValue
    {
        public CfvoType iqo { get => Kind; set => Kind = value; }

        public object b { get => Value; set => Value = value; }

        public bool c { get => IsInclusive; set => IsInclusive = value; }
    }
}
