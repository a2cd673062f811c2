using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The shapes an HTML export puts in the table's cells: each shape is placed in the cell its
    /// top-left corner stands in (HasShapes: a cell holds shapes, GetShapes: the shapes of a cell), at the offset
    /// into that cell as fractions of the cell's width and height (GetOffset, by the shape's id), so the
    /// exporter can place it inside the cell whatever size the cell is written with. Shapes are
    /// told apart by their id in the drawing part (ShapeId, the exporter's z-index).
    /// </summary>
    internal class ImageShapeLayer
    {
        private readonly Dictionary<long, List<Drawing.Shape2>> shapesByCell = new Dictionary<long, List<Drawing.Shape2>>();
        private readonly Dictionary<int, PointD> offsets = new Dictionary<int, PointD>();

        /// <summary>
        /// Places the shapes on the sheet's cells (rows and columns measured as the PDF measures
        /// them). The grid and the merged-cell choice of the export do not move a shape's cell.
        /// </summary>
        public ImageShapeLayer(Worksheet2 sheet, List<Drawing.Shape2> shapes, PrintGrid grid, bool includeAutoMergedCells)
        {
            foreach (Drawing.Shape2 shape in shapes)
            {
                int row = sheet.GetRowAt(shape.Top, RenderTarget.Pdf, out double rowOffset);
                int column = sheet.GetColumnAt(shape.Left, RenderTarget.Pdf, out double columnOffset);
                long key = Key(row, column);
                if (!this.shapesByCell.TryGetValue(key, out List<Drawing.Shape2> list))
                {
                    list = new List<Drawing.Shape2>();
                    this.shapesByCell.Add(key, list);
                }
                list.Add(shape);
                double height = sheet.GetRowSum(row, 1, false);
                double width = sheet.GetColumnWidthInUnits(RenderTarget.Pdf, column, 1, false);
                this.offsets[shape.ShapeId] = new PointD(width > 0d ? columnOffset / width : 0d, height > 0d ? rowOffset / height : 0d);
            }
        }

        private static long Key(int row, int column)
        {
            return ((long)row << 16) | (uint)column;
        }

        /// <summary>Whether shapes stand in the cell.</summary>
        public bool HasShapes(int row, int column)
        {
            return this.shapesByCell.ContainsKey(Key(row, column));
        }

        /// <summary>The shapes that stand in the cell, in z-order (none when it holds none).</summary>
        public IEnumerable<Drawing.Shape2> GetShapes(int row, int column)
        {
            if (this.shapesByCell.TryGetValue(Key(row, column), out List<Drawing.Shape2> list))
            {
                return list;
            }
            return new List<Drawing.Shape2>();
        }

        /// <summary>
        /// The offset of the shape of that id into its cell, as fractions of the cell's width (X)
        /// and height (Y); 0, 0 for a shape the layer does not hold.
        /// </summary>
        public PointD GetOffset(int shapeId)
        {
            return this.offsets.TryGetValue(shapeId, out PointD offset) ? offset : new PointD(0d, 0d);
        }
    }
}
