/*
 * Turns a formula's characters into a list of tokens. Tokenize repeatedly skips spaces and calls
 * ScanToken, which picks a scanner by the first character. Every scanner appends through Add or
 * AddReference, which also move m_position to the token's end. A scanner that returns false makes
 * the whole result null. The ParseContext supplies the A1 or R1C1 mode, the base cell for relative
 * parts, the decimal separator, the DotAsOperator switch and StringChar. StripIgnoredChars
 * rebuilds the text from those tokens.
 */
namespace GrapeCity.Documents.Excel.Expressions
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Splits formula text into the tokens FormulaParser reads. Token subtypes: an operator's is
    /// its OperatorKind (0 for '@' and the spill '#'), a reference's its ReferenceFlags, an error's
    /// its CalcError, a logical's 1 for TRUE, a table item's its TableItemKind, and a name's 1 for a
    /// function name (touching '('), 2 for a sheet prefix ending in '!' and 3 for quoted text with
    /// no '!' (the first sheet of a sheet span); 0 is a plain name. A reference token holds its row
    /// and column (for a whole-row or whole-column range, the first and the last), relative parts
    /// as offsets from the context's base cell. Spaces are skipped; the parser reads a gap between
    /// two operands as the intersection operator.
    /// </summary>
    internal sealed class Tokenizer
    {
        /// <summary>
        /// These fields hold the state of one Tokenize call and are reset at its start. Every
        /// scanner reads m_chars from m_position.
        /// </summary>
        private char[] m_chars;
        private ParseContext m_context;
        private int m_position;
        private List<FormulaToken> m_tokens;

        /// <summary>
        /// Returns the tokens, or null when the text holds something no token can start with, an
        /// unclosed string or quoted name, or a bad table reference.
        /// </summary>
        public IList<FormulaToken> Tokenize(char[] formula, ParseContext context)
        {
            m_chars = formula;
            m_context = context;
            m_position = 0;
            m_tokens = new List<FormulaToken>();
            // The loop ends only at the end of input or on a failed scan. An empty or all-space
            // formula gives an empty list, not null.
            while (true)
            {
                SkipSpaces();
                if (m_position >= m_chars.Length)
                {
                    return m_tokens;
                }
                if (!ScanToken())
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The formula without the spaces the parser ignores: a gap between two operands (an
        /// intersection) is kept as one space, spaces inside strings and quoted names stay.
        /// </summary>
        public IList<char> StripIgnoredChars(char[] formula, ParseContext context)
        {
            IList<FormulaToken> tokens = Tokenize(formula, context);
            if (tokens == null)
            {
                return null;
            }
            // Token text is copied verbatim, so spaces inside strings and quoted names survive.
            // Spaces between tokens are dropped unless the rule below puts one back. For example,
            // "A1  +  B2" becomes "A1+B2", but "A1   B2" becomes "A1 B2".
            List<char> result = new List<char>(formula.Length);
            FormulaToken previous = null;
            foreach (FormulaToken token in tokens)
            {
                // A space comes back only where characters were skipped between two tokens, the
                // earlier token ends an operand and the later one starts an operand.
                if (previous != null && token.Start > previous.End && EndsOperand(previous) && StartsOperand(token))
                {
                    result.Add(' ');
                }
                for (int i = token.Start; i < token.End; i++)
                {
                    result.Add(formula[i]);
                }
                previous = token;
            }
            return result;
        }

        /// <summary>
        /// A name ends an operand only when its subtype is 0. Function names, sheet prefixes and
        /// span starts do not, so "Sheet1! A1" becomes "Sheet1!A1". "SUM (A1)" keeps its space,
        /// because SUM not touching '(' is a plain name.
        /// </summary>
        private static bool EndsOperand(FormulaToken token)
        {
            switch (token.Kind)
            {
                case TokenKind.Reference:
                case TokenKind.Name:
                case TokenKind.RightParenthesis:
                case TokenKind.RightBracket:
                case TokenKind.TableItem:
                    return token.Kind != TokenKind.Name || token.Subtype == 0;
                default:
                    return false;
            }
        }

        private static bool StartsOperand(FormulaToken token)
        {
            // Only references, names and '(' count as starting an operand.
            return token.Kind == TokenKind.Reference || token.Kind == TokenKind.Name || token.Kind == TokenKind.LeftParenthesis;
        }

        private char Peek(int offset)
        {
            int index = m_position + offset;
            // Past the end this returns '\0', so one-character lookahead needs no bounds check.
            return index < m_chars.Length ? m_chars[index] : '\0';
        }

        private void SkipSpaces()
        {
            while (m_position < m_chars.Length && IsSpace(m_chars[m_position]))
            {
                m_position++;
            }
        }

        private static bool IsSpace(char c)
        {
            return c == ' ' || c == '\t' || c == '\r' || c == '\n';
        }

        private static bool IsNameChar(char c)
        {
            // Digits, '.', '?', '\\' and '$' can continue a name. A reference followed by one of
            // them is therefore not a reference, as EndsHere checks.
            return char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '\\' || c == '?' || c == '$';
        }

        private void Add(TokenKind kind, int subtype, int start, int length)
        {
            m_tokens.Add(new FormulaToken(kind, subtype, start, length));
            // The position is set to the token's end rather than incremented. A scanner that
            // looked ahead therefore advances exactly by the length it passes.
            m_position = start + length;
        }

        private void AddReference(ReferenceFlags flags, int start, int length, int row, int column)
        {
            m_tokens.Add(new FormulaToken(TokenKind.Reference, (int)flags, start, length, row, column));
            m_position = start + length;
        }

        private bool ScanToken()
        {
            int start = m_position;
            char c = m_chars[start];
            char next = Peek(1);
            // The StringChar test runs before the switch, so it wins over every case. If it were
            // ';', for instance, the result would be a Comma, not a Semicolon.
            if (c == m_context.StringChar)
            {
                Add(TokenKind.Comma, 0, start, 1);
                return true;
            }
            switch (c)
            {
                case '"': return ScanText();
                case '\'': return ScanQuotedName();
                case '#': return ScanErrorOrSpill();
                case '[': return ScanBracket();
                case ']': Add(TokenKind.RightBracket, 0, start, 1); return true;
                case '{': Add(TokenKind.LeftBrace, 0, start, 1); return true;
                case '}': Add(TokenKind.RightBrace, 0, start, 1); return true;
                case '(': Add(TokenKind.LeftParenthesis, 0, start, 1); return true;
                case ')': Add(TokenKind.RightParenthesis, 0, start, 1); return true;
                case ';': Add(TokenKind.Semicolon, 0, start, 1); return true;
                case ',': Add(TokenKind.Comma, 0, start, 1); return true;
                case '+': Add(TokenKind.Add, (int)OperatorKind.Addition, start, 1); return true;
                case '-': Add(TokenKind.Sub, (int)OperatorKind.Subtraction, start, 1); return true;
                case '*': Add(TokenKind.Mul, (int)OperatorKind.Multiply, start, 1); return true;
                case '/': Add(TokenKind.Div, (int)OperatorKind.Division, start, 1); return true;
                case '^': Add(TokenKind.Exp, (int)OperatorKind.Exponent, start, 1); return true;
                case '%': Add(TokenKind.Per, (int)OperatorKind.Percentage, start, 1); return true;
                case '&': Add(TokenKind.Concat, (int)OperatorKind.Concatenate, start, 1); return true;
                case ':': Add(TokenKind.Range, (int)OperatorKind.Range, start, 1); return true;
                case '@': Add(TokenKind.Single, 0, start, 1); return true;
                case '=': Add(TokenKind.EqualTo, (int)OperatorKind.Equality, start, 1); return true;
                case '<':
                    // Two-character operators are tried before the single one. At the end of input
                    // Peek gives '\0', so a final '<' is LessThan.
                    if (next == '>')
                    {
                        Add(TokenKind.NotEqualTo, (int)OperatorKind.Inequality, start, 2);
                    }
                    else if (next == '=')
                    {
                        Add(TokenKind.LessThanOrEqualTo, (int)OperatorKind.LessThanOrEqual, start, 2);
                    }
                    else
                    {
                        Add(TokenKind.LessThan, (int)OperatorKind.LessThan, start, 1);
                    }
                    return true;
                case '>':
                    if (next == '=')
                    {
                        Add(TokenKind.GreaterThanOrEqualto, (int)OperatorKind.GreaterThanOrEqual, start, 2);
                    }
                    else
                    {
                        Add(TokenKind.GreaterThan, (int)OperatorKind.GreaterThan, start, 1);
                    }
                    return true;
            }
            // Only the separator's first character is compared, and it must be followed by a
            // digit. With a '.' separator, ".5" is a number, while a lone '.' moves on.
            string decimalSeparator = m_context.Syntax.NumberFormat.NumberDecimalSeparator;
            if (char.IsDigit(c) || (c == decimalSeparator[0] && char.IsDigit(next)))
            {
                return ScanNumberOrRows();
            }
            // The dot operator is checked after numbers, so ".5" stays a number even when
            // DotAsOperator is on.
            if (c == '.' && m_context.DotAsOperator)
            {
                Add(TokenKind.Dot, (int)OperatorKind.Dot, start, 1);
                return true;
            }
            if (char.IsLetter(c) || c == '_' || c == '\\' || c == '$')
            {
                return ScanWord();
            }
            // Any other character fails the whole Tokenize, which then returns null.
            return false;
        }

        /// <summary>
        /// A string runs to the next single quote character; two quotes stand for one.
        /// </summary>
        private bool ScanText()
        {
            int start = m_position;
            int i = start + 1;
            while (i < m_chars.Length)
            {
                // A doubled quote skips both characters and the string goes on. The token spans
                // the quotes and its contents unchanged, so "a""b" is one Text token of six
                // characters. Reaching the end without a close fails.
                if (m_chars[i] == '"')
                {
                    if (i + 1 < m_chars.Length && m_chars[i + 1] == '"')
                    {
                        i += 2;
                        continue;
                    }
                    Add(TokenKind.Text, 0, start, i + 1 - start);
                    return true;
                }
                i++;
            }
            return false;
        }

        /// <summary>
        /// 'Sheet name'! is a sheet prefix; quoted text without '!' starts a sheet span.
        /// </summary>
        private bool ScanQuotedName()
        {
            int start = m_position;
            int i = start + 1;
            while (i < m_chars.Length)
            {
                if (m_chars[i] == '\'')
                {
                    // Two quotes inside the name are skipped as one escaped quote.
                    if (i + 1 < m_chars.Length && m_chars[i + 1] == '\'')
                    {
                        i += 2;
                        continue;
                    }
                    // "'My Sheet'!A1" gives a subtype-2 token of 11 characters, including the '!'.
                    // In "'Jan':'Mar'!A1", the first quoted part has no '!' and gets subtype 3,
                    // ':' becomes Range, and 'Mar'! gets subtype 2.
                    if (i + 1 < m_chars.Length && m_chars[i + 1] == '!')
                    {
                        Add(TokenKind.Name, 2, start, i + 2 - start);
                    }
                    else
                    {
                        Add(TokenKind.Name, 3, start, i + 1 - start);
                    }
                    return true;
                }
                i++;
            }
            return false;
        }

        /// <summary>
        /// An error value such as #N/A, or the spill operator after a reference, a name or ')'.
        /// </summary>
        private bool ScanErrorOrSpill()
        {
            int start = m_position;
            CalcError found = CalcError.None;
            int foundLength = 0;
            // Every CalcError except None is tried, and the longest text matching
            // case-insensitively wins. A text that begins with another's text is therefore still
            // found whole. The length test keeps the comparison inside the array.
            foreach (CalcError error in (CalcError[])Enum.GetValues(typeof(CalcError)))
            {
                if (error == CalcError.None)
                {
                    continue;
                }
                string text = CalcErrors.GetErrorText(error);
                if (text.Length > foundLength && text.Length <= m_chars.Length - start
                    && string.Compare(new string(m_chars, start, text.Length), text, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    found = error;
                    foundLength = text.Length;
                }
            }
            if (found != CalcError.None)
            {
                Add(TokenKind.Error, (int)found, start, foundLength);
                return true;
            }
            // With no matching error, '#' is the spill operator only when it touches, with no gap,
            // a preceding reference, name or ')', as in A1#. Otherwise the scan fails.
            if (m_tokens.Count > 0)
            {
                FormulaToken previous = m_tokens[m_tokens.Count - 1];
                if (previous.End == start && (previous.Kind == TokenKind.Reference || previous.Kind == TokenKind.Name || previous.Kind == TokenKind.RightParenthesis))
                {
                    Add(TokenKind.DynamicRange, 0, start, 1);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A number, or in A1 style a whole-row range such as 2:5.
        /// </summary>
        private bool ScanNumberOrRows()
        {
            int start = m_position;
            // In A1 mode a row range is tried first, so "2:5" becomes a reference, while "2.5" and
            // "25" fall through to numbers. R1C1 mode never takes this path.
            if (!m_context.IsR1C1 && TryScanRowRange(start))
            {
                return true;
            }
            string decimalSeparator = m_context.Syntax.NumberFormat.NumberDecimalSeparator;
            int i = start;
            while (i < m_chars.Length && char.IsDigit(m_chars[i]))
            {
                i++;
            }
            // The fraction part is read only after the separator. "5." gives the two-character
            // token "5.".
            if (i < m_chars.Length && m_chars[i] == decimalSeparator[0])
            {
                i++;
                while (i < m_chars.Length && char.IsDigit(m_chars[i]))
                {
                    i++;
                }
            }
            // The exponent is taken only when a digit follows the 'E' and its optional sign, as in
            // "1.5e-3". "1E" yields just "1", leaving 'E' to start the next token.
            if (i < m_chars.Length && (m_chars[i] == 'E' || m_chars[i] == 'e'))
            {
                int exponent = i + 1;
                if (exponent < m_chars.Length && (m_chars[exponent] == '+' || m_chars[exponent] == '-'))
                {
                    exponent++;
                }
                if (exponent < m_chars.Length && char.IsDigit(m_chars[exponent]))
                {
                    i = exponent;
                    while (i < m_chars.Length && char.IsDigit(m_chars[i]))
                    {
                        i++;
                    }
                }
            }
            Add(TokenKind.Number, 0, start, i - start);
            return true;
        }

        /// <summary>
        /// Reads "$?digits" at index; gives the end index, or -1.
        /// </summary>
        private int ReadRowNumber(int index, out int row, out bool relative)
        {
            row = 0;
            relative = true;
            if (index < m_chars.Length && m_chars[index] == '$')
            {
                relative = false;
                index++;
            }
            int digits = index;
            long value = 0;
            while (index < m_chars.Length && char.IsDigit(m_chars[index]))
            {
                // The running value is capped at int.MaxValue, so a long run of digits cannot
                // overflow. It is then rejected by the MaxRows test.
                value = Math.Min(value * 10 + (m_chars[index] - '0'), int.MaxValue);
                index++;
            }
            // No digits, 0 or a value above MaxRows all fail. Otherwise the row is made
            // zero-based, so "12" or "$12" gives 11, with '$' marking it absolute.
            if (index == digits || value < 1 || value > Reference.MaxRows)
            {
                return -1;
            }
            row = (int)value - 1;
            return index;
        }

        /// <summary>
        /// Reads "$?letters" at index; gives the end index, or -1.
        /// </summary>
        private int ReadColumnLetters(int index, out int column, out bool relative)
        {
            column = 0;
            relative = true;
            if (index < m_chars.Length && m_chars[index] == '$')
            {
                relative = false;
                index++;
            }
            int letters = index;
            int value = 0;
            // At most four letters are read and four are then rejected, so "SHEET1" is not a cell.
            // Letters are case-insensitive base 26: "AB" is 1*26+2 = 28, stored as column 27.
            while (index < m_chars.Length && index - letters < 4 && IsAsciiLetter(m_chars[index]))
            {
                value = value * 26 + (char.ToUpperInvariant(m_chars[index]) - 'A' + 1);
                index++;
            }
            if (index == letters || index - letters > 3 || value > Reference.MaxColumns)
            {
                return -1;
            }
            column = value - 1;
            return index;
        }

        private static bool IsAsciiLetter(char c)
        {
            return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');
        }

        /// <summary>
        /// Nothing that continues a name may follow a reference.
        /// </summary>
        private bool EndsHere(int index)
        {
            // A name character, '(', '!' or '[' directly after a reference cancels it. So "LOG10("
            // becomes a function name and "AB1!" becomes a sheet prefix. ':' and operators do end
            // a reference, which makes "A1:B2" a cell, a Range and a cell.
            return index >= m_chars.Length || (!IsNameChar(m_chars[index]) && m_chars[index] != '(' && m_chars[index] != '!' && m_chars[index] != '[');
        }

        private bool TryScanRowRange(int start)
        {
            int first, last;
            bool firstRelative, lastRelative;
            // Both numbers and the ':' must touch, with no spaces. For "2:5" the zero-based first
            // and last are 1 and 4. With BaseRow 3 the relative parts become -2 and 1. The first
            // goes in the token's row slot and the last in its column slot.
            int index = ReadRowNumber(start, out first, out firstRelative);
            if (index < 0 || index >= m_chars.Length || m_chars[index] != ':')
            {
                return false;
            }
            index = ReadRowNumber(index + 1, out last, out lastRelative);
            if (index < 0 || !EndsHere(index) || (index < m_chars.Length && m_chars[index] == '.'))
            {
                return false;
            }
            ReferenceFlags flags = ReferenceFlags.Range | ReferenceFlags.Row;
            if (firstRelative)
            {
                flags |= ReferenceFlags.RowIsRelative;
                first -= m_context.BaseRow;
            }
            if (lastRelative)
            {
                flags |= ReferenceFlags.LastRowIsRelative;
                last -= m_context.BaseRow;
            }
            AddReference(flags, start, index - start, first, last);
            return true;
        }

        private bool TryScanColumnRange(int start)
        {
            int first, last;
            bool firstRelative, lastRelative;
            // "A:C" gives 0 and 2. Relative parts are shifted by BaseColumn, and the last again
            // goes in the column slot.
            int index = ReadColumnLetters(start, out first, out firstRelative);
            if (index < 0 || index >= m_chars.Length || m_chars[index] != ':')
            {
                return false;
            }
            index = ReadColumnLetters(index + 1, out last, out lastRelative);
            if (index < 0 || !EndsHere(index))
            {
                return false;
            }
            ReferenceFlags flags = ReferenceFlags.Range | ReferenceFlags.Column;
            if (firstRelative)
            {
                flags |= ReferenceFlags.ColumnIsRelative;
                first -= m_context.BaseColumn;
            }
            if (lastRelative)
            {
                flags |= ReferenceFlags.LastColumnIsRelative;
                last -= m_context.BaseColumn;
            }
            AddReference(flags, start, index - start, first, last);
            return true;
        }

        /// <summary>
        /// A1 cell such as $B$3.
        /// </summary>
        private bool TryScanA1Cell(int start)
        {
            int column, row;
            bool columnRelative, rowRelative;
            // "$B3" gives column 1 absolute and zero-based row 2 relative. With BaseRow 1 the
            // relative row is stored as 1. A column with no digits after it, as in "A:C", fails
            // here and is left to TryScanColumnRange.
            int index = ReadColumnLetters(start, out column, out columnRelative);
            if (index < 0)
            {
                return false;
            }
            index = ReadRowNumber(index, out row, out rowRelative);
            if (index < 0 || !EndsHere(index))
            {
                return false;
            }
            ReferenceFlags flags = ReferenceFlags.Row | ReferenceFlags.Column;
            if (rowRelative)
            {
                flags |= ReferenceFlags.RowIsRelative;
                row -= m_context.BaseRow;
            }
            if (columnRelative)
            {
                flags |= ReferenceFlags.ColumnIsRelative;
                column -= m_context.BaseColumn;
            }
            AddReference(flags, start, index - start, row, column);
            return true;
        }

        /// <summary>
        /// Reads the part after R or C: digits (absolute, one-based), [n] (an offset) or nothing
        /// (offset 0). Gives the end index, or -1.
        /// </summary>
        private int ReadR1C1Part(int index, int limit, out int value, out bool relative)
        {
            value = 0;
            relative = true;
            // "[n]" is a signed offset that must satisfy |n| < limit. It is stored as is, with no
            // base subtraction, because R1C1 relative parts are already offsets.
            if (index < m_chars.Length && m_chars[index] == '[')
            {
                // The first ']' anywhere after the '[' is taken as the close. Text that does not
                // parse as an integer fails.
                int close = Array.IndexOf(m_chars, ']', index);
                int offset;
                if (close < 0 || !int.TryParse(new string(m_chars, index + 1, close - index - 1), System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out offset)
                    || Math.Abs(offset) >= limit)
                {
                    return -1;
                }
                value = offset;
                return close + 1;
            }
            int digits = index;
            long number = 0;
            while (index < m_chars.Length && char.IsDigit(m_chars[index]))
            {
                number = Math.Min(number * 10 + (m_chars[index] - '0'), int.MaxValue);
                index++;
            }
            // Digits are absolute and one-based, in the range 1 to limit, and are stored
            // zero-based. With no digits and no bracket the part stays relative with offset 0, so
            // "RC" is the base cell itself.
            if (index > digits)
            {
                if (number < 1 || number > limit)
                {
                    return -1;
                }
                relative = false;
                value = (int)number - 1;
            }
            return index;
        }

        /// <summary>
        /// R1C1 cell (R2C[1]), whole rows (R2, R[1]:R3) or whole columns (C2, C1:C3).
        /// </summary>
        private bool TryScanR1C1(int start)
        {
            int row = 0, column = 0;
            bool rowRelative = true, columnRelative = true, hasRow = false, hasColumn = false;
            int index = start;
            // For "R2C[1]", the row is 1 absolute and the column is an offset of 1, relative.
            // Either letter may be absent, but not both.
            if (char.ToUpperInvariant(m_chars[index]) == 'R')
            {
                index = ReadR1C1Part(index + 1, Reference.MaxRows, out row, out rowRelative);
                if (index < 0)
                {
                    return false;
                }
                hasRow = true;
            }
            if (index < m_chars.Length && char.ToUpperInvariant(m_chars[index]) == 'C')
            {
                index = ReadR1C1Part(index + 1, Reference.MaxColumns, out column, out columnRelative);
                if (index < 0)
                {
                    return false;
                }
                hasColumn = true;
            }
            if (!hasRow && !hasColumn)
            {
                return false;
            }
            if (hasRow && hasColumn)
            {
                if (!EndsHere(index))
                {
                    return false;
                }
                ReferenceFlags cell = ReferenceFlags.Row | ReferenceFlags.Column;
                cell |= rowRelative ? ReferenceFlags.RowIsRelative : ReferenceFlags.None;
                cell |= columnRelative ? ReferenceFlags.ColumnIsRelative : ReferenceFlags.None;
                AddReference(cell, start, index - start, row, column);
                return true;
            }
            // With only R or only C this is a whole-row or whole-column range. First and last both
            // start as the single part, so "R2" covers row 1 to row 1.
            char letter = hasRow ? 'R' : 'C';
            int limit = hasRow ? Reference.MaxRows : Reference.MaxColumns;
            int last = hasRow ? row : column;
            bool lastRelative = hasRow ? rowRelative : columnRelative;
            int end = index;
            // A second part needs ':' and the same letter. "R[1]:R3" gives a first offset of 1,
            // relative, and a last of 2, absolute. Without it, the next character must end the
            // reference, so "RATE(" fails at 'A' and becomes a function name.
            if (index + 1 < m_chars.Length && m_chars[index] == ':' && char.ToUpperInvariant(m_chars[index + 1]) == letter)
            {
                int lastEnd = ReadR1C1Part(index + 2, limit, out last, out lastRelative);
                if (lastEnd < 0 || !EndsHere(lastEnd))
                {
                    return false;
                }
                end = lastEnd;
            }
            else if (!EndsHere(index))
            {
                return false;
            }
            ReferenceFlags flags = ReferenceFlags.Range | (hasRow ? ReferenceFlags.Row : ReferenceFlags.Column);
            if (hasRow ? rowRelative : columnRelative)
            {
                flags |= hasRow ? ReferenceFlags.RowIsRelative : ReferenceFlags.ColumnIsRelative;
            }
            if (lastRelative)
            {
                flags |= hasRow ? ReferenceFlags.LastRowIsRelative : ReferenceFlags.LastColumnIsRelative;
            }
            AddReference(flags, start, end - start, hasRow ? row : column, last);
            return true;
        }

        /// <summary>
        /// A reference, a sheet prefix (Sheet1!), a function name, TRUE or FALSE, or a name.
        /// </summary>
        private bool ScanWord()
        {
            int start = m_position;
            // R1C1 mode never tries the A1 forms, and A1 mode never tries R1C1. In A1 the cell is
            // tried before the column range and then the row range. The row range is reached here
            // for forms such as "$2:$5", since '$' starts a word.
            if (m_context.IsR1C1)
            {
                if (TryScanR1C1(start))
                {
                    return true;
                }
            }
            else if (TryScanA1Cell(start) || TryScanColumnRange(start) || TryScanRowRange(start))
            {
                return true;
            }
            int i = start;
            // The name runs over name characters. When DotAsOperator is on, a '.' stops it.
            while (i < m_chars.Length && IsNameChar(m_chars[i]) && !(m_chars[i] == '.' && m_context.DotAsOperator))
            {
                i++;
            }
            // A touching '!' makes a sheet prefix, subtype 2, with the '!' inside the token. A
            // touching '(' makes a function name, subtype 1, without the '('. Any space between
            // them breaks both.
            if (i < m_chars.Length && m_chars[i] == '!')
            {
                Add(TokenKind.Name, 2, start, i + 1 - start);
                return true;
            }
            if (i < m_chars.Length && m_chars[i] == '(')
            {
                Add(TokenKind.Name, 1, start, i - start);
                return true;
            }
            string word = new string(m_chars, start, i - start);
            // TRUE and FALSE match case-insensitively, but only when no '(' touches them, since
            // that test comes first. "TRUE()" is therefore a function name.
            if (string.Equals(word, "TRUE", StringComparison.OrdinalIgnoreCase))
            {
                Add(TokenKind.Logical, 1, start, i - start);
                return true;
            }
            if (string.Equals(word, "FALSE", StringComparison.OrdinalIgnoreCase))
            {
                Add(TokenKind.Logical, 0, start, i - start);
                return true;
            }
            Add(TokenKind.Name, 0, start, i - start);
            return true;
        }

        /// <summary>
        /// '[' starts a workbook prefix ([Book1]Sheet1!) or a table reference: a single item
        /// ([Col], [#Headers]) is one token, anything else ([[#Data],[A]:[B]], [@Col], []) gives
        /// its brackets, items, commas and colons as tokens.
        /// </summary>
        private bool ScanBracket()
        {
            int start = m_position;
            // A '[' with no matching ']' fails the whole Tokenize.
            int close = FindItemEnd(start);
            if (close < 0)
            {
                return false;
            }
            // A bracket touching a name, as in Table1[Col], is a table reference, so the
            // workbook-prefix test is skipped.
            bool touchesName = m_tokens.Count > 0 && m_tokens[m_tokens.Count - 1].End == start && m_tokens[m_tokens.Count - 1].Kind == TokenKind.Name;
            if (!touchesName)
            {
                int i = close + 1;
                while (i < m_chars.Length && IsNameChar(m_chars[i]))
                {
                    i++;
                }
                // "[Book1]Sheet1!" becomes one subtype-2 name. This needs at least one name
                // character after the ']' and then a '!'.
                if (i > close + 1 && i < m_chars.Length && m_chars[i] == '!')
                {
                    Add(TokenKind.Name, 2, start, i + 1 - start);
                    return true;
                }
            }
            char first = Peek(1);
            // A bracket whose first inner character is not '[', '@' or ']' is one TableItem
            // spanning both brackets, as in [Col] or [#Headers].
            if (first != '[' && first != '@' && first != ']')
            {
                AddTableItem(start, close + 1 - start);
                return true;
            }
            Add(TokenKind.LeftBracket, 0, start, 1);
            // Each pass adds one token at m_position. The loop ends at the ']' that closes this
            // bracket, and running out of input fails.
            while (true)
            {
                SkipSpaces();
                if (m_position >= m_chars.Length)
                {
                    return false;
                }
                char c = m_chars[m_position];
                if (c == ']')
                {
                    Add(TokenKind.RightBracket, 0, m_position, 1);
                    return true;
                }
                if (c == '@')
                {
                    Add(TokenKind.TableItem, (int)TableItemKind.At, m_position, 1);
                }
                else if (c == ',' || c == m_context.StringChar)
                {
                    Add(TokenKind.Comma, 0, m_position, 1);
                }
                else if (c == ':')
                {
                    Add(TokenKind.Range, (int)OperatorKind.Range, m_position, 1);
                }
                else if (c == '[')
                {
                    // A nested item such as [#Data] or [A] is closed with FindItemEnd and becomes
                    // one TableItem.
                    int end = FindItemEnd(m_position);
                    if (end < 0)
                    {
                        return false;
                    }
                    AddTableItem(m_position, end + 1 - m_position);
                }
                else
                {
                    // A bare column name, as after '@' in [@Col].
                    int i = m_position;
                    while (i < m_chars.Length && m_chars[i] != ']' && m_chars[i] != ',' && m_chars[i] != ':' && m_chars[i] != '[')
                    {
                        // A quote escapes the character after it, so an escaped ']' or ',' does
                        // not end the name. Reaching the end fails.
                        i += m_chars[i] == '\'' ? 2 : 1;
                    }
                    if (i >= m_chars.Length)
                    {
                        return false;
                    }
                    Add(TokenKind.TableItem, (int)TableItemKind.Column, m_position, i - m_position);
                }
            }
        }

        /// <summary>
        /// The ']' that closes the '[' at start, skipping characters escaped by a quote and nested
        /// brackets; -1 if there is none.
        /// </summary>
        private int FindItemEnd(int start)
        {
            // Depth counts brackets, so "[[#Data],[A]]" returns the index of its final ']'. A
            // quote skips the next character, so an escaped bracket is not counted.
            int depth = 0;
            for (int i = start; i < m_chars.Length; i++)
            {
                char c = m_chars[i];
                if (c == '\'')
                {
                    i++;
                }
                else if (c == '[')
                {
                    depth++;
                }
                else if (c == ']')
                {
                    depth--;
                    if (depth == 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        private void AddTableItem(int start, int length)
        {
            // The text between the brackets is trimmed and the '#' keywords match
            // case-insensitively, so "[ #this row ]" becomes ThisRow. An unknown '#' word stays a
            // Column item.
            string text = new string(m_chars, start + 1, length - 2).Trim();
            TableItemKind kind = TableItemKind.Column;
            if (text.StartsWith("#", StringComparison.Ordinal))
            {
                switch (text.ToUpperInvariant())
                {
                    case "#ALL": kind = TableItemKind.All; break;
                    case "#DATA": kind = TableItemKind.Data; break;
                    case "#HEADERS": kind = TableItemKind.Headers; break;
                    case "#TOTALS": kind = TableItemKind.Totals; break;
                    case "#THIS ROW": kind = TableItemKind.ThisRow; break;
                }
            }
            Add(TokenKind.TableItem, (int)kind, start, length);
        }
    }
}
