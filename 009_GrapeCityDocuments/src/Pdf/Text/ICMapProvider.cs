using System.IO;

namespace GrapeCity.Documents.Pdf.Text
{
    /// <summary>
    /// Provides the data of predefined CMaps (by name, e.g. UniJIS-UCS2-H) that the library does
    /// not carry itself; set one as <see cref="EldeRaDocument.CMapProvider"/>.
    /// </summary>
    public interface ICMapProvider
    {
        /// <summary>Gets the CMap file of a name, or null when the provider has none.</summary>
        Stream GetCMap(string name);
    }
}
