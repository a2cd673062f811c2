/*
 * Turns a formula held as a char array into a flat list of ParseToken values, or rewrites its A1
 * cell references as R1C1 text, using one character-driven state machine. Tokenize and
 * ConvertToR1C1 reset the shared cursor fields and call Parse. Parse loops on a ParserState and
 * hands each state to a Read method, which moves _position (some rewind it to _tokenStart to retry
 * the text as another kind) and returns the next state. The Add helpers check _format: in token
 * mode they record spans into _text, and in conversion mode AddReference splices R1C1 text into
 * _output. All scan state lives in instance fields that each call overwrites.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Documents.Excel.Resources;

#nullable disable
namespace GrapeCity.Documents.Excel
{
	internal class FormulaTokenizer
	{
		/// <summary>
		/// Reused result list: Tokenize clears and returns this same instance, so a list from an
		/// earlier call changes when the next call runs.
		/// </summary>
		private readonly List<ParseToken> _tokens = new List<ParseToken>();

		/// <summary>
		/// Reused result of ConvertToR1C1, cleared at the start of each conversion in the same way
		/// as _tokens.
		/// </summary>
		private readonly List<char> _output = new List<char>();

		/// <summary>
		/// Formula being scanned; the start and length of every token index into this array.
		/// </summary>
		private char[] _text;

		private ParseState _state;

		/// <summary>
		/// Scan cursor. Next clamps it to _text.Length, but Advance does not, so Current and Peek
		/// test the bounds and return the sentinel past the end.
		/// </summary>
		private int _position;

		/// <summary>
		/// Start of the token being read. ReadTokenStart sets it on each pass; the Add helpers
		/// measure token spans from it, and readers reset _position to it to reread the text as a
		/// name.
		/// </summary>
		private int _tokenStart;

		/// <summary>
		/// Conversion mode only: source characters before this index have already been written to
		/// _output, either verbatim or as rewritten references.
		/// </summary>
		private int _copiedUpTo;

		private FormulaFormat _format;

		/// <summary>
		/// Tokenize takes this from the parse state and ConvertToR1C1 resets it to FormatContext.e;
		/// ReadTableItem compares it with FormatContext.e to pick English or localized table
		/// keywords.
		/// </summary>
		private FormatContext _culture = FormatContext.e;

		/// <summary>
		/// Characters that end a name after its first character. SharedDelimiters is the same set
		/// minus ':', '[' and ']', so in shared mode those three can appear inside a name.
		/// </summary>
		private static readonly HashSet<char> Delimiters;

		private static readonly HashSet<char> SharedDelimiters;

		/// <summary>
		/// Sentinel that Current, Next and Peek return past the end of _text; other methods compare
		/// against its numeric value 65535.
		/// </summary>
		private const char EndOfText = '\uFFFF';

		static FormulaTokenizer()
		{
			Delimiters = new HashSet<char>("+-*/%^&=><:,;#!$@|`~()[]{}'\"\r\n\t".ToCharArray());
			SharedDelimiters = new HashSet<char>("+-*/%^&=><,;#!$@|`~(){}'\"\r\n\t".ToCharArray());
			Delimiters.Add(' ');
			// Space and the sentinel are added here, so both stop a name and end-of-text never
			// counts as a name character.
			Delimiters.Add('\uFFFF');
			SharedDelimiters.Add(' ');
			SharedDelimiters.Add('\uFFFF');
		}

		/// <summary>
		/// Returns null when Parse reaches an error state, even though _tokens may already hold the
		/// tokens read before the failure.
		/// </summary>
		public IList<ParseToken> Tokenize(char[] formula, ParseState state)
		{
			_text = formula;
			_state = state;
			_position = 0;
			_tokens.Clear();
			_culture = state.Context;
			if (Parse(FormulaFormat.ToToken))
			{
				return _tokens;
			}
			return null;
		}

		/// <summary>
		/// The culture is fixed to FormatContext.e, so table keywords are matched against the
		/// English list in this mode.
		/// </summary>
		public IList<char> ConvertToR1C1(char[] formula, ParseState state)
		{
			_text = formula;
			_state = state;
			_copiedUpTo = 0;
			_position = 0;
			_output.Clear();
			_culture = FormatContext.e;
			if (Parse(FormulaFormat.ToR1C1))
			{
				// AddReference copies text only up to each reference, so whatever follows the last
				// reference is appended here; a formula with no references is copied whole.
				if (_copiedUpTo < _text.Length)
				{
					for (int i = _copiedUpTo; i < _text.Length; i++)
					{
						_output.Add(_text[i]);
					}
				}
				return _output;
			}
			return null;
		}

		/// <summary>
		/// Runs until a reader returns End (true) or a state with no case here, such as Error
		/// (false).
		/// </summary>
		private bool Parse(FormulaFormat format)
		{
			_format = format;
			ParserState state = ParserState.TokenStart;
			while (true)
			{
				switch (state)
				{
				case ParserState.End:
					return true;
				case ParserState.TokenStart:
					state = ReadTokenStart();
					continue;
				// Cell reference text is read as R1C1 when _state.IsArray is set and as A1
				// otherwise.
				case ParserState.CellReference:
					if (_state.IsArray)
					{
						state = ReadR1C1Reference();
					}
					else
					{
						state = ReadA1Reference();
					}
					continue;
				case ParserState.Name:
					state = ReadName();
					continue;
				case ParserState.Number:
					state = ReadNumber();
					continue;
				case ParserState.Logical:
					state = ReadLogical();
					continue;
				case ParserState.ErrorSymbol:
					state = ReadError();
					continue;
				case ParserState.String:
					state = ReadString();
					continue;
				case ParserState.StringName:
					state = ReadQuotedName();
					continue;
				case ParserState.WorkbookIndex:
					state = ReadWorkbookIndex();
					continue;
				// TableItem breaks out of the switch so ReadTableItem runs below it, then the loop
				// continues with its result.
				case ParserState.TableItem:
					break;
				default:
					return false;
				}
				state = ReadTableItem();
			}
		}

		/// <summary>
		/// Single-character tokens are emitted here and the loop continues; for longer tokens it
		/// returns the state of the reader that will consume them, with _tokenStart marking their
		/// first character.
		/// </summary>
		private ParserState ReadTokenStart()
		{
			char c;
			while (true)
			{
				_tokenStart = _position;
				c = Current();
				// Digits are tested first, so any token starting with a digit goes to ReadNumber,
				// which also picks up row ranges such as 1:3.
				if (IsDigit(c))
				{
					return ParserState.Number;
				}
				if (_state.IsArray)
				{
					// In R1C1 mode R and C may start a reference and T and F may start TRUE or
					// FALSE; every other letter starts a name, and '$' is not special.
					if (IsLetter(c))
					{
						switch (c)
						{
						case 'R':
						case 'r':
						case 'C':
						case 'c':
							return ParserState.CellReference;
						case 'T':
						case 't':
						case 'F':
						case 'f':
							return ParserState.Logical;
						}
						return ParserState.Name;
					}
				}
				else if (IsLetter(c) || c == '$')
				{
					switch (c)
					{
					case 'T':
					case 't':
					case 'F':
					case 'f':
						return ParserState.Logical;
					}
					return ParserState.CellReference;
				}
				// A decimal separator begins a number such as .5, unless ':' follows, where ".:"
				// is the trim-range operator handled by TryReadOperator.
				if (c == _state.DecimalSeparator && Peek(1) != ':')
				{
					return ParserState.Number;
				}
				// The list separator is tested before the fixed ';' case, so when ';' is the list
				// separator it becomes a Comma token, not a Semicolon.
				if (c == _state.ListSeparator)
				{
					Advance(1);
					AddCurrentToken(TokenKind.Comma);
					continue;
				}
				if (TryReadOperator(c))
				{
					continue;
				}
				switch (c)
				{
				case '(':
					Advance(1);
					AddCurrentToken(TokenKind.LeftParenthesis);
					continue;
				case ')':
					Advance(1);
					AddCurrentToken(TokenKind.RightParenthesis);
					continue;
				case '"':
					return ParserState.String;
				case '\'':
					return ParserState.StringName;
				case '_':
					return ParserState.Name;
				case ';':
					Advance(1);
					AddCurrentToken(TokenKind.Semicolon);
					continue;
				case '{':
					Advance(1);
					AddCurrentToken(TokenKind.LeftBrace);
					continue;
				case '}':
					Advance(1);
					AddCurrentToken(TokenKind.RightBrace);
					continue;
				case '[':
					return ParserState.WorkbookIndex;
				case ']':
					Advance(1);
					AddCurrentToken(TokenKind.RightBracket);
					continue;
				case '#':
					return ParserState.ErrorSymbol;
				case '@':
					Advance(1);
					AddCurrentToken(TokenKind.Single);
					continue;
				case '!':
					Advance(1);
					// A bare '!' becomes a Name token of subkind 2, the value every sheet-like
					// token ending in '!' uses.
					AddCurrentToken(TokenKind.Name, 2);
					continue;
				}
				// A run of whitespace is skipped and produces no token.
				if (IsWhitespace(c))
				{
					while (IsWhitespace(Next()))
					{
					}
					continue;
				}
				break;
			}
			if (c == 65535)
			{
				return ParserState.End;
			}
			// Only non-delimiter characters above 0x7F and '\' reach this test, since ASCII
			// letters, '_', digits and most symbols are handled above; they start a name, anything
			// else is an error.
			if (IsNameChar(c, true))
			{
				return ParserState.Name;
			}
			return ParserState.Error;
		}

		/// <summary>
		/// Emits one operator token and returns true, or returns false with nothing consumed.
		/// Subkinds are 1 to 7 for arithmetic and concatenation, 13 to 18 for comparisons, and 8
		/// for ranges plus 32 for a leading trim dot and 64 for a trailing one.
		/// </summary>
		private bool TryReadOperator(char c)
		{
			int trimFlags = 0;
			// For ".:." the flags sum to 8 + 32 + 64 = 104. The token span covers ".:" only,
			// because the trailing dot is skipped after the token is added.
			if (c == '.' && Peek(1) == ':')
			{
				trimFlags = 32;
				c = Next();
			}
			if (c == ':')
			{
				if (Peek(1) == '.')
				{
					trimFlags += 64;
				}
				Advance(1);
				AddCurrentToken(TokenKind.Range, 8 + trimFlags);
				if (Current() == '.')
				{
					Advance(1);
				}
				return true;
			}
			switch (c)
			{
			case '+':
				Advance(1);
				AddCurrentToken(TokenKind.Add, 1);
				return true;
			case '-':
				Advance(1);
				AddCurrentToken(TokenKind.Sub, 2);
				return true;
			case '*':
				Advance(1);
				AddCurrentToken(TokenKind.Mul, 3);
				return true;
			case '/':
				Advance(1);
				AddCurrentToken(TokenKind.Div, 4);
				return true;
			case '^':
				Advance(1);
				AddCurrentToken(TokenKind.Exp, 5);
				return true;
			case '%':
				Advance(1);
				AddCurrentToken(TokenKind.Per, 6);
				return true;
			case '&':
				Advance(1);
				AddCurrentToken(TokenKind.Concat, 7);
				return true;
			case '=':
				Advance(1);
				AddCurrentToken(TokenKind.EqualTo, 13);
				return true;
			case '<':
				// Two-character operators are checked before the one-character form, so "<>" and
				// "<=" are never split into two tokens.
				if (Peek(1) == '>')
				{
					Advance(2);
					AddCurrentToken(TokenKind.NotEqualTo, 14);
					return true;
				}
				if (Peek(1) == '=')
				{
					Advance(2);
					AddCurrentToken(TokenKind.LessThanOrEqualTo, 16);
					return true;
				}
				Advance(1);
				AddCurrentToken(TokenKind.LessThan, 15);
				return true;
			case '>':
				if (Peek(1) == '=')
				{
					Advance(2);
					AddCurrentToken(TokenKind.GreaterThanOrEqualto, 18);
					return true;
				}
				Advance(1);
				AddCurrentToken(TokenKind.GreaterThan, 17);
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Reads an optional '-' and decimal digits between start and end. Absolute values are
		/// turned from 1-based to 0-based: "5" gives 4 when isRelative is false, while "-3" gives
		/// -3 when it is true. No overflow check is made.
		/// </summary>
		private static int ParseInteger(char[] text, int start, int end, bool isRelative)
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
				value = value * 10 + (text[i] - 48);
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
		/// Rereads an A1 span, skipping '$' and separators, and fills the coordinates. A single
		/// cell puts the row in first and the column in second; a row or column range puts its
		/// start in first and its end in second. Returns false for a column at or above 16384 or a
		/// row outside 1 to 1048576.
		/// </summary>
		private bool TryParseA1Coordinates(CellReferenceFlags flags, int start, int end, out int first, out int second)
		{
			first = 0;
			second = 0;
			bool isFirst = true;
			while (start < end)
			{
				char c = _text[start];
				if (c == '$')
				{
					start++;
					c = _text[start];
				}
				// The column letters count in base 26 with A as 1. For "AB" that is 1, then 26 * 1
				// + 2 = 28, then 27 after the decrement.
				if (char.IsLetter(c))
				{
					bool isRelative = false;
					if ((flags & CellReferenceFlags.Range) == CellReferenceFlags.Range && !isFirst)
					{
						isRelative = (flags & CellReferenceFlags.LastColumnIsRelative) == CellReferenceFlags.LastColumnIsRelative;
					}
					else
					{
						isRelative = (flags & CellReferenceFlags.ColumnIsRelative) == CellReferenceFlags.ColumnIsRelative;
					}
					int column = 0;
					for (; start < end; start++)
					{
						c = _text[start];
						int letter;
						if (c >= 'a' && c <= 'z')
						{
							letter = c - 97;
						}
						else
						{
							if (c < 'A' || c > 'Z')
							{
								break;
							}
							letter = c - 65;
						}
						column = 26 * column + letter + 1;
					}
					column--;
					if (column >= 16384)
					{
						return false;
					}
					// A relative column is stored as an offset: _state.Count is subtracted. So "C"
					// with Count 1 stores 2 - 1 = 1.
					if (isRelative)
					{
						column -= _state.Count;
					}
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
					bool isRelative = false;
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
						c = _text[start];
						if (c < '0' || c > '9')
						{
							break;
						}
						row = row * 10 + (c - 48);
					}
					row--;
					if (row < 0 || row >= 1048576)
					{
						return false;
					}
					if (isRelative)
					{
						// A relative row is likewise stored as its 0-based row minus _state.Index;
						// "5" with Index 2 stores 4 - 2 = 2.
						row -= _state.Index;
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
					start++;
				}
			}
			return true;
		}

		/// <summary>
		/// Ranges check both ends as rows or as columns, and single cells check first as a row and
		/// second as a column. Relative offsets are checked by absolute value, so -3 and 3 both
		/// pass.
		/// </summary>
		private static bool IsValidR1C1Reference(CellReferenceFlags flags, int first, int second)
		{
			if ((flags & CellReferenceFlags.Range) == CellReferenceFlags.Range)
			{
				if ((flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
				{
					if (IsValidIndex(first, false, (flags & CellReferenceFlags.ColumnIsRelative) == CellReferenceFlags.ColumnIsRelative))
					{
						return IsValidIndex(second, false, (flags & CellReferenceFlags.LastColumnIsRelative) == CellReferenceFlags.LastColumnIsRelative);
					}
					return false;
				}
				if (IsValidIndex(first, true, (flags & CellReferenceFlags.RowIsRelative) == CellReferenceFlags.RowIsRelative))
				{
					return IsValidIndex(second, true, (flags & CellReferenceFlags.LastRowIsRelative) == CellReferenceFlags.LastRowIsRelative);
				}
				return false;
			}
			if (IsValidIndex(first, true, (flags & CellReferenceFlags.RowIsRelative) == CellReferenceFlags.RowIsRelative))
			{
				return IsValidIndex(second, false, (flags & CellReferenceFlags.ColumnIsRelative) == CellReferenceFlags.ColumnIsRelative);
			}
			return false;
		}

		private static bool IsValidIndex(int value, bool isRow, bool isRelative)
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
			else if (value < 0 || value >= 16384)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads the A1 forms: a cell such as A1, $A1, A$1 or $A$1, a column range such as A:C, and
		/// a row range such as 1:3, each optionally with ".:" or ":." trims. CompleteA1Reference
		/// emits the reference. Letter runs that cannot be a reference turn into names, or are
		/// reread as R1C1 when they start with R or C.
		/// </summary>
		private ParserState ReadA1Reference()
		{
			bool trimLeading = false;
			bool trimTrailing = false;
			bool lastIsAbsolute = false;
			CellReferenceFlags flags;
			char c = Current();
			if (c == '$')
			{
				c = Next();
				// '$' followed by digits can only begin an absolute row range such as $1:3, where
				// the first row stays absolute and the second is relative unless it also has '$'.
				if (IsDigit(c))
				{
					c = Next();
					while (IsDigit(c))
					{
						c = Next();
					}
					if (c == '.')
					{
						trimLeading = true;
						c = Next();
					}
					if (c != ':')
					{
						return ParserState.Number;
					}
					c = Next();
					if (c == '.')
					{
						trimTrailing = true;
						c = Next();
					}
					if (c == '$')
					{
						lastIsAbsolute = true;
						c = Next();
					}
					if (!IsDigit(c))
					{
						return ParserState.Error;
					}
					while (IsDigit(c))
					{
						c = Next();
					}
					flags = CellReferenceFlags.Row | CellReferenceFlags.Range;
					if (!lastIsAbsolute)
					{
						flags |= CellReferenceFlags.LastRowIsRelative;
					}
					return CompleteA1Reference(c, flags, trimLeading, trimTrailing);
				}
				if (!IsLetter(c))
				{
					return ParserState.Error;
				}
				do
				{
					c = Next();
				}
				while (IsLetter(c));
				// "$A1" keeps the column absolute and the row relative; the "$A$1" branch below
				// makes both absolute.
				if (IsDigit(c))
				{
					c = Next();
					while (IsDigit(c))
					{
						c = Next();
					}
					flags = CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.RowIsRelative;
					return CompleteA1Reference(c, flags, trimLeading, trimTrailing);
				}
				if (c == '$')
				{
					c = Next();
					if (!IsDigit(c))
					{
						return ParserState.Error;
					}
					c = Next();
					while (IsDigit(c))
					{
						c = Next();
					}
					flags = CellReferenceFlags.Row | CellReferenceFlags.Column;
					return CompleteA1Reference(c, flags, trimLeading, trimTrailing);
				}
				if (c == '.')
				{
					trimLeading = true;
					c = Next();
				}
				if (c != ':')
				{
					return ParserState.Error;
				}
				c = Next();
				if (c == '.')
				{
					trimTrailing = true;
					c = Next();
				}
				if (c == '$')
				{
					lastIsAbsolute = true;
					c = Next();
				}
				int lastStart = _position;
				while (IsLetter(c))
				{
					c = Next();
				}
				int lastLength = _position - lastStart;
				// A column range end must have 1 to 3 letters and must not run on into a name, a
				// function call or a sheet prefix.
				if (lastLength == 0 || lastLength > 3)
				{
					return ParserState.Error;
				}
				if (c == '(' || c == '!' || IsNameChar(c, false))
				{
					return ParserState.Error;
				}
				flags = CellReferenceFlags.Column | CellReferenceFlags.Range;
				if (!lastIsAbsolute)
				{
					flags |= CellReferenceFlags.LastColumnIsRelative;
				}
				return CompleteA1Reference(c, flags, trimLeading, trimTrailing);
			}
			// A start that is neither '$' nor a letter is read as a row range such as 1:3; without
			// ':' it steps back one character and hands over to number reading.
			if (!IsLetter(c))
			{
				c = Next();
				while (IsDigit(c))
				{
					c = Next();
				}
				if (c == '.')
				{
					trimLeading = true;
					c = Next();
				}
				if (c != ':')
				{
					Advance(-1);
					return ParserState.Number;
				}
				c = Next();
				if (c == '.')
				{
					trimTrailing = true;
					c = Next();
				}
				if (c == '$')
				{
					lastIsAbsolute = true;
					c = Next();
				}
				if (!IsDigit(c))
				{
					return ParserState.Error;
				}
				while (IsDigit(c))
				{
					c = Next();
				}
				flags = CellReferenceFlags.Row | CellReferenceFlags.RowIsRelative | CellReferenceFlags.Range;
				if (!lastIsAbsolute)
				{
					flags |= CellReferenceFlags.LastRowIsRelative;
				}
				return CompleteA1Reference(c, flags, trimLeading, trimTrailing);
			}
			do
			{
				c = Next();
			}
			while (IsLetter(c));
			// More than three leading letters cannot be a column, so "SUMX" is read as a name.
			if (_position - _tokenStart > 3)
			{
				return ParserState.Name;
			}
			if (IsDigit(c))
			{
				do
				{
					c = Next();
				}
				while (IsDigit(c));
				// A cell followed by '(', '!' or a name character is not a cell. "R1C1" stops on
				// 'C' after "R1" and is reread from R as an R1C1 reference; in A1 mode that reread
				// ends in Error unless the text fails the R1C1 checks and is read as a name.
				if (c == '(' || c == '!' || IsNameChar(c, false))
				{
					if (c != '.' || Peek(1) != ':')
					{
						if (char.ToLower(c) == 'c')
						{
							c = char.ToLower(_text[_tokenStart]);
							if (c == 'r')
							{
								_position = _tokenStart;
								return ReadR1C1Reference();
							}
						}
						return ParserState.Name;
					}
				}
				flags = CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.RowIsRelative | CellReferenceFlags.ColumnIsRelative;
				return CompleteA1Reference(c, flags, trimLeading, trimTrailing);
			}
			if (c == '$')
			{
				c = Next();
				if (!IsDigit(c))
				{
					return ParserState.Error;
				}
				c = Next();
				while (IsDigit(c))
				{
					c = Next();
				}
				flags = CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.ColumnIsRelative;
				return CompleteA1Reference(c, flags, trimLeading, trimTrailing);
			}
			// Letters not followed by digits, '$' or ':' are a name, except that text starting
			// with R or C that does not end at a separator, ')', an operator or end-of-text is
			// tried as R1C1, as in "RC[1]".
			if (c != ':' && (c != '.' || Peek(1) != ':'))
			{
				char first = char.ToLower(_text[_tokenStart]);
				bool endsHere = _state.ListSeparator == c || c == ')' || c == 65535 || IsOperator(c);
				if (first == 'r' || first == 'c')
				{
					if (!endsHere)
					{
						_position = _tokenStart;
						return ReadR1C1Reference();
					}
				}
				return ParserState.Name;
			}
			if (c == '.')
			{
				trimLeading = true;
				c = Next();
			}
			// rangeStart is the position of ':'; when the part after it is not a column, the
			// cursor goes back there, so the name token covers only the letters before ':'.
			int rangeStart = _position;
			c = Next();
			if (c == '.')
			{
				trimTrailing = true;
				c = Next();
			}
			lastIsAbsolute = false;
			if (c == '$')
			{
				lastIsAbsolute = true;
				c = Next();
			}
			int columnStart = _position;
			while (IsLetter(c))
			{
				c = Next();
			}
			int columnLength = _position - columnStart;
			if (columnLength == 0 || columnLength > 3)
			{
				_position = rangeStart;
				return ParserState.Name;
			}
			if (c == '(' || c == '!' || IsNameChar(c, false))
			{
				if (c != '.' || Peek(1) != ':')
				{
					_position = rangeStart;
					return ParserState.Name;
				}
			}
			flags = CellReferenceFlags.Column | CellReferenceFlags.ColumnIsRelative | CellReferenceFlags.Range;
			if (!lastIsAbsolute)
			{
				flags |= CellReferenceFlags.LastColumnIsRelative;
			}
			return CompleteA1Reference(c, flags, trimLeading, trimTrailing);
		}

		/// <summary>
		/// Validates what follows a scanned A1 reference, converts it to coordinates, and emits a
		/// reference token whose kind records the trims and whose subkind is the flags byte.
		/// </summary>
		private ParserState CompleteA1Reference(char c, CellReferenceFlags flags, bool trimLeading, bool trimTrailing)
		{
			if (IsNameChar(c, false) || c == '$')
			{
				if (c != '.' || Peek(1) != ':')
				{
					return ParserState.Error;
				}
			}
			// In scalar mode the relative bits are masked off, so TryParseA1Coordinates subtracts
			// no offset and the coordinates stay absolute.
			if (_state.IsScalar)
			{
				flags &= CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.Range | CellReferenceFlags.Error;
			}
			// On a coordinate failure, a column range with a relative first column and a single
			// cell with both parts relative become names; "ZZZ1" fails as column 18277 and is read
			// as a name. In scalar mode the relative bits are gone, so any failure here gives
			// Error.
			if (!TryParseA1Coordinates(flags, _tokenStart, _position, out var first, out var second))
			{
				if ((flags & CellReferenceFlags.Range) == CellReferenceFlags.Range)
				{
					if ((flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
					{
						if ((flags & CellReferenceFlags.ColumnIsRelative) != CellReferenceFlags.ColumnIsRelative)
						{
							return ParserState.Error;
						}
						_position = _tokenStart;
						return ParserState.Name;
					}
					return ParserState.Error;
				}
				if ((flags & (CellReferenceFlags.RowIsRelative | CellReferenceFlags.ColumnIsRelative)) != (CellReferenceFlags.RowIsRelative | CellReferenceFlags.ColumnIsRelative))
				{
					return ParserState.Error;
				}
				return ParserState.Name;
			}
			if (trimLeading & trimTrailing)
			{
				AddReference(TokenKind.RefWithTrimAll, (byte)flags, first, second);
			}
			else if (trimLeading)
			{
				AddReference(TokenKind.RefWithTrimLeading, (byte)flags, first, second);
			}
			else if (trimTrailing)
			{
				AddReference(TokenKind.RefWithTrimTrailing, (byte)flags, first, second);
			}
			else
			{
				AddReference(TokenKind.Reference, (byte)flags, first, second);
			}
			return ParserState.TokenStart;
		}

		/// <summary>
		/// Reads one or two R or C parts, each with a bracketed offset such as [-2], an absolute
		/// number, or nothing (offset 0). "R[2]C3" gives first 2 and second 2 with the row
		/// relative; "R1:R3" gives a row range with first 0 and second 2.
		/// </summary>
		private ParserState ReadR1C1Reference()
		{
			bool trimLeading = false;
			bool trimTrailing = false;
			CellReferenceFlags flags = CellReferenceFlags.Empty;
			bool isFirst = true;
			bool hasBracket = false;
			int first = 0;
			int second = 0;
			bool isRelative;
			bool isRow;
			bool completeSingle;
			char c;
			while (true)
			{
				isRelative = false;
				isRow = false;
				c = Current();
				if (c == 'R' || c == 'r')
				{
					isRow = true;
				}
				c = Next();
				bool hasNumber = true;
				if (c == '[')
				{
					hasBracket = true;
					isRelative = true;
					c = Next();
					// An opening bracket must be followed by a digit or by '-' and a digit; "R[]"
					// and "R[x]" are errors.
					if (!IsDigit(c) && (c != '-' || !IsDigit(Peek(1))))
					{
						return ParserState.Error;
					}
				}
				else if (!IsDigit(c))
				{
					isRelative = true;
					hasNumber = false;
				}
				if (hasNumber)
				{
					int numberStart = _position;
					do
					{
						c = Next();
					}
					while (IsDigit(c));
					if (isFirst)
					{
						first = ParseInteger(_text, numberStart, _position, isRelative);
					}
					else
					{
						second = ParseInteger(_text, numberStart, _position, isRelative);
					}
					if (isRelative)
					{
						if (c != ']')
						{
							return ParserState.Error;
						}
						c = Next();
					}
				}
				if (isRow)
				{
					flags |= CellReferenceFlags.Row;
					if (isRelative)
					{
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
				// After the second part the loop stops whatever follows; a C part only follows an
				// R part directly, and a ':' range needs the same letter on both sides.
				if (!isFirst)
				{
					completeSingle = false;
					break;
				}
				isFirst = false;
				if ((c == 'C' || c == 'c') & isRow)
				{
					continue;
				}
				if (c == '.' && Peek(1) == ':')
				{
					trimLeading = true;
					c = Next();
				}
				if (c != ':')
				{
					completeSingle = true;
					break;
				}
				if (Peek(1) == '.')
				{
					trimTrailing = true;
					c = Next();
				}
				c = Peek(1);
				if ((isRow && (c == 'R' || c == 'r')) || (!isRow && (c == 'C' || c == 'c')))
				{
					flags |= CellReferenceFlags.Range;
					Advance(1);
					continue;
				}
				// ':' not followed by the matching letter is left for ReadTokenStart as an
				// operator, and the part read so far is treated as complete.
				c = ':';
				completeSingle = true;
				break;
			}
			// A lone part such as "R2" or "C[1]" becomes a whole-row or whole-column range with
			// both ends equal, and the end copies the relative setting of the start.
			if (completeSingle && !IsNameChar(c, false))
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
			// Text running on into a name, a following '!', or an out-of-range index is not a
			// reference. Ranges rewind to the start to become a name; a single part with brackets
			// is an error; other single parts continue as a name from where the scan stopped.
			if (c == '!' || (IsNameChar(c, false) && (c != '.' || Peek(1) != ':')) || !IsValidR1C1Reference(flags, first, second))
			{
				if ((flags & CellReferenceFlags.Range) == CellReferenceFlags.Range)
				{
					_position = _tokenStart;
					return ParserState.Name;
				}
				if (hasBracket)
				{
					return ParserState.Error;
				}
				return ParserState.Name;
			}
			// R1C1 references are emitted only when _state.IsArray is set; in A1 mode they are
			// errors.
			if (!_state.IsArray)
			{
				return ParserState.Error;
			}
			if (trimLeading & trimTrailing)
			{
				AddReference(TokenKind.RefWithTrimAll, (byte)flags, first, second);
			}
			else if (trimLeading)
			{
				AddReference(TokenKind.RefWithTrimLeading, (byte)flags, first, second);
			}
			else if (trimTrailing)
			{
				AddReference(TokenKind.RefWithTrimTrailing, (byte)flags, first, second);
			}
			else
			{
				AddReference(TokenKind.Reference, (byte)flags, first, second);
			}
			return ParserState.TokenStart;
		}

		/// <summary>
		/// Consumes name characters; in shared mode any character after a backslash is also taken,
		/// even a delimiter. A following '(' marks a function name and is left for ReadTokenStart;
		/// a following '!' marks a sheet name, is included in the token, and rejects names
		/// containing '?'.
		/// </summary>
		private ParserState ReadName()
		{
			ParseContext2 context = ParseContext2.General;
			char c = Current();
			while (IsNameChar(c, false) || (_state.IsShared && c != EndOfText && _text[_position - 1] == '\\'))
			{
				c = Next();
			}
			if (c == '(')
			{
				context = ParseContext2.Function;
			}
			else if (c == '!')
			{
				for (int i = _tokenStart; i < _position; i++)
				{
					if (_text[i] == '?')
					{
						return ParserState.Error;
					}
				}
				context = ParseContext2.Sheet;
				Advance();
			}
			AddCurrentToken(TokenKind.Name, (int)context);
			return ParserState.TokenStart;
		}

		/// <summary>
		/// Reads decimal numbers with an optional fraction and exponent. Only a plain integer gets
		/// NumberKind.Integer. The same entry also handles digit-led sheet names ending in '!' and,
		/// in A1 mode, row ranges such as 2:5.
		/// </summary>
		private ParserState ReadNumber()
		{
			bool trimLeading = false;
			bool trimTrailing = false;
			bool lastIsRelative = true;
			NumberKind kind = NumberKind.Other;
			bool readExponent = false;
			char c = Current();
			if (c == _state.DecimalSeparator)
			{
				c = Next();
				if (!IsDigit(c))
				{
					return ParserState.Error;
				}
				do
				{
					c = Next();
				}
				while (IsDigit(c));
				readExponent = c == 'e' || c == 'E';
			}
			else
			{
				do
				{
					c = Next();
				}
				while (IsDigit(c));
				// A decimal separator followed by ':' is not a fraction; it is left to become the
				// leading trim of a ".:" range.
				if (c == _state.DecimalSeparator && Peek(1) != ':')
				{
					do
					{
						c = Next();
					}
					while (IsDigit(c));
					readExponent = c == 'e' || c == 'E';
				}
				else if (c == 'e' || c == 'E')
				{
					readExponent = true;
				}
				else
				{
					// Digits followed by name characters and '!' form a sheet prefix token of
					// subkind 2; without the '!' the cursor returns to the first name character,
					// so "12abc" then fails the check at the end as an error.
					if (IsNameChar(c, false))
					{
						int nameStart = _position;
						while (IsNameChar(c, false))
						{
							c = Next();
						}
						if (c == '!')
						{
							Advance();
							AddCurrentToken(TokenKind.Name, 2);
							return ParserState.TokenStart;
						}
						_position = nameStart;
						c = Current();
					}
					if (c == '!')
					{
						Advance();
						AddCurrentToken(TokenKind.Name, 2);
						return ParserState.TokenStart;
					}
					if (c == '.' && Peek(1) == ':')
					{
						trimLeading = true;
						c = Next();
					}
					// In A1 mode "2:5" becomes a row range with both rows relative unless the
					// second has '$'. With _state.Index 0 it stores first 1 and second 4.
					if (c == ':' && !_state.IsArray)
					{
						bool isRowRange = true;
						c = Peek(1);
						if (c == '.')
						{
							trimTrailing = true;
							c = Next();
						}
						else if (IsDigit(c))
						{
							Advance();
						}
						else if (c == '$' && IsDigit(Peek(2)))
						{
							lastIsRelative = false;
							Advance(2);
						}
						else
						{
							isRowRange = false;
						}
						if (isRowRange)
						{
							do
							{
								c = Next();
							}
							while (IsDigit(c));
							CellReferenceFlags flags = CellReferenceFlags.Row | CellReferenceFlags.RowIsRelative | CellReferenceFlags.Range;
							if (lastIsRelative)
							{
								flags |= CellReferenceFlags.LastRowIsRelative;
							}
							if (!TryParseA1Coordinates(flags, _tokenStart, _position, out var first, out var second))
							{
								return ParserState.Error;
							}
							if (trimLeading & trimTrailing)
							{
								AddReference(TokenKind.RefWithTrimAll, (byte)flags, first, second);
							}
							else if (trimLeading)
							{
								AddReference(TokenKind.RefWithTrimLeading, (byte)flags, first, second);
							}
							else if (trimTrailing)
							{
								AddReference(TokenKind.RefWithTrimTrailing, (byte)flags, first, second);
							}
							else
							{
								AddReference(TokenKind.Reference, (byte)flags, first, second);
							}
							return ParserState.TokenStart;
						}
					}
					kind = NumberKind.Integer;
				}
			}
			// An exponent needs at least one digit after an optional sign; "1e" and "1e+" are
			// errors.
			if (readExponent)
			{
				c = Next();
				if (!IsDigit(c))
				{
					if ((c != '+' && c != '-') || !IsDigit(Next()))
					{
						return ParserState.Error;
					}
				}
				c = Next();
				while (IsDigit(c))
				{
					c = Next();
				}
			}
			// A number that runs straight into a name character or '$' is rejected rather than
			// split into two tokens.
			if (IsNameChar(c, false) || c == '$')
			{
				return ParserState.Error;
			}
			AddCurrentToken(TokenKind.Number, (int)kind);
			return ParserState.TokenStart;
		}

		/// <summary>
		/// Matches TRUE (subkind 1) or FALSE (subkind 0) in any case. When a name character or '('
		/// follows, the text goes to ReadName as a name or function. Other T or F text is a name in
		/// R1C1 mode and a cell reference in A1 mode.
		/// </summary>
		private ParserState ReadLogical()
		{
			if (char.ToLower(Current()) == 't')
			{
				// Remaining counts the current character, so 4 means "true" itself fits in the
				// array.
				if (Remaining() >= 4 && char.ToLower(Peek(1)) == 'r' && char.ToLower(Peek(2)) == 'u' && char.ToLower(Peek(3)) == 'e')
				{
					Advance(4);
					char c = Current();
					if (IsNameChar(c, false) || c == '(')
					{
						return ParserState.Name;
					}
					AddCurrentToken(TokenKind.Logical, 1);
					return ParserState.TokenStart;
				}
			}
			else if (Remaining() >= 5 && char.ToLower(Peek(1)) == 'a' && char.ToLower(Peek(2)) == 'l' && char.ToLower(Peek(3)) == 's' && char.ToLower(Peek(4)) == 'e')
			{
				Advance(5);
				char c = Current();
				if (IsNameChar(c, false) || c == '(')
				{
					return ParserState.Name;
				}
				AddCurrentToken(TokenKind.Logical, 0);
				return ParserState.TokenStart;
			}
			if (_state.IsArray)
			{
				return ParserState.Name;
			}
			return ParserState.CellReference;
		}

		/// <summary>
		/// Matches the error literals case-insensitively after '#', with subkinds 1 to 10. Any
		/// other text emits a one-character DynamicRange token for the '#' alone, and scanning
		/// resumes right after it.
		/// </summary>
		private ParserState ReadError()
		{
			char c = char.ToLower(Next());
			switch (c)
			{
			case 'n':
			{
				c = char.ToLower(Next());
				if (c == 'a')
				{
					if (Remaining() >= 4 && char.ToLower(Peek(1)) == 'm' && char.ToLower(Peek(2)) == 'e' && Peek(3) == '?')
					{
						Advance(4);
						AddCurrentToken(TokenKind.Error, 5);
						return ParserState.TokenStart;
					}
				}
				else if (c == 'u')
				{
					c = char.ToLower(Next());
					if (c == 'l')
					{
						if (Remaining() >= 3 && char.ToLower(Peek(1)) == 'l' && char.ToLower(Peek(2)) == '!')
						{
							Advance(3);
							AddCurrentToken(TokenKind.Error, 1);
							return ParserState.TokenStart;
						}
					}
					else if (c == 'm' && char.ToLower(Peek(1)) == '!')
					{
						Advance(2);
						AddCurrentToken(TokenKind.Error, 6);
						return ParserState.TokenStart;
					}
				}
				else if (c == '/' && char.ToLower(Peek(1)) == 'a')
				{
					Advance(2);
					AddCurrentToken(TokenKind.Error, 7);
					return ParserState.TokenStart;
				}
				break;
			}
			case 'd':
				if (Remaining() >= 6 && char.ToLower(Peek(1)) == 'i' && char.ToLower(Peek(2)) == 'v' && Peek(3) == '/' && Peek(4) == '0' && Peek(5) == '!')
				{
					Advance(6);
					AddCurrentToken(TokenKind.Error, 2);
					return ParserState.TokenStart;
				}
				break;
			case 'r':
				if (Remaining() >= 4 && char.ToLower(Peek(1)) == 'e' && char.ToLower(Peek(2)) == 'f' && char.ToLower(Peek(3)) == '!')
				{
					Advance(4);
					AddCurrentToken(TokenKind.Error, 4);
					return ParserState.TokenStart;
				}
				break;
			case 'v':
				if (Remaining() >= 6 && char.ToLower(Peek(1)) == 'a' && char.ToLower(Peek(2)) == 'l' && char.ToLower(Peek(3)) == 'u' && char.ToLower(Peek(4)) == 'e' && Peek(5) == '!')
				{
					Advance(6);
					AddCurrentToken(TokenKind.Error, 3);
					return ParserState.TokenStart;
				}
				break;
			case 'g':
				// After Next the cursor is on the letter following '#', so the 12-character
				// comparison covers the word from that letter on.
				if (Remaining() >= 12 && string.Equals(new string(_text, _position, 12), "getting_data", StringComparison.OrdinalIgnoreCase))
				{
					Advance(12);
					AddCurrentToken(TokenKind.Error, 8);
					return ParserState.TokenStart;
				}
				break;
			case 's':
				if (Remaining() >= 6 && char.ToLower(Peek(1)) == 'p' && char.ToLower(Peek(2)) == 'i' && char.ToLower(Peek(3)) == 'l' && char.ToLower(Peek(4)) == 'l' && char.ToLower(Peek(5)) == '!')
				{
					Advance(6);
					AddCurrentToken(TokenKind.Error, 9);
					return ParserState.TokenStart;
				}
				break;
			case 'c':
				if (Remaining() >= 5 && char.ToLower(Peek(1)) == 'a' && char.ToLower(Peek(2)) == 'l' && char.ToLower(Peek(3)) == 'c' && char.ToLower(Peek(4)) == '!')
				{
					Advance(5);
					AddCurrentToken(TokenKind.Error, 10);
					return ParserState.TokenStart;
				}
				break;
			}
			_position = _tokenStart;
			Advance();
			AddCurrentToken(TokenKind.DynamicRange, 0);
			return ParserState.TokenStart;
		}

		/// <summary>
		/// "[n]" with digits becomes a workbook index token whose value is n (ParseInteger
		/// subtracts 1 and it is added back). A following '!' is consumed into a WorkbookIndex
		/// token; otherwise the token is WorkbookIndexOrTableColumn with subkind 32. Anything else
		/// rewinds to '[' for table parsing.
		/// </summary>
		private ParserState ReadWorkbookIndex()
		{
			int index = 0;
			char c = Next();
			if (!IsDigit(c))
			{
				_position = _tokenStart;
				return ParserState.TableItem;
			}
			while (IsDigit(c))
			{
				c = Next();
			}
			if (c != ']')
			{
				_position = _tokenStart;
				return ParserState.TableItem;
			}
			index = ParseInteger(_text, _tokenStart + 1, _position, false) + 1;
			c = Next();
			if (c != '!')
			{
				AddReference(TokenKind.WorkbookIndexOrTableColumn, 32, index, 0);
			}
			else
			{
				Advance(1);
				AddReference(TokenKind.WorkbookIndex, 0, index, 0);
			}
			return ParserState.TokenStart;
		}

		/// <summary>
		/// A doubled quote inside the string is an escape and scanning continues, so "a""b" is one
		/// Text token. Reaching the last character without a closing quote is an error.
		/// </summary>
		private ParserState ReadString()
		{
			while (true)
			{
				char c = Next();
				// The loop stops at the last character, so a closing quote that is the final
				// character is still seen.
				while (c != '"' && _position < _text.Length - 1)
				{
					c = Next();
				}
				if (c != '"')
				{
					break;
				}
				c = Next();
				if (c != '"')
				{
					AddCurrentToken(TokenKind.Text);
					return ParserState.TokenStart;
				}
			}
			return ParserState.Error;
		}

		/// <summary>
		/// Same scanning as ReadString, using apostrophes. A following '!' is consumed and gives a
		/// sheet token of subkind 2; otherwise the quoted name gets subkind 3.
		/// </summary>
		private ParserState ReadQuotedName()
		{
			while (true)
			{
				char c = Next();
				while (c != '\'' && _position < _text.Length - 1)
				{
					c = Next();
				}
				if (c != '\'')
				{
					break;
				}
				c = Next();
				if (c != '\'')
				{
					if (c == '!')
					{
						Advance();
						AddCurrentToken(TokenKind.Name, 2);
					}
					else
					{
						AddCurrentToken(TokenKind.Name, 3);
					}
					return ParserState.TokenStart;
				}
			}
			return ParserState.Error;
		}

		/// <summary>
		/// Entered with the cursor on '['. It handles special items such as [#Data], empty
		/// brackets, nested brackets, the '@' this-row form, and plain column names; each token
		/// spans from its opening bracket to its closing one.
		/// </summary>
		private ParserState ReadTableItem()
		{
			char c = Next();
			if (c == '#')
			{
				int start = _position + 1;
				if (!SkipTo(']'))
				{
					return ParserState.Error;
				}
				string text = new string(_text, start, _position - start).ToLowerInvariant();
				TableArea area;
				// Keywords are lowercased before matching. With FormatContext.e the English names
				// are used; otherwise only the localized strings for _culture are accepted, so the
				// English words then give Error.
				if (_culture.Equals(FormatContext.e))
				{
					switch (text)
					{
					case "this row":
						area = TableArea.ThisRow;
						break;
					case "all":
						area = TableArea.All;
						break;
					case "data":
						area = TableArea.Data;
						break;
					case "headers":
						area = TableArea.Headers;
						break;
					case "totals":
						area = TableArea.Totals;
						break;
					default:
						return ParserState.Error;
					}
				}
				else if (text == LocalizedMessages.GetTableItemAll((CultureInfo)_culture).ToLowerInvariant())
				{
					area = TableArea.All;
				}
				else if (text == LocalizedMessages.GetTableItemData((CultureInfo)_culture).ToLowerInvariant())
				{
					area = TableArea.Data;
				}
				else if (text == LocalizedMessages.GetTableItemHeaders((CultureInfo)_culture).ToLowerInvariant())
				{
					area = TableArea.Headers;
				}
				else if (text == LocalizedMessages.GetTableItemTotals((CultureInfo)_culture).ToLowerInvariant())
				{
					area = TableArea.Totals;
				}
				else if (text == LocalizedMessages.GetTableItemThisRow((CultureInfo)_culture).ToLowerInvariant())
				{
					area = TableArea.ThisRow;
				}
				else
				{
					return ParserState.Error;
				}
				Advance();
				AddCurrentToken(TokenKind.TableItem, (int)area);
				return ParserState.TokenStart;
			}
			// Brackets holding only spaces, such as "[  ]", give a TableItem of subkind 32;
			// reaching end-of-text gives Error.
			if (!HasContentBefore(']'))
			{
				c = Current();
				if (c == ']')
				{
					Advance();
					AddCurrentToken(TokenKind.TableItem, 32);
					return ParserState.TokenStart;
				}
				return ParserState.Error;
			}
			c = Current();
			// For a nested '[' the outer bracket becomes a LeftBracket token, and the inner one is
			// read as a new table item; separators and the closing ']' are left to ReadTokenStart.
			if (c == '[')
			{
				AddTokenAt(_tokenStart, _tokenStart + 1, TokenKind.LeftBracket);
				_tokenStart = _position;
				return ParserState.TableItem;
			}
			// "[@Col]" and "[@A:B]" give LeftBracket, a TableItem of subkind 16 for '@', the
			// column items with Range tokens between them, and RightBracket. Spaces are skipped,
			// and end-of-text before ']' gives Error.
			if (c == '@')
			{
				AddTokenAt(_tokenStart, _tokenStart + 1, TokenKind.LeftBracket);
				AddTokenAt(_position, _position + 1, TokenKind.TableItem, 16);
				Advance();
				while (true)
				{
					char next = Current();
					while (next == ' ')
					{
						next = Next();
					}
					if (next == '\uffff')
					{
						break;
					}
					if (next == ']')
					{
						AddTokenAt(_position, _position + 1, TokenKind.RightBracket);
						Advance();
						return ParserState.TokenStart;
					}
					if (next == ':')
					{
						AddTokenAt(_position, _position + 1, TokenKind.Range);
						Advance();
						continue;
					}
					_tokenStart = _position;
					ParserState state = ReadTableColumn();
					if (state == ParserState.Error)
					{
						return state;
					}
				}
				return ParserState.Error;
			}
			// With _state.HasErrors set, an item starting with an apostrophe ends at the first ']'
			// without escape handling and gets subkind 0.
			if (c == '\'' && _state.HasErrors)
			{
				char terminator = ']';
				char next = c;
				while (next != terminator && next != 65535)
				{
					next = Next();
				}
				if (next == terminator)
				{
					Advance();
					AddCurrentToken(TokenKind.TableItem, 0);
					return ParserState.TokenStart;
				}
				return ParserState.Error;
			}
			if (!SkipTo(']'))
			{
				return ParserState.Error;
			}
			Advance();
			AddCurrentToken(TokenKind.TableItem, 32);
			return ParserState.TokenStart;
		}

		/// <summary>
		/// Reads one column after '@'. A bracketed name ends at its matching ']'; a bare name ends
		/// at ':' or ']'. At ']' trailing spaces are dropped from the token and the cursor stays on
		/// ']' for the caller.
		/// </summary>
		private ParserState ReadTableColumn()
		{
			char c = Current();
			if (c == '[')
			{
				if (!SkipTo(']'))
				{
					return ParserState.Error;
				}
				Advance();
				AddCurrentToken(TokenKind.TableItem, 32);
				return ParserState.TokenStart;
			}
			c = Next();
			while (c != ':' && c != ']' && c != 65535)
			{
				c = Next();
			}
			if (c == ':')
			{
				// Spaces next to ':' are rejected, so "[@A :B]" is an error.
				if (_text[_position - 1] == ' ' || Peek(1) == ' ')
				{
					return ParserState.Error;
				}
				AddTokenAt(_tokenStart, _position, TokenKind.TableItem, 32);
				AddTokenAt(_position, _position + 1, TokenKind.Range);
				Advance();
				return ParserState.TokenStart;
			}
			if (c == ']')
			{
				int end = _position - 1;
				while (end > _tokenStart && _text[end] == ' ')
				{
					end--;
				}
				AddTokenAt(_tokenStart, end + 1, TokenKind.TableItem, 32);
				return ParserState.TokenStart;
			}
			return ParserState.Error;
		}

		private void AddTokenAt(int start, int end, TokenKind kind, int subKind = 0)
		{
			if (_format == FormulaFormat.ToToken)
			{
				_tokens.Add(new ParseToken(kind, subKind, start, end - start));
			}
		}

		private void AddCurrentToken(TokenKind kind, int subKind = 0)
		{
			if (_format == FormulaFormat.ToToken)
			{
				_tokens.Add(new ParseToken(kind, subKind, _tokenStart, _position - _tokenStart));
			}
		}

		/// <summary>
		/// In conversion mode only the four cell reference kinds are rewritten; other references
		/// such as workbook indexes stay in place as source text. The text since _copiedUpTo is
		/// copied, then the R1C1 string replaces the whole reference span, trim dots included.
		/// </summary>
		private void AddReference(TokenKind kind, int subKind, int first, int second)
		{
			if (_format == FormulaFormat.ToToken)
			{
				_tokens.Add(new ParseToken(kind, subKind, _tokenStart, _position - _tokenStart, first, second));
				return;
			}
			if (kind != TokenKind.Reference && kind != TokenKind.RefWithTrimLeading && kind != TokenKind.RefWithTrimTrailing && kind != TokenKind.RefWithTrimAll)
			{
				return;
			}
			CellReference reference = default(CellReference);
			reference.Flags = (CellReferenceFlags)(byte)subKind;
			// Coordinates follow TryParseA1Coordinates: a range puts both ends on rows or on
			// columns by its Row flag, and a single cell has the row in first and the column in
			// second. For "A1" with Index 2 and Count 1 they are -2 and -1.
			if (reference.IsRange)
			{
				if ((reference.Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
				{
					reference.StartRow = first;
					reference.EndRow = second;
				}
				else
				{
					reference.StartColumn = first;
					reference.EndColumn = second;
				}
			}
			else
			{
				reference.StartRow = first;
				reference.StartColumn = second;
			}
			if (_tokenStart > _copiedUpTo)
			{
				for (int i = _copiedUpTo; i < _tokenStart; i++)
				{
					_output.Add(_text[i]);
				}
			}
			_output.AddRange(reference.ToR1C1String(null, null).ToCharArray());
			_copiedUpTo = _position;
		}

		/// <summary>
		/// Moves one character and returns it; at or past the end the cursor is held at
		/// _text.Length and the sentinel is returned.
		/// </summary>
		private char Next()
		{
			_position++;
			if (_position >= _text.Length)
			{
				_position = _text.Length;
				return '\uffff';
			}
			return _text[_position];
		}

		/// <summary>
		/// Stops on the terminator unless an apostrophe escapes it, in which case it steps over and
		/// searches again. For "[a']b]" it stops at the second ']'. Two apostrophes form a literal
		/// apostrophe, so a ']' after them still terminates.
		/// </summary>
		private bool SkipTo(char terminator)
		{
			char c = Current();
			bool notEscaped = true;
			while (c != terminator && c != 65535)
			{
				if (notEscaped && c == '\'')
				{
					notEscaped = false;
				}
				else
				{
					notEscaped = true;
				}
				c = Next();
			}
			if (c == terminator)
			{
				if (notEscaped)
				{
					return true;
				}
				_position++;
				return SkipTo(terminator);
			}
			return false;
		}

		/// <summary>
		/// Skips spaces and leaves the cursor on the first other character. Returns false when only
		/// spaces come before the terminator or end-of-text.
		/// </summary>
		private bool HasContentBefore(char terminator)
		{
			char c = Current();
			while (c != terminator && c != 65535)
			{
				if (c != ' ')
				{
					break;
				}
				c = Next();
			}
			if (c == terminator || c == 65535)
			{
				return false;
			}
			return true;
		}

		private void Advance(int count = 1)
		{
			_position += count;
		}

		private char Current()
		{
			if (_position >= _text.Length)
			{
				return '\uffff';
			}
			return _text[_position];
		}

		private char Peek(int offset)
		{
			int index = _position + offset;
			if (index < 0 || index >= _text.Length)
			{
				return '\uffff';
			}
			return _text[index];
		}

		/// <summary>
		/// Counts the current character, so at the last character it returns 1.
		/// </summary>
		private int Remaining()
		{
			return _text.Length - _position;
		}

		/// <summary>
		/// Only ASCII letters count; other letters are handled through IsNameChar.
		/// </summary>
		private static bool IsLetter(char c)
		{
			if ((c < 'A' || c > 'Z') && (c < 'a' || c > 'z'))
			{
				return false;
			}
			return true;
		}

		private static bool IsDigit(char c)
		{
			if (c < '0')
			{
				return false;
			}
			if (c > '9')
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A first name character is an ASCII letter, '_', '\' or any character above 0x7F; later
		/// characters are anything outside the delimiter set for the current mode, so digits, '.'
		/// and '?' are allowed.
		/// </summary>
		private bool IsNameChar(char c, bool isFirst)
		{
			if (isFirst)
			{
				if (c <= '\u007f' && c != '_' && ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z')) && c != '\\')
				{
					return false;
				}
				return true;
			}
			if (_state.IsShared)
			{
				return !SharedDelimiters.Contains(c);
			}
			return !Delimiters.Contains(c);
		}

		/// <summary>
		/// Used only to decide whether R or C text ends at an operand boundary; '%' and ':' are not
		/// included.
		/// </summary>
		private static bool IsOperator(char c)
		{
			switch (c)
			{
			case '+':
			case '-':
			case '*':
			case '/':
			case '^':
			case '&':
			case '<':
			case '>':
			case '=':
				return true;
			default:
				return false;
			}
		}

		private static bool IsWhitespace(char c)
		{
			if (c != ' ' && c != '\r' && c != '\n')
			{
				return c == '\t';
			}
			return true;
		}
	}
}
