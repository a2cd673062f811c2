using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// A page of a PDF document: its size (MediaBox, CropBox), rotation, resources and content
    /// streams. MediaBox, CropBox and Rotate are inherited from the page tree when the page has
    /// none of its own.
    /// </summary>
    public partial class Page : PdfDictWrapper
    {
        /// <summary>The default size of a page: Letter, in points.</summary>
        internal static readonly SizeF DefaultPageSize = new SizeF(612f, 792f);

        internal Page(IPdfDict dict) : base(dict ?? NewPageDict())
        {
        }

        private static IPdfDict NewPageDict()
        {
            // A page is an indirect object: the page tree refers to it, and so do its annotations (P).
            var dict = new PdfDictObject();
            dict.Set(PdfName.Std.Type, PdfName.Std.Page);
            return dict;
        }

        #region creation and paper sizes

        /// <summary>
        /// Makes a new page of the given size. A standard paper kind with the landscape flag is
        /// used as given; the size is kept as it is.
        /// </summary>
        internal static Page Create(SizeF size, PaperKind paperKind, bool landscape)
        {
            var page = new Page(null);
            page.MediaBox = new RectangleF(0, 0, size.Width, size.Height);
            return page;
        }

        /// <summary>Makes a new page of the given size in points.</summary>
        internal static Page Create(SizeF size)
        {
            var page = new Page(null);
            page.MediaBox = new RectangleF(0, 0, size.Width, size.Height);
            return page;
        }

        /// <summary>Makes a new portrait page of a standard paper size.</summary>
        internal static Page Create(PaperKind paperKind)
        {
            return Create(GetPaperSize(paperKind));
        }

        /// <summary>
        /// Gets the portrait size in points of a standard paper; Letter for a custom one.
        /// </summary>
        internal static SizeF GetPaperSize(PaperKind paperKind)
        {
            switch (paperKind)
            {
                case PaperKind.Letter: return new SizeF(612f, 792f);
                case PaperKind.Tabloid: return new SizeF(792f, 1224f);
                case PaperKind.Ledger: return new SizeF(1224f, 792f);
                case PaperKind.Legal: return new SizeF(612f, 1008f);
                case PaperKind.Statement: return new SizeF(396f, 612f);
                case PaperKind.Executive: return new SizeF(522f, 756f);
                case PaperKind.A3: return MmToPoints(297f, 420f);
                case PaperKind.A4: return MmToPoints(210f, 297f);
                case PaperKind.A5: return MmToPoints(148f, 210f);
                case PaperKind.B4: return MmToPoints(257f, 364f);
                case PaperKind.B5: return MmToPoints(182f, 257f);
                default: return DefaultPageSize;
            }
        }

        private static SizeF MmToPoints(float width, float height) => new SizeF(width * 72f / 25.4f, height * 72f / 25.4f);

        private static bool SameSize(SizeF a, SizeF b) => Math.Abs(a.Width - b.Width) < 1f && Math.Abs(a.Height - b.Height) < 1f;

        /// <summary>
        /// Finds the paper kind and orientation of a size: a standard paper in portrait or turned
        /// sideways, else Custom (and landscape when wider than high).
        /// </summary>
        internal static void SetPaperKind(SizeF size, ref PaperKind paperKind, ref bool landscape)
        {
            foreach (PaperKind kind in Enum.GetValues(typeof(PaperKind)))
            {
                if (kind == PaperKind.Custom)
                    continue;
                var paper = GetPaperSize(kind);
                if (SameSize(paper, size))
                {
                    paperKind = kind;
                    landscape = paper.Width > paper.Height;
                    return;
                }
                if (SameSize(new SizeF(paper.Height, paper.Width), size))
                {
                    paperKind = kind;
                    landscape = paper.Width < paper.Height;
                    return;
                }
            }
            paperKind = PaperKind.Custom;
            landscape = size.Width > size.Height;
        }

        /// <summary>
        /// Turns a size sideways when the orientation changes: width and height swap.
        /// </summary>
        internal static void SetLandscape(bool value, ref bool landscape, ref SizeF size)
        {
            if (landscape == value)
                return;
            landscape = value;
            size = new SizeF(size.Height, size.Width);
        }

        /// <summary>
        /// Sets a standard paper size, kept in the current orientation; Custom leaves the size as
        /// it is.
        /// </summary>
        internal static void SetSize(PaperKind value, ref PaperKind paperKind, ref bool landscape, ref SizeF size)
        {
            paperKind = value;
            if (value == PaperKind.Custom)
                return;
            var paper = GetPaperSize(value);
            size = landscape ? new SizeF(paper.Height, paper.Width) : paper;
        }

        #endregion

        #region boxes and rotation

        /// <summary>
        /// Gets an entry of the page or, when it has none, of the nearest page tree node above it.
        /// </summary>
        internal T GetInherited<T>(PdfName key) where T : class, IPdfObject
        {
            IPdfDict dict = m_PdfObject;
            // The depth limit guards against a Parent chain that loops.
            for (int depth = 0; dict != null && depth < 64; depth++)
            {
                var value = dict.Get<T>(key, true);
                if (value != null)
                    return value;
                dict = dict.Get<IPdfDict>(PdfName.Std.Parent, true);
            }
            return null;
        }

        private RectangleF? GetBox(PdfName key)
        {
            var array = GetInherited<IPdfArray>(key);
            if (array == null || array.Count() < 4)
                return null;
            float[] v = new float[4];
            for (int i = 0; i < 4; i++)
            {
                if (!array.TryGetFloat(i, out v[i]))
                    return null;
            }
            // The corners may be given in any order.
            float left = Math.Min(v[0], v[2]), right = Math.Max(v[0], v[2]);
            float bottom = Math.Min(v[1], v[3]), top = Math.Max(v[1], v[3]);
            return new RectangleF(left, bottom, right - left, top - bottom);
        }

        /// <summary>
        /// Gets or sets the media box: the whole page in default user space, with X and Y the
        /// lower left corner (PDF coordinates, y up).
        /// </summary>
        public RectangleF MediaBox
        {
            get => GetBox(PdfName.Std.MediaBox) ?? new RectangleF(PointF.Empty, DefaultPageSize);
            set => m_PdfObject.Set(PdfName.Std.MediaBox, new PdfArray(value.Left, value.Top, value.Right, value.Bottom));
        }

        /// <summary>
        /// Gets or sets the crop box: the part of the page that is shown; the media box when the
        /// page has none. Only the part inside the media box counts.
        /// </summary>
        public RectangleF CropBox
        {
            get
            {
                var media = MediaBox;
                var crop = GetBox(PdfName.Std.CropBox);
                if (crop == null)
                    return media;
                var r = RectangleF.Intersect(crop.Value, media);
                return r.Width > 0 && r.Height > 0 ? r : media;
            }
            set => m_PdfObject.Set(PdfName.Std.CropBox, new PdfArray(value.Left, value.Top, value.Right, value.Bottom));
        }

        /// <summary>
        /// Gets or sets the clockwise rotation of the page when shown, in degrees: 0, 90, 180 or
        /// 270. Other multiples of 90 are brought into that range.
        /// </summary>
        public int Rotate
        {
            get
            {
                var n = GetInherited<IPdfNumber>(PdfName.Std.Rotate);
                int r = n == null ? 0 : n.AsInt();
                r %= 360;
                if (r < 0)
                    r += 360;
                return r - r % 90;
            }
            set => m_PdfObject.SetInt(PdfName.Std.Rotate, value, 0);
        }

        /// <summary>
        /// Gets or sets the size of the page in points (of its media box).
        /// </summary>
        public SizeF Size
        {
            get => MediaBox.Size;
            set
            {
                var box = MediaBox;
                MediaBox = new RectangleF(box.Location, value);
            }
        }

        /// <summary>
        /// Gets the size of the shown page (crop box, turned by the rotation) in pixels at the
        /// given resolutions.
        /// </summary>
        public SizeF GetRenderSize(float dpiX, float dpiY)
        {
            var crop = CropBox;
            bool sideways = Rotate == 90 || Rotate == 270;
            float w = sideways ? crop.Height : crop.Width;
            float h = sideways ? crop.Width : crop.Height;
            return new SizeF(w * dpiX / 72f, h * dpiY / 72f);
        }

        /// <summary>
        /// Gets the matrix from default user space (points, origin at the lower left, y up) to
        /// the device space of <see cref="GetRenderSize"/> (pixels, origin at the top left of the
        /// shown page, y down). With ignoreRotation the page's rotation is left out.
        /// </summary>
        public Matrix3x2 GetUserToDeviceMatrix(float dpiX, float dpiY, bool ignoreRotation)
        {
            var crop = CropBox;
            // Move the crop box to the origin and flip y, so that its top left corner is (0, 0).
            var m = Matrix3x2.CreateTranslation(-crop.Left, -(crop.Top + crop.Height)) * new Matrix3x2(1, 0, 0, -1, 0, 0);
            int rotate = ignoreRotation ? 0 : Rotate;
            // y runs down, so a positive angle turns clockwise as seen; each case moves the turned
            // box back to start at the origin.
            switch (rotate)
            {
                case 90:
                    m *= new Matrix3x2(0, 1, -1, 0, crop.Height, 0);
                    break;
                case 180:
                    m *= new Matrix3x2(-1, 0, 0, -1, crop.Width, crop.Height);
                    break;
                case 270:
                    m *= new Matrix3x2(0, -1, 1, 0, 0, crop.Width);
                    break;
            }
            return m * Matrix3x2.CreateScale(dpiX / 72f, dpiY / 72f);
        }

        #endregion
    }
}
