/*
 * Holds the settings and flags that formula parsing carries: the decimal and list separator
 * characters, a position and a count, and flags for array, scalar, volatile, shared,
 * dynamic-array, error and strict handling. Both constructors read the two separators from a
 * format context. The parameterless constructor always uses FormatContext.e. The full constructor
 * copies its arguments, falls back to FormatContext.e when no context is given, and derives
 * IsDynamicArray from the kind and IsFormulaContext from the workbook.
 */
namespace GrapeCity.Documents.Excel
{
    internal class ParseState
    {
        public char DecimalSeparator;

        public char ListSeparator;

        public int Index;

        public int Count;

        public bool IsArray;

        public bool IsScalar;

        public FormulaKind ArrayType;

        public bool IsVolatile;

        public bool IsShared;

        public bool IsDynamicArray;

        public IWorkbookModel2 Formula;

        public bool HasErrors;

        public bool IsFormulaContext;

        public bool IsStrict;

        private FormatContext context;

        public FormatContext Context
        {
            get
            {
                return context;
            }
            private set
            {
                context = value;
            }
        }

        public ParseState()
        {
            Context = FormatContext.e;
            // Only the first character of each separator string from the context is kept.
            DecimalSeparator = Context.i.DecimalSeparator[0];
            ListSeparator = Context.j.d[0];
        }

        public ParseState(IWorkbookModel2 workbook, int index, int count, FormulaKind kind, bool isArray = false, bool isScalar = false, bool isVolatile = false, bool isShared = false, FormatContext context = null, bool isStrict = false)
        {
            Formula = workbook;
            Index = index;
            Count = count;
            IsArray = isArray;
            IsScalar = isScalar;
            ArrayType = kind;
            IsVolatile = isVolatile;
            IsShared = isShared;
            // Derived from the kind, so it cannot disagree with ArrayType; the isArray argument is
            // stored separately and is not consulted here.
            IsDynamicArray = kind == FormulaKind.DynamicArray;
            // The workbook must not be null, since its HasChanges is read here.
            IsFormulaContext = workbook.HasChanges;
            Context = context ?? FormatContext.e;
            DecimalSeparator = Context.i.DecimalSeparator[0];
            ListSeparator = Context.j.d[0];
            IsStrict = isStrict;
        }
    }
}
