using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal partial class DrawingPartWriter
    {
        /// <summary>Writes a position in EMUs (a:off, xdr:pos), as j writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, PointOffset offset) => j(writer, prefix, localName, ns, offset);

        /// <summary>Writes a size in EMUs (a:ext, xdr:ext), as k writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, SizeExtent extent) => k(writer, prefix, localName, ns, extent);

        /// <summary>Writes a no-fill (a:noFill), as jj writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, AxisLineFormat noFill) => jj(writer, prefix, localName, ns, noFill);

        /// <summary>Writes a group fill (a:grpFill), as jw writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, GroupFill groupFill) => jw(writer, prefix, localName, ns, groupFill);

        /// <summary>Writes a solid fill (a:solidFill), as jk writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, ColorReference solidFill) => jk(writer, prefix, localName, ns, solidFill);

        /// <summary>Writes a pattern fill (a:pattFill), as jv writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, GradientFillModel patternFill) => jv(writer, prefix, localName, ns, patternFill);

        /// <summary>Writes a gradient fill (a:gradFill), as jp writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, GradientFillProperties gradientFill) => jp(writer, prefix, localName, ns, gradientFill);
    }
}
