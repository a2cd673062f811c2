/*
 * Shape contract adding line, style, visibility and fill flags, geometry, connector ends and
 * adjustment values; it inherits IShapeFormatting both directly and through IShapeEffects.
 */
using GrapeCity.Documents.Word;
using System.Collections.Generic;

namespace GrapeCity.Documents.Fields
{
    internal interface IShape : IShapeEffects, IShapeFormatting
    {
        LineFormat Line { get; }

        ShapeStyle Style { get; }

        bool IsLineVisible { get; }

        bool IsFilled { get; }

        GeometryType GeometryType { get; set; }

        ClonedElement ConnectorStart { get; set; }

        ClonedElement ConnectorEnd { get; set; }

        List<int> Adjustments { get; set; }
    }
}
