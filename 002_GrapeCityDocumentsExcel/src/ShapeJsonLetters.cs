using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The letters the shape and picture JSON writers (ShapeSerializer, PictureSerializer) read the
    /// shape model by; each stands on the shape classes under its full name.
    /// </summary>
    internal static class ShapeJsonLetters
    {
        extension(ShapeCollection shapes)
        {
            /// <summary>Numbers the shapes' z-order from the bottom up, as the part writer does before it writes them (ResetZOrderAscending).</summary>
            public void u() => shapes.ResetZOrderAscending();
        }

        extension(Shape2 shape)
        {
            /// <summary>The shape's anchor as the drawing part has it (BuildModel).</summary>
            public Drawing.OOModels.DrawingAnchor ToModel(ICultureProvider context, bool reuse) => shape.BuildModel(context, reuse);

            /// <summary>The shape's left edge: the widths of the columns before it plus its offset (SumColumnWidthsToLeft).</summary>
            public double ak(AnchorCollection<double> columns) => shape.SumColumnWidthsToLeft(columns);

            /// <summary>The shape's right edge (SumColumnWidthsToRightEdge).</summary>
            public double al(AnchorCollection<double> columns) => shape.SumColumnWidthsToRightEdge(columns);

            /// <summary>The shape's top edge (SumRowHeightsToTop).</summary>
            public double aj(AnchorCollection<double> rows) => shape.SumRowHeightsToTop(rows);

            /// <summary>The shape's bottom edge (SumRowHeightsToBottom).</summary>
            public double ai(AnchorCollection<double> rows) => shape.SumRowHeightsToBottom(rows);
        }

        extension(PictureShape picture)
        {
            /// <summary>Puts a new picture in the shape, named and placed anew (Reinitialize).</summary>
            public void h(IDrawingHost sheet, string name, System.IO.Stream stream, ImageType imageType, RectD bounds, AnchorCollection<double> columns, AnchorCollection<double> rows)
                => picture.Reinitialize(sheet, name, stream, imageType, new Box(bounds.X, bounds.Y, bounds.Width, bounds.Height), columns, rows);
        }

        extension(Drawing.PictureFormat picture)
        {

            /// <summary>The picture's blip fill as the part has it: its crop is the source rectangle (BuildModel).</summary>
            public BlipFill azu(ICultureProvider context, bool clone) => picture.BuildModel(context, clone);

            /// <summary>Crops the picture by a source rectangle (ApplySourceRect).</summary>
            public void ad(SrcRectangle sourceRectangle) => picture.ApplySourceRect(sourceRectangle);
        }
    }
}
