namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// The kinds of SVG elements.
    /// </summary>
    public enum SvgElementType
    {
        Unknown,
        Anchor,
        Circle,
        Defs,
        Ellipse,
        Group,
        Image,
        Line,
        LinearGradient,
        Marker,
        Metadata,
        Path,
        Pattern,
        Polygon,
        Polyline,
        RadialGradient,
        Rectangle,
        Stop,
        Style,
        Svg,
        Switch,
        Symbol,
        Text,
        TextPath,
        TSpan,
        Title,
        Use,
        ClipPath,
    }

    /// <summary>
    /// The direction a length is measured in, which decides what a percentage is of: the
    /// viewport's width (X), height (Y), or its diagonal divided by the square root of 2.
    /// </summary>
    public enum LengthAxis
    {
        X,
        Y,
        Diagonal,
        /// <summary>The same as X (the files use both names).</summary>
        Horizontal = X,
        /// <summary>The same as Y (the files use both names).</summary>
        Vertical = Y,
    }

    /// <summary>The units of an SVG length.</summary>
    public enum SvgLengthUnits
    {
        /// <summary>"auto": no length given.</summary>
        Auto,
        /// <summary>A plain number, in user units.</summary>
        Number,
        Percentage,
        Ems,
        Exs,
        Pixels,
        /// <summary>The same as Pixels (CSS pixels; the spreadsheet part names them so).</summary>
        CSS_PX = Pixels,
        Centimeters,
        Millimeters,
        Inches,
        Points,
        Picas,
    }

    /// <summary>The units of an SVG angle.</summary>
    public enum SvgAngleUnits
    {
        /// <summary>A plain number, in degrees.</summary>
        Unspecified,
        Degrees,
        Radians,
        Grads,
        Turns,
    }

    /// <summary>The coordinate system of gradient, pattern, clip and mask contents.</summary>
    public enum SvgUnitType
    {
        UserSpaceOnUse,
        ObjectBoundingBox,
    }

    /// <summary>What a gradient does past its ends.</summary>
    public enum SvgSpreadMethod
    {
        Pad,
        Reflect,
        Repeat,
    }

    /// <summary>The coordinate system of a marker's width and height.</summary>
    public enum SvgMarkerUnits
    {
        StrokeWidth,
        UserSpaceOnUse,
    }

    /// <summary>How text is fitted to its textLength.</summary>
    public enum SvgLengthAdjust
    {
        Spacing,
        SpacingAndGlyphs,
    }

    /// <summary>The unicode-bidi property.</summary>
    public enum SvgUnicodeBidi
    {
        Normal,
        Embed,
        BidiOverride,
        Isolate,
        IsolateOverride,
        Plaintext,
    }

    /// <summary>How glyphs are put along a text path.</summary>
    public enum SvgTextPathMethod
    {
        Align,
        Stretch,
    }

    /// <summary>How glyphs are spaced along a text path.</summary>
    public enum SvgTextPathSpacing
    {
        Auto,
        Exact,
    }

    /// <summary>The side of the path text is put on.</summary>
    public enum SvgTextPathSide
    {
        Left,
        Right,
    }

    /// <summary>The alignment part of preserveAspectRatio.</summary>
    public enum SvgPreserveAspectRatioAlign
    {
        None,
        XMinYMin,
        XMidYMin,
        XMaxYMin,
        XMinYMid,
        XMidYMid,
        XMaxYMid,
        XMinYMax,
        XMidYMax,
        XMaxYMax,
    }

    /// <summary>Whether preserveAspectRatio fits the whole view box (meet) or fills the viewport (slice).</summary>
    public enum SvgPreserveAspectRatioMeetOrSlice
    {
        Meet,
        Slice,
    }
}
