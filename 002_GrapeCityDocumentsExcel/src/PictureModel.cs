/*
 * A plain field bag that ReadPicture fills from parsed properties and that ApplyPictures and
 * InsertPicture consume; the initializers are the values used when a property is absent.
 */
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal class PictureModel
    {
        public string Name;
        public double X;
        public double Y;
        public double Width;
        public double Height;
        public bool IsVisible = true;
        public string Src;
        public string BackColor;
        public double? BorderWidth;
        public string BorderColor;
        public string BorderStyle;
        public bool DynamicMove = true;
        public bool DynamicSize = true;
        public SrcRectangle SrcRect;
        public string ShapeName;
        public string Alt;
        public string Content;
        /// <summary>
        /// ApplyPictures treats only "1" as a picture; any other value sends Notes to the sheet's
        /// nameList instead.
        /// </summary>
        public string TypeName = "1";
        public string Notes;
    }
}
