/*
 * Renders a cell that holds a rich value. It first adds the base shapes (skipped for
 * black-and-white or draft printing), the background text and the background picture. When the
 * value is a CellValue2, it adds an optional icon and the value's UniqueName as text. The icon is
 * drawn only when the cell is not rotated and RichValueHelper returns a non-empty icon name.
 * IconShapeFactory builds the icon from stroked line paths scaled into the icon bounds: a map
 * outline for "Map" and a building outline for any other name. iconDrawn is true while the text
 * shape is built, so the AdjustBoundsForAlignment override reserves room for the icon; it is reset
 * afterwards.
 */
using System;
using System.Linq;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class NamedItemLayout : CellIconRenderer
    {
        /// <summary>
        /// Set only between adding the icon and finishing CreateTextShape in RenderCellShapes.
        /// AdjustBoundsForAlignment reads it.
        /// </summary>
        private bool iconDrawn;
        public NamedItemLayout(CellContext context, PageSettings settings) : base(context, settings)
        {
        }

        protected override void RenderCellShapes()
        {
            var result = new DeferredTransform();
            // A cell with no rows or columns to fill gets no content at all, not even a
            // background.
            if (FillRowCount < 1 || FillColumnCount < 1)
            {
                Content = null;
                return;
            }
            // The empty branch skips the base shapes for black-and-white and draft output. The
            // background text and picture below are still added in every case.
            if (PageOptions.BlackAndWhite || PageOptions.Draft) { }
            else
            {
                var shapes = base.BuildShapes();
                if (shapes != null)
                {
                    result.Children.Add(shapes);
                }
            }
            AddBackgroundText(result);
            AddBackgroundPicture(result);
            var richValue = CellValue as CellValue2;
            if (richValue == null)
            {
                Content = result;
                return;
            }
            else
            {
                CustomProperty2 property;
                string uniqueName;
                // A missing UniqueName gives an empty string. The cast expects the property's
                // value to be a string.
                if (richValue.TryGetProperty("UniqueName", out property, out var value))
                {
                    uniqueName = (string)value;
                }
                else
                {
                    uniqueName = string.Empty;
                }
                string iconName = RichValueHelper.GetIconName(richValue);
                var contentBounds = GetContentBounds();

                // A null Format or a null Alignment counts as no rotation, so the icon can still
                // be drawn.
                if ((Format == null || Format.Alignment == null || Format.Alignment.Rotation == 0) && !string.IsNullOrEmpty(iconName))
                {
                    var iconBounds = GetIconBounds(contentBounds);
                    var iconColor = GetIconColor();

                    var icon = IconShapeFactory.CreateShapeFor(iconName, iconBounds, iconColor);
                    if (icon != null)
                    {
                        result.Children.Add(icon);
                        iconDrawn = true;
                    }
                }

                var textShape = CreateTextShape(this, uniqueName);
                if (textShape != null)
                {
                    result.Children.Add(textShape);
                }
                // Reset right after the text is built, so later AdjustBoundsForAlignment calls
                // outside this render do not reserve icon space.
                iconDrawn = false;
                Content = result;
            }
        }

        /// <summary>
        /// Reserves icon space when either the caller asks for it or an icon was drawn in the
        /// current render.
        /// </summary>
        protected override RectF AdjustBoundsForAlignment(RectF bounds, MeasuredSize size, HorizontalAlignment horizontal, VerticalAlignment vertical, double offset, int indent, bool reserveIcon)
        {
            return base.AdjustBoundsForAlignment(bounds, size, horizontal, vertical, offset, indent, reserveIcon || iconDrawn);
        }

        /// <summary>
        /// The scale is max(10, font size) / 11, and the icon is a square 12 * scale wide with a
        /// margin of 2 * scale. A font size of 22 gives a 24-wide icon with a margin of 4. The left
        /// edge is always bounds.X plus the margin. Vertically, Center centres the icon, Bottom,
        /// Justify and Distributed put it at the bottom, and any other value keeps it at the top.
        /// </summary>
        private RectF GetIconBounds(RectF bounds)
        {
            var format = ResolveFormat(this);
            var scale = Math.Max(10, format.Font.Size) / 11;
            var width = 12 * scale;
            var height = width;
            var margin = 2 * scale;
            var left = bounds.X + margin;
            var top = bounds.Y + margin;
            var alignment = new BorderStyle();
            if (format.Alignment != null)
            {
                alignment = format.Alignment;
            }
            var vertical = alignment.Vertical;
            if (vertical == VerticalAlignment.Center)
            {
                top = bounds.Y + bounds.Height / 2 - height / 2;
            }
            else if (vertical == VerticalAlignment.Bottom || vertical == VerticalAlignment.Justify || vertical == VerticalAlignment.Distributed)
            {
                top = bounds.Y + bounds.Height - height - margin;
            }
            return new RectF(left, top, width, height);
        }

        /// <summary>
        /// The icon uses the cell font's colour, passed through ApplyBlackAndWhite like the text.
        /// </summary>
        private ColorValue GetIconColor()
        {
            var format = ResolveFormat(this);
            return ApplyBlackAndWhite(Book.Context.GetColor(format.Font.Color));
        }
    }

    /// <summary>
    /// iconName must be non-null, because Equals is called on it; the only caller shown checks it
    /// first. Bounds with zero or negative width or height give null.
    /// </summary>
    internal static class IconShapeFactory
    {
        internal static RenderItem CreateShapeFor(string iconName, RectF bounds, ColorValue color)
        {
            if (bounds.Width <= 0 || bounds.Height <= 0)
                return null;
            if (iconName.Equals("Map"))
            {
                return CreateMapShape(bounds, color);
            }
            else
            {
                return CreateBuildingShape(bounds, color);
            }
        }

        /// <summary>
        /// A closed eight-point zigzag outline, closed by repeating the first point, plus two
        /// vertical fold lines. All points are fractions of the bounds.
        /// </summary>
        private static RenderItem CreateMapShape(RectF bounds, ColorValue color)
        {
            var geometry = CreateGeometry(bounds, color);
            double x = bounds.X, y = bounds.Y, w = bounds.Width, h = bounds.Height;
            geometry.Paths.Add(CreatePath(MakePoint(x + w * 0.12, y + h * 0.22), MakePoint(x + w * 0.38, y + h * 0.12), MakePoint(x + w * 0.62, y + h * 0.22), MakePoint(x + w * 0.88, y + h * 0.12), MakePoint(x + w * 0.88, y + h * 0.78), MakePoint(x + w * 0.62, y + h * 0.88), MakePoint(x + w * 0.38, y + h * 0.78), MakePoint(x + w * 0.12, y + h * 0.88), MakePoint(x + w * 0.12, y + h * 0.22)));
            geometry.Paths.Add(CreatePath(MakePoint(x + w * 0.38, y + h * 0.12), MakePoint(x + w * 0.38, y + h * 0.78)));
            geometry.Paths.Add(CreatePath(MakePoint(x + w * 0.62, y + h * 0.22), MakePoint(x + w * 0.62, y + h * 0.88)));
            return geometry;
        }

        /// <summary>
        /// A triangular roof closed by repeating its first point, two horizontal beams, a base
        /// line, and four vertical columns between the beams.
        /// </summary>
        private static RenderItem CreateBuildingShape(RectF bounds, ColorValue color)
        {
            var geometry = CreateGeometry(bounds, color);
            double x = bounds.X, y = bounds.Y, w = bounds.Width, h = bounds.Height;
            geometry.Paths.Add(CreatePath(MakePoint(x + w * 0.12, y + h * 0.34), MakePoint(x + w * 0.5, y + h * 0.12), MakePoint(x + w * 0.88, y + h * 0.34), MakePoint(x + w * 0.12, y + h * 0.34)));
            geometry.Paths.Add(CreatePath(MakePoint(x + w * 0.18, y + h * 0.42), MakePoint(x + w * 0.82, y + h * 0.42)));
            geometry.Paths.Add(CreatePath(MakePoint(x + w * 0.18, y + h * 0.78), MakePoint(x + w * 0.82, y + h * 0.78)));
            geometry.Paths.Add(CreatePath(MakePoint(x + w * 0.14, y + h * 0.88), MakePoint(x + w * 0.86, y + h * 0.88)));
            geometry.Paths.Add(CreatePath(MakePoint(x + w * 0.28, y + h * 0.42), MakePoint(x + w * 0.28, y + h * 0.78)));
            geometry.Paths.Add(CreatePath(MakePoint(x + w * 0.42, y + h * 0.42), MakePoint(x + w * 0.42, y + h * 0.78)));
            geometry.Paths.Add(CreatePath(MakePoint(x + w * 0.58, y + h * 0.42), MakePoint(x + w * 0.58, y + h * 0.78)));
            geometry.Paths.Add(CreatePath(MakePoint(x + w * 0.72, y + h * 0.42), MakePoint(x + w * 0.72, y + h * 0.78)));
            return geometry;
        }

        /// <summary>
        /// Every icon path shares one solid line of width 0.75 in the given colour, framed to the
        /// icon bounds.
        /// </summary>
        private static CustomGeometryModel CreateGeometry(RectF bounds, ColorValue color)
        {
            var lineStyle = new LineStyleModel();
            var geometry = new CustomGeometryModel { Frame = bounds, Line = new Drawing.LineFormatModel(lineStyle, null, null) };
            geometry.Line.Solid();
            geometry.Line.Color.RGB = color;
            geometry.LineWidth = 0.75;
            return geometry;
        }

        /// <summary>
        /// The first point is a MoveTo and each later point a line to it. Paths are stroked and
        /// never filled, and coordinates pass through MathUtil.ToCoordinate.
        /// </summary>
        private static GeometryPathModel CreatePath(params Tuple<double, double>[] points)
        {
            var path = new GeometryPathModel();
            path.Fill = Drawing.OOModels.FillModes.none;
            path.Stroke = true;
            for (int i = 0; i < points.Length; i++)
            {
                path.Commands.Add(new PointCommandModel { X = MathUtil.ToCoordinate(points[i].Item1), Y = MathUtil.ToCoordinate(points[i].Item2), Command = i == 0 ? PathCommand.MoveTo : PathCommand.LnTo });
            }
            return path;
        }

        private static Tuple<double, double> MakePoint(double x, double y)
        {
            return new Tuple<double, double>(x, y);
        }
    }
}
