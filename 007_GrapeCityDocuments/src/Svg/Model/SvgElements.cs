using System.Xml;

// The first commit's own svg and rect elements (src/Svg/SvgSvgElement.cs, SvgRectElement.cs) stand
// among the element files that wait on its attribute, layout and rendering model (007's
// staging.imaging.props). Until they come in, these two stand for them with the members their
// callers use, over the document model of GcSvgDocument.cs; they go when those files come in.
namespace GrapeCity.Documents.Svg
{
    /// <summary>An svg element: a viewport of the given size, with an optional view box.</summary>
    public class SvgSvgElement : SvgElement
    {
        public const string SvgName = "svg";

        public override string ElementName => SvgName;

        public SvgLength? X { get; set; }

        public SvgLength? Y { get; set; }

        public SvgLength? Width { get; set; }

        public SvgLength? Height { get; set; }

        public SvgViewBox? ViewBox { get; set; }

        /// <summary>True for the document's root element.</summary>
        public bool Outermost { get; internal set; }

        internal override bool ReadAttribute(string localName, string value)
        {
            switch (localName)
            {
                case "x": X = SvgLength.Parse(value); return true;
                case "y": Y = SvgLength.Parse(value); return true;
                case "width": Width = SvgLength.Parse(value); return true;
                case "height": Height = SvgLength.Parse(value); return true;
                case "viewBox": ViewBox = SvgViewBox.Parse(value); return true;
            }
            return false;
        }

        internal override string GetOwnAttribute(string localName) => localName switch
        {
            "x" => X?.ToString(),
            "y" => Y?.ToString(),
            "width" => Width?.ToString(),
            "height" => Height?.ToString(),
            "viewBox" => ViewBox?.ToString(),
            _ => null,
        };

        internal override void WriteOwnAttributes(XmlWriter w)
        {
            WriteLength(w, "x", X);
            WriteLength(w, "y", Y);
            WriteLength(w, "width", Width);
            WriteLength(w, "height", Height);
            if (ViewBox.HasValue)
                w.WriteAttributeString("viewBox", ViewBox.Value.ToString());
        }
    }

    /// <summary>A rect element: a rectangle filled and stroked by its paints.</summary>
    public class SvgRectElement : SvgElement
    {
        public const string SvgName = "rect";

        public override string ElementName => SvgName;

        public SvgLength? X { get; set; }

        public SvgLength? Y { get; set; }

        public SvgLength? Width { get; set; }

        public SvgLength? Height { get; set; }

        public SvgPaint Fill { get; set; }

        public SvgPaint Stroke { get; set; }

        internal override bool ReadAttribute(string localName, string value)
        {
            switch (localName)
            {
                case "x": X = SvgLength.Parse(value); return true;
                case "y": Y = SvgLength.Parse(value); return true;
                case "width": Width = SvgLength.Parse(value); return true;
                case "height": Height = SvgLength.Parse(value); return true;
                case "fill": Fill = SvgPaint.Parse(value); return true;
                case "stroke": Stroke = SvgPaint.Parse(value); return true;
            }
            return false;
        }

        internal override string GetOwnAttribute(string localName) => localName switch
        {
            "x" => X?.ToString(),
            "y" => Y?.ToString(),
            "width" => Width?.ToString(),
            "height" => Height?.ToString(),
            "fill" => Fill?.ToString(),
            "stroke" => Stroke?.ToString(),
            _ => null,
        };

        internal override void WriteOwnAttributes(XmlWriter w)
        {
            WriteLength(w, "x", X);
            WriteLength(w, "y", Y);
            WriteLength(w, "width", Width);
            WriteLength(w, "height", Height);
            if (Fill != null)
                w.WriteAttributeString("fill", Fill.ToString());
            if (Stroke != null)
                w.WriteAttributeString("stroke", Stroke.ToString());
        }
    }
}
