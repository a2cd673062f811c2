// The pivot data field under the other version's name (the cache reader and XML writer call it
// CellKey): the same fields (fld, name, numFmtId, showDataAs, baseField, baseItem, subtotal).
global using CellKey = GrapeCity.Documents.Excel.DataFieldModel;

using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A data field of a pivot table (dataField): the cache field it summarizes (h), its name (m),
    /// number format (i), how the values are shown (o, with the base field p and base item q), the
    /// summary function (r), and the data field future data version and source field (j, k). An
    /// index of -1 is unset (and not written).
    /// </summary>
    internal partial class DataFieldModel
    {
        /// <summary>Whether a reader is filling the data field (set while it reads, cleared once the field is stored): IsLoading.</summary>
        public bool lxu;

        public bool IsLoading
        {
            get => this.lxu;
            set => this.lxu = value;
        }

        public int h = -1;
        public string m;
        public int i = -1;
        public PivotFieldCalculation o = PivotFieldCalculation.NoAdditionalCalculation;
        public int p = -1;
        public int q = -1;
        public ConsolidationFunction r = ConsolidationFunction.Sum;
        public int j = -1;
        public int k = -1;

        public DataFieldModel(PivotTableModel table)
        {
            Table = table;
        }

        /// <summary>The pivot table the field belongs to.</summary>
        public PivotTableModel Table { get; private set; }

        /// <summary>The public wrapper of the field, once one was made.</summary>
        public PivotField2 Wrapper { get; set; }

        public int FieldIndex { get { return h; } set { h = value; } }

        public int SourceFieldIndex { get { return h; } set { h = value; } }

        public string Name { get { return m; } set { m = value; } }

        public int NumberFormatIndex { get { return i; } set { i = value; } }

        public int NumberFormatId { get { return i; } set { i = value; } }

        public PivotFieldCalculation Calculation { get { return o; } set { o = value; } }

        public int BaseFieldIndex { get { return p; } set { p = value; } }

        public int BaseItemIndex { get { return q; } set { q = value; } }

        public ConsolidationFunction Function { get { return r; } set { r = value; } }

        public int FutureData { get { return j; } set { j = value; } }

        public int FutureDataSourceField { get { return k; } set { k = value; } }

        /// <summary>A copy of the field for another pivot table (its wrapper is not copied).</summary>
        public DataFieldModel CloneFor(PivotTableModel table)
        {
            DataFieldModel copy = (DataFieldModel)MemberwiseClone();
            copy.Table = table;
            copy.Wrapper = null;
            return copy;
        }

        private static readonly string[] ShowDataAsNames =
        {
            "normal", "difference", "percent", "percentDiff", "runTotal", "percentOfRow", "percentOfCol",
            "percentOfTotal", "index", "percentOfParentRow", "percentOfParentCol", "percentOfParent",
            "percentOfRunningTotal", "rankAscending", "rankDescending",
        };

        /// <summary>
        /// Reads a showDataAs (or x14 pivotShowAs) value; an unknown or empty value is no
        /// additional calculation.
        /// </summary>
        public static PivotFieldCalculation ParseShowDataAs(string text)
        {
            for (int index = 0; index < ShowDataAsNames.Length; index++)
            {
                if (string.Equals(ShowDataAsNames[index], text, StringComparison.OrdinalIgnoreCase))
                    return (PivotFieldCalculation)index;
            }
            return PivotFieldCalculation.NoAdditionalCalculation;
        }

        /// <summary>
        /// The showDataAs (or x14 pivotShowAs) value of a calculation.
        /// </summary>
        public static string GetShowDataAs(PivotFieldCalculation calculation)
        {
            int index = (int)calculation;
            return index >= 0 && index < ShowDataAsNames.Length ? ShowDataAsNames[index] : ShowDataAsNames[0];
        }
    }
}
