using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using System.Linq;

namespace GrapeCity.Documents.Pdf.Annotations
{
    /// <summary>
    /// The activation condition for <see cref="Model3DActivationCondition"/>.
    /// </summary>
    public static class Model3DActivationCondition
    {
        /// <summary>
        /// The model is activated by some user action, such as a mouse-click or menu item selection.
        /// </summary>
        public static PdfName UserAction => PdfName.Std.XA;
        /// <summary>
        /// The model is activated when the page is opened and becomes the interactive content handler of the user agent. For example, the page is the current page in a document consisting of more than one page, or it is the only visible page in the viewer application.
        /// </summary>
        public static PdfName PageReceivesFocus => PdfName.Std.PO;
        /// <summary>
        /// The model is activated when the page first becomes visible to the user.
        /// </summary>
        public static PdfName PageBecomesVisible => PdfName.Std.PV;
    }

    /// <summary>
    /// The deactivation condition for <see cref="Model3DDeactivationCondition"/>.
    /// </summary>
    public static class Model3DDeactivationCondition
    {
        /// <summary>
        /// The model is deactivated by some user action, such as a mouse-click or menu item selection.
        /// </summary>
        public static PdfName UserAction => PdfName.Std.XD;
        /// <summary>
        /// The model is deactivated when the page is closed and is no longer the interactive content handler. For example, the page is the current page in a document consisting of more than one page, or it is the only page currently visible in the viewer application.
        /// </summary>
        public static PdfName PageLosesFocus => PdfName.Std.PC;
        /// <summary>
        /// The model is deactivated when the page is no longer visible to the user.
        /// </summary>
        public static PdfName PageBecomesInvisible => PdfName.Std.PI;
    }

    /// <summary>
    /// The presentation style for <see cref="Model3DPresentationStyle"/>.
    /// </summary>
    public static class Model3DPresentationStyle
    {
        /// <summary>
        /// Indicates that the media player should play the media clip inside the annotation on the page.
        /// </summary>
        public static PdfName Embedded => PdfName.Std.Embedded;
        /// <summary>
        /// Indicates that the media player should open a separate window to play the media clip.
        /// </summary>
        public static PdfName Windowed => PdfName.Std.Windowed;
    }

    /// <summary>
    /// The streamformat for <see cref="Model3DStreamFormat"/>.
    /// </summary>
    public static class Model3DStreamFormat
    {
        /// <summary>
        /// Universal 3D (U3D).
        /// </summary>
        public static PdfName U3D => PdfName.Std.U3D;
        /// <summary>
        /// Product representation compact (PRC).
        /// </summary>
        public static PdfName PRC => PdfName.Std.PRC;
    }

    /// <summary>
    /// The animation style type for <see cref="Model3DAnimationStyle"/>.
    /// </summary>
    public static class Model3DAnimationStyle
    {
        /// <summary>
        /// No animation.
        /// </summary>
        public static PdfName None => PdfName.Std.None;
        /// <summary>
        /// Linearly sequence through the nodes and loop back to the start (U3D only).
        /// </summary>
        public static PdfName Linear => PdfName.Std.Linear;
        /// <summary>
        /// Oscillate through the nodes and then back to the start (U3D only).
        /// </summary>
        public static PdfName Oscillating => PdfName.Std.Oscillating;
    }

