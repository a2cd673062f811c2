/*
 * Models the SVG "rect" element, a geometry element with position, size, min/max size and
 * corner-radius attributes. All of them are registered on top of the geometry attribute table by
 * the static constructor. Each public nullable property exposes one raw attribute, with null
 * meaning absent. The internal Get...Value helpers supply geometry defaults: zero for position,
 * size and minimums, and Auto for maximums and radii. BuildPathData resolves and clamps the size,
 * derives the corner radii, and emits a closed path: either a four-corner outline or a rounded
 * outline with elliptical arcs.
 */
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Buffers;


namespace GrapeCity.Documents.Svg
{
    public class SvgRectElement : SvgGeometryElement
    {
        private static readonly Dictionary<string, System.Func<SvgAttribute>> _elementFactory;

        public const string SvgName = "rect";
        static SvgRectElement()
        {
            _elementFactory = CreateRectAttributeFactories();
        }

        #region IReadXml

        internal override void ReadAttributes(XmlReader reader, GcSvgDocument doc)
        {
            ReadXmlCore(reader, doc, _elementFactory);
        }

        internal override void ApplyAttributes()
        {
            WriteXmlCore(_elementFactory);
        }

        #endregion

        internal override SvgElement CloneElement()
        {
            return CopyTo(new SvgRectElement());
        }

        #region Constructor

        public SvgRectElement()
            : base(SvgElementType.Rectangle)
        { }

        #endregion

        #region SvgElement implemetation
        public override string ElementName { get { return SvgName; } }
        #endregion

        #region Element Definition

        /// <summary>
        /// Adds ten attributes to the geometry table: x, y, width, height, their min and max
        /// bounds, and the two corner radii.
        /// </summary>
        internal static Dictionary<string, System.Func<SvgAttribute>> CreateRectAttributeFactories()
        {
            var dict = SvgGeometryElement.GetElementFactory();

            SvgElement.AddSvgAttribute(dict, SvgAttributeType.X);
            SvgElement.AddSvgAttribute(dict, SvgAttributeType.Y);
            SvgElement.AddSvgAttribute(dict, SvgAttributeType.Width);
            SvgElement.AddSvgAttribute(dict, SvgAttributeType.Height);
            SvgElement.AddSvgAttribute(dict, SvgAttributeType.MinWidth);
            SvgElement.AddSvgAttribute(dict, SvgAttributeType.MaxWidth);
            SvgElement.AddSvgAttribute(dict, SvgAttributeType.MinHeight);
            SvgElement.AddSvgAttribute(dict, SvgAttributeType.MaxHeight);
            SvgElement.AddSvgAttribute(dict, SvgAttributeType.RadiusX);
            SvgElement.AddSvgAttribute(dict, SvgAttributeType.RadiusY);

            return dict;
        }

        #endregion

        #region SVG Attributes

        /// <summary>
        /// Every setter in this class follows one pattern. Null detaches the attribute, and any
        /// other value goes to an existing or newly created LengthAttribute. NotifyChanges runs
        /// afterwards in both cases.
        /// </summary>
        public SvgLength? X
        {
            get
            {
                return (GetAttribute(SvgAttributeType.X) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.X);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.X)).Value = value.Value;
                }

