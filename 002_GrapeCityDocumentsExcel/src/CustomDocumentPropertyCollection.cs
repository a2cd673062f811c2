using System;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The custom document properties of a workbook: the custom list of its document, read
    /// through the base collection, and the Add methods. A new property is stored as an entry of
    /// the document's custom property list and gets its value (and with it its stored type)
    /// through the property's own Value setter. A linked property keeps the defined name it links
    /// to; its value and type are read from the linked cell.
    /// </summary>
    internal sealed class CustomDocumentPropertyCollection : DocumentPropertyCollection, ICustomDocumentPropertyCollection
    {
        private readonly IWorkbookDocument document;

        internal CustomDocumentPropertyCollection(Workbook workbook)
            : base(workbook, false)
        {
            document = workbook.Model;
        }

        public IDocumentProperty Add(string name, string value)
        {
            return AddValue(name, value);
        }

        public IDocumentProperty Add(string name, int value)
        {
            return AddValue(name, value);
        }

        public IDocumentProperty Add(string name, DateTime value)
        {
            return AddValue(name, value);
        }

        public IDocumentProperty Add(string name, bool value)
        {
            return AddValue(name, value);
        }

        public IDocumentProperty Add(string name, double value)
        {
            return AddValue(name, value);
        }

        public IDocumentProperty AddLinkToContent(string name, string linkToSource)
        {
            CheckName(name);
            EmbeddedObjectInfo info = new EmbeddedObjectInfo { ProgId = name, IsLinked = true, Path = linkToSource };
            document.CustomDocumentProperties.Add(info);
            return new DocumentProperty(document, info);
        }

        private IDocumentProperty AddValue(string name, object value)
        {
            CheckName(name);
            EmbeddedObjectInfo info = new EmbeddedObjectInfo { ProgId = name };
            document.CustomDocumentProperties.Add(info);
            DocumentProperty property = new DocumentProperty(document, info);
            property.Value = value;
            return property;
        }

        /// <summary>
        /// Names are unique in the collection (compared as the indexer compares them); a taken name
        /// is refused before anything is stored.
        /// </summary>
        private void CheckName(string name)
        {
            if (Contains(name))
                throw new ArgumentException(ResourceStrings.ExceptionDocumentPropertyDulicateName2);
        }
    }
}
