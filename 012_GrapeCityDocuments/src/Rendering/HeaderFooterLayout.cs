/*
 * Wraps one header or footer for layout. The constructor records the source, the layout context
 * and whether it is a header, and converts the body's children into block items once, at
 * construction.
 */
using System.Collections.Generic;

using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

#nullable disable
namespace GrapeCity.Documents.Rendering
{
  internal class HeaderFooterLayout
  {
    private readonly HeaderFooter source;
    private readonly DocumentLayoutContext layout;
    private readonly List<BlockItem> children;
    private readonly bool isHeader;

    public HeaderFooter Source => this.source;

    public DocumentLayoutContext Layout => this.layout;

    public List<BlockItem> Children => this.children;

    public bool IsHeader => this.isHeader;

    internal HeaderFooterLayout(HeaderFooter headerFooter, DocumentLayoutContext section)
    {
      this.source = headerFooter;
      this.layout = section;
      this.isHeader = headerFooter.IsHeader;
      this.children = ModelConverter.GetContentBlocks(headerFooter.Body.Children, section);
    }
  }
}
