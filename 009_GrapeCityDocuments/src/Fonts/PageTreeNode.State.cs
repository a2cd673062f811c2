using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
    // The state PageTreeNode.cs works on (the first commit does not declare it).
    internal partial class PageTreeNode
    {
        /// <summary>The catalog the page tree belongs to.</summary>
        internal DocumentCatalog ap;

        /// <summary>The pages of the document, in order.</summary>
        internal PageCollection api;

        /// <summary>The pages of the document, in order.</summary>
        internal PageCollection Items => api;

        /// <summary>True once the tree was read from a file (Load); a tree never loaded is built anew on save.</summary>
        private bool t_;

        private partial class PageKidsArray
        {
            /// <summary>The node whose pages the array shows.</summary>
            private readonly PageTreeNode e;

            /// <summary>The first page index shown.</summary>
            private readonly int f;

            /// <summary>The index after the last page shown.</summary>
            private readonly int g;

            /// <summary>State bits: 1 loaded, 2 changed.</summary>
            private int d;

            private partial class PageKidsEnumerator
            {
                private readonly PageKidsArray apk;

                /// <summary>The current page index.</summary>
                private int b;

                private IPdfObject c;
            }
        }
    }
}
