/*
 * Lays out and draws an SVG text element in two passes over its children. The first pass walks
 * content, tspan, textPath and anchor children in document order. It builds a list with one
 * normalized string (or null) for each non-empty content element, applying xml:space, whitespace
 * collapsing and an East Asian line-break rule. The second pass walks the same children in the
 * same order with a TextRunRenderer that consumes that list. CollectTextRuns and RenderTextRuns
 * repeat these steps for different context types.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Svg
{

  public class SvgTextElement : SvgTextPositioningElement
  {
    private readonly static Dictionary<string, Func<SvgAttribute>> s_attributeMap;
    public const string SvgName = "text";

    static SvgTextElement()
    {
            s_attributeMap = CreateGraphicsAttributeFactories();
        }

internal override void ReadAttributes(XmlReader xr, GcSvgDocument document)
        {
            ParseMe(xr, document, s_attributeMap);
        }

        internal override void ResetAttributes()
        {
            ResolveLinksMe(s_attributeMap);
        }

        internal override SvgElement CloneElement()
        {
            return this.TransferData(new SvgTextElement());
        }

    public SvgTextElement() : base(SvgElementType.Text)
    {
    }

    public override string ElementName => SvgName;

    internal static Dictionary<string, Func<SvgAttribute>> CreateGraphicsAttributeFactories()
    {
      Dictionary<string, Func<SvgAttribute>> map = SvgTextPositioningElement.CreateGraphicsAttributeFactories();

            return map;
    }

    internal override void CollectTextRuns(RenderContext p)
    {
      var children = GetChildren() as SvgElementCollection;
      var n = children?.Count ?? 0;
      if (n == 0)
        return;

      // The child array is taken once and reused by both passes, so both passes see the same
      // children in the same order.
      var a = children.ToArray();

      var texts = new List<string>();
      bool xmlSpacePreserve =
        GetXmlSpace() == SvgXmlSpace.Preserve;
      var state = new TextFlowState(texts, xmlSpacePreserve);
      for (int i = 0; i < n; i++)
      {
        var e = a[i];
        // Empty content is skipped here and in the second pass alike. This keeps the list of
        // strings aligned with the Render calls.
        if (e is SvgContentElement eC)
        {
          if (!string.IsNullOrEmpty(eC.Content))
            ArrangeText(eC, state);
        }
        else if (e is SvgTSpanElement || e is SvgTextPathElement)
        {
          if (e.IsDisplayed())
          {
            Arrange(e, state);
            // Arrange may switch PreserveSpace to a child's own xml:space, so the text element's
            // setting is restored before the next sibling.
            state.PreserveSpace = xmlSpacePreserve;
          }
        }
        else if (e is SvgAnchorElement)
        {
          if (e.IsDisplayed())
          {
            ArrangeAnchor(e, state);
            state.PreserveSpace = xmlSpacePreserve;
          }
        }
      }
      // ArrangeText holds each string back until it sees the next one. This null call flushes the
      // last pending string and trims a trailing collapsed space.
      ArrangeText(null, state);


      // The second pass must test the same conditions as the first, so that each Render call
      // consumes the matching entry of texts.
      var rc = new TextRunRenderer(p, this, texts, ParentGraphics);
      for (int i = 0; i < n; i++)
      {
        var e = a[i];
        if (e is SvgContentElement eC)
        {
          if (!string.IsNullOrEmpty(eC.Content))
            rc.Render();
        }
        else if (e is SvgTSpanElement eS)
        {
          if (eS.IsDisplayed())
            rc.RenderTSpan(eS);
        }
        else if (e is SvgAnchorElement eA)
        {
          if (eA.IsDisplayed())
            rc.RenderAnchor(eA);
        }
        else if (e is SvgTextPathElement eTP)
        {
          if (eTP.IsDisplayed())
          {
            // When RenderTextPath returns false, the loop stops and later siblings are not drawn,
            // but Finish still runs.
            if (!rc.RenderTextPath(eTP))
              break;
          }
        }
      }
      rc.Finish();
    }

    internal override void RenderIfVisible(PaintContext g)
    {
      // Text whose x or y list is given but empty is skipped entirely; a missing one counts as 0.
      if (!HasXY())
        return;
      base.RenderIfVisible(g);
    }

    /// <summary>
    /// Same two passes as CollectTextRuns, driven by a PaintContext instead of a RenderContext.
    /// </summary>
    internal override void RenderTextRuns(PaintContext p)
    {
      var children = GetChildren() as SvgElementCollection;
      var n = children?.Count ?? 0;
      if (n == 0)
        return;

      var a = children.ToArray();

      var texts = new List<string>();
      bool xmlSpacePreserve =
        GetXmlSpace() == SvgXmlSpace.Preserve;
      var state = new TextFlowState(texts, xmlSpacePreserve);
      for (int i = 0; i < n; i++)
      {
        var e = a[i];
        if (e is SvgContentElement eC)
        {
          if (!string.IsNullOrEmpty(eC.Content))
            ArrangeText(eC, state);
        }
        else if (e is SvgTSpanElement || e is SvgTextPathElement)
        {
          if (e.IsDisplayed())
          {
            Arrange(e, state);
            state.PreserveSpace = xmlSpacePreserve;
          }
        }
        else if (e is SvgAnchorElement)
        {
          if (e.IsDisplayed())
          {
            ArrangeAnchor(e, state);
            state.PreserveSpace = xmlSpacePreserve;
          }
        }
      }
      ArrangeText(null, state);


      var rc = new TextRunRenderer(p, this, texts, ParentGraphics);
      for (int i = 0; i < n; i++)
      {
        var e = a[i];
        if (e is SvgContentElement eC)
        {
          if (!string.IsNullOrEmpty(eC.Content))
            rc.Render();
        }
        else if (e is SvgTSpanElement eS)
        {
          if (eS.IsDisplayed())
            rc.RenderTSpan(eS);
        }
        else if (e is SvgAnchorElement eA)
        {
          if (eA.IsDisplayed())
            rc.RenderAnchor(eA);
        }
        else if (e is SvgTextPathElement eTP)
        {
          if (eTP.IsDisplayed())
          {
            if (!rc.RenderTextPath(eTP))
              break;
          }
        }
      }
      rc.Finish();
    }

    /// <summary>
    /// Mutable state shared by all the arrange calls made for one text element.
    /// </summary>
    private class TextFlowState
    {
      /// <summary>
      /// The output list. ArrangeText appends to it, and may later shorten an earlier entry, or set
      /// it to null, when a collapsed space turns out to be unneeded.
      /// </summary>
      internal readonly List<string> Pieces;
      /// <summary>
      /// The content string waiting to be normalized. It is held until the next content string or
      /// the final null call, so a line break at its end can look ahead.
      /// </summary>
      internal string PendingText;
      /// <summary>
      /// Counts following whitespace-only content strings that were absorbed by a line-break
      /// look-ahead. Each one later becomes a null entry.
      /// </summary>
      internal int PendingBreaks;
      /// <summary>
      /// The xml:space setting in force when PendingText was taken; PreserveSpace may have changed
      /// by the time that text is processed.
      /// </summary>
      internal bool LastPreserve;
      internal bool PreserveSpace;
      /// <summary>
      /// Index in Pieces of the entry that ends with a removable collapsed space, or -1. A value
      /// equal to Pieces.Count means the entry currently being built.
      /// </summary>
      internal int PendingSpaceIndex = -1;
      /// <summary>
      /// The last character emitted, as a code point, or -1 when none is known: at the start, after
      /// preserved text ending in a space, or at an unpaired surrogate. Collapsed spaces leave it
      /// unchanged.
      /// </summary>
      internal int LastChar = -1;

      internal TextFlowState(List<string> pieces, bool preserveSpace)
      {
        Pieces = pieces;
        this.PreserveSpace = preserveSpace;
      }
    }

    /// <summary>
    /// Handles a tspan or textPath child. Its own xml:space wins; otherwise the current setting
    /// continues. Content, nested tspans and anchors are followed, and other children add no text.
    /// </summary>
    private static void Arrange(SvgElement parent, TextFlowState state)
    {
      var children = parent.GetChildren() as SvgElementCollection;
      var n = children?.Count ?? 0;
      if (n == 0)
        return;

      var a = children.ToArray();
      var xmlSpace = parent.XmlSpace;
      var xmlSpacePreserveForChild = xmlSpace.HasValue ? xmlSpace.Value == SvgXmlSpace.Preserve : state.PreserveSpace;
      state.PreserveSpace = xmlSpacePreserveForChild;
      for (int i = 0; i < n; i++)
      {
        var e = a[i];
        if (e is SvgContentElement eC)
        {
          if (!string.IsNullOrEmpty(eC.Content))
            ArrangeText(eC, state);
        }
        else if (e is SvgTSpanElement)
        {
          if (e.IsDisplayed())
          {
            Arrange(e, state);
            state.PreserveSpace = xmlSpacePreserveForChild;
          }
        }
        else if (e is SvgAnchorElement)
        {
          if (e.IsDisplayed())
          {
            ArrangeAnchor(e, state);
            state.PreserveSpace = xmlSpacePreserveForChild;
          }
        }
      }
    }

    /// <summary>
    /// Like Arrange, except that inside an anchor only content and tspan children are followed.
    /// </summary>
    private static void ArrangeAnchor(SvgElement parent, TextFlowState state)
    {
      var children = parent.GetChildren() as SvgElementCollection;
      var n = children?.Count ?? 0;
      if (n == 0)
        return;

      var a = children.ToArray();
      var xmlSpace = parent.XmlSpace;
      var xmlSpacePreserveForChild = xmlSpace.HasValue ? xmlSpace.Value == SvgXmlSpace.Preserve : state.PreserveSpace;
      state.PreserveSpace = xmlSpacePreserveForChild;
      for (int i = 0; i < n; i++)
      {
        var e = a[i];
        if (e is SvgContentElement eC)
        {
          if (!string.IsNullOrEmpty(eC.Content))
            ArrangeText(eC, state);
        }
        else if (e is SvgTSpanElement)
        {
          if (e.IsDisplayed())
          {
            Arrange(e, state);
            state.PreserveSpace = xmlSpacePreserveForChild;
          }
        }
      }
    }

    /// <summary>
    /// The first call only stores the element's content as pending. Each later call normalizes the
    /// pending string, appends it to Pieces, and makes the element's content the new pending
    /// string. Passing null flushes without taking a new string.
    /// </summary>
    private static void ArrangeText(SvgContentElement element, TextFlowState state)
    {
      if (state.PendingText == null)
      {
        if (element != null)
        {
          state.PendingText = element.Content;
          state.LastPreserve = state.PreserveSpace;
        }
        return;
      }

      var text = state.PendingText;
      var texts = state.Pieces;
      int eC = texts.Count;
      int indexStart = 0;
      int len = text.Length;
      int lenM1 = len - 1;
      var sb = new StringBuilder(len);
      // Preserved text: each tab, LF or CR-LF pair becomes one space, and nothing is collapsed.
      // For example, a, CR, LF, b, tab becomes "a b ".
      if (state.LastPreserve)
      {
        for (int j = 0; j < len; j++)
        {
          char c = text[j];
          if (c == '\t' || c == '\n')
          {
            sb.Append(' ');
          }
          else if (c == '\r' && j < lenM1 && text[j + 1] == '\n')
          {
            sb.Append(' ');
            j++;
          }
          else
            sb.Append(c);
        }
        // Preserved text cancels any earlier collapsed space that was still waiting to be trimmed.
        state.PendingSpaceIndex = -1;
        text = sb.ToString();
        lenM1 = sb.Length - 1;
        // LastChar records the final character for the next string's line-break rule. A trailing
        // space or a lone high surrogate sets -1; a trailing low surrogate is joined with a
        // preceding high one when there is one.
        char c0 = text[lenM1];
        if (c0 == ' ' || ConditionEvaluator.IsHighSurrogate(c0))
          state.LastChar = -1;
        else if (!ConditionEvaluator.IsLowSurrogate(c0))
          state.LastChar = c0;
        else if (lenM1 == 0 || !ConditionEvaluator.IsHighSurrogate(text[lenM1 - 1]))
          state.LastChar = -1;
        else
          state.LastChar = ConditionEvaluator.ToCodePoint(text[lenM1 - 1], c0);
      }
      else
      {
        // In default mode a leading space is dropped when nothing is known yet or a collapsible
        // space is already pending. For example, "  a  b " with nothing before it becomes "a b ",
        // and the trailing space is recorded in PendingSpaceIndex.
        bool afterSpace = state.LastChar < 0 || state.PendingSpaceIndex >= 0;
        for (int j = 0; j < len; j++)
        {
          char c = text[j];
          if (c == ' ' || c == '\t')
          {
            if (!afterSpace)
            {
              sb.Append(' ');
              state.PendingSpaceIndex = eC;
              afterSpace = true;
            }
          }
          else if (c == '\n' || c == '\r' && j < lenM1 && text[j + 1] == '\n')
          {
            if (c == '\r')
              j++;
            if (state.LastChar >= 0)
            {
              var inSpace = true;
              var d = ConditionEvaluator.GetEastAsianWidth(state.LastChar);
              if (d == EastAsianWidth.Wide || d == EastAsianWidth.Fullwidth)
              {
                // Look past spaces and tabs to the next real character. If that character is
                // another newline, the decision is left to that newline.
                while (j < lenM1)
                {
                  c = text[j + 1];
                  if (c != ' ' && c != '\t')
                    break;
                  j++;
                }
                int c1;
                if (j < lenM1)
                {
                  c = text[j + 1];
                  if (c == '\n' || c == '\r' && j + 2 < len && text[j + 2] == '\n')
                    continue;
                  if (!ConditionEvaluator.IsHighSurrogate(c))
                    c1 = c;
                  else
                  {
                    if (j + 1 == lenM1 || !ConditionEvaluator.IsLowSurrogate(text[j + 2]))
                      continue;
                    c1 = ConditionEvaluator.ToCodePoint(c, text[j + 2]);
                  }
                }
                else
                {
                  // At the end of the string, the next character comes from the next content
                  // element. During the final flush there is none, so the newline is left out.
                  if (element == null)
                    continue;
                  var content = element.Content;
                  var len0 = content.Length;
                  var k = 0;
                  // Outside preserve mode, leading spaces and tabs of the next content are skipped
                  // and later cut via indexStart. If that content is all spaces, it counts as a
                  // pending break and this call returns without adding anything, so the same
                  // pending text is processed again next time.
                  if (!state.PreserveSpace)
                  {
                    for (; k < len0; k++)
                    {
                      c = content[k];
                      if (c != ' ' && c != '\t')
                        break;
                    }
                    if (k == len0)
                    {
                      state.PendingBreaks++;
                      return;
                    }
                    indexStart = k;
                  }
                  c = content[k];
                  // A newline or space at the head of the next content leaves this newline out.
                  if (c == '\n' || c == '\r' && k + 1 < len0 && content[k + 1] == '\n' || (c == ' ' || c == '\t'))
                    continue;
                  if (!ConditionEvaluator.IsHighSurrogate(c))
                    c1 = c;
                  else
                  {
                    if (k + 1 == len0 || !ConditionEvaluator.IsLowSurrogate(content[k + 1]))
                      continue;
                    c1 = ConditionEvaluator.ToCodePoint(c, content[k + 1]);
                  }
                }
                // Example: if the previous character is a CJK ideograph and so is the next, both
                // are wide, inSpace stays true and no space is inserted. If the next character is
                // a Latin letter instead, the newline becomes one space.
                d = ConditionEvaluator.GetEastAsianWidth(c1);
                if (d != EastAsianWidth.Wide && d != EastAsianWidth.Fullwidth)
                  inSpace = false;
              }
              else
                inSpace = false;
              if (!inSpace)
              {
                if (!afterSpace)
                {
                  sb.Append(' ');
                  state.PendingSpaceIndex = eC;
                  afterSpace = true;
                }
              }
              else if (state.PendingSpaceIndex >= 0)
              {
                // The pending space is either still in sb and is cut off, or is in an earlier
                // entry of Pieces. In that case the entry is shortened, or set to null if the
                // space was all it held.
                var j0 = state.PendingSpaceIndex;
                if (j0 == eC)
                  sb.Length -= 1;
                else
                {
                  var text0 = texts[j0];
                  var last = text0.Length - 1;
                  texts[j0] = last > 0 ? text0.Substring(0, last) : null;
                }
                state.PendingSpaceIndex = -1;
                afterSpace = false;
              }
            }
          }
          else
          {
            // Any other character updates LastChar (pairing a low surrogate with a preceding high
            // one), is copied, and ends any pending-space state.
            if (ConditionEvaluator.IsHighSurrogate(c))
              state.LastChar = -1;
            else if (!ConditionEvaluator.IsLowSurrogate(c))
              state.LastChar = c;
            else
              if (j == 0 || !ConditionEvaluator.IsHighSurrogate(text[j - 1]))
              state.LastChar = -1;
            else
              state.LastChar = ConditionEvaluator.ToCodePoint(text[j - 1], c);
            sb.Append(c);
            state.PendingSpaceIndex = -1;
            afterSpace = false;
          }
        }
        // A string reduced to nothing is stored as null, so it still keeps its slot in Pieces.
        text = sb.Length > 0 ? sb.ToString() : null;
      }
      texts.Add(text);

      // One null is added per absorbed whitespace-only content element, after the pending entry,
      // so list order follows the content elements.
      if (state.PendingBreaks > 0)
      {
        for (int i = 0; i < state.PendingBreaks; i++)
          texts.Add((string)null);
        state.PendingBreaks = 0;
      }

      if (element != null)
      {
        // The new pending text loses the leading whitespace that the look-ahead skipped.
        state.PendingText = indexStart != 0 ? element.Content.Substring(indexStart) : element.Content;
        state.LastPreserve = state.PreserveSpace;
      }
      else
      {
        // Final flush: the trailing collapsible space of the whole text is removed, leaving null
        // if that entry held only the space.
        var index = state.PendingSpaceIndex;
        if (index >= 0)
        {
          var text0 = texts[index];
          var j = text0.Length - 1;
          texts[index] = j > 0 ? text0.Substring(0, j) : null;
        }
      }
    }
  }
}
