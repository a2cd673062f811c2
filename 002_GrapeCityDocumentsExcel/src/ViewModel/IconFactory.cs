using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The drawings of the icons of the icon set rules (b: the icon of a set at an index, 0 for the
    /// lowest values, in a box): arrows pointing from down (lowest) to up (highest), flags, traffic
    /// lights and signs as coloured discs, symbols, rating bars, quarters of a disc, stars,
    /// triangles and boxes. Colours go from red (lowest) over yellow to green (highest); the gray
    /// sets are gray, red-to-black goes from black to red.
    /// </summary>
    internal static class IconFactory
    {
        private static readonly ColorValue Red = ColorValue.FromRgb(0xE0, 0x40, 0x30);
        private static readonly ColorValue Yellow = ColorValue.FromRgb(0xF0, 0xB0, 0x20);
        private static readonly ColorValue Green = ColorValue.FromRgb(0x30, 0xA0, 0x50);
        private static readonly ColorValue Gray = ColorValue.FromRgb(0x80, 0x80, 0x80);
        private static readonly ColorValue LightGray = ColorValue.FromRgb(0xD9, 0xD9, 0xD9);
        private static readonly ColorValue Blue = ColorValue.FromRgb(0x40, 0x70, 0xC0);
        private static readonly ColorValue Gold = ColorValue.FromRgb(0xF0, 0xC0, 0x20);

        /// <summary>The icon at index (0 the lowest) of an icon set, drawn in bounds and clipped to them.</summary>
        public static ClippedGroupShape DrawIcon(IconSetType2 iconSet, int index, RectD bounds)
        {
            ClippedGroupShape group = new ClippedGroupShape { Clip = bounds };
            int count = Count(iconSet);
            if (count == 0)
            {
                return group;
            }
            index = Math.Max(0, Math.Min(count - 1, index));
            List<RichTextNode> shapes = group.Shapes;
            switch (iconSet)
            {
                case IconSetType2.Icon3Arrows:
                case IconSetType2.Icon4Arrows:
                case IconSetType2.Icon5Arrows:
                    AddArrow(shapes, bounds, index, count, LevelColor(index, count));
                    break;
                case IconSetType2.Icon3ArrowsGray:
                case IconSetType2.Icon4ArrowsGray:
                case IconSetType2.Icon5ArrowsGray:
                    AddArrow(shapes, bounds, index, count, Gray);
                    break;
                case IconSetType2.Icon3Flags:
                    AddFlag(shapes, bounds, LevelColor(index, count));
                    break;
                case IconSetType2.Icon4RedToBlack:
                    // From black (lowest) to red (highest).
                    double share = (double)index / (count - 1);
                    shapes.Add(Disc(bounds, Mix(ColorValue.FromRgb(0x20, 0x20, 0x20), Red, share)));
                    break;
                case IconSetType2.Icon3Signs:
                    AddSign(shapes, bounds, index, LevelColor(index, count));
                    break;
                case IconSetType2.Icon3Symbols:
                case IconSetType2.Icon3Symbols2:
                    if (iconSet == IconSetType2.Icon3Symbols)
                    {
                        shapes.Add(Disc(bounds, LevelColor(index, count)));
                    }
                    AddSymbolMark(shapes, bounds, index, iconSet == IconSetType2.Icon3Symbols ? ColorValue.White : LevelColor(index, count));
                    break;
                case IconSetType2.Icon4Rating:
                case IconSetType2.Icon5Rating:
                    AddRating(shapes, bounds, index, count);
                    break;
                case IconSetType2.Icon5Quarters:
                    AddQuarters(shapes, bounds, index, count);
                    break;
                case IconSetType2.Icon3Stars:
                    AddStar(shapes, bounds, index);
                    break;
                case IconSetType2.Icon3Triangles:
                    AddTriangle(shapes, bounds, index);
                    break;
                case IconSetType2.Icon5Boxes:
                    AddBoxes(shapes, bounds, index);
                    break;
                default:
                    // The traffic lights.
                    shapes.Add(Disc(bounds, LevelColor(index, count)));
                    break;
            }
            return group;
        }

        /// <summary>How many icons a set has (0 for none).</summary>
        private static int Count(IconSetType2 iconSet)
        {
            switch (iconSet)
            {
                case IconSetType2.Icon4Arrows:
                case IconSetType2.Icon4ArrowsGray:
                case IconSetType2.Icon4RedToBlack:
                case IconSetType2.Icon4Rating:
                case IconSetType2.Icon4TrafficLights:
                    return 4;
                case IconSetType2.Icon5Arrows:
                case IconSetType2.Icon5ArrowsGray:
                case IconSetType2.Icon5Rating:
                case IconSetType2.Icon5Quarters:
                case IconSetType2.Icon5Boxes:
                    return 5;
                case IconSetType2.IconNoIcons:
                case IconSetType2.CustomSet:
                    return 0;
                default:
                    return 3;
            }
        }

        /// <summary>Red for the lowest level, green for the highest, yellow between.</summary>
        private static ColorValue LevelColor(int index, int count)
        {
            if (index == 0)
            {
                return Red;
            }
            return index == count - 1 ? Green : Yellow;
        }

        private static ColorValue Mix(ColorValue from, ColorValue to, double share)
        {
            return ColorValue.FromRgb(
                (int)Math.Round(from.R + (to.R - from.R) * share),
                (int)Math.Round(from.G + (to.G - from.G) * share),
                (int)Math.Round(from.B + (to.B - from.B) * share));
        }

        private static EllipseShape Disc(RectD box, ColorValue color)
        {
            return new EllipseShape { Box = box, Color = color, Outlined = true };
        }

        private static PolygonShape Polygon(ColorValue color, params Point2D[] points)
        {
            return new PolygonShape { Points = points, Color = color };
        }

        /// <summary>A point of the box by its share of the width and the height (0,0 top left).</summary>
        private static Point2D At(RectD box, double x, double y)
        {
            return new Point2D(box.X + box.Width * x, box.Y + box.Height * y);
        }

        /// <summary>An arrow turned from down (lowest) over right (middle) to up (highest).</summary>
        private static void AddArrow(List<RichTextNode> shapes, RectD box, int index, int count, ColorValue color)
        {
            // The angle from pointing down (-90 degrees) to pointing up (90 degrees).
            double angle = (-90d + 180d * index / (count - 1)) * Math.PI / 180d;
            double cx = box.X + box.Width / 2d;
            double cy = box.Y + box.Height / 2d;
            double r = Math.Min(box.Width, box.Height) / 2d;
            // The arrow pointing right, in units of r around the centre: a shaft and a head.
            double[,] shape = { { -0.9, -0.2 }, { 0.1, -0.2 }, { 0.1, -0.6 }, { 0.9, 0d }, { 0.1, 0.6 }, { 0.1, 0.2 }, { -0.9, 0.2 } };
            Point2D[] points = new Point2D[shape.GetLength(0)];
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            for (int i = 0; i < points.Length; i++)
            {
                double x = shape[i, 0] * r;
                double y = shape[i, 1] * r;
                // The page's y grows downwards: up is a negative y.
                points[i] = new Point2D(cx + x * cos + y * sin, cy - x * sin + y * cos);
            }
            shapes.Add(Polygon(color, points));
        }

        private static void AddFlag(List<RichTextNode> shapes, RectD box, ColorValue color)
        {
            shapes.Add(new RectangleShape(new RectD(box.X + box.Width * 0.15, box.Y + box.Height * 0.1, box.Width * 0.08, box.Height * 0.85), ColorValue.Black, null));
            shapes.Add(Polygon(color, At(box, 0.23, 0.1), At(box, 0.9, 0.3), At(box, 0.23, 0.5)));
        }

        /// <summary>A red diamond (lowest), a yellow triangle, a green disc (highest).</summary>
        private static void AddSign(List<RichTextNode> shapes, RectD box, int index, ColorValue color)
        {
            if (index == 0)
            {
                shapes.Add(Polygon(color, At(box, 0.5, 0d), At(box, 1d, 0.5), At(box, 0.5, 1d), At(box, 0d, 0.5)));
            }
            else if (index == 1)
            {
                shapes.Add(Polygon(color, At(box, 0.5, 0.05), At(box, 1d, 0.95), At(box, 0d, 0.95)));
            }
            else
            {
                shapes.Add(Disc(box, color));
            }
        }

        /// <summary>A cross (lowest), an exclamation mark, a check mark (highest).</summary>
        private static void AddSymbolMark(List<RichTextNode> shapes, RectD box, int index, ColorValue color)
        {
            double width = Math.Max(1d, Math.Min(box.Width, box.Height) * 0.12);
            if (index == 0)
            {
                shapes.Add(PrintLayoutItems.MakeLine(box.X + box.Width * 0.3, box.Y + box.Height * 0.3, box.X + box.Width * 0.7, box.Y + box.Height * 0.7, color, width, null, box));
                shapes.Add(PrintLayoutItems.MakeLine(box.X + box.Width * 0.7, box.Y + box.Height * 0.3, box.X + box.Width * 0.3, box.Y + box.Height * 0.7, color, width, null, box));
            }
            else if (index == 1)
            {
                shapes.Add(PrintLayoutItems.MakeLine(box.X + box.Width * 0.5, box.Y + box.Height * 0.2, box.X + box.Width * 0.5, box.Y + box.Height * 0.6, color, width, null, box));
                shapes.Add(new RectangleShape(new RectD(box.X + box.Width * 0.5 - width / 2d, box.Y + box.Height * 0.7, width, width), color, box));
            }
            else
            {
                shapes.Add(PrintLayoutItems.MakeLine(box.X + box.Width * 0.25, box.Y + box.Height * 0.5, box.X + box.Width * 0.45, box.Y + box.Height * 0.7, color, width, null, box));
                shapes.Add(PrintLayoutItems.MakeLine(box.X + box.Width * 0.45, box.Y + box.Height * 0.7, box.X + box.Width * 0.75, box.Y + box.Height * 0.3, color, width, null, box));
            }
        }

        /// <summary>count - 1 bars rising left to right, index of them filled.</summary>
        private static void AddRating(List<RichTextNode> shapes, RectD box, int index, int count)
        {
            int bars = count - 1;
            double barWidth = box.Width / (bars * 2d - 1d);
            for (int i = 0; i < bars; i++)
            {
                double height = box.Height * (i + 1) / bars;
                RectD bar = new RectD(box.X + i * 2d * barWidth, box.Bottom - height, barWidth, height);
                shapes.Add(new RectangleShape(bar, i < index ? Blue : LightGray, box));
            }
        }

        /// <summary>A disc filled by index quarters (index 0 an empty disc, 4 a full one).</summary>
        private static void AddQuarters(List<RichTextNode> shapes, RectD box, int index, int count)
        {
            shapes.Add(new EllipseShape { Box = box, Color = ColorValue.Black, Width = 1d, Outlined = false });
            double share = (double)index / (count - 1);
            if (share <= 0d)
            {
                return;
            }
            if (share >= 1d)
            {
                shapes.Add(Disc(box, ColorValue.Black));
                return;
            }
            // The filled sector, from twelve o'clock clockwise.
            double cx = box.X + box.Width / 2d;
            double cy = box.Y + box.Height / 2d;
            int steps = Math.Max(2, (int)Math.Ceiling(32 * share));
            Point2D[] points = new Point2D[steps + 2];
            points[0] = new Point2D(cx, cy);
            for (int i = 0; i <= steps; i++)
            {
                double angle = 2d * Math.PI * share * i / steps;
                points[i + 1] = new Point2D(cx + Math.Sin(angle) * box.Width / 2d, cy - Math.Cos(angle) * box.Height / 2d);
            }
            shapes.Add(Polygon(ColorValue.Black, points));
        }

        /// <summary>An empty star (lowest), a half-filled one, a full one (highest).</summary>
        private static void AddStar(List<RichTextNode> shapes, RectD box, int index)
        {
            Point2D[] points = new Point2D[10];
            double cx = box.X + box.Width / 2d;
            double cy = box.Y + box.Height / 2d;
            for (int i = 0; i < 10; i++)
            {
                double r = (i % 2 == 0 ? 0.5 : 0.2) * Math.Min(box.Width, box.Height);
                double angle = Math.PI * i / 5d;
                points[i] = new Point2D(cx + Math.Sin(angle) * r, cy - Math.Cos(angle) * r);
            }
            shapes.Add(Polygon(index == 2 ? Gold : LightGray, points));
            if (index == 1)
            {
                // The left half gold: the star clipped to the left half of the box.
                ClippedGroupShape half = new ClippedGroupShape { Clip = new RectD(box.X, box.Y, box.Width / 2d, box.Height) };
                half.Shapes.Add(Polygon(Gold, (Point2D[])points.Clone()));
                shapes.Add(half);
            }
        }

        /// <summary>A red triangle down (lowest), a yellow bar, a green triangle up (highest).</summary>
        private static void AddTriangle(List<RichTextNode> shapes, RectD box, int index)
        {
            if (index == 0)
            {
                shapes.Add(Polygon(Red, At(box, 0.1, 0.25), At(box, 0.9, 0.25), At(box, 0.5, 0.85)));
            }
            else if (index == 1)
            {
                shapes.Add(new RectangleShape(new RectD(box.X + box.Width * 0.2, box.Y + box.Height * 0.4, box.Width * 0.6, box.Height * 0.2), Yellow, box));
            }
            else
            {
                shapes.Add(Polygon(Green, At(box, 0.1, 0.75), At(box, 0.9, 0.75), At(box, 0.5, 0.15)));
            }
        }

        /// <summary>Four small boxes in a square, index of them filled (top left, top right, bottom left, bottom right).</summary>
        private static void AddBoxes(List<RichTextNode> shapes, RectD box, int index)
        {
            double size = Math.Min(box.Width, box.Height) * 0.45;
            double gap = Math.Min(box.Width, box.Height) * 0.1;
            for (int i = 0; i < 4; i++)
            {
                RectD cell = new RectD(box.X + (i % 2) * (size + gap), box.Y + (i / 2) * (size + gap), size, size);
                shapes.Add(new RectangleShape(cell, i < index ? Blue : LightGray, box));
            }
        }
    }
}
