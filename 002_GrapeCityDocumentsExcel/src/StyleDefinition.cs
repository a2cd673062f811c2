/*
 * Holds one style's settings as public fields that callers read and write directly: text values, a
 * position and size, first and last row and column bounds with offsets, scale factors and on/off
 * flags.
 */
namespace GrapeCity.Documents.Excel
{
    internal class StyleDefinition
    {
        public string Name = null;

        public string Label = null;

        public string Format = null;

        public string Pattern = null;

        /// <summary>
        /// Numeric fields have no initializer, so they start at zero.
        /// </summary>
        public double Left;

        public double Top;

        public double Width;

        public double Height;

        public bool IsVisible = false;

        public bool IsLocked = false;

        public int FirstRow;

        public int LastRow;

        public double OffsetX;

        public double OffsetY;

        public int FirstColumn;

        public int LastColumn;

        public double ScaleX;

        public double ScaleY;

        public bool IsHidden = false;

        public bool IsProtected = false;

        public bool IsEnabled = false;

        public bool IsSelected = false;

        public string Comment = null;

        public bool IsBold = false;
    }
}
