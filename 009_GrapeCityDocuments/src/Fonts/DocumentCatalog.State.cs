using System.Collections.Generic;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;

namespace GrapeCity.Documents.Fonts
{
    // The state DocumentCatalog.cs works on (the first commit does not declare it).
    internal partial class DocumentCatalog
    {
        /// <summary>The document.</summary>
        internal EldeRaDocument afh;

        /// <summary>The version given when the catalog has no Version entry.</summary>
        internal PdfName afi;

        /// <summary>Optional content (layers).</summary>
        private OptionalContentProperties afj;

        /// <summary>The document security store (DSS).</summary>
        private DocumentSecurityStore afk;

        /// <summary>The interactive form.</summary>
        private AcroForm afl;

        /// <summary>The root of the page tree.</summary>
        private PageTreeNode afm;

        /// <summary>The structure tree.</summary>
        private StructTreeRoot afn;

        /// <summary>The outline, once asked for.</summary>
        private OutlineTree afo;

        private ViewerPreferences afp;

        /// <summary>The catalog's Dests dictionary (named destinations of PDF 1.1).</summary>
        private NamedDestinations afq;

        /// <summary>The Names dictionary.</summary>
        private NameDictionaryWrapper afr;

        /// <summary>Named destinations of both kinds, by name.</summary>
        private DestinationNameDictionary afs;

        private PageLabelTree aft;

        /// <summary>True once the catalog was read from a file (Load).</summary>
        private bool t_;

        /// <summary>The document (the security store reads it).</summary>
        internal EldeRaDocument Doc => afh;

        /// <summary>The catalog dictionary.</summary>
        internal IPdfDict PdfDict => m_PdfObject;

        internal AcroForm AcroForm => afl;

        /// <summary>The root of the page tree (its Items are the pages).</summary>
        internal PageTreeNode PageTree => afm;

        internal PageTreeNode _allPages => afm;

        internal OptionalContentProperties OptionalContent => afj;

        internal OptionalContentProperties _optionalContent => afj;

        internal DocumentSecurityStore SecurityStore => afk;

        /// <summary>The document-level scripts (JavaScript name tree of the Names dictionary).</summary>
        internal JavaScriptTree _jsscript => Names.JavaScript;

        /// <summary>The attached files (EmbeddedFiles name tree of the Names dictionary).</summary>
        internal EmbeddedFileTree _embeddedFileDictionary => Names.EmbeddedFiles;

        internal partial class NamedDestinations
        {
            private DocumentCatalog p;
            private DestinationMap q;

            /// <summary>Before a linearized save: every entry is read as a destination (wrapped), so the written ones are the wrappers.</summary>
            internal void PrepareForWrite()
            {
                foreach (PdfName key in System.Linq.Enumerable.ToArray(m_PdfObject.Dict.Keys))
                    PdfObjectHelper.Get<IDestination, IPdfObject>(m_PdfObject, key, Document, (d, o) => (IDestination)DocAction.b(d, o));
            }

            private protected partial class DestinationMap
            {
                private readonly NamedDestinations afu;

                partial class DestinationEnumerator
                {
                    private readonly IEnumerator<KeyValuePair<PdfName, IPdfObject>> afv;
                    private KeyValuePair<PdfName, IDestination> b;
                }
            }
        }

        internal partial class DestinationNameDictionary
        {
            private readonly DocumentCatalog afy;
            private readonly NamedDestinations afz;
            private readonly DestinationTree aga;
        }

        internal partial class NameDictionaryWrapper
        {
            private DocumentCatalog p;
            private DestinationTree l;
            private EmbeddedFileTree r;
            private JavaScriptTree s;

            /// <summary>Before a linearized save: the name trees in use are brought up to date.</summary>
            internal void PrepareForWrite()
            {
                l?.PrepareTree();
                r?.PrepareTree();
                s?.PrepareTree();
            }
        }
    }
}
