using System.Collections.Generic;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;

namespace GrapeCity.Documents.Fonts
{
    // The state DocumentCatalog.cs works on.
    internal partial class DocumentCatalog
    {
        /// <summary>The document.</summary>
        internal EldeRaDocument OwnerDocument;

        /// <summary>The version given when the catalog has no Version entry.</summary>
        internal PdfName HeaderVersion;

        /// <summary>Optional content (layers).</summary>
        private OptionalContentProperties m_OptionalContent;

        /// <summary>The document security store (DSS).</summary>
        private DocumentSecurityStore m_SecurityStore;

        /// <summary>The interactive form.</summary>
        private AcroForm m_AcroForm;

        /// <summary>The root of the page tree.</summary>
        private PageTreeNode m_PageTree;

        /// <summary>The structure tree.</summary>
        private StructTreeRoot m_StructTreeRoot;

        /// <summary>The outline, once asked for.</summary>
        private OutlineTree m_Outlines;

        private ViewerPreferences m_ViewerPreferences;

        /// <summary>The catalog's Dests dictionary (named destinations of PDF 1.1).</summary>
        private NamedDestinations m_Dests;

        /// <summary>The Names dictionary.</summary>
        private NameDictionaryWrapper m_Names;

        /// <summary>Named destinations of both kinds, by name.</summary>
        private DestinationNameDictionary m_DestinationNames;

        private PageLabelTree m_PageLabels;

        /// <summary>True once the catalog was read from a file (Load).</summary>
        private bool m_Loaded;

        /// <summary>The document (the security store reads it).</summary>
        internal EldeRaDocument Doc => OwnerDocument;

        /// <summary>The catalog dictionary.</summary>
        internal IPdfDict PdfDict => m_PdfObject;

        internal AcroForm AcroForm => m_AcroForm;

        /// <summary>The root of the page tree (its Items are the pages).</summary>
        internal PageTreeNode PageTree => m_PageTree;

        internal PageTreeNode _allPages => m_PageTree;

        internal OptionalContentProperties OptionalContent => m_OptionalContent;

        internal OptionalContentProperties _optionalContent => m_OptionalContent;

        internal DocumentSecurityStore SecurityStore => m_SecurityStore;

        /// <summary>The document-level scripts (JavaScript name tree of the Names dictionary).</summary>
        internal JavaScriptTree _jsscript => Names.JavaScript;

        /// <summary>The attached files (EmbeddedFiles name tree of the Names dictionary).</summary>
        internal EmbeddedFileTree _embeddedFileDictionary => Names.EmbeddedFiles;

        internal partial class NamedDestinations
        {
            private DocumentCatalog m_Catalog;
            private DestinationMap m_Map;

            /// <summary>Before a linearized save: every entry is read as a destination (wrapped), so the written ones are the wrappers.</summary>
            internal void PrepareForWrite()
            {
                foreach (PdfName key in System.Linq.Enumerable.ToArray(m_PdfObject.Dict.Keys))
                    PdfObjectHelper.Get<IDestination, IPdfObject>(m_PdfObject, key, Document, (d, o) => (IDestination)DocAction.CreateDestination(d, o));
            }

            private protected partial class DestinationMap
            {
                private readonly NamedDestinations m_Owner;

                partial class DestinationEnumerator
                {
                    private readonly IEnumerator<KeyValuePair<PdfName, IPdfObject>> m_Source;
                    private KeyValuePair<PdfName, IDestination> m_Current;
                }
            }
        }

        internal partial class DestinationNameDictionary
        {
            private readonly DocumentCatalog m_Catalog;
            private readonly NamedDestinations m_Dests;
            private readonly DestinationTree m_DestTree;
        }

        internal partial class NameDictionaryWrapper
        {
            private DocumentCatalog m_Catalog;
            private DestinationTree m_Destinations;
            private EmbeddedFileTree m_EmbeddedFiles;
            private JavaScriptTree m_JavaScript;

            /// <summary>Before a linearized save: the name trees in use are brought up to date.</summary>
            internal void PrepareForWrite()
            {
                m_Destinations?.PrepareTree();
                m_EmbeddedFiles?.PrepareTree();
                m_JavaScript?.PrepareTree();
            }
        }
    }
}
