using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A pivot table's calculated field or calculated item formula, read once into its parts: texts copied as
    /// written, field names (Sales, 'Sales Amount') and field[item] references (Region[North],
    /// Region['North East']). The pivot cache keeps one per formula (PivotTable2.EnsureFieldFormula /
    /// EnsureCalculatedFormula, through the sheet's GetValue/Evaluate3) and asks it for the names it needs
    /// (GetNames: the fields a calculated field reads; GetNameValuePairs: the items a calculated item reads);
    /// the layout engine then aggregates those over the records of a cell and has the formula evaluated with
    /// the totals in place of the names (Substitute), by the sheet's formula engine, so the spreadsheet's
    /// functions and operators apply.
    /// </summary>
    internal sealed class PivotFormulaExpression
    {
        private enum PartKind
        {
            Text,
            Name,
            ItemReference,
        }

        private sealed class Part
        {
            public PartKind Kind;
            public string Text;
            public string Field;
            public string Item;
        }

        private readonly List<Part> parts = new List<Part>();

        private PivotFormulaExpression(string formula)
        {
            this.Formula = formula;
        }

        /// <summary>The formula as written (with or without its leading '=').</summary>
        public string Formula { get; }

        /// <summary>
        /// Reads a formula into its parts; an unclosed string, quoted name, bracket or parenthesis is an
        /// InvalidFormulaException (the pivot cache reports it under the field's name).
        /// </summary>
        public static PivotFormulaExpression Parse(string formula)
        {
            if (formula == null)
            {
                throw new InvalidFormulaException("The formula is empty.");
            }
            PivotFormulaExpression expression = new PivotFormulaExpression(formula);
            string text = formula.TrimStart();
            int k = text.StartsWith("=", StringComparison.Ordinal) ? 1 : 0;
            if (text.Substring(k).Trim().Length == 0)
            {
                throw new InvalidFormulaException("The formula is empty.");
            }
            StringBuilder literal = new StringBuilder();
            int depth = 0;
            while (k < text.Length)
            {
                char c = text[k];
                if (c == '"')
                {
                    int end = ClosingQuote(text, k, '"');
                    literal.Append(text, k, end - k + 1);
                    k = end + 1;
                }
                else if (c == '\'')
                {
                    int end = ClosingQuote(text, k, '\'');
                    string name = text.Substring(k + 1, end - k - 1).Replace("''", "'");
                    k = expression.AddName(literal, name, text, end + 1);
                }
                else if (char.IsLetter(c) || c == '_' || c == '\\')
                {
                    int start = k;
                    while (k < text.Length && (char.IsLetterOrDigit(text[k]) || text[k] == '_' || text[k] == '.' || text[k] == '\\'))
                    {
                        k++;
                    }
                    string name = text.Substring(start, k - start);
                    int next = k;
                    while (next < text.Length && text[next] == ' ')
                    {
                        next++;
                    }
                    if (next < text.Length && text[next] == '(')
                    {
                        // a function call: its name stays as written
                        literal.Append(name);
                    }
                    else if (next == k && k < text.Length && text[k] == '!')
                    {
                        literal.Append(name);
                    }
                    else if (string.Equals(name, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "FALSE", StringComparison.OrdinalIgnoreCase))
                    {
                        literal.Append(name);
                    }
                    else
                    {
                        k = expression.AddName(literal, name, text, k);
                    }
                }
                else if (char.IsDigit(c) || (c == '.' && k + 1 < text.Length && char.IsDigit(text[k + 1])))
                {
                    int start = k;
                    while (k < text.Length && (char.IsDigit(text[k]) || text[k] == '.'))
                    {
                        k++;
                    }
                    if (k < text.Length && (text[k] == 'E' || text[k] == 'e') && k + 1 < text.Length && (char.IsDigit(text[k + 1]) || ((text[k + 1] == '+' || text[k + 1] == '-') && k + 2 < text.Length && char.IsDigit(text[k + 2]))))
                    {
                        k += 2;
                        while (k < text.Length && char.IsDigit(text[k]))
                        {
                            k++;
                        }
                    }
                    literal.Append(text, start, k - start);
                }
                else
                {
                    if (c == '(')
                    {
                        depth++;
                    }
                    else if (c == ')')
                    {
                        depth--;
                        if (depth < 0)
                        {
                            throw new InvalidFormulaException("A ')' closes no '(' in " + formula + ".");
                        }
                    }
                    else if (c == '[' || c == ']')
                    {
                        throw new InvalidFormulaException("A '" + c + "' stands outside a field[item] reference in " + formula + ".");
                    }
                    literal.Append(c);
                    k++;
                }
            }
            if (depth != 0)
            {
                throw new InvalidFormulaException("A '(' is not closed in " + formula + ".");
            }
            expression.FlushText(literal);
            return expression;
        }

        /// <summary>The field names the formula reads, each once, unquoted (a calculated field's operands).</summary>
        public List<string> GetNames()
        {
            List<string> names = new List<string>();
            foreach (Part part in this.parts)
            {
                if (part.Kind == PartKind.Name && !names.Exists(n => string.Equals(n, part.Field, StringComparison.OrdinalIgnoreCase)))
                {
                    names.Add(part.Field);
                }
            }
            return names;
        }

        /// <summary>The field[item] references the formula reads, each once, as (field, item), unquoted.</summary>
        public List<KeyValuePair<string, string>> GetItemReferences()
        {
            List<KeyValuePair<string, string>> references = new List<KeyValuePair<string, string>>();
            foreach (Part part in this.parts)
            {
                if (part.Kind == PartKind.ItemReference && !references.Exists(r => string.Equals(r.Key, part.Field, StringComparison.OrdinalIgnoreCase) && string.Equals(r.Value, part.Item, StringComparison.OrdinalIgnoreCase)))
                {
                    references.Add(new KeyValuePair<string, string>(part.Field, part.Item));
                }
            }
            return references;
        }

        /// <summary>
        /// The formula with each name and field[item] reference replaced by its value (values keyed by the field
        /// name, or by field[item] in either quoted or plain form, case-insensitively), evaluated by the sheet's
        /// formula engine. A name with no value stays as written (a defined name of the workbook, or #NAME?); an
        /// item reference with no value is #REF!.
        /// </summary>
        public object Evaluate(IFormulaContext context, IDictionary<string, object> values)
        {
            Dictionary<string, object> byKey = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (values != null)
            {
                foreach (KeyValuePair<string, object> pair in values)
                {
                    byKey[NormalizeKey(pair.Key)] = pair.Value;
                }
            }
            StringBuilder text = new StringBuilder();
            foreach (Part part in this.parts)
            {
                switch (part.Kind)
                {
                    case PartKind.Text:
                        text.Append(part.Text);
                        break;
                    case PartKind.Name:
                        object value;
                        text.Append(byKey.TryGetValue(part.Field, out value) ? Literal(value) : part.Text);
                        break;
                    default:
                        object itemValue;
                        text.Append(byKey.TryGetValue(part.Field + "\u0001" + part.Item, out itemValue) ? Literal(itemValue) : "#REF!");
                        break;
                }
            }
            if (context == null)
            {
                return null;
            }
            return context.Evaluate(text.ToString(), 0, 0, null, false, FormulaKind.General, true, false);
        }

        /// <summary>A field name or a field[item] key in the form the parts are looked up by.</summary>
        private static string NormalizeKey(string key)
        {
            if (key == null)
            {
                return string.Empty;
            }
            string trimmed = key.Trim();
            if (trimmed.EndsWith("]", StringComparison.Ordinal))
            {
                int open = OpeningBracket(trimmed);
                if (open > 0)
                {
                    return Unquote(trimmed.Substring(0, open)) + "\u0001" + Unquote(trimmed.Substring(open + 1, trimmed.Length - open - 2));
                }
            }
            return Unquote(trimmed);
        }

        /// <summary>The '[' that opens the item part of a key (the first one outside a quoted field name).</summary>
        private static int OpeningBracket(string key)
        {
            bool quoted = false;
            for (int k = 0; k < key.Length; k++)
            {
                if (key[k] == '\'')
                {
                    quoted = !quoted;
                }
                else if (key[k] == '[' && !quoted)
                {
                    return k;
                }
            }
            return -1;
        }

        private static string Unquote(string text)
        {
            string trimmed = text.Trim();
            if (trimmed.Length >= 2 && trimmed[0] == '\'' && trimmed[trimmed.Length - 1] == '\'')
            {
                return trimmed.Substring(1, trimmed.Length - 2).Replace("''", "'");
            }
            return trimmed;
        }

        /// <summary>A value as a formula constant (negative numbers in parentheses, so that -2^2 stays (-2)^2).</summary>
        private static string Literal(object value)
        {
            switch (value)
            {
                case null:
                    return "0";
                case bool b:
                    return b ? "TRUE" : "FALSE";
                case string s:
                    return "\"" + s.Replace("\"", "\"\"") + "\"";
                case DateTime d:
                    return Literal(d.ToOADate());
                case CalcError error:
                    return ErrorText(error);
                case double number:
                    if (double.IsNaN(number) || double.IsInfinity(number))
                    {
                        return "#NUM!";
                    }
                    string written = number.ToString("R", CultureInfo.InvariantCulture);
                    return number < 0 ? "(" + written + ")" : written;
                case IConvertible convertible when !(value is char):
                    try
                    {
                        return Literal(convertible.ToDouble(CultureInfo.InvariantCulture));
                    }
                    catch (FormatException)
                    {
                        return Literal(value.ToString());
                    }
                    catch (InvalidCastException)
                    {
                        return Literal(value.ToString());
                    }
                default:
                    return Literal(value.ToString());
            }
        }

        private static string ErrorText(CalcError error)
        {
            switch (error)
            {
                case CalcError.Div0:
                    return "#DIV/0!";
                case CalcError.NA:
                    return "#N/A";
                case CalcError.Name:
                    return "#NAME?";
                case CalcError.Null:
                    return "#NULL!";
                case CalcError.Num:
                    return "#NUM!";
                case CalcError.Ref:
                    return "#REF!";
                default:
                    return "#VALUE!";
            }
        }

        /// <summary>Adds a name at the end of the text read so far, with its [item] part when one follows; returns where reading goes on.</summary>
        private int AddName(StringBuilder literal, string name, string text, int next)
        {
            this.FlushText(literal);
            int end = next;
            if (end < text.Length && text[end] == '[')
            {
                string item;
                if (end + 1 < text.Length && text[end + 1] == '\'')
                {
                    int close = ClosingQuote(text, end + 1, '\'');
                    item = text.Substring(end + 2, close - end - 2).Replace("''", "'");
                    end = close + 1;
                    if (end >= text.Length || text[end] != ']')
                    {
                        throw new InvalidFormulaException("A field[item] reference is not closed in " + this.Formula + ".");
                    }
                }
                else
                {
                    int close = text.IndexOf(']', end + 1);
                    if (close < 0)
                    {
                        throw new InvalidFormulaException("A field[item] reference is not closed in " + this.Formula + ".");
                    }
                    item = text.Substring(end + 1, close - end - 1).Trim();
                    end = close;
                }
                this.parts.Add(new Part { Kind = PartKind.ItemReference, Field = name, Item = item });
                return end + 1;
            }
            this.parts.Add(new Part { Kind = PartKind.Name, Text = NameText(name), Field = name });
            return end;
        }

        /// <summary>A name as the formula engine reads it (quoted when it is not a plain identifier).</summary>
        private static string NameText(string name)
        {
            foreach (char c in name)
            {
                if (!(char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '\\'))
                {
                    return "'" + name.Replace("'", "''") + "'";
                }
            }
            return name;
        }

        private void FlushText(StringBuilder literal)
        {
            if (literal.Length > 0)
            {
                this.parts.Add(new Part { Kind = PartKind.Text, Text = literal.ToString() });
                literal.Clear();
            }
        }

        /// <summary>The index of the quote closing the one at start (a doubled quote is part of the text).</summary>
        private static int ClosingQuote(string text, int start, char quote)
        {
            int k = start + 1;
            while (k < text.Length)
            {
                if (text[k] == quote)
                {
                    if (k + 1 < text.Length && text[k + 1] == quote)
                    {
                        k += 2;
                        continue;
                    }
                    return k;
                }
                k++;
            }
            throw new InvalidFormulaException("A " + quote + " is not closed in " + text + ".");
        }
    }
}
