using System;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads one customFilter condition and marks values that contain wildcards.
    /// </summary>
    internal class CustomFilterReader : SheetPartBase
    {
        private readonly CustomFilter filters;

        private CustomFilter condition;

        public CustomFilterReader(CustomFilter filters)
            : base()
        {
            this.filters = filters;
            base.b = "customFilter";
            c = 8;
        }

        public override void Reset()
        {
            this.condition = new CustomFilter();
            // The condition is listed at Reset, before its attributes are read.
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
                this.condition.i = reader.aam();
                return;
            }
            // Reached only for "operator". The parse is case-insensitive and throws on an unknown
            // name.
            this.condition.h = (CustomFilterOperator)Enum.Parse(typeof(CustomFilterOperator), reader.aam(), true);
        }

        public override void Apply()
        {
            bool mIsTheme = this.condition.i != null;
            if (mIsTheme)
            {
                // A value containing * or ? is treated as a pattern. For example, "ab*" sets j to
                // "ab*" and f to true, and sets g to true only for NotEqual.
                Match match = Regex.Match(this.condition.i, "[*?]", RegexOptions.CultureInvariant);
                bool mIsTheme1 = match.Success;
                if (mIsTheme1)
                {
                    this.condition.j = this.condition.i;
                    this.condition.f = true;
                    this.condition.g = this.condition.h == CustomFilterOperator.NotEqual;
                }
            }
        }
    }
}
