/*
 * Moves relative cell references in a syntax tree by fixed row and column offsets. Set RowOffset
 * and ColumnOffset, then pass the visitor to the root's AcceptCore; functions, operators and
 * parentheses hand the visit on to their children, and only reference nodes are changed. Absolute
 * parts, error references and every other node kind are left untouched.
 */
namespace GrapeCity.Documents.Excel.Expressions
{
    internal class ReferenceShifter : SyntaxNodeVisitor
    {
        int _relativeRow;
        int _relativeCol;

        public int RowOffset
        {
            get
            {
                return _relativeRow;
            }

            set
            {
                _relativeRow = value;
            }
        }

        public int ColumnOffset
        {
            get
            {
                return _relativeCol;
            }

            set
            {
                _relativeCol = value;
            }
        }

        public override void VisitArray(ArrayNode node)
        {
        }

        public override void VisitEmpty(EmptyNode node)
        {
        }

        public override void VisitError(ErrorNode node)
        {
        }

        /// <summary>
        /// Children are visited in their list order, so nested references at any depth are reached.
        /// </summary>
        public void VisitChildren(NonTerminalNode node)
        {
            foreach (SyntaxNode child in node.Children)
            {
                child.AcceptCore(this);
            }
        }

        public override void VisitFunction(FunctionNode node)
        {
            this.VisitChildren(node);
        }

        public override void VisitLogical(LogicalNode node)
        {
        }

        public override void VisitName(NameNode node)
        {
        }

        public override void VisitNumber(NumberNode node)
        {
        }

        public override void VisitOperator(OperatorNode node)
        {
            this.VisitChildren(node);
        }

        public override void VisitParenthesis(ParenthesisNode node)
        {
            this.VisitChildren(node);
        }

        public override void VisitReference(ReferenceNode node)
        {
            Reference reference = node.Reference;
            // Error references carry no usable position, so they are not shifted.
            if (reference.IsError)
            {
                return;
            }

            // Only the relative parts move: a relative row 5 with RowOffset 2 becomes 7, while an
            // absolute row stays. In a range the last row moves only if it is relative itself, so
            // shifting A1:A$3 by one row gives A2:A$3.
            if (reference.HasRow)
            {
                if (reference.IsRowRelative)
                {
                    reference.Row += this.RowOffset;
                }                

                if (reference.IsRange && reference.IsLastRowRelative)
                {
                    reference.LastRow += this.RowOffset;
                }
            }

            // A reference whose HasColumn is false is shifted only by rows.
            if (reference.HasColumn)
            {
                if (reference.IsColumnRelative)
                {
                    reference.Column += this.ColumnOffset;
                }

                if (reference.IsRange && reference.IsLastColumnRelative)
                {
                    reference.LastColumn += this.ColumnOffset;
                }                
            }            
        }

        public override void VisitTableItem(TableItemNode node)
        {
        }

        public override void VisitText(TextNode node)
        {
        }
    }
}
