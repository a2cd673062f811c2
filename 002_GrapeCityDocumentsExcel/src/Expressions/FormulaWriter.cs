/*
 * Turns a formula syntax tree back into formula text by visiting each node and appending its text
 * to a Writer built from the formula convention and the context's syntax. Functions, operators and
 * parentheses recurse into their children through AcceptCore, so text is produced in one
 * depth-first, left-to-right pass. The unparse context steers the output: Formatter decides the
 * _xlfn. prefix and the shape of table items, IsR1C1 picks how references are written, and Formula
 * is handed to table item formatting. Operator nodes are checked for operand count and empty
 * operands before any of their text is written.
 */
namespace GrapeCity.Documents.Excel.Expressions
{
    using System.Collections.Generic;
    using System.Globalization;
    using GrapeCity.Documents.Excel.Resources;
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// un parse
    /// </summary>
    internal class FormulaWriter : SyntaxNodeVisitor
    {
        /// <summary>
        /// Used only to report text nodes whose value is null.
        /// </summary>
        private static readonly ILogger _logger = AppLogger.CreateLogger<FormulaWriter>();

        /// <summary>
        /// Collects all output; in A1 mode references append straight into its StringBuilder.
        /// </summary>
        private readonly Writer m_writer;
        private readonly UnParseContext m_unParseContext;

        public FormulaWriter(FormulaWriter2 formulaConvention, UnParseContext unParseContext)
        {
            m_writer = new Writer(formulaConvention, unParseContext.Syntax);
            m_unParseContext = unParseContext;
        }

        /// <inheritdoc />
        public override void VisitArray(ArrayNode node)
        {
            // Braces always enclose the array; row and column separators inside come from
            // WriteObjectArray.
            m_writer.WriteString("{");

            var arrayElements = node.Elements;
            // The ArrayNode setter rejects null, so this guard normally passes.
            if(arrayElements != null)
            {
                this.m_writer.WriteObjectArray(arrayElements);
            }
            
            m_writer.WriteString("}");
        }

        /// <inheritdoc />
        public override void VisitEmpty(EmptyNode node)
        {
        }

        public override void VisitError(ErrorNode node)
        {
            CalcError errorType = node.Value;

            m_writer.WriteError(errorType);
        }

        public override void VisitFunction(FunctionNode node)
        {
            // When writing for file storage, a function whose name is in the parser's known-name
            // set gets the _xlfn. prefix, so a node named X is written as _xlfn.X(...); any other
            // formatter writes the bare name.
            if (m_unParseContext.Formatter == ReferenceFormatter.File
                && FormulaParser.KnownFunctionNames.Contains(node.Name))
            {
                m_writer.WriteString("_xlfn." + node.Name);
            }
            else
            {
                m_writer.WriteString(node.Name);
            }
            m_writer.WriteString("(");
            // Commas go only between arguments: children A1 and B1 give NAME(A1,B1), and a
            // function with no children gives NAME().
            bool isFirst = true;
            foreach (var item in node.Children)
            {
                if (!isFirst)
                    m_writer.WriteString(",");
                item.AcceptCore(this);
                isFirst = false;
            }
            m_writer.WriteString(")");
        }

        public override void VisitLogical(LogicalNode node)
        {
            this.m_writer.WriteLogical(node.Value);
        }

