namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An integer property of a property bag.
    /// </summary>
    internal class IntValue : ValueBase
    {
        /// <summary>
        /// The value defaults to 0, and ValueKind.Int below identifies this type without a type
        /// test.
        /// </summary>
        private int _value;

        public int Value
        {
            get => _value;
            set => _value = value;
        }

        public override ValueKind DataType => ValueKind.Int;

        /// <summary>
        /// Clone copies the name and the value, so the copy can be edited without changing the
        /// original.
        /// </summary>
        public override ValueBase Clone() => new IntValue() { PropertyName = PropertyName, Value = Value };
    }

    /// <summary>
    /// A string property of a property bag.
    /// </summary>
    internal class StringValue : ValueBase
    {
        /// <summary>
        /// The value is null until it is set, and Clone copies the reference as it is.
        /// </summary>
        private string _value;

        public string Value
        {
            get => _value;
            set => _value = value;
        }

        public override ValueKind DataType => ValueKind.String;

        public override ValueBase Clone() => new StringValue() { PropertyName = PropertyName, Value = Value };
    }

    /// <summary>
    /// A boolean property of a property bag.
    /// </summary>
    internal class BoolValue : ValueBase
    {
        private bool _value;

        public bool Value
        {
            get => _value;
            set => _value = value;
        }

        public override ValueKind DataType => ValueKind.Bool;

        public override ValueBase Clone() => new BoolValue() { PropertyName = PropertyName, Value = Value };
    }

    /// <summary>
    /// A decimal property of a property bag.
    /// </summary>
    internal class DecimalValue : ValueBase
    {
        /// <summary>
        /// decimal keeps exact fractional values, which double would round.
        /// </summary>
        private decimal _value;

        public decimal Value
        {
            get => _value;
            set => _value = value;
        }

        public override ValueKind DataType => ValueKind.Decimal;

        public override ValueBase Clone() => new DecimalValue() { PropertyName = PropertyName, Value = Value };
    }

    /// <summary>
    /// A relationship property of a property bag.
    /// </summary>
    internal class RelValue : ValueBase
    {
        /// <summary>
        /// The value is kept as a string and reported as ValueKind.Rel, apart from StringValue.
        /// </summary>
        private string _value;

        public string Value
        {
            get => _value;
            set => _value = value;
        }

        public override ValueKind DataType => ValueKind.Rel;

        public override ValueBase Clone() => new RelValue() { PropertyName = PropertyName, Value = Value };
    }
}
