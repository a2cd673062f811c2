namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The picture type of a blip's format and back, under the letters the picture format, the
    /// workbook's background picture writer and the file upload cell read them by: de the format a
    /// picture type is written as, df the picture type of a format read (ChartConverter.dd/de).
    /// </summary>
    internal static partial class AnchorHelper
    {
        internal static ImageFormat2 de(ImageType type) => ChartConverter.dd(type);

        internal static ImageType df(ImageFormat2 format) => ChartConverter.de(format);
    }
}
