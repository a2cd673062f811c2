using System;
using System.Globalization;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Document-wide settings: the properties of the document and the settings part.
    /// </summary>
    public class Settings
    {
        private readonly DocumentBase _document;

        internal Settings(DocumentBase document)
        {
            _document = document;
        }

        /// <summary>
        /// Gets the built-in properties of the document (title, author...).
        /// </summary>
        public BuiltinProperties BuiltinProperties => new BuiltinProperties(_document);

        /// <summary>
        /// Gets the distance between default tab stops in points (half an inch where the document
        /// sets none).
        /// </summary>
        public float DefaultTabStop
        {
            get
            {
                var v = _document.Package.MainPart.DocumentSettingsPart?.Settings?.GetFirstChild<W.DefaultTabStop>()?.Val;
                return v != null && v.HasValue ? v.Value / 20f : 36f;
            }
        }

        /// <summary>
        /// Gets whether even pages have headers and footers of their own.
        /// </summary>
        public bool OddAndEvenPagesHeaderFooter
        {
            get
            {
                var even = _document.Package.MainPart.DocumentSettingsPart?.Settings?.GetFirstChild<W.EvenAndOddHeaders>();
                return even != null && (even.Val == null || even.Val.Value);
            }
        }
    }

    /// <summary>
    /// The built-in properties of a document: the package's core properties.
    /// </summary>
    public class BuiltinProperties
    {
        private readonly DocumentBase _document;

        internal BuiltinProperties(DocumentBase document)
        {
            _document = document;
        }

        // The package's core properties are reached only through this interface, which the
        // package marks as experimental.
#pragma warning disable OOXML0001
        private DocumentFormat.OpenXml.Packaging.IPackageProperties Core => _document.Package.Package.PackageProperties;
#pragma warning restore OOXML0001

        /// <summary>Gets or sets the title.</summary>
        public string Title { get => Core.Title; set { Core.Title = value; _document.Touch(); } }

        /// <summary>Gets or sets the subject.</summary>
        public string Subject { get => Core.Subject; set { Core.Subject = value; _document.Touch(); } }

        /// <summary>Gets or sets the author.</summary>
        public string Author { get => Core.Creator; set { Core.Creator = value; _document.Touch(); } }

        /// <summary>Gets or sets the keywords.</summary>
        public string Keywords { get => Core.Keywords; set { Core.Keywords = value; _document.Touch(); } }

        /// <summary>Gets or sets the description (comments).</summary>
        public string Comments { get => Core.Description; set { Core.Description = value; _document.Touch(); } }

        /// <summary>Gets or sets who saved the document last.</summary>
        public string LastSavedBy { get => Core.LastModifiedBy; set { Core.LastModifiedBy = value; _document.Touch(); } }

        /// <summary>Gets or sets when the document was created.</summary>
        public DateTime? CreatedTime { get => Core.Created; set { Core.Created = value; _document.Touch(); } }

        /// <summary>Gets or sets when the document was saved last.</summary>
        public DateTime? LastSavedTime { get => Core.Modified; set { Core.Modified = value; _document.Touch(); } }

        /// <summary>Gets or sets the revision number.</summary>
        public int Revision
        {
            get => int.TryParse(Core.Revision, NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) ? r : 0;
            set { Core.Revision = value.ToString(CultureInfo.InvariantCulture); _document.Touch(); }
        }
    }
}
