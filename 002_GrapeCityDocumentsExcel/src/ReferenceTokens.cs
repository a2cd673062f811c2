using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A cell or range reference in a parsed formula (A1, $B$2:C5, 3:3, Sheet1!A1, [1]Sheet1!A1,
    /// #REF!). The reference is held in n (Reference) so that its sheet parts can be set in place.
    /// </summary>
    internal class CellReferenceToken : FormulaOperandBase
    {
        public CellReference n;

        public CellReferenceToken(CellReference reference, int start, int end) : base(start, end)
        {
            this.n = reference;
            this.ValueType = reference.IsRange ? ValueTypes.RangeReference : ValueTypes.CellReference;
        }

        public ref CellReference Reference
        {
            get { return ref this.n; }
        }

        public override FormulaToken Clone()
        {
            return new CellReferenceToken(this.n, this.StartPosition, this.EndPosition);
        }

        public override void Write(FormulaWriter writer, ParsedFormula formula)
        {
            this.n.WriteTo(writer, formula);
            this.WriteArrayRows(writer, formula);
        }
    }

    /// <summary>
    /// A structured reference to a table (Table1[Col], Table1[[#Headers],[A]:[B]], Table1[@Col],
    /// [1]!Table1[#All]): the table (w), the areas (x), the first and last column (y, z) and the
    /// workbook it is in (WorkbookIndex, 1-based, or BookName).
    /// </summary>
    internal class SheetRangeToken : FormulaOperandBase
    {
        public int WorkbookIndex;
        public string BookName;
        public string w;
        public TableArea x;
        public string y;
        public string z;

        public SheetRangeToken(int workbookIndex, string tableName, TableArea areas, string column, int start, int end) : base(start, end)
        {
            this.WorkbookIndex = workbookIndex;
            this.w = tableName;
            this.x = areas;
            this.y = column;
            this.ValueType = ValueTypes.RangeReference;
        }

        /// <summary>The workbook index under the letter the formula compiler reads it by (Formula2.ConvertToken).</summary>
        public int a => this.WorkbookIndex;

        public string TableName
        {
            get { return this.w; }
            set { this.w = value; }
        }

        public TableArea Areas
        {
            get { return this.x; }
            set { this.x = value; }
        }

        public string FirstColumn
        {
            get { return this.y; }
            set { this.y = value; }
        }

        public string LastColumn
        {
            get { return this.z; }
            set { this.z = value; }
        }

        public override FormulaToken Clone()
        {
            return new SheetRangeToken(this.WorkbookIndex, this.w, this.x, this.y, this.StartPosition, this.EndPosition)
            {
                BookName = this.BookName,
                z = this.z
            };
        }

        public override void Write(FormulaWriter writer, ParsedFormula formula)
        {
            writer.Append(this.GetBookPrefix(formula) + this.w + this.GetItems(formula != null && formula.Alignment == OutputFormat.Invalid));
            this.WriteArrayRows(writer, formula);
        }

        /// <summary>
        /// "[n]!" for an external workbook by index (a name the display format gives it, or nothing
        /// past the format's workbook count), "'Book'!" for one by name, else nothing.
        /// </summary>
        private string GetBookPrefix(IDisplayFormat2 format)
        {
            if (this.WorkbookIndex > 0)
            {
                if (format != null && format.Alignment == OutputFormat.Invalid && !format.IsLocked)
                {
                    string name = format.FormatWith(this.WorkbookIndex - 1, null);
                    if (!string.IsNullOrEmpty(name))
                    {
                        return "'" + name.Replace("'", "''") + "'!";
                    }
                }
                else if (format != null && this.WorkbookIndex > format.Decimals)
                {
                    return string.Empty;
                }
                return "[" + this.WorkbookIndex.ToString(CultureInfo.InvariantCulture) + "]!";
            }
            if (!string.IsNullOrEmpty(this.BookName))
            {
                return "'" + this.BookName.Replace("'", "''") + "'!";
            }
            return string.Empty;
        }

        /// <summary>
        /// The bracketed part: "[]" for the table alone, "[Col]" for one column, "[#Headers]" for one
        /// area, "[[#Headers],[A]:[B]]" for more; the This Row area is "@" on screen.
        /// </summary>
        private string GetItems(bool display)
        {
            List<string> items = new List<string>();
            bool thisRow = (this.x & TableArea.ThisRow) == TableArea.ThisRow;
            if (thisRow && !display)
            {
                items.Add("[#This Row]");
            }
            TableArea rows = this.x & TableArea.All;
            if (rows == TableArea.All)
            {
                items.Add("[#All]");
            }
            else
            {
                if ((rows & TableArea.Headers) == TableArea.Headers)
                {
                    items.Add("[#Headers]");
                }
                if ((rows & TableArea.Data) == TableArea.Data)
                {
                    items.Add("[#Data]");
                }
                if ((rows & TableArea.Totals) == TableArea.Totals)
                {
                    items.Add("[#Totals]");
                }
            }
            string columns = null;
            if (this.y != null)
            {
                columns = "[" + Escape(this.y) + "]";
                if (this.z != null)
                {
                    columns += ":[" + Escape(this.z) + "]";
                }
            }
            if (thisRow && display)
            {
                if (columns == null)
                {
                    return "[@]";
                }
                return this.z == null && items.Count == 0 && IsPlain(this.y) ? "[@" + Escape(this.y) + "]" : "[@" + columns + "]";
            }
            if (columns != null)
            {
                if (items.Count == 0 && this.z == null)
                {
                    return columns;
                }
                items.Add(columns);
            }
            if (items.Count == 1)
            {
                return items[0];
            }
            return "[" + string.Join(",", items) + "]";
        }

        /// <summary>Column names escape the characters that structured references give a meaning: [ ] # '.</summary>
        private static string Escape(string column)
        {
            StringBuilder text = new StringBuilder(column.Length);
            foreach (char c in column)
            {
                if (c == '[' || c == ']' || c == '#' || c == '\'')
                {
                    text.Append('\'');
                }
                text.Append(c);
            }
            return text.ToString();
        }

        /// <summary>Whether a column name can stand after "@" without its own brackets.</summary>
        private static bool IsPlain(string column)
        {
            foreach (char c in column)
            {
                if (!char.IsLetterOrDigit(c) && c != '_' && c != '.')
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>A number constant of a parsed formula (a, Value); "-5" is folded into it by the parser.</summary>
    internal class NumberNode2 : FormulaOperandBase
    {
        public double a;

        public NumberNode2(int start, int end, double value) : base(start, end)
        {
            this.a = value;
            this.ValueType = ValueTypes.Number;
        }

        public double Value
        {
            get { return this.a; }
            set { this.a = value; }
        }

        public override FormulaToken Clone()
        {
            return new NumberNode2(this.StartPosition, this.EndPosition, this.a);
        }

        public override void Write(FormulaWriter writer, ParsedFormula formula)
        {
            writer.Append(TokenText.Number(this.a));
            this.WriteArrayRows(writer, formula);
        }
    }

    /// <summary>A text constant of a parsed formula, written in double quotes.</summary>
    internal class TextNode2 : FormulaOperandBase
    {
        public string a;

        public TextNode2(int start, int end, string value) : base(start, end)
        {
            this.a = value;
            this.ValueType = ValueTypes.Text;
        }

        public override FormulaToken Clone()
        {
            return new TextNode2(this.StartPosition, this.EndPosition, this.a);
        }

        public override void Write(FormulaWriter writer, ParsedFormula formula)
        {
            writer.Append(TokenText.Quoted(this.a));
            this.WriteArrayRows(writer, formula);
        }
    }

    /// <summary>TRUE or FALSE in a parsed formula.</summary>
    internal class LogicalNode2 : FormulaOperandBase
    {
        public bool a;

        public LogicalNode2(int start, int end, bool value) : base(start, end)
        {
            this.a = value;
            this.ValueType = ValueTypes.Logical;
        }

        public override FormulaToken Clone()
        {
            return new LogicalNode2(this.StartPosition, this.EndPosition, this.a);
        }

        public override void Write(FormulaWriter writer, ParsedFormula formula)
        {
            writer.Append(this.a ? "TRUE" : "FALSE");
            this.WriteArrayRows(writer, formula);
        }
    }

    /// <summary>An error constant (#DIV/0!, #N/A, ...) of a parsed formula.</summary>
    internal class ErrorNode2 : FormulaOperandBase
    {
        public CalcError a;

        public ErrorNode2(int start, int end, CalcError value) : base(start, end)
        {
            this.a = value;
            this.ValueType = ValueTypes.Error;
        }

        public override FormulaToken Clone()
        {
            return new ErrorNode2(this.StartPosition, this.EndPosition, this.a);
        }

        public override void Write(FormulaWriter writer, ParsedFormula formula)
        {
            writer.Append(CalcErrors.GetErrorText(this.a));
            this.WriteArrayRows(writer, formula);
        }
    }

    /// <summary>
    /// A parenthesized expression "(a)" or an argument list "(a,,b)" of a parsed formula; empty
    /// slots are null arguments and keep their commas.
    /// </summary>
    internal class ArgumentListNode : FormulaToken
    {
        public ArgumentListNode(int start, int end) : base(start, end)
        {
        }

        public override FormulaToken Clone()
        {
            return new ArgumentListNode(this.StartPosition, this.EndPosition);
        }

        public override void Write(FormulaWriter writer, ParsedFormula formula)
        {
            writer.Append("(");
            for (int i = 0; i < this.Arguments.Count; i++)
            {
                if (i > 0)
                {
                    writer.Append(",");
                }
                if (this.Arguments[i] != null)
                {
                    this.Arguments[i].Write(writer, formula);
                }
            }
            writer.Append(")");
            this.WriteArrayRows(writer, formula);
        }
    }

    /// <summary>The text of a formula's constants: numbers in their shortest round-trip form, texts in double quotes.</summary>
    internal static class TokenText
    {
        public static string Number(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>Doubles the quotes inside the text: a"b is written "a""b".</summary>
        public static string Quoted(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
