using System.Collections.Generic;

namespace GrapeCity.Documents.Pdf.Layers
{
    /// <summary>
    /// The optional content in force while a content stream is walked: a stack with one entry per
    /// open marked-content section. A layer section (BDC /OC) is visible when its layer is active
    /// and the section around it is visible; other marked content keeps the visibility around it.
    /// </summary>
    internal sealed class OptionalContentState
    {
        /// <summary>An open marked-content section.</summary>
        internal sealed class Entry
        {
            internal Entry(OptionalContentIdentifier layer, bool visible)
            {
                Layer = layer;
                IsVisible = visible;
            }

            /// <summary>The layer of the section; null for marked content that names none.</summary>
            public OptionalContentIdentifier Layer { get; }

            /// <summary>Whether content of the section is shown.</summary>
            public bool IsVisible { get; }
        }

        private readonly Stack<Entry> m_Entries = new Stack<Entry>();

        /// <summary>The innermost open section; null when none is open.</summary>
        public Entry CurrentLayer => m_Entries.Count > 0 ? m_Entries.Peek() : null;

        /// <summary>Opens a layer section (BDC /OC): visible when active and inside visible content.</summary>
        public void BeginLayer(OptionalContentIdentifier layer, bool active)
        {
            var outer = CurrentLayer;
            m_Entries.Push(new Entry(layer, active && (outer == null || outer.IsVisible)));
        }

        /// <summary>Opens marked content that names no layer: it keeps the visibility around it.</summary>
        public void BeginMarkedContent()
        {
            var outer = CurrentLayer;
            m_Entries.Push(outer == null ? null : new Entry(outer.Layer, outer.IsVisible));
        }

        /// <summary>Closes the innermost section (EMC); an EMC with none open is ignored.</summary>
        public void EndMarkedContent()
        {
            if (m_Entries.Count > 0)
                m_Entries.Pop();
        }
    }
}
