using System;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Pdf.Annotations;

namespace GrapeCity.Documents.Pdf
{
	/// <summary>
	/// Defines an appearance for an input sign field.
	/// </summary>
	public class SignatureAppearance
    {
        /// <summary>
        /// Shared by all appearances in the process. These fields are not set anywhere in this
        /// class.
        /// </summary>
        static internal string defaultFormat;
        static internal IFormatProvider formatProvider;

        private string _caption;
        private CaptionImageRelation _captionImageRelation;
        private IImage _img;
        private TextFormat _txtFmt;
        private System.Drawing.Color? _backColor;
        private Border _border = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="SignatureAppearance"/> class.
        /// </summary>
        public SignatureAppearance()
        {
            // Helvetica in black is the default text style. The font size defaults to 0.
            _txtFmt = new TextFormat
            {
                Font = StandardFonts.Helvetica,
                FontSize = 0.0f,
                ForeColor = System.Drawing.Color.Black,
            };
        }

        /// <summary>
        /// Gets or sets the background color of the signature field.
        /// </summary>
        /// <remarks>Default value is null, that means the background color will be taken from the Parent property.
        /// If the background color is not transparent, the signature will be filled with that color before drawing anything.</remarks>
        public System.Nullable<System.Drawing.Color> BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }

        /// <summary>
        /// Gets or sets an Border object that defines the style, color, and width of the border of the signature field.
        /// </summary>
        /// <remarks>Default value is null, that means the border will be taken from the Parent property.
        /// If a style has non-zero width and visible color, the border will be drawn in the specified style.</remarks>
        public Border Border
        {
            get { return _border; }
            set { _border = value; }
        }

        /// <summary>
        /// Gets or sets the text to display in the page of the signature field.
        /// </summary>
        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        /// <summary>
        /// Gets or sets a text format applied to text when displayed in the signature field.
        /// </summary>
        public TextFormat TextFormat
        {
            get { return _txtFmt; }
            set { _txtFmt = value; }
        }

        /// <summary>
        /// Gets or sets the image to be displayed in the signature field.
        /// </summary>
        public IImage Image
        {
            get { return _img; }
            set { _img = value; }
        }

        /// <summary>
        /// Gets ot sets a value that specifies the relation between the image and the caption.
        /// </summary>
        public CaptionImageRelation CaptionImageRelation
        {
            get { return _captionImageRelation; }
            set { _captionImageRelation = value; }
        }

    }
}
