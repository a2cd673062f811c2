using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using GrapeCity.Documents.ColorSpaces;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Util;

namespace GrapeCity.Documents.Pdf.Annotations
{
    /// <summary>
    /// Represents a View [3D annotation].
    /// </summary>
    /// <remarks>[3D annotation]: ISO-32000-1 13.6.4 3D annotations</remarks>
    public class Model3DView : Wrappers.PdfDictWrapper
    {
        #region Construction

        /// <summary>
        /// Wraps the given dictionary directly, so changes made through this view are written into
        /// that dictionary.
        /// </summary>
        internal Model3DView(IPdfDict dv) : base(dv) { }

        /// <summary>
        /// Creates a new model view.
        /// </summary>
        public Model3DView() : this(new PdfDictObject())
        {
        }

        /// <summary>
        /// Creates a new model view.
        /// </summary>
        /// <param name="uiName">Specifies the item’s name that shall be displayed in the user interface.</param>
        /// <param name="cameraPosition">
        /// Specifies the mapping between camera space and world space.
        /// The viewer may provide facilities to change this (if and only if the underlying authored 3D artwork has defined at least a primary viewing position) — 
        /// for example, a UI to reset the camera position back to the original, or to switch between multiple authored positions.
        /// </param>
        /// <param name="cameraDistance">
        /// if is is not <c>null</c>, gets the distance of the camera from the target, in world space.
        /// </param>
        public Model3DView(
            string uiName, 
            in Matrix3D cameraPosition, 
            float? cameraDistance = null) 
            : this()
        {
            // SetCameraPosition also writes the "M" mapping type, so a view built this way is
            // readable by TryGetCameraPosition.
            UIName = uiName;
            SetCameraPosition(cameraPosition);
            CameraDistance = cameraDistance;
        }

        /// <summary>
        /// The document is unused; this signature lets the method serve as the item factory for
        /// Model3DViewCollection.
        /// </summary>
        internal static Model3DView FromDict(EldeRaDocument doc, IPdfDict dv)
        {
            return new Model3DView(dv);
        }

        #endregion

        #region object model

        private protected override Wrappers.PdfWrapperBase CreateForMerge(MergeDocumentsData data)
        {
            return new Model3DView(null);
        }

        /// <summary>
        /// Gets or sets the name of the view
        /// </summary>
        public string Name
        {
            get
            {
                return this.GetString(PdfName.Std.IN);
            }
            set
            {
                this.SetStringNotEmpty(PdfName.Std.IN, value);
            }
        }

        ///<summary>
        /// Gets or sets the display name of the view
        /// </summary>
        public string UIName
        {
            get
            {
                return this.GetString(PdfName.Std.XN);
            }
            set
            {
                this.SetStringNotEmpty(PdfName.Std.XN, value);
            }
        }

        /// <summary>
        /// Gets the background color.
        /// </summary>
        /// <param name="value">
        /// Receives the background color, or <see cref="Color.White"/> if the background color is not set.
        /// </param>
        /// <returns>
        /// <c>true</c> if the view has the background color or does not set it, 
        /// <c>false</c> if the background color cannot be determined due to invalid
        /// color space definition.
        /// </returns>
        public bool TryGetBackgroundColor(out Color value)
        {
            // Start with white so every return path leaves a defined colour in the out parameter.
            value = Color.White;

            // A view with no background entry counts as success with the default white.
            if (!this.TryGet(PdfName.Std.BG, out IPdfDict bg))
                return true;

            // A missing colour space entry falls back to DeviceRGB, matching
            // SetBackgroundColor, which writes components without one.
            var cs = PdfObjectHelper.Get<ColorSpace2, IPdfObject>(bg, PdfName.Std.CS, null, ColorSpace2.Create) ?? ColorSpace2.DeviceRgb;
            var c = bg.Get<IPdfObject>(PdfName.Std.C);
            // A background dictionary without components is also treated as the white default.
            if (c == null)
                return true;

            var cc = cs.TryParseColor((c as IPdfArray)?.Array.ToArray() ?? new[] { c }, 0, null);
            // The colour space could not interpret the components, so the colour cannot be
            // determined.
            if (cc == null)
                return false;

            if (cc.TryGetColor(255, out value))
                return true;

            // id has already assigned the out value, so it is reset to keep the documented
            // white-on-failure result.
            value = Color.White;
            return false;
        }

        /// <summary>
        /// Sets the background color.
        /// </summary>
        /// <param name="value">The background color.</param>
        public void SetBackgroundColor(Color value)
        {
            // White is the default, so storing it is skipped and any existing entry is dropped;
            // TryGetBackgroundColor then still returns white and true.
            if (value == Color.White)
            {
                this.Remove(PdfName.Std.BG);
                return;
            }

            // An existing background dictionary is reused with its other entries kept; a new one
            // gets the SC subtype.
            if (!this.TryGet(PdfName.Std.BG, out IPdfDict bg))
            {
                bg = new PdfDict();
                bg.Set(PdfName.Std.Subtype, PdfName.Std.SC);
                this.Set(PdfName.Std.BG, bg);
            }

            // Any old colour space is removed so the new components are read with the default
            // colour space instead of being misread by the old one.
            bg.Remove(PdfName.Std.CS);
            bg.Set(PdfName.Std.C, new PdfArray(value));
        }