                NotifyChanges();
            }
        }

        /// <summary>
        /// A missing x falls back to zero, as does y below.
        /// </summary>
        internal SvgLength GetXValue()
        {
            return (GetAttribute(SvgAttributeType.X) as LengthAttribute)?.Value
                    ?? SvgLength.Zero;
        }

        public SvgLength? Y
        {
            get
            {
                return (GetAttribute(SvgAttributeType.Y) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.Y);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.Y)).Value = value.Value;
                }

                NotifyChanges();
            }
        }


        internal SvgLength GetYValue()
        {
            return (GetAttribute(SvgAttributeType.Y) as LengthAttribute)?.Value
                    ?? SvgLength.Zero;
        }

        public SvgLength? Width
        {
            get
            {
                return (GetAttribute(SvgAttributeType.Width) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.Width);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.Width)).Value = value.Value;
                }

                NotifyChanges();
            }
        }

        /// <summary>
        /// A width in Auto units is treated like a missing width and becomes zero, so an auto-sized
        /// rect has no width unless MinWidth raises it.
        /// </summary>
        internal SvgLength GetWidthValue()
        {
            if ((GetAttribute(SvgAttributeType.Width) as LengthAttribute)?.Value is SvgLength width)
            {
                if (width.Units != SvgLengthUnits.Auto)
                {
                    return width;
                }
            }
            return SvgLength.Zero;
        }

        public SvgLength? Height
        {
            get
            {
                return (GetAttribute(SvgAttributeType.Height) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.Height);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.Height)).Value = value.Value;
                }

                NotifyChanges();
            }
        }

        /// <summary>
        /// Same rule as width: an Auto or missing height becomes zero.
        /// </summary>
        internal SvgLength GetHeightValue()
        {
            if ((GetAttribute(SvgAttributeType.Height) as LengthAttribute)?.Value is SvgLength height)
            {
                if (height.Units != SvgLengthUnits.Auto)
                {
                    return height;
                }
            }
            return SvgLength.Zero;
        }

        public SvgLength? MinWidth
        {
            get
            {
                return (GetAttribute(SvgAttributeType.MinWidth) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.MinWidth);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.MinWidth)).Value = value.Value;
                }

                NotifyChanges();
            }
        }

        /// <summary>
        /// A missing minimum is zero, which only ever raises a negative size.
        /// </summary>
        internal SvgLength GetMinWidthValue()
        {
            return (GetAttribute(SvgAttributeType.MinWidth) as LengthAttribute)?.Value
                    ?? SvgLength.Zero;
        }

        public SvgLength? MaxWidth
        {
            get
            {
                return (GetAttribute(SvgAttributeType.MaxWidth) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.MaxWidth);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.MaxWidth)).Value = value.Value;
                }

                NotifyChanges();
            }
        }

        /// <summary>
        /// A missing maximum returns Auto, which BuildPathData reads as no upper limit rather than
        /// as a zero cap.
        /// </summary>
        internal SvgLength GetMaxWidthValue()
        {
            return (GetAttribute(SvgAttributeType.MaxWidth) as LengthAttribute)?.Value
                ?? SvgLength.Auto;
        }

        public SvgLength? MinHeight
        {
            get
            {
                return (GetAttribute(SvgAttributeType.MinHeight) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.MinHeight);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.MinHeight)).Value = value.Value;
                }

                NotifyChanges();
            }
        }

        internal SvgLength GetMinHeightValue()
        {
            return (GetAttribute(SvgAttributeType.MinHeight) as LengthAttribute)?.Value
                    ?? SvgLength.Zero;
        }

        public SvgLength? MaxHeight
        {
            get
            {
                return (GetAttribute(SvgAttributeType.MaxHeight) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.MaxHeight);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.MaxHeight)).Value = value.Value;
                }

                NotifyChanges();
            }
        }

        internal SvgLength GetMaxHeightValue()
        {
            return (GetAttribute(SvgAttributeType.MaxHeight) as LengthAttribute)?.Value
                ?? SvgLength.Auto;
        }

        public SvgLength? RadiusX
        {
            get
            {
                return (GetAttribute(SvgAttributeType.RadiusX) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.RadiusX);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.RadiusX)).Value = value.Value;
                }

                NotifyChanges();
            }
        }

        /// <summary>
        /// A missing radius returns Auto, which BuildPathData reads as "take the other radius"
        /// rather than as zero.
        /// </summary>
        internal SvgLength GetRadiusXValue()
        {
            return (GetAttribute(SvgAttributeType.RadiusX) as LengthAttribute)?.Value
                    ?? SvgLength.Auto;
        }

        public SvgLength? RadiusY
        {
            get
            {
                return (GetAttribute(SvgAttributeType.RadiusY) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.RadiusY);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.RadiusY)).Value = value.Value;
                }

                NotifyChanges();
            }
        }

        internal SvgLength GetRadiusYValue()
        {
            return (GetAttribute(SvgAttributeType.RadiusY) as LengthAttribute)?.Value
                ?? SvgLength.Auto;
        }


        #endregion

        #region geometry

        /// <summary>
        /// Size resolution applies the maximum before the minimum, so the minimum wins when the two
        /// conflict. Example: width 50, max-width 40 and min-width 45 go 50 to 40 to 45.
        /// </summary>
        internal override SvgPathData BuildPathData(LayoutContext context, bool fullDefinition)
        {
            float width = GetWidthValue().UserValue(context, LengthAxis.X);
            float height = GetHeightValue().UserValue(context, LengthAxis.Y);

            SvgLength maxW = GetMaxWidthValue();
            if (maxW.Units != SvgLengthUnits.Auto)
            {
                float maxWidth = maxW.UserValue(context, LengthAxis.X);
                if (width > maxWidth)
                {
                    width = maxWidth;
                }
            }

            SvgLength maxH = GetMaxHeightValue();
            // Same as width: with max-height Auto or missing, the height is not capped.
            if (maxH.Units != SvgLengthUnits.Auto)
            {
                float maxHeight = maxH.UserValue(context, LengthAxis.Y);
                if (height > maxHeight)
                {
                    height = maxHeight;
                }
            }

            // The minimum clamp runs even when no maximum is set. With the default minimum of
            // zero, a width of -5 becomes 0.
            float minWidth = GetMinWidthValue().UserValue(context, LengthAxis.X);
            if (width < minWidth)
            {
                width = minWidth;
            }

            float minHeight = GetMinHeightValue().UserValue(context, LengthAxis.Y);
            if (height < minHeight)
            {
                height = minHeight;
            }

            // A size under 0.0001, including any negative size, counts as empty. Without
            // fullDefinition the rect yields null. With it, each offending dimension is lifted to
            // 0.0001 so a tiny closed outline is still produced.
            if (width < 0.0001f || height < 0.0001f)
            {
                if (!fullDefinition)
                {
                    return null;
                }
                else
                {
                    if (width < 0.0001f)
                    {
                        width = 0.0001f;
                    }
                    if (height < 0.0001f)
                    {
                        height = 0.0001f;
                    }
                }
            }
             
            // they are radius of ellipse which draws corner.
            var rx = GetRadiusXValue();
            // When only rx is given, r1 is rx capped at half the width, and then both radii become
            // that value capped again at half the height. When only ry is given, the roles swap.
            // When both are given, each is capped on its own axis, and when neither is given, both
            // stay zero. Example: width 100, height 20, rx 15 and ry auto give r1 = min(15, 50) =
            // 15, then r2 = min(15, 10) = 10 and r1 = 10.
            var ry = GetRadiusYValue();

            float r1 = 0, r2 = 0;
            if (rx.Units != SvgLengthUnits.Auto)
            {
                // Capping at half the side keeps the two arcs on one edge from passing each other.
                r1 = System.Math.Min(rx.UserValue(context, LengthAxis.X), width * 0.5f);

                if (ry.Units == SvgLengthUnits.Auto)
                {
                    r2 = System.Math.Min(r1, height * 0.5f);
                    r1 = r2;
                }
            }

            // When both radii are set, this block recomputes r2 only; r1 keeps the value from the
            // block above.
            if (ry.Units != SvgLengthUnits.Auto)
            {
                r2 = System.Math.Min(ry.UserValue(context, LengthAxis.Y), height * 0.5f);

                if (rx.Units == SvgLengthUnits.Auto)
                {
                    r1 = System.Math.Min(r2, width * 0.5f);
                    r2 = r1;
                }
            }

            float x = GetXValue().UserValue(context, LengthAxis.X);
            float y = GetYValue().UserValue(context, LengthAxis.Y);

            SvgPathBuilder build = new SvgPathBuilder();

            // If either radius is under 0.0001, including negative values, the corners are sharp.
            // The path moves to the top-left and draws lines along the top, right and bottom
            // edges, and the close below supplies the left edge.
            if (r1 < 0.0001f || r2 < 0.0001f)
            {
                build.AddMoveTo(false, x, y);
                build.AddLineTo(false, x + width, y);
                build.AddLineTo(false, x + width, y + height);
                build.AddLineTo(false, x, y + height);
            }
            else
            {
                // The rounded outline starts just past the top-left corner at x + r1 and runs
                // clockwise. Each straight edge is shortened by r1 horizontally or r2 vertically,
                // and every corner is a small clockwise arc with radii r1 and r2. Example: x 0, y
                // 0, width 100, height 20 and r1 = r2 = 10 start at (10,0), draw a line to (90,0),
                // then arc to (100,10).
                build.AddMoveTo(false, x + r1, y);
                build.AddLineTo(false, x + width - r1, y);
                // 右上
                build.AddEllipticalArc(false, r1, r2, 0, ArcSize.Small, SweepDirection.Clockwise, x + width, y + r2);
                build.AddLineTo(false, x + width, y + height - r2);
                // 右下
                build.AddEllipticalArc(false, r1, r2, 0, ArcSize.Small, SweepDirection.Clockwise, x + width - r1, y + height);
                build.AddLineTo(false, x + r1, y + height);
                // 左下
                build.AddEllipticalArc(false, r1, r2, 0, ArcSize.Small, SweepDirection.Clockwise, x, y + height - r2);
                build.AddLineTo(false, x, y + r2);
                // 左上
                build.AddEllipticalArc(false, r1, r2, 0, ArcSize.Small, SweepDirection.Clockwise, x + r1, y);
            }

            // Ends the path. In the rounded case the last arc has already returned to the start
            // point.
            build.AddClosePath(true);

            return build.ToPathData();
        }
        #endregion
    }
}
