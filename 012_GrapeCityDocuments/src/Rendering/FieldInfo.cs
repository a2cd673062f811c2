using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// What the layout makes of a field from its code: a hyperlink whose result becomes a link, a
  /// page number whose text is made on the page it lands on, or a date or time whose text is made
  /// when the document is laid out. Other fields keep the result stored in the document.
  /// </summary>
  internal abstract class FieldInfo
  {
    /// <summary>
    /// Parses a field code. Returns null for a field the layout leaves as it is, and for any
    /// field met inside another field's code (<paramref name="nested"/>), whose result is part of
    /// the outer field's instructions.
    /// </summary>
    internal static FieldInfo Parse(string code, DocumentLayoutContext context, bool nested)
    {
      if (nested || string.IsNullOrWhiteSpace(code))
        return null;
      List<string> args = new List<string>();
      List<KeyValuePair<char, string>> switches = new List<KeyValuePair<char, string>>();
      string name = Tokenize(code, args, switches);
      if (name == null)
        return null;
      switch (name.ToUpperInvariant())
      {
        case "HYPERLINK":
          {
            HyperlinkInfo info = new HyperlinkInfo();
            if (args.Count > 0)
              info.address = args[0];
            foreach (KeyValuePair<char, string> s in switches)
            {
              if (s.Key == 'l')
                info.bookmark = s.Value;
              else if (s.Key == 'o')
                info.toolTip = s.Value;
            }
            if (string.IsNullOrEmpty(info.address) && string.IsNullOrEmpty(info.bookmark))
              return null;
            return new HyperlinkField(info);
          }
        case "PAGE":
          return new MarkProperties(new FormatData(GetSwitch(switches, '*'), context), false);
        case "NUMPAGES":
          return new MarkProperties(new FormatData(GetSwitch(switches, '*'), context), true);
        case "DATE":
        case "TIME":
          {
            string picture = GetSwitch(switches, '@');
            if (picture == null)
              picture = name.Equals("TIME", StringComparison.OrdinalIgnoreCase) ? "h:mm am/pm" : "M/d/yyyy";
            return new TextFieldInfo(FormatDate(DateTime.Now, picture));
          }
        default:
          return null;
      }
    }

    /// <summary>
    /// The value of the first switch with the key; MERGEFORMAT and CHARFORMAT, which keep the
    /// result's formatting, are not number formats and are passed over.
    /// </summary>
    private static string GetSwitch(List<KeyValuePair<char, string>> switches, char key)
    {
      foreach (KeyValuePair<char, string> s in switches)
      {
        if (s.Key == key && s.Value != null
            && !s.Value.Equals("MERGEFORMAT", StringComparison.OrdinalIgnoreCase)
            && !s.Value.Equals("CHARFORMAT", StringComparison.OrdinalIgnoreCase))
          return s.Value;
      }
      return null;
    }

    /// <summary>
    /// Splits a field code into its name, its arguments and its switches (a backslash and a
    /// letter, with the argument that follows for \l, \o, \* and \@). Quoted text keeps its
    /// spaces; a backslash inside quotes escapes the next character.
    /// </summary>
    private static string Tokenize(string code, List<string> args, List<KeyValuePair<char, string>> switches)
    {
      List<string> tokens = new List<string>();
      List<bool> quoted = new List<bool>();
      int i = 0;
      int n = code.Length;
      while (i < n)
      {
        char c = code[i];
        if (char.IsWhiteSpace(c))
        {
          i++;
          continue;
        }
        StringBuilder sb = new StringBuilder();
        if (c == '"')
        {
          i++;
          while (i < n && code[i] != '"')
          {
            if (code[i] == '\\' && i + 1 < n && (code[i + 1] == '"' || code[i + 1] == '\\'))
              i++;
            sb.Append(code[i]);
            i++;
          }
          i++;
          tokens.Add(sb.ToString());
          quoted.Add(true);
        }
        else
        {
          while (i < n && !char.IsWhiteSpace(code[i]) && code[i] != '"')
          {
            sb.Append(code[i]);
            i++;
          }
          tokens.Add(sb.ToString());
          quoted.Add(false);
        }
      }
      if (tokens.Count == 0 || quoted[0])
        return null;
      for (int k = 1; k < tokens.Count; k++)
      {
        string t = tokens[k];
        if (!quoted[k] && t.Length >= 2 && t[0] == '\\')
        {
          char key = t[1];
          string value = null;
          if (t.Length > 2)
            value = t.Substring(2).Trim();
          else if (k + 1 < tokens.Count && (quoted[k + 1] || tokens[k + 1].Length == 0 || tokens[k + 1][0] != '\\'))
            value = tokens[++k];
          switches.Add(new KeyValuePair<char, string>(key, value));
        }
        else
        {
          args.Add(t);
        }
      }
      return tokens[0];
    }

    /// <summary>
    /// Formats a date with a field's date picture: d, dd, ddd, dddd, M, MM, MMM, MMMM, yy, yyyy,
    /// h, hh, H, HH, m, mm, s, ss, am/pm and AM/PM; text in single quotes is copied as it is.
    /// </summary>
    internal static string FormatDate(DateTime date, string picture)
    {
      CultureInfo culture = CultureInfo.CurrentCulture;
      StringBuilder sb = new StringBuilder();
      int i = 0;
      while (i < picture.Length)
      {
        char c = picture[i];
        if (c == '\'')
        {
          int end = picture.IndexOf('\'', i + 1);
          if (end < 0)
            end = picture.Length;
          sb.Append(picture, i + 1, end - i - 1);
          i = end + 1;
          continue;
        }
        if (string.Compare(picture, i, "am/pm", 0, 5, StringComparison.Ordinal) == 0)
        {
          sb.Append(date.Hour < 12 ? "am" : "pm");
          i += 5;
          continue;
        }
        if (string.Compare(picture, i, "AM/PM", 0, 5, StringComparison.Ordinal) == 0)
        {
          sb.Append(date.Hour < 12 ? "AM" : "PM");
          i += 5;
          continue;
        }
        int run = 1;
        while (i + run < picture.Length && picture[i + run] == c)
          run++;
        switch (c)
        {
          case 'd':
            if (run == 1) sb.Append(date.Day);
            else if (run == 2) sb.Append(date.Day.ToString("00"));
            else if (run == 3) sb.Append(culture.DateTimeFormat.GetAbbreviatedDayName(date.DayOfWeek));
            else sb.Append(culture.DateTimeFormat.GetDayName(date.DayOfWeek));
            break;
          case 'M':
            if (run == 1) sb.Append(date.Month);
            else if (run == 2) sb.Append(date.Month.ToString("00"));
            else if (run == 3) sb.Append(culture.DateTimeFormat.GetAbbreviatedMonthName(date.Month));
            else sb.Append(culture.DateTimeFormat.GetMonthName(date.Month));
            break;
          case 'y':
            sb.Append(run <= 2 ? (date.Year % 100).ToString("00") : date.Year.ToString());
            break;
          case 'h':
            {
              int h = date.Hour % 12;
              if (h == 0)
                h = 12;
              sb.Append(run == 1 ? h.ToString() : h.ToString("00"));
              break;
            }
          case 'H':
            sb.Append(run == 1 ? date.Hour.ToString() : date.Hour.ToString("00"));
            break;
          case 'm':
            sb.Append(run == 1 ? date.Minute.ToString() : date.Minute.ToString("00"));
            break;
          case 's':
            sb.Append(run == 1 ? date.Second.ToString() : date.Second.ToString("00"));
            break;
          default:
            sb.Append(c, run);
            break;
        }
        i += run;
      }
      return sb.ToString();
    }
  }

  /// <summary>A HYPERLINK field: its result is a link to <see cref="info"/>.</summary>
  internal sealed class HyperlinkField : FieldInfo
  {
    internal readonly HyperlinkInfo info;

    internal HyperlinkField(HyperlinkInfo info)
    {
      this.info = info;
    }
  }

  /// <summary>
  /// A PAGE or NUMPAGES field: its text is made by the layout, with <see cref="format"/>. For
  /// NUMPAGES (<see cref="pageCount"/> set) the page count is known only at the end, so the text is made
  /// again once every page exists.
  /// </summary>
  internal sealed class MarkProperties : FieldInfo
  {
    internal readonly FormatData format;
    internal readonly bool pageCount;

    internal MarkProperties(FormatData format, bool pageCount)
    {
      this.format = format;
      this.pageCount = pageCount;
    }
  }

  /// <summary>A field whose text the layout makes when the field is read (DATE, TIME).</summary>
  internal sealed class TextFieldInfo : FieldInfo
  {
    internal readonly string text;

    internal TextFieldInfo(string text)
    {
      this.text = text;
    }
  }

  /// <summary>
  /// Formats a page number with a field's \* switch (ROMAN, roman, ALPHABETIC, ORDINAL, HEX...,
  /// the field names of <see cref="GrapeCity.Documents.Word.NumberStyle"/>, or ArabicDash), or,
  /// without one, with the number style of the section's page numbering at the time the text is
  /// made.
  /// </summary>
  internal sealed class FormatData
  {
    private readonly string format;
    private readonly DocumentLayoutContext context;

    internal FormatData(string format, DocumentLayoutContext context)
    {
      this.format = format;
      this.context = context;
    }

    internal string GetText(int value) => this.FormatNumber(value);

    internal string FormatNumber(int value)
    {
      string f = this.format;
      if (f == null)
        return FormatStyle(value, this.context.NumberStyle);
      if (f == "ArabicDash")
        return "- " + value.ToString(CultureInfo.InvariantCulture) + " -";
      return FormatStyle(value, StyleOfSwitch(f));
    }

    /// <summary>
    /// The number style a \* switch names: the one whose field name (ROMAN, roman, ALPHABETIC,
    /// alphabetic, ORDINAL, HEX...) is the switch, compared as Word does: exactly, then without
    /// case; Arabic and anything unknown give decimal numbers.
    /// </summary>
    private static GrapeCity.Documents.Word.NumberStyle StyleOfSwitch(string name)
    {
      System.Reflection.FieldInfo[] fields = typeof(GrapeCity.Documents.Word.NumberStyle).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
      for (int pass = 0; pass < 2; pass++)
      {
        StringComparison comparison = pass == 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        foreach (System.Reflection.FieldInfo field in fields)
        {
          foreach (GrapeCity.Documents.Fields.FieldNameAttribute attribute in field.GetCustomAttributes(typeof(GrapeCity.Documents.Fields.FieldNameAttribute), false))
          {
            if (string.Equals(attribute.PrimaryValue, name, comparison) || string.Equals(attribute.SecondaryValue, name, comparison))
              return (GrapeCity.Documents.Word.NumberStyle)field.GetValue(null);
          }
        }
      }
      return GrapeCity.Documents.Word.NumberStyle.Decimal;
    }

    /// <summary>
    /// Formats by a page numbering or list level number style, through the field formatters of
    /// the Word part (decimal where a style has none).
    /// </summary>
    internal static string FormatStyle(int value, GrapeCity.Documents.Word.NumberStyle style)
    {
      var format = GrapeCity.Documents.Fields.StyleFormatters.FormatHandler(style)
        ?? GrapeCity.Documents.Fields.StyleFormatters.FormatHandler(GrapeCity.Documents.Word.NumberStyle.Decimal);
      return (string)format(value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }
  }
}
