using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The header and footer bands of a printed page: the left, center and right texts of the page
    /// settings, with their codes replaced (&amp;P page number, &amp;N number of pages, &amp;D date,
    /// &amp;T time, &amp;A sheet name, &amp;F file name, &amp;&amp; an ampersand), styled as their codes
    /// say (&amp;B bold, &amp;I italic, &amp;U underline, &amp;"font,style", &amp;nn size), and the
    /// section's picture where the text has &amp;G. The header stands HeaderMargin below the top of the
    /// page, the footer FooterMargin above its bottom, both between the left and right margins.
    /// </summary>
    internal class PageFooter : LayoutBase
    {
        private const string DefaultFontName = "Calibri";

        private readonly PrintContext context;
        private readonly PageSettings pageSettings;

        /// <summary>The bands of the page the range is printed on (the range and loadCells do not change them).</summary>
        public PageFooter(PrintContext context, CellRange range, PageSettings pageSettings, bool loadCells)
        {
            this.context = context;
            this.pageSettings = pageSettings;
        }

        protected override void BuildLayers()
        {
            DeferredTransform layers = new DeferredTransform();
            PageSettings settings = this.pageSettings;
            double left = settings.LeftMargin;
            double width = Math.Max(0d, settings.PaperWidth - settings.LeftMargin - settings.RightMargin);
            this.AddBand(layers, settings.LeftHeader, settings.LeftHeaderPicture, HorizontalAlignment.Left, left, width, true);
            this.AddBand(layers, settings.CenterHeader, settings.CenterHeaderPicture, HorizontalAlignment.Center, left, width, true);
            this.AddBand(layers, settings.RightHeader, settings.RightHeaderPicture, HorizontalAlignment.Right, left, width, true);
            this.AddBand(layers, settings.LeftFooter, settings.LeftFooterPicture, HorizontalAlignment.Left, left, width, false);
            this.AddBand(layers, settings.CenterFooter, settings.CenterFooterPicture, HorizontalAlignment.Center, left, width, false);
            this.AddBand(layers, settings.RightFooter, settings.RightFooterPicture, HorizontalAlignment.Right, left, width, false);
            this.Result = layers;
        }

        /// <summary>Lays out one section: its text on one line, and its picture beside it (or alone).</summary>
        private void AddBand(DeferredTransform layers, string code, IGraphic picture, HorizontalAlignment alignment, double left, double width, bool isHeader)
        {
            if (string.IsNullOrEmpty(code))
            {
                return;
            }
            bool hasPicture;
            HeaderFooterText text = HeaderFooterText.Parse(code, this.context.PageNumber, this.context.PageCount,
                this.context.Worksheet?.Name, DateTime.Now, out hasPicture);
            double pictureWidth = 0d;
            double pictureHeight = 0d;
            byte[] pictureBytes = null;
            if (hasPicture && picture != null && !string.IsNullOrEmpty(picture.Filename) && File.Exists(picture.Filename))
            {
                pictureBytes = File.ReadAllBytes(picture.Filename);
                pictureWidth = picture.Width;
                pictureHeight = picture.Height;
            }
            double textHeight = text.Text.Length > 0 ? text.FontSize * 1.25 : 0d;
            double height = Math.Max(textHeight, pictureHeight);
            double top = isHeader ? this.pageSettings.HeaderMargin : this.pageSettings.PaperHeight - this.pageSettings.FooterMargin - height;
            double textWidth = Math.Max(0d, width - pictureWidth);
            double pictureLeft;
            double textLeft;
            switch (alignment)
            {
                case HorizontalAlignment.Right:
                    pictureLeft = left + width - pictureWidth;
                    textLeft = left;
                    break;
                case HorizontalAlignment.Center:
                    pictureLeft = left + (width - pictureWidth) / 2d;
                    textLeft = left;
                    textWidth = width;
                    break;
                default:
                    pictureLeft = left;
                    textLeft = left + pictureWidth;
                    break;
            }
            if (pictureBytes != null)
            {
                ImageShape image = new ImageShape(new RectF(pictureLeft, top, pictureWidth, pictureHeight))
                {
                    fa = pictureBytes,
                    fk = ImageLayout.Stretch,
                    fl = GetImageType(picture.Filename)
                };
                layers.Children.Add(image);
            }
            if (text.Text.Length > 0)
            {
                TextShape shape = new TextShape
                {
                    Text = text.Text,
                    FontName = text.FontName ?? DefaultFontName,
                    FontSize = text.FontSize,
                    IsBold = text.Bold,
                    IsItalic = text.Italic,
                    IsUnderlined = text.Underline,
                    Color = ColorValue.Black,
                    HorizontalAlign = alignment,
                    VerticalAlign = isHeader ? VerticalAlignment.Top : VerticalAlignment.Bottom,
                    Frame = new RectF(textLeft, top, textWidth, height)
                };
                layers.Children.Add(shape);
            }
        }

        private static ImageType GetImageType(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".png":
                    return ImageType.PNG;
                case ".jpg":
                case ".jpeg":
                    return ImageType.JPG;
                case ".gif":
                    return ImageType.GIF;
                case ".ico":
                    return ImageType.ICO;
                case ".svg":
                    return ImageType.SVG;
                case ".emf":
                    return ImageType.EMF;
                case ".wmf":
                    return ImageType.WMF;
                default:
                    return ImageType.Unknown;
            }
        }
    }
}
