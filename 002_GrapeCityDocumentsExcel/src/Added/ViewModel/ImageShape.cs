using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// A picture of the page's render tree (a cell's picture, a background picture, a file upload's
    /// icon): the box it is laid out in (ey, also Frame), the clip (ex, also ClipBounds), its bytes
    /// (fa, also ImageData) or stream, its type (fl, also Kind), how it fills the box (fk), whether it
    /// is drawn in gray (ez) and whether it repeats as a background (fj).
    /// </summary>
    internal class ImageShape : RenderItem
    {
        public RectF? ex;

        public RectF ey;

        public bool ez;

        public byte[] fa;

        public bool fj;

        public ImageLayout fk;

        public ImageType fl;

        public MemoryStream ImageStream;

        public ImageShape(RectF frame)
            : base(false)
        {
            this.ey = frame;
        }

        public RectF Frame
        {
            get { return this.ey; }
            set { this.ey = value; }
        }

        public RectF ClipBounds
        {
            get { return this.ex ?? this.ey; }
            set { this.ex = value; }
        }

        public byte[] ImageData
        {
            get { return this.fa; }
            set { this.fa = value; }
        }

        public ImageType Kind
        {
            get { return this.fl; }
            set { this.fl = value; }
        }

        public override RenderItem Clone()
        {
            return (ImageShape)this.MemberwiseClone();
        }

        protected override void TranslateSelf(double w, double h)
        {
            this.ey.Offset(w, h);
            if (this.ex.HasValue)
            {
                RectF clip = this.ex.Value;
                clip.Offset(w, h);
                this.ex = clip;
            }
        }

        protected override void ScaleSelf(double w, double h)
        {
            this.ey.Scale(w, h);
            if (this.ex.HasValue)
            {
                RectF clip = this.ex.Value;
                clip.Scale(w, h);
                this.ex = clip;
            }
        }
    }

    /// <summary>
    /// A shape of the render tree drawn from outlines (an icon's arrow, a named item's mark): its box
    /// (h, also Frame), its outlines (gj, also Paths; kept relative to the box), the line it is
    /// stroked with (gk, or Line in the other version) and its width (gl, also LineWidth), and its fill (ak).
    /// </summary>
    internal class CustomGeometryModel : RenderItem
    {
        public RectF h;

        public List<GeometryPathModel> gj = new List<GeometryPathModel>();

        public GrapeCity.Documents.Excel.Drawing.ezc gk;

        public double gl;

        public GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat ak;

        public GrapeCity.Documents.Excel.Drawing.LineFormatModel Line;

        public CustomGeometryModel()
            : base(false)
        {
        }

        public RectF Frame
        {
            get { return this.h; }
            set { this.h = value; }
        }

        public List<GeometryPathModel> Paths
        {
            get { return this.gj; }
            set { this.gj = value; }
        }

        public double LineWidth
        {
            get { return this.gl; }
            set { this.gl = value; }
        }

        public override RenderItem Clone()
        {
            CustomGeometryModel copy = (CustomGeometryModel)this.MemberwiseClone();
            copy.gj = new List<GeometryPathModel>(this.gj);
            return copy;
        }

        protected override void TranslateSelf(double w, double h)
        {
            this.h.Offset(w, h);
        }

        protected override void ScaleSelf(double w, double h)
        {
            this.h.Scale(w, h);
        }
    }

    /// <summary>The corner box where the row and column headings of a printed page meet.</summary>
    internal class CornerHeaderBlock : LayoutBase
    {
    }
}

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>A picture of the workbook's image store (a cell's local or web image): its bytes and their content type (null: unknown).</summary>
    internal class ImageEntry
    {
        public ImageEntry(byte[] data, string contentType)
        {
            this.Data = data;
            this.ContentType = contentType;
        }

        public byte[] Data { get; }

        public string ContentType { get; }
    }
}
