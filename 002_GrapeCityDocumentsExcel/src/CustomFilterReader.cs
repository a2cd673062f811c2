/*
 * Reads one customFilter condition into a FilterCondition, which is added to the shared
 * CustomFilter as soon as Reset creates it. The val and operator attributes fill it in place, and
 * Apply marks values that contain wildcards.
 */
using System;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel
{
    internal class CustomFilterReader : SheetPartBase
    {
        private readonly CustomFilter filters;

        private FilterCondition condition;

        public CustomFilterReader(CustomFilter filters)
            : base()
        {
            this.filters = filters;
            base.b = "customFilter";
            c = 8;
        }

        public override void Reset()
        {
            this.condition = new FilterCondition();
            // The condition joins the list before any attribute is read, so it is in the list even
            // if val or operator never arrive.
            this.filters.Conditions.Add(this.condition);
        }

        public override void ReadAttribute(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            string str = mIsTheme;
            if (str != "val")
            {
                if (str != "operator")
                {
                    return;
                }
            }
            else
            {
                this.condition.Value = reader.aam();
                return;
            }
            // Enum.Parse ignores case here and throws ArgumentException for a name that is not a
            // ComparisonOperator member. val and operator may arrive in either order.
            this.condition.Operator = (ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), reader.aam(), true);
        }

        public override void Apply()
        {
            // A condition without val gets no pattern and no wildcard flags.
            bool mIsTheme = this.condition.Value != null;
            if (mIsTheme)
            {
                // A value containing * or ? is treated as a pattern. For example, "ab*" sets the
                // pattern to "ab*" and HasWildcard, and IsExactMatch only for NotEqual.
                Match match = Regex.Match(this.condition.Value, "[*?]", RegexOptions.CultureInvariant);
                bool mIsTheme1 = match.Success;
                if (mIsTheme1)
                {
                    this.condition.ValuePattern = this.condition.Value;
                    this.condition.HasWildcard = true;
                    this.condition.IsExactMatch = this.condition.Operator == ComparisonOperator.NotEqual;
                }
            }
        }
    }
}
