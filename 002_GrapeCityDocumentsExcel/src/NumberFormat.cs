/*
 * Stores a number format id, a CellFormatWrapper format code and an int named Json in a
 * PropertyBag, and gives the type value equality. Equals and GetHashCode combine the base
 * PropertyBag results with the three properties, so objects that compare equal produce equal
 * hashes.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class NumberFormat : PropertyBag, System.IEquatable<NumberFormat>
    {
        public static readonly PropertyKey NumberFormatIdProperty = PropertyKey.Define("NumberFormatId", -1, typeof(int), typeof(NumberFormat));
        public static readonly PropertyKey FormatCodeProperty = PropertyKey.Define("FormatCode", null, typeof(GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.CellFormatWrapper), typeof(NumberFormat));
        public static readonly PropertyKey JsonProperty = PropertyKey.Define("Json", -1, typeof(int), typeof(NumberFormat));

        public int NumberFormatId
        {
            get { return GetValue<int>(NumberFormatIdProperty); }
            set { SetValue(NumberFormatIdProperty, value); }
        }
        public GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.CellFormatWrapper FormatCode
        {
            get { return GetValue<GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.CellFormatWrapper>(FormatCodeProperty); }
            set { SetValue(FormatCodeProperty, value); }
        }
        public int Json
        {
            get { return GetValue<int>(JsonProperty); }
            set { SetValue(JsonProperty, value); }
        }
        public override bool Equals(object obj)
        {
            // Anything that is not a NumberFormat becomes null through the as cast and compares
            // unequal.
            return Equals(obj as NumberFormat);
        }
        public bool Equals(NumberFormat other)
        {
            // FormatCode is compared through EqualityComparer.Default, so two null codes count as
            // equal. The base PropertyBag comparison must also agree.
            return other != null && base.Equals(other) && NumberFormatId == other.NumberFormatId && EqualityComparer<GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.CellFormatWrapper>.Default.Equals(FormatCode, other.FormatCode) && Json == other.Json;
        }
        public override int GetHashCode()
        {
            // Each step multiplies the running value and adds the next field's hash, so the order
            // of the fields matters. A null FormatCode contributes 0.
            return (((unchecked(-899308866 * -1521134295) + base.GetHashCode()) * -1521134295 + NumberFormatId.GetHashCode()) * -1521134295 + EqualityComparer<GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.CellFormatWrapper>.Default.GetHashCode(FormatCode)) * -1521134295 + Json.GetHashCode();
        }
    }
}
