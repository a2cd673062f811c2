using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Fonts;
using System;
using System.Linq;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Represents the transition effect to be used when the page is displayed during a presentation.
    /// </summary>
    public class TransitionEffect : PdfDictWrapper
    {
        /// <summary>
        /// Built with no explicit pairs, so names read from the S entry map to enum members
        /// directly; unrecognized names read back as TransitionStyle.Unknown.
        /// </summary>
        private static readonly EnumPdfMap<TransitionStyle> s_styleMap = new EnumPdfMap<TransitionStyle>(TransitionStyle.Unknown);
        private const TransitionStyle DefaultStyle = TransitionStyle.R;
        private const float DefaultDuration = 1f;
        /// <summary>
        /// Dm is stored as the name H or V; any other value reads back as Horizontal, the same as
        /// the default.
        /// </summary>
        private static readonly EnumPdfMap<TransitionDimension> s_dimensionMap = new EnumPdfMap<TransitionDimension>(TransitionDimension.Horizontal, Tuple.Create(TransitionDimension.Horizontal, (IPdfObject)PdfName.Std.H), Tuple.Create(TransitionDimension.Vertical, (IPdfObject)PdfName.Std.V));
        private const TransitionDimension DefaultDimension = TransitionDimension.Horizontal;
        private static readonly EnumPdfMap<TransitionMotionDirection> s_motionDirectionMap = new EnumPdfMap<TransitionMotionDirection>(TransitionMotionDirection.Inward, Tuple.Create(TransitionMotionDirection.Inward, (IPdfObject)PdfName.Std.I), Tuple.Create(TransitionMotionDirection.Outward, (IPdfObject)PdfName.Std.O));
        private const TransitionMotionDirection DefaultMotionDirection = TransitionMotionDirection.Inward;
        /// <summary>
        /// Di mixes types: the five directions are stored as angle numbers, while None is stored as
        /// a name. An angle outside 0, 90, 180, 270 and 315 reads back as Unknown rather than
        /// LeftToRight.
        /// </summary>
        private static readonly EnumPdfMap<TransitionDirection> s_directionMap = new EnumPdfMap<TransitionDirection>(TransitionDirection.Unknown, Tuple.Create(TransitionDirection.LeftToRight, (IPdfObject)PdfNumber.Std.V0), Tuple.Create(TransitionDirection.BottomToTop, (IPdfObject)PdfNumber.Std.V90), Tuple.Create(TransitionDirection.RightToLeft, (IPdfObject)PdfNumber.Std.V180), Tuple.Create(TransitionDirection.TopToBottom, (IPdfObject)PdfNumber.Std.V270), Tuple.Create(TransitionDirection.TopLeftToBottomRight, (IPdfObject)PdfNumber.Std.V315), Tuple.Create(TransitionDirection.None, (IPdfObject)PdfName.Std.None));
        private const TransitionDirection DefaultDirection = TransitionDirection.LeftToRight;
        private const float DefaultScale = 1f;
        private const bool DefaultFlyRectangularAndOpaque = false;

        internal TransitionEffect(IPdfDict dict) : base(dict)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="TransitionEffect"/>.
        /// </summary>
        public TransitionEffect() : this(new PdfDict())
        {
        }

        /// <summary>
        /// The document argument is not used; the wrapper depends only on the dictionary.
        /// </summary>
        internal static TransitionEffect FromDict(EldeRaDocument doc, IPdfDict dict) => new TransitionEffect(dict);

        /// <summary>
        /// Merging creates a wrapper with no dictionary; the merge machinery is expected to supply
        /// the content afterwards.
        /// </summary>
        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData) =>
            new TransitionEffect(null);

        /// <summary> Specifies or gets the transition style that is used to move from another page to this one during presentations.
        /// Specifies <c>TransitionStyle.R</c> if the PDF file specification has not been set.</summary>
        public TransitionStyle Style
        {
            get => this.GetEnum<TransitionStyle>(PdfName.Std.S, s_styleMap, DefaultStyle);
            set
            {
                // Comparing with the value as read, defaults included, leaves the dictionary
                // untouched when nothing changes, so the default is not written out explicitly.
                if (Style == value)
                    return;
                this.SetEnum(PdfName.Std.S, value, s_styleMap, DefaultStyle);
            }
        }

        /// <summary>
        /// Specifies or gets the duration in seconds of the page's transition effect
        /// during presentations until it is automatically advanced to the next page. If the duration is zero,
        /// advancing to the next page must be controlled by the user. Value should be a nonnegative number.
        /// Specifies 1 seconds if the PDF file specification has not been set.
        /// </summary> 
        public float Duration
        {
            get => this.GetFloat(PdfName.Std.D, DefaultDuration);
            set
            {
                // Exact float equality is intended: any different value, including a tiny change,
                // is written.
                if (Duration == value)
                    return;
                // No range check is made here, so a negative duration is stored as given.
                this.SetFloat(PdfName.Std.D, value, DefaultDuration);
            }
        }

        /// <summary>
        /// Specifies or gets the dimension in which the specified transition effect occurs.
        /// Specifies <c>TransitionDimension.Horizontal</c> if the PDF file specification has not been set.
        /// This entry is relevant only for Split, Blinds, Box, and Wipe transition styles; 
        /// it is ignored for other transitions.
        /// </summary>
        public TransitionDimension Dimension
        {
            get => this.GetEnum<TransitionDimension>(PdfName.Std.Dm, s_dimensionMap, DefaultDimension);
            set
            {
                if (Dimension == value)
                    return;
                this.SetEnum(PdfName.Std.Dm, value, s_dimensionMap, DefaultDimension);
            }
        }

        /// <summary>
        /// Specifies or gets the direction of motion for the specified transition effect. 
        /// Specifies <c>TransitionMotionDirection.Inward</c> if the PDF file specification has not been set.
        /// This entry is relevant only for Split, Box, and Fly transition styles; it is ignored for other transitions.
        /// </summary>
        public TransitionMotionDirection MotionDirection
        {
            get => this.GetEnum(PdfName.Std.M, s_motionDirectionMap, DefaultMotionDirection);
            set
            {
                if (MotionDirection == value)
                    return;
                this.SetEnum(PdfName.Std.M, value, s_motionDirectionMap, DefaultMotionDirection);
            }
        }

        /// <summary> 
        /// Specifies or gets the direction in which the specified transition effect moves, expressed in degrees counterclockwise
        /// starting from a left-to-right direction. Specifies <c>TransitionDirection.LeftToRight</c> if the PDF file specification has not been set.
        /// This entry is relevant only for the Wipe, Glitter, and Fly transition styles; it is ignored for other transitions.
        /// </summary>
        public TransitionDirection Direction
        {
            get => this.GetEnum(PdfName.Std.Di, s_directionMap, DefaultDirection);
            set
            {
                if (Direction == value)
                    return;
                this.SetEnum(PdfName.Std.Di, value, s_directionMap, DefaultDirection);
            }
        }

        /// <summary> Specifies or gets the starting or ending scale at which the changes shall be drawn.
        /// Specifies 1 if the PDF file specification has not been set.
        /// This entry is relevant only for the Zoom and Fly transition styles; 
        /// it is ignored for other transitions. Value should be a positive number.
        /// </summary>
        public float Scale
        {
            get => this.GetFloat(PdfName.Std.SS, DefaultScale);
            set
            {
                // Scale is not validated, so zero or negative values are stored as given.
                if (Scale == value)
                    return;
                this.SetFloat(PdfName.Std.SS, value, DefaultScale);
            }
        }

        /// <summary>  
        /// Specifies or gets whether the area that is flown in should be rectangular and opaque.
        /// Specifies <c>false</c> if the PDF file specification has not been set.
        /// This entry is relevant only for the Fly transition style; it is ignored for other transitions.
        /// </summary>
        public bool FlyRectangularAndOpaque
        {
            get => this.GetBool(PdfName.Std.B, DefaultFlyRectangularAndOpaque);
            set
            {
                if (FlyRectangularAndOpaque == value)
                    return;
                // The default is passed so that SetBool can recognize when the new value equals
                // it.
                this.SetBool(PdfName.Std.B, value, DefaultFlyRectangularAndOpaque);
            }
        }
    }
}
