/*
 * Bundles a fixed set of mutable values into one object that has no logic of its own. Each public
 * property reads or writes exactly one private field, so whatever a caller stores is exactly what
 * the next reader gets. Nothing is validated, derived or synchronized, and no property depends on
 * another, so they can be set in any order.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Every field is a reference type with no initializer, so each property returns null until
    /// something assigns it; consumers must handle that.
    /// </summary>
    class FormulaContext
    {
        private GrapeCity.Documents.Excel.RangeNode primaryRange;

        private System.Collections.Generic.List<GrapeCity.Documents.Excel.RangeNode> rangeList;

        private System.Collections.Generic.List<GrapeCity.Documents.Excel.RangeNode> referenceList;

        private string name;

        private GrapeCity.Documents.Excel.RangeNode secondaryRange;

        private System.Collections.Generic.List<object> arguments;

        private GrapeCity.Documents.Excel.ValueProvider source;

        private object value;

        private GrapeCity.Documents.Excel.TokenInfo token;

        private GrapeCity.Documents.Excel.OperandInfo operand;

        private GrapeCity.Documents.Excel.FunctionInfo function;

        private GrapeCity.Documents.Excel.CellFormat2 expression;

        public GrapeCity.Documents.Excel.RangeNode PrimaryRange
        {
            get
            {
                return this.primaryRange;
            }
            set
            {
                this.primaryRange = value;
            }
        }

        /// <summary>
        /// The getter returns the stored list reference itself, so adding to RangeList changes the
        /// instance that every holder of this object sees, not a copy.
        /// </summary>
        public System.Collections.Generic.List<GrapeCity.Documents.Excel.RangeNode> RangeList
        {
            get
            {
                return this.rangeList;
            }
            set
            {
                this.rangeList = value;
            }
        }

        /// <summary>
        /// ReferenceList is a separate field from RangeList, and nothing in this class keeps the
        /// two in step.
        /// </summary>
        public System.Collections.Generic.List<GrapeCity.Documents.Excel.RangeNode> ReferenceList
        {
            get
            {
                return this.referenceList;
            }
            set
            {
                this.referenceList = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public GrapeCity.Documents.Excel.RangeNode SecondaryRange
        {
            get
            {
                return this.secondaryRange;
            }
            set
            {
                this.secondaryRange = value;
            }
        }

        public System.Collections.Generic.List<object> Arguments { get { return this.arguments; } set { this.arguments = value; } }

        public GrapeCity.Documents.Excel.ValueProvider Source { get { return this.source; } set { this.source = value; } }

        /// <summary>
        /// In the setter, "this." is required because the implicit parameter named value shadows
        /// the field; without it, the assignment would set the parameter to itself.
        /// </summary>
        public object Value { get { return this.value; } set { this.value = value; } }

        public GrapeCity.Documents.Excel.TokenInfo Token { get { return this.token; } set { this.token = value; } }

        public GrapeCity.Documents.Excel.OperandInfo Operand { get { return this.operand; } set { this.operand = value; } }

        public GrapeCity.Documents.Excel.FunctionInfo Function { get { return this.function; } set { this.function = value; } }

        public GrapeCity.Documents.Excel.CellFormat2 Expression { get { return this.expression; } set { this.expression = value; } }
    }
}
