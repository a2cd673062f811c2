/*
 * Tracks where content is being placed while it flows through pages and columns. Besides the
 * current page, section and column, it keeps a lookahead: column 1 of the same page when the
 * section has several columns, or a second page reserved from Host.CreatePage when it has one.
 * Each move promotes the lookahead to current and reserves the one after it. Whenever a reserved
 * lookahead page is dropped, it goes back through Host.RevokePage. The constructor reads the
 * host's current section, so that section must be set before a cursor is created.
 */
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using System.Collections.Generic;

namespace GrapeCity.Documents.Rendering
{
	internal class PageCursor
	{
        internal readonly ConverterContext Host;

        internal readonly GrapeCity.Documents.Word.VerticalAlignment TextAlignment;

        internal readonly TextDirection Mode;

        internal readonly bool IsVertical;

        internal readonly bool IsReversed;

        internal LayoutRect FragmentRect;

        internal GrapeCity.Documents.Word.Layout.TextFragment Fragment;

        internal ColumnRegion Region;

        internal int Cursor;

        internal bool IsSectionStart;

        private PageAnchorState currentPage;

        private PageAnchorState nextPage;

        private PageSection section;

        private PageSection nextSection;

        private int columnCount;

        private int nextColumnCount;

        private int columnIndex;

        private int nextColumnIndex;

        private bool isLocked;

        private bool isPaginated;

