/*
 * Copies a table's related part into table.RawPartData as raw bytes. A null or empty path, or a
 * missing entry, leaves RawPartData unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel.Core.Table;

namespace GrapeCity.Documents.Excel
{
    internal static class RawPartLoader
    {
        internal static void LoadRawPart(IPackage package, TableDefinition table, string path)
        {
            if (string.IsNullOrEmpty(path)) return;

            // Every ".." is replaced with "xl", so "../queryTables/queryTable1.xml" maps to
            // "xl/queryTables/queryTable1.xml".
            path = path.Replace("..", "xl");
            var file = package.GetEntry(path);
            if (file == null) return;
            using (Stream stream = file.Open())
            {
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                table.RawPartData = buffer.ToArray();
            }
        }
    }
}