        /// <summary>
        /// Gets the camera-to-world coordinates transformation matrix.
        /// </summary>
        /// <param name="value">
        /// Receives the camera-to-world coordinates transformation matrix,
        /// or <see cref="Matrix3D.Identity"/> if the view does not have the transformation matrix or it cannot be determined.
        /// </param>
        /// <returns>
        /// <c>true</c> if the view has the transformation matrix,
        /// <c>false</c> if the view does not have the transformation matrix or does not specify the value in proper format (the "M" mapping type).
        /// </returns>
        public bool TryGetCameraPosition(out Matrix3D value)
        {
            // Identity is returned on every failure path, including a present matrix with a
            // mapping type other than "M".
            value = Matrix3D.Identity;

            var ms = this.Get<IPdfName>(PdfName.Std.MS);
            if (ms == null)
                return false;

            if (!PdfName.Std.M.Equals(ms.Name))
                return false;
            
            return this.TryGetMatrix3D(PdfName.Std.C2W, out value);
        }

        /// <summary>
        /// Sets the camera-to-world coordinates transformation matrix.
        /// The transformation mapping type is set to the "M" type.
        /// </summary>
        /// <param name="value">The camera-to-world coordinates transformation matrix.</param>
        public void SetCameraPosition(in Matrix3D value)
        {
            // The mapping type is written first because the getter ignores C2W unless MS is "M".
            this.Set(PdfName.Std.MS, PdfName.Std.M);
            this.SetMatrix3D(PdfName.Std.C2W, value);
        }

        /// <summary>
        /// Gets or sets the distance from the camera to the target (the location specified by the RO entry of the 3D annotation),
        /// in world space units. If this entry is not <c>null</c>, the value shall be greater than 
        /// or equal to the product of the C2W matrix determinant and the distance from the camera to the near clipping plane.
        /// A viewer may choose to ignore this value, especially where it has viewer-specific UI to handle distance/zoom.
        /// </summary>
        public float? CameraDistance
        {
            get { return this.GetFloat(PdfName.Std.CO); }
            set { this.SetFloat(PdfName.Std.CO, value); }
        }

        /// <summary>
        /// Gets or sets the type of the rendering mode used to render the 3D artwork. Valid values are:
        ///  - Solid Solid mode
        ///  - SolidWireframe Solid with wire mesh overlaid
        ///  - Transparent Transparent mode
        ///  - BoundingBox Show only the bounding box
        ///  - TransparentBoundingBox Show only the bounding box which has a transparent background
        ///  - TransparentBoundingBoxOutline Show the outline of the bounding box which has a transparent background
        ///  - Vertices Show volume mesh as points
        ///  - ShadedVertices Show volume mesh as shaded points
        ///  - Illustration Render using illustration render mode
        ///  - SolidOutline Render using solid outline render mode
        ///  - ShadedIllustration Render using shaded illustration render mode
        /// </summary>
        public IPdfName RenderingModeType
        {
            get 
            {
                // With no RM dictionary the mode reads as null, the same as after assigning null.
                if (!this.TryGet(PdfName.Std.RM, out IPdfDict renderingMode))
                    return null;

                return renderingMode.Get<IPdfName>(PdfName.Std.Subtype);
            }
            set 
            { 
                // Null removes the whole RM dictionary, including any entries other than the
                // subtype.
                if (value == null)
                {
                    this.Remove(PdfName.Std.RM);
                    return;
                }

                // An existing RM dictionary is reused; Type is only written when the dictionary is
                // created here.
                if (!this.TryGet(PdfName.Std.RM, out IPdfDict renderingMode))
                {
                    renderingMode = new PdfDict();
                    renderingMode.Set(PdfName.Std.Type, PdfName.Std._3DRenderMode);
                    this.Set(PdfName.Std.RM, renderingMode);
                }

                renderingMode.Set(PdfName.Std.Subtype, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the lighting scheme used to illuminate the artwork in the 3D annotation.
        /// Valid values are:
        ///  - None No lights
        ///  - White White light
        ///  - Day Daylight system light
        ///  - Night Moonlight system light
        ///  - Hard Harsh light
        ///  - Primary One light that follows the camera position (Headlamp).
        ///  - Blue Cool blue light
        ///  - Red Warm red light
        ///  - Cube Six-sided cube light rig with different colors per face
        ///  - CAD CAD optimized lights
        ///  - Artwork Artwork defined scheme
        /// </summary>
        public IPdfName LightingSchemeType
        {
            get 
            {
                if (!this.TryGet(PdfName.Std.LS, out IPdfDict lightingScheme))
                    return null;

                return lightingScheme.Get<IPdfName>(PdfName.Std.Subtype);
            }
            set 
            { 
                // Same rules as RenderingModeType: null drops the whole LS dictionary, otherwise
                // an existing one is reused.
                if (value == null)
                {
                    this.Remove(PdfName.Std.LS);
                    return;
                }

                if (!this.TryGet(PdfName.Std.LS, out IPdfDict lightingScheme))
                {
                    lightingScheme = new PdfDict();
                    lightingScheme.Set(PdfName.Std.Type, PdfName.Std._3DLightingScheme);
                    this.Set(PdfName.Std.LS, lightingScheme);
                }

                lightingScheme.Set(PdfName.Std.Subtype, value);
            }
        }
        #endregion
    }
}