        internal PageCursor(ConverterContext host, bool checkFirstBreak)
		{
            Host = host;
            SectionLayout sectionLayout = host.CurrentSection;
            IsVertical = sectionLayout.VerticalText;
            IsReversed = sectionLayout.VerticalTextFlipped;
            TextAlignment = sectionLayout.PageVerticalAlignment;
            IsSectionStart = true;
            Region = sectionLayout.LineNumbering;
            // Flipped vertical text takes precedence over plain vertical text; when neither is
            // set, the mode is horizontal.
            if (sectionLayout.VerticalTextFlipped)
			{
                Mode = TextDirection.VerticalUpward;
            }
			else if (sectionLayout.VerticalText)
			{
                Mode = TextDirection.VerticalDownward;
            }
			else
			{
                Mode = TextDirection.Horizontal;
            }
            // isNewPage turns false when the section's first block is a paragraph with
            // PageBreakBefore, or when its first run starts with a page break. The value is passed
            // to Host.CreatePage for the first page.
            bool isNewPage = true;
			if (checkFirstBreak)
			{
                List<BlockItem> content = sectionLayout.Content;
				if (content.Count > 0)
				{
                    ParagraphBox paragraph = content[0] as ParagraphBox;
					if (paragraph != null)
					{
                        ParagraphFormat format = paragraph.Format;
						if (format.PageBreakBefore)
						{
                            isNewPage = false;
                        }
						else
						{
                            List<ParagraphElement> items = paragraph.Items;
							if (items.Count > 0)
							{
                                RunLayout run = items[0] as RunLayout;
								if (run != null)
								{
                                    List<InlineItem> parts = run.Parts;
									if (parts.Count > 0)
									{
                                        BreakLayoutItem breakItem = parts[0] as BreakLayoutItem;
										if (breakItem != null)
										{
											if (breakItem.BreakKind == BreakType.Page)
											{
                                                isNewPage = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            InitPages(isNewPage);
        }

        internal DocumentLayoutContext Layout
		{
			get
			{
				return Host.SectionSource;
			}
		}

		/// <summary>
		/// Indexes Section.Columns by ColumnIndex, so the index must stay below that section's
		/// column count.
		/// </summary>
		internal PageColumn CurrentColumn
		{
			get
			{
				return Section.Columns[ColumnIndex];
			}
		}

		internal PageColumn NextColumn
		{
			get
			{
				return NextSection.Columns[NextColumnIndex];
			}
		}

		internal PageAnchorState CurrentPage
		{
			get
			{
                return currentPage;
            }
			set
			{
                currentPage = value;
            }
        }

		internal PageAnchorState NextPage
		{
			get
			{
                return nextPage;
            }
			set
			{
                nextPage = value;
            }
        }

		internal PageSection Section
		{
			get
			{
                return section;
            }
			set
			{
                section = value;
            }
        }

		internal PageSection NextSection
		{
			get
			{
                return nextSection;
            }
			set
			{
                nextSection = value;
            }
        }

		internal int ColumnCount
		{
			get
			{
                return columnCount;
            }
			set
			{
                columnCount = value;
            }
        }

		internal int NextColumnCount
		{
			get
			{
                return nextColumnCount;
            }
			set
			{
                nextColumnCount = value;
            }
        }

		internal int ColumnIndex
		{
			get
			{
                return columnIndex;
            }
			set
			{
                columnIndex = value;
            }
        }

		internal int NextColumnIndex
		{
			get
			{
                return nextColumnIndex;
            }
			set
			{
                nextColumnIndex = value;
            }
        }

		internal bool IsLocked
		{
			get
			{
                return isLocked;
            }
			set
			{
                isLocked = value;
            }
        }

		internal bool IsPaginated
		{
			get
			{
                return isPaginated;
            }
			set
			{
                isPaginated = value;
            }
        }

        /// <summary>
        /// Only undoes the lookahead when it points at the first column of a reserved page. That
        /// page is handed back to Host.RevokePage and the lookahead is reset to the current page. When the
        /// next column is on the same page, nothing changes.
        /// </summary>
        internal void CommitPage()
        {
            if (NextColumnIndex == 0)
            {
                Host.RevokePage(NextPage);
                NextPage = CurrentPage;
                NextSection = Section;
                NextColumnCount = ColumnCount;
            }
        }

        /// <summary>
        /// Only columns before the current one are checked, and the current column's own blocks are
        /// ignored; with ColumnIndex 2, only columns 0 and 1 are inspected. A set FragmentRect or a
        /// second section on the page makes the page count as non-empty.
        /// </summary>
        internal bool IsPageEmpty()
        {
            if (FragmentRect != null)
            {
                return false;
            }
            List<PageSection> sections = CurrentPage.Page.Sections;
            if (sections.Count > 1)
            {
                return false;
            }
            List<PageColumn> columns = sections[0].Columns;
            for (int i = 0; i < ColumnIndex; i++)
            {
                if (columns[i].Blocks.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Measures the gap between the last section's box and the margin box along the flow
        /// direction, with a 0.1 tolerance. For horizontal text it uses the bottom edges: a margin
        /// bottom of 720 and a box bottom of 719.95 leave 0.05, which gives false.
        /// </summary>
        internal bool HasSpaceLeft()
        {
            Page page = CurrentPage.Page;
            LayoutRect boxRect = page.Sections[page.Sections.Count - 1].Rect;
            LayoutRect marginRect = page.MarginRect;
            if (!IsVertical)
            {
                return marginRect.P2Y - boxRect.P2Y > 0.1f;
            }
            if (!IsReversed)
            {
                return boxRect.P0X - marginRect.P0X > 0.1f;
            }
            return marginRect.P2Y - boxRect.P0Y > 0.1f;
        }

        /// <summary>
        /// The host moves to its next section and adds it to the current page, and that newly added
        /// last section becomes current at column 0. The lookahead is then set up the same way as
        /// in InitPages.
        /// </summary>
        internal void StartNewPage()
        {
            Host.MoveNext();
            Host.AddSection(CurrentPage);
            IsSectionStart = false;
            Region = Host.CurrentSection.LineNumbering;
            PageAnchorState state = CurrentPage;
            PageSection pageSection = state.Page.Sections[state.Page.Sections.Count - 1];
            Section = pageSection;
            int columns = pageSection.Columns.Count;
            ColumnCount = columns;
            ColumnIndex = 0;
            FragmentRect = null;
            Fragment = null;
            if (columns == 1)
            {
                state = Host.CreatePage(false);
                NextPage = state;
                pageSection = state.Page.Sections[0];
                NextSection = pageSection;
                NextColumnCount = pageSection.Columns.Count;
                NextColumnIndex = 0;
                return;
            }
            NextPage = state;
            NextSection = pageSection;
            NextColumnCount = columns;
            NextColumnIndex = 1;
        }

        /// <summary>
        /// At the last column of a section that is not at its start, with new pages allowed, the
        /// lookahead is revoked and a fresh page is begun. Otherwise the lookahead is promoted and
        /// advanced. Example with 2 columns: current 0 and next 1 becomes current 1 and next 2,
        /// which wraps to 0 on a newly reserved page.
        /// </summary>
        internal void MoveToNextColumn(bool allowNewPage)
        {
            if (!IsSectionStart && allowNewPage && ColumnIndex + 1 == ColumnCount)
            {
                Host.RevokePage(NextPage);
                IsSectionStart = true;
                InitPages(true);
                return;
            }
            CurrentPage = NextPage;
            Section = NextSection;
            ColumnCount = NextColumnCount;
            ColumnIndex = NextColumnIndex;
            FragmentRect = null;
            Fragment = null;
            NextColumnIndex++;
            // When new pages are not allowed, the wrap keeps NextPage and NextSection, so the
            // lookahead points back at column 0 of that same page.
            if (NextColumnIndex == NextColumnCount)
            {
                if (allowNewPage)
                {
                    PageAnchorState state = Host.CreatePage(false);
                    NextPage = state;
                    PageSection pageSection = state.Page.Sections[0];
                    NextSection = pageSection;
                    NextColumnCount = pageSection.Columns.Count;
                }
                NextColumnIndex = 0;
            }
        }

        /// <summary>
        /// When the lookahead is a later column of this page, layout restarts on a new page through
        /// InitPages(false). Otherwise the lookahead page becomes current at column 0, and its
        /// lookahead is either column 1 of that page or, for one column, a newly reserved page.
        /// </summary>
        internal void AdvanceSection()
        {
            if (NextColumnIndex != 0)
            {
                InitPages(false);
                return;
            }
            CurrentPage = NextPage;
            Section = NextSection;
            ColumnCount = NextColumnCount;
            ColumnIndex = 0;
            FragmentRect = null;
            Fragment = null;
            if (NextColumnCount > 1)
            {
                NextColumnIndex = 1;
                return;
            }
            PageAnchorState state = Host.CreatePage(false);
            NextPage = state;
            PageSection pageSection = state.Page.Sections[0];
            NextSection = pageSection;
            NextColumnCount = pageSection.Columns.Count;
        }

        /// <summary>
        /// Sends the cursor back to column 0. When the lookahead had already reserved another page,
        /// that page is returned to Host.RevokePage so the next column becomes column 1 on this page again.
        /// </summary>
        internal void RewindColumns()
        {
            // In a single-column section the reserved next page is kept, and only the current
            // column state is reset.
            if (ColumnCount > 1)
            {
                if (NextColumnIndex != 0)
                {
                    NextColumnIndex = 1;
                }
                else
                {
                    Host.RevokePage(NextPage);
                    NextPage = CurrentPage;
                    NextSection = Section;
                    NextColumnCount = ColumnCount;
                    NextColumnIndex = 1;
                }
            }
            FragmentRect = null;
            Fragment = null;
            ColumnIndex = 0;
        }

        /// <summary>
        /// Example: a 3-column first section gives current column 0 and next column 1 on the same
        /// page. A 1-column section reserves a second page at once, with next column 0.
        /// </summary>
        private void InitPages(bool isNewPage)
        {
            PageAnchorState state = Host.CreatePage(isNewPage);
            CurrentPage = state;
            PageSection pageSection = state.Page.Sections[0];
            Section = pageSection;
            int columns = pageSection.Columns.Count;
            ColumnCount = columns;
            ColumnIndex = 0;
            FragmentRect = null;
            Fragment = null;
            if (columns == 1)
            {
                state = Host.CreatePage(false);
                NextPage = state;
                pageSection = state.Page.Sections[0];
                NextSection = pageSection;
                NextColumnCount = pageSection.Columns.Count;
                NextColumnIndex = 0;
                return;
            }
            NextPage = state;
            NextSection = pageSection;
            NextColumnCount = columns;
            NextColumnIndex = 1;
        }
    }
}
