using System;
using System.IO;
using System.Threading;
using GrapeCity.Documents.Word.DataObject;
using GrapeCity.Documents.Word.OpenXmlSchema;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// The base of word-processing documents: the package the document was read from, its body and
    /// its styles.
    /// </summary>
    public abstract class DocumentBase
    {
        private WordPackage _package;
        private Body _body;
        private StyleCollection _styles;
        private HeaderFooterStore _headerFooters;
        private ulong _modifyStamp;

        internal DocumentBase()
        {
            Reset(WordPackage.CreateBlank());
        }

        /// <summary>
        /// Gets the main body of the document.
        /// </summary>
        public Body Body => _body;

        /// <summary>
        /// Gets the styles defined in the document.
        /// </summary>
        public StyleCollection Styles => _styles ?? (_styles = new StyleCollection(this));

        /// <summary>
        /// Gets the document's font table.
        /// </summary>
        public FontInfoCollection Fonts => new FontInfoCollection(this);

        /// <summary>
        /// Gets the document's theme.
        /// </summary>
        public Theme Theme => new Theme(this);

        /// <summary>
        /// Gets the lists defined in the document.
        /// </summary>
        public ListTemplateCollection ListTemplates => new ListTemplateCollection(this);

        /// <summary>
        /// Gets the kind of file the document was read from.
        /// </summary>
        public DocumentType DocumentType => _package.DocumentType;

        internal WordPackage Package => _package;

        /// <summary>
        /// Gets the document as the word-processing document it is.
        /// </summary>
        internal BrabeVelDocument MainDocument => this as BrabeVelDocument;

        internal HeaderFooterStore HeaderFooters => _headerFooters;

        /// <summary>
        /// Gets the document-wide settings and properties.
        /// </summary>
        public Settings Settings => new Settings(this);

        /// <summary>
        /// Grows each time the content changes; layouts compare it to know when to start again.
        /// </summary>
        internal ulong DocumentModifyStamp => _modifyStamp;

        internal void Touch() => _modifyStamp++;

        /// <summary>
        /// Loads the document from a file, replacing the current content.
        /// </summary>
        public void Load(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                Load(fs);
        }

        /// <summary>
        /// Loads the document from a stream, replacing the current content.
        /// </summary>
        public void Load(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            Reset(WordPackage.Open(stream));
        }

        /// <summary>
        /// Saves the document to a file; the file name extension chooses the kind of document
        /// (.dotx, .docm, .dotm; any other is a document).
        /// </summary>
        public void Save(string path) => Save(path, TypeFromExtension(path));

        /// <summary>
        /// Saves the document to a file as the given kind of document.
        /// </summary>
        public void Save(string path, DocumentType documentType)
        {
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                Save(fs, documentType);
        }

        /// <summary>
        /// Saves the document to a stream as a document (.docx).
        /// </summary>
        public void Save(Stream stream) => Save(stream, DocumentType.Document);

        /// <summary>
        /// Saves the document to a stream as the given kind of document.
        /// </summary>
        public void Save(Stream stream, DocumentType documentType)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            _headerFooters.Flush();
            _package.Save(stream, documentType);
        }

        /// <summary>
        /// Removes all content: the document becomes an empty one-section document.
        /// </summary>
        public void Clear() => Reset(WordPackage.CreateBlank());

        private void Reset(WordPackage package)
        {
            _package?.Dispose();
            _package = package;
            _body = new Body(this, package.Body);
            _styles = null;
            _headerFooters = new HeaderFooterStore(this);
            _modifyStamp++;
        }

        private static DocumentType TypeFromExtension(string path)
        {
            switch (Path.GetExtension(path ?? string.Empty).ToLowerInvariant())
            {
                case ".dotx":
                    return DocumentType.Template;
                case ".docm":
                    return DocumentType.MacroEnabledDocument;
                case ".dotm":
                    return DocumentType.MacroEnabledTemplate;
                default:
                    return DocumentType.Document;
            }
        }
    }

    /// <summary>
    /// A word-processing document: load a .docx, change its content through <see cref="DocumentBase.Body"/>,
    /// save it again.
    /// </summary>
    public class BrabeVelDocument : DocumentBase
    {
        private static long s_guidCounter;

        /// <summary>
        /// Creates an empty document.
        /// </summary>
        public BrabeVelDocument()
        {
        }

        /// <summary>
        /// Set by tests: makes output that depends on time or chance repeatable.
        /// </summary>
        internal static bool TestMode { get; set; }

        /// <summary>
        /// When set, debugging output of ranges leaves out their identifiers.
        /// </summary>
        internal static bool HideGuidsInPrint { get; set; }

        /// <summary>
        /// Set while a layout is built from the document.
        /// </summary>
        internal bool NeedInitForLayout { get; set; }

        /// <summary>
        /// The licence state the layout reads to choose the notice it draws on pages. The word
        /// processing part has no licence key of its own, so a document is always unlicensed (0),
        /// and every page of a layout carries the unlicensed notice.
        /// </summary>
        internal int NotOK => 0;

        /// <summary>
        /// Returns a new identifier for a range; in test mode a counter, so runs repeat.
        /// </summary>
        internal static string GetGuid()
        {
            if (TestMode)
                return Interlocked.Increment(ref s_guidCounter).ToString("D8");
            return Guid.NewGuid().ToString("N");
        }
    }
}
