/*
 * Turns formula text into a tree of SyntaxNode objects and writes such trees back to text. Parse
 * tokenizes the text with a shared Tokenizer, may merge dotted function names, and appends any
 * missing closing parentheses. It then walks the token array by recursive descent: Expression and
 * CreateOperationNode build binary operators by precedence, while Argument handles prefix and
 * spill tokens and dispatches on the current token to the builders for parentheses, arrays,
 * function calls, references, names, table items and constants. The builders share formulaChars,
 * parseContext, tokens and position, consume the tokens they use and leave position on the next
 * one. Format and WriteFormula go the other way, passing a ParsedFormula root to a FormulaWriter
 * visitor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GrapeCity.Documents.Excel.Functions;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel.Expressions
{
    //计算公式的解析类
    class FormulaParser
    {
        /// <summary>
        /// Scans right to left for Dot tokens whose right neighbour is a function-name token (Name
        /// with Subtype 1, the same test Argument uses to start a call). If the source text from
        /// the left neighbour's start to the right neighbour's end, upper-cased, is a key of
        /// FunctionRegistry.FunctionsByName, the three tokens are replaced by one function-name
        /// token spanning that text. The scan starts at Count - 2 and stops before index 0, so both
        /// neighbours always exist.
        /// </summary>
        private void MergeDottedFunctionNames(IList<FormulaToken> lexemes)
        {
            for(int ai = lexemes.Count - 2; ai > 0; ai--)
            {
                if(lexemes[ai].Kind==TokenKind.Dot)
                {
                    FormulaToken left = lexemes[ai - 1];
                    FormulaToken right = lexemes[ai + 1];

                    if (right.Kind == TokenKind.Name && right.Subtype == 1)
                    {
                        // The text is cut from the formula characters rather than joined from
                        // token texts, so the dot and anything else between the two parts stay in
                        // the candidate name.
                        string name = new string(formulaChars, left.Start, right.End - left.Start);
                        if (FunctionRegistry.FunctionsByName.ContainsKey(name.ToUpperInvariant()))
                        {
                            lexemes.RemoveAt(ai + 1);
                            lexemes.RemoveAt(ai);
                            lexemes.RemoveAt(ai - 1);
                            // After the replacement the merged token sits at ai - 1. This extra
                            // decrement plus the loop's own decrement moves the scan to ai - 2,
                            // where a further Dot would have the merged token as its right
                            // neighbour, so longer chains can merge step by step from the right.
                            lexemes.Insert(ai - 1, new FormulaToken(TokenKind.Name, 1, left.Start, right.End - left.Start));
                            ai--;
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 序列化成Node
        /// </summary>
        public ParsedFormula Parse(string formula, ParseContext context)
        {
            // The characters and context are kept in fields because every helper reads them by
            // token offsets during this call; the next Parse overwrites them.
            formulaChars = formula.ToCharArray();
            parseContext = context;
            // 分词
            IList<FormulaToken> elements =  tokenizer.Tokenize(formulaChars, context);
            // If the tokenizer returns null, Parse returns null instead of throwing.
            if(elements==null)
            {
                return null;
            }
            
            // Dotted names are merged only when the context treats the dot as an operator;
            // otherwise the tokenizer output is used unchanged.
            if (parseContext.DotAsOperator)
            {
                MergeDottedFunctionNames(elements);
            }

            // 检查lp计数，补全rp
            int lpCount = 0;
            // Counts opening minus closing parentheses. A surplus of closing ones leaves a
            // negative count and nothing is appended, so only missing right parentheses are
            // supplied. For example, SUM(1,(2 counts 2 and gets two RightParenthesis tokens with
            // start and length 0 added at the end.
            foreach(FormulaToken e in elements)
            {
                if (e.Kind == TokenKind.LeftParenthesis)
                { 
                    lpCount++; 
                }
                else if (e.Kind == TokenKind.RightParenthesis) 
                {
                    lpCount--;
                }
            }

            for (; lpCount > 0; lpCount--)
            {
                elements.Add(new FormulaToken(TokenKind.RightParenthesis,0, 0, 0));
            }
            
            // From here on the parser works on a fixed array. position indexes it, and CurrentLx
            // returns the Eof sentinel once position runs past the end.
            tokens = elements.ToArray();
            position = 0;

            // The top level allows union, so a comma between operands becomes a Union operator
            // here, unlike inside function arguments.
            return new ParsedFormula(Expression(true));
        }
        
        public string StripIgnoredChars(string formula, ParseContext context)
        {
            // Delegates to the tokenizer and turns its character list into a string; a null result
            // from the tokenizer is passed through as null.
            IList<char> chars = tokenizer.StripIgnoredChars(formula.ToCharArray(), context);
            if(chars!=null)
            {
                return new string(chars.ToArray());
            }

            return null;
        }
        
        /// <summary>
        /// unparse
        /// </summary>
        public string Format(ParsedFormula formula, UnParseContext context)
        {
            // Writes the tree into a fresh FormulaWriter2, then renders the text relative to the
            // context's BaseRow and BaseColumn.
            FormulaWriter2 writer = new FormulaWriter2();
            WriteFormula(writer, formula, context);
            return writer.ToString(context.BaseRow, context.BaseColumn);
        }
        
        public void WriteFormula(FormulaWriter2 writer, ParsedFormula formula, UnParseContext context)
        {
            // A formula without a root writes nothing, so Format then renders whatever the empty
            // writer produces.
            if (formula.Root != null)
            {
                FormulaWriter visitor = new FormulaWriter(writer, context);
                formula.Root.AcceptCore(visitor);
                
            }
        }
        
        // 处理表达式
        private SyntaxNode Expression(bool allowUnion)
        {
            // Parses one operand, then folds operators onto it from left to right until Eof or a
            // closing parenthesis. Each operator hands the current tree to CreateOperationNode as
            // its left side, and that call may absorb higher-precedence operators on its right.
            // With allowUnion false a comma ends the expression, which is how function arguments
            // are split.
            SyntaxNode leftExpressionNode = Argument();

            // 如果有运算符，获取右侧表达式
            for (FormulaToken current = CurrentLx; current.Kind != TokenKind.Eof && current.Kind != TokenKind.RightParenthesis; current = CurrentLx)
            {
                if (current.Kind == TokenKind.Comma)
                {
                    if (!allowUnion)
                    {
                        break;
                    }
                    // The comma is replaced by a Union token over the same span. The operator
                    // checks below then handle it like any other operator token.
                    current = new FormulaToken(TokenKind.Union, 9, current.Start, current.Length);
                }

                // A token that is not an operator can follow an operand only when a gap separates
                // them, meaning its Start lies beyond the previous token's End. That gap is the
                // intersection operator, so a one-character Intersect token is made just before
                // it. The token itself is not skipped and is read next as the right operand. Two
                // operands with no gap between them are rejected.
                if (!current.IsOtherOperator)
                {
                    if (current.Start > NextLx(-1).End)
                    {
                        current = new FormulaToken(TokenKind.Intersect, 10, current.Start - 1, 1);
                    }
                    else
                    {
                        throw new InvalidFormulaException(new string(formulaChars));
                    }
                }
                else
                {
                    // Real operator tokens are consumed here so that CreateOperationNode starts on
                    // the right operand.
                    Skip();
                }

                leftExpressionNode = CreateOperationNode(current, leftExpressionNode);
            }

            return leftExpressionNode;
        }
        
        // 创建运算符Node
        private SyntaxNode CreateOperationNode(FormulaToken opeLexeme, SyntaxNode leftNode)
        {
            // Builds the node for one binary operator whose left side is already parsed. It reads
            // the right operand, then, while the next operator has strictly higher precedence,
            // makes that operator the root of the right side by recursion. Equal or lower
            // precedence ends the loop, which gives left associativity: for 1-2-3 the right side
            // stops at 2 because the second minus has the same precedence, producing (1-2), and
            // Expression then applies -3 to that tree.
            SyntaxNode rightExpressionNode = Argument();

            // 右侧结合运算，从左往右顺序计算
            for (FormulaToken current = CurrentLx; ; current = CurrentLx)
            {
                if (!current.IsOtherOperator)
                {
                    // Uses the same gap rule as Expression to turn whitespace before a
                    // non-operator into an implicit Intersect. A closing parenthesis, a comma, or
                    // any token with no gap before it ends the right side; the Eof sentinel at
                    // offset 0 counts as such a token.
                    if (current.Kind == TokenKind.RightParenthesis || current.Kind == TokenKind.Comma || current.Start <= NextLx(-1).End)
                    {
                        break;
                    }
                    current = new FormulaToken(TokenKind.Intersect, 10, current.Start - 1, 1);
                }
                if (!current.IsOtherOperator || current.Precedence <= opeLexeme.Precedence)
                {
                    break;
                }

                // A synthesized Intersect has no token of its own to skip; the token it was built
                // from is the next operand.
                if (current.Kind != TokenKind.Intersect)
                {
                    Skip();
                }
                rightExpressionNode = CreateOperationNode(current, rightExpressionNode);
            }

            var op = (OperatorType)opeLexeme.Subtype;
            // Intersect, Range and Union operators are rejected at parse time when either operand
            // is a constant node.
            if(op== OperatorType.Intersect || op==OperatorType.Range || op==OperatorType.Union)
            {
                if(leftNode is ConstNode || rightExpressionNode is ConstNode)
                {
                    throw new InvalidFormulaException(new string(formulaChars));
                }
            }
            // The operator node's range covers only the operator token. Children are added left
            // then right, and a null operand is left out.
            OperatorNode operatorNode = new OperatorNode(GetOperatorKind(opeLexeme));
            SetRange(operatorNode, opeLexeme);
            if (leftNode != null)
            {
                operatorNode.Children.Add((SyntaxNode)leftNode);
            }
            if (rightExpressionNode != null)
            {
                operatorNode.Children.Add((SyntaxNode)rightExpressionNode);
            }
            return operatorNode;
        }
        
        // 创建Paren Node
        private SyntaxNode CreateParenNode()
        {
            // Remembers the index of the opening parenthesis so the node's start can be taken from
            // it. The inner expression allows union, so a comma inside parentheses is a Union
            // operator rather than an argument separator, even within a function argument.
            short startPos = position;
            //跳过左括号
            Skip(1);

            SyntaxNode parenLeft = Expression(true);
            // Because the inner Expression allows union, it stops only at Eof or a closing
            // parenthesis. This check therefore rejects a group whose tokens run out before it is
            // closed.
            if(CurrentLx.Kind!=TokenKind.RightParenthesis)
            {
                throw new InvalidFormulaException(new string(formulaChars)); 
            }

            ParenthesisNode myRes = new ParenthesisNode();
            myRes.StartIndex = tokens[startPos].Start;
            myRes.EndIndex = tokens[position - 1].Start;
            myRes.Children.Add((SyntaxNode)parenLeft);
            //跳过右括号
            Skip(1);

            return myRes;
        }
        
        // 创建数组
        private SyntaxNode CreateArrayNode()
        {
            // Reads an array constant, starting on the opening brace. Items are numbers, a minus
            // followed by a number, text, logical or error tokens; commas separate items within a
            // row and semicolons separate rows, up to the closing brace. For {1,2;3,4} the rows
            // [1,2] and [3,4] become a 2 by 2 object array. {1,2;3} throws when its second row
            // closes with one item, and {} throws because a closing brace is not a valid item.
            int start = tokens[position].Start;

            List<List<object>> ret = new List<List<object>>();
            List<object> row = new List<object>();
            FormulaToken next = Next();
            while(true)
            {
                object item;

                // 获取数字字符串
                if (next.Kind==TokenKind.Number)
                {
                    item = double.Parse(new string(formulaChars, next.Start, next.Length), parseContext.Syntax);
                }
                else if(next.Kind==TokenKind.Sub)
                {
                    // A leading minus is accepted only directly before a number; a minus before
                    // text, a logical or an error throws.
                    next = Next();
                    if(next.Kind==TokenKind.Number)
                    {
                        item = -double.Parse(new string(formulaChars, next.Start, next.Length), parseContext.Syntax);
                    }
                    else
                    {
                        throw new InvalidFormulaException(new string(formulaChars));
                    }
                }
                else if (next.Kind == TokenKind.Text)
                {
                    // Text items keep the characters between the surrounding quotes: Length - 2
                    // characters taken from Start + 1.
                    item = new string(formulaChars, next.Start + 1, next.Length - 2);
                }
                else if(next.Kind==TokenKind.Logical)
                {
                    // Logical and error items take their value from the token subtype: any nonzero
                    // subtype is true, and an error subtype is cast straight to CalcError.
                    item = next.Subtype != 0;
                }
                else if(next.Kind==TokenKind.Error)
                {
                    item = (CalcError)next.Subtype;
                }
                else
                {
                    throw new InvalidFormulaException(new string(formulaChars));
                }

                row.Add(item);

                next = Next();
                if(next.Kind ==TokenKind.Semicolon  || next.Kind== TokenKind.RightBrace)
                {
                    // Each row is compared only with the row before it, which by induction keeps
                    // every row as long as the first.
                    if(ret.Count>0 && row.Count != ret[ret.Count-1] .Count)
                    {
                        throw new InvalidFormulaException(new string(formulaChars));
                    }

                    ret.Add(row);
                    if(next.Kind==TokenKind.RightBrace)
                    {
                        break;
                    }

                    row = new List<object>();
                }
                else if(next.Kind!=TokenKind.Comma)
                {
                    throw new InvalidFormulaException(new string(formulaChars));
                }

                next = Next();
            }

            // The loop ends with position on the closing brace, so one skip leaves position on the
            // token after the array.
            Skip(1);

            // ret has at least one row here, because the loop exits only after adding the row
            // closed by the brace, and every row holds at least one item.
            int rowCount = ret.Count;
            int colCount = ret[0].Count;

            object[,] arr = new object[rowCount, colCount];
            for (int i=0;i< rowCount;i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    arr[i, j] = ret[i][j];
                }
            }

            ArrayNode myRes = new ArrayNode(arr);
            myRes.StartIndex = start;
            myRes.EndIndex = tokens[position - 1].End;
            return myRes;
        }
        
        // 创建函数Node，包括运算的Node
        private SyntaxNode CreateFunctionNode()
        {
            // Entered on a function-name token. The name text becomes the FunctionNode, and the
            // node's range covers only the name. Skip(2) then moves past the name and the token
            // after it, which is taken to be the opening parenthesis. Arguments are parsed with
            // Expression(false) so that commas separate them, and each omitted argument becomes
            // EmptyNode.Instance.
            FormulaToken current = CurrentLx;

            SyntaxNode functionNode =new FunctionNode(new string(formulaChars, current.Start, current.Length));
            SetRange(functionNode, current);

            // 格式为Name ( ~
            Skip(2);

            current = CurrentLx;
            while (current.Kind != TokenKind.RightParenthesis)
            {
                // A comma where an argument should start stands for an omitted argument, so
                // SUM(,1) yields EmptyNode and then 1.
                if (current.Kind == TokenKind.Comma)
                {
                    functionNode.Children.Add((SyntaxNode)EmptyNode.Instance);
                    current = Next();
                }
                else
                {
                    SyntaxNode funcParamNode = Expression(false);
                    functionNode.Children.Add((SyntaxNode)funcParamNode);
                    current = CurrentLx;
                    if (current.Kind == TokenKind.RightParenthesis)
                    {
                        break;
                    }
                    if (current.Kind != TokenKind.Comma)
                    {
                        throw new InvalidFormulaException(new string(formulaChars));
                    }
                    current = Next();
                }
            }
            // A comma just before the closing parenthesis leaves one more omitted argument.
            // SUM(1,) reads 1, consumes the comma, sees the parenthesis and leaves the loop, and
            // this line adds the trailing EmptyNode for two children. SUM(,) gives two EmptyNodes,
            // while SUM() gives none because the previous token is the opening parenthesis.
            if(NextLx(-1).Kind == TokenKind.Comma)
            {
                functionNode.Children.Add((SyntaxNode)EmptyNode.Instance);
            }

            // 忽略了右括号)
            Skip(1);

            return functionNode;
        }

        //处理Argument
        private SyntaxNode Argument()
        {
            // Parses one operand: a run of prefix tokens, then a primary chosen by the current
            // token kind, then any postfix dynamic-range tokens. Prefix operators are applied
            // here, so they bind tighter than every binary operator built by Expression and
            // CreateOperationNode.
            SyntaxNode myRes;
            FormulaToken current = CurrentLx;

            //特殊处理 - +
            Stack<FormulaToken> lxStack = null;
            // Prefix tokens are pushed in reading order, so the one nearest the operand is on top
            // of the stack.
            if (current.IsAdditiveOrSingle)
            {
                lxStack = new Stack<FormulaToken>();
                while (current.IsAdditiveOrSingle)
                {
                    lxStack.Push(current);
                    current = Next();
                }
            } 

            // A token reported as IsExtendedOperator where an operand should begin makes the
            // formula invalid.
            if (current.IsExtendedOperator)
            {
                throw new InvalidFormulaException(new string(formulaChars));//无效的公式
            }

            //处理()
            if (current.Kind == TokenKind.LeftParenthesis)
            {
                myRes = CreateParenNode();
            }
            //处理数组
            else if (current.Kind == TokenKind.LeftBrace)
            {
                myRes = CreateArrayNode();
            }
            //处理'xxx.xlsx'!A1
            else if(current.Kind==TokenKind.WorkbookIndex)
            {
                myRes = CreateWorkbookIndexNode(current);
            }
            //处理('[xxx.xlsx]D1
            else if (current.Kind == TokenKind.WorkbookIndexOrTableColumn)
            {
                myRes = CreateWorkbookOrTableNode(current);
            }
            //处理Name(ARGUMENTLIST）
            else if (current.Kind == TokenKind.Name && current.Subtype == 1)
            {
                myRes = CreateFunctionNode();
            }
            //处理常量、引用数据以及表
            else
            {
                myRes = TerminalValueNode(current);
                // When the primary is a number and the prefix nearest to it has subtype 2, the
                // value is negated in place and that prefix is popped, so no operator node is made
                // for it.
                if (myRes is NumberNode && lxStack != null && lxStack.Count > 0 && lxStack.Peek().Subtype == 2)
                {
                    ((NumberNode)myRes).Value = -((NumberNode)myRes).Value;
                    lxStack.Pop();
                }
            }

            //特殊处理 （-1， -A1）
            if (lxStack != null)
            {
                // The remaining prefixes wrap the operand from the nearest one outward. Each
                // becomes an OperatorNode with EmptyNode as left child and the operand as right
                // child. For two prefixes p1 p2 before A1, p2 wraps A1 first and p1 wraps that, so
                // the nodes nest in written order.
                while (lxStack.Count>0)
                {
                    current = lxStack.Pop();
                    OperatorNode operatorNode = new OperatorNode(GetOperatorKind(current));
                    SetRange(operatorNode, current);
                    operatorNode.Children.Add((SyntaxNode)EmptyNode.Instance);
                    operatorNode.Children.Add((SyntaxNode)myRes);
                    myRes = operatorNode;
                }
            }

            current = CurrentLx;
            // Each postfix dynamic-range token wraps the operand in a single-child operator node,
            // so several in a row nest.
            while (current.IsDynamicRange)
            {
                OperatorNode operatorNode = new OperatorNode(GetOperatorKind(current));
                SetRange(operatorNode, current);
                operatorNode.Children.Add((SyntaxNode)myRes); 
                myRes = operatorNode;
                current = Next();
            }

            return myRes;
        }
        
        // OperatorKind
        private static OperatorKind GetOperatorKind(FormulaToken token)
        {
            // Token subtypes are used directly as OperatorKind values. Subtype 0 carries no
            // operator, so only the Single and DynamicRange kinds may have it, mapping to
            // OperatorKind.Single and OperatorKind.Spill; any other token with subtype 0 is
            // rejected.
            OperatorKind @enum;

            int subType = token.Subtype;
            if (subType == 0)
            {
                if (token.Kind == TokenKind.Single)
                {
                    @enum = OperatorKind.Single;
                }
                else if (token.Kind == TokenKind.DynamicRange)
                {
                    @enum = OperatorKind.Spill;
                }
                else
                {
                    throw new InvalidFormulaException("Formula is invalid!");
                }
            }
            else
            {
                @enum = (OperatorKind)(byte)subType;
            }
            return @enum;
        }

        /// <summary>
        /// 处理 'xxx.xlsx'!A1
        /// </summary>
        private SyntaxNode CreateWorkbookIndexNode(FormulaToken lexVar)
        {
            // Handles the token after a workbook-index prefix; the index travels in the prefix
            // token's Row field. A following reference or name receives that workbook and gets its
            // start moved back to the prefix. A following function call keeps its own node and
            // only gets its start moved back. Any other token after the prefix is invalid.
            FormulaToken current = Next();
            if (current.Kind == TokenKind.Name && current.Subtype == 1)
            {
                FunctionNode funNode = (FunctionNode)CreateFunctionNode();
                funNode.StartIndex = lexVar.Start;
                return funNode;
            }
            if (current.IsReference)
            {
                ReferenceNode referenceNode = CreateReferenceNode(current);
                referenceNode.Reference.Workbook = WorkbookReference.FromIndex(lexVar.Row);
                referenceNode.StartIndex = lexVar.Start;
                return referenceNode;
            }
            if (current.IsName)
            {
                NameNode nameNode = (NameNode)TerminalValueNodeOfName(current);
                nameNode.Workbook = WorkbookReference.FromIndex(lexVar.Row);
                nameNode.StartIndex = lexVar.Start;
                return nameNode;
            }

            throw new InvalidFormulaException(new string(formulaChars));
        }

        /// <summary>
        /// ('[xxx.xlsx]D1:D3的TableName或者坐标
        /// </summary>
        private SyntaxNode CreateWorkbookOrTableNode(FormulaToken lexVar)
        {
            // The prefix may introduce the workbook for a following reference or name, or stand
            // alone as a table column. A reference or name after it must carry a worksheet name or
            // the formula is rejected; otherwise the workbook index from the prefix's Row is
            // attached and the start moved back to the prefix. In the table-column case the prefix
            // text, unescaped by TableItem_str, becomes a TableItemNode, and the token already
            // read by Next is left for the caller.
            FormulaToken current = Next();
            SyntaxNode tmp = null;
            if (current.IsReference)
            {
                tmp = CreateReferenceNode(current);
            }
            else if (current.IsName )
            {
                tmp = TerminalValueNodeOfName(current);
            }
            else //Column：C1
            {
                string tableName = TableItem_str(lexVar);
                tmp = new TableItemNode(null, TableItemType.None, tableName);
                SetRange(tmp, lexVar);
            }

            if (tmp is ReferenceNode)
            {
                var referenceNode = tmp as ReferenceNode;
                if (string.IsNullOrEmpty((tmp as ReferenceNode).Reference.WorksheetName))
                {
                    throw new InvalidFormulaException(new string(formulaChars));//公式异常
                }
                referenceNode.Reference.Workbook = WorkbookReference.FromIndex(lexVar.Row);
                referenceNode.StartIndex = lexVar.Start;
                return referenceNode;
            }
            if (tmp is NameNode)
            {
                var nameNode = tmp as NameNode;
                if (string.IsNullOrEmpty((tmp as NameNode).WorksheetName))
                {
                    throw new InvalidFormulaException(new string(formulaChars));
                }
                nameNode.Workbook = WorkbookReference.FromIndex(lexVar.Row);
                nameNode.StartIndex = lexVar.Start;
                return nameNode;
            }
            return tmp;
        }

        /// <summary>
        /// Reports whether text is exactly one reference token, trying A1 notation first and then
        /// R1C1. It uses a fresh Tokenizer and default contexts, so no parser field is touched.
        /// IsValidName relies on this to refuse names that would read as a lone cell reference.
        /// </summary>
        public static bool IsReference(string text)
        {
            Tokenizer lexer = new Tokenizer();
            ParseContext __parseContextA1 = new ParseContext();
            if (IsSingleReference(text, lexer, __parseContextA1))
            {
                return true;
            }

            ParseContext __parseContextR1C1 = new ParseContext() { IsR1C1 = true };
            if (IsSingleReference(text, lexer, __parseContextR1C1))
            {
                return true;
            }

            return false;
        }

        private static bool IsSingleReference(string text, Tokenizer lexer, ParseContext context)
        {
            // A tokenizer failure, more than one token, or a single non-reference token all count
            // as not a reference, so text with anything after the reference fails.
            IList<FormulaToken> lexemes = lexer.Tokenize(text.ToCharArray(), context);
            if (lexemes == null)
            {
                return false;
            }

            if (lexemes.Count != 1)
            {
                return false;
            }

            if (lexemes[0].IsReference)
            {
                return true;
            }
            return false;
        }

        //终结（Op）值
        private TerminalNode TerminalValueNode(FormulaToken token)
        {
            // Chooses the node for a primary that is not a parenthesis, array, workbook prefix or
            // function call: references, names, table items, a bare left bracket, or else
            // constants.
            if (token.IsReference)
            {
                return CreateReferenceNode(token);
            }
            if (token.IsName)
            {
                return TerminalValueNodeOfName(token);
            }
            if (token.Kind == TokenKind.TableItem)
            {
                // A table-item token followed by a reference or name is read as a bracketed
                // workbook name for that operand, and its unescaped text becomes
                // WorkbookReference.FromName on the resulting node. Without such a follower, the
                // token is an ordinary table item.
                FormulaToken next = NextLx(1);
                if (next.IsReference || next.IsName)
                {
                    var workbookName = TableItem_str(token);
                    next = Next();
                    var node = TerminalValueNode(next);
                    //工作簿
                    if(node is ReferenceNode)
                    {
                        var referenceNode = (ReferenceNode)node;
                        referenceNode.Reference.Workbook =WorkbookReference.FromName(workbookName);
                        return referenceNode;
                    }
                    if (node is NameNode)
                    {
                        var nameNode = (NameNode)node;
                        nameNode.Workbook = WorkbookReference.FromName(workbookName);
                        return nameNode;
                    }
                    throw new InvalidFormulaException(new string(formulaChars));
                }

                return CreateTableItemNode(token);
            }
            else if(token.Kind==TokenKind.LeftBracket)
            {
                return CreateTableItemNode(token);
            }
            return CreateConstNode(token);
        }
        
        // 引用（坐标字符串）、表的字符串
        private string TerminalValue_str(FormulaToken formulaToken, bool trimLast)
        {
            // Returns the text of a name-like token, removing enclosing single quotes and
            // collapsing each doubled quote inside; trimLast also drops the token's last
            // character. For the token text 'It''s'! with trimLast, the loop visits indices 1 to 5
            // and skips the second quote at index 4, giving It's. The unquoted Sheet1! with
            // trimLast gives Sheet1.
            string res = null;

            int lenToRemove = trimLast ? 1 : 0;

            // 带有'的话去除前后的'
            if (formulaChars[formulaToken.Start] == '\'')
            {
                List<char> builder = new List<char>();
                for (int i = formulaToken.Start + 1; i < formulaToken.Start + formulaToken.Length - 1 - lenToRemove; i++)
                {
                    builder.Add(formulaChars[i]);
                    // '' -> '
                    if (formulaChars[i] == '\'' && formulaChars[i + 1] == '\'')
                    {
                        i++;
                    }
                }
                res = new string(builder.ToArray());
            }
            else
            {
                res = new string(formulaChars, formulaToken.Start, formulaToken.Length - lenToRemove);
            }
            return res;
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="text">[Workbook]sheetName </param>
        private bool TryParseSheetName(string text, out int workbookIndex, out string sheetName, out string lastSheetName,
            out string path, out string workbookName, out bool isUri)
        {
            // Splits a sheet prefix into a workbook part and first and last sheet names. An empty
            // text succeeds with index -1 and no workbook. A web address is tried first and gives
            // index 0 with isUri set. Otherwise bracketed content names the workbook: a
            // non-negative integer becomes the index directly, while other text becomes a workbook
            // name, or a path when the text has a directory, with the index set to
            // parseContext.FindIndex(path) + 1. The rest is split at colons.
            workbookIndex = -1;
            sheetName = null;
            lastSheetName = null;
            path = null;
            workbookName = null;
            isUri = false;

            if (string.IsNullOrEmpty(text))
            {
                sheetName = text;
                return true;
            }

            if(TryParseUriSheetName(text, out path, out workbookName, out sheetName, out lastSheetName))
            {
                workbookIndex = 0;
                isUri = true;
                return true;
            }

            // The directory part, if there is one, decides later whether bracketed content is a
            // path under that directory or a bare workbook name.
            string p = PathHelper.GetDirectory(text);
            string q0 = text;
            if (p != string.Empty)
            {
                q0 = PathHelper.GetFileName(text);
            }
            string q1 = q0;
            int ai = text.IndexOf('[');
            if (ai >= 0)
            {
                string ak = text.Substring(ai + 1);
                int jm = ak.IndexOf(']');
                // The closing bracket must follow at least one character, so an empty pair of
                // brackets is not treated as a workbook part.
                if (jm > 0)
                {
                    q0 = ak.Substring(0, jm);
                    // With no directory part, [2]Sheet1:Sheet3 gives workbookIndex 2, sheetName
                    // Sheet1 and lastSheetName Sheet3. [Book1.xlsx]Sheet1 fails the integer test,
                    // so Book1.xlsx becomes workbookName.
                    if (!int.TryParse(q0, out workbookIndex) || workbookIndex < 0)
                    {
                        if (p == string.Empty)
                        {
                            workbookName = q0;
                        }
                        else
                        {
                            // A null directory is replaced by the platform's directory separator,
                            // so Path.Combine yields a rooted path.
                            if (p == null)
                            {
                                p = new String(Path.DirectorySeparatorChar,1);
                            }
                            path = Path.Combine(p, q0);
                        }
                        workbookIndex = parseContext.FindIndex(path) + 1;
                    }

                    q1 = ak.Substring(jm + 1);
                }
            }
            else if (!string.IsNullOrEmpty(p))
            {
                // Without brackets, text with a directory is taken only as a workbook path, and
                // the method succeeds with no sheet name.
                path = Path.Combine(p, q0);
                workbookIndex = parseContext.FindIndex(path) + 1;


                return true;
            }

            // Sheet1:Sheet3 gives a first and last sheet. Sheet1: leaves an empty last part, which
            // becomes null. A:B:C has three parts and fails.
            string[] array = q1.Split(':');
            if (array.Length > 2)
            {
                return false;
            }

            sheetName = array[0];
            if (array.Length == 2)
            {
                lastSheetName = array[1];
                if (string.IsNullOrEmpty(lastSheetName))
                {
                    lastSheetName = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts only absolute URIs that are not file URIs, have a host, and whose
        /// WorkbookReference name contains a bracketed workbook name. If that name is
        /// [Book.xlsx]Sheet1:Sheet2, bookName is Book.xlsx, the remainder is unescaped to
        /// Sheet1:Sheet2 and split into sheetName and lastSheetName, and path becomes the
        /// reference's BaseUri, a slash and Book.xlsx.
        /// </summary>
        private bool TryParseUriSheetName(string text,out string path,out string workbookName,out string sheetName,out string lastSheetName)
        {
            path = null;
            workbookName = null;
            sheetName = null;
            lastSheetName = null;

            if(!Uri.TryCreate(text,UriKind.Absolute,out var result))
            {
                return false;
            }

            if(result.IsFile || string.IsNullOrEmpty(result.Host))
            {
                return false;
            }

            var workbook = WorkbookReference.FromUri(result);

            var fileName = workbook.Name;
            var left = fileName.IndexOf('[');
            if(left<0)
            {
                return false;
            }

            var right = fileName.IndexOf(']',left+1);
            if(right<=0)
            {
                return false;
            }

            // excel4.0/[工作簿.xlsx]Sheet1
            var bookName = fileName.Substring(left + 1, right - left - 1);
            var sheetText = fileName.Substring(right + 1);
            sheetText=Uri.UnescapeDataString(sheetText);

            workbookName = bookName;
            path = workbook.BaseUri+"/"+workbookName;

            // Only a colon after the first character splits the sheets; a leading colon stays part
            // of sheetName.
            int colonIndex = sheetText.IndexOf(':');
            if(colonIndex>0)
            {
                sheetName = sheetText.Substring(0, colonIndex);
                lastSheetName = sheetText.Substring(colonIndex + 1);
            }
            else
            {
                sheetName = sheetText;
            }

            return true;
        }

        /// <summary>
        /// Gives the unescaped text of a table item or column token. Surrounding brackets are
        /// dropped when the token starts with one; then quote-escaped #, [ and ] and doubled quotes
        /// become the plain character, and carriage returns are removed. The replacements run in
        /// the order shown, so doubled quotes collapse before quote-bracket pairs are matched. For
        /// [Qty'[kg']] the inner nine characters Qty'[kg'] become Qty[kg].
        /// </summary>
        private string TableItem_str(FormulaToken lx)
        {
            string res;
            if (formulaChars[lx.Start] == '[')
            {
                res = new string(formulaChars, lx.Start + 1, lx.Length - 2);
            }
            else
            {
                res = new string(formulaChars, lx.Start, lx.Length);
            }

            res = res.Replace("'#", "#");
            res = res.Replace("''", "'");
            res = res.Replace("\r", "");
            res = res.Replace("'[", "[");
            res = res.Replace("']", "]");

            return res;
        }
        
        /// <summary>
        /// Builds a TableItemNode from either a bracket group or a single item token and leaves
        /// position after what it used. A caller that has a table name sets TableName afterwards.
        /// In a bracket group, comma-separated items accumulate into ItemType and the column fields
        /// through AddTableItem. An empty group [] yields a node with no items.
        /// </summary>
        private TableItemNode CreateTableItemNode(FormulaToken formulaToken)
        {
            TableItemNode tmp = new TableItemNode(null, TableItemType.None, null);
            tmp.StartIndex = formulaToken.Start;

            // 无Table名称
            if (formulaToken.Kind == TokenKind.LeftBracket)
            {
                FormulaToken y3 = Next();
                if(y3.Kind==TokenKind.RightBracket)
                {
                    tmp.EndIndex = y3.End;
                    
                    Skip(1);
                    return tmp;
                }
                if(y3.Kind!=TokenKind.TableItem && y3.Kind!=TokenKind.WorkbookIndexOrTableColumn)
                {
                    throw new InvalidFormulaException(new string(formulaChars));
                }

                // A group that starts with the At item is handled separately below. Otherwise
                // every item goes through AddTableItem, which rejects At in any other place.
                if(y3.Subtype!=(int)TableItemKind.At)
                {
                    while(true)
                    {
                        AddTableItem(tmp, y3);
                        y3 = CurrentLx;
                        if(y3.Kind==TokenKind.RightBracket)
                        {
                            if((tmp.ItemType & (TableItemType)TableItemKind.At) == (TableItemType)TableItemKind.At)
                            {
                                throw new InvalidFormulaException(new string(formulaChars));
                            }

                            // On the closing bracket the combined flags are checked: ThisRow may
                            // not be combined with any bit of All.
                            if((tmp.ItemType & TableItemType.ThisRow) == TableItemType.ThisRow && (tmp.ItemType& TableItemType.All) !=0)
                            { 
                                throw new InvalidFormulaException(new string(formulaChars));
                            }

                            tmp.EndIndex = y3.End;
                            Skip(1);
                            return tmp;
                        }
                        if(y3.Kind!=TokenKind.Comma)
                        {
                            throw new InvalidFormulaException(new string(formulaChars));
                        }

                        y3 = Next();
                    }
                }

                // The At form means the current row. It may close at once or be followed by
                // exactly one column item before the closing bracket, and nothing else.
                tmp.ItemType = TableItemType.ThisRow;
                y3 = Next();
                if(y3.Kind==TokenKind.RightBracket)
                {
                    tmp.EndIndex = y3.End;
                    Skip(1);
                    return tmp;
                }
                if((y3.Kind!=TokenKind.TableItem && y3.Kind!=TokenKind.WorkbookIndexOrTableColumn) || y3.Subtype!=(int)TableItemKind.Column)
                {
                    throw new InvalidFormulaException(new string(formulaChars));
                }
                AddTableItem(tmp, y3);
                y3 = CurrentLx;
                if(y3.Kind!=TokenKind.RightBracket)
                {
                    throw new InvalidFormulaException(new string(formulaChars)); 
                }

                tmp.EndIndex = y3.End;
                Skip(1);
                return tmp;
            }
            
            // A lone item token: a Column item keeps its unescaped name, null when empty, and gets
            // kind None, while any other kind is stored as the item type with no column.
            if(formulaToken.Kind==TokenKind.TableItem || formulaToken.Kind== TokenKind.WorkbookIndexOrTableColumn)
            {
                TableItemKind Y3 = (TableItemKind)formulaToken.Subtype;
                string z3 = null;
                if (Y3 == TableItemKind.Column)
                {
                    z3 = TableItem_str(formulaToken);
                    if (string.IsNullOrEmpty(z3))
                    {
                        z3 = null;
                    }
                    Y3 = TableItemKind.None;
                }

                tmp = new TableItemNode(null, (TableItemType)Y3, z3);
                SetRange(tmp, formulaToken);
                Skip(1);

                return tmp;
            }
            throw new InvalidFormulaException(new string(formulaChars));
        }

        /// <summary>
        /// Adds one item from a bracket group to node and leaves position on the token after it.
        /// The At kind is never allowed here, and an item sharing a bit with the flags collected so
        /// far is a duplicate and fails. Special items are OR-ed into ItemType. Column items fill
        /// ColumnFrom, and after a colon also ColumnTo; only one column or column range is allowed
        /// per group.
        /// </summary>
        private void AddTableItem(TableItemNode node, FormulaToken formulaToken)
        {
            TableItemKind Y3 = (TableItemKind)formulaToken.Subtype;
            if (Y3 == TableItemKind.At)
            {
                throw new InvalidFormulaException(new string(formulaChars));
            }

            if(((int)node.ItemType & (int)Y3) != 0)
            {
                throw new InvalidFormulaException(new string(formulaChars));
            }
            node.EndIndex = formulaToken.End;
            if (Y3 != TableItemKind.Column)
            {
                node.ItemType = (TableItemType)((int)node.ItemType | (int)Y3);
                // Reaching exactly All by combining other items is rejected, so All must be
                // written as itself.
                if (node.ItemType == TableItemType.All && Y3 != TableItemKind.All)
                {
                    throw new InvalidFormulaException(new string(formulaChars));
                }
                
                Skip(1);
                return;
            }

            if (node.ColumnFrom != null)
            {
                throw new InvalidFormulaException(new string(formulaChars));
            }

            string text = TableItem_str(formulaToken);
            string item = null;
            int ai = formulaToken.End;
            // A column may be followed by a colon and a second column item, giving a column range;
            // otherwise ColumnTo stays null.
            FormulaToken jm = Next();
            if(jm.Kind==TokenKind.Range)
            {
                jm = Next();
                if(jm.Kind!=TokenKind.TableItem && jm.Kind!=TokenKind.WorkbookIndexOrTableColumn || jm.Subtype!=(int)TableItemKind.Column)
                {
                    throw new InvalidFormulaException(new string(formulaChars));
                }

                item = TableItem_str(jm);
                Skip(1);
            }

            node.ColumnFrom = text;
            node.ColumnTo = item;
            // In both cases EndIndex is the end of the first column token.
            node.EndIndex = ai;
        }
        
        // 终结常数值
        private TerminalNode CreateConstNode(FormulaToken formulaToken)
        {
            //数值
            if (formulaToken.Kind == TokenKind.Number)
            {
                // Turns a constant token into its node, consuming exactly that token; a token of
                // any other kind is invalid.
                Skip(1);
                NumberNode myRes = new NumberNode(double.Parse(new string(formulaChars, formulaToken.Start, formulaToken.Length), parseContext.Syntax));
                SetRange(myRes, formulaToken);
                return myRes;
            }
            else if(formulaToken.Kind==TokenKind.Text)
            {
                Skip(1);

                // The surrounding quotes are dropped and each doubled quote inside becomes one, so
                // the token "a""b" yields a"b.
                string text = new string(formulaChars, formulaToken.Start + 1, formulaToken.Length - 2);
                text = text.Replace("\"\"", "\"");
                TextNode myRes = new TextNode(text);
                SetRange(myRes, formulaToken);
                return myRes;
            }
            else if(formulaToken.Kind==TokenKind.Logical)
            {
                Skip(1);
                LogicalNode myRes = new LogicalNode(formulaToken.Subtype != 0);
                SetRange(myRes, formulaToken);
                return myRes;
            }
            else if(formulaToken.Kind==TokenKind.Error)
            {
                Skip(1);
                TerminalNode myRes;
                // An error whose subtype equals CalcError.Ref becomes a ReferenceNode with only
                // the Error flag set; every other error becomes an ErrorNode.
                if(formulaToken.Subtype==(int)CalcError.Ref)
                {
                    myRes = new ReferenceNode(new Reference() { Flags = ReferenceFlags.Error });
                }
                else
                {
                    myRes = new ErrorNode((CalcError)formulaToken.Subtype);
                }

                SetRange(myRes, formulaToken);
                return myRes;
            }
            throw new InvalidFormulaException(new string(formulaChars));
        }
        
        /// <summary>
        /// Copies a token's start and end offsets into a node so that the node maps back to its
        /// source text.
        /// </summary>
        private void SetRange(SyntaxNode node, FormulaToken token)
        {
            node.StartIndex = token.Start;
            node.EndIndex = token.End;
        }

        // Name类型的值
        // [Workbook]sheetNameStart:sheetNameEnd!XXX | 'Workbook'!XXX | definedName
        private TerminalNode TerminalValueNodeOfName(FormulaToken formulaToken)
        {
            // Handles name tokens in three forms. A sheet-prefix token (IsNameSubtypeTwo) is split
            // by TryParseSheetName and must be followed by a reference, a name or a reference
            // error; that follower receives the sheet names and, when the index is not negative, a
            // workbook. Any other name token may be a table name before a bracket, the first sheet
            // of a Sheet1:Sheet2 prefix, or a defined name.
            if(formulaToken.IsNameSubtypeTwo)
            {
                var sheetName = TerminalValue_str(formulaToken, true);
                if (!TryParseSheetName(sheetName, out int intNum, out sheetName, out string lastSheetName, out string path, out string workbookName, out bool isUri))
                {
                    throw new InvalidFormulaException(new string(formulaChars));
                }

                // Next moves onto the token after the prefix. CreateReferenceNode consumes a
                // reference itself, while the name and error branches skip their single token
                // explicitly.
                FormulaToken next = Next();
                if (next.Kind == TokenKind.Reference)
                {
                    ReferenceNode myRes = CreateReferenceNode(next);
                    myRes.Reference.WorksheetName = sheetName;
                    myRes.Reference.LastWorksheetName = lastSheetName;
                    myRes.StartIndex = formulaToken.Start;
                    // An empty prefix text leaves the index at -1, so no workbook is attached.
                    if (intNum >= 0)
                    {
                        myRes.Reference.Workbook = CreateWorkbookReference(intNum, path, workbookName, isUri);
                    }

                    return myRes;
                }
                if (next.Kind == TokenKind.Name)
                {
                    string text2 = new string(formulaChars, next.Start, next.Length);
                    // Names are checked with ValidateName, which throws ArgumentException rather
                    // than InvalidFormulaException.
                    ValidateName(text2, parseContext.DotAsOperator);
                    NameNode myRes = new NameNode(text2, sheetName, lastSheetName);
                    myRes.StartIndex = formulaToken.Start;
                    myRes.EndIndex = next.End;
                    if (intNum >= 0)
                    {
                        myRes.Workbook = CreateWorkbookReference(intNum, path, workbookName, isUri);
                    }

                    Skip(1);
                    return myRes;
                }
                if (next.Kind == TokenKind.Error)
                {
                    if (next.Subtype == (int)CalcError.Ref)
                    {
                        ReferenceNode myRes = new ReferenceNode(new Reference() { Flags = ReferenceFlags.Error });
                        myRes.StartIndex = formulaToken.Start;
                        myRes.EndIndex = next.End;
                        myRes.Reference.WorksheetName = sheetName;
                        myRes.Reference.LastWorksheetName = lastSheetName;
                        if (intNum >= 0)
                        {
                            myRes.Reference.Workbook = CreateWorkbookReference(intNum, path, workbookName, isUri);
                        }

                        Skip(1);
                        return myRes;
                    }
                    else
                    {
                        //Sheet1!REF!
                        throw new InvalidFormulaException(new string(formulaChars));
                    }
                }
                else
                {
                    throw new InvalidFormulaException(new string(formulaChars));
                }
            }

            string relSheetName = TerminalValue_str(formulaToken, false);
            // Next already moves past the name token, so position sits on the follower. The table
            // and sheet-range branches consume further tokens themselves.
            FormulaToken dalName = Next();

            // A follower separated by a gap cannot belong to this name. The raw token text, quotes
            // included, is returned as a plain defined name, so a bracket after a gap does not
            // turn it into a table name.
            if (dalName.Start != formulaToken.End)
            {
                string nameStr = new string(formulaChars, formulaToken.Start, formulaToken.Length);
                ValidateName(nameStr,parseContext.DotAsOperator);
                return new NameNode(nameStr)
                {
                    StartIndex = formulaToken.Start,
                    EndIndex = formulaToken.End
                };
            }

            // An adjacent bracket or table item makes the name a table name: Table1[Column] gives
            // a table item node whose TableName is the unquoted name.
            if (dalName.Kind == TokenKind.TableItem || dalName.Kind == TokenKind.WorkbookIndexOrTableColumn || dalName.Kind==TokenKind.LeftBracket)
            {
                TableItemNode myRes = CreateTableItemNode(dalName);
                myRes.TableName = relSheetName;
                return myRes;
            }
            //Name! ~sheet引用
            string relSheetName2 = TerminalValue_str(formulaToken, false);
            // A colon followed by a sheet-prefix token forms a sheet range such as
            // Sheet1:Sheet3!A1. This name becomes the first sheet, the prefix text without its
            // last character becomes the last sheet, and the following reference or name receives
            // both. No workbook is attached on this path.
            if (dalName.Kind == TokenKind.Range && NextLx(1).IsNameSubtypeTwo)
            {
                //表达式.Sheet1:Sheet2!REF!
                if (NextLx(2).IsReference)
                {
                    dalName = Next();
                    string text3 = TerminalValue_str(dalName, true);//[Sheet2]
                    dalName = Next();
                    ReferenceNode myRes = CreateReferenceNode(dalName);
                    myRes.Reference.WorksheetName = relSheetName2;
                    myRes.Reference.LastWorksheetName = text3;
                    myRes.StartIndex = formulaToken.Start;
                    return myRes;
                }
                //Sheet1:Sheet2!REF_NAME【全局、局部】!
                else if (NextLx(2).IsName)
                {
                    dalName = Next();
                    string text3 = TerminalValue_str(dalName, true);//[Sheet2]
                    dalName = Next();
                    string text2 = new string(formulaChars, dalName.Start, dalName.Length);
                    ValidateName(text2, parseContext.DotAsOperator);
                    NameNode myRes = new NameNode(text2, relSheetName2, text3);
                    myRes.StartIndex = formulaToken.Start;
                    myRes.EndIndex = dalName.End;
                    Skip(1);
                    return myRes;
                }

                throw new InvalidFormulaException(new string(formulaChars));
            }
            else
            {
                // Otherwise the token is a defined name on its own; tokens of the
                // IsNameSubtypeThree kind are not accepted as names.
                if (formulaToken.IsNameSubtypeThree)
                {
                    //无效的名称
                    throw new InvalidFormulaException(new string(formulaChars));
                }

                //名称
                string nameStr = TerminalValue_str(formulaToken, false);
                ValidateName(nameStr, parseContext.DotAsOperator);
                NameNode myRes = new NameNode(nameStr);
                SetRange(myRes, formulaToken);
                return myRes;
            }
        }

        /// <summary>
        /// Picks the most specific workbook form. A path wins, read as a URI or a file path
        /// depending on isUri; next comes a workbook name, then the numeric index.
        /// </summary>
        private static WorkbookReference CreateWorkbookReference(int workbookIndex, string path, string workbookName, bool isUri)
        {
            if (path != null)
            {
                return isUri ? WorkbookReference.FromUri(path) : WorkbookReference.FromFilePath(path);
            }
            else if (workbookName != null)
            {
                return WorkbookReference.FromName(workbookName);
            }
            else
            {
                return WorkbookReference.FromIndex(workbookIndex);
            }
        }

        /// <summary>
        /// 创建引用
        /// </summary>
        private ReferenceNode CreateReferenceNode(FormulaToken token)
        {
            // Converts a reference token into a ReferenceNode, with the token subtype used
            // directly as ReferenceFlags. A token already flagged as a range stores its first and
            // last row (when the Row flag is set) or its first and last column in the token's Row
            // and Column fields. A single cell followed by a colon and another single cell is
            // merged into one range node spanning both tokens, so A1:B2 becomes one reference
            // rather than a Range operator.
            Reference reference = new Reference()
            {
                Flags = (ReferenceFlags)token.Subtype
            };
            //行和列
            if (reference.IsRange)
            {
                if ((reference.Flags & ReferenceFlags.Row) == ReferenceFlags.Row)
                {
                    reference.Row = token.Row;
                    reference.LastRow = token.Column;
                }
                else
                {
                    reference.Column = token.Row;
                    reference.LastColumn = token.Column;
                }

                Skip();
            }
            else
            {
                reference.Row = token.Row;
                reference.Column = token.Column;
                FormulaToken next = Next();
                if (next.Kind == TokenKind.Range)
                {
                    next = NextLx(1);
                    ReferenceFlags flag = (ReferenceFlags)next.Subtype;
                    // The second cell is merged only if it is a reference that is not itself a
                    // range. Otherwise position stays on the colon, and Expression builds a Range
                    // operator from it. The second cell's relative flags become LastRowIsRelative
                    // and LastColumnIsRelative.
                    if (next.IsReference && (flag & ReferenceFlags.Range) != ReferenceFlags.Range)
                    {
                        reference.Flags |= ReferenceFlags.Range;
                        if ((flag & ReferenceFlags.RowIsRelative) == ReferenceFlags.RowIsRelative)
                        {
                            reference.Flags |= ReferenceFlags.LastRowIsRelative;
                        }

                        if ((flag & ReferenceFlags.ColumnIsRelative) == ReferenceFlags.ColumnIsRelative)
                        {
                            reference.Flags |= ReferenceFlags.LastColumnIsRelative;
                        }
                        reference.LastRow = next.Row;
                        reference.LastColumn = next.Column;
                        // Skips the colon and the second cell, leaving position after the range.
                        Skip(2);
                        // When parseContext.IsUnionAllowed is set, the reference is rebased on the
                        // context's BaseRow and BaseColumn, both here and on the single-cell path
                        // below.
                        if (parseContext.IsUnionAllowed)
                        {
                            reference.Rebase(parseContext.BaseRow, parseContext.BaseColumn);
                        }

                        ReferenceNode myRes = new ReferenceNode(reference);
                        myRes.StartIndex = token.Start;
                        myRes.EndIndex = next.End;
                        return myRes;
                    }
                }
            }

            if (parseContext.IsUnionAllowed)
            {
                reference.Rebase(parseContext.BaseRow, parseContext.BaseColumn);
            }
            ReferenceNode referenceNode = new ReferenceNode(reference);
            SetRange(referenceNode, token);
            return referenceNode;
        }

        /// <summary>
        /// Upper-case function names, including dotted ones and two with a lower-case _xlws.
        /// prefix. The HashSet uses the default string comparer, so lookups are case-sensitive and
        /// must match these spellings exactly.
        /// </summary>
        internal static readonly HashSet<string> KnownFunctionNames = new HashSet<string>
        {
            "AGGREGATE",
            "ACOT",
            "ACOTH",
            "ARABIC",
            "BASE",
            "BETA.DIST",
            "BETA.INV",
            "BINOM.DIST",
            "BINOM.DIST.RANGE",
            "BINOM.INV",
            "BITAND",
            "BITLSHIFT",
            "BITOR",
            "BITRSHIFT",
            "BITXOR",
            "CONCAT",
            "CEILING.MATH",
            "CEILING.PRECISE",
            "CHISQ.DIST",
            "CHISQ.DIST.RT",
            "CHISQ.INV",
            "CHISQ.INV.RT",
            "CHISQ.TEST",
            "COMBINA",
            "CONFIDENCE.NORM",
            "CONFIDENCE.T",
            "COT",
            "COTH",
            "COVARIANCE.P",
            "COVARIANCE.S",
            "CSC",
            "CSCH",
            "DAYS",
            "DECIMAL",
            "ERF.PRECISE",
            "ERFC.PRECISE",
            "EXPON.DIST",
            "F.DIST",
            "F.DIST.RT",
            "F.INV",
            "F.INV.RT",
            "F.TEST",
            "FILTERXML",
            "FLOOR.MATH",
            "FLOOR.PRECISE",
            "FORECAST.ETS",
            "FORECAST.ETS.CONFINT",
            "FORECAST.ETS.SEASONALITY",
            "FORECAST.ETS.STAT",
            "FORECAST.LINEAR",
            "FORMULATEXT",
            "GAMMA",
            "GAMMA.DIST",
            "GAMMA.INV",
            "GAMMALN.PRECISE",
            "GAUSS",
            "HYPGEOM.DIST",
            "IFNA",
            "IMCOSH",
            "IMCOT",
            "IMCSC",
            "IMCSCH",
            "IMSEC",
            "IMSECH",
            "IMSINH",
            "IMTAN",
            "ISFORMULA",
            "ISOWEEKNUM",
            "LOGNORM.DIST",
            "LOGNORM.INV",
            "MODE.MULT",
            "MODE.SNGL",
            "MUNIT",
            "NEGBINOM.DIST",
            "NORM.DIST",
            "NORM.INV",
            "NORM.S.DIST",
            "NORM.S.INV",
            "NUMBERVALUE",
            "PDURATION",
            "PERCENTILE.EXC",
            "PERCENTILE.INC",
            "PERCENTRANK.EXC",
            "PERCENTRANK.INC",
            "PERMUTATIONA",
            "PHI",
            "POISSON.DIST",
            "QUARTILE.EXC",
            "QUARTILE.INC",
            "QUERYSTRING",
            "RANK.AVG",
            "RANK.EQ",
            "RRI",
            "SEC",
            "SECH",
            "SHEET",
            "SHEETS",
            "SKEW.P",
            "STDEV.P",
            "STDEV.S",
            "T.DIST",
            "T.DIST.2T",
            "T.DIST.RT",
            "T.INV",
            "T.INV.2T",
            "T.TEST",
            "UNICHAR",
            "UNICODE",
            "VAR.P",
            "VAR.S",
            "WEBSERVICE",
            "WEIBULL.DIST",
            "XOR",
            "Z.TEST",
            "IFS",
            "SWITCH",
            "MAXIFS",
            "MINIFS",
            "TEXTJOIN",
            "_xlws.FILTER",
            "_xlws.SORT",
            "SORTBY",
            "UNIQUE",
            "SEQUENCE",
            "RANDARRAY",
            "SINGLE",
            "ANCHORARRAY",
            "XLOOKUP",
            "XMATCH",
            "ENCODEURL",
            "LET",
            "TEXTBEFORE",
            "TEXTAFTER",
            "TEXTSPLIT",
            "HSTACK",
            "VSTACK",
            "TOROW",
            "TOCOL",
            "TAKE",
            "DROP",
            "CHOOSEROWS",
            "CHOOSECOLS",
            "EXPAND",
            "WRAPROWS",
            "WRAPCOLS",
            "ARRAYTOTEXT",
            "VALUETOTEXT"
        };
        /// <summary>
        /// Sentinel returned when reading past the last token, so that lookahead never indexes
        /// outside the array.
        /// </summary>
        private readonly FormulaToken eofToken = new FormulaToken(TokenKind.Eof, 0, 0, 0);
        /// <summary>
        /// One tokenizer is reused by every Parse and StripIgnoredChars call on this instance.
        /// </summary>
        private readonly Tokenizer tokenizer = new Tokenizer();
        // 非法的名称字符
        private static readonly HashSet<char> InvalidNameChars = new HashSet<char>("+-*/%^&=><:,;#!$@|`~()[]{}'\"\r\n\t".ToCharArray());
        /// <summary>
        /// Per-parse state: Parse sets formulaChars, parseContext, tokens and position, and every
        /// helper reads them during that call, so one instance handles one parse at a time.
        /// </summary>
        private char[] formulaChars;
        private ParseContext parseContext;
        private FormulaToken[] tokens;
        /// <summary>
        /// Index of the current token. It may run past the end, where CurrentLx, Next and NextLx
        /// return the Eof sentinel.
        /// </summary>
        private short position;
        private FormulaToken CurrentLx => (int)position < tokens.Length ? tokens[(int)position] : this.eofToken;
        // 获取下一个Lex
        private FormulaToken Next()
        {
            // Advances first and then returns the new current token, so the token being left must
            // already have been used.
            this.position++;
            return (int)this.position < this.tokens.Length ? this.tokens[(int)this.position] : this.eofToken;
        }

        /// <summary>
        /// Moves without reading; the default of one consumes the current token.
        /// </summary>
        private void Skip(short count = 1)
        {
            position += count;
        }
        //后几个
        private FormulaToken NextLx(int index)
        {
            // Peeks relative to position without moving it: NextLx(-1) is the previous token, used
            // for gap detection, and NextLx(1) is the one after the current token. Indices outside
            // the array give the Eof sentinel.
            int totLexLocaltion = tokens.Length;
            int lexLocaltion = position + index;
            return lexLocaltion >= 0 && lexLocaltion < totLexLocaltion ? tokens[lexLocaltion] : eofToken;
        }

        /// <summary>
        /// Rejects an invalid name with an ArgumentException carrying a localized message, not the
        /// InvalidFormulaException used for other syntax errors.
        /// </summary>
        private void ValidateName(string name, bool allowDot)
        {
            if (!IsValidName(name, allowDot))
            {
                throw new ArgumentException(LocalizedMessages.ExceptionNameSyntaxError, "name");
            }
        }

        /// <summary>
        /// A name must be non-empty, start with a letter or underscore, and contain none of the
        /// characters in InvalidNameChars. Unless dots are allowed, it also must not read as a
        /// single A1 or R1C1 reference, so a name equal to a cell address fails.
        /// </summary>
        private bool IsValidName(string name, bool allowDot)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            int index = 0;
            char ch = name[index];
            if (!char.IsLetter(ch) && ch != '_')
            {
                return false;
            }
            for (index = 1; index < name.Length; index++)
            {
                ch = name[index];
                // '.' 可能操作符
                if (InvalidNameChars.Contains(ch) && ch!='_' && ch!='.')
                {
                    return false;
                }
            }

            // When allowDot is set, which callers pass from parseContext.DotAsOperator, the
            // reference check is skipped.
            if (allowDot)
            {
                return true;
            }

            return !IsReference(name);
        }
    }
}
