// The package part reader under the name Workbook.Open's loader and the sheet loaders give it.
global using DrawingWriter = GrapeCity.Documents.Excel.PackageModelReader;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// PackageModelReader's operations under its callers' names: a reads the package's shared
    /// parts (DataManager.Load.cs passes whether the macros are read, WriteWorkbook's last
    /// argument: the file is an .xlsm), j and ReadEntryBytes read a part's bytes.
    /// </summary>
    internal partial class PackageModelReader
    {
        public static void a(IPackage package, SpreadsheetDocument output, bool vba)
        {
            ReadPackage(package, output, vba);
        }

        public static byte[] j(IPackageEntry part)
        {
            return ReadAllBytes(part);
        }

        public static byte[] ReadEntryBytes(IPackageEntry part)
        {
            return ReadAllBytes(part);
        }
    }
}
