using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The date parts a pivot field's dates are grouped by (any combination).</summary>
    [Flags]
    public enum PivotFieldDateGroupBy
    {
        Seconds = 1,
        Minutes = 2,
        Hours = 4,
        Days = 8,
        Months = 16,
        Quarters = 32,
        Years = 64,
    }

    /// <summary>
    /// How a pivot field of dates is grouped: the parts to group by, the first and last date of
    /// the grouped span (null: open), whether they follow the field's smallest and largest date
    /// (AutoStart, AutoEnd), the number of days one group spans when grouping by days, and whether
    /// the fields the grouping makes go into the table's layout.
    /// </summary>
    public class PivotFieldDateGroupOptions
    {
        public PivotFieldDateGroupBy GroupBy { get; set; } = PivotFieldDateGroupBy.Months;

        public DateTime? Start { get; set; }

        public DateTime? End { get; set; }

        public bool AutoStart { get; set; } = true;

        public bool AutoEnd { get; set; } = true;

        public double Days { get; set; } = 1;

        public bool AddGeneratedFieldsToLayout { get; set; } = true;
    }

    /// <summary>
    /// How a pivot field of numbers is grouped: the first and last value of the grouped span
    /// (null: open), whether they follow the field's smallest and largest value (AutoStart,
    /// AutoEnd), and the size of one group.
    /// </summary>
    public class PivotFieldNumberGroupOptions
    {
        public double? Start { get; set; }

        public double? End { get; set; }

        public bool AutoStart { get; set; } = true;

        public bool AutoEnd { get; set; } = true;

        public double Interval { get; set; } = 1;
    }

    /// <summary>
    /// A hand-made group of a pivot field: the names of the items it gathers, the group's name,
    /// and whether the field the grouping makes goes into the table's layout.
    /// </summary>
    public class PivotFieldCustomGroupOptions
    {
        public IList<string> Items { get; set; } = new List<string>();

        public string Name { get; set; }

        public bool AddGeneratedFieldsToLayout { get; set; } = true;
    }
}
