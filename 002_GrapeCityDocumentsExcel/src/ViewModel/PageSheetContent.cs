/*
 * Assembles one printed page from an optional column header, row header and corner block plus a
 * PageGridLayout body, and later renders them over an optional background fill and picture. The
 * constructor fixes offsets and total size: the column header's m pushes the row header and body
 * down through k, and the row header's l pushes the column header and body across through j.
 * BuildPageContent wraps the base content with the fill, picture and border in a DeferredTransform
 * and scales it.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class PageSheetContent : LayoutBase
    {
        private readonly CellContext context;

        private readonly PageContentInfo contentInfo;

        private readonly PageSettings pageSettings;

        private readonly CornerHeaderBlock cornerHeader;

        private readonly PageRowsLayout rowHeader;

        private readonly ColumnHeaderBlock columnHeader;

        private readonly PageGridLayout body;

        private readonly bool drawBackgroundPicture;

        private readonly bool drawBorder;

        public PageContentInfo ContentInfo
        {
            get
            {
                return this.contentInfo;
            }
        }

        public CornerHeaderBlock CornerHeaderBlock
        {
            get
            {
                return this.cornerHeader;
            }
        }

        public PageRowsLayout RowHeaderBlock
        {
            get
            {
                return this.rowHeader;
            }
        }

        public ColumnHeaderBlock ColumnHeaderBlock
        {
            get
            {
                return this.columnHeader;
            }
        }

        public PageGridLayout BodyBlock
        {
            get
            {
                return this.body;
            }
        }

        public PageSheetContent(CellContext context, bool layoutOption, PageContentInfo contentInfo, PageSettings pageSettings, bool drawBackgroundPicture, bool renderOption, System.Collections.Generic.Dictionary<BorderLineStyle, CustomBorderStyle> customBorderStyles = null, bool extendedOption = false)
        {
            this.context = context;
            this.contentInfo = contentInfo;
            this.pageSettings = pageSettings;
            this.drawBackgroundPicture = drawBackgroundPicture;
            double width = 0d;
            double height = 0d;
            this.cornerHeader = null;
            this.rowHeader = null;
            this.columnHeader = null;
            // A border is needed for gridlines, either visible header or contentInfo.x, but never
            // in Draft.
            this.drawBorder = (this.pageSettings.PrintGridlines || this.contentInfo.RowHeaderVisible || this.contentInfo.ColumnHeaderVisible || this.contentInfo.x) && !this.pageSettings.Draft;
            if (contentInfo.ColumnHeaderVisible)
            {
                this.columnHeader = new ColumnHeaderBlock(context, contentInfo, pageSettings.Draft);
                height += this.columnHeader.m;
            }
            // Draft drops only the row header; the column header still depends on
            // ColumnHeaderVisible alone and receives Draft as an argument.
            if (!pageSettings.Draft && contentInfo.RowHeaderVisible)
            {
                this.rowHeader = new PageRowsLayout(context, contentInfo);
                width += this.rowHeader.l;
            }
            if (this.columnHeader != null)
            {
                this.columnHeader.j = width;
            }
            if (this.rowHeader != null)
            {
                this.rowHeader.k = height;
            }
            // The corner exists only when both headers do. For example, a row header l of 30 and a
            // column header m of 20 give a corner of l 30 and m 20, and a body at j 30 and k 20;
            // the page's l and m then add the body's own l and m.
            if (this.rowHeader != null && this.columnHeader != null)
            {
                this.cornerHeader = new CornerHeaderBlock();
                this.cornerHeader.l = width;
                this.cornerHeader.m = height;
            }
            this.body = new PageGridLayout(context, layoutOption, contentInfo, pageSettings, renderOption, customBorderStyles, extendedOption);
            this.body.f = this.drawBorder;
            this.body.j = width;
            this.body.k = height;
            width += this.body.l;
            height += this.body.m;
            // f is forced true for gridlines or any visible header, even in Draft, overriding the
            // drawBorder value assigned just before.
            if (pageSettings.PrintGridlines || contentInfo.ColumnHeaderVisible || contentInfo.RowHeaderVisible)
            {
                this.body.f = true;
            }
            // Children are added in order: body, corner, column header, row header.
            this.i.Add(this.body);
            if (this.cornerHeader != null)
            {
                this.i.Add(this.cornerHeader);
            }
            if (this.columnHeader != null)
            {
                this.i.Add(this.columnHeader);
            }
            if (this.rowHeader != null)
            {
                this.i.Add(this.rowHeader);
            }
            this.l = width;
            this.m = height;
        }

        protected override RenderItem BuildPageContent()
        {
            RenderItem content = base.BuildPageContent();
            DeferredTransform result = new DeferredTransform();
            // The back fill is used only when noz differs from its default and no context yielded
            // by i.a() has a BackgroundPicture or a non-empty BackgroundPictures; the first such
            // context stops the scan.
            bool fillBackground = this.context.g.h.w_.wj.av.noz != default;
            if (fillBackground)
            {
                using (System.Collections.Generic.IEnumerator<CellContext> enumerator = this.context.g.i.a())
                {
                    while (enumerator.MoveNext())
                    {
                        CellContext current = enumerator.Current;
                        if (current.h.BackgroundPicture != null)
                        {
                            fillBackground = false;
                            break;
                        }
                        if (current.h.BackgroundPictures != null && current.h.BackgroundPictures.Count > 0)
                        {
                            fillBackground = false;
                            break;
                        }
                    }
                }
                if (fillBackground)
                {
                    // The fill covers body.d in BookView.BackColor and is the first child.
                    PathShape background = new PathShape(this.body.d, (ColorValue)this.context.g.h.BookView.BackColor, default(System.Nullable<RectF>));
                    result.Children.Add(background);
                }
            }
            // The worksheet's background picture spans the page's full l by m and is added after
            // the fill and before the base content.
            if (this.drawBackgroundPicture && this.contentInfo.Range.Worksheet.BackgroundPicture != null)
            {
                ImageShape picture = new ImageShape(new RectF(0d, 0d, this.l, this.m));
                picture.fa = this.contentInfo.Range.Worksheet.BackgroundPicture;
                picture.fj = true;
                result.Children.Add(picture);
            }
            result.Children.Add(content);
            // The border rectangle uses ColorValue.w at width 1 over the same full extent and is
            // added last.
            if (this.drawBorder)
            {
                BorderCommand border = new BorderCommand(new RectF(0d, 0d, this.l, this.m), ColorValue.w, 1d);
                result.Children.Add(border);
            }
            // Scale(1, context.g.g) is applied first and the zoom second; the zoom is skipped when
            // it is exactly 1.
            if (result.Children.Count > 0)
            {
                result.Scale(1d, this.context.g.g);
                if (this.contentInfo.ZoomFactor != 1d)
                {
                    result.Scale(this.contentInfo.ZoomFactor, this.contentInfo.ZoomFactor);
                }
            }
            return result;
        }
    }
}
