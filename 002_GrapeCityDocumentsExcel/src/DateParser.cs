/*
 * Turns date and time text into a serial number from DateTime.ToOADate, lowered by one below 61,
 * and returns a number-format string that matches the shape of the input. TryParse first runs
 * ParseTokens, a state machine over Latin-script text. ReadToken and ReadSeparator pull numbers,
 * month names and separators from the shared cursor fields _chars, _position and _end. On success,
 * ValidateTime checks any time and ApplyResult turns the stored parts into _result and
 * NumberFormat. If that fails and the context's ck flag is set, TryParseEastAsian re-reads the
 * range with ReadEastAsianToken, which covers suffix characters, Japanese era names and 上午/下午
 * markers; since all state lives in instance fields, Reset and SetInput must precede each parse.
 */
using System;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Parses date and time text into a serial date value and a matching number format.
	/// </summary>
	internal class DateParser
	{
		/// <summary>
		/// Number-format strings handed back through the format output; each successful path picks
		/// the one that fits the input's shape, e.g. "3/14" gives FormatDayMonth when ck is not
		/// set, and failures give FormatGeneral.
		/// </summary>
		private const string FormatGeneral = "General";
		private const string FormatShortDate = "m/d/yyyy";
		private const string FormatDayMonthYear = "d-mmm-yy";
		private const string FormatAuShortDate = "d/mm/yyyy";
		private const string FormatGbShortDate = "dd/mm/yyyy";
		private const string FormatDayMonth = "d-mmm";
		private const string FormatMonthYear = "mmm-yy";
		private const string FormatEastAsianShortDate = "yyyy/m/d";
		private const string FormatEastAsianYearMonth = "yyyy\"年\"m\"月\"";
		private const string FormatEastAsianYearMonthDay = "yyyy\"年\"m\"月\"d\"日\"";
		private const string FormatEastAsianMonthDay = "m\"月\"d\"日\"";
		private const string FormatJapaneseEraLong = "[$-ja-JP]ggge\"年\"m\"月\"d\"日\"";
		private const string FormatJapaneseEraShort = "[$-ja-JP]ge.m.d";
		/// <summary>
		/// NextChar and Peek return this once the cursor passes _end, and both tokenizers report it
		/// as the End token.
		/// </summary>
		private const char EndOfInput = '\uFFFF';
		private const string FormatHourMinute = "h:mm";
		private const string FormatHourMinuteSecond = "h:mm:ss";
		private const string FormatHourMinuteAmPm = "h:mm AM/PM";
		private const string FormatHourMinuteSecondAmPm = "h:mm:ss AM/PM";
		private const string FormatMinuteSecondFraction = "mm:ss.0";
		private const string FormatElapsedHours = "[h]:mm:ss";
		private const string FormatChineseHourMinuteSecond = "h\"时\"mm\"分\"ss\"秒\"";
		private const string FormatJapaneseHourMinuteSecond = "h\"時\"mm\"分\"ss\"秒\"";
		private const string FormatChineseHourMinute = "h\"时\"mm\"分\"";
		private const string FormatJapaneseHourMinute = "h\"時\"mm\"分\"";
		private const string FormatChineseAmPmHourMinuteSecond = "上午/下午h\"时\"mm\"分\"ss\"秒\"";
		private const string FormatChineseAmPmHourMinute = "上午/下午h\"时\"mm\"分\"";
		private const string FormatShortDateTime = "m/d/yyyy h:mm";
		private const string FormatEastAsianShortDateTime = "yyyy/m/d h:mm";

		/// <summary>
		/// Parsing keeps its state in instance fields, so one instance cannot run two parses at
		/// once; the thread-static field gives each thread its own instance.
		/// </summary>
		[ThreadStatic]
		private static DateParser _instance;

		/// <summary>
		/// TryParseText substitutes this when the caller passes FormatContext.e.
		/// </summary>
		private static readonly FormatContext EnUsContext = FormatContext.FromName("en-US");

		/// <summary>
		/// Lower-case month names that MatchMonthName compares index by index, so any prefix of
		/// three or more letters matches, such as "sept" or "novem"; May, June and July are checked
		/// inline instead.
		/// </summary>
		private readonly char[] _january = new char[] { 'j', 'a', 'n', 'u', 'a', 'r', 'y' };
		private readonly char[] _february = new char[] { 'f', 'e', 'b', 'r', 'u', 'a', 'r', 'y' };
		private readonly char[] _march = new char[] { 'm', 'a', 'r', 'c', 'h' };
		private readonly char[] _april = new char[] { 'a', 'p', 'r', 'i', 'l' };
		private readonly char[] _august = new char[] { 'a', 'u', 'g', 'u', 's', 't' };
		private readonly char[] _september = new char[] { 's', 'e', 'p', 't', 'e', 'm', 'b', 'e', 'r' };
		private readonly char[] _october = new char[] { 'o', 'c', 't', 'o', 'b', 'e', 'r' };
		private readonly char[] _november = new char[] { 'n', 'o', 'v', 'e', 'm', 'b', 'e', 'r' };
		private readonly char[] _december = new char[] { 'd', 'e', 'c', 'e', 'm', 'b', 'e', 'r' };

		/// <summary>
		/// Built by ApplyResult on the main path and by the East Asian time states; TryParse
		/// converts it with ToOADate.
		/// </summary>
		private DateTime _result;
		/// <summary>
		/// _position points at the last character read, because NextChar advances before reading,
		/// and _end is the inclusive index of the last character that may be read.
		/// </summary>
		private char[] _chars;
		private int _position;
		private int _end;
		/// <summary>
		/// Format chosen by ApplyResult; TryParse copies it to its format output.
		/// </summary>
		public string NumberFormat;
		/// <summary>
		/// The first, second and third numbers in input order; each state decides whether they mean
		/// day, month, year, hour, minute or second, and once a date is stored _number1 is reused
		/// for the hour.
		/// </summary>
		private int _number1;
		private int _number2;
		private int _number3;
		private int _year;
		private int _month;
		private int _day;
		private int _hours;
		private int _minutes;
		private int _seconds;
		/// <summary>
		/// Fraction of a second read after a '.', with _fractionDigits counting its digits;
		/// _hasFraction also marks that a fraction was taken, so a second '.' fails.
		/// </summary>
		private double _fraction;
		private bool _hasFraction;
		private int _fractionDigits;
		/// <summary>
		/// Set by am/pm tokens; ValidateTime and the East Asian time states use them to turn a
		/// 12-hour value into a 24-hour one.
		/// </summary>
		private bool _isPm;
		private bool _isAm;
		private bool _hasDate;
		private bool _hasTime;
		/// <summary>
		/// Set by ValidateTime when the hour exceeds 23 or the minutes or seconds exceed 59; such a
		/// time is kept, but ApplyResult switches to the elapsed-hours or General format.
		/// </summary>
		private bool _isOutOfRange;
		private FormatContext _context;
		/// <summary>
		/// While true, ReadToken does not skip leading spaces, so text that starts with a space
		/// fails its first read and takes the fallback in ParseTokens; ReadEastAsianToken skips
		/// spaces only while this is true.
		/// </summary>
		private bool _isFirstToken = true;
		/// <summary>
		/// Which date shape and time shape ParseTokens recognised; ApplyResult switches on them to
		/// build the date and pick the format.
		/// </summary>
		private DateFormatToken _timeState = DateFormatToken.ERROR;
		private DateFormatToken _dateState = DateFormatToken.ERROR;

		public static DateParser Instance
		{
			// MethodImplOptions.Synchronized on a static accessor takes a lock on the type while
			// the lazy creation runs.
			[MethodImpl(MethodImplOptions.Synchronized)]
			get
			{
				if (_instance == null)
				{
					_instance = new DateParser();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Parses chars from start to end, end inclusive; on success returns true with the serial
		/// value and its format, otherwise false, 0 and "General".
		/// </summary>
		public bool TryParse(char[] chars, int start, int end, out double value, out string format, FormatContext context)
		{
			_context = context;
			// Because end is inclusive, a one-character range (start equal to end) also fails
			// here, before any parser state is touched.
			if (end - start <= 0 || chars.Length == 0)
			{
				value = 0d;
				format = FormatGeneral;
				return false;
			}
			// Reset clears the flags left by the previous parse, and SetInput trims the range and
			// places the cursor.
			Reset();
			SetInput(chars, start, end);
			DateFormatToken state = ParseTokens();
			// A recognised shape still fails if ValidateTime rejects the time parts; ValidateTime
			// also converts 12-hour values to 24-hour, so it must run before ApplyResult adds the
			// hours.
			if (state == DateFormatToken.END && (!_hasTime || ValidateTime()))
			{
				ApplyResult(context);
				format = NumberFormat;
				value = _result.ToOADate();
				// ToOADate counts from 30 December 1899, so 1 January 1900 gives 2 and 28 February
				// 1900 gives 60; subtracting one yields 1 and 59, while 1 March 1900 stays 61.
				// Time-only results skip this because _hasDate is false.
				if (value < 61d && value > 1d && _hasDate)
				{
					value = value - 1d;
				}
				return true;
			}
			// Reset clears flags such as _hasDate and _isPm that the failed attempt may have set
			// before the East Asian grammar runs.
			if (context.ck)
			{
				Reset();
				if (TryParseEastAsian(chars, start, end, out value, out format))
				{
					return true;
				}
			}
			format = FormatGeneral;
			value = 0d;
			return false;
		}

		/// <summary>
		/// SetInput trims the text here, and TryParse receives the trimmed bounds, so a string of
		/// only trimmed characters fails the range check in TryParse.
		/// </summary>
		public bool TryParseText(string text, out double value, out string format, FormatContext context)
		{
			char[] chars = text.ToCharArray();
			SetInput(chars, 0, chars.Length - 1);
			// A reference comparison: only that exact instance is replaced by the en-US context.
			if (ReferenceEquals(context, FormatContext.e))
			{
				context = EnUsContext;
			}
			return TryParse(_chars, _position, _end, out value, out format, context);
		}

		/// <summary>
		/// Runs the Latin-script state machine and returns END or ERROR. Each state reads one token
		/// or separator and moves on; DX_* states validate and store year, month and day and set
		/// _dateState, T_* states collect time numbers, and TX_* states store _hours, _minutes and
		/// _seconds and set _timeState. Returning END does not check the time; TryParse calls
		/// ValidateTime next.
		/// </summary>
		private DateFormatToken ParseTokens()
		{
			// Step back one place because NextChar advances before it reads.
			_position--;
			DateFormatToken state;
			DateTokenKind kind;
			int number;
			DateTokenKind separator;
			// Saved so the fallback below can reread the first token with leading spaces skipped.
			int startPosition = _position;
			ReadToken(out kind, out number);
			// One or two digits give NumberToken, three or four digits without a leading zero give
			// YearNumberOrTimeToken, a month name gives MonthToken; anything else, such as a
			// leading space or five digits, is an error for now.
			switch (kind)
			{
				case DateTokenKind.NumberToken:
					state = DateFormatToken.N;
					_number1 = number;
					break;
				case DateTokenKind.YearNumberOrTimeToken:
					state = DateFormatToken.NL;
					_number1 = number;
					break;
				case DateTokenKind.MonthToken:
					_hasDate = true;
					_number1 = number;
					state = DateFormatToken.D_M;
					break;
				default:
					state = DateFormatToken.ERROR;
					break;
			}
			// Fallback with _isFirstToken cleared so spaces are skipped; it accepts only a number,
			// a month name and nothing after them, e.g. " 5 mar" becomes 5 March of the current
			// year.
			if (state == DateFormatToken.ERROR)
			{
				_isFirstToken = false;
				_position = startPosition;
				ReadToken(out kind, out number);
				if (kind == DateTokenKind.NumberToken)
				{
					_number1 = number;
					separator = ReadSeparator();
					if (separator == DateTokenKind.SEP_Date || separator == DateTokenKind.SEP_Space || separator == DateTokenKind.UnknownToken)
					{
						ReadToken(out kind, out number);
						if (kind == DateTokenKind.MonthToken)
						{
							_hasDate = true;
							_number2 = number;
							state = DateFormatToken.DX_NM;
						}
					}
					// This read must be End; any further token rejects the input.
					ReadToken(out kind, out number);
					if (state == DateFormatToken.DX_NM && kind == DateTokenKind.End)
					{
						if (IsValidDate(DateTime.Now.Year, _number2, _number1))
						{
							state = DateFormatToken.END;
							_dateState = DateFormatToken.DX_NM;
							_year = DateTime.Now.Year;
							_month = _number2;
							_day = _number1;
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
					}
					else
					{
						state = DateFormatToken.ERROR;
					}
				}
			}
			// From here on, spaces before tokens are skipped.
			_isFirstToken = false;
			while (state != DateFormatToken.ERROR && state != DateFormatToken.END)
			{
				switch (state)
				{
					// N: a one- or two-digit number is in _number1, and the separator decides
					// whether it starts a date, a time or an hour with am/pm.
					case DateFormatToken.N:
						separator = ReadSeparator();
						// '.' and ", " have no case here, so the state stays N and the next
						// separator is read; "5. mar" therefore parses like "5 mar".
						switch (separator)
						{
							case DateTokenKind.SEP_Date:
								_hasDate = true;
								state = DateFormatToken.D_Nd;
								break;
							case DateTokenKind.SEP_Space:
								state = DateFormatToken.NS;
								break;
							case DateTokenKind.SEP_Time:
								if (_hasTime)
								{
									state = DateFormatToken.ERROR;
								}
								else
								{
									_hasTime = true;
									state = DateFormatToken.T_Nt;
								}
								break;
							// A lone number is neither a date nor a time.
							case DateTokenKind.End:
								state = DateFormatToken.ERROR;
								break;
							// "5 am" is an hour on its own; hours above 12 cannot take am/pm.
							case DateTokenKind.Am:
								if (_hasTime || _number1 > 12)
								{
									state = DateFormatToken.ERROR;
								}
								else
								{
									_isAm = true;
									_hasTime = true;
									state = DateFormatToken.TX_N;
								}
								break;
							case DateTokenKind.Pm:
								if (_hasTime || _number1 > 12)
								{
									state = DateFormatToken.ERROR;
								}
								else
								{
									state = DateFormatToken.TX_N;
									_isPm = true;
									_hasTime = true;
								}
								break;
							// Letters directly after the digits, as in "5mar", come back from
							// ReadSeparator as UnknownToken with the cursor stepped back, so the
							// month name is read here.
							case DateTokenKind.UnknownToken:
								ReadToken(out kind, out number);
								if (kind != DateTokenKind.MonthToken)
								{
									state = DateFormatToken.ERROR;
								}
								else
								{
									_hasDate = true;
									_number2 = number;
									state = DateFormatToken.DX_NM;
								}
								break;
						}
						break;
					// NL: a three- or four-digit number. With a date separator it must be a year
					// from 1900 on, as in "2024-3-5"; with ':' it is an hour count, as in
					// "100:30".
					case DateFormatToken.NL:
						separator = ReadSeparator();
						switch (separator)
						{
							case DateTokenKind.SEP_Date:
								if (_number1 < 1900)
								{
									state = DateFormatToken.ERROR;
								}
								else
								{
									_hasDate = true;
									state = DateFormatToken.D_Y;
								}
								break;
							case DateTokenKind.SEP_Time:
								if (_hasTime)
								{
									state = DateFormatToken.ERROR;
								}
								else
								{
									state = DateFormatToken.T_Nt;
									_hasTime = true;
								}
								break;
							default:
								state = DateFormatToken.ERROR;
								break;
						}
						break;
					// NS: number and space; only a month name may follow, as in "5 March".
					case DateFormatToken.NS:
						ReadToken(out kind, out number);
						if (kind == DateTokenKind.MonthToken)
						{
							_hasDate = true;
							state = DateFormatToken.DX_NM;
							_number2 = number;
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// D_Nd: "n/" or "n-" read; the next token picks the shape: another small
					// number, a year (only without ck), or a month name as in "5-Mar".
					case DateFormatToken.D_Nd:
						ReadToken(out kind, out number);
						switch (kind)
						{
							case DateTokenKind.NumberToken:
								_number2 = number;
								state = DateFormatToken.DX_NN;
								break;
							case DateTokenKind.YearNumberOrTimeToken:
								if (!_context.ck)
								{
									_number2 = number;
									state = DateFormatToken.DX_NY;
								}
								else
								{
									state = DateFormatToken.ERROR;
								}
								break;
							case DateTokenKind.MonthToken:
								_number2 = number;
								state = DateFormatToken.DX_NM;
								break;
							default:
								state = DateFormatToken.ERROR;
								break;
						}
						break;
					// D_M: a month name came first, as in "Mar 5" or "March-5", and a number must
					// follow.
					case DateFormatToken.D_M:
						separator = ReadSeparator();
						if (separator == DateTokenKind.UnknownToken || separator == DateTokenKind.SEP_Date || separator == DateTokenKind.SEP_Space)
						{
							ReadToken(out kind, out number);
							if (IsNumber(kind))
							{
								_number2 = number;
								state = DateFormatToken.DX_MN;
							}
							else
							{
								state = DateFormatToken.ERROR;
							}
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// D_Y: "yyyy-" read; the month must be a one- or two-digit number.
					case DateFormatToken.D_Y:
						ReadToken(out kind, out number);
						if (kind == DateTokenKind.NumberToken)
						{
							_number2 = number;
							state = DateFormatToken.D_YM;
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// D_YM: year and month read. A further date separator leads to the day. With
					// ck set, "2024/3" alone means the first of that month, and a space and a
					// number start a time with the date fixed to the first of the month.
					case DateFormatToken.D_YM:
						separator = ReadSeparator();
						if (separator == DateTokenKind.SEP_Date)
						{
							state = DateFormatToken.D_YMd;
						}
						else if (separator == DateTokenKind.End && _context.ck)
						{
							if (IsValidDate(_number1, _number2, 1))
							{
								_dateState = DateFormatToken.DX_YM;
								_year = _number1;
								_month = _number2;
								_day = 1;
								state = DateFormatToken.END;
							}
							else
							{
								state = DateFormatToken.ERROR;
							}
						}
						else if (separator == DateTokenKind.SEP_Space && _context.ck)
						{
							ReadToken(out kind, out number);
							if (IsNumber(kind) && !_hasTime && IsValidDate(_number1, _number2, 1))
							{
								_hasTime = true;
								_dateState = DateFormatToken.DX_YM;
								_year = _number1;
								_month = _number2;
								_day = 1;
								state = DateFormatToken.T_N;
								_number1 = number;
							}
							else
							{
								state = DateFormatToken.ERROR;
							}
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					case DateFormatToken.D_YMd:
						ReadToken(out kind, out number);
						if (kind == DateTokenKind.NumberToken)
						{
							_number3 = number;
							state = DateFormatToken.DX_YMN;
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// DX_NN: two small numbers. At the end they are tried in order: month/day of
					// the current year; without ck, month/two-digit year; with ck, day/month and
					// then two-digit year/month. "3/14" is 14 March, and without ck "12/99" is
					// December 1999 because day 99 is invalid.
					case DateFormatToken.DX_NN:
						separator = ReadSeparator();
						switch (separator)
						{
							case DateTokenKind.SEP_Space:
								state = DateFormatToken.D_NNs;
								break;
							case DateTokenKind.End:
								if (IsValidDate(DateTime.Now.Year, _number1, _number2))
								{
									_dateState = DateFormatToken.DX_NN;
									_year = DateTime.Now.Year;
									_month = _number1;
									_day = _number2;
									state = DateFormatToken.END;
								}
								else if (!_context.ck && IsValidDate(ToFullYear(_number2), _number1, 1))
								{
									_dateState = DateFormatToken.DX_MY;
									_year = ToFullYear(_number2);
									_month = _number1;
									_day = 1;
									state = DateFormatToken.END;
								}
								else if (_context.ck && IsValidDate(DateTime.Now.Year, _number2, _number1))
								{
									_dateState = DateFormatToken.DX_NN;
									_year = DateTime.Now.Year;
									_month = _number2;
									_day = _number1;
									state = DateFormatToken.END;
								}
								else if (_context.ck && IsValidDate(ToFullYear(_number1), _number2, 1))
								{
									_dateState = DateFormatToken.DX_MY;
									_year = ToFullYear(_number1);
									_month = _number2;
									_day = 1;
									state = DateFormatToken.END;
								}
								else
								{
									state = DateFormatToken.ERROR;
								}
								break;
							case DateTokenKind.SEP_Date:
								state = DateFormatToken.D_NNd;
								break;
							default:
								state = DateFormatToken.ERROR;
								break;
						}
						break;
					// D_NNd: the third number of "n/n/n".
					case DateFormatToken.D_NNd:
						ReadToken(out kind, out number);
						if (IsNumber(kind))
						{
							_number3 = number;
							state = DateFormatToken.DX_NNN;
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// DX_MN: month name and then a number, tried first as a day of the current
					// year and then as a year: "Mar 5" is 5 March, "Mar 45" is March 1945. The
					// check runs before the separator after the number is read.
					case DateFormatToken.DX_MN:
						if (IsValidDate(DateTime.Now.Year, _number1, _number2))
						{
							_dateState = DateFormatToken.DX_MD;
							_year = DateTime.Now.Year;
							_month = _number1;
							_day = _number2;
						}
						else if (IsValidDate(ToFullYear(_number2), _number1, 1))
						{
							_dateState = DateFormatToken.DX_MY;
							_year = ToFullYear(_number2);
							_month = _number1;
							_day = 1;
						}
						else
						{
							state = DateFormatToken.ERROR;
							break;
						}
						separator = ReadSeparator();
						switch (separator)
						{
							// ", " leads to a year, as in "Mar 5, 2024"; a space leads to a time.
							case DateTokenKind.SEP_Comma:
								state = DateFormatToken.D_MNc;
								break;
							case DateTokenKind.End:
								state = DateFormatToken.END;
								break;
							case DateTokenKind.SEP_Space:
								state = DateFormatToken.D_MNs;
								break;
							default:
								state = DateFormatToken.ERROR;
								break;
						}
						break;
					// DX_NM: day and month name read; the separator decides between a year, a time
					// or the end.
					case DateFormatToken.DX_NM:
						separator = ReadSeparator();
						switch (separator)
						{
							case DateTokenKind.SEP_Date:
								state = DateFormatToken.D_NMd;
								break;
							case DateTokenKind.SEP_Space:
								state = DateFormatToken.D_NMs;
								break;
							case DateTokenKind.End:
								if (IsValidDate(DateTime.Now.Year, _number2, _number1))
								{
									_dateState = state;
									_year = DateTime.Now.Year;
									_month = _number2;
									_day = _number1;
									state = DateFormatToken.END;
								}
								else
								{
									state = DateFormatToken.ERROR;
								}
								break;
							// Digits directly after the month name, as in "5mar2024", come back as
							// UnknownToken, so the year is read here.
							case DateTokenKind.UnknownToken:
								ReadToken(out kind, out number);
								if (IsNumber(kind))
								{
									_number3 = number;
									state = DateFormatToken.DX_NMY;
								}
								else
								{
									state = DateFormatToken.ERROR;
								}
								break;
							default:
								state = DateFormatToken.ERROR;
								break;
						}
						break;
					case DateFormatToken.D_NMd:
						ReadToken(out kind, out number);
						if (IsNumber(kind))
						{
							_number3 = number;
							state = DateFormatToken.DX_NMY;
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// D_NMs: "day month " read and then a number. If ':' or am/pm follows it, the
					// number is an hour and the year is the current one, as in "5 Mar 10:30"; if a
					// space or the end follows, it is the year, as in "5 Mar 2024".
					case DateFormatToken.D_NMs:
						ReadToken(out kind, out number);
						if (IsNumber(kind))
						{
							separator = ReadSeparator();
							if (separator == DateTokenKind.SEP_Time || separator == DateTokenKind.Am || separator == DateTokenKind.Pm)
							{
								if (_hasTime)
								{
									state = DateFormatToken.ERROR;
								}
								else
								{
									if (IsValidDate(DateTime.Now.Year, _number2, _number1))
									{
										_dateState = DateFormatToken.DX_NM;
										_day = _number1;
										_month = _number2;
										_year = DateTime.Now.Year;
									}
									else
									{
										state = DateFormatToken.ERROR;
										break;
									}
									_hasTime = true;
									if (separator == DateTokenKind.SEP_Time)
									{
										_number1 = number;
										state = DateFormatToken.T_Nt;
									}
									else if (kind == DateTokenKind.NumberToken && number < 13)
									{
										if (separator == DateTokenKind.Am)
										{
											_isAm = true;
										}
										else
										{
											_isPm = true;
										}
										_number1 = number;
										state = DateFormatToken.TX_N;
									}
									else
									{
										state = DateFormatToken.ERROR;
									}
								}
							}
							else if (separator == DateTokenKind.SEP_Space || separator == DateTokenKind.End)
							{
								_number3 = number;
								state = DateFormatToken.DX_NMY;
							}
							else
							{
								state = DateFormatToken.ERROR;
							}
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// DX_NY: "month/yyyy" such as "3/2024", reachable only without ck; the day is
					// fixed to 1.
					case DateFormatToken.DX_NY:
						if (IsValidDate(_number2, _number1, 1))
						{
							_month = _number1;
							_year = _number2;
							_day = 1;
						}
						else
						{
							state = DateFormatToken.ERROR;
							break;
						}
						_dateState = state;
						// After a complete date, a further number starts a time; any other token
						// must be the end.
						ReadToken(out kind, out number);
						if (!IsNumber(kind))
						{
							state = kind == DateTokenKind.End ? DateFormatToken.END : DateFormatToken.ERROR;
						}
						else if (_hasTime)
						{
							state = DateFormatToken.ERROR;
						}
						else
						{
							_number1 = number;
							state = DateFormatToken.T_N;
							_hasTime = true;
						}
						break;
					// DX_NNN: the order of the three numbers depends on the context:
					// year/month/day with ck, day/month/year for en-AU and en-GB, otherwise
					// month/day/year. "1/2/23" is 2 January 2023 by default, 1 February 2023 for
					// en-GB and 23 February 2001 with ck.
					case DateFormatToken.DX_NNN:
						if (_context.ck)
						{
							if (IsValidDate(ToFullYear(_number1), _number2, _number3))
							{
								_year = ToFullYear(_number1);
								_month = _number2;
								_day = _number3;
							}
							else
							{
								state = DateFormatToken.ERROR;
								break;
							}
						}
						else if (_context.cl == FormatContext.LanguageCodeId.en_AU || _context.cl == FormatContext.LanguageCodeId.en_GB)
						{
							if (IsValidDate(ToFullYear(_number3), _number2, _number1))
							{
								_year = ToFullYear(_number3);
								_month = _number2;
								_day = _number1;
							}
							else
							{
								state = DateFormatToken.ERROR;
								break;
							}
						}
						else if (IsValidDate(ToFullYear(_number3), _number1, _number2))
						{
							_year = ToFullYear(_number3);
							_month = _number1;
							_day = _number2;
						}
						else
						{
							state = DateFormatToken.ERROR;
							break;
						}
						_dateState = state;
						ReadToken(out kind, out number);
						if (!IsNumber(kind))
						{
							state = kind == DateTokenKind.End ? DateFormatToken.END : DateFormatToken.ERROR;
						}
						else if (_hasTime)
						{
							state = DateFormatToken.ERROR;
						}
						else
						{
							_hasTime = true;
							_number1 = number;
							state = DateFormatToken.T_N;
						}
						break;
					// D_NNs: two small numbers and a space, which must be followed by a time; the
					// date readings match DX_NN except that ck has no day/month reading.
					case DateFormatToken.D_NNs:
						if (IsValidDate(DateTime.Now.Year, _number1, _number2))
						{
							_dateState = DateFormatToken.DX_MD;
							_year = DateTime.Now.Year;
							_month = _number1;
							_day = _number2;
						}
						else if (!_context.ck && IsValidDate(ToFullYear(_number2), _number1, 1))
						{
							_dateState = DateFormatToken.DX_MY;
							_year = ToFullYear(_number2);
							_month = _number1;
							_day = 1;
						}
						else if (_context.ck && IsValidDate(ToFullYear(_number1), _number2, 1))
						{
							_dateState = DateFormatToken.DX_MY;
							_year = ToFullYear(_number1);
							_month = _number2;
							_day = 1;
						}
						else
						{
							state = DateFormatToken.ERROR;
							break;
						}
						ReadToken(out kind, out number);
						if (IsNumber(kind))
						{
							if (_hasTime)
							{
								state = DateFormatToken.ERROR;
							}
							else
							{
								_hasTime = true;
								_number1 = number;
								state = DateFormatToken.T_N;
							}
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// DX_NMY: day, month name and year, e.g. "5-Mar-24" is 5 March 2024.
					case DateFormatToken.DX_NMY:
						if (IsValidDate(ToFullYear(_number3), _number2, _number1))
						{
							_year = ToFullYear(_number3);
							_month = _number2;
							_day = _number1;
						}
						else
						{
							state = DateFormatToken.ERROR;
							break;
						}
						_dateState = state;
						ReadToken(out kind, out number);
						if (!IsNumber(kind))
						{
							state = kind == DateTokenKind.End ? DateFormatToken.END : DateFormatToken.ERROR;
						}
						else if (_hasTime)
						{
							state = DateFormatToken.ERROR;
						}
						else
						{
							_hasTime = true;
							_number1 = number;
							state = DateFormatToken.T_N;
						}
						break;
					// DX_YMN: year (at least 1900, checked in NL), month and day.
					case DateFormatToken.DX_YMN:
						if (IsValidDate(_number1, _number2, _number3))
						{
							_year = _number1;
							_month = _number2;
							_day = _number3;
						}
						else
						{
							state = DateFormatToken.ERROR;
							break;
						}
						_dateState = state;
						ReadToken(out kind, out number);
						if (!IsNumber(kind))
						{
							state = kind == DateTokenKind.End ? DateFormatToken.END : DateFormatToken.ERROR;
						}
						else if (_hasTime)
						{
							state = DateFormatToken.ERROR;
						}
						else
						{
							_hasTime = true;
							_number1 = number;
							state = DateFormatToken.T_N;
						}
						break;
					// DX_MDC: "Mar 5, 2024", with the month in _number1, the day in _number2 and
					// the year in _number3.
					case DateFormatToken.DX_MDC:
						if (IsValidDate(ToFullYear(_number3), _number1, _number2))
						{
							_year = ToFullYear(_number3);
							_month = _number1;
							_day = _number2;
						}
						else
						{
							state = DateFormatToken.ERROR;
							break;
						}
						_dateState = state;
						ReadToken(out kind, out number);
						if (!IsNumber(kind))
						{
							state = kind == DateTokenKind.End ? DateFormatToken.END : DateFormatToken.ERROR;
						}
						else if (_hasTime)
						{
							state = DateFormatToken.ERROR;
						}
						else
						{
							_hasTime = true;
							_number1 = number;
							state = DateFormatToken.T_N;
						}
						break;
					case DateFormatToken.D_MNc:
						ReadToken(out kind, out number);
						if (IsNumber(kind))
						{
							_number3 = number;
							state = DateFormatToken.DX_MDC;
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// D_MNs: "Mar 5 " read; only a time may follow, so "Mar 5 2024" is rejected.
					case DateFormatToken.D_MNs:
						ReadToken(out kind, out number);
						if (IsNumber(kind))
						{
							if (_hasTime)
							{
								state = DateFormatToken.ERROR;
							}
							else
							{
								_hasTime = true;
								_number1 = number;
								state = DateFormatToken.T_N;
							}
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// T_N: an hour is in _number1 after a date, and am/pm or ':' must follow.
					case DateFormatToken.T_N:
						separator = ReadSeparator();
						if (separator == DateTokenKind.Am || separator == DateTokenKind.Pm)
						{
							if (_number1 > 12)
							{
								state = DateFormatToken.ERROR;
								break;
							}
							if (separator == DateTokenKind.Am)
							{
								_isAm = true;
							}
							else
							{
								_isPm = true;
							}
							_hasTime = true;
							state = DateFormatToken.TX_N;
						}
						else if (separator == DateTokenKind.SEP_Time)
						{
							state = DateFormatToken.T_Nt;
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					case DateFormatToken.T_Nt:
						ReadToken(out kind, out number);
						if (IsNumber(kind))
						{
							_number2 = number;
							state = DateFormatToken.T_NN;
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// T_NN: two time numbers read; am/pm requires the first to be at most 12.
					case DateFormatToken.T_NN:
						separator = ReadSeparator();
						if (separator == DateTokenKind.Am || separator == DateTokenKind.Pm)
						{
							if (_number1 > 12)
							{
								state = DateFormatToken.ERROR;
								break;
							}
							if (separator == DateTokenKind.Am)
							{
								_isAm = true;
							}
							else
							{
								_isPm = true;
							}
							state = DateFormatToken.TX_NN;
							break;
						}
						switch (separator)
						{
							// With a fraction, "5:30.25" means 5 minutes 30.25 seconds; without
							// one, "5:30" means 5 hours 30 minutes.
							case DateTokenKind.End:
								if (_hasFraction)
								{
									_minutes = _number1;
									_seconds = _number2;
									_hours = 0;
								}
								else
								{
									_hours = _number1;
									_minutes = _number2;
									_seconds = 0;
								}
								_timeState = DateFormatToken.TX_NN;
								state = DateFormatToken.END;
								break;
							case DateTokenKind.SEP_Space:
								state = DateFormatToken.TX_NN;
								break;
							case DateTokenKind.SEP_Time:
								state = DateFormatToken.T_NNt;
								break;
							// The state returns to T_NN so that the end, a space or am/pm can
							// still follow; a second '.' fails because _hasFraction is set.
							case DateTokenKind.SEP_Milli:
								_fraction = ReadFraction();
								if (_fraction < 0d || _hasFraction)
								{
									state = DateFormatToken.ERROR;
									break;
								}
								_hasFraction = true;
								state = DateFormatToken.T_NN;
								break;
							default:
								state = DateFormatToken.ERROR;
								break;
						}
						break;
					// T_NNt: a second ':' was read, and the third number gives the seconds.
					case DateFormatToken.T_NNt:
						ReadToken(out kind, out number);
						if (IsNumber(kind))
						{
							if (_hasFraction)
							{
								_number3 = (int)(_fraction * Math.Pow(10d, _fractionDigits));
							}
							else
							{
								_number3 = number;
							}
							state = DateFormatToken.T_NNN;
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// T_NNN: three time numbers read; a fraction may follow the seconds once.
					case DateFormatToken.T_NNN:
						separator = ReadSeparator();
						switch (separator)
						{
							case DateTokenKind.Am:
							case DateTokenKind.Pm:
								if (_number1 > 12)
								{
									state = DateFormatToken.ERROR;
								}
								else
								{
									if (separator == DateTokenKind.Am)
									{
										_isAm = true;
									}
									else
									{
										_isPm = true;
									}
									state = DateFormatToken.TX_NNN;
								}
								break;
							case DateTokenKind.SEP_Milli:
								if (_hasFraction)
								{
									state = DateFormatToken.ERROR;
								}
								else
								{
									_fraction = ReadFraction();
									if (_fraction < 0d)
									{
										state = DateFormatToken.ERROR;
									}
									else
									{
										_hasFraction = true;
										state = DateFormatToken.T_NNN;
									}
								}
								break;
							case DateTokenKind.End:
								_timeState = DateFormatToken.TX_NNN;
								_hours = _number1;
								_minutes = _number2;
								_seconds = _number3;
								state = DateFormatToken.END;
								break;
							case DateTokenKind.SEP_Space:
								state = DateFormatToken.TX_NNN;
								break;
							default:
								state = DateFormatToken.ERROR;
								break;
						}
						break;
					// TX states: the time is complete and its parts are stored; a date may still
					// follow, as in "10:30 3/14", but only when no date came before the time.
					case DateFormatToken.TX_N:
					case DateFormatToken.TX_NN:
					case DateFormatToken.TX_NNN:
						if (state == DateFormatToken.TX_N)
						{
							_hours = _number1;
							_minutes = 0;
							_seconds = 0;
						}
						else if (state == DateFormatToken.TX_NN)
						{
							if (_hasFraction)
							{
								_minutes = _number1;
								_seconds = _number2;
								_hours = 0;
							}
							else
							{
								_hours = _number1;
								_minutes = _number2;
								_seconds = 0;
							}
						}
						else
						{
							_hours = _number1;
							_minutes = _number2;
							_seconds = _number3;
						}
						_timeState = state;
						ReadToken(out kind, out number);
						switch (kind)
						{
							case DateTokenKind.NumberToken:
							case DateTokenKind.YearNumberOrTimeToken:
								if (_hasDate)
								{
									state = DateFormatToken.ERROR;
									break;
								}
								_number1 = number;
								state = kind == DateTokenKind.NumberToken ? DateFormatToken.N : DateFormatToken.NL;
								break;
							case DateTokenKind.MonthToken:
								if (_hasDate)
								{
									state = DateFormatToken.ERROR;
									break;
								}
								_hasDate = true;
								_number1 = number;
								state = DateFormatToken.D_M;
								break;
							case DateTokenKind.End:
								state = DateFormatToken.END;
								break;
							default:
								state = DateFormatToken.ERROR;
								break;
						}
						break;
				}
			}
			return state;
		}

		/// <summary>
		/// Second grammar, used by TryParse only when context.ck is set and the main grammar
		/// failed. It covers "2024年3月5日", "3月5日", "2024年3月", era dates such as "平成31年4月30日" or
		/// "H31.4.30", and times with suffix characters or colons plus 上午/下午. Dates are written
		/// straight to value and format; times are built on 31 December 1899 and lowered by one at
		/// the end.
		/// </summary>
		private bool TryParseEastAsian(char[] chars, int start, int end, out double value, out string format)
		{
			SetInput(chars, start, end);
			DateFormatToken state;
			DateTokenKind kind;
			int number;
			// Base year added to the era year; -1 means no era was read.
			int eraOffset = -1;
			value = 0d;
			format = null;
			_position--;
			ReadEastAsianToken(out kind, out number);
			// True when the time uses ':' instead of suffix characters; the styles cannot be
			// mixed, and after the minutes only the colon style accepts a fraction or a trailing
			// 上午/下午.
			bool usesColon = false;
			switch (kind)
			{
				case DateTokenKind.EA_N:
					state = DateFormatToken.EA_N;
					_number1 = number;
					break;
				case DateTokenKind.JP_Meiji_e:
				case DateTokenKind.JP_Taisho_e:
				case DateTokenKind.JP_Showa_e:
				case DateTokenKind.JP_Heisei_e:
				case DateTokenKind.JP_Reiwa_e:
					_hasDate = true;
					state = DateFormatToken.JP_ERA_e;
					eraOffset = number;
					break;
				case DateTokenKind.JP_Meiji:
				case DateTokenKind.JP_Taisho:
				case DateTokenKind.JP_Showa:
				case DateTokenKind.JP_Heisei:
				case DateTokenKind.JP_Reiwa:
					_hasDate = true;
					state = DateFormatToken.JP_ERA;
					eraOffset = number;
					break;
				// Text that opens with 上午/下午 is a 12-hour time; the tokenizer has already set
				// _isAm or _isPm.
				case DateTokenKind.CN_AM:
				case DateTokenKind.CN_PM:
					_hasTime = true;
					state = DateFormatToken.CN_TX;
					break;
				default:
					state = DateFormatToken.ERROR;
					break;
			}
			_isFirstToken = false;
			bool failed = false;
			while (state != DateFormatToken.ERROR && state != DateFormatToken.END && !failed)
			{
				DateTime date;
				switch (state)
				{
					// EA_N: a number is in _number1, and what follows decides its role: 年 for a
					// year, 月 for a month, an hour suffix or ':' for an hour, or a space and 上午/下午
					// for a bare hour such as "5 下午".
					case DateFormatToken.EA_N:
						ReadEastAsianToken(out kind, out number);
						switch (kind)
						{
							case DateTokenKind.SEP_YearSuff:
								if (_hasTime)
								{
									state = DateFormatToken.ERROR;
								}
								else
								{
									_hasDate = true;
									state = DateFormatToken.EA_Y;
								}
								break;
							case DateTokenKind.SEP_MonthSuff:
								_hasDate = true;
								// A month cannot start the text after an era name or a time.
								if (eraOffset > 0 || _hasTime)
								{
									state = DateFormatToken.ERROR;
								}
								else
								{
									state = DateFormatToken.EA_M;
								}
								break;
							case DateTokenKind.SEP_Time:
								usesColon = true;
								_hasTime = true;
								if (eraOffset > 0)
								{
									state = DateFormatToken.ERROR;
								}
								else
								{
									state = DateFormatToken.EA_H;
								}
								break;
							case DateTokenKind.SEP_HourSuff:
								_hasTime = true;
								if (eraOffset > 0)
								{
									state = DateFormatToken.ERROR;
								}
								else
								{
									state = DateFormatToken.EA_H;
								}
								break;
							case DateTokenKind.SEP_Space:
								do
								{
									ReadEastAsianToken(out kind, out number);
								} while (kind == DateTokenKind.SEP_Space);
								if (kind == DateTokenKind.CN_AM || kind == DateTokenKind.CN_PM)
								{
									state = DateFormatToken.CN_H_TX;
								}
								else
								{
									state = DateFormatToken.ERROR;
								}
								break;
							default:
								state = DateFormatToken.ERROR;
								break;
						}
						break;
					// JP_ERA: an era name such as 平成 must be followed by the era year.
					case DateFormatToken.JP_ERA:
						ReadEastAsianToken(out kind, out number);
						if (kind == DateTokenKind.EA_N)
						{
							_number1 = number;
							state = DateFormatToken.EA_N;
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// CN_TX: after a leading 上午/下午 the hour must be 1 to 12.
					case DateFormatToken.CN_TX:
						ReadEastAsianToken(out kind, out number);
						if (kind == DateTokenKind.EA_N && number < 13 && number > 0)
						{
							_number1 = number;
							state = DateFormatToken.EA_N;
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					case DateFormatToken.EA_Y:
						ReadEastAsianToken(out kind, out number);
						if (kind == DateTokenKind.EA_N)
						{
							_number2 = number;
							ReadEastAsianToken(out kind, out number);
							if (kind == DateTokenKind.SEP_MonthSuff)
							{
								state = DateFormatToken.EA_YM;
								break;
							}
						}
						state = DateFormatToken.ERROR;
						break;
					case DateFormatToken.EA_M:
						ReadEastAsianToken(out kind, out number);
						if (kind == DateTokenKind.EA_N)
						{
							_number2 = number;
							ReadEastAsianToken(out kind, out number);
							if (kind == DateTokenKind.SEP_DaySuff)
							{
								state = DateFormatToken.EA_MD;
								break;
							}
						}
						state = DateFormatToken.ERROR;
						break;
					// EA_YM: "year年month月" read; a day with 日 may follow, or the end gives the
					// first of the month when no era was given.
					case DateFormatToken.EA_YM:
						ReadEastAsianToken(out kind, out number);
						if (kind == DateTokenKind.EA_N)
						{
							_number3 = number;
							ReadEastAsianToken(out kind, out number);
							state = kind == DateTokenKind.SEP_DaySuff ? DateFormatToken.EA_YMD : DateFormatToken.ERROR;
						}
						else if (kind == DateTokenKind.End && eraOffset < 0 && IsValidDate(ToFullYear(_number1), _number2, 1))
						{
							date = new DateTime(ToFullYear(_number1), _number2, 1);
							value = date.ToOADate();
							format = FormatEastAsianYearMonth;
							state = DateFormatToken.END;
						}
						else
						{
							state = DateFormatToken.ERROR;
						}
						break;
					// EA_MD: "month月day日" takes the current year.
					case DateFormatToken.EA_MD:
						ReadEastAsianToken(out kind, out number);
						if (kind == DateTokenKind.End)
						{
							int year = DateTime.Now.Year;
							if (IsValidDate(year, _number1, _number2))
							{
								date = new DateTime(year, _number1, _number2);
								value = date.ToOADate();
								format = FormatEastAsianMonthDay;
								state = DateFormatToken.END;
								break;
							}
						}
						state = DateFormatToken.ERROR;
						break;
					case DateFormatToken.EA_YMD:
						ReadEastAsianToken(out kind, out number);
						if (kind == DateTokenKind.End)
						{
							if (eraOffset < 0)
							{
								if (IsValidDate(ToFullYear(_number1), _number2, _number3))
								{
									date = new DateTime(ToFullYear(_number1), _number2, _number3);
									value = date.ToOADate();
									format = FormatEastAsianYearMonthDay;
									state = DateFormatToken.END;
									break;
								}
							}
							else if (_number1 <= 99 && _number1 >= 1 && eraOffset > 0 && IsValidDate(_number1 + eraOffset, _number2, _number3))
							{
								date = new DateTime(_number1 + eraOffset, _number2, _number3);
								value = date.ToOADate();
								format = FormatJapaneseEraLong;
								state = DateFormatToken.END;
								break;
							}
						}
						state = DateFormatToken.ERROR;
						break;
					// EA_H: the hour must be below 24 and the minutes below 60; the token after
					// the minutes must match the style recorded in usesColon.
					case DateFormatToken.EA_H:
						if (_number1 < 24)
						{
							ReadEastAsianToken(out kind, out number);
							if (kind == DateTokenKind.EA_N && number < 60)
							{
								_number2 = number;
								ReadEastAsianToken(out kind, out number);
								if (kind == DateTokenKind.SEP_Time)
								{
									if (usesColon)
									{
										state = DateFormatToken.EA_HM;
									}
									else
									{
										failed = true;
									}
								}
								else if (kind == DateTokenKind.SEP_Space)
								{
									if (usesColon)
									{
										do
										{
											ReadEastAsianToken(out kind, out number);
										} while (kind == DateTokenKind.SEP_Space);
										if (kind == DateTokenKind.CN_AM || kind == DateTokenKind.CN_PM)
										{
											state = DateFormatToken.CN_HM_TX;
										}
										else if (kind == DateTokenKind.End)
										{
											state = DateFormatToken.EA_HM;
										}
										else
										{
											failed = true;
										}
									}
									else
									{
										failed = true;
									}
								}
								else if (kind == DateTokenKind.SEP_MinuteSuff)
								{
									if (usesColon)
									{
										failed = true;
									}
									else
									{
										state = DateFormatToken.EA_HM;
									}
								}
							}
							else
							{
								failed = true;
							}
						}
						else
						{
							failed = true;
						}
						break;
					// EA_HM: the end gives an hour-and-minute time, or a seconds number below 60
					// follows.
					case DateFormatToken.EA_HM:
						ReadEastAsianToken(out kind, out number);
						if (kind == DateTokenKind.End)
						{
							// 12-hour to 24-hour: "下午3时20分" becomes 15:20, and 上午12 becomes hour
							// 0.
							if (_isPm && _number1 != 12)
							{
								_number1 += 12;
							}
							if (_isAm && _number1 == 12)
							{
								_number1 = 0;
							}
							// Times start at 31 December 1899, serial 1, and the final step
							// subtracts one: "10时30分" gives 1.4375 here and 0.4375 on return.
							date = new DateTime(1899, 12, 31);
							date = date.AddHours(_number1);
							_result = date.AddMinutes(_number2);
							value = _result.ToOADate();
							if (_context.k == "ja-JP")
							{
								format = FormatJapaneseHourMinute;
							}
							else if (_isAm || _isPm)
							{
								format = FormatChineseAmPmHourMinute;
							}
							else
							{
								format = FormatChineseHourMinute;
							}
							state = DateFormatToken.END;
						}
						else if (kind == DateTokenKind.EA_N && number < 60)
						{
							_number3 = number;
							ReadEastAsianToken(out kind, out number);
							switch (kind)
							{
								case DateTokenKind.SEP_Space:
									if (usesColon)
									{
										do
										{
											ReadEastAsianToken(out kind, out number);
										} while (kind == DateTokenKind.SEP_Space);
										if (kind == DateTokenKind.CN_AM || kind == DateTokenKind.CN_PM)
										{
											state = DateFormatToken.CN_HMS_TX;
										}
										else if (kind == DateTokenKind.End)
										{
											state = DateFormatToken.EA_HMS;
										}
										else
										{
											failed = true;
										}
									}
									else
									{
										failed = true;
									}
									break;
								case DateTokenKind.SEP_Point:
									if (usesColon)
									{
										int fractionStart = _position;
										ReadEastAsianToken(out kind, out number);
										if (number < 1000 && kind == DateTokenKind.EA_N)
										{
											_hasFraction = true;
											// The digits read give the fraction of a second: "5" is 0.5, "05" is 0.05.
											_fraction = number / Math.Pow(10d, _position - fractionStart);
											ReadEastAsianToken(out kind, out number);
											switch (kind)
											{
												case DateTokenKind.End:
													state = DateFormatToken.EA_HMS_MS;
													break;
												case DateTokenKind.SEP_Space:
													do
													{
														ReadEastAsianToken(out kind, out number);
													} while (kind == DateTokenKind.SEP_Space);
													if (kind == DateTokenKind.CN_AM || kind == DateTokenKind.CN_PM || kind == DateTokenKind.End)
													{
														state = DateFormatToken.EA_HMS_MS;
													}
													else
													{
														failed = true;
													}
													break;
												default:
													failed = true;
													break;
											}
										}
										else
										{
											failed = true;
										}
									}
									else
									{
										failed = true;
									}
									break;
								case DateTokenKind.SEP_SecondSuff:
									if (usesColon)
									{
										failed = true;
									}
									else
									{
										state = DateFormatToken.EA_HMS;
									}
									break;
								default:
									failed = true;
									break;
							}
						}
						else
						{
							failed = true;
						}
						break;
					// EA_HMS: spaces may come before the end.
					case DateFormatToken.EA_HMS:
						ReadEastAsianToken(out kind, out number);
						while (kind == DateTokenKind.SEP_Space)
						{
							ReadEastAsianToken(out kind, out number);
						}
						if (kind == DateTokenKind.End)
						{
							if (_isPm && _number1 != 12)
							{
								_number1 += 12;
							}
							if (_isAm && _number1 == 12)
							{
								_number1 = 0;
							}
							date = new DateTime(1899, 12, 31);
							date = date.AddHours(_number1);
							date = date.AddMinutes(_number2);
							_result = date.AddSeconds(_number3);
							value = _result.ToOADate();
							if (_context.k == "ja-JP")
							{
								format = FormatJapaneseHourMinuteSecond;
							}
							else if (_isAm || _isPm)
							{
								format = FormatChineseAmPmHourMinuteSecond;
							}
							else
							{
								format = FormatChineseHourMinuteSecond;
							}
							state = DateFormatToken.END;
						}
						else
						{
							failed = true;
						}
						break;
					// EA_HMS_MS: the fraction is added as milliseconds, so a trailing ".5" adds
					// 500 ms.
					case DateFormatToken.EA_HMS_MS:
						ReadEastAsianToken(out kind, out number);
						if (kind == DateTokenKind.End)
						{
							if (_isPm && _number1 != 12)
							{
								_number1 += 12;
							}
							if (_isAm && _number1 == 12)
							{
								_number1 = 0;
							}
							date = new DateTime(1899, 12, 31);
							date = date.AddHours(_number1);
							date = date.AddMinutes(_number2);
							date = date.AddSeconds(_number3);
							_result = date.AddMilliseconds(_fraction * 1000d);
							value = _result.ToOADate();
							format = FormatMinuteSecondFraction;
							state = DateFormatToken.END;
						}
						else
						{
							failed = true;
						}
						break;
					// JP_ERA_e: the short form "letter year.month.day" with an era year of 1 to
					// 99, e.g. "H31.4.30" becomes 30 April 2019.
					case DateFormatToken.JP_ERA_e:
						ReadEastAsianToken(out kind, out number);
						bool parsed = false;
						if (kind == DateTokenKind.EA_N && number < 100 && number > 0)
						{
							_number1 = number;
							ReadEastAsianToken(out kind, out number);
							if (kind == DateTokenKind.SEP_Point)
							{
								ReadEastAsianToken(out kind, out number);
								if (kind == DateTokenKind.EA_N)
								{
									_number2 = number;
									ReadEastAsianToken(out kind, out number);
									if (kind == DateTokenKind.SEP_Point)
									{
										ReadEastAsianToken(out kind, out number);
										if (kind == DateTokenKind.EA_N)
										{
											_number3 = number;
											ReadEastAsianToken(out kind, out number);
											if (kind == DateTokenKind.End && eraOffset > 0 && IsValidDate(_number1 + eraOffset, _number2, _number3))
											{
												date = new DateTime(_number1 + eraOffset, _number2, _number3);
												value = date.ToOADate();
												format = FormatJapaneseEraShort;
												parsed = true;
											}
										}
									}
								}
							}
						}
						state = parsed ? DateFormatToken.END : DateFormatToken.ERROR;
						break;
					// 上午/下午 came after the time; the 12-hour fix is judged on _number1, the hour
					// as written, and applied to _hours.
					case DateFormatToken.CN_H_TX:
					case DateFormatToken.CN_HM_TX:
					case DateFormatToken.CN_HMS_TX:
						if (state == DateFormatToken.CN_HMS_TX)
						{
							_hours = _number1;
							_minutes = _number2;
							_seconds = _number3;
						}
						else if (state == DateFormatToken.CN_HM_TX)
						{
							_hours = _number1;
							_minutes = _number2;
							_seconds = 0;
						}
						else
						{
							_hours = _number1;
							_minutes = 0;
							_seconds = 0;
						}
						if (_isPm && _number1 != 12)
						{
							_hours += 12;
						}
						if (_isAm && _number1 == 12)
						{
							_hours = 0;
						}
						date = new DateTime(1899, 12, 31);
						date = date.AddHours(_hours);
						date = date.AddMinutes(_minutes);
						_result = date.AddSeconds(_seconds);
						value = _result.ToOADate();
						if (state == DateFormatToken.CN_HM_TX || state == DateFormatToken.CN_H_TX)
						{
							format = FormatHourMinuteAmPm;
						}
						else
						{
							format = FormatHourMinuteSecondAmPm;
						}
						state = DateFormatToken.END;
						break;
					default:
						state = DateFormatToken.ERROR;
						break;
				}
			}
			// Lowers each result below 61 by one: times built on 31 December 1899 come back into 0
			// to 1, and dates in January and February 1900 get the same shift as in TryParse.
			if (state == DateFormatToken.END)
			{
				if (value < 61d)
				{
					value = value - 1d;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clears only the flags and the fraction digit count; the number fields, _dateState and
		/// _timeState keep their old values.
		/// </summary>
		private void Reset()
		{
			_hasFraction = false;
			_fractionDigits = 0;
			_isPm = false;
			_isAm = false;
			_hasDate = false;
			_hasTime = false;
			_isOutOfRange = false;
			_isFirstToken = true;
		}

		/// <summary>
		/// Builds _result and NumberFormat from the parts ParseTokens stored. The date format
		/// follows _dateState; a time then replaces it, using the date-and-time format when both
		/// were read.
		/// </summary>
		private void ApplyResult(FormatContext context)
		{
			if (_hasDate)
			{
				switch (_dateState)
				{
					case DateFormatToken.DX_NN:
					case DateFormatToken.DX_NM:
					case DateFormatToken.DX_MD:
						NumberFormat = FormatDayMonth;
						// Only two bare numbers (DX_NN) switch to the month-day format under ck.
						if (_dateState == DateFormatToken.DX_NN && context.ck)
						{
							NumberFormat = FormatEastAsianMonthDay;
						}
						break;
					case DateFormatToken.DX_NY:
					case DateFormatToken.DX_MY:
					case DateFormatToken.DX_YM:
						NumberFormat = FormatMonthYear;
						break;
					case DateFormatToken.DX_NNN:
					case DateFormatToken.DX_YMN:
						NumberFormat = FormatShortDate;
						if (context.ck)
						{
							NumberFormat = FormatEastAsianShortDate;
						}
						else if (_context.cl == FormatContext.LanguageCodeId.en_AU)
						{
							NumberFormat = FormatAuShortDate;
						}
						else if (_context.cl == FormatContext.LanguageCodeId.en_GB)
						{
							NumberFormat = FormatGbShortDate;
						}
						break;
					case DateFormatToken.DX_NMY:
					case DateFormatToken.DX_MDC:
						NumberFormat = FormatDayMonthYear;
						break;
					default:
						return;
				}
				// IsValidDate accepted these values when they were stored.
				_result = new DateTime(_year, _month, _day);
			}
			if (_hasTime)
			{
				if (_timeState == DateFormatToken.TX_N)
				{
					NumberFormat = FormatHourMinuteAmPm;
				}
				else if (_timeState == DateFormatToken.TX_NN)
				{
					if (_isPm || _isAm)
					{
						NumberFormat = FormatHourMinuteAmPm;
					}
					else
					{
						NumberFormat = FormatHourMinute;
					}
				}
				else if (_timeState == DateFormatToken.TX_NNN)
				{
					if (_isPm || _isAm)
					{
						NumberFormat = FormatHourMinuteSecondAmPm;
					}
					else
					{
						NumberFormat = FormatHourMinuteSecond;
					}
				}
				else
				{
					return;
				}
				// Hours above 23, which ValidateTime allows, take the elapsed-hours format, as for
				// "100:30" (value 4.1875).
				if (_hours > 23)
				{
					NumberFormat = FormatElapsedHours;
				}
				if (_hasDate)
				{
					if (_isOutOfRange)
					{
						NumberFormat = FormatGeneral;
					}
					else if (context.ck)
					{
						NumberFormat = FormatEastAsianShortDateTime;
					}
					else
					{
						NumberFormat = FormatShortDateTime;
					}
				}
				// An overflowing minute or second with a normal hour, such as "10:75", falls back
				// to General; the value is still 10 hours plus 75 minutes, 0.46875.
				if (_isOutOfRange && _hours < 24)
				{
					NumberFormat = FormatGeneral;
				}
				// A fraction overrides every other format.
				if (_hasFraction)
				{
					NumberFormat = FormatMinuteSecondFraction;
				}
				// Time-only input starts from 30 December 1899, serial 0, so "12:00" yields 0.5.
				if (!_hasDate)
				{
					_result = new DateTime(1899, 12, 30);
				}
				_result = _result.AddHours(_hours);
				_result = _result.AddMinutes(_minutes);
				_result = _result.AddSeconds(_seconds);
				if (_hasFraction)
				{
					// `_fraction` is a fraction of a second here (0.25 is 250 ms).
					_result = _result.AddMilliseconds(_fraction * 1000d);
				}
			}
		}

		/// <summary>
		/// Reads one token: a digit run is NumberToken (one or two digits), YearNumberOrTimeToken
		/// (three or four digits without a leading zero) or UnknownToken; a run of two or more
		/// ASCII letters that MatchMonthName accepts is MonthToken; the end is End. Any other
		/// character is consumed and gives UnknownToken.
		/// </summary>
		private void ReadToken(out DateTokenKind kind, out int number)
		{
			number = 0;
			char c = NextChar();
			if (c == EndOfInput)
			{
				kind = DateTokenKind.End;
				return;
			}
			kind = DateTokenKind.UnknownToken;
			while (true)
			{
				if (IsDigit(c))
				{
					number = c - '0';
					// _position - digitStart counts the digits after the first, so 2 means three
					// digits and 3 means four; "0123" stays below 1000 and is UnknownToken.
					int digitStart = _position;
					while (IsDigit(Peek(1)))
					{
						c = NextChar();
						number = number * 10 + (c - '0');
					}
					if (_position - digitStart == 3 && number >= 1000 || _position - digitStart == 2 && number >= 100)
					{
						kind = DateTokenKind.YearNumberOrTimeToken;
						return;
					}
					if (_position - digitStart < 2)
					{
						kind = DateTokenKind.NumberToken;
					}
					return;
				}
				// Spaces are skipped except before the first token.
				if (!IsSpace(c) || _isFirstToken)
				{
					break;
				}
				c = NextChar();
			}
			if (c == EndOfInput)
			{
				kind = DateTokenKind.End;
				return;
			}
			if (IsLetter(c))
			{
				int letterStart = _position;
				while (IsLetter(Peek(1)))
				{
					NextChar();
				}
				// Single letters never count as months; the raw array goes to MatchMonthName,
				// which lowercases on its own.
				if (_position - letterStart > 1)
				{
					number = MatchMonthName(_chars, letterStart, _position);
					if (number != -1)
					{
						kind = DateTokenKind.MonthToken;
					}
				}
			}
		}

		/// <summary>
		/// Reads one token for TryParseEastAsian: digit runs as EA_N, suffix characters, '.', era
		/// names and the end. Reading 上午 or 下午 also sets _isAm or _isPm as a side effect, which the
		/// time states rely on. Spaces are skipped only before the first token.
		/// </summary>
		private void ReadEastAsianToken(out DateTokenKind kind, out int number)
		{
			number = 0;
			char c = NextChar();
			if (c == EndOfInput)
			{
				kind = DateTokenKind.End;
				return;
			}
			kind = DateTokenKind.UnknownToken;
			// The ja-JP branch has no ':' or 上午/下午 case, and a later space comes back as
			// UnknownToken, so there a time needs the 時 and 分 suffixes.
			if (_context.k == "ja-JP")
			{
				while (true)
				{
					switch (c)
					{
						case '0':
						case '1':
						case '2':
						case '3':
						case '4':
						case '5':
						case '6':
						case '7':
						case '8':
						case '9':
							number = c - '0';
							while (IsDigit(Peek(1)))
							{
								c = NextChar();
								number = number * 10 + (c - '0');
							}
							kind = DateTokenKind.EA_N;
							return;
						case EndOfInput:
							kind = DateTokenKind.End;
							return;
						case '.':
							kind = DateTokenKind.SEP_Point;
							return;
						// A single letter selects a short era form together with its base year.
						case 'M':
						case 'm':
							kind = DateTokenKind.JP_Heisei_e;
							number = 1867;
							return;
						case 'T':
						case 't':
							kind = DateTokenKind.JP_Taisho_e;
							number = 1911;
							return;
						case 'S':
						case 's':
							kind = DateTokenKind.JP_Showa_e;
							number = 1925;
							return;
						case 'H':
						case 'h':
							kind = DateTokenKind.JP_Heisei_e;
							number = 1988;
							return;
						case 'R':
						case 'r':
							kind = DateTokenKind.JP_Reiwa_e;
							number = 2018;
							return;
						// Two-character era names; if the second character does not match, the
						// result stays UnknownToken.
						case '明':
							c = NextChar();
							if (c == '治')
							{
								kind = DateTokenKind.JP_Meiji;
								number = 1867;
							}
							return;
						case '大':
							c = NextChar();
							if (c == '正')
							{
								kind = DateTokenKind.JP_Taisho;
								number = 1911;
							}
							return;
						case '昭':
							c = NextChar();
							if (c == '和')
							{
								kind = DateTokenKind.JP_Showa;
								number = 1925;
							}
							return;
						case '平':
							c = NextChar();
							if (c == '成')
							{
								kind = DateTokenKind.JP_Heisei;
								number = 1988;
							}
							return;
						case '令':
							c = NextChar();
							if (c == '和')
							{
								kind = DateTokenKind.JP_Reiwa;
								number = 2018;
							}
							return;
						case '年':
							kind = DateTokenKind.SEP_YearSuff;
							return;
						case '月':
							kind = DateTokenKind.SEP_MonthSuff;
							return;
						case '日':
							kind = DateTokenKind.SEP_DaySuff;
							return;
						case '時':
							kind = DateTokenKind.SEP_HourSuff;
							return;
						case '分':
							kind = DateTokenKind.SEP_MinuteSuff;
							return;
						case '秒':
							kind = DateTokenKind.SEP_SecondSuff;
							return;
						case ' ':
							if (!_isFirstToken)
							{
								kind = DateTokenKind.UnknownToken;
								return;
							}
							c = NextChar();
							break;
						default:
							kind = DateTokenKind.UnknownToken;
							return;
					}
				}
			}
			while (true)
			{
				switch (c)
				{
					case '.':
						kind = DateTokenKind.SEP_Point;
						return;
					case ':':
						kind = DateTokenKind.SEP_Time;
						return;
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
						number = c - '0';
						while (IsDigit(Peek(1)))
						{
							c = NextChar();
							number = number * 10 + (c - '0');
						}
						kind = DateTokenKind.EA_N;
						return;
					case EndOfInput:
						kind = DateTokenKind.End;
						return;
					// A lone 上 or 下 without 午 stays UnknownToken.
					case '上':
						c = NextChar();
						if (c == '午')
						{
							kind = DateTokenKind.CN_AM;
							_isAm = true;
						}
						return;
					case '下':
						c = NextChar();
						if (c == '午')
						{
							kind = DateTokenKind.CN_PM;
							_isPm = true;
						}
						return;
					case '年':
						kind = DateTokenKind.SEP_YearSuff;
						return;
					case '月':
						kind = DateTokenKind.SEP_MonthSuff;
						return;
					case '日':
						kind = DateTokenKind.SEP_DaySuff;
						return;
					case '时':
						kind = DateTokenKind.SEP_HourSuff;
						return;
					case '分':
						kind = DateTokenKind.SEP_MinuteSuff;
						return;
					case '秒':
						kind = DateTokenKind.SEP_SecondSuff;
						return;
					case ' ':
						if (!_isFirstToken)
						{
							kind = DateTokenKind.SEP_Space;
							return;
						}
						c = NextChar();
						break;
					default:
						kind = DateTokenKind.UnknownToken;
						return;
				}
			}
		}

		/// <summary>
		/// Skips spaces and classifies the next character. A character that starts a token comes
		/// back as SEP_Space when a space preceded it and as UnknownToken when not, and the cursor
		/// steps back so that the next ReadToken rereads it.
		/// </summary>
		private DateTokenKind ReadSeparator()
		{
			char c = NextChar();
			while (IsSpace(c))
			{
				c = NextChar();
			}
			DateTokenKind kind;
			switch (c)
			{
				case EndOfInput:
					kind = DateTokenKind.End;
					break;
				case '-':
				case '/':
					kind = DateTokenKind.SEP_Date;
					break;
				case ':':
					kind = DateTokenKind.SEP_Time;
					break;
				case '.':
					kind = DateTokenKind.SEP_Milli;
					break;
				case ',':
					// A comma counts only when a space follows, and that space is consumed.
					if (Peek(1) == ' ')
					{
						kind = DateTokenKind.SEP_Comma;
						NextChar();
					}
					else
					{
						kind = DateTokenKind.UnknownToken;
					}
					break;
				case 'a':
					if (Peek(1) == 'm' || Peek(1) == 'M')
					{
						// Am/pm needs a space before it: "5 pm" gives Pm, "5pm" does not.
						if (_chars[_position - 1] != ' ')
						{
							kind = DateTokenKind.UnknownToken;
						}
						else
						{
							kind = DateTokenKind.Am;
							NextChar();
						}
					}
					else
					{
						// Stepping back lets "aug" or "apr" be read as a month name by the next
						// ReadToken.
						_position--;
						kind = DateTokenKind.UnknownToken;
					}
					break;
				case 'p':
					if (Peek(1) == 'm' || Peek(1) == 'M')
					{
						if (_chars[_position - 1] != ' ')
						{
							kind = DateTokenKind.UnknownToken;
						}
						else
						{
							kind = DateTokenKind.Pm;
							NextChar();
						}
					}
					else
					{
						_position--;
						kind = DateTokenKind.UnknownToken;
					}
					break;
				default:
					if (IsSpace(_chars[_position - 1]))
					{
						kind = DateTokenKind.SEP_Space;
					}
					else
					{
						kind = DateTokenKind.UnknownToken;
					}
					_position--;
					break;
			}
			return kind;
		}

		/// <summary>
		/// Reads the digits after a '.', skipping spaces, and returns them as a fraction: ".250"
		/// gives 250 / 1000 = 0.25 with _fractionDigits 3. It returns -1 when no digit follows,
		/// which callers treat as failure. _fractionDigits adds to its current count, so it depends
		/// on Reset.
		/// </summary>
		private double ReadFraction()
		{
			char c = NextChar();
			while (c == ' ')
			{
				c = NextChar();
			}
			if (IsDigit(c))
			{
				_fractionDigits++;
				long digits = c - '0';
				while (IsDigit(Peek(1)))
				{
					_fractionDigits++;
					digits = digits * 10L + NextChar() - 48L;
				}
				return digits / Math.Pow(10d, _fractionDigits);
			}
			return -1d;
		}

		private static bool IsNumber(DateTokenKind kind)
		{
			return kind == DateTokenKind.NumberToken || kind == DateTokenKind.YearNumberOrTimeToken;
		}

		private static bool IsDigit(char c)
		{
			return c >= '0' && c <= '9';
		}

		/// <summary>
		/// U+FEFF counts as a space.
		/// </summary>
		private static bool IsSpace(char c)
		{
			return c == ' ' || c == '\uFEFF';
		}

		private static bool IsLetter(char c)
		{
			return c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z';
		}

		/// <summary>
		/// Years outside 1900 to 9999 fail; the 30-day months reject day 31; February allows 29
		/// only in leap years, so 29 February 2023 fails.
		/// </summary>
		private static bool IsValidDate(int year, int month, int day)
		{
			if (year < 1900 || year > 9999 || month < 1 || month > 12 || day < 1 || day > 31)
			{
				return false;
			}
			if (month == 2 || month == 4 || month == 6 || month == 9 || month == 11)
			{
				if (month != 2 && day > 30)
				{
					return false;
				}
				if (month == 2)
				{
					if (day > 29)
					{
						return false;
					}
					if (day > 28 && !IsLeapYear(year))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// An hour above 23, or minutes or seconds above 59, sets _isOutOfRange; a second
		/// overflowing part, or am/pm together with any overflow, rejects the time. Then "3 pm"
		/// becomes 15, "12 am" becomes 0, and "12 pm" stays 12.
		/// </summary>
		private bool ValidateTime()
		{
			if (_hours > 23)
			{
				_isOutOfRange = true;
			}
			if (_isOutOfRange && _minutes > 59)
			{
				return false;
			}
			if (_minutes > 59)
			{
				_isOutOfRange = true;
			}
			if (_isOutOfRange && _seconds > 59)
			{
				return false;
			}
			if (_seconds > 59)
			{
				_isOutOfRange = true;
			}
			if (_isOutOfRange && (_isPm || _isAm))
			{
				return false;
			}
			if (_isPm && _hours != 12)
			{
				_hours += 12;
			}
			if (_isAm && _hours == 12)
			{
				_hours = 0;
			}
			return true;
		}

		/// <summary>
		/// Gregorian rule: 1900 is not a leap year, 2000 is.
		/// </summary>
		private static bool IsLeapYear(int year)
		{
			return year % 4 == 0 && (year % 100 != 0 || year % 400 == 0);
		}

		/// <summary>
		/// Expands two-digit years: 0 to 29 go to the 2000s and 30 to 99 to the 1900s, so 29 gives
		/// 2029 and 30 gives 1930; larger values are returned unchanged.
		/// </summary>
		private static int ToFullYear(int year)
		{
			if (year > 99)
			{
				return year;
			}
			if (year > 29)
			{
				return 1900 + year;
			}
			return 2000 + year;
		}

		/// <summary>
		/// Sets the cursor range with an inclusive end, and leaves the cursor unchanged for an
		/// empty array or reversed range. Leading characters at or above U+FEFF are trimmed, as are
		/// trailing spaces and such characters, but leading spaces are kept. If everything is
		/// trimmed, the loops stop with _position past _end, so the first NextChar gives
		/// EndOfInput.
		/// </summary>
		private void SetInput(char[] chars, int start, int end)
		{
			if (chars.Length == 0 || end - start < 0)
			{
				return;
			}
			_chars = chars;
			_position = start;
			_end = end;
			while (_chars[_position] >= '\uFEFF')
			{
				_position++;
				if (_position > _end)
				{
					return;
				}
			}
			while (_chars[_end] == ' ' || _chars[_end] >= '\uFEFF')
			{
				_end--;
				if (_end < _position)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Advances first and then reads; ASCII capitals are returned in lower case, but _chars
		/// itself is not changed.
		/// </summary>
		private char NextChar()
		{
			_position++;
			if (_position > _end)
			{
				return EndOfInput;
			}
			if (_chars[_position] >= 'A' && _chars[_position] <= 'Z')
			{
				return (char)(_chars[_position] + 32);
			}
			return _chars[_position];
		}

		/// <summary>
		/// Looks ahead without moving the cursor and without lowercasing.
		/// </summary>
		private char Peek(int offset)
		{
			if (_position + offset > _end)
			{
				return EndOfInput;
			}
			return _chars[_position + offset];
		}

		/// <summary>
		/// Returns the month number 1 to 12 for chars from start to end, end inclusive, or -1.
		/// English names and their prefixes of three or more letters match in any case: "jan",
		/// "janu" and "january" all give 1, while "may" must be exact and June and July accept only
		/// "jun"/"june" and "jul"/"july". The length limits keep each index inside the name array
		/// it is compared with.
		/// </summary>
		public int MatchMonthName(char[] chars, int start, int end)
		{
			int length = end - start + 1;
			if (length > 9 || length < 3)
			{
				return -1;
			}
			// Copying into a stack buffer lets the name be lowercased without changing the input.
			Span<char> name = stackalloc char[length];
			chars.AsSpan(start, length).CopyTo(name);
			for (int i = 0; i < length; i++)
			{
				if (name[i] >= 'A' && name[i] <= 'Z')
				{
					name[i] = (char)(name[i] + 32);
				}
			}
			if (name[0] == 'j')
			{
				// The comparison starts at index 2 because the first two letters are already
				// known.
				if (name[1] == 'a' && length < 8)
				{
					for (int i = 2; i < length; i++)
					{
						if (name[i] != _january[i])
						{
							return -1;
						}
					}
					return 1;
				}
				if (name[1] == 'u' && length < 5)
				{
					if (name[2] == 'n')
					{
						if (length == 4 && name[3] != 'e')
						{
							return -1;
						}
						return 6;
					}
					if (name[2] == 'l')
					{
						if (length == 4 && name[3] != 'y')
						{
							return -1;
						}
						return 7;
					}
				}
			}
			else if (name[0] == 'f')
			{
				if (length > 8)
				{
					return -1;
				}
				for (int i = 1; i < length; i++)
				{
					if (name[i] != _february[i])
					{
						return -1;
					}
				}
				return 2;
			}
			else if (name[0] == 'm')
			{
				if (name[1] == 'a')
				{
					if (name[2] == 'y' && length == 3)
					{
						return 5;
					}
					if (name[2] == 'r' && length < 6)
					{
						for (int i = 3; i < length; i++)
						{
							if (name[i] != _march[i])
							{
								return -1;
							}
						}
						return 3;
					}
				}
			}
			else if (name[0] == 'a')
			{
				if (name[1] == 'p' && length < 6)
				{
					for (int i = 2; i < length; i++)
					{
						if (name[i] != _april[i])
						{
							return -1;
						}
					}
					return 4;
				}
				if (name[1] == 'u' && length < 7)
				{
					for (int i = 2; i < length; i++)
					{
						if (name[i] != _august[i])
						{
							return -1;
						}
					}
					return 8;
				}
			}
			else if (name[0] == 's')
			{
				for (int i = 1; i < length; i++)
				{
					if (name[i] != _september[i])
					{
						return -1;
					}
				}
				return 9;
			}
			else if (name[0] == 'o')
			{
				if (length > 7)
				{
					return -1;
				}
				for (int i = 1; i < length; i++)
				{
					if (name[i] != _october[i])
					{
						return -1;
					}
				}
				return 10;
			}
			else if (name[0] == 'n')
			{
				if (length > 8)
				{
					return -1;
				}
				for (int i = 1; i < length; i++)
				{
					if (name[i] != _november[i])
					{
						return -1;
					}
				}
				return 11;
			}
			else if (name[0] == 'd')
			{
				if (length > 8)
				{
					return -1;
				}
				for (int i = 1; i < length; i++)
				{
					if (name[i] != _december[i])
					{
						return -1;
					}
				}
				return 12;
			}
			return -1;
		}
	}
}
