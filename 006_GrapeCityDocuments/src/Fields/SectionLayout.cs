/*
 * Reads a section's page setup into layout-ready values. These are page numbering, borders,
 * alignment, margins, text direction flags, and page size with a fixed fallback. It also builds
 * header and footer layouts per variant, the column list, the body child layouts and line
 * numbering. The section is registered on the context with k before any header, footer or body
 * layout is built from that context. A mutable nesting counter is adjusted by its three methods.
 */
using GrapeCity.Documents.Word;
using Section = GrapeCity.Documents.Word.Section;

namespace GrapeCity.Documents.Fields;

internal class SectionLayout
{
	private readonly Section section;

	private readonly LayoutContext context;

	private readonly LineNumberLayout lineNumbering;

	private readonly VerticalAlignment verticalAlignment;

	private readonly PageMargin margin;

	private readonly PageBorderCollection pageBorders;

	private readonly PageNumbering pageNumbering;

	/// <summary>
	/// Stays null unless the page setup has text columns (pageSetup.ae).
	/// </summary>
	private readonly ColumnLayout[] columns;

	private readonly System.Collections.Generic.List<LayoutItem> children;

	private readonly HeaderFooterLayout headerPrimary;

	private readonly HeaderFooterLayout footerPrimary;

	private readonly HeaderFooterLayout headerFirstPage;

	private readonly HeaderFooterLayout footerFirstPage;

	private readonly HeaderFooterLayout headerEvenPages;

	private readonly HeaderFooterLayout footerEvenPages;

	private readonly SectionStart sectionStart;

	private readonly float pageWidth;

	private readonly float pageHeight;

	/// <summary>
	/// Plain counter with no bounds, so it goes negative if decrements outnumber increments.
	/// </summary>
	private int nestingDepth;

	private readonly float? columnWidth;

	private readonly float? columnSpacing;

	private readonly bool isVerticalText;

	private readonly bool isRotated;

	private readonly bool hasLineBetweenColumns;

	private readonly bool hasEvenColumnSpacing;

	private readonly bool hasMirrorMargins;

	private readonly bool isBidi;

	public Section Section => section;

	public LayoutContext Context => context;

	public LineNumberLayout LineNumbering => lineNumbering;

	public VerticalAlignment VerticalAlignment => verticalAlignment;

	public PageMargin Margin => margin;

	public PageBorderCollection PageBorders => pageBorders;

	public PageNumbering PageNumbering => pageNumbering;

	public ColumnLayout[] Columns => columns;

	public System.Collections.Generic.List<LayoutItem> Children => children;

	public HeaderFooterLayout HeaderPrimary => headerPrimary;

	public HeaderFooterLayout FooterPrimary => footerPrimary;

	public HeaderFooterLayout HeaderFirstPage => headerFirstPage;

	public HeaderFooterLayout FooterFirstPage => footerFirstPage;

	public HeaderFooterLayout HeaderEvenPages => headerEvenPages;

	public HeaderFooterLayout FooterEvenPages => footerEvenPages;

	public SectionStart SectionStart => sectionStart;

	public float PageWidth => pageWidth;

	public float PageHeight => pageHeight;

	public float? ColumnWidth => columnWidth;

	public float? ColumnSpacing => columnSpacing;

	public bool IsVerticalText => isVerticalText;

	public bool IsRotated => isRotated;

	public bool HasLineBetweenColumns => hasLineBetweenColumns;

	public bool HasEvenColumnSpacing => hasEvenColumnSpacing;

	public bool HasMirrorMargins => hasMirrorMargins;

	public bool IsBidi => isBidi;

	public int NestingDepth => nestingDepth;

	internal SectionLayout(Section source, LayoutContext layoutContext)
	{
		section = source;
		context = layoutContext;
		PageSetup pageSetup = source.PageSetup;
		// Optional settings are copied only when their flag is set (ab, v, z); otherwise the field
		// stays null.
		if (pageSetup.ab)
		{
			pageNumbering = pageSetup.PageNumbering;
		}
		verticalAlignment = pageSetup.VerticalAlignment;
		hasMirrorMargins = pageSetup.MultiPagePrinting.Type == MultiPagePrintingType.MirrorMargins;
		isBidi = pageSetup.Bidi;
		margin = pageSetup.Margin;
		if (pageSetup.v)
		{
			pageBorders = pageSetup.Borders;
		}
		sectionStart = pageSetup.SectionStart;
		// TopToBottomRightToLeft makes the text vertical only, LeftToRightTopToBottomRotated makes
		// it vertical and rotated, and every other direction leaves both false.
		if (pageSetup.TextFlowDirection == TextFlowDirection.TopToBottomRightToLeft)
		{
			isVerticalText = true;
		}
		else if (pageSetup.TextFlowDirection == TextFlowDirection.LeftToRightTopToBottomRotated)
		{
			isVerticalText = true;
			isRotated = true;
		}
		// Without an explicit size (ad false), the page defaults to 612 by 792.
		if (pageSetup.ad)
		{
			pageWidth = pageSetup.Size.Width;
			pageHeight = pageSetup.Size.Height;
		}
		else
		{
			pageWidth = 612f;
			pageHeight = 792f;
		}
		// Runs before any header, footer or body layout is created from the same context.
		layoutContext.k(this);
		// Primary header and footer are always built. First-page and even-page variants are built
		// only with their matching setting and are otherwise null.
		headerPrimary = new HeaderFooterLayout(source.Headers[HeaderFooterType.Primary], layoutContext);
		if (pageSetup.DifferentFirstPageHeaderFooter)
		{
			headerFirstPage = new HeaderFooterLayout(source.Headers[HeaderFooterType.FirstPage], layoutContext);
		}
		if (pageSetup.OddAndEvenPagesHeaderFooter)
		{
			headerEvenPages = new HeaderFooterLayout(source.Headers[HeaderFooterType.EvenPages], layoutContext);
		}
		footerPrimary = new HeaderFooterLayout(source.Footers[HeaderFooterType.Primary], layoutContext);
		if (pageSetup.DifferentFirstPageHeaderFooter)
		{
			footerFirstPage = new HeaderFooterLayout(source.Footers[HeaderFooterType.FirstPage], layoutContext);
		}
		if (pageSetup.OddAndEvenPagesHeaderFooter)
		{
			footerEvenPages = new HeaderFooterLayout(source.Footers[HeaderFooterType.EvenPages], layoutContext);
		}
		if (pageSetup.ae)
		{
			TextColumnCollection textColumns = pageSetup.TextColumns;
			hasLineBetweenColumns = textColumns.LineBetween;
			hasEvenColumnSpacing = textColumns.EvenlySpaced;
			columnWidth = textColumns.i;
			columnSpacing = textColumns.j;
			int count = textColumns.Count;
			ColumnLayout[] array = new ColumnLayout[count];
			// One ColumnLayout per text column, kept in collection order.
			for (int i = 0; i < count; i++)
			{
				array[i] = new ColumnLayout(textColumns[i]);
			}
			columns = array;
		}
		children = ColorConverter.q(source.Children, layoutContext);
		// Line numbering needs both pageSetup.z and an active LineNumbering.
		if (pageSetup.z)
		{
			LineNumbering numbering = pageSetup.LineNumbering;
			if (numbering.Active)
			{
				lineNumbering = new LineNumberLayout(numbering);
			}
		}
	}

	internal void ResetNesting()
	{
		nestingDepth = 0;
	}

	internal void IncrementNesting()
	{
		nestingDepth++;
	}

	internal void DecrementNesting()
	{
		nestingDepth--;
	}
}
