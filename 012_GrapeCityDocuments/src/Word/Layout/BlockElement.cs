/*
 * Serves as the base for layout elements that form blocks. It keeps two page-break flags that the
 * layout sets, and IsPlain reports whether neither flag is set.
 */
namespace GrapeCity.Documents.Word.Layout
{
  public abstract class BlockElement : LayoutElement
  {
    private bool _IsLastBlockOnThePage;

    private bool _IsLastBlockOnSection;

    internal BlockElement()
    {
    }

    /// <summary>
    /// True only when both flags are false. Setting either StartsNewPage or EndsNewPage makes it
    /// false.
    /// </summary>
    internal bool IsPlain => !this._IsLastBlockOnThePage && !this._IsLastBlockOnSection;

    internal bool StartsNewPage
    {
      get
      {
        return this._IsLastBlockOnThePage;
      }
      set
      {
        this._IsLastBlockOnThePage = value;
      }
    }

    internal bool EndsNewPage
    {
      get
      {
        return this._IsLastBlockOnSection;
      }
      set
      {
        this._IsLastBlockOnSection = value;
      }
    }
  }
}
