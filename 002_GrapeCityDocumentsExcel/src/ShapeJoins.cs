// Shape classes of the drawing model under the plain names that files outside its namespace use.

// The sheet view record of another version (Footprinting.cs's SheetView2, in the root namespace)
// holds a picture shape under the plain name: it is the drawing model's PictureShape.
global using PictureShape = GrapeCity.Documents.Excel.Drawing.PictureShape;


// The shape properties (spPr, CT_ShapeProperties) of a chart-ex series (DrawingElement.Location), a
// format override (AnchorPoint.Location) and the chart drawing's shapes (ShapeGroup, ShapeDefinition,
// ShapeReference) are named PictureShapeProperties there: it is AxisStyle, the spPr model the chart
// reader fills.
global using PictureShapeProperties = GrapeCity.Documents.Excel.Drawing.OOModels.AxisStyle;

// The JSON serializers tell a group shape apart as fas (its GroupItems): it is the drawing model's
// ShapeGroup.
global using fas = GrapeCity.Documents.Excel.Drawing.ShapeGroup;

// The drawing model tells a connector apart as TextBoxShape ('((TextBoxShape)this).ConnectorFormat',
// a negative extent allowed as for pictures): it is ConnectorShape.
global using TextBoxShape = GrapeCity.Documents.Excel.Drawing.ConnectorShape;

// The picture data of a blip (bytes and format) is named BlipBlob by the picture format, the VML
// image data and the chart reader, ImageSource2 by the drawing part writer and the image lists: one
// class, ImageSource2. The drawing part writer names a picture's SVG blip extension BlipExtension.
global using BlipBlob = GrapeCity.Documents.Excel.Drawing.OOModels.ImageSource2;
global using BlipExtension = GrapeCity.Documents.Excel.Drawing.OOModels.SvgBlipExtension;
