using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An entry of the package layout the workbook export builds: a part (g) written under its name
    /// (e) and file extension (f), or a folder of entries (h) under its name. A part made without
    /// an extension is written as a JSON part.
    /// </summary>
    internal class PartEntry
    {
        public PartEntry(string name, List<PartEntry> children)
        {
            e = name;
            h = children;
        }

        public PartEntry(string name, ExportPart part)
            : this(name, part, XmlNames.JsonExtension)
        {
        }

        public PartEntry(string name, ExportPart part, string extension)
        {
            e = name;
            g = part;
            f = extension;
        }

        /// <summary>The name of the part or folder (may hold "/" before the package layout is expanded).</summary>
        public string e;

        /// <summary>The file extension of a part ("" or null for none).</summary>
        public string f;

        /// <summary>The part, or null for a folder.</summary>
        public ExportPart g;

        /// <summary>The entries of a folder, or null for a part.</summary>
        public List<PartEntry> h;
    }
}
