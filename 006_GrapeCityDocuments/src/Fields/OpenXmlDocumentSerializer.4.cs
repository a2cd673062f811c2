/*
 * Converts style-part data in both directions between Open XML wordprocessing elements and the
 * library's StyleCollection: document defaults, latent styles and individual styles. Read methods
 * apply elements onto the collection's DefaultFont, DefaultParagraphFormat, LatentStyleData and
 * style list. Create methods build the matching elements back from that model. Writing is sparse:
 * defaults are filled only when marked changed, latent exceptions carry only attributes that
 * differ from the table defaults, and style flags appear only when set. On reading, a missing
 * attribute keeps the existing value, and an on/off element with no val counts as on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using StyleCollection = GrapeCity.Documents.Word.StyleCollection;
using StyleType = GrapeCity.Documents.Word.StyleType;
using BuiltInStyleId = GrapeCity.Documents.Word.BuiltInStyleId;
using StyleVisibility = GrapeCity.Documents.Word.StyleVisibility;

namespace GrapeCity.Documents.Fields
{
  internal partial class OpenXmlDocumentSerializer
  {
    #region Document Defaults

    /// <summary>
    /// Each child of the base style is applied onto the collection's DefaultFont through
    /// ApplyRunProperty. A missing rPrDefault or base style leaves the default font untouched.
    /// </summary>
    private void ReadRunPropertiesDefault(RunPropertiesDefault rPrDefault, StyleCollection styles)
    {
      if (rPrDefault == null)
        return;
      RunPropertiesBaseStyle oBaseStyle = rPrDefault.RunPropertiesBaseStyle;
      if (oBaseStyle == null)
        return;

      var df = styles.DefaultFont;
      foreach (OpenXmlElement child in oBaseStyle.Elements())
      {
        ApplyRunProperty(child, df);
      }
    }

    private RunPropertiesDefault CreateRunPropertiesDefault(StyleCollection styles)
    {
      // The rPrDefault element is returned even when nothing changed; its base style is filled
      // only when AreDefaultFontPropertiesChanged is set.
      var rPrDefault = new RunPropertiesDefault();
      if (styles.AreDefaultFontPropertiesChanged)
        rPrDefault.RunPropertiesBaseStyle = CreateRunBaseStyle(styles.DefaultFont);
      return rPrDefault;
    }

    private RunPropertiesBaseStyle CreateRunBaseStyle(GrapeCity.Documents.Word.FontBase df)
    {
      var rPr = CreateRunProperties(df);
      if (rPr == null)
        return null;

      // The run properties built by CreateRunProperties serve only as a template. Their children
      // are deep-cloned because an Open XML element that already has a parent cannot be appended
      // to another one.
      return new RunPropertiesBaseStyle(
       rPr.ChildElements.Select(e => e.CloneNode(true)));
    }

    private RunPropertiesBaseStyle CreateFontRunBaseStyle(GrapeCity.Documents.Word.Font df)
    {
      // This mirrors CreateRunBaseStyle for a Font, using CreateFontRunProperties as the template.
      var rPr = CreateFontRunProperties(df);
      if (rPr == null)
        return null;

      return new RunPropertiesBaseStyle(
       rPr.ChildElements.Select(e => e.CloneNode(true)));
    }

    /// <summary>
    /// This mirrors ReadRunPropertiesDefault: each base-style child is applied onto
    /// DefaultParagraphFormat, and missing elements leave it unchanged.
    /// </summary>
    private void ReadParagraphPropertiesDefault(ParagraphPropertiesDefault pPrDefault, StyleCollection styles)
    {
      if (pPrDefault == null)
        return;
      ParagraphPropertiesBaseStyle oBaseStyle = pPrDefault.ParagraphPropertiesBaseStyle;
      if (oBaseStyle == null)
        return;

      var pf = styles.DefaultParagraphFormat;
      foreach (OpenXmlElement child in oBaseStyle.Elements())
      {
        ApplyParagraphProperty(child, pf, null);
      }
    }

    private ParagraphPropertiesDefault CreateParagraphPropertiesDefault(StyleCollection styles)
    {
      var pPrDefault = new ParagraphPropertiesDefault();
      // The base style is filled only when AreDefaultParagraphPropertiesChanged is set; otherwise
      // an empty pPrDefault is returned.
      if (styles.AreDefaultParagraphPropertiesChanged)
        pPrDefault.ParagraphPropertiesBaseStyle = CreateParagraphBaseStyle(styles.DefaultParagraphFormat);
      return pPrDefault;
    }

    private ParagraphPropertiesBaseStyle CreateParagraphBaseStyle(GrapeCity.Documents.Word.ParagraphFormat df)
    {
      var pPr = CreateParagraphProperties(df);
      if (pPr == null)
        return null;

      // Children are cloned for the same reason as in CreateRunBaseStyle.
      return new ParagraphPropertiesBaseStyle(
        pPr.ChildElements.Select(e => e.CloneNode(true)));
    }
    #endregion

    #region LatentStyles

    private void ReadLatentStyles(LatentStyles latentStyles, StyleCollection styles, bool clearStyles)
    {
      // The default attributes are applied first, and each only when present. Exceptions read
      // below are constructed from these Defaults, so this order decides what an exception
      // inherits.
      LatentStyleTable latentStyles2 = styles.LatentStyleData;
      if (latentStyles.DefaultLockedState != null)
        latentStyles2.Defaults.Locked = (bool)latentStyles.DefaultLockedState;
      if (latentStyles.DefaultPrimaryStyle != null)
        latentStyles2.Defaults.PrimaryStyle = (bool)latentStyles.DefaultPrimaryStyle;
      if (latentStyles.DefaultSemiHidden != null)
        latentStyles2.Defaults.SemiHidden = (bool)latentStyles.DefaultSemiHidden;
      if (latentStyles.DefaultUnhideWhenUsed != null)
        latentStyles2.Defaults.UnhideWhenUsed = (bool)latentStyles.DefaultUnhideWhenUsed;
      if (latentStyles.DefaultUiPriority != null)
        latentStyles2.Defaults.UiPriority = (int)latentStyles.DefaultUiPriority;

      foreach (OpenXmlElement element in latentStyles.Elements())
      {
        // Children that are not LatentStyleExceptionInfo arrive here as null and are ignored by
        // ReadLatentStyleException.
        ReadLatentStyleException(element as LatentStyleExceptionInfo, latentStyles2);
      }
    }

    private LatentStyles CreateLatentStyles(StyleCollection styles)
    {
      LatentStyles latentStyles = new LatentStyles();

      LatentStyleTable latentStyles2 = styles.LatentStyleData;
      var df = latentStyles2.Defaults;
      var exs = latentStyles2.Exceptions;

      // All five defaults are always written, so the attributes are explicit on output even if
      // they were absent on input.
      latentStyles.DefaultLockedState = df.Locked;
      latentStyles.DefaultPrimaryStyle = df.PrimaryStyle;
      latentStyles.DefaultSemiHidden = df.SemiHidden;
      latentStyles.DefaultUnhideWhenUsed = df.UnhideWhenUsed;
      latentStyles.DefaultUiPriority = df.UiPriority;
      // Count matches the number of exception elements appended just below.
      latentStyles.Count = exs.Length;

      foreach (var ex in exs)
        latentStyles.AppendChild(CreateLatentStyleException(ex, df));

      return latentStyles;
    }

    private void ReadLatentStyleException(LatentStyleExceptionInfo latentStyleException, LatentStyleTable latentStyles)
    {
      if (latentStyleException == null)
        return;
      // An exception without a name cannot be matched to a style, so it is dropped.
      if (latentStyleException.Name == null)
        return; // invalid element

      // The exception is built with the table's current Defaults, and only attributes present on
      // the element override them. For example, with a default UiPriority of 99 and no uiPriority
      // attribute, the exception keeps 99.
      LatentStyleInfo ex = new LatentStyleInfo(latentStyleException.Name, latentStyles.Defaults);
      if (latentStyleException.Locked != null)
        ex.Locked = (bool)latentStyleException.Locked;
      if (latentStyleException.PrimaryStyle != null)
        ex.PrimaryStyle = (bool)latentStyleException.PrimaryStyle;
      if (latentStyleException.SemiHidden != null)
        ex.SemiHidden = (bool)latentStyleException.SemiHidden;
      if (latentStyleException.UnhideWhenUsed != null)
        ex.UnhideWhenUsed = (bool)latentStyleException.UnhideWhenUsed;
      if (latentStyleException.UiPriority != null)
        ex.UiPriority = (int)latentStyleException.UiPriority;

      latentStyles.Add(ex);
    }

    /// <summary>
    /// Only attributes that differ from the defaults are written, so reading back against the same
    /// defaults restores the values. For example, with defaults UiPriority 99 and SemiHidden true,
    /// an exception with 9 and true writes uiPriority 9 and omits semiHidden.
    /// </summary>
    private LatentStyleExceptionInfo CreateLatentStyleException(LatentStyleInfo ex, LatentStyleInfo df)
    {
      var lsei = new LatentStyleExceptionInfo();
      lsei.Name = ex.Name;
      if (ex.Locked != df.Locked)
        lsei.Locked = ex.Locked;
      if (ex.PrimaryStyle != df.PrimaryStyle)
        lsei.PrimaryStyle = ex.PrimaryStyle;
      if (ex.SemiHidden != df.SemiHidden)
        lsei.SemiHidden = ex.SemiHidden;
      if (ex.UnhideWhenUsed != df.UnhideWhenUsed)
        lsei.UnhideWhenUsed = ex.UnhideWhenUsed;
      if (ex.UiPriority != df.UiPriority)
        lsei.UiPriority = ex.UiPriority;
      return lsei;
    }

    #endregion

    #region Style
    private void ReadStyle(Style s, StyleCollection styles, bool clearStyles)
    {
      // Styles lacking either an id or a name are skipped as invalid.
      if (s.StyleId == null || s.StyleName?.Val == null)
        return; //invalid element
      GrapeCity.Documents.Word.Style df = null;
      var style = ParseStyle(s, styles);
      // A parsed built-in style replaces the collection's existing built-in style with the same
      // BuiltInId, along with that style's linked style. This avoids having two styles for one
      // built-in id.
      if (style.BuiltIn)
      {
        df = styles.FindBuiltInStyle(style.BuiltInId, style.IsCustomized);
        if (df != null)
        {
          styles.Remove(df);
          if (df.LinkStyle != null)
            styles.Remove(df.LinkStyle);
        }
      }
      // A built-in style still holding the same StyleId is reset before the new style is added
      // under that id.
      df = styles.FindStyleById(style.StyleId);
      if (df != null && df.BuiltIn)
        styles.ResetStyle(df);

      styles.Add(style, clearStyles);

      // The default attribute makes this style the collection's default for its type.
      if (s.Default != null && (bool)s.Default)
        styles.SetDefaultStyle(style.Type, style);
    }

    private GrapeCity.Documents.Word.Style ParseStyle(Style s, StyleCollection styles)
    {
      var id = s.StyleId.Value;
      var nm = s.StyleName?.Val?.Value;
      // A missing type means Paragraph. StyleValues is cast straight to StyleType, and
      // CreateStyleElement casts it back the other way, so the two enums' numbering must line up.
      StyleType type = s.Type == null ? StyleType.Paragraph : (StyleType)s.Type.Value;
      var style = new GrapeCity.Documents.Word.Style(id, type, StyleCollection.NormalizeName(nm), styles);
      // Children are applied in document order, so a later name child overwrites the normalized
      // name passed to the constructor.
      foreach (OpenXmlElement child in s.Elements())
        ReadStyleChild(child, style);
      return style;
    }

    private void ReadStyleChild(OpenXmlElement child, GrapeCity.Documents.Word.Style s)
    {
      switch (child.LocalName)
      {
        case "aliases":
          ReadAliases(child as Aliases, s); break;
        case "autoRedefine":
          var oAutoRedefine = child as AutoRedefine;
          if (oAutoRedefine == null)
            break;
          var val = oAutoRedefine.Val;
          // An on/off element with no val means on; for example, a bare autoRedefine sets
          // AutomaticallyUpdate to true. Otherwise val goes through ParseOnOff. The locked,
          // qFormat and unhideWhenUsed cases follow the same rule.
          s.AutomaticallyUpdate = val == null || OnOffValueParser.ParseOnOff(val);
          break;
        case "basedOn":
          var basedOn = child as BasedOn;
          if (basedOn == null)
            break;
          var bo = basedOn.Val;
          s.BasedOnId = bo == null ? null : bo.Value;
          break;
        case "link":
          var link = child as LinkedStyle;
          if (link == null)
            break;
          var l = link.Val;
          s.LinkId = l == null ? null : l.Value;
          break;
        case "locked":
          var locked = child as Locked;
          if (locked == null)
            break;
          var loc = locked.Val;
          s.Locked = loc == null || OnOffValueParser.ParseOnOff(loc);
          break;
        case "next":
          var next = child as NextParagraphStyle;
          if (next == null)
            break;
          var val1 = next.Val;
          s.NextId = val1 == null ? null : val1.Value;
          break;
        case "qFormat":
          var primaryStyle = child as PrimaryStyle;
          if (primaryStyle == null)
            break;
          var val11 = primaryStyle.Val;
          s.QuickStyle = val11 == null || OnOffValueParser.ParseOnOff(val11);
          break;
        case "rsid":
          var rsid = child as Rsid;
          if (rsid == null)
            break;
          // rsid is hexadecimal: "00A1B2C3" gives 0xA1B2C3 = 10597059. A missing or unparseable
          // value leaves RevisionId unchanged.
          if (int.TryParse(rsid.Val?.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int result))
            s.RevisionId = result;
          break;

        case "hidden":
          ReadStyleVisibility(child as OnOffOnlyType, s, StyleVisibility.Hidden); break;
        case "semiHidden":
          ReadStyleVisibility(child as OnOffOnlyType, s, StyleVisibility.SemiHidden); break;

        case "unhideWhenUsed":
          var oUnhideWhenUsed = child as UnhideWhenUsed;
          if (oUnhideWhenUsed == null)
            break;
          var unh = oUnhideWhenUsed.Val;
          s.UnhideWhenUsed = unh == null || OnOffValueParser.ParseOnOff(unh);
          break;

        case "name":
          var name = child as StyleName;
          if (name == null)
            break;
          var nam = name.Val;
          s.Name = nam == null ? null : nam.Value;
          break;

        case "pPr":
          ReadStyleParagraphProperties(child as StyleParagraphProperties, s); break;
        case "rPr":
          ReadStyleRunProperties(child as StyleRunProperties, s); break;

        case "uiPriority":
          var priority = child as UIPriority;
          if (priority == null)
            break;
          var prio = priority.Val;
          // A uiPriority element without val keeps the current Priority.
          if (prio != null)
            s.Priority = prio;
          break;

        case "personal":
          // Personal parts are not interpreted. They are stored as cloned snapshots and written
          // back as they were.
          s.PersonalPart = new ElementSnapshot(child.CloneNode(true));
          break;
        case "personalCompose":
          s.PersonalComposePart = new ElementSnapshot(child.CloneNode(true));
          break;
        case "personalReply":
          s.PersonalReplyPart = new ElementSnapshot(child.CloneNode(true));
          break;

        case "tblPr":
          // Table properties, cell properties, row properties and conditional formats all go into
          // the style's Table object.
          ReadStyleTableProperties(child as StyleTableProperties, s.Table); break;
        case "tcPr":
          ReadTableCellProperties(child as StyleTableCellProperties, s.Table.CellFormat); break;
        case "trPr":
          ReadTableRowProperties(child as TableStyleConditionalFormattingTableRowProperties, s.Table.RowFormat); break;
        case "tblStylePr":
          ReadTableStyleProperties(child as TableStyleProperties, s.Table); break;
      }
    }

    private Style CreateStyleElement(GrapeCity.Documents.Word.Style s)
    {
      var style = new Style();
      style.StyleId = s.StyleId;
      style.Type = (StyleValues)s.Type;

      // schema for document: BuiltIn => CustomStyle; see spec for <w:style>
      if (!s.BuiltIn || s.IsCustomized)
        style.CustomStyle = true;

      if (s.Owner.GetDefaultStyle(s.Type) == s)
        style.Default = true;

      style.StyleName = new StyleName() { Val = s.Name };
      style.Aliases = CreateAliases(s);
      WriteStyleVisibility(style, s);
      style.StyleParagraphProperties = CreateStyleParagraphProperties(s);
      style.StyleRunProperties = CreateStyleRunProperties(s);
      if (s.AutomaticallyUpdate)
        style.AutoRedefine = new AutoRedefine();

      // A list style other than NoList always gets basedOn. When BasedOnId is null it falls back
      // to the NoList style's id, looked up in the owning collection.
      if (s.BasedOnId != null || (s.Type == StyleType.List && s.BuiltInId != BuiltInStyleId.NoList))
        style.BasedOn = new BasedOn() { Val = s.BasedOnId ?? s.Owner[BuiltInStyleId.NoList].StyleId };

      if (s.LinkId != null)
        style.LinkedStyle = new LinkedStyle() { Val = s.LinkId };

      if (s.Locked)
        style.Locked = new Locked();

      if (s.QuickStyle)
        style.PrimaryStyle = new PrimaryStyle();

      // A RevisionId of 0 means none. Otherwise it is written as eight uppercase hex digits, e.g.
      // 10597059 becomes "00A1B2C3", which matches the parsing in ReadStyleChild.
      if (s.RevisionId != 0)
        style.Rsid = new Rsid() { Val = s.RevisionId.ToString("X8", CultureInfo.InvariantCulture) };

      // int.MaxValue marks an unset priority, so no uiPriority element is written.
      if (s.Priority != int.MaxValue)
        style.UIPriority = new UIPriority() { Val = s.Priority };

      if (s.UnhideWhenUsed)
        style.UnhideWhenUsed = new UnhideWhenUsed();

      // next is emitted only for paragraph styles, even if another style type has a NextId.
      if (s.Type == StyleType.Paragraph && s.NextId != null)
        style.NextParagraphStyle = new NextParagraphStyle() { Val = s.NextId };

      // Clone is taken from the snapshot so the stored element is never attached to the output
      // tree and can be written again.
      if (s.PersonalPart != null) style.Personal = (Personal)s.PersonalPart.Clone().Element;
      if (s.PersonalComposePart != null) style.PersonalCompose = (PersonalCompose)s.PersonalComposePart.Clone().Element;
      if (s.PersonalReplyPart != null) style.PersonalReply = (PersonalReply)s.PersonalReplyPart.Clone().Element;

      if (s.IsTableStyle)
      {
        // tcPr is written when the style has its own cell format, or when its table format reports
        // cell margins or cell spacing.
        if (s.Table.HasCellFormat ||
          (s.Table.HasTableFormat && (s.Table.TableFormat.HasCellMargins == true || s.Table.TableFormat.HasCellSpacing == true)))
          style.StyleTableCellProperties = CreateTableCellProperties(s.Table.CellFormat);
      }

      if (s.IsTableStyle)
        style.StyleTableProperties = CreateStyleTableProperties(s.Table);
      if (s.IsTableStyle && s.Table.HasRowFormat)
        style.TableStyleConditionalFormattingTableRowProperties = CreateTableRowProperties<TableStyleConditionalFormattingTableRowProperties>(s.Table.RowFormat);
      if (s.IsTableStyle && s.Table.HasConditionalFormats)
        style.Append(CreateTableStyleProperties(s.Table));

      return style;
    }

    private void ReadAliases(Aliases a, GrapeCity.Documents.Word.Style s)
    {
      if (a == null)
        return;
      StringValue al = a.Val;
      if (al == null)
        return;
      // Aliases are comma-separated and each one is trimmed. Empty entries and entries equal to
      // the style name are dropped. For example, "Heading, Title , ," on a style named Title adds
      // only "Heading".
      string[] aliases = al.Value.Split(new char[] { ',' });
      foreach (string value in aliases)
      {
        string alias = value.Trim();
        if (s.Name == alias || alias == string.Empty)
          continue;

        s.Aliases.Add(alias);
      }
    }

    private Aliases CreateAliases(GrapeCity.Documents.Word.Style style)
    {
      // Returns null, so no aliases element is written, when SerializeAliases is off or the list
      // is empty. Aliases are joined with bare commas and no spaces.
      if (!style.SerializeAliases || style.Aliases.Count == 0)
        return null;
      var list = new List<string>();
      foreach (var alias in style.Aliases)
        list.Add(alias);

      Aliases aliases = new Aliases();
      aliases.Val = string.Join(",", list);
      return aliases;
    }
    #endregion
  }
}