        public override void VisitName(NameNode node)
        {
            string workbookName = null;
            string builder = string.Empty;
            // The workbook's ToString text starts the prefix, and sheet names are appended
            // directly after it.
            if (node.Workbook != null)
            {
                builder = node.Workbook.ToString();
            }

            string nameNodeWorksheetName = node.WorksheetName;
            if (nameNodeWorksheetName == null)
            {
                nameNodeWorksheetName = workbookName;
            }
            // A sheet range is written as first:last, for example Sheet1:Sheet3.
            if (!string.IsNullOrEmpty(nameNodeWorksheetName))
            {
                if (node.LastWorksheetName != null)
                    builder = builder + nameNodeWorksheetName + ":" + node.LastWorksheetName;
                else
                    builder = builder + nameNodeWorksheetName;
            }

            if (!string.IsNullOrEmpty(builder))
            {
                // When either sheet name needs quotes according to Reference.IsRequiredQuote, or a
                // workbook is present, the whole prefix is wrapped in single quotes with embedded
                // quotes doubled, and "!" always follows.
                if (Reference.IsRequiredQuote(nameNodeWorksheetName) ||
                    Reference.IsRequiredQuote(node.LastWorksheetName) ||
                    node.Workbook != null)
                    builder = "'" + builder.Replace("'", "''") + "'";
                builder += "!";
            }
            else if (nameNodeWorksheetName == string.Empty)
            {
                builder = "!";
            }

            this.m_writer.WriteString(builder + node.Name);
        }

        public override void VisitNumber(NumberNode node)
        {
            this.m_writer.WriteDouble(node.Value);
        }

        public override void VisitOperator(OperatorNode node)
        {
            var operands = node.Children;
            // Check runs first, so a malformed operator throws before any of its text is written.
            Check(node.Kind, operands);
            if (operands.Count == 0)
                return;
            else if (operands.Count == 1)
            {
                // A single operand is written postfix: the operand's text followed by the
                // operator's text from WriteOperatorKind, as for Percentage or Spill.
                operands[0].AcceptCore(this);
                this.m_writer.WriteOperatorKind(node.Kind);
            }
            else
            {
                // Two operands are written infix with the operator between them.
                this.WriteInfixOperands(node.Kind, operands);
            }
        }

        /// <summary>
        /// Enforces arity per kind. Addition, Subtraction, Single and Dot need two operands and
        /// only the second must be non-empty; the comparison, arithmetic, text and reference kinds
        /// need two non-empty operands; Percentage and Spill need exactly one non-empty operand;
        /// any other kind throws. An empty first operand writes nothing, so Addition over
        /// (EmptyNode, 5) comes out as the operator followed by 5.
        /// </summary>
        private static void Check(OperatorKind kind, IList<SyntaxNode> nodes)
        {
            switch (kind)
            {
                case OperatorKind.Addition:
                case OperatorKind.Subtraction:
                case OperatorKind.Single:
                case OperatorKind.Dot:
                    if (nodes.Count != 2)
                        throw CreateException(kind, 2, nodes.Count);
                    CheckNode(nodes[1]);
                    break;
                case OperatorKind.Multiply:
                case OperatorKind.Division:
                case OperatorKind.Exponent:
                case OperatorKind.Concatenate:
                case OperatorKind.Range:
                case OperatorKind.Union:
                case OperatorKind.Intersection:
                case OperatorKind.Equality:
                case OperatorKind.Inequality:
                case OperatorKind.LessThan:
                case OperatorKind.LessThanOrEqual:
                case OperatorKind.GreaterThan:
                case OperatorKind.GreaterThanOrEqual:
                    if (nodes.Count != 2)
                        throw CreateException(kind, 2, nodes.Count);
                    CheckNode(nodes[0]);
                    CheckNode(nodes[1]);
                    break;
                case OperatorKind.Percentage:
                case OperatorKind.Spill:
                    if (nodes.Count != 1)
                        throw CreateException(kind, 1, nodes.Count);
                    CheckNode(nodes[0]);
                    break;
                default:
                    throw new System.InvalidOperationException("OperatorKind = " + kind.ToString());
            }
        }

        private static void CheckNode(SyntaxNode node)
        {
            // Compared by reference with the singleton; EmptyNode's constructor is private, so
            // every empty node is this instance.
            if (node == EmptyNode.Instance)
                throw new System.InvalidOperationException(LocalizedMessages.Expression_EmptyNodeAsArguments);
        }

