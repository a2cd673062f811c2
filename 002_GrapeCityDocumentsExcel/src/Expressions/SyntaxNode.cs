namespace GrapeCity.Documents.Excel.Expressions
{
    using System.Collections.Generic;

    /// <summary>
    /// A node of a formula's syntax tree. StartIndex and EndIndex are the node's span in the
    /// formula text it was parsed from.
    /// </summary>
    public abstract class SyntaxNode
    {
        /// <summary>
        /// Gets or sets the position of the node's first character in the formula text.
        /// </summary>
        public int StartIndex { get; set; }

        /// <summary>
        /// Gets or sets the position after the node's last character in the formula text.
        /// </summary>
        public int EndIndex { get; set; }

        /// <summary>
        /// Gets the child nodes; a terminal node has none.
        /// </summary>
        public virtual IList<SyntaxNode> Children
        {
            get
            {
                return System.Array.Empty<SyntaxNode>();
            }
        }

        internal abstract void AcceptCore(SyntaxNodeVisitor visitor);
    }

    /// <summary>
    /// A node with no children.
    /// </summary>
    public abstract class TerminalNode : SyntaxNode
    {
    }

    /// <summary>
    /// A node whose children are its operands or arguments, in order.
    /// </summary>
    public abstract class NonTerminalNode : SyntaxNode
    {
        private readonly List<SyntaxNode> m_children = new List<SyntaxNode>();

        /// <summary>
        /// Gets the child nodes.
        /// </summary>
        public override IList<SyntaxNode> Children
        {
            get
            {
                return m_children;
            }
        }
    }

    /// <summary>
    /// A constant value: a number, text, logical, error or array.
    /// </summary>
    public abstract class ConstNode : TerminalNode
    {
    }

    /// <summary>
    /// A number constant.
    /// </summary>
    public sealed class NumberNode : ConstNode
    {
        public NumberNode(double value)
        {
            Value = value;
        }

        public double Value { get; set; }

        internal override void AcceptCore(SyntaxNodeVisitor visitor)
        {
            visitor.VisitNumber(this);
        }
    }

    /// <summary>
    /// A text constant; Value holds the text without its quotes.
    /// </summary>
    public sealed class TextNode : ConstNode
    {
        public TextNode(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        internal override void AcceptCore(SyntaxNodeVisitor visitor)
        {
            visitor.VisitText(this);
        }
    }

    /// <summary>
    /// A TRUE or FALSE constant.
    /// </summary>
    public sealed class LogicalNode : ConstNode
    {
        public LogicalNode(bool value)
        {
            Value = value;
        }

        public bool Value { get; set; }

        internal override void AcceptCore(SyntaxNodeVisitor visitor)
        {
            visitor.VisitLogical(this);
        }
    }

    /// <summary>
    /// An error constant such as #N/A. #REF! is parsed as a reference with the error flag instead.
    /// </summary>
    public sealed class ErrorNode : ConstNode
    {
        internal ErrorNode(CalcError value)
        {
            Value = value;
        }

        internal CalcError Value { get; set; }

        internal override void AcceptCore(SyntaxNodeVisitor visitor)
        {
            visitor.VisitError(this);
        }
    }

    /// <summary>
    /// A defined name, optionally qualified by a workbook and a worksheet or a span of worksheets.
    /// </summary>
    public sealed class NameNode : TerminalNode
    {
        public NameNode(string name)
            : this(name, null, null)
        {
        }

        public NameNode(string name, string worksheetName, string lastWorksheetName)
            : this(name, null, worksheetName, lastWorksheetName)
        {
        }

        public NameNode(string name, WorkbookReference workbook, string worksheetName, string lastWorksheetName)
        {
            Name = name;
            Workbook = workbook;
            WorksheetName = worksheetName;
            LastWorksheetName = lastWorksheetName;
        }

        public string Name { get; set; }

        public WorkbookReference Workbook { get; set; }

        public string WorksheetName { get; set; }

        public string LastWorksheetName { get; set; }

        internal override void AcceptCore(SyntaxNodeVisitor visitor)
        {
            visitor.VisitName(this);
        }
    }

    /// <summary>
    /// A cell or range reference.
    /// </summary>
    public sealed class ReferenceNode : TerminalNode
    {
        public ReferenceNode(Reference reference)
        {
            Reference = reference;
        }

        public Reference Reference { get; set; }

        internal override void AcceptCore(SyntaxNodeVisitor visitor)
        {
            visitor.VisitReference(this);
        }
    }

    /// <summary>
    /// A structured reference to a table: its name, its item specifiers and a column or column
    /// range, e.g. Table1[[#Headers],[Col1]:[Col2]].
    /// </summary>
    public sealed class TableItemNode : TerminalNode
    {
        public TableItemNode(string tableName, TableItemType itemType, string columnFrom)
            : this(tableName, itemType, columnFrom, null)
        {
        }

        public TableItemNode(string tableName, TableItemType itemType, string columnFrom, string columnTo)
        {
            TableName = tableName;
            ItemType = itemType;
            ColumnFrom = columnFrom;
            ColumnTo = columnTo;
        }

        public string TableName { get; set; }

        public TableItemType ItemType { get; set; }

        public string ColumnFrom { get; set; }

        public string ColumnTo { get; set; }

        internal override void AcceptCore(SyntaxNodeVisitor visitor)
        {
            visitor.VisitTableItem(this);
        }
    }

    /// <summary>
    /// A function call; the children are its arguments, EmptyNode standing for an omitted one.
    /// </summary>
    public sealed class FunctionNode : NonTerminalNode
    {
        public FunctionNode(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        internal override void AcceptCore(SyntaxNodeVisitor visitor)
        {
            visitor.VisitFunction(this);
        }
    }

    /// <summary>
    /// An operator; binary operators have two children, a prefix operator has EmptyNode on its
    /// left, and postfix operators (percent, spill) have one child.
    /// </summary>
    public sealed class OperatorNode : NonTerminalNode
    {
        public OperatorNode(OperatorKind kind)
        {
            Kind = kind;
        }

        public OperatorKind Kind { get; set; }

        internal override void AcceptCore(SyntaxNodeVisitor visitor)
        {
            visitor.VisitOperator(this);
        }
    }

    /// <summary>
    /// An expression in parentheses.
    /// </summary>
    public sealed class ParenthesisNode : NonTerminalNode
    {
        internal override void AcceptCore(SyntaxNodeVisitor visitor)
        {
            visitor.VisitParenthesis(this);
        }
    }
}
