/*
 * Produces a deep copy of a syntax tree: after a node accepts this visitor, CopiedNode holds a new
 * node of the same kind with the same values and the source's StartIndex and EndIndex.
 * Non-terminal nodes copy their children recursively, reading each child's copy from CopiedNode
 * right after its visit and appending it in order. The parent's own CopiedNode is set only after
 * that, and EmptyNode is shared as the singleton rather than copied.
 */
namespace GrapeCity.Documents.Excel.Expressions
{
    using GrapeCity.Documents.Excel.Expressions;

    internal class SyntaxNodeCopier : SyntaxNodeVisitor
    {
        /// <summary>
        /// Holds the result of the most recent visit. Child visits overwrite it during recursion,
        /// so read it only after the top-level AcceptCore returns.
        /// </summary>
        public SyntaxNode CopiedNode
        {
            get
            {
                return m_copyedNode;
            }

            private set
            {
                m_copyedNode = value;
            }
        }

        public override void VisitEmpty(EmptyNode node)
        {
            // CopySourceInfo is not called here, so the shared instance's indices are left as they
            // are.
            this.CopiedNode = EmptyNode.Instance;
        }

        public override void VisitArray(ArrayNode node)
        {
            var elements = node.Elements;
            if (elements != null)
            {
                // Array.Clone makes a shallow copy, so the new node gets its own array holding the
                // same element objects, which the ArrayNode constructor then validates again.
                elements = (object[,])elements.Clone();
            }

            this.CopiedNode = new ArrayNode(elements);
            this.CopySourceInfo(node);
        }

        public override void VisitError(ErrorNode node)
        {
            this.CopiedNode = new ErrorNode(node.Value);
            this.CopySourceInfo(node);
        }

        public override void VisitFunction(FunctionNode node)
        {
            // The children are copied into the new node before CopiedNode is set to it, because
            // each child visit overwrites CopiedNode.
            FunctionNode clone = new FunctionNode(node.Name);
            this.CopyNonTerminalNode(node, clone);
            this.CopiedNode = clone;
            this.CopySourceInfo(node);
        }

        public override void VisitLogical(LogicalNode node)
        {
            this.CopiedNode = new LogicalNode(node.Value);
            this.CopySourceInfo(node);
        }

        public override void VisitName(NameNode node)
        {
            // Name, workbook and sheet names are passed to the constructor unchanged.
            NameNode copyNode = new NameNode(node.Name, node.Workbook, node.WorksheetName, node.LastWorksheetName);
            this.CopiedNode = copyNode;
            this.CopySourceInfo(node);
        }

        public override void VisitNumber(NumberNode node)
        {
            this.CopiedNode = new NumberNode(node.Value);
            this.CopySourceInfo(node);
        }

        public override void VisitOperator(OperatorNode node)
        {
            OperatorNode clone = new OperatorNode(node.Kind);
            this.CopyNonTerminalNode(node, clone);
            this.CopiedNode = clone;
            this.CopySourceInfo(node);
        }

        public override void VisitParenthesis(ParenthesisNode node)
        {
            ParenthesisNode clone = new ParenthesisNode();
            this.CopyNonTerminalNode(node, clone);
            this.CopiedNode = clone;
            this.CopySourceInfo(node);
        }

        public override void VisitReference(ReferenceNode node)
        {
            // The reference is duplicated through Reference.Clone rather than passed over as the
            // same object.
            this.CopiedNode = new ReferenceNode(node.Reference.Clone());
            this.CopySourceInfo(node);
        }

        public override void VisitTableItem(TableItemNode node)
        {
            this.CopiedNode = new TableItemNode(node.TableName, node.ItemType, node.ColumnFrom, node.ColumnTo);
            this.CopySourceInfo(node);
        }

        public override void VisitText(TextNode node)
        {
            this.CopiedNode = new TextNode(node.Value);
            this.CopySourceInfo(node);
        }

        /// <summary>
        /// Each child is visited and its copy appended immediately, keeping the original order.
        /// </summary>
        private void CopyNonTerminalNode(NonTerminalNode nonTerminalNode, NonTerminalNode copyNode)
        {
            foreach (var node in nonTerminalNode.Children)
            {
                node.AcceptCore(this);
                copyNode.Children.Add(this.CopiedNode);
            }
        }

        /// <summary>
        /// Must run after CopiedNode holds this node's copy; called earlier, it would set the
        /// positions on the last child's copy instead.
        /// </summary>
        private void CopySourceInfo(SyntaxNode node)
        {
            this.CopiedNode.StartIndex = node.StartIndex;
            this.CopiedNode.EndIndex = node.EndIndex;
        }
        
        private SyntaxNode m_copyedNode;
    }
}
