/*
 * Pairs a layout block with one TextToken for each of its lines, plus a Lines list that is filled
 * elsewhere and later sorted by BuildPageContext. Clone copies the group deeply through a shared
 * context, so objects referenced from several places stay shared in the copy.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Fonts
{
  internal class TextLineGroup
  {
    public PageLayout2 Source;
    public readonly List<TextToken> Fragments = new List<TextToken>();
    public readonly List<TextLine> Lines = new List<TextLine>();

    /// <summary>
    /// Used only by Clone, which copies Fragments from the original instead of rebuilding them from
    /// Source.
    /// </summary>
    private TextLineGroup()
    {
    }

    public TextLineGroup(PageLayout2 source)
    {
      this.Source = source;
      foreach (TextLine2 line in source.Lines)
        this.Fragments.Add(new TextToken(line));
    }

    /// <summary>
    /// The clone is registered before its tokens and lines are cloned. Any reference back to this
    /// group during that copying therefore resolves to the same clone instead of recursing.
    /// </summary>
    public TextLineGroup Clone(LineBuilder.CloneContext context)
    {
      TextLineGroup clone;
      if (context.TryGet<TextLineGroup>(this, out clone))
        return clone;
      clone = new TextLineGroup();
      clone.Source = this.Source;
      context.Add(this, clone);
      foreach (TextToken fragment in this.Fragments)
        clone.Fragments.Add(fragment.Clone(context));
      foreach (TextLine line in this.Lines)
        clone.Lines.Add(line.Clone(context));
      return clone;
    }
  }
}
