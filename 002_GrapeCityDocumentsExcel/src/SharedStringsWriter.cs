/*
 * Serializes the workbook's shared string table to xl/sharedStrings.xml and provides the run, text
 * and phonetic helpers that build each string item. WriteSharedStrings walks the string list by
 * index and, for each item, chooses between formatted runs, phonetic data and plain text. It then
 * appends the strings from TuplesInCellsMapping, ordered by their mapped value. All text passes
 * through WriteText, which removes characters via FormulaText, truncates to 32767 characters and
 * adds xml:space="preserve" when VisibilityNames reports that it is needed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;


namespace GrapeCity.Documents.Excel
{

  static class SharedStringsWriter
  {
    /// <summary>
    /// This is the upper bound on characters per text element; CutLongString cuts longer text to
    /// this length.
    /// </summary>
    private const int MaxStringLength = 32767;

    internal static void WriteSharedStrings(OutputPackage package, Workbook2 state)
    {
      var stringList = state.StringList;
      var phoneticList = state.PhoneticsList;
      var formattedStringList = state.FormattedStringList;
      // Nothing is written, not even an empty part, when there are neither list strings nor
      // tuple-mapped strings.
      if (stringList.Length + state.TuplesInCellsMapping.Count == 0)
        return;

      var part = package.GetPart("xl/sharedStrings.xml");
      // utf-8をBOMなしで保存する
      XmlWriterSettings writerSettings = new XmlWriterSettings();
      writerSettings.Encoding = new UTF8Encoding(false);

      using (var stream = part.OpenStream())
      using (var writer = XmlWriter.Create(stream, writerSettings))
      {
        writer.WriteStartDocument(true);
        writer.WriteStartElement("sst", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
        var count = stringList.Length;
        var tupleCount = state.TuplesInCellsMapping.Count;
        // count and uniqueCount get the same value, the list length plus the tuple count; for
        // example, 10 strings and 2 tuples give 12 for both.
        var countNumberStr = (count + tupleCount).ToString(CultureInfo.InvariantCulture);
        writer.WriteAttributeString("count", countNumberStr);
        writer.WriteAttributeString("uniqueCount", countNumberStr);
        for (int i = 0; i < count; i++)
        {
          writer.WriteStartElement("si");
          // This flag stays true only when the item has neither formatted runs nor phonetic data,
          // and in that case the plain string is written instead.
          var isWrited = true;

          //リッチテキスト
          var ftlist = formattedStringList.Get(i);
          if (ftlist != null)
          {
            isWrited = false;
            foreach (var plist in ftlist)
            {
              // Runs with null or empty text are skipped entirely, together with their formatting.
              if (!string.IsNullOrEmpty(plist.Text))
              {
                WriteTextRun(writer, plist);
              }
            }
          }

          //ふりがな情報
          var psInfo = phoneticList.GetPhoneticPart(i);
          // When an item has both formatted runs and phonetic data, both go into the same si
          // element with the runs first, and WriteStringItem may then add its own t element.
          if (psInfo != null)
          {
            isWrited = false;
            WriteStringItem(writer, psInfo);
          }

          if (isWrited)
          {
            var str = stringList.Get(i);
            WriteText(writer, str);
          }

          writer.WriteEndElement(); // si
        }
        if (tupleCount > 0)
        {
          // The pairs are built as (index, text) so that the default tuple sort orders them by
          // mapped index first, with text as the tie-breaker. These strings therefore follow the
          // list strings in index order.
          var tupleList = new List<Tuple<int, string>>();
          foreach (var item in state.TuplesInCellsMapping)
          {
            tupleList.Add(new Tuple<int, string>(item.Value, item.Key));
          }
          tupleList.Sort();
          foreach (var plist in tupleList)
          {
            writer.WriteStartElement("si");
            WriteText(writer, plist.Item2);
            writer.WriteEndElement();
          }
        }

        writer.WriteEndElement(); // sst
        writer.WriteEndDocument();
      }
    }

    /// <summary>
    /// Null runs and runs whose text is null are skipped; unlike the shared string loop, a run with
    /// empty text still produces an r element.
    /// </summary>
    internal static void WriteFormattedRuns(XmlWriter writer, IList<RichTextRun> list)
    {
      foreach (var item in list)
      {
        if (item != null && item.Text != null)
        {
          WriteFormattedRun(writer, item);
        }
      }
    }

    public static void WriteText(XmlWriter writer, string argText)
    {
      // A null text writes no t element at all, so the caller's enclosing element stays empty.
      if (argText == null) return;

      // Removal happens before truncation, so the 32767 limit applies to the cleaned text.
      var text = FormulaText.RemoveIllegalCharacters(argText);
      text = CutLongString(text);

      if (VisibilityNames.CheckIfPreserveAttrNeeded(text))
      {
        writer.WriteStartElement("t");
        // The xml prefix places the attribute in the reserved XML namespace without a namespace
        // URI being passed.
        writer.WriteAttributeString("xml", "space", null, "preserve");
        writer.WriteString(text);
        writer.WriteEndElement(); // t
      }
      else
      {
        writer.WriteElementString("t", text);
      }
    }

    /// <summary>
    /// 文字列を指定可能な値の範囲に収める。
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    private static string CutLongString(string text)
    {
      //http://office.microsoft.com/ja-jp/excel-help/excel-ja-excel2007-vba-macro-HP010342227.aspx?CTT=1
      if (text.Length > MaxStringLength)
      {
        // Only the first 32767 characters are kept, so a 40000-character string loses its last
        // 7233.
        text = text.Substring(0, MaxStringLength);
      }
      return text;
    }

    public static void WriteFormattedRun(XmlWriter writer, RichTextRun part)
    {
      writer.WriteStartElement("r");
      WriteRunProperties(writer, part.RunProperty);
      WriteText(writer, part.Text);
      writer.WriteEndElement(); //r
    }

    /// <summary>
    /// This produces the same output as WriteFormattedRun but for CommentItem values, which the
    /// shared string loop uses for its formatted runs.
    /// </summary>
    public static void WriteTextRun(XmlWriter writer, CommentItem part)
    {
      writer.WriteStartElement("r");
      WriteRunProperties(writer, part.RunProperty);
      WriteText(writer, part.Text);
      writer.WriteEndElement(); //r
    }

    /// <summary>
    /// Writes the base text, then each phonetic run, then the phonetic properties, in that order,
    /// and each part only when it is present.
    /// </summary>
    public static void WriteStringItem(XmlWriter writer, StringItem item)
    {
      if (!string.IsNullOrEmpty(item.Text))
      {
        WriteText(writer, item.Text);
      }
      if (item.PhoneticRuns != null && item.PhoneticRuns.Count > 0)
      {
        foreach (PhoneticRun run in item.PhoneticRuns)
        {
          WritePhoneticRun(writer, run);
        }
      }
      if (item.PhoneticProperties != null)
      {
        WritePhoneticProperties(writer, item.PhoneticProperties);
      }
    }

    public static void WriteRunProperties(XmlWriter writer, FontFormat runProperty)
    {
      // A zero RPrProperties value is treated as no properties set, so the rPr element is omitted
      // entirely.
      if (runProperty == null || runProperty.RPrProperties == 0)
        return;

      writer.WriteStartElement("rPr");

      //太字
      if (runProperty.Bold)
      {
        writer.WriteElementString("b", "");
      }

      //イタリック
      if (runProperty.Italic)
      {
        writer.WriteElementString("i", "");
      }

      //下線
      if (runProperty.Underline != UnderlineType.None)
      {
        // A bare u element is written for single underline, so only the other underline kinds
        // carry a val attribute.
        if (runProperty.Underline == UnderlineType.Single)
        {
          writer.WriteElementString("u", "");
        }
        else
        {
          writer.WriteStartElement("u");
          writer.WriteAttributeString("val", VisibilityNames.EncodeValue(runProperty.Underline.ToString()));
          writer.WriteEndElement();//u
        }
      }

      //Superscript, Subscript
      if (runProperty.VerticalAlignment != RunVerticalAlignment.None)
      {
        writer.WriteStartElement("vertAlign");
        writer.WriteAttributeString("val", VisibilityNames.EncodeValue(runProperty.VerticalAlignment.ToString()));
        writer.WriteEndElement(); //vertAlign
      }

      //文字の大きさ
      if (runProperty.Size > 0)
      {
        writer.WriteStartElement("sz");
        writer.WriteAttributeString("val", runProperty.Size.ToString(CultureInfo.InvariantCulture));
        writer.WriteEndElement(); // sz
      }

      //文字色
      ColorXmlWriter.WriteColor(writer, runProperty.Color, "color", false);

      // font
      if (!string.IsNullOrEmpty(runProperty.Font))
      {
        // Inside rPr the font name is written as an rFont element carrying the name in val.
        writer.WriteStartElement("rFont");
        writer.WriteAttributeString("val", runProperty.Font);
        writer.WriteEndElement(); // font
      }

      // Family, charset and scheme are written only for values above zero, so zero means unset.
      if (runProperty.FontFamilyId > 0)
      {
        writer.WriteStartElement("family");
        writer.WriteAttributeString("val", runProperty.FontFamilyId.ToString(CultureInfo.InvariantCulture));
        writer.WriteEndElement(); // family
      }

      if (runProperty.FontCharSet > 0)
      {
        writer.WriteStartElement("charset");
        writer.WriteAttributeString("val", runProperty.FontCharSet.ToString(CultureInfo.InvariantCulture));
        writer.WriteEndElement(); // charset
      }
      if (runProperty.FontScheme > 0)
      {
        writer.WriteStartElement("scheme");
        writer.WriteAttributeString("val", VisibilityNames.EncodeValue(runProperty.FontScheme.ToString()));
        writer.WriteEndElement(); // scheme
      }

      //shadow
      if (runProperty.Shadow)
      {
        writer.WriteElementString("shadow", "");
      }

      if (runProperty.Outline)
      {
        writer.WriteElementString("outline", "");
      }

      if (runProperty.Condense)
      {
        writer.WriteElementString("condense", "");
      }

      if (runProperty.Extend)
      {
        writer.WriteElementString("extend", "");
      }

      //取り消し線
      if (runProperty.Strikethrough)
      {
        writer.WriteElementString("strike", "");
      }

      writer.WriteEndElement(); //rPr
    }

    public static void WritePhoneticRun(XmlWriter writer, PhoneticRun info)
    {
      writer.WriteStartElement("rPh");
      // Start and end indexes are written as given, and the phonetic text goes through WriteText,
      // so it gets the same cleaning, truncation and space handling.
      writer.WriteAttributeString("sb", info.StartIndex.ToString());
      writer.WriteAttributeString("eb", info.EndIndex.ToString());
      if (info.Text != null)
        WriteText(writer, info.Text);
      writer.WriteEndElement();
    }

    public static void WritePhoneticProperties(XmlWriter writer, PhoneticProperties pr)
    {
      writer.WriteStartElement("phoneticPr");
      writer.WriteAttributeString("fontId", pr.FontId.ToString());
      // type and alignment are left out when they equal fullwidthKatakana and left, so enum names
      // are written only for other values.
      if (pr.Type != KanaConversion.fullwidthKatakana)
        writer.WriteAttributeString("type", pr.Type.ToString());
      if (pr.Alignment != TextJustification.left)
        writer.WriteAttributeString("alignment", pr.Alignment.ToString());
      writer.WriteEndElement();
    }
  }
}
