// The drawing, reader, PDF and calc code of another version (DrawingShape, PictureShape, ShapeGroup,
// FormControlShape, ChartSeries, the comment serializers, the PDF shape renderer, ...) calls the
// shared static helper of units, angles, formula text and values by the name FormulaDecoder
// (PointsToPixels, ToRadians, IsBlank and letters): it is FontMetrics, the helper that stands
// (PointsToPixels, PixelsToPoints, PointsToEmu, EmuToPoints, DegreesToRadians, WrapQuotedSections,
// IsReferenceValue ...). Used only in expressions, it was counted as no missing type.
global using FormulaDecoder = GrapeCity.Documents.Excel.FontMetrics;
