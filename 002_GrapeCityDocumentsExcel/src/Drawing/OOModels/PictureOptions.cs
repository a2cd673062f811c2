namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// How a picture fills a bar or area series (c:pictureOptions): the faces it is put on (f
    /// front, g sides, h end), its layout (i) and, for a stacked and scaled picture, the units one
    /// picture stands for (j).
    /// </summary>
    internal class PictureOptions
    {
        /// <summary>applyToFront</summary>
        public BooleanValue f;
        /// <summary>applyToSides</summary>
        public BooleanValue g;
        /// <summary>applyToEnd</summary>
        public BooleanValue h;
        /// <summary>pictureFormat</summary>
        public PictureFormat i;
        /// <summary>pictureStackUnit</summary>
        public PictureStackUnit j;
    }

    /// <summary>pictureFormat (CT_PictureFormat: val).</summary>
    internal class PictureFormat
    {
        public PictureLayoutKind b = PictureLayoutKind.stretch;

        public static explicit operator PictureFormat(PictureLayoutKind value) => new PictureFormat { b = value };
    }

    /// <summary>How a picture fills its bar or area (ST_PictureFormat).</summary>
    internal enum PictureLayoutKind
    {
        stretch,
        stack,
        stackScale,
    }

    /// <summary>pictureStackUnit (CT_PictureStackUnit: val, the units one picture stands for).</summary>
    internal class PictureStackUnit
    {
        public double b = 1;

        public static explicit operator PictureStackUnit(double value) => new PictureStackUnit { b = value };
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The shape of the bars or columns of a 3-D bar or column chart.</summary>
    public enum BarShape
    {
        /// <summary>A box.</summary>
        Box,
        /// <summary>A pyramid coming to a point at the value.</summary>
        PyramidToPoint,
        /// <summary>A pyramid cut off at the value.</summary>
        PyramidToMax,
        /// <summary>A cylinder.</summary>
        Cylinder,
        /// <summary>A cone coming to a point at the value.</summary>
        ConeToPoint,
        /// <summary>A cone cut off at the value.</summary>
        ConeToMax,
    }
}
