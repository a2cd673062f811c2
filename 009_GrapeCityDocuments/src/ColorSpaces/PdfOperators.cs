using System.Text;

namespace GrapeCity.Documents.ColorSpaces
{
    /// <summary>
    /// The content stream operators that set a color of the device color spaces (PDF 1.7,
    /// table 74), as the bytes written: the lowercase ones set the fill (nonstroking) color, the
    /// uppercase ones the stroking color.
    /// </summary>
    internal static class PdfOperators
    {
        /// <summary>Sets the fill color in DeviceGray.</summary>
        public static readonly byte[] g = Encoding.ASCII.GetBytes("g");
        /// <summary>Sets the stroking color in DeviceGray.</summary>
        public static readonly byte[] G = Encoding.ASCII.GetBytes("G");
        /// <summary>Sets the fill color in DeviceRGB.</summary>
        public static readonly byte[] rg = Encoding.ASCII.GetBytes("rg");
        /// <summary>Sets the stroking color in DeviceRGB.</summary>
        public static readonly byte[] RG = Encoding.ASCII.GetBytes("RG");
        /// <summary>Sets the fill color in DeviceCMYK.</summary>
        public static readonly byte[] k = Encoding.ASCII.GetBytes("k");
        /// <summary>Sets the stroking color in DeviceCMYK.</summary>
        public static readonly byte[] K = Encoding.ASCII.GetBytes("K");
    }
}
