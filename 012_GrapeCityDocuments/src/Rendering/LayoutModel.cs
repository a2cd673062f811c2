using System.Collections.Generic;

namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// A block of a section, header, footer, text frame or cell as built from the document: a
  /// paragraph (<see cref="ParagraphBox"/>) or a table (<see cref="TableModel"/>).
  /// </summary>
  internal abstract class BlockItem
  {
  }

  /// <summary>
  /// A block that can stand in a table cell: a paragraph or a nested table.
  /// </summary>
  internal interface ILayoutItem
  {
  }

  /// <summary>
  /// A piece of a run that is laid out inline: text of one script and font, a break, a field
  /// mark or an anchored shape.
  /// </summary>
  internal abstract class InlineItem
  {
  }

  /// <summary>
  /// A child of a paragraph in layout order: a run or a field mark.
  /// </summary>
  internal interface ParagraphElement
  {
  }

  /// <summary>
  /// The kinds of flowed layout items. A page break is the default kind: a trailing item of that
  /// kind at the end of the document is dropped, as it would only push a blank page.
  /// </summary>
  internal enum LayoutItemKind
  {
    /// <summary>A page or section break.</summary>
    PageBreak,
    /// <summary>A column break.</summary>
    ColumnBreak,
    /// <summary>A paragraph.</summary>
    Text2,
    /// <summary>A table laid out as a whole fragment.</summary>
    TableFragment,
    /// <summary>A table row split across columns or pages.</summary>
    Table2,
    Table = TableFragment,
    TableBlock = TableFragment,
    SectionBreak = PageBreak,
  }

  /// <summary>
  /// How a floating table is aligned on an axis: at the near or far edge, centred, or at the
  /// inside or outside edge, which depend on whether the page is odd or even.
  /// </summary>
  internal enum FragmentAlignment
  {
    Near,
    Far,
    Center,
    Start,
    End,
  }

  /// <summary>
  /// What the position of a floating table is measured from: the column (or text), the margin,
  /// or the page.
  /// </summary>
  internal enum AnchorReference
  {
    Column,
    Cell2,
    Page2,
  }

  /// <summary>
  /// The horizontal alignment of a table within its column.
  /// </summary>
  internal enum ColumnWidthMode
  {
    Left,
    Center,
    Right,
  }

  /// <summary>
  /// A hyperlink met while building a paragraph. It collects the bounds of the glyphs it covers
  /// on every page, which become link annotations: to <see cref="Address"/> for an external
  /// link, or to the bookmark named by the anchor for an internal one.
  /// </summary>
  internal class HyperlinkInfo
  {
    /// <summary>The address (URI) of the link; null or empty for a link inside the document.</summary>
    internal string address;
    /// <summary>The name of the bookmark the link goes to.</summary>
    internal string bookmark;
    /// <summary>The screen tip.</summary>
    internal string toolTip;
    private List<ShapeBounds> boundsList;

    internal string Address => this.address;

    internal string ToolTip => this.toolTip;

    /// <summary>The external target, or null when the link goes to a bookmark.</summary>
    internal string TargetUri => string.IsNullOrEmpty(this.address) ? null : this.address;

    internal string BookmarkName => this.bookmark;

    /// <summary>The glyph bounds covered by the link, null while it covers none.</summary>
    internal List<ShapeBounds> BoundsList => this.boundsList;

    internal void AddBounds(ShapeBounds bounds)
    {
      if (this.boundsList == null)
        this.boundsList = new List<ShapeBounds>();
      this.boundsList.Add(bounds);
    }
  }
}