        /// <summary>
        /// The message is filled with the kind's name, the expected operand count and the actual
        /// count.
        /// </summary>
        private static System.Exception CreateException(OperatorKind kind, int childrenCount, int realCount)
        {
            string message = LocalizedMessages.Expression_MismatchOperands;
            return new System.InvalidOperationException(
                string.Format(CultureInfo.InvariantCulture, message, kind.ToString(), childrenCount, realCount));
        }

        /// <summary>
        /// write
        /// </summary>
        /// <param name="operator"> </param>
        /// <param name="operands"></param>
        public void WriteInfixOperands(OperatorKind @operator, IList<SyntaxNode> operands)
        {
            // The operator goes only between operands, so A, B, C give A op B op C; VisitOperator
            // reaches this only with two operands after Check.
            for (int i = 0; i < operands.Count; i++)
            {
                if (i > 0)
                {
                    m_writer.WriteOperatorKind(@operator);
                }
                operands[i].AcceptCore(this);
            }
        }

        /// <inheritdoc />
        public override void VisitParenthesis(ParenthesisNode node)
        {
            m_writer.WriteString("(");
            var children = node.Children;
            // Children are comma-separated inside one pair of parentheses: one child gives (A1),
            // two give (A1,B1).
            for (int i = 0; i < children.Count; i++)
            {
                if (i > 0)
                    m_writer.WriteString(",");
                children[i].AcceptCore(this);
            }
            m_writer.WriteString(")");
        }

        public override void VisitReference(ReferenceNode node)
        {
            // In R1C1 mode the reference formats itself into a string first; in A1 mode it appends
            // directly into the writer's StringBuilder.
            if (m_unParseContext.IsR1C1)
                this.m_writer.WriteString(node.Reference.ToString(null, m_unParseContext));
            else
                node.Reference.ToString(this.m_writer.GetStringBuilder(), m_unParseContext);
        }

        /// <inheritdoc />
        public override void VisitTableItem(TableItemNode node)
        {
            // The context's Formula value is passed as Format's currentSheetName argument.
            string itemNodeString = Format(node, m_unParseContext.Formatter, m_unParseContext.Formula);
            m_writer.WriteString(itemNodeString);
        }

