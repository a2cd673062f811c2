/*
 * Computes table-of-contents indents and list-number text. OutlineIndents turns a measured number
 * width into an indent by finding the first stop in a per-level table whose position the width
 * fits under, then adding a fixed offset for the outline level. ListNumberFormatter keeps a stack
 * of counters, one per nesting level. Each GetNumberText call advances that stack for one
 * paragraph and renders the deepest level's NumberFormat pattern from it, so paragraphs must be
 * passed in document order. The small symbol classes are format elements that each yield a sign
 * character or digit-padding text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Fields;

namespace GrapeCity.Documents.Fields
{
	internal class OutlineIndents
	{
		/// <summary>
		/// Extra indent added per outline level, 11 points per step: Level1 adds 0 and Level9 adds
		/// 88.
		/// </summary>
		private static double[] levelOffsets = new double[9]
		{
			0.0,
			11.0,
			22.0,
			33.0,
			44.0,
			55.0,
			66.0,
			77.0,
			88.0
		};

		/// <summary>
		/// Each entry is built as (width, position), in that order. FindWidth compares a number
		/// width against the second value and returns the first. These stops are used for Level1
		/// and for every level when useDefaultStops is set.
		/// </summary>
		private static IndentStop[] defaultStops = new IndentStop[14]
		{
			new IndentStop(24.0, 8.33),
			new IndentStop(36.0, 19.437988),
			new IndentStop(48.0, 27.768555),
			new IndentStop(60.0, 38.875977),
			new IndentStop(72.0, 47.2),
			new IndentStop(84.0, 58.31),
			new IndentStop(96.0, 66.64),
			new IndentStop(97.0, 69.42),
			new IndentStop(100.45, 72.1982),
			new IndentStop(103.85, 74.9751),
			new IndentStop(107.3, 77.75195),
			new IndentStop(110.7, 80.52881),
			new IndentStop(114.15, 83.3),
			new IndentStop(117.55, 136.06592)
		};

		private static IndentStop[] level1Stops = defaultStops;

		private static IndentStop[] level2Stops = new IndentStop[16]
		{
			new IndentStop(25.0, 8.331),
			new IndentStop(37.0, 19.438),
			new IndentStop(49.0, 27.769),
			new IndentStop(61.0, 38.876),
			new IndentStop(73.0, 47.207),
			new IndentStop(85.0, 58.314),
			new IndentStop(87.7, 61.091),
			new IndentStop(91.15, 63.868),
			new IndentStop(94.55, 66.645),
			new IndentStop(98.0, 69.421),
			new IndentStop(101.45, 72.198),
			new IndentStop(104.85, 74.975),
			new IndentStop(108.3, 77.752),
			new IndentStop(111.7, 80.529),
			new IndentStop(115.15, 83.306),
			new IndentStop(118.55, 136.066)
		};

		private static IndentStop[] level3Stops = new IndentStop[19]
		{
			new IndentStop(26.0, 8.331),
			new IndentStop(38.0, 19.438),
			new IndentStop(50.0, 27.769),
			new IndentStop(62.0, 38.876),
			new IndentStop(74.0, 47.207),
			new IndentStop(75.0, 49.983),
			new IndentStop(78.45, 52.76),
			new IndentStop(81.85, 55.537),
			new IndentStop(85.3, 58.314),
			new IndentStop(88.7, 61.091),
			new IndentStop(92.15, 63.868),
			new IndentStop(95.55, 66.645),
			new IndentStop(99.0, 69.421),
			new IndentStop(102.45, 72.198),
			new IndentStop(105.85, 74.975),
			new IndentStop(109.3, 77.752),
			new IndentStop(112.7, 80.529),
			new IndentStop(116.15, 83.306),
			new IndentStop(119.55, 136.066)
		};

		private static IndentStop[] level4Stops = new IndentStop[13]
		{
			new IndentStop(27.0, 8.331),
			new IndentStop(39.0, 19.438),
			new IndentStop(51.0, 27.769),
			new IndentStop(63.0, 38.876),
			new IndentStop(65.7, 41.653),
			new IndentStop(69.15, 44.43),
			new IndentStop(72.6, 47.207),
			new IndentStop(76.0, 49.983),
			new IndentStop(79.45, 52.76),
			new IndentStop(82.85, 55.537),
			new IndentStop(86.3, 58.314),
			new IndentStop(89.7, 61.091),
			new IndentStop(93.15, 63.868)
		};

		private static IndentStop[] level5Stops = new IndentStop[24]
		{
			new IndentStop(28.0, 8.331),
			new IndentStop(40.0, 19.438),
			new IndentStop(52.0, 27.769),
			new IndentStop(53.0, 30.545),
			new IndentStop(56.45, 33.322),
			new IndentStop(59.85, 36.099),
			new IndentStop(63.3, 38.876),
			new IndentStop(66.7, 41.653),
			new IndentStop(70.15, 44.43),
			new IndentStop(73.6, 47.207),
			new IndentStop(77.0, 49.983),
			new IndentStop(80.45, 52.76),
			new IndentStop(83.85, 55.537),
			new IndentStop(87.3, 58.314),
			new IndentStop(90.7, 61.091),
			new IndentStop(94.15, 63.868),
			new IndentStop(97.55, 66.645),
			new IndentStop(101.0, 69.421),
			new IndentStop(104.45, 72.198),
			new IndentStop(107.85, 74.975),
			new IndentStop(111.3, 77.752),
			new IndentStop(114.7, 80.529),
			new IndentStop(118.15, 83.306),
			new IndentStop(121.55, 136.066)
		};

		private static IndentStop[] level6Stops = new IndentStop[26]
		{
			new IndentStop(29.0, 8.331),
			new IndentStop(41.0, 19.438),
			new IndentStop(43.75, 22.215),
			new IndentStop(47.15, 24.992),
			new IndentStop(50.6, 27.769),
			new IndentStop(54.0, 30.545),
			new IndentStop(57.45, 33.322),
			new IndentStop(60.85, 36.099),
			new IndentStop(64.3, 38.876),
			new IndentStop(67.7, 41.653),
			new IndentStop(71.15, 44.43),
			new IndentStop(74.6, 47.207),
			new IndentStop(78.0, 49.983),
			new IndentStop(81.45, 52.76),
			new IndentStop(84.85, 55.537),
			new IndentStop(88.3, 58.314),
			new IndentStop(91.7, 61.091),
			new IndentStop(95.15, 63.868),
			new IndentStop(98.55, 66.645),
			new IndentStop(102.0, 69.421),
			new IndentStop(105.45, 72.198),
			new IndentStop(108.85, 74.975),
			new IndentStop(112.3, 77.752),
			new IndentStop(115.7, 80.529),
			new IndentStop(119.15, 83.306),
			new IndentStop(122.55, 136.066)
		};

		private static IndentStop[] level7Stops = new IndentStop[26]
		{
			new IndentStop(30.0, 8.331),
			new IndentStop(31.0, 11.107),
			new IndentStop(34.45, 13.884),
			new IndentStop(37.9, 16.661),
			new IndentStop(41.3, 19.438),
			new IndentStop(44.75, 22.215),
			new IndentStop(48.15, 24.992),
			new IndentStop(51.6, 27.769),
			new IndentStop(55.0, 30.545),
			new IndentStop(58.45, 33.322),
			new IndentStop(61.85, 36.099),
			new IndentStop(65.3, 38.876),
			new IndentStop(68.7, 41.653),
			new IndentStop(72.15, 44.43),
			new IndentStop(75.6, 47.207),
			new IndentStop(79.0, 49.983),
			new IndentStop(82.45, 52.76),
			new IndentStop(85.85, 55.537),
			new IndentStop(89.3, 58.314),
			new IndentStop(92.7, 61.091),
			new IndentStop(96.15, 63.868),
			new IndentStop(99.55, 66.645),
			new IndentStop(103.0, 69.421),
			new IndentStop(106.45, 72.198),
			new IndentStop(109.85, 74.975),
			new IndentStop(113.3, 77.752)
		};

		private static IndentStop[] level8Stops = new IndentStop[31]
		{
			new IndentStop(21.75, 2.777),
			new IndentStop(25.15, 5.554),
			new IndentStop(28.6, 8.331),
			new IndentStop(32.0, 11.107),
			new IndentStop(35.45, 13.884),
			new IndentStop(38.9, 16.661),
			new IndentStop(42.3, 19.438),
			new IndentStop(45.75, 22.215),
			new IndentStop(49.15, 24.992),
			new IndentStop(52.6, 27.769),
			new IndentStop(56.0, 30.545),
			new IndentStop(59.45, 33.322),
			new IndentStop(62.85, 36.099),
			new IndentStop(66.3, 38.876),
			new IndentStop(69.7, 41.653),
			new IndentStop(73.15, 44.43),
			new IndentStop(76.6, 47.207),
			new IndentStop(80.0, 49.983),
			new IndentStop(83.45, 52.76),
			new IndentStop(86.85, 55.537),
			new IndentStop(90.3, 58.314),
			new IndentStop(93.7, 61.091),
			new IndentStop(97.15, 63.868),
			new IndentStop(100.55, 66.645),
			new IndentStop(104.0, 69.421),
			new IndentStop(107.45, 72.198),
			new IndentStop(110.85, 74.975),
			new IndentStop(114.3, 77.752),
			new IndentStop(117.7, 80.529),
			new IndentStop(121.15, 83.306),
			new IndentStop(124.55, 136.066)
		};

		private static IndentStop[] level9Stops = new IndentStop[31]
		{
			new IndentStop(22.75, 2.777),
			new IndentStop(26.15, 5.554),
			new IndentStop(29.6, 8.331),
			new IndentStop(33.0, 11.107),
			new IndentStop(36.45, 13.884),
			new IndentStop(39.9, 16.661),
			new IndentStop(43.3, 19.438),
			new IndentStop(46.75, 22.215),
			new IndentStop(50.15, 24.992),
			new IndentStop(53.6, 27.769),
			new IndentStop(57.0, 30.545),
			new IndentStop(60.45, 33.322),
			new IndentStop(63.85, 36.099),
			new IndentStop(67.3, 38.876),
			new IndentStop(70.7, 41.653),
			new IndentStop(74.15, 44.43),
			new IndentStop(77.6, 47.207),
			new IndentStop(81.0, 49.983),
			new IndentStop(84.45, 52.76),
			new IndentStop(87.85, 55.537),
			new IndentStop(91.3, 58.314),
			new IndentStop(94.7, 61.091),
			new IndentStop(98.15, 63.868),
			new IndentStop(101.55, 66.645),
			new IndentStop(105.0, 69.421),
			new IndentStop(108.45, 72.198),
			new IndentStop(111.85, 74.975),
			new IndentStop(115.3, 77.752),
			new IndentStop(118.7, 80.529),
			new IndentStop(122.15, 83.306),
			new IndentStop(125.55, 136.066)
		};

		/// <summary>
		/// With useDefaultStops the level is ignored and no offset is added. Otherwise the result
		/// is the level offset plus the table lookup. For example, numberWidth 10 at Level2 fails
		/// 8.331, passes 19.438, and returns 11 + 37 = 48. BodyText gets 0, and any other enum
		/// value throws.
		/// </summary>
		public static double GetIndent(float numberWidth, float lineWidth, OutlineLevel level, bool useDefaultStops)
		{
			if (useDefaultStops)
			{
				return FindWidth(numberWidth, defaultStops);
			}
			switch (level)
			{
			case OutlineLevel.Level1:
				return levelOffsets[0] + FindWidth(numberWidth, level1Stops);
			case OutlineLevel.Level2:
				return levelOffsets[1] + FindWidth(numberWidth, level2Stops);
			case OutlineLevel.Level3:
				return levelOffsets[2] + FindWidth(numberWidth, level3Stops);
			case OutlineLevel.Level4:
				return levelOffsets[3] + FindWidth(numberWidth, level4Stops);
			case OutlineLevel.Level5:
				return levelOffsets[4] + FindWidth(numberWidth, level5Stops);
			case OutlineLevel.Level6:
				return levelOffsets[5] + FindWidth(numberWidth, level6Stops);
			case OutlineLevel.Level7:
				return levelOffsets[6] + FindWidth(numberWidth, level7Stops);
			case OutlineLevel.Level8:
				return levelOffsets[7] + FindWidth(numberWidth, level8Stops);
			case OutlineLevel.Level9:
				return levelOffsets[8] + FindWidth(numberWidth, level9Stops);
			case OutlineLevel.BodyText:
				return 0.0;
			default:
				throw new ArgumentOutOfRangeException(nameof(level));
			}
		}

		/// <summary>
		/// Scans the stops in array order and returns the width of the first one whose position is
		/// at least numberWidth. A width beyond every position falls back to the last stop's width.
		/// Defaults: 5 gives 24 and 200 gives 117.55.
		/// </summary>
		private static double FindWidth(float numberWidth, IndentStop[] stops)
		{
			IndentStop[] array = stops;
			foreach (IndentStop stop in array)
			{
				if ((double)numberWidth <= stop.Position)
				{
					return stop.Width;
				}
			}
			return Enumerable.Last(stops).Width;
		}

		private class IndentStop
		{
			private readonly double width;

			private readonly double position;

			public IndentStop(double width, double position)
			{
				this.width = width;
				this.position = position;
			}

			public double Width => width;

			public double Position => position;
		}
	}
	internal class ListNumberFormatter
	{
		/// <summary>
		/// One running number for one nesting level. Key holds the list-template id it was started
		/// with, so a different list at the same level can be told apart.
		/// </summary>
		private class ListCounter
		{
			private readonly float key;

			private readonly ListTemplate template;

			private readonly int level;

			private int count;

			public ListCounter(ListTemplate template, int level, int key, int count)
			{
				this.level = level;
				this.key = key;
				Count = count;
				this.template = template;
			}

			public float Key => key;

			public ListTemplate Template => template;

			public int Level => level;

			public int Count
			{
				get
				{
					return count;
				}
				internal set
				{
					count = value;
				}
			}
		}

		private sealed class NumberingContext
		{
			public ListCounter[] countersByLevel;

			public ListTemplate listTemplate;

			public bool suppressZero;

			public CultureInfo culture;

			/// <summary>
			/// Levels 0–8 are always read from listTemplate, the template of the deepest counter.
			/// The tenth level (index 9) prefers the template of its own counter when one exists.
			/// </summary>
			internal ListLevel GetLevel(int index)
			{
				ListCounter counter = countersByLevel[index];
				if (index >= 9)
				{
					if (counter == null)
					{
						return listTemplate.Levels[index];
					}
					return counter.Template.Levels[index];
				}
				return listTemplate.Levels[index];
			}

			/// <summary>
			/// Called for each "%d" match. The digit is one-based: "%1" maps to index 0 and "%0"
			/// maps to index 9. Bullet, None and Custom styles render nothing. Legal levels are
			/// always rendered as decimal, and decimal is also used when no handler exists for the
			/// style. A level with no live counter shows its StartAt value.
			/// </summary>
			internal string ReplacePlaceholder(Match match)
			{
				int index = int.Parse(match.Groups[1].Value) - 1;
				if (index == -1)
				{
					index = 9;
				}
				int count = 0;
				ListCounter counter = countersByLevel[index];
				ListLevel listLevel = GetLevel(index);
				switch (listLevel.NumberStyle)
				{
				case NumberStyle.Bullet:
				case NumberStyle.None:
					return string.Empty;
				case NumberStyle.Custom:
					return string.Empty;
				default:
					Func<string, CultureInfo, object> formatter = StyleFormatters.FormatHandler(listLevel.IsLegal ? NumberStyle.Decimal : listLevel.NumberStyle);
					formatter = formatter ?? StyleFormatters.FormatHandler(NumberStyle.Decimal);
					count = (counter != null) ? counter.Count : listLevel.StartAt;
					if (count == 0 && suppressZero)
					{
						return string.Empty;
					}
					// The count is handed over as text together with the culture. A handler result
					// that is not a string becomes null here.
					return formatter(count.ToString(), culture) as string;
				}
			}
		}

		/// <summary>
		/// Size of countersByLevel, so counter levels must fall in 0..9.
		/// </summary>
		public const int MaxLevels = 10;

		public const int LastLevelIndex = 9;

		private Stack<ListCounter> counters = new Stack<ListCounter>();

		private readonly CultureInfo culture;

		private static Regex placeholderRegex = new Regex("%([\\d])", RegexOptions.Compiled);

		public ListNumberFormatter(CultureInfo culture)
		{
			this.culture = culture;
		}

		/// <summary>
		/// Enumerating a stack yields top first, so reversing it and pushing in that order rebuilds
		/// the same stack with the same top. The ListCounter objects themselves are shared with the
		/// source.
		/// </summary>
		public ListNumberFormatter(ListNumberFormatter source)
		{
			counters = new Stack<ListCounter>(Enumerable.Reverse(source.counters));
			culture = source.culture;
		}

		/// <summary>
		/// The template comes from the paragraph, or from its style when the paragraph has none. A
		/// paragraph without a level only trims the stack and returns null. Otherwise the
		/// paragraph's template id is used as the counter key and its level's StartAt as the forced
		/// count.
		/// </summary>
		public string GetNumberText(Paragraph paragraph)
		{
			ListTemplate template = paragraph.ListFormat.Template;
			if (template == null)
			{
				template = paragraph.Style.ListFormat.Template;
			}
			if (paragraph.ListFormat.Level == null)
			{
				UpdateCounters(template, paragraph.ListFormat.LevelNumber, paragraph.Style.ListFormat.Template.Id, false, true, 0);
				return null;
			}
			int startAt = paragraph.ListFormat.Level.StartAt;
			int levelCount = paragraph.ListFormat.Template.Id;
			bool isLegal = paragraph.ListFormat.Level.IsLegal;
			UpdateCounters(template, paragraph.ListFormat.LevelNumber, levelCount, isLegal, false, startAt);
			return FormatNumber(counters, culture, false);
		}

		/// <summary>
		/// The stack always holds strictly increasing levels from bottom to top. Deeper counters
		/// are popped first, so returning to a shallower level restarts the deeper ones later. A
		/// new counter starts at forceCount, or at 1 when forceCount is 0. Same level and key:
		/// legal levels are set to forceCount, other levels are incremented. Trace for levels 0, 0,
		/// 1, 0 with start 0: L0=1, L0=2, L1=1, then L1 is popped and L0=3.
		/// </summary>
		private void UpdateCounters(ListTemplate template, int level, int levelCount, bool isLegal, bool isFirstParaOfDocument, int forceCount = 0)
		{
			while (Enumerable.Any(counters) && counters.Peek().Level > level)
			{
				counters.Pop();
			}
			// The level-less path stops here whenever earlier counters survive, so it can only
			// seed a counter into an empty stack.
			if (isFirstParaOfDocument && Enumerable.Any(counters))
			{
				return;
			}
			if (!Enumerable.Any(counters) || counters.Peek().Level < level)
			{
				counters.Push(new ListCounter(template, level, levelCount, (forceCount == 0) ? 1 : forceCount));
				return;
			}
			ListCounter current = counters.Pop();
			// A different template at the same level replaces the counter rather than continuing
			// it.
			if (current.Key != levelCount)
			{
				counters.Push(new ListCounter(template, level, levelCount, (forceCount == 0) ? 1 : forceCount));
				return;
			}
			if (isLegal)
			{
				current.Count = forceCount;
			}
			else
			{
				current.Count++;
			}
			counters.Push(current);
		}

		/// <summary>
		/// Reversing the stack puts the outermost counter first and the current paragraph's counter
		/// last. Each counter is slotted by its Level, and the last one picks the template and
		/// format. For example, "%1.%2." with L0=3 and L1=2 gives "3.2.". Any failure inside the
		/// try, such as an unexpected style handler error, yields an empty string.
		/// </summary>
		private static string FormatNumber(Stack<ListCounter> asts, CultureInfo culture, bool excludeZeros = false)
		{
			NumberingContext context = new NumberingContext();
			context.suppressZero = excludeZeros;
			context.culture = culture;
			ListCounter[] array = Enumerable.ToArray(Enumerable.Reverse(asts));
			context.countersByLevel = new ListCounter[10];
			ListCounter[] array2 = array;
			foreach (ListCounter counter in array2)
			{
				context.countersByLevel[counter.Level] = counter;
			}
			ListCounter last = Enumerable.Last(array);
			context.listTemplate = last.Template;
			MatchEvaluator evaluator = context.ReplacePlaceholder;
			try
			{
				string numberFormat = context.GetLevel(last.Level).NumberFormat;
				return placeholderRegex.Replace(numberFormat, evaluator);
			}
			catch
			{
				return string.Empty;
			}
		}
	}
	internal class PlusMinusSymbol : FormatElement
	{
		private readonly char symbol = '+';

		public char Symbol => symbol;

		/// <summary>
		/// Always shows a sign: '+' for positive values, '-' otherwise.
		/// </summary>
		public char GetSign(bool positive)
		{
			return positive ? '+' : '-';
		}
	}
	internal class MinusSpaceSymbol : FormatElement
	{
		private readonly char symbol = '-';

		public char Symbol => symbol;

		/// <summary>
		/// Positive values get a space instead of a plus, so signed and unsigned numbers line up.
		/// </summary>
		public char GetSign(bool positive)
		{
			return positive ? ' ' : '-';
		}
	}
	internal class LiteralSymbol : FormatElement
	{
		private readonly char symbol;

		public char Symbol => symbol;

		public LiteralSymbol(char symbol)
		{
			this.symbol = symbol;
		}
	}
	internal class ZeroDigitSymbol : DigitPlaceholder, FormatElement
	{
		private readonly char symbol = '0';

		public char Symbol => symbol;

		public string Text(bool padding)
		{
			return "0";
		}
	}
	internal class ThrowingSymbol : DigitPlaceholder, FormatElement
	{
		private readonly char symbol;

		public char Symbol => symbol;

		public ThrowingSymbol(char symbol)
		{
			this.symbol = symbol;
		}

		/// <summary>
		/// Producing text for this placeholder is not supported and always throws
		/// NotSupportedException.
		/// </summary>
		public string Text(bool padding)
		{
			throw new NotSupportedException();
		}
	}
	internal class HashDigitSymbol : DigitPlaceholder, FormatElement
	{
		private readonly char symbol = '#';

		public char Symbol => symbol;

		/// <summary>
		/// Always pads with a single space, whatever the padding flag is.
		/// </summary>
		public string Text(bool padding)
		{
			return " ";
		}
	}
	internal class XDigitSymbol : DigitPlaceholder, FormatElement
	{
		private readonly char symbol = 'x';

		public char Symbol => symbol;

		/// <summary>
		/// Emits a space only when padding is requested; otherwise it drops out completely.
		/// </summary>
		public string Text(bool padding)
		{
			return padding ? " " : string.Empty;
		}
	}
}
