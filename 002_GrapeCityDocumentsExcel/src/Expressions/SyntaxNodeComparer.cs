/*
 * Decides whether two syntax trees have the same structure and values, using the visitor pattern.
 * The node to compare against goes into Node, the other tree's node is visited, and each Visit
 * method sets IsEqual by checking that the stored node has the same type and equal values, going
 * through CheckNodes for child lists. One instance is cached per thread and reused, and
 * GetInstance resets Node and clears IsEqual. The result must therefore be read from IsEqual right
 * after the visit, before another GetInstance call on the same thread.
 */
namespace GrapeCity.Documents.Excel.Expressions
{
    using System.Collections.Generic;

    internal class SyntaxNodeComparer : SyntaxNodeVisitor
    {
        /// <summary>
        /// Each thread gets its own cached instance, created lazily in GetInstance.
        /// </summary>
        [System.ThreadStatic]
        private static SyntaxNodeComparer s_instance;

        private bool m_isEqual;
        private SyntaxNode m_syntaxNode;

        /// <summary>
        /// The first call on a thread creates the instance; later calls reuse it, replacing Node
        /// and setting IsEqual to false.
        /// </summary>
        public static SyntaxNodeComparer GetInstance(SyntaxNode syntaxNode = null)
        {
            if (s_instance == null)
            {
                s_instance = new SyntaxNodeComparer(syntaxNode);
            }
            else
            {
                s_instance.Node = syntaxNode;
                s_instance.IsEqual = false;
            }

            return s_instance;
        }

        protected SyntaxNodeComparer(SyntaxNode syntaxNode)
        {
            this.m_syntaxNode = syntaxNode;
        }

        public SyntaxNode Node
        {
            get
            {
                return this.m_syntaxNode;
            }

            private set
            {
                this.m_syntaxNode = value;
            }
        }

        public bool IsEqual
        {
            get
            {
                return m_isEqual;
            }

            private set
            {
                m_isEqual = value;
            }
        }

        /// <summary>
        /// Returns true when both lists are the same object or both are empty, and false when the
        /// first list is null or the counts differ. Otherwise it compares items pairwise in order
        /// by putting this list's item into Node and visiting the other list's item, and it stops
        /// at the first mismatch.
        /// </summary>
        private bool CheckNodes(IList<SyntaxNode> nodeCollection, IList<SyntaxNode> otherNodeCollection)
        {
            if (object.ReferenceEquals(nodeCollection, otherNodeCollection))
                return true;
            if (nodeCollection == null)
                return false;
            if (nodeCollection.Count != otherNodeCollection.Count)
                return false;
            if (nodeCollection.Count < 1)
                return true;

            // This can be the same object that is running the outer visit. Its Node and IsEqual
            // are overwritten for each child, and the callers then set their own IsEqual from this
            // method's return value.
            var visitor = GetInstance(null);
            for (int i = 0; i < nodeCollection.Count; i++)
            {
                visitor.m_syntaxNode = nodeCollection[i];
                otherNodeCollection[i].AcceptCore(visitor);
                if (!visitor.IsEqual)
                    return false;
            }

            return true;
        }

        public override void VisitArray(ArrayNode node)
        {
            if (this.m_syntaxNode is ArrayNode)
            {
                ArrayNode thisNode = (ArrayNode)this.m_syntaxNode;
                this.IsEqual = this.ArrayEquals(thisNode.Elements, node.Elements);
            }
            else
                this.IsEqual = false;
        }

        /// <summary>
        /// Two arrays are equal when they are the same object, or when their upper bounds match in
        /// both dimensions and every element pair passes object.Equals. Elements are compared
        /// boxed, so a double 1.0 and an int 1 count as different, and {{1,2}} differs from
        /// {{1},{2}} by bounds alone.
        /// </summary>
        private bool ArrayEquals(object[,] thisElements, object[,] thatElements)
        {
            if(thisElements == thatElements)
            {
                return true;
            }

            if ((thisElements == null))
            {
                return false;
            }

            if (thisElements.GetUpperBound(0) != thatElements.GetUpperBound(0) || thisElements.GetUpperBound(1) != thatElements.GetUpperBound(1))
                return false;
            for (int dim1 = 0; dim1 <= thisElements.GetUpperBound(0); dim1++)
            {
                for (int dim2 = 0; dim2 <= thisElements.GetUpperBound(1); dim2++)
                {
                    if (!object.Equals((object)thisElements[dim1, dim2], (object)thatElements[dim1, dim2]))
                        return false;
                }
            }
            return true;
        }

