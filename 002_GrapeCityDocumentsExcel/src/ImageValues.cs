global using SparklineImageBase = GrapeCity.Documents.Excel.ImageBase;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A picture in a cell (the _localImage rich value): the picture it refers to (its
    /// _rvRel:LocalImageIdentifier), the calc origin, the alternative text, and how it is sized
    /// in the cell when shown.
    /// </summary>
    internal class LocalImageValue
    {
        /// <summary>_rvRel:LocalImageIdentifier</summary>
        public int d;
        /// <summary>CalcOrigin</summary>
        public int CalcOrigin;
        /// <summary>Text</summary>
        public string f;
        private int sizing;

        public int ImageId { get { return this.d; } set { this.d = value; } }

        public int Id { get { return this.d; } set { this.d = value; } }

        public string AltText { get { return this.f; } set { this.f = value; } }

        public int Sizing { get { return this.sizing; } set { this.sizing = value; } }

        public LocalImageValue Clone()
        {
            return (LocalImageValue)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// A picture from the web in a cell (the _webimage rich value, the IMAGE function's result):
    /// the web image it refers to, the calc origin, whether it was computed, how it is sized
    /// (3: by the custom height and width), the custom height and width, and the alternative
    /// text.
    /// </summary>
    internal class WebImageValue
    {
        /// <summary>WebImageIdentifier</summary>
        public int i;
        /// <summary>CalcOrigin</summary>
        public int CalcOrigin;
        /// <summary>ComputedImage</summary>
        public bool IsComputed;
        /// <summary>ImageSizing</summary>
        public int l;
        /// <summary>ImageHeight (sizing 3)</summary>
        public double? m;
        /// <summary>ImageWidth (sizing 3)</summary>
        public double? n;
        /// <summary>Text</summary>
        public string o;

        public int ImageId { get { return this.i; } set { this.i = value; } }

        public string AltText { get { return this.o; } set { this.o = value; } }

        public int Sizing { get { return this.l; } set { this.l = value; } }

        public double? Height { get { return this.m; } set { this.m = value; } }

        public double? Width { get { return this.n; } set { this.n = value; } }

        public WebImageValue Clone()
        {
            return (WebImageValue)this.MemberwiseClone();
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The base of the pictures a cell value can show (the sparkline image of the JSON cell
    /// model); SparklineInfoEx.cs's copy of the sparkline image names it SparklineImageBase.
    /// </summary>
    internal abstract class ImageBase
    {
    }
}
