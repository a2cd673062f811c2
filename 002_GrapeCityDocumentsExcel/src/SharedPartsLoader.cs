using System.IO;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The package-wide parts the workbook loaders read around the workbook part: its digital
    /// signatures. a reads them first (with nothing else of the package needed), into the
    /// document's signature manager, each checked against the package's parts; b, once the sheets
    /// and their drawings are read, gives each signature line shape its signature (a line not yet
    /// signed becomes an unsigned line signature).
    /// </summary>
    internal static class SharedPartsLoader
    {
        public static void a(IPackage package, Stream stream, SpreadsheetDocument book)
        {
            book.SignatureManager.Load(name => ReadPart(package, name));
        }

        public static void b(IPackage package, SpreadsheetDocument book)
        {
            foreach (Worksheet2 sheet in book.Worksheets2)
            {
                foreach (Drawing.Shape2 shape in sheet.Shapes)
                {
                    if (shape is Drawing.SignatureShape line)
                    {
                        book.SignatureManager.BindLine(line);
                    }
                }
            }
        }

        private static byte[] ReadPart(IPackage package, string name)
        {
            IPackageEntry entry = package.GetEntry(name);
            if (entry == null)
            {
                return null;
            }
            using (Stream data = entry.Open())
            using (MemoryStream copy = new MemoryStream())
            {
                data.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