        public override void VisitEmpty(EmptyNode node)
        {
            // Equal exactly when the stored node is also an EmptyNode.
            this.IsEqual = this.m_syntaxNode is EmptyNode;
        }

        public override void VisitError(ErrorNode node)
        {
            if (this.m_syntaxNode is ErrorNode)
            {
                ErrorNode thisNode = (ErrorNode)this.m_syntaxNode;
                // Error values are compared through object.Equals on the boxed CalcError.
                this.IsEqual = object.Equals((object)thisNode.Value, (object)node.Value);
                return;
            }
            this.IsEqual = false;
        }

        public override void VisitFunction(FunctionNode node)
        {
            if (this.m_syntaxNode is FunctionNode)
            {
                FunctionNode thisNode = (FunctionNode)this.m_syntaxNode;
                // The name test uses string ==, which is ordinal and case-sensitive, so SUM and
                // sum are different functions here.
                this.IsEqual = thisNode.Name == node.Name && this.CheckNodes(thisNode.Children, node.Children);
                return;
            }
            this.IsEqual = false;
        }

        public override void VisitLogical(LogicalNode node)
        {
            if (this.m_syntaxNode is LogicalNode)
            {
                LogicalNode thisNode = (LogicalNode)this.m_syntaxNode;
                this.IsEqual = thisNode.Value == node.Value;
                return;
            }
            this.IsEqual = false;
        }

        public override void VisitName(NameNode node)
        {
            if (this.m_syntaxNode is NameNode)
            {
                NameNode thisNode = (NameNode)this.m_syntaxNode;
                // Name and sheet names must match exactly, with case; the workbooks are compared
                // with the default equality comparer for WorkbookReference.
                this.IsEqual = thisNode.Name == node.Name && thisNode.LastWorksheetName == node.LastWorksheetName
                            && System.Collections.Generic.EqualityComparer<WorkbookReference>.Default.Equals(
                                    thisNode.Workbook, node.Workbook)
                    && thisNode.WorksheetName == node.WorksheetName;
                return;
            }
            this.IsEqual = false;
        }

        public override void VisitNumber(NumberNode node)
        {
            if (this.m_syntaxNode is NumberNode)
            {
                NumberNode thisNode = (NumberNode)this.m_syntaxNode;
                this.IsEqual = thisNode.Value == node.Value;
                return;
            }
            this.IsEqual = false;
        }

        public override void VisitOperator(OperatorNode node)
        {
            if (this.m_syntaxNode is OperatorNode)
            {
                OperatorNode thisNode = (OperatorNode)this.m_syntaxNode;
                // Both the operator kind and every child, in order, must match.
                this.IsEqual = thisNode.Kind == node.Kind && this.CheckNodes(thisNode.Children, node.Children);
                return;
            }
            this.IsEqual = false;
        }

        public override void VisitParenthesis(ParenthesisNode node)
        {
            if (this.m_syntaxNode is ParenthesisNode)
            {
                ParenthesisNode thisNode = (ParenthesisNode)this.m_syntaxNode;
                this.IsEqual = this.CheckNodes(thisNode.Children, node.Children);
                return;
            }
            this.IsEqual = false;
        }

        public override void VisitReference(ReferenceNode node)
        {
            if (this.m_syntaxNode is ReferenceNode)
            {
                ReferenceNode thisNode = (ReferenceNode)this.m_syntaxNode;
                // Uses the default equality comparer for Reference, so equality follows that
                // type's Equals.
                this.IsEqual = System.Collections.Generic.EqualityComparer<Reference>.Default.Equals(
                                    thisNode.Reference, node.Reference);
                return;
            }
            this.IsEqual = false;
        }

        public override void VisitTableItem(TableItemNode node)
        {
            if (this.m_syntaxNode is TableItemNode)
            {
                TableItemNode thisNode = (TableItemNode)this.m_syntaxNode;
                // All four fields must match; the string fields are compared case-sensitively.
                this.IsEqual = thisNode.ColumnFrom == node.ColumnFrom
                               && thisNode.ColumnTo == node.ColumnTo
                               && thisNode.ItemType == node.ItemType
                               && thisNode.TableName == node.TableName;
                return;
            }
            this.IsEqual = false;
        }

        public override void VisitText(TextNode node)
        {
            if (this.m_syntaxNode is TextNode)
            {
                TextNode thisNode = (TextNode)this.m_syntaxNode;
                // Text values are compared with string ==, which is ordinal and case-sensitive.
                this.IsEqual = thisNode.Value == node.Value;
                return;
            }
            this.IsEqual = false;
        }
    }
}
