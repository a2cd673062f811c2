using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// How a package is opened: read an existing one, write a new one, or change one in place.
    /// </summary>
    internal enum PackageFileMode
    {
        Read,
        Create,
        Update,
    }

    /// <summary>
    /// Opens the zip packages (xlsx, xlsm) that the readers and writers work on. The loaders take
    /// it as an <see cref="IPackageOpener"/>; the older writers call it <c>a</c> and get an
    /// <see cref="OutputPackage"/>.
    /// </summary>
    internal class WorkbookPackage : IPackageOpener
    {
        public IPackage OpenPackage(Stream stream, FileAccessMode mode = FileAccessMode.Read, bool leaveOpen = true)
        {
            PackageFileMode fileMode = mode == FileAccessMode.Create ? PackageFileMode.Create
                : mode == FileAccessMode.Update ? PackageFileMode.Update : PackageFileMode.Read;
            return a(stream, fileMode, leaveOpen);
        }

        public OutputPackage a(Stream stream, PackageFileMode mode, bool leaveOpen)
        {
            return new OutputPackage(stream, mode, leaveOpen);
        }
    }

    /// <summary>
    /// A zip package. Part names are the entries' full names without a leading slash and are
    /// looked up without regard to case, as part names in a package are.
    /// </summary>
    internal class OutputPackage : IPackage
    {
        private readonly ZipArchive archive;

        private readonly PackageFileMode mode;

        private readonly Dictionary<string, PackagePart> parts = new Dictionary<string, PackagePart>(StringComparer.OrdinalIgnoreCase);

        private readonly List<PackagePart> order = new List<PackagePart>();

        public OutputPackage(Stream stream, PackageFileMode mode, bool leaveOpen)
        {
            this.mode = mode;
            ZipArchiveMode zipMode = mode == PackageFileMode.Create ? ZipArchiveMode.Create
                : mode == PackageFileMode.Update ? ZipArchiveMode.Update : ZipArchiveMode.Read;
            try
            {
                archive = new ZipArchive(stream, zipMode, leaveOpen);
            }
            catch (InvalidDataException e)
            {
                throw new ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidZipFileFormat, e);
            }
            if (zipMode != ZipArchiveMode.Create)
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Folder entries hold no part.
                    if (entry.FullName.EndsWith("/", StringComparison.Ordinal))
                    {
                        continue;
                    }
                    Add(new PackagePart(entry, mode == PackageFileMode.Read));
                }
            }
        }

        private static string Normalize(string name)
        {
            name = name.Replace('\\', '/');
            return name.StartsWith("/", StringComparison.Ordinal) ? name.Substring(1) : name;
        }

        private void Add(PackagePart part)
        {
            if (!parts.ContainsKey(part.Name))
            {
                parts.Add(part.Name, part);
                order.Add(part);
            }
        }

        /// <summary>
        /// The part of that name, or null when the package has none.
        /// </summary>
        public IPackageEntry GetEntry(string uri)
        {
            return FindPart(uri);
        }

        /// <summary>
        /// The part of that name; a package opened for writing makes it when it has none yet.
        /// </summary>
        public IPackageEntry OpenEntry(string partName)
        {
            return GetPart(partName);
        }

        public IEnumerable<IPackageEntry> GetEntries()
        {
            return order;
        }

        public PackagePart FindPart(string name)
        {
            PackagePart part;
            return name != null && parts.TryGetValue(Normalize(name), out part) ? part : null;
        }

        /// <summary>
        /// Makes a new part of that name (replacing none: the name must be new to the package).
        /// </summary>
        public PackagePart CreatePart(string name)
        {
            if (mode == PackageFileMode.Read)
            {
                throw new InvalidOperationException("The package is open for reading only.");
            }
            PackagePart part = new PackagePart(archive.CreateEntry(Normalize(name), CompressionLevel.Optimal), false);
            Add(part);
            return part;
        }

        public PackagePart GetPart(string name)
        {
            PackagePart part = FindPart(name);
            if (part == null && mode != PackageFileMode.Read)
            {
                part = CreatePart(name);
            }
            return part;
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }

    /// <summary>
    /// One part of a zip package. A part read from a package is opened as a seekable copy of its
    /// bytes, so it may be opened more than once and read in any order; a part being written
    /// opens the entry's own stream.
    /// </summary>
    internal class PackagePart : IPackageEntry
    {
        private readonly ZipArchiveEntry entry;

        private readonly bool readOnly;

        public PackagePart(ZipArchiveEntry entry, bool readOnly)
        {
            this.entry = entry;
            this.readOnly = readOnly;
        }

        public string Name
        {
            get { return entry.FullName; }
        }

        public string e
        {
            get { return Name; }
        }

        public long Length
        {
            get { return entry.Length; }
        }

        public Stream Open()
        {
            if (!readOnly)
            {
                return entry.Open();
            }
            MemoryStream copy = new MemoryStream(entry.Length > int.MaxValue ? 0 : (int)entry.Length);
            using (Stream source = entry.Open())
            {
                source.CopyTo(copy);
            }
            copy.Position = 0L;
            return copy;
        }

        public Stream b()
        {
            return Open();
        }

        public Stream GetStream()
        {
            return Open();
        }

        public Stream OpenStream()
        {
            return Open();
        }
    }
}
