/*
 * Declares one abstract visit method for each of the twelve syntax node kinds, and a node's
 * AcceptCore calls the matching one, as ArrayNode calls VisitArray and EmptyNode calls VisitEmpty.
 * Every concrete visitor must override all twelve.
 */
namespace GrapeCity.Documents.Excel.Expressions
{
    internal abstract class SyntaxNodeVisitor
    {
        public abstract void VisitArray(ArrayNode node);

        public abstract void VisitEmpty(EmptyNode node);

        public abstract void VisitParenthesis(ParenthesisNode node);

        public abstract void VisitFunction(FunctionNode node);

        public abstract void VisitName(NameNode node);

        public abstract void VisitTableItem(TableItemNode node);

        public abstract void VisitReference(ReferenceNode node);

        public abstract void VisitError(ErrorNode node);

        public abstract void VisitText(TextNode node);

        public abstract void VisitNumber(NumberNode node);

        public abstract void VisitOperator(OperatorNode node);

        public abstract void VisitLogical(LogicalNode node);
    }
}
