using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word.OpenXmlSchema
{
    /// <summary>
    /// Holds a word-processing package in memory. The content model reads and changes the package's
    /// elements in place, so every part, relationship and element the model does not touch is written
    /// back exactly as it was read.
    /// </summary>
    internal sealed class WordPackage : IDisposable
    {
        private MemoryStream _buffer;
        private WordprocessingDocument _package;

        private WordPackage(MemoryStream buffer, WordprocessingDocument package)
        {
            _buffer = buffer;
            _package = package;
            var main = package.MainDocumentPart;
            if (main.Document.Body == null)
                main.Document.AppendChild(new W.Body());
        }

        /// <summary>
        /// Reads a package from the stream (from its current position) into memory.
        /// </summary>
        internal static WordPackage Open(Stream source)
        {
            var buffer = new MemoryStream();
            source.CopyTo(buffer);
            buffer.Position = 0;
            WordprocessingDocument package;
            try
            {
                package = WordprocessingDocument.Open(buffer, true);
            }
            catch (OpenXmlPackageException ex)
            {
                throw new InvalidDataException("The stream does not hold a word-processing package.", ex);
            }
            if (package.MainDocumentPart == null || package.MainDocumentPart.Document == null)
            {
                package.Dispose();
                throw new InvalidDataException("The package has no main document part.");
            }
            return new WordPackage(buffer, package);
        }

        /// <summary>
        /// Creates an empty document: one section, US Letter, one-inch margins.
        /// </summary>
        internal static WordPackage CreateBlank()
        {
            var buffer = new MemoryStream();
            var package = WordprocessingDocument.Create(buffer, WordprocessingDocumentType.Document);
            var main = package.AddMainDocumentPart();
            main.Document = new W.Document(new W.Body(new W.SectionProperties(
                new W.PageSize { Width = 12240U, Height = 15840U },
                new W.PageMargin { Top = 1440, Right = 1440U, Bottom = 1440, Left = 1440U, Header = 720U, Footer = 720U, Gutter = 0U })));
            return new WordPackage(buffer, package);
        }

        internal WordprocessingDocument Package => _package;

        internal MainDocumentPart MainPart => _package.MainDocumentPart;

        internal W.Body Body => MainPart.Document.Body;

        internal DocumentType DocumentType => FromPackageType(_package.DocumentType);

        /// <summary>
        /// Writes the package to the target stream as the given kind of document. The package in
        /// memory stays open and unchanged, so the document can be saved again.
        /// </summary>
        internal void Save(Stream target, DocumentType type)
        {
            _package.Save();
            var temp = new MemoryStream();
            using (var copy = (WordprocessingDocument)_package.Clone(temp, true))
            {
                var wanted = ToPackageType(type);
                if (copy.DocumentType != wanted)
                    copy.ChangeDocumentType(wanted);
            }
            temp.Position = 0;
            temp.CopyTo(target);
        }

        /// <summary>
        /// Returns the part whose root holds the element (the main document, a header, a footer...).
        /// </summary>
        internal OpenXmlPart GetPart(OpenXmlElement element)
        {
            OpenXmlElement root = element;
            while (root.Parent != null)
                root = root.Parent;
            var partRoot = root as OpenXmlPartRootElement;
            return partRoot?.OpenXmlPart ?? MainPart;
        }

        /// <summary>
        /// Adds an external hyperlink relationship to the part holding the element and returns its id.
        /// </summary>
        internal string AddHyperlinkRelationship(OpenXmlElement owner, Uri address)
        {
            var part = GetPart(owner);
            return part.AddHyperlinkRelationship(address, address.IsAbsoluteUri).Id;
        }

        /// <summary>
        /// Adds an image part beside the part holding the element and returns its relationship id.
        /// </summary>
        internal string AddImage(OpenXmlElement owner, byte[] data, string contentType)
        {
            var part = GetPart(owner);
            ImagePart image;
            // The parts of the stories put images under their own folder (word/media).
            switch (part)
            {
                case MainDocumentPart main:
                    image = main.AddImagePart(contentType);
                    break;
                case HeaderPart header:
                    image = header.AddImagePart(contentType);
                    break;
                case FooterPart footer:
                    image = footer.AddImagePart(contentType);
                    break;
                case FootnotesPart footnotes:
                    image = footnotes.AddImagePart(contentType);
                    break;
                case EndnotesPart endnotes:
                    image = endnotes.AddImagePart(contentType);
                    break;
                case WordprocessingCommentsPart comments:
                    image = comments.AddImagePart(contentType);
                    break;
                default:
                    image = part.AddNewPart<ImagePart>(contentType, null);
                    break;
            }
            using (var ms = new MemoryStream(data, false))
                image.FeedData(ms);
            return part.GetIdOfPart(image);
        }

        /// <summary>
        /// Returns the part the relationship id names, from the part holding the element; null when
        /// there is none.
        /// </summary>
        internal OpenXmlPart GetRelatedPart(OpenXmlElement owner, string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            var part = GetPart(owner);
            foreach (var pair in part.Parts)
            {
                if (pair.RelationshipId == id)
                    return pair.OpenXmlPart;
            }
            return null;
        }

        /// <summary>
        /// Drops the relationship when no element of the owner's part refers to it any more.
        /// </summary>
        internal void ReleaseRelationship(OpenXmlElement owner, string id)
        {
            if (string.IsNullOrEmpty(id))
                return;
            var part = GetPart(owner);
            var root = part.RootElement;
            if (root == null)
                return;
            foreach (var e in root.Descendants())
            {
                foreach (var a in e.GetAttributes())
                {
                    if (a.Value == id && a.NamespaceUri == RelationshipNamespace)
                        return;
                }
            }
            if (part.Parts.Any(p => p.RelationshipId == id))
                part.DeletePart(id);
        }

        internal const string RelationshipNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        /// <summary>
        /// Returns the styles part's root, creating the part when the package has none.
        /// </summary>
        internal W.Styles GetStyles(bool create)
        {
            var part = MainPart.StyleDefinitionsPart;
            if (part == null)
            {
                if (!create)
                    return null;
                part = MainPart.AddNewPart<StyleDefinitionsPart>();
                part.Styles = new W.Styles();
            }
            else if (part.Styles == null)
            {
                part.Styles = new W.Styles();
            }
            return part.Styles;
        }

        /// <summary>
        /// Names the content type of image bytes from their signature; null when unknown.
        /// </summary>
        internal static string SniffImageType(byte[] data)
        {
            if (data.Length >= 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
                return "image/png";
            if (data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF)
                return "image/jpeg";
            if (data.Length >= 6 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F')
                return "image/gif";
            if (data.Length >= 2 && data[0] == 'B' && data[1] == 'M')
                return "image/bmp";
            if (data.Length >= 4 && ((data[0] == 'I' && data[1] == 'I' && data[2] == 42) || (data[0] == 'M' && data[1] == 'M' && data[3] == 42)))
                return "image/tiff";
            return null;
        }

        /// <summary>
        /// Brings the loose spellings of image content types to the registered ones.
        /// </summary>
        internal static string NormalizeImageType(string contentType)
        {
            if (string.IsNullOrEmpty(contentType))
                return null;
            var ct = contentType.Trim().ToLowerInvariant();
            switch (ct)
            {
                case "image/jpg":
                case "image/pjpeg":
                    return "image/jpeg";
                case "image/tif":
                    return "image/tiff";
                case "image/x-png":
                    return "image/png";
                case "image/x-emf":
                    return "image/x-emf";
                default:
                    return ct;
            }
        }

        private static WordprocessingDocumentType ToPackageType(DocumentType type)
        {
            switch (type)
            {
                case DocumentType.Template:
                    return WordprocessingDocumentType.Template;
                case DocumentType.MacroEnabledDocument:
                    return WordprocessingDocumentType.MacroEnabledDocument;
                case DocumentType.MacroEnabledTemplate:
                    return WordprocessingDocumentType.MacroEnabledTemplate;
                default:
                    return WordprocessingDocumentType.Document;
            }
        }

        private static DocumentType FromPackageType(WordprocessingDocumentType type)
        {
            switch (type)
            {
                case WordprocessingDocumentType.Template:
                    return DocumentType.Template;
                case WordprocessingDocumentType.MacroEnabledDocument:
                    return DocumentType.MacroEnabledDocument;
                case WordprocessingDocumentType.MacroEnabledTemplate:
                    return DocumentType.MacroEnabledTemplate;
                default:
                    return DocumentType.Document;
            }
        }

        public void Dispose()
        {
            _package?.Dispose();
            _buffer?.Dispose();
            _package = null;
            _buffer = null;
        }
    }
}
