using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal partial class DrawingPartWriter
    {
        /// <summary>Writes a position in EMUs (a:off, xdr:pos), as j writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, PointOffset offset) => WriteOffset(writer, prefix, localName, ns, offset);

        /// <summary>Writes a size in EMUs (a:ext, xdr:ext), as WriteExtent writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, SizeExtent extent) => WriteExtent(writer, prefix, localName, ns, extent);

        /// <summary>Writes a no-fill (a:noFill), as WriteNoFill writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, AxisLineFormat noFill) => WriteNoFill(writer, prefix, localName, ns, noFill);

        /// <summary>Writes a group fill (a:grpFill), as WriteGroupFill writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, GroupFill groupFill) => WriteGroupFill(writer, prefix, localName, ns, groupFill);

        /// <summary>Writes a solid fill (a:solidFill), as WriteSolidFill writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, ColorReference solidFill) => WriteSolidFill(writer, prefix, localName, ns, solidFill);

        /// <summary>Writes a pattern fill (a:pattFill), as WritePatternFill writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, GradientFillModel patternFill) => WritePatternFill(writer, prefix, localName, ns, patternFill);

        /// <summary>Writes a gradient fill (a:gradFill), as WriteGradientFill writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, GradientFillProperties gradientFill) => WriteGradientFill(writer, prefix, localName, ns, gradientFill);
    }
}
