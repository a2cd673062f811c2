using System;
using System.IO;
using GrapeCity.Documents.ColorSpaces;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Annotations
{
    /// <summary>
    /// Represents a [Stream as 3D Artwork].
    /// </summary>
    /// <remarks>
    /// [Stream as 3D Artwork]: ISO-32000-1 13.6 Multimedia, 13.6.2 Artwork, 13.6.2.2 Stream as 3D Artwork
    /// </remarks>
    public class Model3DStream : Wrappers.PdfDictWrapper
    {
        /// <summary>
        /// Wraps the given stream object without copying it.
        /// </summary>
        internal Model3DStream(PdfStreamObjectBase st) : base(st) { }

        /// <summary>
        /// Creates a new 3D stream.
        /// </summary>
        /// <param name="stream">
        /// Specifies the 3D content.
        /// </param>
        /// <param name="format">
        /// Specifies the format of the 3D artwork in the specified stream.
        /// Commonly used 3D artwork data formats are PRC, VRML, U3D and X3D.
        /// Viewers can use this entry to determine the type of the 3D artwork stream. 
        /// This entry shall not be <c>null</c>.
        /// </param>
        public Model3DStream(Stream stream, IPdfName format) : base(new StreamPdfObject(stream))
        {
            // Goes through the Format setter, so a null format makes the constructor throw.
            Format = format;
        }

        internal static Model3DStream FromStream(EldeRaDocument doc, PdfStreamObjectBase st)
        {
            return new Model3DStream(st);
        }

        private protected override Wrappers.PdfWrapperBase CreateForMerge(MergeDocumentsData data)
        {
            return new Model3DStream(null);
        }

        /// <summary>
        /// With add false nothing is written, so reading animation settings never adds an empty AN
        /// dictionary.
        /// </summary>
        private IPdfDict GetAn(bool add)
        {
            if (!m_PdfObject.TryGet(PdfName.Std.AN, out IPdfDict an))
            {
                if (!add)
                    return null;

                an = new PdfDict();
                m_PdfObject.Set(PdfName.Std.AN, an);
            }

            return an;
        }

        /// <summary>
        /// DV may be an index, one of the names D, F or L, a view name string, or a view
        /// dictionary; anything unresolvable yields null rather than an exception.
        /// </summary>
        internal static Model3DView ResolveDefaultView(
            EldeRaDocument doc, IPdfDict m_PdfObject, PdfName key,
            Func<Model3DViewCollection> getViews, Func<Model3DView> getDefaultView)
        {
            if (!m_PdfObject.TryGet(key, out IPdfObject dv))
                return null;

            if (dv is IPdfNumber dvNumber)
            {
                // An index outside the views yields null, e.g. 3 with three views.
                int dvInt = dvNumber.AsInt();
                if (getViews != null)
                {
                    var views = getViews();
                    if (views != null && dvInt >= 0 && dvInt < views.Count)
                        return views[dvInt];
                }
            }
            else
            if (dv is IPdfName dvName)
            {
                var dvn = dvName.Name;
                // D needs a caller-supplied default; GetDefaultView passes none, so D resolves to
                // null there.
                if (dvn == PdfName.Std.D)
                {
                    if (getDefaultView != null)
                        return getDefaultView();
                }
                else
                if (dvn == PdfName.Std.F || dvn == PdfName.Std.L)
                {
                    // F gives the first view and L the last; with no views both give null.
                    var views = getViews?.Invoke();
                    if (views != null && views.Count > 0)
                        return dvn == PdfName.Std.F ? views[0] : views[views.Count - 1];
                }
            }
            else
            if (dv is IPdfString dvString)
            {
                if (getViews != null)
                {
                    var views = getViews();
                    if (views != null && views.Count > 0)
                    {
                        var name = dvString.AsString();
                        // Matches Name first, then UIName, as in Model3DViewCollection.FindByName.
                        return views.FindByName(name);
                    }
                }
            }
            else
            {
                // A view stored by SetDefaultView(Model3DView) is returned as the same wrapper
                // object.
                if (dv is Model3DView view)
                    return view;

                if (dv is IPdfDict)
                {
                    return PdfObjectHelper.Get<Model3DView, IPdfDict>(m_PdfObject, key, doc, Model3DView.FromDict);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the default view for viewing or activating the 3D content.
        /// </summary>
        public Model3DView GetDefaultView()
        {
            // No document and no D fallback are supplied; the views are read only if VA holds
            // entries.
            return ResolveDefaultView(null, m_PdfObject, PdfName.Std.DV, GetViewsIfAny, null);
        }


        /// <summary>
        /// Sets the default view for viewing or activating the 3D content.
        /// The default view then uses the camera position, background color, lighting scheme and 
        /// rendering mode specified in the given view.
        /// </summary>
        /// <param name="value">The default view</param>
        public void SetDefaultView(Model3DView value)
        {
            // Stores the view object itself, which ResolveDefaultView returns unchanged.
            m_PdfObject.Set(PdfName.Std.DV, value);
        }

        /// <summary>
        /// Sets the zero-based index of the default view in the <see cref="Views"/> collection
        /// to be used for viewing or activating the 3D content.
        /// The default view then uses the camera position, background color, lighting scheme and 
        /// rendering mode specified in the referenced view.
        /// </summary>
        /// <param name="value">
        /// The zero-based index of the default view.
        /// </param>
        public void SetDefaultView(int value)
        {
            // Only negative values are rejected; an index past the end of Views is stored and
            // later resolves to null.
            if (value < 0)
                throw new ArgumentException(nameof(value));

            m_PdfObject.Set(PdfName.Std.DV, PdfNumber.GetOrCreate(value));
        }

        /// <summary>
        /// Gets the format of the 3D artwork in the stream.
        /// Commonly used 3D artwork data formats are [PRC], [VRML], [U3D] and [X3D].
        /// Viewers may use this entry to determine the type of the 3D artwork stream. 
        /// </summary>
        /// <remarks>
        /// [PRC]: https://en.wikipedia.org/wiki/PRC_(file_format) <br/>
        /// [VRML]: https://en.wikipedia.org/wiki/VRML <br/>
        /// [U3D]: https://en.wikipedia.org/wiki/Universal_3D <br/>
        /// [X3D]: https://en.wikipedia.org/wiki/X3D <br/>
        /// </remarks>
        public IPdfName Format
        {
            get { return this.Get<IPdfName>(PdfName.Std.Subtype); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                this.Set(PdfName.Std.Subtype, value);
            }
        }

        /// <summary>
        /// Returns <c>true</c> if the <see cref="Views"/> is not empty.
        /// </summary>
        public bool HasViews => PdfObjectHelper.GetArrayCount(m_PdfObject, PdfName.Std.VA, true) > 0;

        /// <summary>
        /// Gets the collection of the views, each view specifies
        /// <br/>a name that shall be displayed in the PDF viewer application
        /// <br/>the position of the camera
        /// <br/>other rendering attributes: background color, rendering mode, lighting scheme etc.
        /// </summary>
        public Model3DViewCollection Views => Model3DViewCollection.FromNamedArray(null, m_PdfObject, PdfName.Std.VA);

        /// <summary>
        /// Gets or sets the type of animation which shall be present if the repeat count
        /// is not zero. If this is <see cref="PdfName.Std.Linear"/> the animation shall
        /// start at the beginning and play to the end to create one iteration. 
        /// If it is <see cref="PdfName.Std.Oscillating"/> the animation shall start at the
        /// beginning, play to the end and then play backwards to the beginning playing
        /// again to create one iteration.
        /// </summary>
        public IPdfName AnimationStyle
        {
            get
            {
                var an = GetAn(false);
                if (an == null)
                    return null;
                return an.Get<IPdfName>(PdfName.Std.Subtype);
            }
            set
            {
                // Assigning any value, null included, creates the AN dictionary if it is missing.
                GetAn(true).Set(PdfName.Std.Subtype, value);
            }
        }

        /// <summary>
        /// Gets or sets how many plays shall be performed. A value of zero
        /// means continuous playback. A positive value shall be an integer and specify
        /// the number of times to play the animation.
        /// </summary>
        public int AnimationRepeatCount
        {
            get
            {
                var an = GetAn(false);
                if (an == null)
                    return 0;
                return an.GetInt(PdfName.Std.PC, 0);
            }
            set
            {
                // Skipping an unchanged value means assigning the default 0 to a stream without AN
                // does not create the dictionary.
                if (AnimationRepeatCount == value)
                    return;
                GetAn(true).SetInt(PdfName.Std.PC, value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the time scale factor for the animation playback, this shall be
        /// a positive real number. This factor represents the ratio of animation playback
        /// speed to the normal animation speed (as determined by actual time).
        /// Therefore, a value of 1.0 represents normal animation speed. A value less than
        /// 1.0 represents slow animation speed (slow motion). A value greater than 1.0
        /// represents fast animation speed (fast forward).
        /// </summary>
        public float AnimationSpeed
        {
            get
            {
                var an = GetAn(false);
                if (an == null)
                    return 1;
                return an.GetFloat(PdfName.Std.TM, 1);
            }
            set
            {
                // Exact float comparison; assigning the default 1 when AN is absent does not
                // create the dictionary.
                if (AnimationSpeed == value)
                    return;
                GetAn(true).SetFloat(PdfName.Std.TM, value, 1);
            }
        }

        private Model3DViewCollection GetViewsIfAny()
        {
            // Checks the VA count first so no view collection is built when VA is absent or empty.
            if (!HasViews)
                return null;

            return Views;
        }
    }
}
