/*
 * Renders a file-upload cell. CreateElement lays down the fill pattern, conditional formats,
 * margins, background text and background picture, then adds one content item chosen by
 * CreateContentModel. That item is the stored picture when its bytes have a recognized type.
 * Failing that, it is a file icon above the source text when bytes or a source exist. Otherwise it
 * is a dashed placeholder reading "+ " followed by the upload label. The icon comes from a
 * workbook dictionary of data URIs keyed by file extension, with an embedded SVG resource as
 * fallback.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class FileUploadElement : CellIconRenderer
    {
        const string DefaultFileSvgResName = "GrapeCity.Documents.Excel.Resources.FileUploadDefaultFileIcon.svg";
        /// <summary>
        /// Icon height as a share of container height, before the width limit applies.
        /// </summary>
        const double DefaultIconDim = 0.55;
        /// <summary>
        /// Icon width divided by icon height.
        /// </summary>
        const double DefaultIconRectRatio = 0.78;
        /// <summary>
        /// Gap between the icon's h and the text top, as a share of icon height.
        /// </summary>
        const double DefaultIconMaxTopPadding = 0.22;
        /// <summary>
        /// Minimum text height, as a share of icon height.
        /// </summary>
        const double DefaultIconMinBottomSpace = 0.24;
        /// <summary>
        /// Offset of the icon's top from the container top, as a share of container height.
        /// </summary>
        const double DefaultIconMinTopSpace = 0.035;
        static readonly ColorValue FileUploadBorderColor = ColorValue.d(255, 232, 232, 232);
        /// <summary>
        /// Passed to coz together with FileUploadBorderPenWidth; the pen width is also written to
        /// gl afterwards.
        /// </summary>
        const double FileUploadBorderWidth = 1.5;
        const double FileUploadBorderPenWidth = 0.8;
        readonly GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle m_control;

        public FileUploadElement(GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle control, CellContext context, PageSettings pageSettings) : base(context, pageSettings)
        { m_control = control; }

        /// <summary>
        /// Each border width falls back to 2.0 when the style leaves it null.
        /// </summary>
        double BorderWidthTop => m_control.v.GetValueOrDefault(2.0);
        double BorderWidthRight => m_control.s.GetValueOrDefault(2.0);
        double BorderWidthBottom => m_control.t.GetValueOrDefault(2.0);
        double BorderWidthLeft => m_control.u.GetValueOrDefault(2.0);

        protected override void RenderCellShapes()
        {
            fq_ = CreateElement();
        }

        public RenderItem CreateElement()
        {
            DeferredTransform model = new DeferredTransform();
            // model.Bounds keeps the full cell rectangle while bo is narrowed below.
            model.Bounds = ((LayoutBase)this).e;

            RectF bo = ((LayoutBase)this).e;
            // The fill pattern is skipped in black-and-white or draft output, when there is no
            // format, or when nqv is not a bzh.
            if (!base.PageOptions.BlackAndWhite && !base.PageOptions.Draft && base.Format != null && base.Format.nqv is bzh)
            {
                ApplyFillPattern(model, bo, base.Format.nqv);
            }

            // Conditional formats are applied before margins here, the opposite order from
            // FormControlBase.Populate.
            bo = ApplyConditionalFormats(model, bo, this);
            bo = OffsetByMargins(bo);
            AddBackgroundText(model);
            AddBackgroundPicture(model);
            // Only negative extents stop here. A zero extent continues and is then rejected by
            // ResolveImageBounds, so the cell keeps just its background items.
            if (bo.jbf < 0 || bo.jbg < 0)
            {
                return model;
            }

            RenderItem imageModel = CreateContentModel(bo);
            if (imageModel != null)
            {
                model.Children.Add(imageModel);
            }

            return model;
        }

        private RenderItem CreateContentModel(RectF imageBounds)
        {
            RectF? bounds = ResolveImageBounds(imageBounds);
            if (!bounds.HasValue)
            {
                return null;
            }

            // When Book.ca_ is not a Worksheet the lookup gives null, which leads straight to the
            // placeholder.
            ConditionalFormat imageData = GetImageDataFromDrawing();
            byte[] imageContent = imageData != null ? imageData.f : null;
            // A null or unlisted extension gives a null type, which rules out the picture branch
            // even when bytes exist.
            GrapeCity.Documents.Excel.Drawing.ImageType? imageType = GetImageTypeFromExtension(ImageDataEncoder.d(imageContent));
            if (HasRenderableImage(imageContent, imageType))
            {
                return CreatePictureModel(bounds.Value, imageContent, imageType.Value);
            }

            // Reached when the bytes are empty or of unknown type, or when there is only an e
            // string. e is then both the caption and the key for the icon lookup, and it may be
            // null when only bytes are present.
            if (imageData != null && HasPathOrSource(imageData))
            {
                return CreateDefaultFileModel(bounds.Value, imageData.e);
            }

            // With neither bytes nor e, the result is the dashed border plus the upload label.
            return CreatePlaceholderModel(bounds.Value);
        }

        private RectF? ResolveImageBounds(RectF imageBounds)
        {
            RectF bounds = imageBounds;
            // Passes the negated border widths to RectF.i in top, right, bottom, left order, then
            // rejects the result if jbf or jbg is zero or negative.
            bounds.i(-BorderWidthTop, -BorderWidthRight, -BorderWidthBottom, -BorderWidthLeft);
            if (bounds.jbf <= 0 || bounds.jbg <= 0)
            {
                return null;
            }

            return bounds;
        }

        private ConditionalFormat GetImageDataFromDrawing()
        {
            Worksheet sheet = Book.ca_ as Worksheet;
            if (sheet == null)
            {
                return null;
            }

            return sheet.Charts3.a(((CellContentBase)this).Row, ((CellContentBase)this).Column, false);
        }

        private static bool HasPathOrSource(ConditionalFormat imageData)
        {
            // Non-null bytes count even when empty; an empty e string does not.
            return imageData != null && ((imageData.f != null) || !string.IsNullOrEmpty(imageData.e));
        }

        private static bool HasRenderableImage(byte[] imageContent, GrapeCity.Documents.Excel.Drawing.ImageType? imageType)
        {
            // All three conditions are needed: the bytes are non-null, non-empty, and have a
            // recognized type.
            return imageContent != null && imageContent.Length != 0 && imageType.HasValue;
        }

        private RenderItem CreatePictureModel(RectF imageBounds, byte[] imageContent, GrapeCity.Documents.Excel.Drawing.ImageType imageType)
        {
            // Uses the same settings as CreateIconImageModel: ey and ex both get the bounds, ez
            // follows the black-and-white option, and the layout is Stretch.
            return new ImageShape(imageBounds)
            {
                ey = imageBounds,
                ex = new RectF?(imageBounds),
                ez = base.PageOptions.BlackAndWhite,
                fa = imageContent,
                fl = imageType,
                fk = GrapeCity.Documents.Excel.Drawing.ImageLayout.Stretch
            };
        }

        private RenderItem CreateDefaultFileModel(RectF containerBounds, string source)
        {
            DeferredTransform group = new DeferredTransform();
            // No icon is drawn when the container is too small, and the text then takes the whole
            // container.
            RectF? iconBounds = ResolveIconBounds(containerBounds);
            if (iconBounds.HasValue)
            {
                RenderItem iconModel = CreateDefaultIconModel(source, iconBounds.Value);
                group.Children.Add(iconModel);
            }

            RectF textBounds = ResolveTextBounds(containerBounds, iconBounds);
            // The caption's IsBold flag comes from ShouldCenterContent.
            TextShape textModel = CreateTextModel(source, textBounds, ShouldCenterContent());
            group.Children.Add(textModel);
            return group;
        }

        private RenderItem CreatePlaceholderModel(RectF containerBounds)
        {
            DeferredTransform group = new DeferredTransform();
            group.Children.Add(CreateFileUploadBorderModel(containerBounds));
            // The placeholder text always passes false and spans the whole container, drawn over
            // the dashed border.
            group.Children.Add(CreateTextModel(CreatePlaceholderText(), containerBounds, centerContent: false));
            return group;
        }

        private static RectF? ResolveIconBounds(RectF containerBounds)
        {
            // Example for a 100 by 80 container: min(80 × 0.55 = 44, 100 / 0.78 ≈ 128.2) gives
            // height 44 and width 44 × 0.78 = 34.32. The icon is placed 32.84 in from the left and
            // 2.8 (80 × 0.035) down from the top.
            double maxIconHeight = Math.Min(containerBounds.jbg * DefaultIconDim, containerBounds.jbf / DefaultIconRectRatio);
            double iconSideLength = maxIconHeight * DefaultIconRectRatio;
            // Non-positive sizes, from an empty or negative container, give no icon.
            if (iconSideLength <= 0 || maxIconHeight <= 0)
            {
                return null;
            }

            double left = containerBounds.jbd + (containerBounds.jbf - iconSideLength) / 2;
            double top = containerBounds.jbe + containerBounds.jbg * DefaultIconMinTopSpace;
            return new RectF(left, top, iconSideLength, maxIconHeight);
        }

        private static RectF ResolveTextBounds(RectF containerBounds, RectF? iconBounds)
        {
            if (!iconBounds.HasValue)
            {
                return new RectF(containerBounds.jbd, containerBounds.jbe, containerBounds.jbf, containerBounds.jbg);
            }

            // With a 44-high icon, the text starts 9.68 below the icon's h and is at least 10.56
            // high.
            double top = iconBounds.Value.h + iconBounds.Value.jbg * DefaultIconMaxTopPadding;
            double height = iconBounds.Value.jbg * DefaultIconMinBottomSpace;
            // top may not pass the container's h. The height grows to reach the container's h when
            // that distance is larger, and never drops below zero.
            top = Math.Min(top, containerBounds.h);
            height = Math.Max(height, Math.Max(0, containerBounds.h - top));
            return new RectF(containerBounds.jbd, top, containerBounds.jbf, height);
        }

        private TextShape CreateTextModel(string content, RectF bounds, bool centerContent)
        {
            // Falls back to ResolveFormat when base.Format is null. When nqx is present it
            // supplies both alignments; otherwise both stay Center.
            CellFormat textStyle = base.Format ?? ResolveFormat(this);
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment verticalAlignment = VerticalAlignment.Center;
            if (textStyle.nqx != null)
            {
                horizontalAlignment = textStyle.nqx.nol;
                verticalAlignment = textStyle.nqx.nom;
            }

            // Frame gets the alignment-adjusted rectangle, while AltFrame keeps the unadjusted
            // bounds.
            RectF textBounds = AdjustBoundsForAlignment(bounds, CreateFontMetrics(textStyle.nqu), horizontalAlignment, verticalAlignment, 0.0, 0, false);
            return new TextShape
            {
                Text = content,
                Body = CellContentBase.CreateFontSettings(textStyle.nqu),
                FontSize = textStyle.nqu.r,
                Color = ApplyBlackAndWhite(Book.bx_.ag(textStyle.nqu.nqk)),
                HorizontalAlign = horizontalAlignment,
                VerticalAlign = verticalAlignment,
                IsBold = centerContent,
                Frame = textBounds,
                AltFrame = new RectF?(bounds)
            };
        }

        private string CreatePlaceholderText()
        {
            // The label follows the book's culture. A null or empty result falls back to "Upload",
            // and "+ " is prefixed either way.
            string value = GrapeCity.Documents.Excel.Resources.TimelineResources.GetUploadLabel(Book.bx_.Culture);
            if (string.IsNullOrEmpty(value))
            {
                value = "Upload";
            }

            return "+ " + value;
        }

        private bool ShouldCenterContent()
        {
            // Always calls ResolveFormat, even when base.Format is set, unlike CreateTextModel.
            CellFormat textStyle = ResolveFormat(this);
            return textStyle.nqx != null && textStyle.nqx.noo;
        }

        private static RenderItem CreateFileUploadBorderModel(RectF containerBounds)
        {
            // coz takes both widths and two colors plus the container rectangle, and a() returns
            // the geometry model that is restyled below.
            CustomGeometryModel lineModel = new coz(FileUploadBorderWidth, FileUploadBorderPenWidth, ColorValue.d(255, 214, 214, 214), FileUploadBorderColor)
            {
                n = containerBounds.jbd,
                o = containerBounds.jbe,
                p = containerBounds.jbf,
                q = containerBounds.jbg
            }.a();
            // The dash style and pen width are set on the returned model after construction.
            lineModel.gk.DashStyle = GrapeCity.Documents.Excel.Drawing.LineDashStyle.SquareDot;
            lineModel.gl = FileUploadBorderPenWidth;
            return lineModel;
        }

        private RenderItem CreateDefaultIconModel(string source, RectF iconBounds)
        {
            byte[] content;
            GrapeCity.Documents.Excel.Drawing.ImageType type;
            // A workbook-supplied data URI for the source's extension wins. Otherwise the embedded
            // SVG resource is read.
            if (TryGetSvgImageData(source, out var svgData))
            {
                content = svgData.Data;
                type = svgData.Type;
            }
            else
            {
                using System.IO.Stream iconStream = GrapeCity.Documents.Excel.Resources.ResourceStore.OpenStream(DefaultFileSvgResName);
                // The using declaration disposes the stream at the end of the else block. A
                // missing resource gives an empty byte array, still typed as SVG.
                content = iconStream != null ? qe.a(iconStream, iconStream.Length) : System.Array.Empty<byte>();
                type = GrapeCity.Documents.Excel.Drawing.ImageType.SVG;
            }

            return CreateIconImageModel(iconBounds, content, type);
        }

        private ImageShape CreateIconImageModel(RectF imageBounds, byte[] imageContent, GrapeCity.Documents.Excel.Drawing.ImageType imageType) => new ImageShape(imageBounds)
        {
            ey = imageBounds,
            ex = new RectF?(imageBounds),
            ez = base.PageOptions.BlackAndWhite,
            fa = imageContent,
            fl = imageType,
            fk = GrapeCity.Documents.Excel.Drawing.ImageLayout.Stretch
        };

        private bool TryGetSvgImageData(string source, out DecodedImage svgData)
        {
            // Every failure path sets svgData to null before returning false, as an out parameter
            // requires.
            if (string.IsNullOrEmpty(source))
            {
                svgData = null;
                return false;
            }

            // A missing or empty dictionary means there are no custom icons.
            System.Collections.Generic.Dictionary<string, string> dictionary = Book.bx_.w_.wj.bh;
            if ((dictionary == null) || (dictionary.Count == 0))
            {
                svgData = null;
                return false;
            }

            string fileTypeFromSource = GetFileTypeFromSource(source);
            if (string.IsNullOrEmpty(fileTypeFromSource))
            {
                svgData = null;
                return false;
            }

            // An exact lookup with the lower-cased extension comes first; on a miss, a
            // case-insensitive scan finds keys stored in other casing. For example, "report.PDF"
            // gives "pdf", which matches a key "PDF". If nothing matches, dataUri stays null and
            // parsing returns false.
            if (!dictionary.TryGetValue(fileTypeFromSource, out string dataUri))
            {
                foreach (System.Collections.Generic.KeyValuePair<string, string> pair in dictionary)
                {
                    if (string.Equals(pair.Key, fileTypeFromSource, System.StringComparison.OrdinalIgnoreCase))
                    {
                        dataUri = pair.Value;
                        break;
                    }
                }
            }

            return TryParseSvgDataUri(dataUri, out svgData);
        }

        private static bool TryParseSvgDataUri(string dataUri, out DecodedImage svgData)
        {
            if (string.IsNullOrEmpty(dataUri))
            {
                svgData = null;
                return false;
            }

            string trimmed = dataUri.Trim();
            int index = trimmed.LastIndexOf(",", StringComparison.Ordinal);
            // Requires a comma and the text "base64" anywhere in the string, in any case. A data
            // URI without base64 is rejected.
            if ((index != -1) && (trimmed.IndexOf("base64", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                // Everything after the last comma is decoded. Malformed base64 makes
                // Convert.FromBase64String throw FormatException, and nothing here catches it.
                byte[] bytes = System.Convert.FromBase64String(trimmed.Substring(index + 1));
                // The image type is derived from the whole trimmed string through ColorParser.ce
                // and AnchorHelper.df, not fixed to SVG.
                GrapeCity.Documents.Excel.Drawing.ImageType imageType = GrapeCity.Documents.Excel.Drawing.AnchorHelper.df(ColorParser.ce(trimmed));
                svgData = new DecodedImage(bytes, imageType);
                return true;
            }

            svgData = null;
            return false;
        }

        private static string GetFileTypeFromSource(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return null;
            }

            // Uses the last dot: "a.b.png" gives "png", "notes." and "README" give null, and
            // ".gitignore" gives "gitignore". The result is lower-cased.
            int fileExtensionLastIndex = source.LastIndexOf('.');
            if ((fileExtensionLastIndex >= 0) && (fileExtensionLastIndex != (source.Length - 1)))
            {
                return source.Substring(fileExtensionLastIndex + 1).ToLowerInvariant();
            }

            return null;
        }

        private static GrapeCity.Documents.Excel.Drawing.ImageType? GetImageTypeFromExtension(string extension)
        {
            if (!string.IsNullOrEmpty(extension))
            {
                // Case-insensitive. "bmp" maps to PNG, and any unlisted or empty extension gives
                // null.
                switch (extension.ToLowerInvariant())
                {
                    case "png":
                    case "bmp":
                        return GrapeCity.Documents.Excel.Drawing.ImageType.PNG;
                    case "ico":
                        return GrapeCity.Documents.Excel.Drawing.ImageType.ICO;
                    case "jpg":
                        return GrapeCity.Documents.Excel.Drawing.ImageType.JPG;
                    case "jpeg":
                        return GrapeCity.Documents.Excel.Drawing.ImageType.JPEG;
                    case "gif":
                        return GrapeCity.Documents.Excel.Drawing.ImageType.GIF;
                    case "svg":
                        return GrapeCity.Documents.Excel.Drawing.ImageType.SVG;
                }
            }

            return null;
        }

        /// <summary>
        /// Immutable pair of decoded bytes and their image type, produced by TryParseSvgDataUri.
        /// </summary>
        private sealed class DecodedImage
        {
            private readonly byte[] m_data;
            private readonly GrapeCity.Documents.Excel.Drawing.ImageType m_type;

            public DecodedImage(byte[] data, GrapeCity.Documents.Excel.Drawing.ImageType type)
            {
                m_data = data;
                m_type = type;
            }

            public byte[] Data => m_data;

            public GrapeCity.Documents.Excel.Drawing.ImageType Type => m_type;
        }
    }
}
