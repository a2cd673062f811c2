// The picture code of another version (PdfExporter, PictureSerializer, ShapeCollection,
// CommentShape2, the JSON serializers, the renderers) names a picture's format PictureData: its
// image bytes and type (Fill, Type), its layout as a background picture, its crop and scale, and
// the imaging license key (io_) are Drawing.PictureFormat's, the format that stands.
global using PictureData = GrapeCity.Documents.Excel.Drawing.PictureFormat;
