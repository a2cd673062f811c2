/*
 * Tracks where page layout is writing now and where it will write next. ColumnCursor keeps a
 * current position (page, section, column index) and a spare position for the next column. The
 * spare is on the same page when the section has several columns, or on a newly created page when
 * it has one. Each move copies the spare into the current position and then refills the spare,
 * creating or revoking pages through the owning PageSequencer and updating its SavedPageNumber and
 * NestingLevel. The other classes hold items and geometry: a base item, paragraph and table items,
 * per-column settings and a bounds rectangle.
 */
namespace GrapeCity.Documents.Fields
{
	using GrapeCity.Documents.Layout;
	using GrapeCity.Documents.Text;
	using GrapeCity.Documents.Word;
	using GrapeCity.Documents.Word.Layout;
	using System.Collections.Generic;

	/// <summary>
	/// Cursor over pages and columns for one PageSequencer. The current position and the spare
	/// position always move together: the spare is the column the next AdvanceColumn will land on.
	/// </summary>
	internal class ColumnCursor
	{
		/// <summary>
		/// Sequencer that creates and revokes pages and receives the page number and nesting level
		/// after each move.
		/// </summary>
		internal readonly PageSequencer Owner;
		internal readonly VerticalAlignment Alignment;
		/// <summary>
		/// Chosen once in the constructor from the section's orientation; rotation takes precedence
		/// over vertical text.
		/// </summary>
		internal readonly ObjectPlacement Direction;
		internal readonly bool IsVertical;
		internal readonly bool IsReversed;
		/// <summary>
		/// Pending rectangle and fragment for the current column; every column or page move sets
		/// both back to null.
		/// </summary>
		internal LayoutRect PendingRect;
		internal TextFragment PendingFragment;
		internal LineNumberLayout PageStyle;
		internal int Ordinal;
		/// <summary>
		/// Starts true and is cleared by InitializeSections; AdvanceColumn checks it before
		/// restarting on a new page.
		/// </summary>
		internal bool IsFirstPage;
		private PageLayoutContext currentPage;
		/// <summary>
		/// Page holding the next column. SpareColumnIndex 0 means this is a separate page that is
		/// not yet current, while a nonzero index means it is the same page as currentPage.
		/// </summary>
		private PageLayoutContext sparePage;
		private PageSection currentSection;
		private PageSection spareSection;
		private int currentColumnCount;
		private int spareColumnCount;
		private int columnIndex;
		private int spareColumnIndex;
		private bool isBreakPending;
		private bool isColumnBreak;

