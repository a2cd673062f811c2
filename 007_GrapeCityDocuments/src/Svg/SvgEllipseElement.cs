using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Svg;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Buffers;



namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// Represents element 'ellipse' 
    /// </summary>
    public class SvgEllipseElement : SvgGeometryElement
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
			return CloneTo(new SvgEllipseElement());
		}

		private static readonly Dictionary<string, Func<SvgAttribute>> _svgAttributes;


		static SvgEllipseElement()
		{
			// The attribute table is built once per type and shared by every ellipse instance.
			_svgAttributes = BuildAttributes();
		}

		/// <summary>
		/// Creates new instance of SvgEllipseElement class
		/// </summary>
		public SvgEllipseElement()
            		: base(SvgElementType.Ellipse)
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
        public const string SvgName = "ellipse";

        internal static Dictionary<string, Func<SvgAttribute>> BuildAttributes()
        {
            var attributes = GetSvgGeometryAttributes();

            AddAttribute(attributes, SvgAttributeType.CenterX);
            AddAttribute(attributes, SvgAttributeType.CenterY);
            AddAttribute(attributes, SvgAttributeType.RadiusX);
            AddAttribute(attributes, SvgAttributeType.RadiusY);

            return attributes;
        }

        #region attributes

		/// <summary>
		/// Gets or sets presentation attribute 'cx' for the element
        /// <para>The x-axis coordinate of the center of the ellipse.</para>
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
                // Any change drops cached parsed values so the next layout sees the new length.
                ClearParsedValues();
			}
		}
		internal SvgLength GetCenterX()
		{
			if (GetAttribute(SvgAttributeType.CenterX) is LengthAttribute attr)
				return attr.Length;

            return SvgLength.Zero;
		}

		/// <summary>
		/// Gets or sets presentation attribute 'cy' for the element
		/// <para>The y-axis coordinate of the center of the ellipse.</para>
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
		/// Gets or sets presentation attribute 'rx' for the element
		/// <para>The radius of the ellipse along the x-axis. A negative value is an error (see Error processing SVG). A value of zero disables rendering of the element.</para>
		/// </summary>
		public SvgLength? RadiusX
		{
			get { return (GetAttribute(SvgAttributeType.RadiusX) as LengthAttribute)?.Length; }
			set
			{
				if (value == null)
				{
					ClearAttribute(SvgAttributeType.RadiusX);
				}
				else
				{
					(GetAttributeWithDefault(SvgAttributeType.RadiusX) as LengthAttribute).Length = value.Value;
				}
				ClearParsedValues();
			}
		}
		internal SvgLength GetRadiusX()
        {
			if (GetAttribute(SvgAttributeType.RadiusX) is LengthAttribute attr)
				return attr.Length;

			// Unlike the centre, a missing 'rx' yields Auto rather than zero, so path building can
			// tell an absent radius from an explicit zero.
			return SvgLength.Auto;
		}

		/// <summary>
		/// Gets or sets presentation attribute 'ry' for the element
		/// <para>The radius of the ellipse along the y-axis. A negative value is an error (see Error processing SVG). A value of zero disables rendering of the element.</para>
		/// </summary>
		public SvgLength? RadiusY
		{
			get { return (GetAttribute(SvgAttributeType.RadiusY) as LengthAttribute)?.Length; }
			set
			{
				if (value == null)
				{
					ClearAttribute(SvgAttributeType.RadiusY);
				}
				else
				{
					(GetAttributeWithDefault(SvgAttributeType.RadiusY) as LengthAttribute).Length = value.Value;
				}
				ClearParsedValues();
			}
		}
		internal SvgLength GetRadiusY()
		{
			if (GetAttribute(SvgAttributeType.RadiusY) is LengthAttribute attr)
				return attr.Length;

			return SvgLength.Auto;
		}

		#endregion

		internal override SvgPathData GetPathData(LayoutContext viewPort, bool ensureNotEmpty)
        {
			var rx_ = GetRadiusX();
			var ry_ = GetRadiusY();

			float rx = 0, ry = 0;
			// Each explicit radius is resolved on its own axis; if only one is given, the other
			// copies it, so rx=4 with no ry gives a 4 by 4 circle. If both are absent, both stay
			// zero.
			if(rx_.Units != SvgLengthUnits.Auto)
			{
				rx = rx_.GetOnPixels(viewPort, LengthAxis.X);
				// Copying happens here only when ry is Auto, so an explicit ry is never
				// overwritten by rx.
				if (ry_.Units == SvgLengthUnits.Auto)
					ry = rx;
			}
			if (ry_.Units != SvgLengthUnits.Auto)
			{
				ry = ry_.GetOnPixels(viewPort, LengthAxis.Y);
				if (rx_.Units == SvgLengthUnits.Auto)
					rx = ry;
			}
			// If either radius is below 0.0001 pixels the shape gives no outline, unless a
			// non-empty path is required.
			if(rx < 0.0001f || ry < 0.0001f)
			{
				if (!ensureNotEmpty)
					return null;

				// Only the radius that is too small is raised; rx=5, ry=0 becomes 5 by 0.0001, a
				// flat but non-empty ellipse.
				if (rx < 0.0001f)
					rx = 0.0001f;
				if (ry < 0.0001f)
					ry = 0.0001f;
			}
			var cx = GetCenterX().GetOnPixels(viewPort, LengthAxis.X);
			var cy = GetCenterY().GetOnPixels(viewPort, LengthAxis.Y);

			SvgPathBuilder pb = new SvgPathBuilder();

			// Same four-arc clockwise outline as the circle, from the rightmost point; cx=0, cy=0,
			// rx=3, ry=1 visits (3,0), (0,1), (-3,0), (0,-1), (3,0).
			pb.AddMoveTo(false, cx + rx, cy);
			pb.AddEllipticalArc(false, rx, ry, 0, ArcSize.Small, SweepDirection.Clockwise, cx, cy + ry);
			pb.AddEllipticalArc(false, rx, ry, 0, ArcSize.Small, SweepDirection.Clockwise, cx - rx, cy);
			pb.AddEllipticalArc(false, rx, ry, 0, ArcSize.Small, SweepDirection.Clockwise, cx, cy - ry);
			pb.AddEllipticalArc(false, rx, ry, 0, ArcSize.Small, SweepDirection.Clockwise, cx + rx, cy);
			pb.AddClosePath(true);

			return pb.ToPathData();
		}

    }
}
