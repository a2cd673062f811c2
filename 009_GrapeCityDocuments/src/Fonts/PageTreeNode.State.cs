using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
    // The state PageTreeNode.cs works on.
    internal partial class PageTreeNode
    {
        /// <summary>The catalog the page tree belongs to.</summary>
        internal DocumentCatalog Catalog;

        /// <summary>The pages of the document, in order.</summary>
        internal PageCollection m_Pages;

        /// <summary>The pages of the document, in order.</summary>
        internal PageCollection Items => m_Pages;

        /// <summary>True once the tree was read from a file (Load); a tree never loaded is built anew on save.</summary>
        private bool m_Loaded;

        private partial class PageKidsArray
        {
            /// <summary>The node whose pages the array shows.</summary>
            private readonly PageTreeNode m_Node;

            /// <summary>The first page index shown.</summary>
            private readonly int m_Start;

            /// <summary>The index after the last page shown.</summary>
            private readonly int m_End;

            /// <summary>State bits: 1 loaded, 2 changed.</summary>
            private int m_State;

            private partial class PageKidsEnumerator
            {
                private readonly PageKidsArray m_Array;

                /// <summary>The current page index.</summary>
                private int m_Index;

                private IPdfObject m_Current;
            }
        }
    }
}
