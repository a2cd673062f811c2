using System;
using System.Drawing;
using GrapeCity.Documents.ColorSpaces;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Annotations
{
    /// <summary>
    /// The annotation has associated text that an  interactive PDF processor can display in a text popup window when the annotation's <see cref="AnnotationBase.SubType"/> is not Popup.
    /// </summary>
    public abstract class MarkupAnnotation : AnnotationBase
    {
        internal MarkupAnnotation(IPdfDict pdfObject)
            : base(pdfObject)
        {
        }

        private protected MarkupAnnotation(PdfName PdfObject)
            : base(PdfObject)
        {
            // GetEnvironmentVariable returns null when USERNAME is unset. The setter then finds
            // null equal to the missing T entry and writes nothing.
            UserName = Environment.GetEnvironmentVariable("USERNAME");
        }

        private protected override Color GetDefaultColor()
        {
            // Markup annotations default to a transparent color instead of the base default.
            return Color.Transparent;
        }

        /// <summary>
        /// Gets or sets the text label that a PDF processor displays in the title bar of the annotation's pop-up window when open and active. This entry shall identify the user who added the annotation.
        /// </summary>
        public string UserName
        {
            get => m_PdfObject.GetString(PdfName.Std.T, null);
            set
            {
                // Equal values return early, so an unchanged value never rewrites the T entry.
                if (UserName == value)
                    return;
                m_PdfObject.SetStringNotEmpty(PdfName.Std.T, value);
            }
        }

        /// <summary>
        /// Gets or sets the constant opacity value that shall be used in painting the annotation.
        /// This value applies to <see cref="AnnotationBase.Fill"/> color and <see cref="Border"/> color.
        /// </summary>
        public float Opacity
        {
            // Opacity is held in a field, not in the dictionary.
            get => m_Opacity;
            set => m_Opacity = value;
        }

        /// <summary>
        /// Gets or sets a formatted text string to be displayed in the pop-up window or <c>null</c>.
        /// </summary>
        /// <remarks>
        /// The <c>RichText</c> entry in an annotation is treated as a supplement to <see cref="AnnotationBase.Contents"/>.
        /// </remarks>
        public string RichText
        {
            get => m_PdfObject.GetString(PdfName.Std.RC, null);
            set
            {
                // Unchanged text is skipped before SetRichTextNotEmpty writes the RC entry.
                if (RichText == value)
                    return;
                m_PdfObject.SetRichTextNotEmpty(PdfName.Std.RC, value);
            }
        }

        /// <summary>
        /// Gets or sets the creation date and time. When creating a new annotation, this property is initialized with current date and time.
        /// </summary>
        public PdfDateTime? CreationDate
        {
            get => m_PdfObject.GetPdfDateTime(PdfName.Std.CreationDate, null);
            set
            {
                // Comparing nullable values lets null equal a missing entry, so clearing an absent
                // date does nothing.
                if (CreationDate == value)
                    return;
                m_PdfObject.SetPdfDateTime(PdfName.Std.CreationDate, value, null);
            }
        }

        /// <summary>
        /// Gets or sets the text representing a short description of the subject being addressed by the annotation or <c>null</c>.
        /// </summary>
        public string Subject
        {
            get => m_PdfObject.GetString(PdfName.Std.Subj, null);
            set
            {
                if (Subject == value)
                    return;
                m_PdfObject.SetStringNotEmpty(PdfName.Std.Subj, value);
            }
        }


        /// <summary>
        /// Gets or sets the reference annotation associated with this one.
        /// </summary>
        public MarkupAnnotation ReferenceAnnotation
        {
            get => m_PdfObject.Get<AnnotationBase, IPdfDict>(PdfName.Std.IRT, Doc, AnnotationBase.Create) as MarkupAnnotation;
            set
            {
                // This compares references, not Equals, so only the same wrapper instance counts
                // as unchanged.
                if ((object)ReferenceAnnotation == (object)value)
                    return;
                m_PdfObject.Set(PdfName.Std.IRT, value);
            }
        }

        /// <summary>
        /// Reply maps to the PDF name R and Group to Group. Reply is also the value returned when
        /// RT is absent.
        /// </summary>
        static readonly GrapeCity.Documents.Fonts.EnumPdfMap<AnnotationReferenceType> referenceTypeMapping = new GrapeCity.Documents.Fonts.EnumPdfMap<AnnotationReferenceType>(AnnotationReferenceType.Reply,
            Tuple.Create(AnnotationReferenceType.Reply, (IPdfObject)PdfName.Std.R),
            Tuple.Create(AnnotationReferenceType.Group, (IPdfObject)PdfName.Std.Group)
            );

        /// <summary>
        /// Gets or sets the type of specified by the <see cref="ReferenceAnnotation"/> property.
        /// </summary>
        public AnnotationReferenceType ReferenceType
        {
            // A missing RT entry reads as Reply.
            get => GrapeCity.Documents.Fonts.EnumPdfMapExt.GetEnum(m_PdfObject, PdfName.Std.RT, referenceTypeMapping, AnnotationReferenceType.Reply);
            set
            {
                if (ReferenceType == value)
                    return;
                GrapeCity.Documents.Fonts.EnumPdfMapExt.SetEnum(m_PdfObject, PdfName.Std.RT, value, referenceTypeMapping, AnnotationReferenceType.Reply);
            }
        }

        /// <summary>
        /// Gets the pop-up window annotation for entering or editing annotation text.
        /// </summary>
        public PopupAnnotation Popup
        {
            get => m_PdfObject.Get<AnnotationBase, IPdfDict>(PdfName.Std.Popup, Doc, AnnotationBase.Create) as PopupAnnotation;
            set
            {
                // The order matters: first the old popup's Parent is cleared, then the entry is
                // replaced, then the new popup gets its Parent. Without this, the old popup would
                // still point back at this annotation.
                var oldPop = Popup;
                if ((object)oldPop == (object)value)
                    return;
                if (oldPop != null)
                    oldPop.Parent = null;
                m_PdfObject.Set(PdfName.Std.Popup, value);
                if (value != null)
                    value.Parent = this;
            }
        }

        /// <summary>
        /// Gets or sets a background <see cref="Color"/> to draw within the annotation popup.
        /// </summary>
        /// <remarks>
        /// The <see cref="Color"/> transparency has no effect and only <see cref="Opacity"/> is painted.
        /// </remarks>
        public Color Color
        {
            get => GetColor();
            set
            {
                // The appearance stream is rebuilt only when SetColor reports a change.
                if (SetColor(value))
                    UpdateAppearanceStream();
            }
        }
    }
}
