using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An entry of the package layout the workbook export builds: a part (Part) written under its name
    /// (Name) and file extension (Extension), or a folder of entries (Entries) under its name. A part made without
    /// an extension is written as a JSON part.
    /// </summary>
    internal class PartEntry
    {
        public PartEntry(string name, List<PartEntry> children)
        {
            Name = name;
            Entries = children;
        }

        public PartEntry(string name, ExportPart part)
            : this(name, part, XmlNames.JsonExtension)
        {
        }

        public PartEntry(string name, ExportPart part, string extension)
        {
            Name = name;
            Part = part;
            Extension = extension;
        }

        /// <summary>The name of the part or folder (may hold "/" before the package layout is expanded).</summary>
        public string Name;

        /// <summary>The file extension of a part ("" or null for none).</summary>
        public string Extension;

        /// <summary>The part, or null for a folder.</summary>
        public ExportPart Part;

        /// <summary>The entries of a folder, or null for a part.</summary>
        public List<PartEntry> Entries;
    }
}
