/*
 * Describes a picture placed by a template: its Top offset, its ZIndex, a Shape2 and a
 * PictureSource saying where the image comes from. PictureSource is an empty base, so a consumer
 * has to test which subclass it holds. EmbeddedPicture carries the image bytes, a FileName and its
 * own Left, Top, Width and Height. LinkedPicture points at a TemplateRegion and carries an
 * IsExternal flag.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal class PictureInfo
    {
        private double _arg;
        private int _dir;
        private GrapeCity.Documents.Excel.Drawing.Shape2 _fit;
        private PictureInfo.PictureSource _type;

        public double Top { get => _arg; set => _arg = value; }
        public int ZIndex { get => _dir; set => _dir = value; }
        public GrapeCity.Documents.Excel.Drawing.Shape2 Shape { get => _fit; set => _fit = value; }
        public PictureSource Source { get => _type; set => _type = value; }

        /// <summary>
        /// The arguments are assigned in order to Top, ZIndex, Shape and Source, whatever their
        /// names suggest.
        /// </summary>
        public PictureInfo(double arg, int dir, GrapeCity.Documents.Excel.Drawing.Shape2 fit, PictureInfo.PictureSource type)
        {
            this.Top = arg;
            this.ZIndex = dir;
            this.Shape = fit;
            this.Source = type;
        }

        /// <summary>
        /// Holds nothing; it only marks an object as one of the two picture source kinds below.
        /// </summary>
        public class PictureSource
        {
        }

        /// <summary>
        /// 位图修饰信息
        /// </summary>
        public class EmbeddedPicture : PictureInfo.PictureSource
        {
            /// <summary>
            /// With no constructor, an EmbeddedPicture starts with null Data and FileName and all
            /// four sizes at 0 until the setters run. Its Top is separate from the outer
            /// PictureInfo.Top.
            /// </summary>
            private byte[] _image;
            private string _contenttype;
            private double _left;

            private double _top;

            private double _width;

            private double _height;
            /// <summary>
            /// 图片内容的字节码
            /// </summary>
            public byte[] Data { get => _image; set => _image = value; }
            public string FileName { get => _contenttype; set => _contenttype = value; }

            public double Left { get => _left; set => _left = value; }
            public double Top { get => _top; set => _top = value; }
            public double Width { get => _width; set => _width = value; }
            public double Height { get => _height; set => _height = value; }
        }

        public class LinkedPicture : PictureInfo.PictureSource
        {
            private TemplateRegion _comment2;
            private bool _isShowComment;
            public TemplateRegion Link { get => _comment2; set => _comment2 = value; }
            public bool IsExternal { get => _isShowComment; set => _isShowComment = value; }

            /// <summary>
            /// comment2 becomes Link and isShowComment becomes IsExternal.
            /// </summary>
            public LinkedPicture(TemplateRegion comment2, bool isShowComment)
            {
                this.Link = comment2;
                this.IsExternal = isShowComment;
            }
        }
    }
}