    /// <summary>
    /// The rendering mode type for <see cref="Model3DRenderingModeType"/>.
    /// </summary>
    public static class Model3DRenderingModeType
    {
        /// <summary>
        /// Render the object as a 3D object.
        /// </summary>
        public static PdfName Solid => PdfName.Std.Solid;
        /// <summary>
        /// Render the object as a 3D object with the lines between faces highlighted.
        /// </summary>
        public static PdfName SolidWireframe => PdfName.Std.SolidWireframe;
        /// <summary>
        /// Render using the transparency values encoded in the object.
        /// </summary>
        public static PdfName Transparent => PdfName.Std.Transparent;
        /// <summary>
        /// Render using the transparency values encoded in the object and with the lines between faces highlighted.
        /// </summary>
        public static PdfName TransparentWireframe => PdfName.Std.TransparentWireframe;
        /// <summary>
        /// Render as a bounding box with a solid fill using the transparency values encoded in the object.
        /// </summary>
        public static PdfName BoundingBox => PdfName.Std.BoundingBox;
        /// <summary>
        /// Render as a bounding box with a transparency fill using the transparency values encoded in the object.
        /// </summary>
        public static PdfName TransparentBoundingBox => PdfName.Std.TransparentBoundingBox;
        /// <summary>
        /// Render as a bounding box with a transparency fill using the transparency values encoded in the object and with the lines of the box highlighted.
        /// </summary>
        public static PdfName TransparentBoundingBoxOutline => PdfName.Std.TransparentBoundingBoxOutline;
        /// <summary>
        /// Render as a wireframe.
        /// </summary>
        public static PdfName Wireframe => PdfName.Std.Wireframe;
        /// <summary>
        /// Render as a wireframe with the faces shaded to cue perspective (U3D only).
        /// </summary>
        public static PdfName ShadedWireframe => PdfName.Std.ShadedWireframe;
        /// <summary>
        /// Render as a wireframe plus only those faces whose normals are oriented toward the camera (U3D only).
        /// </summary>
        public static PdfName HiddenWireframe => PdfName.Std.HiddenWireframe;
        /// <summary>
        /// Render the vertices only (U3D only).
        /// </summary>
        public static PdfName Vertices => PdfName.Std.Vertices;
        /// <summary>
        /// Render the vertices with shading (U3D only).
        /// </summary>
        public static PdfName ShadedVertices => PdfName.Std.ShadedVertices;
        /// <summary>
        /// Grayscale without lighting (PRC only).
        /// </summary>
        public static PdfName Illustration => PdfName.Std.Illustration;
        /// <summary>
        /// Solid, transparency, and other attributes as specified are encoded in the PRC data greyscale without lighting (PRC only).
        /// </summary>
        public static PdfName SolidOutline => PdfName.Std.SolidOutline;
        /// <summary>
        /// Shade PRC model with its light sources.
        /// </summary>
        public static PdfName ShadedIllustration => PdfName.Std.ShadedIllustration;
    }

    /// <summary>
    /// The lighting scheme type for <see cref="Model3DLightingSchemeType"/>.
    /// </summary>
    public static class Model3DLightingSchemeType
    {
        /// <summary>
        /// The renderer should provide some hardcoded lighting effect. This is a hint to the renderer, and is intended to mean a single intense point light illuminating the scene, and no ambient light.
        /// </summary>
        public static PdfName Artwork => PdfName.Std.Artwork;
        /// <summary>
        /// The renderer should provide no lighting.This is a hint to the renderer, and is intended to mean full-intensity uniform lighting.
        /// </summary>
        public static PdfName None => PdfName.Std.None;
        /// <summary>
        /// Day, Night and Hard have no description of their own. Like the other members, each
        /// returns the predefined PDF name of the same spelling from PdfName.Std.
        /// </summary>
        public static PdfName Day => PdfName.Std.Day;
        public static PdfName Night => PdfName.Std.Night;
        public static PdfName Hard => PdfName.Std.Hard;
        /// <summary>
        /// The renderer should provide white directional lights from each octant, for use in CAD applications.
        /// </summary>
        public static PdfName Primary => PdfName.Std.Primary;
        /// <summary>
        /// The renderer should provide blue directional lights from each octant, for use in CAD applications.
        /// </summary>
        public static PdfName Blue => PdfName.Std.Blue;
        /// <summary>
        /// The renderer should provide red directional lights from each octant, for use in CAD applications.
        /// </summary>
        public static PdfName Red => PdfName.Std.Red;
        /// <summary>
        /// The renderer should provide yellow directional lights from each octant, for use in CAD applications.
        /// </summary>
        public static PdfName Cube => PdfName.Std.Cube;
        /// <summary>
        /// The renderer should provide white directional plus ambient lights from each octant, for use in CAD applications.
        /// </summary>
        public static PdfName CAD => PdfName.Std.CAD;
        /// <summary>
        /// The renderer should provide a headlamp directed into the screen.
        /// </summary>
        public static PdfName Headlamp => PdfName.Std.Headlamp;
    }
}
