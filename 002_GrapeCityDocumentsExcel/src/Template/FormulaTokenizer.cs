/*
 * Breaks a spreadsheet formula, given as a char array, into a flat list of tokens, each with a
 * kind, a value, a start, a length and, for cell references, two resolved numbers; it returns null
 * when any part cannot be scanned. Tokenize resets the shared cursor state (chars, Position,
 * tokenStart, tokens) and runs Scan, a state machine. In it, ScanTokenStart classifies the next
 * character and emits operator, separator and bracket tokens itself, while each other Scan method
 * consumes one kind of token and returns the next state. The ParseState supplies the list and
 * decimal separators, whether cell references are read, the A1 or R1C1 mode, and the base row and
 * column that turn relative A1 references into offsets. Scanners hand off to one another, for
 * example reference to name or number, by returning a state while leaving tokenStart unchanged, so
 * the final token still spans from the first character.
 */
using System;
using System.Collections.Generic;
namespace GrapeCity.Documents.Excel.Template
{
    // The template's tokens (FormulaToken in this file) are TemplateToken, not the formula token tree's FormulaToken.
    using FormulaToken = GrapeCity.Documents.Excel.Template.TemplateToken;

	internal class FormulaTokenizer
	{
		/// <summary>
		/// Returns the instance's own tokens list, not a copy, so the next Tokenize call clears and
		/// refills a list a caller may still hold. As soon as any scanner reaches the Error state
		/// it returns null, and the partly filled list is not returned.
		/// </summary>
		public IList<FormulaToken> Tokenize(char[] formula, ParseState parseContext)
		{
			chars = formula;
			context = parseContext;
			Position = 0;
			tokens.Clear();
			if (this.Scan())
			{
				return tokens;
			}
			return null;
		}
		/// <summary>
		/// Loops until a scanner returns End, which only ScanTokenStart does, on reaching the end
		/// of input after whitespace. Error has no case of its own and falls to default, so it ends
		/// the scan with false. Reference chooses its scanner by context.IsR1C1 on every visit.
		/// </summary>
		private bool Scan()
		{
			ScanState state = ScanState.TokenStart;
			while (true)
			{
				switch (state)
				{
				case ScanState.End:
				{
					return true;
				}
				case ScanState.TokenStart:
				{
					state = this.ScanTokenStart();
					continue;
				}
				case ScanState.Reference:
				{
					if (context.IsR1C1)
					{
						state = this.ScanR1C1Reference();
						continue;
					}
					state = this.ScanA1Reference();
					continue;
				}
				case ScanState.TableItem:
				{
					state = this.ScanTableItem();
					continue;
				}
				case ScanState.Name:
				{
					state = this.ScanName();
					continue;
				}
				case ScanState.Number:
				{
					state = this.ScanNumber();
					continue;
				}
				case ScanState.Logical:
				{
					state = this.ScanLogical();
					continue;
				}
				case ScanState.ErrorSymbol:
				{
					state = this.ScanErrorSymbol();
					continue;
				}
				case ScanState.String:
				{
					state = this.ScanString();
					continue;
				}
				case ScanState.RegexString:
				{
					state = this.ScanRegexString();
					continue;
				}
				case ScanState.StringName:
				{
					state = this.ScanStringName();
					continue;
				}
				default:
				{
					return false;
				}
				}
			}
		}
		/// <summary>
		/// Operators, separators and brackets are emitted here directly. The do-while then loops to
		/// skip whitespace and classify the next character, so a run like ")+(" needs no state
		/// changes. The order of tests matters: digits and the decimal separator come first, then
		/// T/F before the reference test, so "TA1" passes through ScanLogical. '[' goes to
		/// TableItem before TryReadBracket could see it.
		/// </summary>
		private ScanState ScanTokenStart()
		{
			char c;
			do
			{
				c = this.Current();
				while (IsWhitespace(c))
				{
					c = this.Next();
				}
				if (c == EndOfInput)
				{
					return ScanState.End;
				}
				// tokenStart is reset on each pass of the loop, so every token emitted here begins
				// at its own first character.
				tokenStart = Position;
				if (IsDigit(c))
				{
					// Without context.IsR1C1 but with context.ReadsCellReferences, a leading digit may begin a row range
					// such as "1:3", so it goes to the reference scanner. That scanner hands plain
					// numbers back to ScanNumber.
					if (context.ReadsCellReferences && !context.IsR1C1)
					{
						return ScanState.Reference;
					}
					return ScanState.Number;
				}
				if (c == context.DecimalSeparator)
				{
					return ScanState.Number;
				}
				switch (c)
				{
				case 'F':
				case 'T':
				case 'f':
				case 't':
					return ScanState.Logical;
				}
				if (c == '#')
				{
					return ScanState.ErrorSymbol;
				}
				// A double quote opens a backslash-escaped regex string only when the token just
				// before it is a Name spelled like RegexFunctionName; otherwise it opens an
				// ordinary string.
				if (c == '"')
				{
					if (!this.IsAfterRegexFunction())
					{
						return ScanState.String;
					}
					return ScanState.RegexString;
				}
				if (c == '\'')
				{
					return ScanState.StringName;
				}
				if (c == '[')
				{
					return ScanState.TableItem;
				}
				// With context.IsR1C1 only R/C letters can begin a reference. Otherwise any letter or
				// '$' may begin an A1 reference, and the A1 scanner falls back to Name when the
				// text is not one.
				if (context.ReadsCellReferences)
				{
					if (context.IsR1C1)
					{
						switch (c)
						{
						case 'C':
						case 'R':
						case 'c':
						case 'r':
							return ScanState.Reference;
						}
					}
					else if (IsLetter(c) || c == '$')
					{
						return ScanState.Reference;
					}
				}
			}
			while (this.TryReadOperator(c) || this.TryReadSeparator(c) || this.TryReadBracket(c));
			// Only a character that can start a name (an ASCII letter, '_' or any character above
			// 127) reaches Name here. Anything else, such as '?' or a '$' when cell references are
			// not read, becomes Error, and Tokenize then returns null.
			if (this.IsNameChar(c, true))
			{
				return ScanState.Name;
			}
			return ScanState.Error;
		}
		/// <summary>
		/// Each operator kind gets a distinct token value. For '&lt;' and '&gt;' the two-character
		/// forms are tested first and advance two characters, so "&lt;=" is one LessThanOrEqualTo
		/// token rather than LessThan followed by EqualTo. Position does not move when c is not an
		/// operator.
		/// </summary>
		private bool TryReadOperator(char c)
		{
			if (c == '@')
			{
				this.Advance(1);
				this.AddToken(TokenKind.Single, 0);
				return true;
			}
			if (c == ':')
			{
				this.Advance(1);
				this.AddToken(TokenKind.Range, 8);
				return true;
			}
			if (c == '+')
			{
				this.Advance(1);
				this.AddToken(TokenKind.Add, 1);
				return true;
			}
			if (c == '-')
			{
				this.Advance(1);
				this.AddToken(TokenKind.Sub, 2);
				return true;
			}
			if (c == '*')
			{
				this.Advance(1);
				this.AddToken(TokenKind.Mul, 3);
				return true;
			}
			if (c == '/')
			{
				this.Advance(1);
				this.AddToken(TokenKind.Div, 4);
				return true;
			}
			if (c == '^')
			{
				this.Advance(1);
				this.AddToken(TokenKind.Exp, 5);
				return true;
			}
			if (c == '%')
			{
				this.Advance(1);
				this.AddToken(TokenKind.Per, 6);
				return true;
			}
			if (c == '&')
			{
				this.Advance(1);
				this.AddToken(TokenKind.Concat, 7);
				return true;
			}
			if (c == '=')
			{
				this.Advance(1);
				this.AddToken(TokenKind.EqualTo, 13);
				return true;
			}
			if (c == '<')
			{
				if (this.Peek(1) == '>')
				{
					this.Advance(2);
					this.AddToken(TokenKind.NotEqualTo, 14);
					return true;
				}
				if (this.Peek(1) == '=')
				{
					this.Advance(2);
					this.AddToken(TokenKind.LessThanOrEqualTo, 16);
					return true;
				}
				this.Advance(1);
				this.AddToken(TokenKind.LessThan, 15);
				return true;
			}
			if (c == '>')
			{
				if (this.Peek(1) == '=')
				{
					this.Advance(2);
					this.AddToken(TokenKind.GreaterThanOrEqualTo, 18);
					return true;
				}
				this.Advance(1);
				this.AddToken(TokenKind.GreaterThan, 17);
				return true;
			}
			return false;
		}
		/// <summary>
		/// context.ListSeparator is tested before the fixed characters, so when the list separator
		/// is ';' that character yields a Comma token, never a Semicolon.
		/// </summary>
		private bool TryReadSeparator(char c)
		{
			bool result;
			if (c == context.ListSeparator)
			{
				this.Advance(1);
				this.AddToken(TokenKind.Comma, 0);
				result = true;
			}
			else
			{
				if (c == '!')
				{
					this.Advance(1);
					this.AddToken(TokenKind.Exclamation, 0);
					result = true;
				}
				else
				{
					if (c == ';')
					{
						this.Advance(1);
						this.AddToken(TokenKind.Semicolon, 0);
						result = true;
					}
					else
					{
						if (c == '/')
						{
							this.Advance(1);
							this.AddToken(TokenKind.ForwardSlash, 0);
							result = true;
						}
						else
						{
							if (c != '\\')
							{
								result = false;
							}
							else
							{
								this.Advance(1);
								this.AddToken(TokenKind.Backslash, 0);
								result = true;
							}
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Emits one token per bracket character, without tracking nesting or balance.
		/// </summary>
		private bool TryReadBracket(char c)
		{
			bool result;
			if (c == '(')
			{
				this.Advance(1);
				this.AddToken(TokenKind.LeftParenthesis, 0);
				result = true;
			}
			else
			{
				if (c == ')')
				{
					this.Advance(1);
					this.AddToken(TokenKind.RightParenthesis, 0);
					result = true;
				}
				else
				{
					if (c == '[')
					{
						this.Advance(1);
						this.AddToken(TokenKind.LeftBracket, 0);
						result = true;
					}
					else
					{
						if (c == ']')
						{
							this.Advance(1);
							this.AddToken(TokenKind.RightBracket, 0);
							result = true;
						}
						else
						{
							if (c == '{')
							{
								this.Advance(1);
								this.AddToken(TokenKind.LeftBrace, 0);
								result = true;
							}
							else
							{
								if (c != '}')
								{
									result = false;
								}
								else
								{
									this.Advance(1);
									this.AddToken(TokenKind.RightBrace, 0);
									result = true;
								}
							}
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Reads an optional leading '-' and then the decimal digits in [start, end). Absolute
		/// values are written 1-based and are made 0-based by subtracting one, while relative
		/// values stay as signed offsets. For example, "R5" gives 4, "R[-2]" gives -2 and "R[3]"
		/// gives 3.
		/// </summary>
		private static int ParseR1C1Offset(char[] text, int start, int end, bool isRelative)
		{
			bool negative = false;
			if (text[start] == '-')
			{
				negative = true;
				start++;
			}
			int value = 0;
			for (int i = start; i < end; i++)
			{
				value = value * 10 + (text[i] - '0');
			}
			if (negative)
			{
				value = -value;
			}
			if (!isRelative)
			{
				value--;
			}
			return value;
		}
		/// <summary>
		/// Converts the A1 text between start and end into zero-based numbers. For a single cell,
		/// the row goes to first and the column to second. For a range, the first and second parts
		/// go to first and second. Relative parts are stored offset by context.BaseRow (rows) or
		/// context.BaseColumn (columns).
		/// </summary>
		private bool TryResolveA1Reference(CellReferenceFlags flags, int start, int end, out int first, out int second)
		{
			first = 0;
			second = 0;
			bool isFirst = true;
			while (start < end)
			{
				char c = this.chars[start];
				// '$' only marks a part as absolute, and which parts are relative comes from
				// flags, so the sign itself is just stepped over.
				if (c == '$')
				{
					start++;
					c = this.chars[start];
				}
				if (char.IsLetter(c))
				{
					bool isRelative;
					if ((flags & CellReferenceFlags.Range) == CellReferenceFlags.Range && !isFirst)
					{
						isRelative = (flags & CellReferenceFlags.LastColumnIsRelative) == CellReferenceFlags.LastColumnIsRelative;
					}
					else
					{
						isRelative = (flags & CellReferenceFlags.ColumnIsRelative) == CellReferenceFlags.ColumnIsRelative;
					}
					// Columns use bijective base 26: "A" is 1 and "Z" is 26. "AB" is 26*1+2 = 28,
					// and the decrement below makes that 27, the zero-based index.
					int column = 0;
					for (; start < end; start++)
					{
						c = this.chars[start];
						int letter;
						if (c >= 'a' && c <= 'z')
						{
							letter = c - 'a';
						}
						else if (c >= 'A' && c <= 'Z')
						{
							letter = c - 'A';
						}
						else
						{
							break;
						}
						column = 26 * column + letter + 1;
					}
					column--;
					// Zero-based 16384 and above is rejected. "XFD" works out to 16383 and passes,
					// while "XFE" gives 16384 and fails.
					if (column >= 16384)
					{
						return false;
					}
					if (isRelative)
					{
						column -= this.context.BaseColumn;
					}
					// When flags hold both Row and Column the text is one cell, so the column goes
					// to second and the row to first, whatever order they were read in. For row or
					// column ranges, the first part read fills first and the next part fills
					// second.
					if ((flags & (CellReferenceFlags.Row | CellReferenceFlags.Column)) == (CellReferenceFlags.Row | CellReferenceFlags.Column))
					{
						second = column;
					}
					else
					{
						if (isFirst)
						{
							first = column;
						}
						else
						{
							second = column;
						}
						isFirst = false;
					}
				}
				else if (char.IsNumber(c))
				{
					bool isRelative;
					if ((flags & CellReferenceFlags.Range) == CellReferenceFlags.Range && !isFirst)
					{
						isRelative = (flags & CellReferenceFlags.LastRowIsRelative) == CellReferenceFlags.LastRowIsRelative;
					}
					else
					{
						isRelative = (flags & CellReferenceFlags.RowIsRelative) == CellReferenceFlags.RowIsRelative;
					}
					int row = 0;
					for (; start < end; start++)
					{
						c = this.chars[start];
						if (c < '0' || c > '9')
						{
							break;
						}
						row = row * 10 + (c - '0');
					}
					row--;
					// A written row of 0 becomes -1 and fails, as does any row above 1048576, so
					// "A0" is rejected.
					if (row < 0 || row >= 1048576)
					{
						return false;
					}
					if (isRelative)
					{
						// With context.BaseRow at 4, a relative "A7" stores 6 - 4 = 2.
						row -= this.context.BaseRow;
					}
					if ((flags & (CellReferenceFlags.Row | CellReferenceFlags.Column)) == (CellReferenceFlags.Row | CellReferenceFlags.Column))
					{
						first = row;
					}
					else
					{
						if (isFirst)
						{
							first = row;
						}
						else
						{
							second = row;
						}
						isFirst = false;
					}
				}
				else
				{
					// Anything else, such as the ':' of a range, is skipped.
					start++;
				}
			}
			return true;
		}
		/// <summary>
		/// A range flagged Column checks both numbers against the column bound, and any other range
		/// checks both against the row bound. A single cell has the row in first and the column in
		/// second.
		/// </summary>
		private static bool IsValidR1C1Reference(CellReferenceFlags flags, int first, int second)
		{
			if ((flags & CellReferenceFlags.Range) == CellReferenceFlags.Range)
			{
				if ((flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
				{
					return IsInRange(first, false, (flags & CellReferenceFlags.ColumnIsRelative) == CellReferenceFlags.ColumnIsRelative) && IsInRange(second, false, (flags & CellReferenceFlags.LastColumnIsRelative) == CellReferenceFlags.LastColumnIsRelative);
				}
				return IsInRange(first, true, (flags & CellReferenceFlags.RowIsRelative) == CellReferenceFlags.RowIsRelative) && IsInRange(second, true, (flags & CellReferenceFlags.LastRowIsRelative) == CellReferenceFlags.LastRowIsRelative);
			}
			return IsInRange(first, true, (flags & CellReferenceFlags.RowIsRelative) == CellReferenceFlags.RowIsRelative) && IsInRange(second, false, (flags & CellReferenceFlags.ColumnIsRelative) == CellReferenceFlags.ColumnIsRelative);
		}
		/// <summary>
		/// Relative offsets are compared by their size, so R[-5] passes the same test as R[5]. An
		/// absolute R0 or C0 arrives as -1 from ParseR1C1Offset and fails. Rows must stay below
		/// 1048576 and columns below 16384.
		/// </summary>
		private static bool IsInRange(int value, bool isRow, bool isRelative)
		{
			if (isRelative)
			{
				value = Math.Abs(value);
			}
			if (isRow)
			{
				if (value < 0 || value >= 1048576)
				{
					return false;
				}
			}
			else
			{
				if (value < 0 || value >= 16384)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Entered with Current at tokenStart on a letter, '$' or digit. It first matches the shape
		/// of the text and sets flags for single cells ("A1", "$A1", "A$1", "$A$1"), column ranges
		/// ("A:C", "$A:$C") or row ranges ("1:3", "$1:$3"). It then resolves [tokenStart, Position)
		/// with TryResolveA1Reference. Text that cannot be a reference returns Name with Position
		/// past what was read, so ScanName carries on from there and the Name still starts at
		/// tokenStart.
		/// </summary>
		private ScanState ScanA1Reference()
		{
			bool lastIsAbsolute = false;
			CellReferenceFlags flags = CellReferenceFlags.Empty;
			char c = this.Current();
			if (c == '$')
			{
				c = this.Next();
				if (IsLetter(c))
				{
					do
					{
						c = this.Next();
					}
					while (IsLetter(c));
					if (IsDigit(c))
					{
						do
						{
							c = this.Next();
						}
						while (IsDigit(c));
						flags = CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.RowIsRelative;
					}
					else if (c == '$')
					{
						c = this.Next();
						if (!IsDigit(c))
						{
							return ScanState.Error;
						}
						do
						{
							c = this.Next();
						}
						while (IsDigit(c));
						flags = CellReferenceFlags.Row | CellReferenceFlags.Column;
					}
					else
					{
						if (c != ':')
						{
							return ScanState.Error;
						}
						c = this.Next();
						if (c == '$')
						{
							lastIsAbsolute = true;
							c = this.Next();
						}
						int lastStart = Position;
						while (IsLetter(c))
						{
							c = this.Next();
						}
						int lastLength = Position - lastStart;
						// The last column must be one to three letters and must not run on into
						// '(', '!' or a name character. Failure here is Error rather than Name,
						// because '$' cannot start a name.
						if (lastLength == 0 || lastLength > 3)
						{
							return ScanState.Error;
						}
						if (c == '(' || c == '!' || this.IsNameChar(c, false))
						{
							return ScanState.Error;
						}
						flags = CellReferenceFlags.Column | CellReferenceFlags.Range;
						if (!lastIsAbsolute)
						{
							flags |= CellReferenceFlags.LastColumnIsRelative;
						}
					}
				}
				else if (IsDigit(c))
				{
					do
					{
						c = this.Next();
					}
					while (IsDigit(c));
					if (c != ':')
					{
						return ScanState.Number;
					}
					c = this.Next();
					if (c == '$')
					{
						lastIsAbsolute = true;
						c = this.Next();
					}
					if (!IsDigit(c))
					{
						return ScanState.Error;
					}
					while (IsDigit(c))
					{
						c = this.Next();
					}
					flags = CellReferenceFlags.Row | CellReferenceFlags.Range;
					if (!lastIsAbsolute)
					{
						flags |= CellReferenceFlags.LastRowIsRelative;
					}
				}
				else
				{
					return ScanState.Error;
				}
			}
			else if (IsLetter(c))
			{
				do
				{
					c = this.Next();
				}
				while (IsLetter(c));
				// Four or more leading letters cannot be a column here, so a word like "ROUND"
				// goes straight to Name. Shorter words like "SUM(" reach the Name branch below
				// once the character after the letters is seen.
				if (Position - tokenStart > 3)
				{
					return ScanState.Name;
				}
				if (IsDigit(c))
				{
					do
					{
						c = this.Next();
					}
					while (IsDigit(c));
					// A letter-and-digit run followed by '(', '!' or a name character becomes a
					// Name, as with "LOG10(" or "A1B".
					if (c == '(' || c == '!' || this.IsNameChar(c, false))
					{
						return ScanState.Name;
					}
					flags = CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.RowIsRelative | CellReferenceFlags.ColumnIsRelative;
				}
				else if (c == '$')
				{
					c = this.Next();
					if (!IsDigit(c))
					{
						return ScanState.Error;
					}
					do
					{
						c = this.Next();
					}
					while (IsDigit(c));
					flags = CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.ColumnIsRelative;
				}
				else
				{
					if (c != ':')
					{
						return ScanState.Name;
					}
					// rangeStart marks the ':'. If the text after it is not a column, Position is
					// put back there, so ScanName ends the Name at the ':' and ScanTokenStart then
					// reads the ':' as a Range operator.
					int rangeStart = Position;
					c = this.Next();
					lastIsAbsolute = false;
					if (c == '$')
					{
						lastIsAbsolute = true;
						c = this.Next();
					}
					int lastStart = Position;
					while (IsLetter(c))
					{
						c = this.Next();
					}
					int lastLength = Position - lastStart;
					if (lastLength == 0 || lastLength > 3)
					{
						Position = rangeStart;
						return ScanState.Name;
					}
					if (c == '(' || c == '!' || this.IsNameChar(c, false))
					{
						Position = rangeStart;
						return ScanState.Name;
					}
					flags = CellReferenceFlags.Column | CellReferenceFlags.ColumnIsRelative | CellReferenceFlags.Range;
					if (!lastIsAbsolute)
					{
						flags |= CellReferenceFlags.LastColumnIsRelative;
					}
				}
			}
			else
			{
				do
				{
					c = this.Next();
				}
				while (IsDigit(c));
				if (c != ':')
				{
					// Position sits on the character after the digits, but ScanNumber's integer
					// loop calls Next before it tests. Stepping back one digit lets it resume
					// cleanly: for "12.5" it lands on '2' and then reads '.' as the decimal
					// separator, and the Number token spans from tokenStart.
					this.Advance(-1);
					return ScanState.Number;
				}
				c = this.Next();
				if (c == '$')
				{
					lastIsAbsolute = true;
					c = this.Next();
				}
				if (!IsDigit(c))
				{
					return ScanState.Error;
				}
				while (IsDigit(c))
				{
					c = this.Next();
				}
				flags = CellReferenceFlags.Row | CellReferenceFlags.RowIsRelative | CellReferenceFlags.Range;
				if (!lastIsAbsolute)
				{
					flags |= CellReferenceFlags.LastRowIsRelative;
				}
			}
			// A reference followed directly by a name character or '$', as in "$A1B" or "A1$", is
			// an Error.
			if (this.IsNameChar(c, false) || c == '$')
			{
				return ScanState.Error;
			}
			int first = 0;
			int second = 0;
			// Out-of-range results are not always errors. A column range with a relative first
			// column, such as "XFE:XFF", is rescanned from tokenStart as a Name that stops at the
			// ':'. A single cell with both parts relative, such as "ABC2000000", becomes a Name
			// with Position left where it is. Every other failure is an Error.
			if (!this.TryResolveA1Reference(flags, tokenStart, Position, out first, out second))
			{
				if ((flags & CellReferenceFlags.Range) == CellReferenceFlags.Range)
				{
					if ((flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
					{
						if ((flags & CellReferenceFlags.ColumnIsRelative) != CellReferenceFlags.ColumnIsRelative)
						{
							return ScanState.Error;
						}
						Position = tokenStart;
						return ScanState.Name;
					}
					return ScanState.Error;
				}
				if ((flags & (CellReferenceFlags.RowIsRelative | CellReferenceFlags.ColumnIsRelative)) != (CellReferenceFlags.RowIsRelative | CellReferenceFlags.ColumnIsRelative))
				{
					return ScanState.Error;
				}
				return ScanState.Name;
			}
			this.AddReferenceToken(TokenKind.Reference, (int)flags, first, second);
			return ScanState.TokenStart;
		}
		/// <summary>
		/// Reads one or two parts. Each part is 'R' or 'C' followed by nothing (relative offset 0),
		/// a bracketed signed offset (relative) or digits (absolute). "R1C1" and "RC[-1]" are
		/// cells, and "R1:R3" and "C[1]:C[2]" are ranges. A lone "R2" or "C[1]" is widened to a
		/// one-row or one-column range. first and second hold the row and column of a cell, or the
		/// two ends of a range.
		/// </summary>
		private ScanState ScanR1C1Reference()
		{
			CellReferenceFlags flags = CellReferenceFlags.Empty;
			bool isFirst = true;
			bool hasBracket = false;
			bool isComplete = false;
			int first = 0;
			int second = 0;
			bool isRelative;
			bool isRow;
			char c;
			while (true)
			{
				isRelative = false;
				isRow = false;
				c = this.Current();
				if (c == 'R' || c == 'r')
				{
					isRow = true;
				}
				// A bare R or C sets hasNumber false, which leaves first or second at its initial
				// 0, meaning no offset.
				c = this.Next();
				bool hasNumber = true;
				if (c == '[')
				{
					hasBracket = true;
					isRelative = true;
					c = this.Next();
					if (!IsDigit(c) && (c != '-' || !IsDigit(this.Peek(1))))
					{
						return ScanState.Error;
					}
				}
				else if (!IsDigit(c))
				{
					isRelative = true;
					hasNumber = false;
				}
				if (hasNumber)
				{
					int numberStart = Position;
					do
					{
						c = this.Next();
					}
					while (IsDigit(c));
					if (isFirst)
					{
						first = ParseR1C1Offset(this.chars, numberStart, Position, isRelative);
					}
					else
					{
						second = ParseR1C1Offset(this.chars, numberStart, Position, isRelative);
					}
					if (isRelative)
					{
						if (c != ']')
						{
							return ScanState.Error;
						}
						c = this.Next();
					}
				}
				if (isRow)
				{
					flags |= CellReferenceFlags.Row;
					if (isRelative)
					{
						// In a range, the second part's relativity goes to the Last* flags. For
						// the column half of a cell, Range is not set, so it takes
						// ColumnIsRelative instead.
						if (isFirst || (flags & CellReferenceFlags.Range) != CellReferenceFlags.Range)
						{
							flags |= CellReferenceFlags.RowIsRelative;
						}
						else
						{
							flags |= CellReferenceFlags.LastRowIsRelative;
						}
					}
				}
				else
				{
					flags |= CellReferenceFlags.Column;
					if (isRelative)
					{
						if (isFirst || (flags & CellReferenceFlags.Range) != CellReferenceFlags.Range)
						{
							flags |= CellReferenceFlags.ColumnIsRelative;
						}
						else
						{
							flags |= CellReferenceFlags.LastColumnIsRelative;
						}
					}
				}
				if (!isFirst)
				{
					isComplete = true;
					break;
				}
				isFirst = false;
				// A row part followed directly by 'C' is the first half of a cell such as "R2C3",
				// so the loop reads the column part next without consuming anything.
				if ((c == 'C' || c == 'c') && isRow)
				{
					continue;
				}
				if (c != ':')
				{
					break;
				}
				// A ':' only joins a range when the next part has the same letter. "R1:C1" stops
				// here with c set to ':', so the part read so far is handled on its own.
				char next = this.Peek(1);
				if (isRow ? (next == 'R' || next == 'r') : (next == 'C' || next == 'c'))
				{
					flags |= CellReferenceFlags.Range;
					this.Advance(1);
					continue;
				}
				c = ':';
				break;
			}
			// A single part not followed by a name character becomes a range of itself. "R2" gives
			// first = second = 1 with Row and Range set, and a relative "C[1]" also gets
			// LastColumnIsRelative.
			if (!isComplete && !this.IsNameChar(c, false))
			{
				flags |= CellReferenceFlags.Range;
				second = first;
				if (isRelative)
				{
					if ((flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
					{
						flags |= CellReferenceFlags.LastRowIsRelative;
					}
					else
					{
						flags |= CellReferenceFlags.LastColumnIsRelative;
					}
				}
			}
			// Ranges are rewound to tokenStart before becoming a Name. A bracketed part, as in
			// "R[1]C[1]x", makes the text an Error. Other text, such as "Rate" (read as R followed
			// by the name character 'a'), becomes a Name that continues from Position.
			if (c == '!' || this.IsNameChar(c, false) || !IsValidR1C1Reference(flags, first, second))
			{
				if ((flags & CellReferenceFlags.Range) == CellReferenceFlags.Range)
				{
					Position = tokenStart;
					return ScanState.Name;
				}
				if (hasBracket)
				{
					return ScanState.Error;
				}
				return ScanState.Name;
			}
			if (!this.context.IsR1C1)
			{
				return ScanState.Error;
			}
			this.AddReferenceToken(TokenKind.Reference, (int)flags, first, second);
			return ScanState.TokenStart;
		}
		/// <summary>
		/// Consumes name characters from Position and emits one Name spanning from tokenStart,
		/// which may lie before Position when another scanner has already read part of the word. It
		/// stops at the first delimiter, so "Sheet1!A1" yields the Name "Sheet1" and leaves '!' for
		/// TryReadSeparator.
		/// </summary>
		private ScanState ScanName()
		{
			for (char c = this.Current(); this.IsNameChar(c, false); c = this.Next())
			{
			}
			this.AddToken(TokenKind.Name, 0);
			return ScanState.TokenStart;
		}
		/// <summary>
		/// Builds NumberFlags as it reads: Integer for leading digits, Dot once the decimal
		/// separator is read, Decimal for digits after it, and Exponent for an e/E part. The flags
		/// become the Number token's value: "12.5" gives Integer|Dot|Decimal, ".5" gives
		/// Dot|Decimal and "3." gives Integer|Dot. Digits followed by ':' become a row-range
		/// Reference instead.
		/// </summary>
		private ScanState ScanNumber()
		{
			NumberFlags flags = NumberFlags.None;
			bool lastIsRelative = true;
			bool readFraction;
			bool readExponent = false;
			char c = this.Current();
			if (c == this.context.DecimalSeparator)
			{
				// A context.DecimalSeparator character not followed by a digit at the start of a token stands
				// alone as a Dot token, not a number.
				if (!IsDigit(this.Peek(1)) && Position == tokenStart)
				{
					this.Next();
					this.AddToken(TokenKind.Dot, 0);
					return ScanState.TokenStart;
				}
				readFraction = true;
			}
			else
			{
				do
				{
					flags |= NumberFlags.Integer;
					c = this.Next();
				}
				while (IsDigit(c));
				if (c == this.context.DecimalSeparator)
				{
					readFraction = true;
				}
				else if (c == 'e' || c == 'E')
				{
					readFraction = false;
					readExponent = true;
				}
				else if (c == ':')
				{
					// Only the last row may carry '$': "1:$3" clears lastIsRelative and skips the
					// '$'. The first row is always stored as relative.
					c = this.Peek(1);
					if (IsDigit(c))
					{
						this.Advance(1);
					}
					else if (c == '$' && IsDigit(this.Peek(2)))
					{
						lastIsRelative = false;
						this.Advance(2);
					}
					do
					{
						c = this.Next();
					}
					while (IsDigit(c));
					CellReferenceFlags referenceFlags = CellReferenceFlags.Row | CellReferenceFlags.RowIsRelative | CellReferenceFlags.Range;
					if (lastIsRelative)
					{
						referenceFlags |= CellReferenceFlags.LastRowIsRelative;
					}
					int first = 0;
					int second = 0;
					if (!this.TryResolveA1Reference(referenceFlags, tokenStart, Position, out first, out second))
					{
						return ScanState.Error;
					}
					this.AddReferenceToken(TokenKind.Reference, (int)referenceFlags, first, second);
					return ScanState.TokenStart;
				}
				else
				{
					readFraction = false;
				}
			}
			if (readFraction)
			{
				while (true)
				{
					flags |= NumberFlags.Dot;
					c = this.Next();
					if (!IsDigit(c))
					{
						break;
					}
					flags |= NumberFlags.Decimal;
				}
				readExponent = c == 'e' || c == 'E';
			}
			// After e or E there must be a digit, or a sign followed by a digit. So "1E" and "1E+"
			// are Errors, while "1E+3" is read whole.
			if (readExponent)
			{
				flags |= NumberFlags.Exponent;
				c = this.Next();
				if (!IsDigit(c))
				{
					if ((c != '+' && c != '-') || !IsDigit(this.Next()))
					{
						return ScanState.Error;
					}
				}
				for (c = this.Next(); IsDigit(c); c = this.Next())
				{
				}
			}
			this.AddToken(TokenKind.Number, (int)flags);
			return ScanState.TokenStart;
		}
		/// <summary>
		/// Matches TRUE or FALSE in any letter case and emits Logical with value 1 or 0.
		/// Remaining() is checked first, so the whole word must lie within the input.
		/// </summary>
		private ScanState ScanLogical()
		{
			if (char.ToLower(this.Current()) == 't')
			{
				if (this.Remaining() >= 4 && char.ToLower(this.Peek(1)) == 'r' && char.ToLower(this.Peek(2)) == 'u' && char.ToLower(this.Peek(3)) == 'e')
				{
					this.Advance(4);
					char c = this.Current();
					if (this.IsNameChar(c, false) || c == '(')
					{
						return ScanState.Name;
					}
					this.AddToken(TokenKind.Logical, 1);
					return ScanState.TokenStart;
				}
			}
			else
			{
				if (this.Remaining() >= 5 && char.ToLower(this.Peek(1)) == 'a' && char.ToLower(this.Peek(2)) == 'l' && char.ToLower(this.Peek(3)) == 's' && char.ToLower(this.Peek(4)) == 'e')
				{
					this.Advance(5);
					char c2 = this.Current();
					if (this.IsNameChar(c2, false) || c2 == '(')
					{
						return ScanState.Name;
					}
					this.AddToken(TokenKind.Logical, 0);
					return ScanState.TokenStart;
				}
			}
			// A T or F word that is not TRUE/FALSE may still be a cell reference such as "TA1", so
			// with context.ReadsCellReferences and without context.IsR1C1 it is retried as a reference. TRUE or FALSE
			// followed by a name character or '(' becomes a Name, e.g. a function call.
			if (this.context.ReadsCellReferences && !this.context.IsR1C1)
			{
				return ScanState.Reference;
			}
			return ScanState.Name;
		}
		/// <summary>
		/// Reads past '#' and matches one error literal in any letter case: #NAME?, #NULL!, #NUM!,
		/// #N/A, #DIV/0!, #REF!, #VALUE!, #GETTING_DATA, #SPILL! or #CALC!. It emits an Error token
		/// whose value differs for each literal. Any other text after '#' is a scan Error, so
		/// Tokenize returns null.
		/// </summary>
		private ScanState ScanErrorSymbol()
		{
			char c = char.ToLower(this.Next());
			if (c == 'n')
			{
				c = char.ToLower(this.Next());
				if (c == 'a')
				{
					if (this.Remaining() >= 4 && char.ToLower(this.Peek(1)) == 'm' && char.ToLower(this.Peek(2)) == 'e' && this.Peek(3) == '?')
					{
						this.Advance(4);
						this.AddToken(TokenKind.Error, 5);
						return ScanState.TokenStart;
					}
				}
				else if (c == 'u')
				{
					c = char.ToLower(this.Next());
					if (c == 'l')
					{
						if (this.Remaining() >= 3 && char.ToLower(this.Peek(1)) == 'l' && char.ToLower(this.Peek(2)) == '!')
						{
							this.Advance(3);
							this.AddToken(TokenKind.Error, 1);
							return ScanState.TokenStart;
						}
					}
					else if (c == 'm' && char.ToLower(this.Peek(1)) == '!')
					{
						this.Advance(2);
						this.AddToken(TokenKind.Error, 6);
						return ScanState.TokenStart;
					}
				}
				else if (c == '/' && char.ToLower(this.Peek(1)) == 'a')
				{
					this.Advance(2);
					this.AddToken(TokenKind.Error, 7);
					return ScanState.TokenStart;
				}
			}
			else if (c == 'd')
			{
				if (this.Remaining() >= 6 && char.ToLower(this.Peek(1)) == 'i' && char.ToLower(this.Peek(2)) == 'v' && this.Peek(3) == '/' && this.Peek(4) == '0' && this.Peek(5) == '!')
				{
					this.Advance(6);
					this.AddToken(TokenKind.Error, 2);
					return ScanState.TokenStart;
				}
			}
			else if (c == 'r')
			{
				if (this.Remaining() >= 4 && char.ToLower(this.Peek(1)) == 'e' && char.ToLower(this.Peek(2)) == 'f' && char.ToLower(this.Peek(3)) == '!')
				{
					this.Advance(4);
					this.AddToken(TokenKind.Error, 4);
					return ScanState.TokenStart;
				}
			}
			else if (c == 'v')
			{
				if (this.Remaining() >= 6 && char.ToLower(this.Peek(1)) == 'a' && char.ToLower(this.Peek(2)) == 'l' && char.ToLower(this.Peek(3)) == 'u' && char.ToLower(this.Peek(4)) == 'e' && this.Peek(5) == '!')
				{
					this.Advance(6);
					this.AddToken(TokenKind.Error, 3);
					return ScanState.TokenStart;
				}
			}
			else if (c == 'g')
			{
				// The twelve characters compared start at the 'g' itself, because the Next above
				// left Position on it.
				if (this.Remaining() >= 12 && string.Equals(new string(this.chars, this.Position, 12), "getting_data", StringComparison.OrdinalIgnoreCase))
				{
					this.Advance(12);
					this.AddToken(TokenKind.Error, 8);
					return ScanState.TokenStart;
				}
			}
			else if (c == 's')
			{
				if (this.Remaining() >= 6 && char.ToLower(this.Peek(1)) == 'p' && char.ToLower(this.Peek(2)) == 'i' && char.ToLower(this.Peek(3)) == 'l' && char.ToLower(this.Peek(4)) == 'l' && char.ToLower(this.Peek(5)) == '!')
				{
					this.Advance(6);
					this.AddToken(TokenKind.Error, 9);
					return ScanState.TokenStart;
				}
			}
			else if (c == 'c' && this.Remaining() >= 5 && char.ToLower(this.Peek(1)) == 'a' && char.ToLower(this.Peek(2)) == 'l' && char.ToLower(this.Peek(3)) == 'c' && char.ToLower(this.Peek(4)) == '!')
			{
				this.Advance(5);
				this.AddToken(TokenKind.Error, 10);
				return ScanState.TokenStart;
			}
			return ScanState.Error;
		}
		/// <summary>
		/// Finds the closing quote of an ordinary string. A quote right after a backslash does not
		/// close it, and a doubled quote is part of the text, so "a""b" is one Text token with
		/// value 0. Reaching the end of input without a closing quote is an Error. The token
		/// records only the span, quotes included.
		/// </summary>
		private ScanState ScanString()
		{
			while (true)
			{
				char c = this.Next();
				while (c != '"' && Position < this.chars.Length - 1)
				{
					c = this.Next();
				}
				if (c != '"')
				{
					return ScanState.Error;
				}
				if (Position > tokenStart && this.chars[Position - 1] == '\\')
				{
					continue;
				}
				c = this.Next();
				if (c != '"')
				{
					break;
				}
			}
			this.AddToken(TokenKind.Text, 0);
			return ScanState.TokenStart;
		}
		/// <summary>
		/// Unlike ScanString, a doubled quote ends the text here. A quote counts as escaped only
		/// when an odd number of backslashes come before it, so "a\"b" carries on past the inner
		/// quote while "a\\" closes. The Text value 1 sets these tokens apart from ordinary
		/// strings.
		/// </summary>
		private ScanState ScanRegexString()
		{
			char c = this.Next();
			while ((c != '"' || this.IsEscapedQuote()) && Position < this.chars.Length - 1)
			{
				c = this.Next();
			}
			if (c != '"')
			{
				return ScanState.Error;
			}
			// The loop leaves Position on the closing quote, so this steps past it before the
			// token is recorded.
			this.Advance(1);
			this.AddToken(TokenKind.Text, 1);
			return ScanState.TokenStart;
		}
		/// <summary>
		/// Reads a single-quoted name such as 'My Sheet', where a doubled quote carries the text
		/// on. When '!' follows, it is folded into the same Name token, so no separate Exclamation
		/// token is emitted for it.
		/// </summary>
		private ScanState ScanStringName()
		{
			char c;
			do
			{
				c = this.Next();
				while (c != '\'' && Position < this.chars.Length - 1)
				{
					c = this.Next();
				}
				if (c != '\'')
				{
					return ScanState.Error;
				}
				c = this.Next();
			}
			while (c == '\'');
			if (c == '!')
			{
				this.Advance(1);
				this.AddToken(TokenKind.Name, 0);
			}
			else
			{
				this.AddToken(TokenKind.Name, 0);
			}
			return ScanState.TokenStart;
		}
		/// <summary>
		/// Entered on '['. It handles special items such as "[#Data]" (any letter case, mapped to
		/// TableItemFlags) and an empty "[]" (value 32). It also handles '@' items, which are split
		/// into bracket, '@', column and range tokens, and plain or apostrophe-led columns read up
		/// to the first ']'. A nested "[[A]:[B]]" emits LeftBracket for the outer '[' and returns
		/// TableItem for the inner one, and the outer ']' later becomes a RightBracket in
		/// ScanTokenStart.
		/// </summary>
		private ScanState ScanTableItem()
		{
			TableItemFlags kind = TableItemFlags.Column;
			char c = this.Next();
			if (c == '#')
			{
				// start skips the '#', so for "[#This Row]" the lowered text compared is "this
				// row". The token still covers both brackets.
				int start = this.Position + 1;
				if (!this.SkipTo(']'))
				{
					return ScanState.Error;
				}
				string text = new string(this.chars, start, this.Position - start).ToLowerInvariant();
				if (text == "all")
				{
					kind = TableItemFlags.All;
				}
				else if (text == "data")
				{
					kind = TableItemFlags.Data;
				}
				else if (text == "headers")
				{
					kind = TableItemFlags.Headers;
				}
				else if (text == "totals")
				{
					kind = TableItemFlags.Totals;
				}
				else if (text == "this row")
				{
					kind = TableItemFlags.ThisRow;
				}
				else
				{
					return ScanState.Error;
				}
				this.Advance(1);
				this.AddToken(TokenKind.TableItem, (int)kind);
				return ScanState.TokenStart;
			}
			// HasContentBefore skips spaces, so "[ ]" counts as empty and Position ends on its
			// ']'.
			if (!this.HasContentBefore(']'))
			{
				c = this.Current();
				if (c == ']')
				{
					this.Advance(1);
					this.AddToken(TokenKind.TableItem, 32);
					return ScanState.TokenStart;
				}
				return ScanState.Error;
			}
			c = this.Current();
			if (c == '[')
			{
				this.AddTokenAt(tokenStart, tokenStart + 1, TokenKind.LeftBracket, 0);
				tokenStart = Position;
				return ScanState.TableItem;
			}
			if (c == '@')
			{
				this.AddTokenAt(tokenStart, tokenStart + 1, TokenKind.LeftBracket, 0);
				this.AddTokenAt(Position, Position + 1, TokenKind.TableItem, 16);
				// Inside an '@' item, spaces between parts are skipped, ':' becomes a Range token,
				// ']' closes the item, and anything else is one column read by ScanTableColumn.
				// Reaching the end of input inside the brackets is an Error.
				this.Advance(1);
				while (true)
				{
					c = this.Current();
					while (c == ' ')
					{
						c = this.Next();
					}
					if (c == EndOfInput)
					{
						return ScanState.Error;
					}
					if (c == ']')
					{
						this.AddTokenAt(Position, Position + 1, TokenKind.RightBracket, 0);
						this.Advance(1);
						return ScanState.TokenStart;
					}
					if (c == ':')
					{
						this.AddTokenAt(Position, Position + 1, TokenKind.Range, 0);
						this.Advance(1);
					}
					else
					{
						tokenStart = Position;
						ScanState state = this.ScanTableColumn();
						if (state == ScanState.Error)
						{
							return state;
						}
					}
				}
			}
			// Text starting with an apostrophe is read up to the next ']' without further checks.
			// It yields a TableItem with value 0 rather than the 32 used for other columns.
			if (c == '\'')
			{
				char terminator = ']';
				char current = c;
				while (current != terminator && current != EndOfInput)
				{
					current = this.Next();
				}
				if (current == terminator)
				{
					this.Advance(1);
					this.AddToken(TokenKind.TableItem, 0);
					return ScanState.TokenStart;
				}
				return ScanState.Error;
			}
			// A plain column is everything up to the first ']', emitted as one TableItem that
			// includes the brackets.
			if (!this.SkipTo(']'))
			{
				return ScanState.Error;
			}
			this.Advance(1);
			this.AddToken(TokenKind.TableItem, 32);
			return ScanState.TokenStart;
		}
		/// <summary>
		/// Reads one column inside an '@' item, starting at tokenStart. A bracketed "[Col A]" runs
		/// to its ']' and includes it. Bare text runs to ':' or ']'. Before ':' it emits the column
		/// plus a Range token and steps past the ':'. Before ']' it trims trailing spaces and
		/// leaves the ']' for the caller's loop. Spaces next to ':', or the end of input, make it
		/// an Error.
		/// </summary>
		private ScanState ScanTableColumn()
		{
			char c = this.Current();
			ScanState result;
			if (c == '[')
			{
				if (!this.SkipTo(']'))
				{
					result = ScanState.Error;
					return result;
				}
				this.Advance(1);
				this.AddToken(TokenKind.TableItem, 32);
				result = ScanState.TokenStart;
			}
			else
			{
				// The first character is skipped unchecked because the caller has already ruled
				// out space, ':', ']' and the end of input.
				c = this.Next();
				while (c != ':' && c != ']' && c != EndOfInput)
				{
					c = this.Next();
				}
				if (c == ':')
				{
					if (this.chars[Position - 1] == ' ' || this.Peek(1) == ' ')
					{
						result = ScanState.Error;
						return result;
					}
					this.AddTokenAt(tokenStart, Position, TokenKind.TableItem, 32);
					this.AddTokenAt(Position, Position + 1, TokenKind.Range, 0);
					this.Advance(1);
					result = ScanState.TokenStart;
				}
				else
				{
					if (c != ']')
					{
						result = ScanState.Error;
						return result;
					}
					// end starts on the character before ']' and backs over spaces, so "[@Col  ]"
					// yields a column of just "Col".
					int end = Position - 1;
					while (end > tokenStart && this.chars[end] == ' ')
					{
						end--;
					}
					this.AddTokenAt(tokenStart, end + 1, TokenKind.TableItem, 32);
					result = ScanState.TokenStart;
				}
			}
			return result;
		}
		/// <summary>
		/// AddToken spans tokenStart to Position. AddTokenAt takes an explicit span, which lets the
		/// table scanners emit several tokens from one pass.
		/// </summary>
		private void AddTokenAt(int start, int end, TokenKind kind, int value = 0)
		{
			this.tokens.Add(new FormulaToken(kind, value, start, end - start));
		}
		private void AddToken(TokenKind kind, int value = 0)
		{
			this.tokens.Add(new FormulaToken(kind, value, tokenStart, Position - tokenStart));
		}
		/// <summary>
		/// Stores the resolved first and second numbers, with the reference flags as the token's
		/// value.
		/// </summary>
		private void AddReferenceToken(TokenKind kind, int flags, int first, int second)
		{
			this.tokens.Add(new FormulaToken(kind, flags, tokenStart, Position - tokenStart, first, second));
		}
		/// <summary>
		/// Past the last character, Position is clamped to chars.Length and EndOfInput is returned.
		/// Loops that keep calling Next therefore stop there instead of running off the array.
		/// </summary>
		private char Next()
		{
			this.Position++;
			if (this.Position >= this.chars.Length)
			{
				this.Position = this.chars.Length;
				return EndOfInput;
			}
			return this.chars[this.Position];
		}
		/// <summary>
		/// Leaves Position on the terminator when found, or at the end of input otherwise, and does
		/// not consume the terminator.
		/// </summary>
		private bool SkipTo(char terminator)
		{
			char c = this.Current();
			while (c != terminator && c != EndOfInput)
			{
				c = this.Next();
			}
			return c == terminator;
		}
		/// <summary>
		/// True only when the last emitted token is a Name whose characters equal
		/// RegexFunctionName, ignoring case. Any token in between, including '(', makes it false.
		/// </summary>
		private bool IsAfterRegexFunction()
		{
			if (this.tokens.Count == 0)
			{
				return false;
			}
			FormulaToken last = this.tokens[this.tokens.Count - 1];
			if (last.Kind != TokenKind.Name || last.Length != RegexFunctionName.Length)
			{
				return false;
			}
			for (int i = 0; i < last.Length; i++)
			{
				if (char.ToLower(this.chars[last.Start + i]) != RegexFunctionName[i])
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Counts the backslashes directly before Position, going back no further than the first
		/// character after the opening quote. One or three mean the quote is escaped; zero or two
		/// mean it closes the text.
		/// </summary>
		private bool IsEscapedQuote()
		{
			int count = 0;
			for (int i = this.Position - 1; i >= this.tokenStart + 1; i--)
			{
				if (this.chars[i] != '\\')
				{
					break;
				}
				count++;
			}
			return count % 2 == 1;
		}
		/// <summary>
		/// Skips spaces only. It is true when a character other than a space, the terminator or the
		/// end of input is reached, with Position left on that character.
		/// </summary>
		private bool HasContentBefore(char terminator)
		{
			char c = this.Current();
			while (c != terminator && c != EndOfInput)
			{
				if (c != ' ')
				{
					break;
				}
				c = this.Next();
			}
			return c != terminator && c != EndOfInput;
		}
		/// <summary>
		/// Moves Position without bounds checks, in either direction. Reads go through Current and
		/// Peek, which return EndOfInput outside the array.
		/// </summary>
		private void Advance(int count = 1)
		{
			this.Position += count;
		}
		private char Current()
		{
			if (this.Position >= this.chars.Length)
			{
				return EndOfInput;
			}
			return this.chars[this.Position];
		}
		/// <summary>
		/// Looks relative to Position without moving it; any index outside the array gives
		/// EndOfInput.
		/// </summary>
		private char Peek(int offset)
		{
			int index = this.Position + offset;
			if (index < 0 || index >= this.chars.Length)
			{
				return EndOfInput;
			}
			return this.chars[index];
		}
		private int Remaining()
		{
			return this.chars.Length - this.Position;
		}
		/// <summary>
		/// ASCII only, unlike the char.IsLetter and char.IsNumber calls in TryResolveA1Reference.
		/// </summary>
		private static bool IsLetter(char c)
		{
			return (c >= 'A' && c <= 'Z') || (c >= 'a' && !(c > 'z'));
		}
		private static bool IsDigit(char c)
		{
			return c >= '0' && !(c > '9');
		}
		/// <summary>
		/// At the start of a name, only ASCII letters, '_' and characters above 127 qualify. After
		/// that any character outside delimiters counts, so digits, '?' and '\' carry a name on.
		/// </summary>
		private bool IsNameChar(char c, bool atStart)
		{
			if (atStart)
			{
				if (c > 127 || c == '_' || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
				{
					return true;
				}
				return false;
			}
			return !delimiters.Contains(c);
		}
		private static bool IsWhitespace(char c)
		{
			return c == ' ' || c == '\r' || c == '\n' || c == '\t';
		}
		/// <summary>
		/// Sentinel returned by Current, Next and Peek outside the array. It is also in delimiters,
		/// so name loops stop at the end of input.
		/// </summary>
		private const char EndOfInput = '\uffff';
		private char[] chars;
		/// <summary>
		/// Index of the character being scanned. It is not reset after a failed scan, so it shows
		/// where scanning stopped.
		/// </summary>
		public int Position;
		private ParseState context;
		private static readonly HashSet<char> delimiters;
		/// <summary>
		/// Start of the token being scanned. It is set by ScanTokenStart and the table scanners,
		/// and kept while one scanner hands over to another so the final token covers the whole
		/// text.
		/// </summary>
		private int tokenStart;
		private readonly List<FormulaToken> tokens = new List<FormulaToken>();
		private const string RegexFunctionName = "regex";
		static FormulaTokenizer()
		{
			// Characters that end a name: operators, separators, brackets, quotes and whitespace,
			// with space and the EndOfInput sentinel added separately.
			delimiters = new HashSet<char>("+-*/%^&=><.:,;#!$@|`~()[]{}'\"\r\n\t".ToCharArray());
			delimiters.Add(' ');
			delimiters.Add('\uffff');
		}
	}
}
