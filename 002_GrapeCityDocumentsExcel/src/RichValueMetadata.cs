/*
 * Gathers the metadata written for dynamic array and rich values: format types in Parts, content
 * parts in Entries, and index pairs in Links and PendingLinks that point back at Parts by count.
 * Each Add method adds its type and its content part at most once, keyed on the content part's
 * class.
 */
using System.Collections.Generic;

#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class RichValueMetadata
  {
    public List<MetadataType> Parts = new List<MetadataType>();
    public List<ContentPart> Entries = new List<ContentPart>();
    public List<RangeBounds> Links = new List<RangeBounds>();
    public List<RangeBounds> PendingLinks = new List<RangeBounds>();
    public List<object> Extras = new List<object>();
    public StyleGroup Styles;
    public ElementGroup Groups;
    public ExtensionList Format;

    /// <summary>The metadata parts under the letter the loader reads them by (Entries).</summary>
    public List<ContentPart> d => this.Entries;

    /// <summary>The cell references still to be resolved (PendingLinks), as the loader reads them.</summary>
    public List<RangeBounds> f => this.PendingLinks;

    /// <summary>The resolved values of those references, in their order (Extras), as the loader sets them.</summary>
    public List<object> g
    {
      get => this.Extras;
      set => this.Extras = value;
    }

    /// <summary>
    /// Returns early if Entries already holds a DynamicArrayMetadata, so repeat calls add nothing.
    /// Otherwise it adds an XLDAPR type, a part holding one FlagPair2 (true, false), and a link
    /// whose FirstIndex is Parts.Count after the add, which is 1 when Parts was empty.
    /// </summary>
    public void AddDynamicArrayPart()
    {
      foreach (ContentPart part in this.Entries)
      {
        if (part is DynamicArrayMetadata)
          return;
      }
      this.Parts.Add(new MetadataType()
      {
        FormatCode = "XLDAPR",
        FontId = 120000,
        IsBold = true,
        IsItalic = true,
        IsUnderline = true,
        IsStrikethrough = true,
        IsWrapped = true,
        IsShrunk = true,
        IsLocked = true,
        IsHiddenFormula = true,
        HasBorder = true,
        HasFill = true,
        HasAlignment = true
      });
      DynamicArrayMetadata metadata = new DynamicArrayMetadata();
      metadata.Entries.Add(new FlagPair2()
      {
        First = true,
        Second = false
      });
      this.Entries.Add(metadata);
      this.Links.Add(new RangeBounds()
      {
        FirstIndex = this.Parts.Count,
        LastIndex = 0
      });
    }

    /// <summary>
    /// Follows the same once-only pattern for RichValueMetadata2, with an XLRICHVALUE type, one
    /// IndexEntry per value of a, and one PendingLinks pair per value of (new Parts.Count,
    /// position). Example: a = [7, 9] with one type already present gives (2, 0) and (2, 1).
    /// </summary>
    public void AddRichValuePart(IList<int> a)
    {
      foreach (ContentPart part in this.Entries)
      {
        if (part is RichValueMetadata2)
          return;
      }
      this.Parts.Add(new MetadataType()
      {
        FormatCode = "XLRICHVALUE",
        FontId = 120000,
        IsBold = true,
        IsItalic = true,
        IsUnderline = true,
        IsStrikethrough = true,
        IsWrapped = true,
        IsShrunk = true,
        IsLocked = true,
        IsHiddenFormula = true,
        HasBorder = true,
        HasFill = true
      });
      RichValueMetadata2 metadata = new RichValueMetadata2();
      foreach (int value in a)
        metadata.Entries.Add(new IndexEntry() { Value = value });
      this.Entries.Add(metadata);
      int count = this.Parts.Count;
      for (int index = 0; index < a.Count; ++index)
        this.PendingLinks.Add(new RangeBounds() { FirstIndex = count, LastIndex = index });
    }
  }
}
