/*
 * Adds custom document properties to a workbook's data. Each typed Add rejects a name the
 * collection already contains. It then builds a CustomDocumentPropertyModel tagged with the
 * matching DocumentPropertyType, appends it to the shared CustomDocumentProperties list and
 * returns a DocumentProperty over that same model. AddLinkToContent resolves a defined name to a
 * worksheet cell, reads the cell's current value to choose the type, and stores the property as
 * linked to that name.
 */
using System;

using GrapeCity.Documents.Excel.Core;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
#nullable enable

    internal class DocumentProperties2 : DocumentPropertyCollection, ICustomDocumentPropertyCollection, IDocumentPropertyCollection
    {
        /// <summary>
        /// Workbook data shared with the owning workbook: new property models are appended to its
        /// CustomDocumentProperties list, and defined names and worksheets are looked up through
        /// it.
        /// </summary>
        private readonly WorkbookData _data;

        internal DocumentProperties2(Workbook book)
            : base(book, false)
        {
            _data = book._bookData;
        }

        #region ICustomDocumentPropertyCollection Members

        public IDocumentProperty Add(string name, string value)
        {
            // The duplicate check runs before anything is built, so a clashing name throws
            // ArgumentException and leaves the property list untouched. The other Add overloads
            // follow the same steps with only the type tag changed.
            if (Contains(name))
                throw new ArgumentException(ResourceStrings.ExceptionDocumentPropertyDulicateName2);
            var prop = new CustomDocumentPropertyModel(name, DocumentPropertyType.String, value, false, null);
            var docProperty = new DocumentProperty(_data, prop);
            _data.CustomDocumentProperties.Add(prop);
            return docProperty;
        }

        public IDocumentProperty Add(string name, int value)
        {
            if (Contains(name))
                throw new ArgumentException(ResourceStrings.ExceptionDocumentPropertyDulicateName2);
            var prop = new CustomDocumentPropertyModel(name, DocumentPropertyType.Int32, value, false, null);
            var docProperty = new DocumentProperty(_data, prop);
            _data.CustomDocumentProperties.Add(prop);
            return docProperty;
        }

        public IDocumentProperty Add(string name, DateTime value)
        {
            if (Contains(name))
                throw new ArgumentException(ResourceStrings.ExceptionDocumentPropertyDulicateName2);
            var prop = new CustomDocumentPropertyModel(name, DocumentPropertyType.DateTime, value, false, null);
            var docProperty = new DocumentProperty(_data, prop);
            _data.CustomDocumentProperties.Add(prop);
            return docProperty;
        }

        public IDocumentProperty Add(string name, bool value)
        {
            if (Contains(name))
                throw new ArgumentException(ResourceStrings.ExceptionDocumentPropertyDulicateName2);
            var prop = new CustomDocumentPropertyModel(name, DocumentPropertyType.Boolean, value, false, null);
            var docProperty = new DocumentProperty(_data, prop);
            _data.CustomDocumentProperties.Add(prop);
            return docProperty;
        }

        public IDocumentProperty Add(string name, double value)
        {
            if (Contains(name))
                throw new ArgumentException(ResourceStrings.ExceptionDocumentPropertyDulicateName2);
            var prop = new CustomDocumentPropertyModel(name, DocumentPropertyType.Double, value, false, null);
            var docProperty = new DocumentProperty(_data, prop);
            _data.CustomDocumentProperties.Add(prop);
            return docProperty;
        }

        public IDocumentProperty AddLinkToContent(string name, string linkToSource)
        {

            if (Contains(name))
                throw new ArgumentException(ResourceStrings.ExceptionDocumentPropertyDulicateName2);
            object? value = null;

            // The defined name's reference text is the link source, but the name itself, not the
            // resolved address, is what gets stored as the property's link.
            string linkSource = _data.Calc.DefinedNames[linkToSource].RefToString;

            // A leading double quote is removed, then a trailing one if present, so a quoted
            // Sheet1!$B$2 becomes Sheet1!$B$2; text without a leading quote is left as is.
            if (linkSource.StartsWith("\""))
            {
                linkSource = linkSource.Substring(1); // remove the quote \"
                if (linkSource.EndsWith("\""))
                    linkSource = linkSource.Substring(0, linkSource.Length - 1);
            }

            // Text before the first '!' is taken as the sheet name and compared exactly with each
            // worksheet name; without a '!' or without a matching sheet, value stays null.
            var indexSeparator = linkSource.IndexOf('!');
            if (indexSeparator >= 0)
            {
                string sheetName = linkSource.Substring(0, indexSeparator);
                var rect = CellRange.Parse(linkSource);
                foreach (IRangeHost sheet in _data.Worksheets)
                {
                    if (sheet.Name.Equals(sheetName))
                    {
                        // Only the top-left cell of the parsed range is read, so Sheet1!B2:C5
                        // reads B2.
                        value = sheet.ValCtrl.GetValueWithoutSpillCheck(rect.Top, rect.Left, true);
                        break;
                    }
                }
            }
            // String is the fallback, so a null value or any type other than DateTime, int, double
            // or bool is tagged String.
            DocumentPropertyType customPropertyType = DocumentPropertyType.String;
            if (value is string)
            {
                customPropertyType = DocumentPropertyType.String;
            }
            else if (value is DateTime)
            {
                customPropertyType = DocumentPropertyType.DateTime;
            }
            else if (value is int)
            {
                customPropertyType = DocumentPropertyType.Int32;
            }
            else if (value is double)
            {
                customPropertyType = DocumentPropertyType.Double;
            }
            else if (value is bool)
            {
                customPropertyType = DocumentPropertyType.Boolean;
            }
            var prop = new CustomDocumentPropertyModel(name, customPropertyType, value, true, linkToSource);
            var docProperty = new DocumentProperty(_data, prop);
            _data.CustomDocumentProperties.Add(prop);
            return docProperty;
        }

        #endregion

    }
}
