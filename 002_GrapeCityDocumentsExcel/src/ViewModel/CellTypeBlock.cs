/*
 * Lays out a cell's list of entries as a grid of items inside the cell's bounds, then places that
 * grid by the cell's alignment. BuildPage draws any background first, which can narrow the
 * rectangle available. BuildItems then makes one LayoutItem per entry, places them row by row or
 * column by column, and offsets the whole group. Gaps, padding, content size and the default style
 * are read from the options on first use and cached in fields.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
  using System.Collections.Generic;
  using GrapeCity.Documents.Excel.AutoIo.Styles;

  internal class CellTypeBlock : CellView
  {
    /// <summary>
    /// Extra inset that is subtracted only when the items align to the right or bottom edge, on top
    /// of the format margin.
    /// </summary>
    private const double EdgeMargin = 1.5;

    private CellStyle options;
    private CellTypeTextAlign? textAlign;
    private double? rowGap;
    private double? columnGap;
    private PaddingParser itemPadding;
    private CellFormat4 defaultStyle;
    /// <summary>
    /// A width and height of zero marks this as not yet computed; see ContentSize.
    /// </summary>
    private SizeD contentSize;

    public CellTypeBlock(CellStyle cellTypeIcon, PrintContext ef, PageSettings pageSetting)
      : base(ef, pageSetting)
    {
      this.contentSize = new SizeD(0, 0);
      // Skipped when the options are null, but most getters below dereference CellTypeOptions
      // without a null check.
      cellTypeIcon?.e();
      this.CellTypeOptions = cellTypeIcon;
    }

    public CellStyle CellTypeOptions
    {
      get => this.options;
      set => this.options = value;
    }

    public CellTypeTextAlign TextAlign
    {
      get
      {
        // Cached on the first read; when the options give no value, the enum value 0 is used.
        if (!this.textAlign.HasValue)
          this.textAlign = new CellTypeTextAlign?((CellTypeTextAlign)(this.CellTypeOptions.bg ?? 0));
        return this.textAlign.Value;
      }
    }

    private double RowGap
    {
      get
      {
        if (!this.rowGap.HasValue)
          this.rowGap = new double?(LayoutHelper.c(this.CellTypeOptions));
        return this.rowGap.Value;
      }
    }

    private double ColumnGap
    {
      get
      {
        if (!this.columnGap.HasValue)
          this.columnGap = new double?(LayoutHelper.d(this.CellTypeOptions));
        return this.columnGap.Value;
      }
    }

    /// <summary>
    /// Horizontal when the options give no direction.
    /// </summary>
    private CellTypeDirection Direction => !this.CellTypeOptions.az.HasValue
      ? CellTypeDirection.Horizontal
      : (CellTypeDirection)this.CellTypeOptions.az.Value;

    /// <summary>
    /// Null and empty text both become Parse(""), so Parse never receives null.
    /// </summary>
    internal ThemeColor2 PrefixText => string.IsNullOrEmpty(this.CellTypeOptions.y)
      ? ThemeColor2.Parse("")
      : ThemeColor2.Parse(this.CellTypeOptions.y);

    internal ThemeColor2 SuffixText => string.IsNullOrEmpty(this.CellTypeOptions.z)
      ? ThemeColor2.Parse("")
      : ThemeColor2.Parse(this.CellTypeOptions.z);

    private PaddingParser ItemPadding
    {
      get
      {
        // Null means not yet computed; the result depends on whether the options are format 13.
        if (this.itemPadding == null)
          this.itemPadding = LayoutHelper.f(this.CellTypeOptions, this.IsFormat13);
        return this.itemPadding;
      }
    }

    private IReadOnlyList<ValueEntry> GetItems()
    {
      // With no entries an empty list is returned, so CreateItems yields nothing and BuildItems
      // returns null.
      if (this.CellTypeOptions.bb != null)
        return this.CellTypeOptions.bb;
      IReadOnlyList<ValueEntry> readOnlyList = (IReadOnlyList<ValueEntry>)new List<ValueEntry>();
      return readOnlyList;
    }

    internal CellFormat4 DefaultStyle
    {
      get
      {
        // Uses a clone of the base view's i when it is set, otherwise the style the print context
        // returns for index 0; either result is cached.
        if (this.defaultStyle != null)
          return this.defaultStyle;
        if (base.i != null)
          this.defaultStyle = base.i.Clone();
        else
          this.defaultStyle = base.ef_.bs_.bi(0);
        return this.defaultStyle;
      }
    }

    internal SizeD ContentSize
    {
      get
      {
        // A computed size of exactly 0 by 0 looks the same as the not-computed marker, so it is
        // recomputed on every read.
        if (this.contentSize.Width != 0.0 || this.contentSize.Height != 0.0)
          return this.contentSize;
        SizeD fontSize = this.b(this.DefaultStyle.Font);
        this.contentSize = LayoutHelper.e(this.CellTypeOptions, fontSize, this.IsFormat13);
        return this.contentSize;
      }
    }

    /// <summary>
    /// The three format flags compare the options' bh string exactly and select the margins,
    /// padding and content size used below.
    /// </summary>
    public bool IsFormat13 => this.CellTypeOptions.bh == "13";

    public bool IsFormat12 => this.CellTypeOptions.bh == "12";

    public bool IsFormat11 => this.CellTypeOptions.bh == "11";

    protected override void BuildPage()
    {
      ClippedGroupShape container = new ClippedGroupShape();
      RectD within;
      HorizontalAlignment horizontalAlignment;
      VerticalAlignment verticalAlignment;
      // The background is prepared first because it can shrink the rectangle the items are laid
      // out in.
      this.PrepareBackground(container, out within, out horizontalAlignment, out verticalAlignment);
      ClippedGroupShape itemsViewModel = this.BuildItems(within, horizontalAlignment, verticalAlignment);
      // With no entries, only the background, if any, remains in the container.
      if (itemsViewModel != null)
        container.f.Add((RichTextNode)itemsViewModel);
      this.ModelContent = (RichTextNode)container;
    }

    private void PrepareBackground(
      ClippedGroupShape bgCellViewModel,
      out RectD within,
      out HorizontalAlignment hal,
      out VerticalAlignment val)
    {
      within = this.LocalBounds;
      ClippedGroupShape background = new ClippedGroupShape();
      // These defaults apply when the style has no alignment; General is turned into Left just
      // below.
      hal = HorizontalAlignment.General;
      val = VerticalAlignment.Bottom;
      int num = 0;
      if (this.DefaultStyle.Alignment != null)
      {
        hal = this.DefaultStyle.Alignment.nau;
        val = this.DefaultStyle.Alignment.nav;
        num = this.DefaultStyle.Alignment.naw;
      }
      if (hal == HorizontalAlignment.General)
        hal = HorizontalAlignment.Left;
      // The background clip is set to the full local bounds before any narrowing.
      background.g = (RectD?)within;
      // The background is added only when dv is non-null; otherwise within stays the full local
      // bounds.
      if (this.dv != null)
      {
        within = this.c(background, within, this);
        within = this.bk(within);
        bgCellViewModel.f.Add((RichTextNode)background);
      }
      // Only a positive third alignment value adjusts within any further, through aux.
      if (num <= 0)
        return;
      within = this.aux(
        within, this.b(this.DefaultStyle.Font),
        hal, val, 0.0, num, false);
    }

    private ClippedGroupShape BuildItems(RectD within, HorizontalAlignment hal, VerticalAlignment val)
    {
      List<LayoutItem> typeItemsView = this.CreateItems();
      if (typeItemsView.Count == 0)
        return (ClippedGroupShape)null;
      // Each item's h is collected as its width, and the first item's i is passed as the single
      // item height for the grid.
      List<double> widths = new List<double>();
      foreach (LayoutItem item in typeItemsView)
        widths.Add(item.h);
      double num1 = typeItemsView[0].i;
      GridLayout grid = LayoutHelper.b(this.CellTypeOptions, widths, num1, within.Width, new double?(within.Height), this.ColumnGap, this.RowGap);
      ClippedGroupShape group = new ClippedGroupShape();
      // Placement starts at (1, 1) and resets to 1 on each new row or column.
      double num2 = 1.0;
      double num3 = 1.0;
      if (this.Direction == CellTypeDirection.Horizontal)
      {
        for (int index = 0; index < typeItemsView.Count; ++index)
        {
          LayoutItem item = typeItemsView[index];
          // Items fill across the row, cycling through the widths in grid.a; after the last
          // column, x resets and y moves down by the item height plus the row gap. Example: with 3
          // widths, index 4 goes to column 1 of the second row.
          int index1 = index % grid.a.Count;
          double num4 = grid.a[index1];
          item.o = new RectD(num2, num3, num4, item.i);
          group.f.Add((RichTextNode)item.a());
          num2 += num4 + this.ColumnGap;
          if (index1 == grid.a.Count - 1)
          {
            num2 = 1.0;
            num3 += item.i + this.RowGap;
          }
        }
      }
      else
      {
        for (int index = 0; index < typeItemsView.Count; ++index)
        {
          LayoutItem item = typeItemsView[index];
          // Items fill down the column, grid.b per column, so index / grid.b picks the column
          // width. After every grid.b-th item, y resets and x moves right. Example: with grid.b =
          // 2, index 3 is the second item in column 1.
          int index1 = index / grid.b;
          item.o = new RectD(num2, num3, grid.a[index1], item.i);
          group.f.Add((RichTextNode)item.a());
          num3 += item.i + this.RowGap;
          if (index % grid.b == grid.b - 1)
          {
            num2 += grid.a[index1] + this.ColumnGap;
            num3 = 1.0;
          }
        }
      }
      // grid.c and grid.d serve as the block's total width and height for alignment; the clip
      // rectangle is within shifted back by the same offset.
      this.GetItemsOffset(out var out1, out var out2, grid.c, grid.d, within, hal, val);
      group.avg(out1, out2);
      group.g = (RectD?)new RectD(within.X - out1, within.Y - out2, within.Width, within.Height);
      return group;
    }

    private List<LayoutItem> CreateItems()
    {
      List<LayoutItem> itemList = new List<LayoutItem>();
      foreach (ValueEntry entry in this.GetItems())
      {
        LayoutItem item = new LayoutItem();
        // The text is the entry's g.b, measured by bt in the default font; a null entry or g
        // passes null.
        item.m = base.m.bt(entry?.g?.b, this.DefaultStyle.Font, (double?)null, false, 0.0);
        // All items share one cached content size and padding.
        item.l = this.ContentSize;
        item.j = this.ItemPadding;
        item.n = entry?.g?.b;
        item.q = entry;
        item.p = this;
        LayoutItem newItem = item;
        itemList.Add(newItem);
      }
      return itemList;
    }

    private void GetItemsOffset(
      out double left,
      out double top,
      double width,
      double height,
      RectD within,
      HorizontalAlignment hal,
      VerticalAlignment val)
    {
      double num1 = this.GetVerticalMargin();
      double num2 = this.GetHorizontalMargin();
      // Left and Right add the format margin on that side, and Right also subtracts EdgeMargin;
      // any other value centres the block. Example: X=0, Width=100, block 40, format 13: Right
      // gives 100-40-1-1.5 = 57.5.
      if (hal == HorizontalAlignment.Left)
        left = within.X + num2;
      else if (hal == HorizontalAlignment.Right)
        left = within.X + within.Width - width - num2 - EdgeMargin;
      else
        left = within.X + (within.Width - width) / 2.0;
      if (val == VerticalAlignment.Top)
        top = within.Y + num1;
      else if (val == VerticalAlignment.Bottom)
        top = within.Y + within.Height - height - num1 - EdgeMargin;
      else
        top = within.Y + (within.Height - height) / 2.0;
      // The check is on the absolute top, not relative to within, and left gets no such clamp.
      if (top < 0.0)
        top = within.Y;
    }

    private double GetHorizontalMargin()
    {
      // Format 12 gives 0.3, format 11 gives 0.15, format 13 gives 1, and any other format gives
      // 0.
      if (this.IsFormat12)
        return 0.3;
      return this.IsFormat11 ? 0.15 : (this.IsFormat13 ? 1.0 : 0.0);
    }

    /// <summary>
    /// For formats 12 and 11 the margin is 15% or 10% of a measured space's height in the default
    /// font, so it grows with the font size.
    /// </summary>
    private double GetVerticalMargin() => this.IsFormat12
      ? base.m.bt(" ", this.DefaultStyle.Font, (double?)null, false, 0.0).Height * 0.15
      : (this.IsFormat11
        ? base.m.bt(" ", this.DefaultStyle.Font, (double?)null, false, 0.0).Height * 0.1
        : (this.IsFormat13 ? 1.0 : 0.0));
  }
}
