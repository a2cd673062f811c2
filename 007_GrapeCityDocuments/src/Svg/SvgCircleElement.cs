using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Svg;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Svg
{
	/// <summary>
	/// Represents element 'circle' 
	/// </summary>
	public class SvgCircleElement : SvgGeometryElement
    {
        internal override void ReadAttributes(XmlReader r, GcSvgDocument d)
        {
            ReadElement(r, d, _svgAttributes);
        }

		internal override void WriteAttributes()
		{
			ClearParsedValues(_svgAttributes);
		}

		internal override SvgElement Clone()
        {
            return CloneTo(new SvgCircleElement());
		}

		private static readonly Dictionary<string, Func<SvgAttribute>> _svgAttributes;
        static SvgCircleElement()
		{
            // The attribute table is built once per type and shared by every circle instance for
            // reading and clearing.
            _svgAttributes = BuildAttributes();
		}

        /// <summary>
        /// Creates new instance of SvgCircleElement class
        /// </summary>
        public SvgCircleElement()
			: base(SvgElementType.Circle)
		{ }

		/// <summary>
		/// Gets the element's name
		/// </summary>
		public override string ElementName
        {
            get { return SvgName; }
        }

        /// <summary>
        /// SVG's name for the element
        /// </summary>
        public const string SvgName = "circle";

        internal static Dictionary<string, Func<SvgAttribute>> BuildAttributes()
        {
            var attributes = GetSvgGeometryAttributes();

            AddAttribute(attributes, SvgAttributeType.CenterX);
            AddAttribute(attributes, SvgAttributeType.CenterY);
            AddAttribute(attributes, SvgAttributeType.Radius);

            return attributes;
		}

        #region attributes

		/// <summary>
		/// Gets or sets presentation attribute 'cx' for the element
        /// <para>The x-axis coordinate of the center of the circle.</para>
		/// </summary>
		public SvgLength? CenterX
		{
			get { return (GetAttribute(SvgAttributeType.CenterX) as LengthAttribute)?.Length; }
			set
			{
                if(value == null)
                {
                    ClearAttribute(SvgAttributeType.CenterX);
                }
                else
                {
					(GetAttributeWithDefault(SvgAttributeType.CenterX) as LengthAttribute).Length = value.Value;
				}
                // Any change to the attribute drops cached parsed values so later layout reads the
                // new length.
                ClearParsedValues();
			}
		}
		internal SvgLength GetCenterX()
		{
			if (GetAttribute(SvgAttributeType.CenterX) is LengthAttribute attr)
				return attr.Length;

            // A missing 'cx' is treated as zero; the same holds for 'cy' and 'r' below.
            return SvgLength.Zero;
		}

		/// <summary>
		/// Gets or sets presentation attribute 'cy' for the element
		/// <para>The y-axis coordinate of the center of the circle.</para>
		/// </summary>
		public SvgLength? CenterY
		{
			get { return (GetAttribute(SvgAttributeType.CenterY) as LengthAttribute)?.Length; }
			set
			{
				if (value == null)
				{
					ClearAttribute(SvgAttributeType.CenterY);
				}
				else
				{
					(GetAttributeWithDefault(SvgAttributeType.CenterY) as LengthAttribute).Length = value.Value;
				}
				ClearParsedValues();
			}
		}
		internal SvgLength GetCenterY()
		{
			if (GetAttribute(SvgAttributeType.CenterY) is LengthAttribute attr)
				return attr.Length;

            return SvgLength.Zero;
		}

		/// <summary>
		/// Gets or sets presentation attribute 'r' for the element
		/// <para>The radius of the circle. A negative value is an error (see Error processing SVG). A value of zero disables rendering of the element.</para>
		/// </summary>
		public SvgLength? Radius
		{
			get { return (GetAttribute(SvgAttributeType.Radius) as LengthAttribute)?.Length; }
			set
			{
				if (value == null)
				{
					ClearAttribute(SvgAttributeType.Radius);
				}
				else
				{
					(GetAttributeWithDefault(SvgAttributeType.Radius) as LengthAttribute).Length = value.Value;
				}
				ClearParsedValues();
			}
		}
		internal SvgLength GetRadius()
		{
			if (GetAttribute(SvgAttributeType.Radius) is LengthAttribute attr)
				return attr.Length;

			return SvgLength.Zero;
		}

		#endregion

		internal override SvgPathData GetPathData(LayoutContext viewPort, bool ensureNotEmpty)
        {
			// The radius is resolved against the diagonal axis, so a percentage radius scales with
			// the viewport's diagonal measure rather than its width or height alone.
			var r = GetRadius().GetOnPixels(viewPort, LengthAxis.Diagonal);
			// Radii below 0.0001 pixels, including zero, negative and missing ones, give no
			// outline unless the caller insists on a non-empty path.
			if (r < 0.0001f)
			{
				if (!ensureNotEmpty)
					return null;

				// When a path is required, the radius is raised to the threshold so the arcs stay
				// well formed and the outline has a tiny but real extent.
				r = 0.0001f;
			}

			var cx = GetCenterX().GetOnPixels(viewPort, LengthAxis.X);
			var cy = GetCenterY().GetOnPixels(viewPort, LengthAxis.Y);

			SvgPathBuilder pb = new SvgPathBuilder();

			// The outline starts at the rightmost point and runs clockwise through bottom, left
			// and top, one quarter arc each; with cx=10, cy=5, r=2 the points are (12,5), (10,7),
			// (8,5), (10,3), (12,5).
			pb.AddMoveTo(false, cx + r, cy);

			pb.AddEllipticalArc(false, r, r, 0, ArcSize.Small, SweepDirection.Clockwise, cx, cy + r);
			pb.AddEllipticalArc(false, r, r, 0, ArcSize.Small, SweepDirection.Clockwise, cx - r, cy);
			pb.AddEllipticalArc(false, r, r, 0, ArcSize.Small, SweepDirection.Clockwise, cx, cy - r);
			pb.AddEllipticalArc(false, r, r, 0, ArcSize.Small, SweepDirection.Clockwise, cx + r, cy);

			// The last arc already returns to the start point; closing the path makes the outline
			// a closed figure for filling and stroking.
			pb.AddClosePath(true);

			return pb.ToPathData();
		}
	}
}
