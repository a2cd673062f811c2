/*
 * Formats a double through a digit-placeholder pattern. The constructor turns parsed format items
 * into a list of token objects (runners), adding up a power-of-ten scale from trailing commas and
 * percent signs, counting placeholder characters, and recording color, fill and native-digit
 * settings. Each formatting call first runs CalcLoop, which scales, rounds and splits the value
 * into digit arrays held in the shared st field. It then walks the runners, which call back into
 * the formatter to consume digits and advance st's positions. Integer tokens run right to left and
 * write into the CharBuffer fs, while fraction tokens write left to right into a pooled
 * StringBuilder. Because st and fs are overwritten on every call, CalcLoop must run before
 * GetResult, AppendResult or the split-section logic.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Excel;

internal sealed class NumberFormatter : NumberFormatBase
{
    #region nested classes

    /// <summary>
    /// Handles a run of '?' characters by writing and padding digits exactly as ZeroPlaceholder
    /// does, and also records in charNeeded how many real digits filled the run. Example: a run of
    /// 3 with one integer digit left gives padding 1 and ResultIndex 1; with five digits left,
    /// padding equals count and ResultIndex is -1.
    /// </summary>
    private class QuestionMarkPlaceholder : NumberToken
    {
        #region fields

        private readonly int count;
        private readonly NumberFormatter ft;
        private readonly bool appendSpaces;
        private int padding;
        private int charNeeded = -1;

        #endregion

        #region ctor

        public QuestionMarkPlaceholder(SyntaxToken ag, NumberFormatter ft, bool cs)
          : base(ag)
        {
          this.count = ag.Length;
          this.ft = ft;
          this.appendSpaces = cs;
        }

        #endregion

        public override int ResultIndex => charNeeded;

        public override void ResolveIntegerSlots()
        {
          padding = ft.CalcPadding(count);
          charNeeded = padding == count ? -1 : padding;
        }

        public override void ResolveFractionSlots()
        {
          padding = ft.CalcPaddingWithZero(count);
          charNeeded = padding == count ? -1 : padding;
        }

        public override void AppendOutput(StringBuilder b) => ft.FractionalPlaceholder(b, padding, count);

        /// <summary>
        /// appendSpaces is true only for the leftmost digit placeholder of the format, which runs
        /// last among integer tokens, so any digits that did not fit the slots are written here and
        /// the integer part is not cut short.
        /// </summary>
        public override void WriteOutput(CharBuffer temporaryHolder)
        {
          ft.IntegralDigitPlaceholder(temporaryHolder, padding, count);
          if (!appendSpaces)
            return;
          int num = ft.st.IntegerDigits.Length - ft.st.IntegerPosition;
          if (num <= 0)
            return;
          ft.AppendIntegralDigit(temporaryHolder, num);
        }
    }

    /// <summary>
    /// Handles a run of '#' characters: it writes only the digits the number actually has, so
    /// unused slots produce nothing.
    /// </summary>
    private class SharpPlaceholder : NumberToken
    {
        #region fields

        private readonly int count;
        private readonly NumberFormatter ft;
        private readonly bool appendSpaces;
        private int padding;

        #endregion

        #region ctor

        public SharpPlaceholder(SyntaxToken f, NumberFormatter ft, bool cs)
          : base(f)
        {
          this.count = f.Length;
          this.ft = ft;
          this.appendSpaces = cs;
        }

        #endregion

        public override int ResultIndex => -1;

        public override void ResolveIntegerSlots() => padding = ft.CalcPadding(count);

        /// <summary>
        /// In the fraction part the padding is measured against FractionLength, which excludes
        /// trailing zeros, so 1.5 under '#.##' writes just '5'.
        /// </summary>
        public override void ResolveFractionSlots() => padding = ft.CalcPaddingWithZero(count);

        public override void AppendOutput(StringBuilder b) => ft.AppendFractionalDigit(b, padding);

        /// <summary>
        /// Example: '#,##0' with 12345 runs '0', then '##', then '#'. This run gets padding 1 and
        /// writes '2', and because it is the first placeholder, the leftover '1' is written here as
        /// well.
        /// </summary>
        public override void WriteOutput(CharBuffer temporaryHolder)
        {
          ft.AppendIntegralDigit(temporaryHolder, padding);
          if (!appendSpaces)
            return;
          int num = ft.st.IntegerDigits.Length - ft.st.IntegerPosition;
          if (num <= 0)
            return;
          ft.AppendIntegralDigit(temporaryHolder, num);
        }
    }

    /// <summary>
    /// Handles a run of '0' characters: real digits first, then zero digits for any slots left
    /// over, so every slot yields a character.
    /// </summary>
    private class ZeroPlaceholder : NumberToken
    {
        #region fields

        private readonly int count;
        private readonly NumberFormatter ft;
        private readonly bool appendSpaces;
        private int padding;

        #endregion

        #region ctor

        public ZeroPlaceholder(SyntaxToken f, NumberFormatter ft, bool cs)
          : base(f)
        {
            count = f.Length;
            this.ft = ft;
            appendSpaces = cs;
        }

        #endregion

        public override int ResultIndex => -1;

        public override void ResolveIntegerSlots() => padding = ft.CalcPadding(count);

        public override void ResolveFractionSlots() => padding = ft.CalcPaddingWithZero(count);

        /// <summary>
        /// Example: '0.000' with 1.5 leaves one significant fraction digit, so padding is 1, and
        /// FractionalPlaceholder writes '5' followed by zero digits for slots 1 and 2.
        /// </summary>
        public override void AppendOutput(StringBuilder b) => ft.FractionalPlaceholder(b, padding, count);

        public override void WriteOutput(CharBuffer temporaryHolder)
        {
            ft.IntegralDigitPlaceholder(temporaryHolder, padding, count);
            if (!appendSpaces)
                return;
            var num = ft.st.IntegerDigits.Length - ft.st.IntegerPosition;
            if (num <= 0)
                return;
            ft.AppendIntegralDigit(temporaryHolder, num);
        }
    }

    /// <summary>
    /// Marks where the fraction part begins and writes the currency decimal separator taken from
    /// the context at construction.
    /// </summary>
    private class DecimalPointToken : NumberToken
    {
        #region fields

        private readonly NumberFormatter ft;
        private readonly string cc;

        #endregion

        #region ctor

        public DecimalPointToken(SyntaxToken ag, NumberFormatter ft, FormatContext bc)
          : base(ag)
        {
            this.ft = ft;
            this.cc = bc.NumberFormat.CurrencyDecimalSeparator;
        }

        #endregion

        public override int ResultIndex => -1;

        public override void ResolveFractionSlots()
        {
        }

        public override void ResolveIntegerSlots()
        {
        }

        /// <summary>
        /// When the format has no integer placeholders, as in '.00', no integer token exists to
        /// consume the integer digits, so they are emitted here ahead of the separator and the
        /// integer part of 12.5 is not dropped.
        /// </summary>
        public override void AppendOutput(StringBuilder b)
        {
          int num = ft.st.IntegerDigits.Length;
          if (ft.integralDigits <= 0 && num > 0)
            ft.AppendIntegralDigit(b, num);
          b.Append(cc);
        }

        public override void WriteOutput(CharBuffer temporaryHolder) => temporaryHolder.AppendDecimalSeparator();
    }

    /// <summary>
    /// Per-call state filled by CalcLoop. IntegerDigits holds integer digits least significant
    /// first, and FractionDigits holds fraction digits in reading order. The two positions count
    /// how many digits tokens have consumed so far, and FractionLength is the fraction length
    /// without trailing zeros.
    /// </summary>
    private struct DigitState
    {
        public int[] IntegerDigits;
        public int[] FractionDigits;
        public int IntegerPosition;
        public int FractionPosition;
        public bool IsNegative;
        public int FractionLength;
    }

    #endregion

    /// <summary>
    /// Power-of-ten shift applied before rounding: -3 per trailing comma and +2 per trailing
    /// percent sign. Example: '0.0,,' gives -6, so 2500000 is formatted as 2.5.
    /// </summary>
    private readonly int scale;
    /// <summary>
    /// Counts of placeholder characters before and after the first dot. fractionalDigits sets how
    /// many places CalcLoop rounds to, and an integralDigits of zero lets the decimal point token
    /// write the integer digits.
    /// </summary>
    private readonly int integralDigits;
    private readonly int fractionalDigits;
    /// <summary>
    /// Fraction tokens are kept in output order, but the integer tokens are reversed, so indices 0
    /// to dotIndex run from the rightmost integer token leftward.
    /// </summary>
    private readonly IReadOnlyList<NumberToken> runners;
    private readonly ColorName? color;
    /// <summary>
    /// The character of the last fill item seen; firstPlaceholderIndex is the runner position,
    /// before reversal, where the first fill item appeared, or -1 when there is none.
    /// </summary>
    private readonly char circularFillCharacter;
    /// <summary>
    /// Set when a comma sequence does not scale and appears before any dot, as in '#,##0'; it is
    /// passed to SectionWriter as the comma flag when integer digits are written.
    /// </summary>
    private readonly bool commaSequenceAppendSpace;
    private readonly int firstPlaceholderIndex;
    /// <summary>
    /// Runner position of the first decimal point, or -1; it separates integer tokens from fraction
    /// tokens.
    /// </summary>
    private readonly int dotIndex;
    /// <summary>
    /// Native digit set chosen from the DbNumber level and passed to SectionWriter for every digit
    /// written.
    /// </summary>
    private readonly char[] digitCharacters;
    private readonly CharBuffer fs;
    private DigitState st;
    /// <summary>
    /// Item kinds that hold or delimit digits; the constructor uses them to find the first and last
    /// digit-related items.
    /// </summary>
    private static readonly FormatTokenKind[] reducedNumberCategories = new FormatTokenKind[]
    {
      FormatTokenKind.Dot,
      FormatTokenKind.SharpSequence,
      FormatTokenKind.QuestionMarkSequence,
      FormatTokenKind.ZeroSequence
    };

    public override bool IsSimple => true;

    #region ctor

    public NumberFormatter(IReadOnlyList<FormatSection> items, string formatString, FormatCulture loc, FormatContext context)
      : base(items, formatString, loc)
    {
      this.dotIndex = -1;
      this.firstPlaceholderIndex = -1;
      var numberFormat = context.NumberFormat;
      this.fs = new CharBuffer(numberFormat.CurrencyDecimalSeparator, numberFormat.CurrencyGroupSeparator);
      var list = new List<NumberToken>();
      GlobalizationData timingLocale = null;
      // num1 is the DbNumber level, num2 and num3 are the item indices of the first and last
      // digit-related items, and num4 is the index of the last percent sign, or items.Count when
      // there is none.
      var num1 = 0;
      var num2 = -1;
      var num3 = -1;
      var num4 = items.Count;
      for (var index = 0; index < items.Count; ++index)
      {
        var format = items[index];
        if (reducedNumberCategories.Contains(format.Cat))
        {
          num3 = index;
          if (num2 < 0)
            num2 = index;
        }
      }
      // Searching backward makes num4 the last percent sign, so comma sequences after it do not
      // scale.
      for (var index = items.Count - 1; index >= 0; --index)
      {
        if (items[index].Cat == FormatTokenKind.Percentage)
        {
          num4 = index;
          break;
        }
      }
      for (var index = 0; index < items.Count; ++index)
      {
        var formatCharInfo = items[index];
        switch (formatCharInfo.Cat)
        {
          case FormatTokenKind.Condition:
            continue;
          case FormatTokenKind.Dot:
            // Only the first dot splits the runners; later dots still add separator tokens.
            if (dotIndex < 0)
              dotIndex = list.Count;
            list.Add(new DecimalPointToken(formatCharInfo.Range, this, context));
            continue;
          case FormatTokenKind.Fill:
            circularFillCharacter = formatString[formatCharInfo.Range.LastIndex];
            if (firstPlaceholderIndex < 0)
            {
              firstPlaceholderIndex = list.Count;
              continue;
            }
            continue;
          case FormatTokenKind.CommaSequence:
            // A comma run scales only when it follows the last digit-related item and precedes the
            // last percent sign. A comma elsewhere turns on grouping if no dot has been seen yet.
            // Example: in '#,##0,' the inner comma sets grouping and the trailing one scales by
            // -3.
            if (num3 < index && num4 > index)
              scale -= 3 * formatCharInfo.Range.Length;
            else if (dotIndex < 0)
              commaSequenceAppendSpace = true;
            continue;
          case FormatTokenKind.Percentage:
            // A percent sign multiplies by 100 per character only when it follows the last
            // digit-related item; it is added as literal text in every case.
            if (num3 < index)
              scale += 2 * formatCharInfo.Range.Length;
            list.Add(new LiteralToken(formatCharInfo.Range, formatString, false));
            continue;
          // For both escape kinds, the character after the range start is taken as the escaped
          // one.
          case FormatTokenKind.EscapeSpace:
            var c1 = formatCharInfo.Range.Start;
            list.Add(new LiteralToken(new SyntaxToken(c1 + 1, 1), formatString, true));
            continue;
          case FormatTokenKind.EscapeChar:
            var c2 = formatCharInfo.Range.Start;
            list.Add(new LiteralToken(new SyntaxToken(c2 + 1, 1), formatString, false));
            continue;
          case FormatTokenKind.DbNumber:
            num1 = DbNumberParser.GetLevel(formatString, formatCharInfo);
            continue;
          case FormatTokenKind.GlobalizationTag:
            timingLocale = GlobalizationResolver.Resolve(formatString, formatCharInfo, context);
            continue;
          case FormatTokenKind.LocalizedCurrency:
            list.Add(new LiteralToken(CurrencyFormatter.GetCurrencyRange(formatCharInfo.Range, formatString), formatString, false));
            continue;
          case FormatTokenKind.Color:
            // The color name is matched without regard to case; Transparent and unknown names
            // leave color unchanged.
            if (Enum.TryParse<ColorName>(CurrencyFormatter.GetSubstring(formatCharInfo.Range, FormatString), true, out var result) && result != ColorName.Transparent)
            {
              color = result;
              continue;
            }
            continue;
          case FormatTokenKind.ExplicitConstant:
            var c3 = formatCharInfo.Range.Start;
            var chq = formatCharInfo.Range.Length;
            // The first and last characters of the range are excluded from the literal.
            list.Add(new LiteralToken(new SyntaxToken(c3 + 1, chq - 2), formatString, false));
            continue;
          case FormatTokenKind.ImplicitConstant:
            list.Add(new LiteralToken(formatCharInfo.Range, formatString, false));
            continue;
          case FormatTokenKind.QuestionMarkSequence:
            // Only the placeholder whose item is the first digit-related item gets appendSpaces.
            // Its characters count as fraction slots once any dot has been added, and as integer
            // slots otherwise.
            list.Add(new QuestionMarkPlaceholder(formatCharInfo.Range, this, num2 == index));
            if (dotIndex >= 0)
            {
              fractionalDigits += formatCharInfo.Range.Length;
              continue;
            }
            integralDigits += formatCharInfo.Range.Length;
            continue;
          case FormatTokenKind.SharpSequence:
            list.Add(new SharpPlaceholder(formatCharInfo.Range, this, num2 == index));
            if (dotIndex >= 0)
            {
              fractionalDigits += formatCharInfo.Range.Length;
              continue;
            }
            integralDigits += formatCharInfo.Range.Length;
            continue;
          case FormatTokenKind.ZeroSequence:
            list.Add(new ZeroPlaceholder(formatCharInfo.Range, this, num2 == index));
            if (dotIndex >= 0)
            {
              fractionalDigits += formatCharInfo.Range.Length;
              continue;
            }
            integralDigits += formatCharInfo.Range.Length;
            continue;
          default:
            // Any other item kind cannot be formatted here and is rejected.
            throw new NumberFormatParseException(new ArgumentException("Ambitious format string detected."));
        }
      }
      // A DbNumber level without a locale tag falls back to the context's default globalization
      // data; only levels 1 to 3 with native digits change digitCharacters.
      if (num1 >= 1 && timingLocale == null)
        timingLocale = GlobalizationResolver.GetDefault(context);
      if (timingLocale is { ExistsDigits: true } && num1 <= 3 && num1 >= 1)
        digitCharacters = timingLocale.ExponentialDigitParts[num1];
      // Integer digits are stored least significant first, so the integer tokens are reversed to
      // consume them from the rightmost placeholder. With no dot every token is an integer token
      // and the whole list is reversed; a leading dot leaves nothing to reverse.
      if (dotIndex > 0)
        list.Reverse(0, dotIndex);
      else if (dotIndex != 0)
        list.Reverse();
      runners = list;
    }
    #endregion

    /// <summary>
    /// Returns the number of unconsumed integer digits, clamped to the slot count. Example: five
    /// digits with two consumed and a run of 2 gives min(3, 2) = 2; once all digits are consumed it
    /// gives 0.
    /// </summary>
    private int CalcPadding(int charCount)
    {
        var length = st.IntegerDigits.Length;
        var num1 = length - st.IntegerPosition;
        return Math.Max(0, Math.Min(num1, charCount));
    }

    /// <summary>
    /// Same clamp for the fraction, but against FractionLength, so trailing zero digits are never
    /// counted as available; '0' and '?' runs write them back as padding while '#' runs drop them.
    /// </summary>
    private int CalcPaddingWithZero(int charCount)
    {
        var length = st.FractionLength;
        var num1 = length - st.FractionPosition;
        return Math.Max(0, Math.Min(num1, charCount));
    }

    /// <summary>
    /// Scales by the format's power of ten, rounds to fractionalDigits places and resets st, so
    /// every output path must call this first. A negative value whose digit arrays are both empty
    /// after rounding loses its sign, so no lone minus is emitted.
    /// </summary>
    private void CalcLoop(double value)
    {
      // fs still holds the previous call's integer text and must be emptied.
      fs.Clear();
      var dnf = PackedNumber.FromDoubleShifted(value);
      if (scale != 0)
        dnf = dnf.ShiftPosition(scale);
      dnf = dnf.RoundRelative(fractionalDigits);
      st = default;
      st.IsNegative = dnf.IsNegative;
      st.IntegerDigits = DigitConverter.ToReversedIntArray(dnf.IntegerDigits);
      st.FractionDigits = DigitConverter.ToIntArray(dnf.FractionDigits);
      var fractionDigits = st.FractionDigits;
      st.FractionLength = fractionDigits.Length;
      for (var index = fractionDigits.Length - 1; index >= 0; --index)
      {
        if (fractionDigits[index] != 0)
          break;
        st.FractionLength--;
      }
      if (st.IsNegative && st.IntegerDigits.Length == 0 && st.FractionDigits.Length == 0)
        st.IsNegative = false;
    }

    /// <summary>
    /// Integer tokens resolve and write one after another, each advancing IntegerPosition, so their
    /// order decides which digits each receives. The minus follows them unless the current section
    /// is flagged as the negative section. Fraction tokens, starting with the decimal point token,
    /// append to a pooled builder that is returned when the string is built.
    /// </summary>
    private string GetResult()
    {
      var stringBuilder = StringBuilderPool.Rent(16);
      var runners = this.runners;
      var num = dotIndex;
      // With no dot every runner is an integer token.
      if (num == -1)
        num = this.runners.Count;
      for (var index = 0; index < num; ++index)
      {
        var fr = runners[index];
        fr.ResolveIntegerSlots();
        fr.WriteOutput(fs);
      }
      if (st.IsNegative && !NumberFormat.IsNegativeSection)
        fs.Append('-');
      if (dotIndex >= 0)
      {
        for (var index = dotIndex; index < runners.Count; ++index)
        {
          var fr = runners[index];
          fr.ResolveFractionSlots();
          fr.AppendOutput(stringBuilder);
        }
      }
      return new string(fs.ToArray()) + StringBuilderPool.ReturnAndToString(stringBuilder);
    }

    public override string Format(double value)
    {
      CalcLoop(value);
      return GetResult();
    }

    public override string Format(double value, out ColorName? foreColor)
    {
      this.CalcLoop(value);
      foreColor = color;
      return this.GetResult();
    }

    /// <summary>
    /// Returns the same content as Format, split into colored sections through AppendResult instead
    /// of one string.
    /// </summary>
    public override IReadOnlyList<FormattedSection> GetSections(double value)
    {
      this.CalcLoop(value);
      var list = new List<FormattedSection>();
      AppendResult(list);
      return list;
    }

    /// <summary>
    /// The minus section comes first; then the integer and fraction runners go to SectionWriter as
    /// separate ranges, with only the integer range flagged true.
    /// </summary>
    private void AppendResult(List<FormattedSection> list)
    {
      if (st.IsNegative && !NumberFormat.IsNegativeSection)
        list.Add(new FormattedSection
        {
          Text = "-",
          Color = color
        });
      if (dotIndex >= 0)
      {
        Append(list, 0, dotIndex, true);
        Append(list, dotIndex, runners.Count, false);
      }
      else
        Append(list, 0, runners.Count, true);
    }

    private void Append(List<FormattedSection> list, int startIndex, int endIndex, bool appendFmtChar) => SectionWriter.Add(list, fs, color, startIndex, endIndex, appendFmtChar, runners, default(SectionOptions?));

    /// <summary>
    /// Splits the output at the first fill position: with a fill, Negative receives what comes
    /// before it, together with any minus sign, and Positive receives what comes after it. Without
    /// a fill, the whole result goes to Positive.
    /// </summary>
    public override FormatResult GetSplitSections(double value)
    {
      CalcLoop(value);
      var legacyFormat = new FormatResult();
      if (firstPlaceholderIndex >= 0)
      {
        legacyFormat.Fill = circularFillCharacter;
        if (dotIndex >= 0)
        {
          if (firstPlaceholderIndex == 0)
          {
            var list = new List<FormattedSection>();
            if (st.IsNegative && !NumberFormat.IsNegativeSection)
            {
              var outStringList = new List<FormattedSection>
              {
                new() {
                  Text = "-",
                  Color = color
                }
              };
              legacyFormat.Negative = outStringList;
            }
            Append(list, 0, dotIndex, true);
            Append(list, dotIndex, runners.Count, false);
            legacyFormat.Positive = list;
          }
          else if (firstPlaceholderIndex == runners.Count)
          {
            var list = new List<FormattedSection>();
            if (st.IsNegative && !NumberFormat.IsNegativeSection)
              list.Add(new() {
                Text = "-",
                Color = color
              });
            Append(list, 0, dotIndex, true);
            Append(list, dotIndex, runners.Count, false);
            legacyFormat.Negative = list;
          }
          else
          {
            var list1 = new List<FormattedSection>();
            var list2 = new List<FormattedSection>();
            if (st.IsNegative && !NumberFormat.IsNegativeSection)
              list2.Add(new() {
                Text = "-",
                Color = color
              });
            // The fill lies in the integer part, which was reversed, so its pre-reversal position
            // p maps to end = dotIndex - p. Example: tokens A, B, C with the fill after B and
            // dotIndex 3 reverse to C, B, A, and end is 1. C and the fraction go to Positive,
            // while B and A go to Negative.
            if (dotIndex > firstPlaceholderIndex)
            {
              var end = dotIndex - firstPlaceholderIndex;
              Append(list1, 0, end, true);
              Append(list2, end, dotIndex, true);
              Append(list1, dotIndex, runners.Count, false);
            }
            else
            {
              // The fill lies at or after the dot, where runners were not reversed, so positions
              // are used as they stand.
              Append(list2, 0, dotIndex, true);
              Append(list2, dotIndex, firstPlaceholderIndex, false);
              Append(list1, firstPlaceholderIndex, runners.Count, false);
            }
            legacyFormat.Positive = list1;
            legacyFormat.Negative = list2;
          }
        }
        else if (firstPlaceholderIndex == 0)
        {
          var list = new List<FormattedSection>();
          Append(list, 0, runners.Count, true);
          legacyFormat.Positive = list;
          if (st.IsNegative && !NumberFormat.IsNegativeSection)
          {
            var outStringList = new List<FormattedSection>
            {
              new() {
                Text = "-",
                Color = color
              }
            };
            legacyFormat.Negative = outStringList;
          }
        }
        else if (firstPlaceholderIndex == runners.Count)
        {
          var list = new List<FormattedSection>();
          Append(list, 0, runners.Count, true);
          legacyFormat.Negative = list;
          if (st.IsNegative && !NumberFormat.IsNegativeSection)
            list.Insert(0, new() {
              Text = "-",
              Color = color
            });
        }
        else
        {
          var list1 = new List<FormattedSection>();
          var list2 = new List<FormattedSection>();
          if (st.IsNegative && !NumberFormat.IsNegativeSection)
            list2.Add(new() {
              Text = "-",
              Color = color
            });
          // With no dot the whole list was reversed, so the fill position p maps to end = Count -
          // p.
          var end = runners.Count - firstPlaceholderIndex;
          Append(list1, 0, end, true);
          Append(list2, end, runners.Count, true);
          legacyFormat.Positive = list1;
          legacyFormat.Negative = list2;
        }
      }
      else
      {
        var list = new List<FormattedSection>();
        AppendResult(list);
        legacyFormat.Positive = list;
      }
      return legacyFormat;
    }

    /// <summary>
    /// StringBuilder variant used by the decimal point token; SectionWriter returns the new
    /// consumed position, which is stored back in st.
    /// </summary>
    private void AppendIntegralDigit(StringBuilder sb, int targetIndex)
    {
      var position = st.IntegerPosition;
      var items = st.IntegerDigits;
      var zero = digitCharacters;
      var num = SectionWriter.AppendIntegralDigit(sb, targetIndex, position, items, zero);
      st.IntegerPosition = num;
    }

    /// <summary>
    /// CharBuffer variant used by integer tokens; it also passes the grouping flag.
    /// </summary>
    private void AppendIntegralDigit(CharBuffer outString, int targetIndex)
    {
      var position = st.IntegerPosition;
      var appendCommaCharacter = commaSequenceAppendSpace;
      var items = st.IntegerDigits;
      var zero = digitCharacters;
      var num = SectionWriter.AppendIntegralDigit(outString, targetIndex, position, appendCommaCharacter, items, zero);
      st.IntegerPosition = num;
    }

    private void AppendFractionalDigit(StringBuilder sb, int count)
    {
      var position = st.FractionPosition;
      var zero = digitCharacters;
      var fractionalDigits1 = st.FractionDigits;
      var num = SectionWriter.AppendFractionalDigit(sb, count, position, zero, fractionalDigits1);
      st.FractionPosition = num;
    }

    /// <summary>
    /// Writes the real digits, then hands padding and count to SectionWriter so the leftover slots
    /// get zero digits, honouring the grouping flag.
    /// </summary>
    private void IntegralDigitPlaceholder(CharBuffer outString, int padding, int count)
    {
      AppendIntegralDigit(outString, padding);
      var appendCommaCharacter = commaSequenceAppendSpace;
      var zero = digitCharacters;
      SectionWriter.AppendZeroPadding(outString, padding, count, appendCommaCharacter, zero);
    }

    /// <summary>
    /// beginIndex is the number of real fraction digits and endIndex the slot count; the slots
    /// between them get the zero digit of the current digit set.
    /// </summary>
    private void FractionalPlaceholder(StringBuilder sb, int beginIndex, int endIndex)
    {
      AppendFractionalDigit(sb, beginIndex);
      var num = SectionWriter.GetDigitChar(0, digitCharacters);
      for (var index = beginIndex; index < endIndex; ++index)
        sb.Append(num);
    }

    /// <summary>
    /// The color depends only on the format, so the value is not consulted.
    /// </summary>
    public override ColorName? GetColor(double value) => color;

    public override ColorName? GetColor(string value) => color;
}
