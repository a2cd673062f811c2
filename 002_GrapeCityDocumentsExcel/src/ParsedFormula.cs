/*
 * Stores one formatted span of a formula: start and end positions, optional text, a workbook node,
 * a format context, and display flags such as visible, bold, alignment, spilled, marked, locked,
 * invalid, optional and skipped. Decimals, Span and FormatWith do no work of their own and read
 * straight through to the node. Those members therefore need an instance built with a workbook,
 * since the parameterless constructor leaves Node null. Context and IsMarked can only be set by
 * the full constructor, and the locked flag is fixed once construction ends.
 */
namespace GrapeCity.Documents.Excel
{
    internal partial class ParsedFormula : IDisplayFormat2
    {
        public int StartIndex;

        public int EndIndex;

        public bool IsSpilled;

        public string Text;

        public bool IsInvalid;

        /// <summary>
        /// Readonly, so only a constructor can set it; the parameterless constructor leaves it
        /// false.
        /// </summary>
        private readonly bool isLocked;

        public bool IsOptional;

        public bool IsSkipped;

        private bool isVisible;

        private bool isBold;

        private FormatContext context;

        private bool isMarked;

        private IWorkbookModel2 node;

        private OutputFormat alignment;

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
            }
        }

        public bool IsBold
        {
            get
            {
                return isBold;
            }
            set
            {
                isBold = value;
            }
        }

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

        public bool IsMarked
        {
            get
            {
                return isMarked;
            }
            private set
            {
                isMarked = value;
            }
        }

        public IWorkbookModel2 Node
        {
            get
            {
                return node;
            }
            private set
            {
                node = value;
            }
        }

        public OutputFormat Alignment
        {
            get
            {
                return alignment;
            }
            set
            {
                alignment = value;
            }
        }

        public bool IsLocked => isLocked;

        /// <summary>
        /// Reads the node's SheetCount each time, so it throws a NullReferenceException when Node
        /// is null.
        /// </summary>
        public int Decimals => Node.SheetCount;

        public ICalcEngine Span => Node.Names;

        public ParsedFormula()
        {
        }

        public ParsedFormula(IWorkbookModel2 workbook, int startIndex, int endIndex, bool isSpilled = false, OutputFormat alignment = OutputFormat.General, string text = null, bool isMarked = false, bool isInvalid = false, bool isLocked = false, FormatContext context = null, bool isSkipped = false)
        {
            Node = workbook;
            StartIndex = startIndex;
            EndIndex = endIndex;
            IsSpilled = isSpilled;
            Alignment = alignment;
            Text = text;
            IsMarked = isMarked;
            IsInvalid = isInvalid;
            this.isLocked = isLocked;
            IsSkipped = isSkipped;
            // A missing context falls back to FormatContext.e, the same default ParseState uses.
            // The parameterless constructor leaves Context null.
            Context = context ?? FormatContext.e;
        }

        public string FormatWith(int index, string name)
        {
            // Passes index and name unchanged to the node's GetDefinedName and returns its string;
            // Node must be set.
            return Node.GetDefinedName(index, name);
        }
    }
}