		/// <summary>
		/// When checkLeadingBreak is set, this inspects the section's first child. If that child is
		/// a paragraph with PageBreakBefore, or its first run begins with a page BreakRun, newPage
		/// is cleared before the first page is started. Nested type checks make any other first
		/// item leave newPage true.
		/// </summary>
		internal ColumnCursor(PageSequencer sequencer, bool checkLeadingBreak)
		{
			this.Owner = sequencer;
			SectionLayout section = sequencer.CurrentSection;
			this.IsVertical = section.IsVerticalText;
			this.IsReversed = section.IsRotated;
			this.Alignment = section.VerticalAlignment;
			this.IsFirstPage = true;
			this.PageStyle = section.LineNumbering;
			if (section.IsRotated)
			{
				this.Direction = ObjectPlacement.Stacked;
			}
			else if (section.IsVerticalText)
			{
				this.Direction = ObjectPlacement.Centered;
			}
			else
			{
				this.Direction = ObjectPlacement.LeftAligned;
			}
			bool newPage = true;
			if (checkLeadingBreak)
			{
				List<LayoutItem> children = section.Children;
				if (children.Count > 0)
				{
					ParagraphLayout paragraph = children[0] as ParagraphLayout;
					if (paragraph != null)
					{
						if (paragraph.Format.PageBreakBefore)
						{
							newPage = false;
						}
						else
						{
							List<ContentLayout> items = paragraph.Items;
							if (items.Count > 0)
							{
								RunLayout run = items[0] as RunLayout;
								if (run != null)
								{
									List<RunPart> parts = run.Children;
									if (parts.Count > 0)
									{
										BreakRun breakRun = parts[0] as BreakRun;
										if (breakRun != null && breakRun.Kind == BreakKind.Page)
										{
											newPage = false;
										}
									}
								}
							}
						}
					}
				}
			}
			// Passes the flag to CreatePage, so it reflects whether the section's content already
			// opens with a page break.
			this.StartPage(newPage);
		}
		internal LayoutContext Options
		{
			get
			{
				return this.Owner.Source;
			}
		}
		internal PageColumn CurrentColumn
		{
			get
			{
				// Valid only while ColumnIndex is below the current section's column count; every
				// method that sets the index keeps it in that range.
				return this.CurrentSection.Columns[this.ColumnIndex];
			}
		}
		internal PageColumn SpareColumn
		{
			get
			{
				return this.SpareSection.Columns[this.SpareColumnIndex];
			}
		}
		internal PageLayoutContext CurrentPage
		{
			get
			{
				return this.currentPage;
			}
			set
			{
				this.currentPage = value;
			}
		}
		internal PageLayoutContext SparePage
		{
			get
			{
				return this.sparePage;
			}
			set
			{
				this.sparePage = value;
			}
		}
		internal PageSection CurrentSection
		{
			get
			{
				return this.currentSection;
			}
			set
			{
				this.currentSection = value;
			}
		}
		internal PageSection SpareSection
		{
			get
			{
				return this.spareSection;
			}
			set
			{
				this.spareSection = value;
			}
		}
		internal int CurrentColumnCount
		{
			get
			{
				return this.currentColumnCount;
			}
			set
			{
				this.currentColumnCount = value;
			}
		}
		internal int SpareColumnCount
		{
			get
			{
				return this.spareColumnCount;
			}
			set
			{
				this.spareColumnCount = value;
			}
		}
		internal int ColumnIndex
		{
			get
			{
				return this.columnIndex;
			}
			set
			{
				this.columnIndex = value;
			}
		}
		internal int SpareColumnIndex
		{
			get
			{
				return this.spareColumnIndex;
			}
			set
			{
				this.spareColumnIndex = value;
			}
		}
		internal bool IsBreakPending
		{
			get
			{
				return this.isBreakPending;
			}
			set
			{
				this.isBreakPending = value;
			}
		}
		internal bool IsColumnBreak
		{
			get
			{
				return this.isColumnBreak;
			}
			set
			{
				this.isColumnBreak = value;
			}
		}
		/// <summary>
		/// Drops the spare page only when it is a separate page (index 0) and points the spare at
		/// the current page. The spare index stays 0, so a later AdvanceColumn lands on column 0 of
		/// the current page.
		/// </summary>
		internal void DiscardSpare()
		{
			if (this.SpareColumnIndex == 0)
			{
				this.Owner.RevokePage(this.SparePage);
				this.SparePage = this.CurrentPage;
				this.SpareSection = this.CurrentSection;
				this.SpareColumnCount = this.CurrentColumnCount;
			}
		}
		/// <summary>
		/// True only when there is no pending rectangle, the current page holds a single section,
		/// and every column before ColumnIndex has no blocks. With ColumnIndex 0 the loop does not
		/// run, so the result rests only on the first two checks. The page must have at least one
		/// section.
		/// </summary>
		internal bool HasOnlyEmptyPrecedingColumns()
		{
			if (this.PendingRect != null)
			{
				return false;
			}
			List<PageSection> sections = this.CurrentPage.LayoutPage.Sections;
			if (sections.Count > 1)
			{
				return false;
			}
			List<PageColumn> columns = sections[0].Columns;
			for (int i = 0; i < this.ColumnIndex; i++)
			{
				if (columns[i].Blocks.Count > 0)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Compares the last section's rectangle with the page margin rectangle, allowing a 0.1
		/// tolerance. For horizontal text it uses the bottom edges: a margin P2Y of 720 and a
		/// section P2Y of 700 leave 20, so the result is true. Vertical text compares left edges,
		/// and reversed vertical text compares the margin bottom with the section top.
		/// </summary>
		internal bool HasRemainingSpace()
		{
			Page page = this.CurrentPage.LayoutPage;
			LayoutRect sectionRect = page.Sections[page.Sections.Count - 1].Rect;
			LayoutRect marginRect = page.MarginRect;
			if (!this.IsVertical)
			{
				return marginRect.P2Y - sectionRect.P2Y > 0.1f;
			}
			if (!this.IsReversed)
			{
				return sectionRect.P0X - marginRect.P0X > 0.1f;
			}
			return marginRect.P2Y - sectionRect.P0Y > 0.1f;
		}
		/// <summary>
		/// Starts the sequencer's next section as a continuous section on the current page instead
		/// of on a new page. It then points the cursor at the page's last section, which is the one
		/// just added, and rebuilds the spare the same way StartPage does.
		/// </summary>
		internal void InitializeSections()
		{
			// The sequencer must advance first, so that CurrentSection below returns the new
			// section's line numbering.
			this.Owner.AdvanceSection();
			this.Owner.AddContinuousSection(this.CurrentPage);
			this.IsFirstPage = false;
			this.PageStyle = this.Owner.CurrentSection.LineNumbering;
			PageLayoutContext page = this.CurrentPage;
			this.Owner.NestingLevel = page.Sequence;
			PageSection section = page.LayoutPage.Sections[page.LayoutPage.Sections.Count - 1];
			this.CurrentSection = section;
			int columnCount = section.Columns.Count;
			this.CurrentColumnCount = columnCount;
			this.ColumnIndex = 0;
			this.PendingRect = null;
			this.PendingFragment = null;
			// A single-column section has no second column on this page, so the spare becomes
			// column 0 of a freshly created page.
			if (columnCount == 1)
			{
				page = this.Owner.CreatePage(false);
				this.SparePage = page;
				section = page.LayoutPage.Sections[0];
				this.SpareSection = section;
				this.SpareColumnCount = section.Columns.Count;
				this.SpareColumnIndex = 0;
				return;
			}
			this.SparePage = page;
			this.SpareSection = section;
			this.SpareColumnCount = columnCount;
			this.SpareColumnIndex = 1;
		}
		/// <summary>
		/// Moves the current position onto the spare and advances the spare by one column. On the
		/// last column with createPage set, a new page is created for the spare. Without createPage
		/// the spare index wraps to 0 but the spare page and section are left unchanged.
		/// </summary>
		internal void AdvanceColumn(bool createPage)
		{
			// Outside the first page, leaving the last column (for example ColumnIndex 1 with 2
			// columns) discards the spare and restarts on a fresh page through StartPage(true). It
			// also sets IsFirstPage back to true.
			if (!this.IsFirstPage && createPage && this.ColumnIndex + 1 == this.CurrentColumnCount)
			{
				this.Owner.RevokePage(this.SparePage);
				this.IsFirstPage = true;
				this.StartPage(true);
				return;
			}
			PageLayoutContext page = this.SparePage;
			this.CurrentPage = page;
			this.Owner.SavedPageNumber = page.PageNumber;
			this.Owner.NestingLevel = page.Sequence;
			this.CurrentSection = this.SpareSection;
			this.CurrentColumnCount = this.SpareColumnCount;
			this.ColumnIndex = this.SpareColumnIndex;
			this.PendingRect = null;
			this.PendingFragment = null;
			this.SpareColumnIndex++;
			if (this.SpareColumnIndex == this.SpareColumnCount)
			{
				if (createPage)
				{
					page = this.Owner.CreatePage(false);
					this.SparePage = page;
					PageSection section = page.LayoutPage.Sections[0];
					this.SpareSection = section;
					this.SpareColumnCount = section.Columns.Count;
				}
				this.SpareColumnIndex = 0;
			}
		}
		/// <summary>
		/// A nonzero spare index means the spare is still on the current page, so a new page is
		/// started directly. Otherwise the spare is already a new page at column 0 and becomes
		/// current.
		/// </summary>
		internal void AdvancePage()
		{
			if (this.SpareColumnIndex != 0)
			{
				this.StartPage(false);
				return;
			}
			PageLayoutContext page = this.SparePage;
			this.CurrentPage = page;
			this.Owner.SavedPageNumber = page.PageNumber;
			this.Owner.NestingLevel = page.Sequence;
			this.CurrentSection = this.SpareSection;
			this.CurrentColumnCount = this.SpareColumnCount;
			this.ColumnIndex = 0;
			this.PendingRect = null;
			this.PendingFragment = null;
			// On a multi-column page the next column is column 1 of this same page; only a
			// single-column page needs another new page as its spare.
			if (this.SpareColumnCount > 1)
			{
				this.SpareColumnIndex = 1;
				return;
			}
			page = this.Owner.CreatePage(false);
			this.SparePage = page;
			PageSection section = page.LayoutPage.Sections[0];
			this.SpareSection = section;
			this.SpareColumnCount = section.Columns.Count;
		}
		/// <summary>
		/// Returns to column 0 of the current page. For multi-column sections the spare is reset to
		/// column 1 of this page, and a separate spare page is revoked first. For one column the
		/// spare is left as it is.
		/// </summary>
		internal void ResetToFirstColumn()
		{
			if (this.CurrentColumnCount > 1)
			{
				if (this.SpareColumnIndex != 0)
				{
					this.SpareColumnIndex = 1;
				}
				else
				{
					this.Owner.RevokePage(this.SparePage);
					this.SparePage = this.CurrentPage;
					this.SpareSection = this.CurrentSection;
					this.SpareColumnCount = this.CurrentColumnCount;
					this.SpareColumnIndex = 1;
				}
			}
			this.PendingRect = null;
			this.PendingFragment = null;
			this.ColumnIndex = 0;
		}
		/// <summary>
		/// Creates the page that becomes current, always using its first section, and sets up the
		/// spare for the next column. The first call is made by the constructor.
		/// </summary>
		private void StartPage(bool newPage)
		{
			PageLayoutContext page = this.Owner.CreatePage(newPage);
			this.CurrentPage = page;
			this.Owner.SavedPageNumber = page.PageNumber;
			this.Owner.NestingLevel = page.Sequence;
			PageSection section = page.LayoutPage.Sections[0];
			this.CurrentSection = section;
			int columnCount = section.Columns.Count;
			this.CurrentColumnCount = columnCount;
			this.ColumnIndex = 0;
			this.PendingRect = null;
			this.PendingFragment = null;
			if (columnCount == 1)
			{
				page = this.Owner.CreatePage(false);
				this.SparePage = page;
				section = page.LayoutPage.Sections[0];
				this.SpareSection = section;
				this.SpareColumnCount = section.Columns.Count;
				this.SpareColumnIndex = 0;
				return;
			}
			this.SparePage = page;
			this.SpareSection = section;
			this.SpareColumnCount = columnCount;
			this.SpareColumnIndex = 1;
		}
	}

	/// <summary>
	/// Per-column layout settings for one BlockContext and PageColumn; the page is taken from the
	/// column when constructed.
	/// </summary>
	internal class ColumnLayout2
	{
		private readonly BlockContext context;
		private readonly PageColumn column;
		private readonly Page page;
		private readonly bool isVerticalFlow;
		internal LayoutRect PendingRect;
		internal TextFragment PendingFragment;
		internal ParagraphItem Item;
		internal float BaseX;
		internal float BaseY;
		internal float MaxWidth;
		internal float MaxHeight;
		internal float Indent;
		internal bool IsFirst;
		internal bool IsLast;

		internal ColumnLayout2(BlockContext context, PageColumn column)
		{
			this.context = context;
			ObjectPlacement placement = context.Placement;
			// Only three placements count as vertical flow; Stacked, Centered and any other value
			// give false.
			this.isVerticalFlow = placement == ObjectPlacement.LeftAligned || placement == ObjectPlacement.Inverted || placement == ObjectPlacement.Flipped;
			this.column = column;
			this.page = column.Page;
		}
		internal BlockContext Context
		{
			get
			{
				return this.context;
			}
		}
		internal LayoutContext Options
		{
			get
			{
				return this.context.Options;
			}
		}
		internal List<LayoutItem> Blocks
		{
			get
			{
				return this.context.Blocks;
			}
		}
		internal PageColumn Column
		{
			get
			{
				return this.column;
			}
		}
		internal Page Page
		{
			get
			{
				return this.page;
			}
		}
		internal bool IsVerticalFlow
		{
			get
			{
				return this.isVerticalFlow;
			}
		}
	}

	/// <summary>
	/// Common base for layout items: a fixed kind plus keep-with-next and continuation flags that
	/// callers may change later.
	/// </summary>
	internal class LayoutItem2
	{
		private readonly ItemKind kind;
		internal bool KeepWithNext;
		internal bool IsContinuation;

		internal LayoutItem2(ItemKind kind, bool keepWithNext, bool isContinuation)
		{
			this.kind = kind;
			this.KeepWithNext = keepWithNext;
			this.IsContinuation = isContinuation;
		}
		internal ItemKind Kind
		{
			get
			{
				return this.kind;
			}
		}
	}

	internal class ParagraphItem : LayoutItem2
	{
		private readonly TextLayout layout;
		private readonly ParagraphLayout paragraph;
		private readonly ParagraphFormat format;
		private readonly BorderSet spacing;
		private readonly Shading shading;
		private Page ownerPage;
		private List<TextLayout> pendingLayouts;
		private List<AnchoredObject> anchoredItems;
		private float contentHeight;
		private float positionX;
		private float positionY;
		private readonly bool isCarriedOver;
		private bool isFirstLine;
		private bool isLastLine;
		private bool isSplit;
		/// <summary>
		/// Copies the paragraph's formatting. The three flags are read from the paragraph's
		/// NoLineNumber, SameSectionAsNext, SameShadingAsNext and SameFormatAsNext as written here.
		/// KeepWithNext comes from the paragraph format.
		/// </summary>
		internal ParagraphItem(TextLayout layout, ParagraphLayout paragraph, bool isContinuation = false) : base(ItemKind.Paragraph, paragraph.Format.KeepWithNext, isContinuation)
		{
			this.layout = layout;
			this.paragraph = paragraph;
			this.format = paragraph.Format;
			this.spacing = paragraph.Borders;
			this.shading = paragraph.Shading;
			this.isCarriedOver = paragraph.NoLineNumber;
			this.isFirstLine = paragraph.SameSectionAsNext;
			this.isLastLine = paragraph.SameShadingAsNext;
			this.isSplit = paragraph.SameFormatAsNext;
		}
		/// <summary>
		/// Makes a new item for another text layout of the same paragraph, copying the source's
		/// format and flags. The continuation flag is always false here, and positions, pending
		/// layouts and anchored objects start empty.
		/// </summary>
		internal ParagraphItem(TextLayout layout, ParagraphItem source) : base(ItemKind.Paragraph, source.KeepWithNext, false)
		{
			this.layout = layout;
			this.paragraph = source.Paragraph;
			this.format = source.Format;
			this.spacing = source.Spacing;
			this.shading = source.Shading;
			this.isCarriedOver = source.IsCarriedOver;
			this.isFirstLine = source.IsFirstLine;
			this.isLastLine = source.IsLastLine;
			this.isSplit = source.IsSplit;
		}
		/// <summary>
		/// Builds an item with no ParagraphLayout, so Paragraph stays null; borders and shading use
		/// their defaults.
		/// </summary>
		internal ParagraphItem(TextLayout layout, ParagraphFormat format, bool keepWithNext, bool isCarriedOver) : base(ItemKind.Paragraph, keepWithNext, false)
		{
			this.layout = layout;
			this.format = format;
			this.isCarriedOver = isCarriedOver;
			this.spacing = BorderSet.Default;
			this.shading = Shading.Default;
		}
		internal TextLayout Layout
		{
			get
			{
				return this.layout;
			}
		}
		internal ParagraphLayout Paragraph
		{
			get
			{
				return this.paragraph;
			}
		}
		internal ParagraphFormat Format
		{
			get
			{
				return this.format;
			}
		}
		internal BorderSet Spacing
		{
			get
			{
				return this.spacing;
			}
		}
		internal float SpacingTop
		{
			get
			{
				return this.spacing.CenterWidth;
			}
		}
		internal float SpacingBottom
		{
			get
			{
				return this.spacing.BottomWidth;
			}
		}
		internal float SpacingLeft
		{
			get
			{
				return this.spacing.RightWidth;
			}
		}
		internal Page OwnerPage
		{
			get
			{
				return this.ownerPage;
			}
			set
			{
				this.ownerPage = value;
			}
		}
		internal float PositionX
		{
			get
			{
				return this.positionX;
			}
			set
			{
				this.positionX = value;
			}
		}
		internal float PositionY
		{
			get
			{
				return this.positionY;
			}
			set
			{
				this.positionY = value;
			}
		}
		internal Shading Shading
		{
			get
			{
				return this.shading;
			}
		}
		/// <summary>
		/// Null until an anchored object is first added or CommitLayouts finds some.
		/// </summary>
		internal List<AnchoredObject> AnchoredItems
		{
			get
			{
				return this.anchoredItems;
			}
		}
		internal List<TextLayout> PendingLayouts
		{
			get
			{
				return this.pendingLayouts;
			}
		}
		internal bool IsCarriedOver
		{
			get
			{
				return this.isCarriedOver;
			}
		}
		internal bool IsFirstLine
		{
			get
			{
				return this.isFirstLine;
			}
			set
			{
				this.isFirstLine = value;
			}
		}
		internal bool IsLastLine
		{
			get
			{
				return this.isLastLine;
			}
			set
			{
				this.isLastLine = value;
			}
		}
		internal bool IsSplit
		{
			get
			{
				return this.isSplit;
			}
			set
			{
				this.isSplit = value;
			}
		}
		internal float ContentHeight
		{
			get
			{
				return this.contentHeight;
			}
			set
			{
				this.contentHeight = value;
			}
		}
		/// <summary>
		/// Creates the pending list on first use; CommitLayouts consumes and clears it.
		/// </summary>
		internal void AddLayout(TextLayout item)
		{
			List<TextLayout> list = this.pendingLayouts;
			if (list == null)
			{
				list = new List<TextLayout>();
				this.pendingLayouts = list;
			}
			list.Add(item);
		}
		internal void AddAnchoredObject(AnchoredObject item)
		{
			List<AnchoredObject> list = this.anchoredItems;
			if (list == null)
			{
				list = new List<AnchoredObject>();
				this.anchoredItems = list;
			}
			list.Add(item);
		}
		/// <summary>
		/// Does nothing when no list exists yet. List.Remove drops only the first match of each
		/// item, and items not in the list are ignored.
		/// </summary>
		internal void RemoveAnchoredObjects(IReadOnlyList<AnchoredObject> items)
		{
			List<AnchoredObject> list = this.anchoredItems;
			if (list != null)
			{
				int count = items.Count;
				for (int i = 0; i < count; i++)
				{
					list.Remove(items[i]);
				}
			}
		}
		/// <summary>
		/// Calls df on each pending layout with its successor, back to front, and finally on this
		/// item's layout with the first pending one. With pending A, B, C the calls are B.df(C),
		/// A.df(B), layout.df(A). The list is then cleared.
		/// </summary>
		internal void CommitLayouts()
		{
			List<TextLayout> layouts = this.pendingLayouts;
			if (layouts != null && layouts.Count != 0)
			{
				for (int i = layouts.Count - 2; i >= 0; i--)
				{
					layouts[i].df(layouts[i + 1]);
				}
				this.layout.df(layouts[0]);
				layouts.Clear();
			}
			// When the layout reports anchored objects they replace this item's list completely.
			// When it reports none, any objects already held are kept unchanged.
			IReadOnlyList<AnchoredObject> anchored = this.layout.AnchoredObjects;
			if (anchored.Count > 0)
			{
				List<AnchoredObject> list = this.anchoredItems;
				if (list != null)
				{
					list.Clear();
				}
				else
				{
					list = new List<AnchoredObject>();
					this.anchoredItems = list;
				}
				list.AddRange(anchored);
			}
		}
	}

	/// <summary>
	/// Table row item; its KeepWithNext and IsContinuation always start false, and IsRepeated is
	/// set by callers.
	/// </summary>
	internal class TableRowItem : LayoutItem2
	{
		private readonly TableFragment fragment;
		internal bool IsRepeated;

		internal TableRowItem(TableFragment fragment) : base(ItemKind.TableRow, false, false)
		{
			this.fragment = fragment;
		}
		internal TableFragment Fragment
		{
			get
			{
				return this.fragment;
			}
		}
	}

	/// <summary>
	/// Table cell item with its column position, spans and padding, all set by callers after
	/// construction.
	/// </summary>
	internal class TableCellItem : LayoutItem2
	{
		private readonly TableFragment fragment;
		internal int ColumnIndex;
		internal int RowSpan;
		internal int ColumnSpan;
		internal float PaddingLeft;
		internal float PaddingTop;
		internal float PaddingRight;
		internal float PaddingBottom;

		internal TableCellItem(TableFragment fragment, bool keepWithNext) : base(ItemKind.TableCell, keepWithNext, false)
		{
			this.fragment = fragment;
		}
		internal TableFragment Fragment
		{
			get
			{
				return this.fragment;
			}
		}
	}

	/// <summary>
	/// Rectangle given by its four edges plus a list of values held by reference, so changes made
	/// by the caller stay visible here.
	/// </summary>
	internal class GridBounds
	{
		private readonly List<float> values;
		internal float Left;
		internal float Right;
		internal float Top;
		internal float Bottom;

		internal GridBounds(List<float> values, float left, float right, float top, float bottom)
		{
			this.values = values;
			this.Left = left;
			this.Right = right;
			this.Top = top;
			this.Bottom = bottom;
		}
		internal List<float> Values
		{
			get
			{
				return this.values;
			}
		}
		/// <summary>
		/// Derived from the edges each time it is read: Left 10 and Right 110 give 100. It is
		/// negative if Right is below Left.
		/// </summary>
		internal float Width
		{
			get
			{
				return this.Right - this.Left;
			}
		}
		internal float Height
		{
			get
			{
				return this.Bottom - this.Top;
			}
		}
	}
}
