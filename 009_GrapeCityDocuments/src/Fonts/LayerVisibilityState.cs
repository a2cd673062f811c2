using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Layers;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// Follows the optional content (layers) around the operators of a content list while they are
    /// walked: each marked-content section opens a level, a layer section makes its content visible
    /// or not, and nested sections inherit the visibility of the one around them.
    /// </summary>
    internal class GraphicsState
    {
        private readonly Stack<LayerLevel> levels = new Stack<LayerLevel>();

        /// <summary>
        /// The innermost level, or null outside any marked content.
        /// </summary>
        public LayerLevel CurrentLayer => levels.Count > 0 ? levels.Peek() : null;

        /// <summary>
        /// Opens the section of a layer; its content is visible when the layer is active and the
        /// content around it is visible.
        /// </summary>
        public void BeginLayer(OptionalContentIdentifier layer, bool active)
        {
            var outer = CurrentLayer;
            levels.Push(new LayerLevel(layer, active && (outer == null || outer.IsVisible)));
        }

        /// <summary>
        /// Opens a marked-content section that is no layer: it keeps the visibility around it.
        /// </summary>
        public void BeginMarkedContent()
        {
            var outer = CurrentLayer;
            levels.Push(new LayerLevel(outer?.Layer, outer == null || outer.IsVisible));
        }

        /// <summary>
        /// Closes the innermost section; an end without a begin is ignored.
        /// </summary>
        public void EndMarkedContent()
        {
            if (levels.Count > 0)
                levels.Pop();
        }

        internal class LayerLevel
        {
            public readonly OptionalContentIdentifier Layer;
            public readonly bool IsVisible;

            public LayerLevel(OptionalContentIdentifier layer, bool isVisible)
            {
                Layer = layer;
                IsVisible = isVisible;
            }
        }
    }
}
