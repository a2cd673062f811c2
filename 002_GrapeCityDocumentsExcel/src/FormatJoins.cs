// A shape's fill and line formats under the names of another version. A shape makes its
// fill as 'new ExtendedFillFormat(shape, styleReference's fill, null, shape)' and its line as
// 'new LineFormat(shape, styleReference's line, null)' (DrawingShape, PictureShape); the style
// reference (ShapeStyleState) makes the parents of those as 'new ShapeFill(host, null, null, null)'
// and 'new LineFormatImpl(host, null, null)', and the renderers cast Shape2.Fill to ShapeFill: one
// fill format class with a parent chain (as PictureFormat has), one line format class. Neither
// stands yet (the styles area's ExtendedFillFormat and LineFormat, next to FontImpl).
global using ShapeFill = GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat;
global using LineFormatImpl = GrapeCity.Documents.Excel.Drawing.LineFormat;
