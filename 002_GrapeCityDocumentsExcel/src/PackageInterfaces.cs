/*
 * Opens a stream as a package of named entries: IPackageOpener returns a disposable IPackage,
 * which finds entries by name or lists them, and each entry gives its name, length and a Stream
 * from Open. Called with only a stream, OpenPackage uses Read and leaves the stream open.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace GrapeCity.Documents.Excel
{
    internal interface IPackageOpener
    {
        IPackage OpenPackage(Stream stream, FileAccessMode mode = FileAccessMode.Read, bool leaveOpen = true);
    }


    internal interface IPackage : IDisposable
    {
        IPackageEntry GetEntry(string uri);


        IPackageEntry OpenEntry(string partName);


        IEnumerable<IPackageEntry> GetEntries();
    }


    internal interface IPackageEntry
    {
        Stream Open();


        string Name { get; }


        long Length { get; }
    }
}
