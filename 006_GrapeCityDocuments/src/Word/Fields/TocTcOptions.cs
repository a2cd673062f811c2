/*
 * Holds a TOC field's entry-collection settings parsed from its field code, an outline-level range
 * plus an optional entry-type character, and writes them back as switch text.
 */
using System.Text;
using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word.Fields
{
	public class TocTcOptions
	{
		private char? _entriesType;

		private OutlineLevelRange _levels;

		private readonly string _text;

		/// <summary>
		/// When the level switch does not parse, FallbackText is set to a message and the failed
		/// range is kept.
		/// </summary>
		internal TocTcOptions(IDocumentPart fieldCode)
		{
			if (!TryParse(fieldCode, out _levels))
			{
				_text = FieldMessages.ln;
			}
			_entriesType = FieldCodeText.GetSwitchValue(fieldCode, 'f', false);
		}

		public bool Collect
		{
			get
			{
				return !_levels.IsEmpty;
			}
			// Turning collection on widens the range to all levels, and turning it off empties it.
			set
			{
				if (Collect != value)
				{
					if (!value)
					{
						_levels.Empty();
					}
					else
					{
						_levels.Max();
					}
				}
			}
		}

		public OutlineLevelRange AllowedLevels => _levels;

		public char? EntriesType
		{
			get
			{
				return _entriesType;
			}
			set
			{
				// Choosing an entry type also turns collection on if it was off.
				if (value.HasValue && _levels.IsEmpty)
				{
					_levels.Max();
				}
				_entriesType = value;
			}
		}

		public override string ToString()
		{
			if (!Collect)
			{
				return string.Empty;
			}
			StringBuilder stringBuilder = new StringBuilder();
			// The 'f' switch is written whenever the range is full, even with no type. A partial
			// range is written through 'l' instead.
			if (EntriesType.HasValue || _levels.IsMax)
			{
				stringBuilder.Append(FieldCodeText.SwitchWithChar('f', EntriesType));
			}
			if (!_levels.IsEmpty && !_levels.IsMax)
			{
				stringBuilder.Append(FieldCodeText.SwitchWithValue('l', _levels.ToString(), true, false));
			}
			return stringBuilder.ToString();
		}

		internal string FallbackText => _text;

		private static bool TryParse(IDocumentPart fieldCode, out OutlineLevelRange levels)
		{
			// With no field code, a null range is parsed with allowAll set.
			if (fieldCode == null)
			{
				return OutlineLevelRange.TryParseRange(null, true, out levels);
			}
			bool allowAll = !fieldCode.Formatting.a('f');
			fieldCode.Formatting.b('l', out FieldSwitch value);
			return OutlineLevelRange.TryParseRange(value?.Result?.Text, allowAll, out levels);
		}

		internal class TocTcSwitches
		{
			public const char LevelSwitchChar = 'l';

			public const char EntrySwitchChar = 'f';
		}
	}
}