        /// <summary>
        /// serialize
        /// </summary>
        /// <param name="itemNode"> </param>
        /// <param name="formulaSourceType"> </param>
        /// <param name="currentSheetName"> </param>
        /// <returns></returns>
        private static string Format(TableItemNode itemNode, ReferenceFormatter formulaSourceType = ReferenceFormatter.General, string currentSheetName = null)
        {
            string columnNames = null;
            string itemsName = null;
            int itemTypeCount = 0;
            if (itemNode.ItemType != TableItemType.None)
            {
                // For example, column Price gives [@Price] because the name is all letters or
                // digits; column Unit Price contains a space, so it is bracketed and gives [@[Unit
                // Price]].
                if (formulaSourceType == ReferenceFormatter.General && itemNode.ItemType == TableItemType.ThisRow)
                {
                    columnNames = "@";
                    if (itemNode.ColumnFrom != null)
                    {
                        if (itemNode.ColumnTo != null)
                            columnNames = columnNames + SingleItemName(itemNode.ColumnFrom, true) + ":" + SingleItemName(itemNode.ColumnTo, true);
                        else
                            columnNames += SingleItemName(itemNode.ColumnFrom, false);
                    }
                    columnNames = "[" + columnNames + "]";
                }
                else if (itemNode.ItemType == TableItemType.All)
                {
                    // itemsName is still null here, and C# string concatenation treats null as
                    // empty, so the result is exactly [#All].
                    itemsName += "[#All]";
                    ++itemTypeCount;
                }
                else if (itemNode.ItemType == TableItemType.ThisRow)
                {
                    itemsName += "[#This Row]";
                    ++itemTypeCount;
                }
                else
                {
                    // These are flags that can combine: Headers plus Data gives [#Headers],[#Data]
                    // with itemTypeCount 2.
                    if ((itemNode.ItemType & TableItemType.Headers) == TableItemType.Headers)
                    {
                        itemsName = "[#Headers]";
                        ++itemTypeCount;
                    }
                    if ((itemNode.ItemType & TableItemType.Data) == TableItemType.Data)
                    {
                        if (itemsName != null)
                            itemsName += ",";
                        itemsName += "[#Data]";
                        ++itemTypeCount;
                    }
                    if ((itemNode.ItemType & TableItemType.Totals) == TableItemType.Totals)
                    {
                        if (itemsName != null)
                            itemsName += ",";
                        itemsName += "[#Totals]";
                        ++itemTypeCount;
                    }
                }
            }
            // columnNames is still null unless the General This Row branch above ran.
            if (columnNames == null)
            {
                if (itemNode.ColumnFrom != null)
                {
                    if (itemNode.ColumnTo != null)
                    {
                        // A column range always counts as 2, for example [A]:[B], so it always
                        // gets outer brackets.
                        columnNames = columnNames + SingleItemName(itemNode.ColumnFrom, true) + ":" + SingleItemName(itemNode.ColumnTo, true);
                        itemTypeCount += 2;
                    }
                    else
                    {
                        columnNames += SingleItemName(itemNode.ColumnFrom, true);
                        ++itemTypeCount;
                    }
                    if (itemsName != null)
                        columnNames = itemsName + "," + columnNames;
                }
                else
                    columnNames = itemsName;
                // Example: Table1 with the Data flag and column Sales becomes [#Data],[Sales] with
                // count 2, so the result is Table1[[#Data],[Sales]]; with only column Sales the
                // count is 1 and the result is Table1[Sales].
                if (itemTypeCount > 1 || itemNode.ColumnFrom != null && (itemNode.ColumnFrom.StartsWith(" ", System.StringComparison.Ordinal) || itemNode.ColumnFrom.EndsWith(" ", System.StringComparison.Ordinal)))
                    columnNames = "[" + columnNames + "]";
            }
            if (columnNames == null)
                return (!(formulaSourceType == ReferenceFormatter.General)) ? itemNode.TableName + "[]" : itemNode.TableName;
            // The table name is left out only when it equals currentSheetName and the item is a
            // single column with either no specifier or This Row.
            if (itemNode.TableName != currentSheetName)
                return itemNode.TableName + columnNames;
            if (itemNode.ColumnTo == null && (itemNode.ItemType == TableItemType.None || itemNode.ItemType == TableItemType.ThisRow))
                return columnNames;
            return itemNode.TableName + columnNames;
        }

        /// <summary>
        /// Escapes by doubling single quotes first and then putting a quote before #, [ and ]; in
        /// the other order the quotes just added would be doubled again. For example, a#b becomes
        /// a'#b, and since ' and # are not letters or digits it is returned as [a'#b]. If no
        /// brackets are requested, a name stays bare only when every character is a letter or
        /// digit, and an empty name stays empty.
        /// </summary>
        private static string SingleItemName(string itemName, bool needSquareBrackets)
        {
            itemName = itemName.Replace("'", "''");
            itemName = itemName.Replace("#", "'#");
            itemName = itemName.Replace("[", "'[");
            itemName = itemName.Replace("]", "']");
            if (needSquareBrackets)
                return "[" + itemName + "]";
            bool flag = true;
            for (int index = 0; index < itemName.Length; ++index)
            {
                if (!char.IsLetterOrDigit(itemName[index]))
                {
                    flag = false;
                    break;
                }
            }
            if (!flag)
                return "[" + itemName + "]";
            return itemName;
        }

        /// <inheritdoc />
        public override void VisitText(TextNode node)
        {
            string value = node.Value;
            // A null value is logged and skipped, so the formula text simply lacks this operand.
            if (value == null)
            {
                _logger.LogWarning("Partial deserialization detected in TextNode.");
                return;
            }

            // Quoting and escaping of the text are left to WriteQuotedString.
            m_writer.WriteQuotedString(value);
        }
    }
}
