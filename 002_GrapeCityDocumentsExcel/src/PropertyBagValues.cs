namespace GrapeCity.Documents.Excel
{
    /// <summary>The kinds of value a feature property bag holds (the element names bagId, a, i, s, b, d, r).</summary>
    internal enum ValueKind
    {
        BagId,
        Array,
        Int,
        String,
        Bool,
        Decimal,
        Rel
    }

    /// <summary>
    /// A value of a feature property bag under its key (PropertyName; the loader calls it Key, the
    /// writer b): what kind it is and a copy of it.
    /// </summary>
    internal abstract class ValueBase
    {
        public string PropertyName { get; set; }

        public string Key
        {
            get { return PropertyName; }
            set { PropertyName = value; }
        }

        public string b => PropertyName;

        public abstract ValueKind DataType { get; }

        public abstract ValueBase Clone();
    }

    /// <summary>A reference to another property bag by its index (a bagId element).</summary>
    internal class ReferenceValue : ValueBase
    {
        public int BagInd { get; set; }

        /// <summary>The bag index under the names the loader (Value) and the writer (a) use.</summary>
        public int Value
        {
            get { return BagInd; }
            set { BagInd = value; }
        }

        public int a => BagInd;

        public override ValueKind DataType => ValueKind.BagId;

        public override ValueBase Clone() => new ReferenceValue() { PropertyName = PropertyName, BagInd = BagInd };
    }
}
