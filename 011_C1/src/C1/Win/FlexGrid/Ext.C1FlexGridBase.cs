using System;
using System.IO;
using System.Text;
using System.Drawing.Printing;

namespace C1.Win.FlexGrid
{
    /// <summary>
    /// Provides methods and properties to ease coding with <see cref="C1.Win.FlexGrid.C1FlexGrid"/>.
    /// </summary>
    public static class Extensions
    {
        #region Load/Save grid methods

        /// <summary>
        /// Loads data from a stream into this control.
        /// </summary>
        /// <param name="stream">Stream to load from.</param>
        /// <param name="format">Data format. Use the Excel format when reading Excel documents.</param>
        /// <param name="flags">Flags that indicate various elements to import.</param>
        /// <param name="encoding">Encoding to use when loading a text file.</param>
        public static void LoadGrid(this C1.Win.FlexGrid.C1FlexGridBase grid, Stream stream, FileFormatEnum format, FileFlags flags, Encoding encoding)
        {
            // Each call builds a fresh loader bound to this grid; the loader captures the grid's
            // row and column collections at construction.
            GridLoader converter = new GridLoader(grid);
  
            // The stream is handed to a StreamReader inside a using block for text formats, so it
            // is disposed once loading ends.
            converter.LoadFromStream(stream, format, flags, encoding);
        }

        /// <summary>
        /// Loads data from a stream into this control.
        /// </summary>
        /// <param name="stream">Stream to load from.</param>
        /// <param name="format">Data format. Use the Excel format when reading Excel documents.</param>
        /// <param name="flags">Flags that indicate various elements to import.</param>
        public static void LoadGrid(this C1.Win.FlexGrid.C1FlexGridBase grid, Stream stream, FileFormatEnum format, FileFlags flags)
        {
            GridLoader converter = new GridLoader(grid);
   
            // Without an encoding argument, text formats are read as ASCII, with byte-order-mark
            // detection still applied by the reader.
            converter.LoadFromStream(stream, format, flags, Encoding.ASCII);
        }

        /// <summary>
        /// Loads data from a file into this control.
        /// </summary>
        /// <param name="fileName">File name of the Excel document to load.</param>
        /// <param name="format">File format.</param>
        /// <param name="flags">Flags that indicate various elements to import.</param>
        /// <param name="encoding">Encoding to use when loading text files.</param>
        public static void LoadGrid(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName, FileFormatEnum format, FileFlags flags, Encoding encoding)
        {
            // The encoding matters only for text formats; the Excel format ignores it and loads
            // the workbook's first sheet.
            GridLoader converter = new GridLoader(grid);
            
            converter.LoadFromFile(fileName, format, flags, encoding);
        }

        /// <summary>
        /// Loads data from a file into this control.
        /// </summary>
        /// <param name="fileName">File name of the Excel document to load.</param>
        /// <param name="format">File format.</param>
        /// <param name="flags">Flags that indicate various elements to import.</param>
        public static void LoadGrid(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName, FileFormatEnum format, FileFlags flags)
        {
            GridLoader converter = new GridLoader(grid);
            
            // Loads default to ASCII when no encoding is given, while file saves without one use
            // UTF-8.
            converter.LoadFromFile(fileName, format, flags, Encoding.ASCII);
        }

        /// <summary>
        /// Loads data from a file into this control, using the given file format.
        /// </summary>
        /// <param name="fileName">File name of the Excel document to load.</param>
        /// <param name="format">File format.</param>
        public static void LoadGrid(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName, FileFormatEnum format)
        {
            GridLoader converter = new GridLoader(grid);
            
            // With no flags, text loads start writing at the first non-fixed row and column.
            converter.LoadFromFile(fileName, format, FileFlags.None, Encoding.ASCII);
        }

        /// <summary>
        /// Loads into this control the data that exists in the worksheet specified by the <paramref name="sheetName" />
        /// parameter, or in the first worksheet when the sheet name is not specified.
        /// </summary>
        /// <param name="fileName">File name of the Excel document to load.</param>
        /// <param name="sheetName">Name of the worksheet to load.</param>
        /// <param name="flags">Flags that indicate various elements to import.</param>
        public static void LoadExcel(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName, string sheetName, FileFlags flags)
        {
            GridLoader converter = new GridLoader(grid);
            
            // A null or empty sheet name selects the first worksheet; the OpenXml flag forces the
            // OpenXml reader.
            converter.LoadExcelFile(fileName, sheetName, flags);
        }

        /// <summary>
        /// Loads the data stored in the worksheet specified by <paramref name="sheetName"/>,
        /// or the first worksheet's data if the sheet name is not specified, from a stream.
        /// </summary>
        /// <param name="stream">Stream to load from.</param>
        /// <param name="sheetName">Name of the worksheet to load.</param>
        /// <param name="flags">Flags that indicate various elements to import.</param>
        public static void LoadExcel(this C1.Win.FlexGrid.C1FlexGridBase grid, Stream stream, string sheetName, FileFlags flags)
        {
            GridLoader converter = new GridLoader(grid);
            
            // Without the OpenXml flag, the stream is treated as the legacy binary format for
            // default row height.
            converter.LoadExcelStream(stream, sheetName, flags);
        }

        /// <summary>
        /// Loads the data stored in the worksheet specified by <paramref name="sheetName"/>,
        /// or the first worksheet's data if the sheet name is not specified, from a file.
        /// </summary>
        /// <param name="fileName">File name of the Excel document to load.</param>
        /// <param name="sheetName">Name of the worksheet to load.</param>
        public static void LoadExcel(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName, string sheetName)
        {
            // Passing no flags means fixed cells are skipped, frozen panes are applied and merged
            // ranges are not imported.
            LoadExcel(grid, fileName, sheetName, FileFlags.None);
        }

        /// <summary>
        /// Loads the first worksheet's data from the given file.
        /// </summary>
        /// <param name="fileName">File name of the Excel document to load.</param>
        /// <param name="flags">Flags that indicate various elements to import.</param>
        public static void LoadExcel(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName, FileFlags flags)
        {
            // A null sheet name falls back to the first worksheet.
            LoadExcel(grid, fileName, null, flags);
        }

        /// <summary>
        /// Loads the first worksheet's data from the given file.
        /// </summary>
        /// <param name="fileName">File name of the Excel document to load.</param>
        public static void LoadExcel(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName)
        {
            LoadExcel(grid, fileName, null, FileFlags.None);
        }

        /// <summary>
        /// Retrieves the names of the worksheets contained in the given Excel document.
        /// </summary>
        /// <param name="fileName">File name of the Excel document.</param>
        /// <returns>An array of strings that contains the names of the worksheets included in the Excel document.</returns>
        public static string[] LoadExcelSheetNames(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName)
        {
            // The grid is unused; the names come only from the workbook file.
            return GridLoader.GetExcelSheetNames(fileName);
        }

        /// <summary>
        /// Retrieves the names of the worksheets contained in the given Excel document.
        /// </summary>
        /// <param name="stream">Stream of the Excel document.</param>
        /// <returns>An array of strings that contains the names of the worksheets included in the Excel document.</returns>
        public static string[] LoadExcelSheetNames(this C1.Win.FlexGrid.C1FlexGridBase grid, Stream stream)
        {
            // The grid is unused; the stream is read as a workbook to list its sheets.
            return GridLoader.GetExcelSheetNamesFromStream(stream);
        }

        /// <summary>
        /// Exports data from this control into a stream.
        /// </summary>
        /// <remarks>
        /// The data are exported in different ways depending on the value of the
        /// <paramref name="format" /> parameter.
        /// </remarks>
        /// <param name="stream">Stream to export to.</param>
        /// <param name="format">Format of the export file.</param>
        /// <param name="flags">Flags that indicate various elements to export.</param>
        /// <param name="encoding">Encoding to use when exporting text files.</param>
        public static void SaveGrid(this C1.Win.FlexGrid.C1FlexGridBase grid, Stream stream, FileFormatEnum format, FileFlags flags, Encoding encoding)
        {
            FlexGridExporter exporter = new FlexGridExporter(grid);
            // The encoding applies to text formats only.
            exporter.SaveToStream(stream, format, flags, encoding);
        }

        /// <summary>
        /// Exports data from this control into a stream.
        /// </summary>
        /// <remarks>
        /// The data are exported in different ways depending on the value of the
        /// <paramref name="format" /> parameter.
        /// </remarks>
        /// <param name="stream">Stream to export to.</param>
        /// <param name="format">Format of the export file.</param>
        /// <param name="flags">Flags that indicate various elements to export.</param>
        public static void SaveGrid(this C1.Win.FlexGrid.C1FlexGridBase grid, Stream stream, FileFormatEnum format, FileFlags flags)
        {
            FlexGridExporter exporter = new FlexGridExporter(grid);
            // This stream overload defaults to ASCII, unlike the file overload, which defaults to
            // UTF-8.
            exporter.SaveToStream(stream, format, flags, Encoding.ASCII);
        }

        /// <summary>
        /// Exports data from this control to a file.
        /// </summary>
        /// <remarks>
        /// The data are exported in different ways depending on the value of the
        /// <paramref name="format" /> parameter.
        /// </remarks>
        /// <param name="fileName">Name of the export file.</param>
        /// <param name="format">Format of the export file.</param>
        /// <param name="flags">Flags that indicate various elements to export.</param>
        /// <param name="encoding">Encoding to use when exporting text files.</param>
        public static void SaveGrid(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName, FileFormatEnum format, FileFlags flags, Encoding encoding)
        {
            FlexGridExporter exporter = new FlexGridExporter(grid);
            exporter.SaveToFile(fileName, format, flags, encoding);
        }

        /// <summary>
        /// Exports data from this control to a file.
        /// </summary>
        /// <remarks>
        /// The data are exported in different ways depending on the value of the
        /// <paramref name="format" /> parameter.
        /// </remarks>
        /// <param name="fileName">Name of the export file.</param>
        /// <param name="format">Format of the export file.</param>
        /// <param name="flags">Flags that indicate various elements to export.</param>
        public static void SaveGrid(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName, FileFormatEnum format, FileFlags flags)
        {
            // Text files saved through this overload are written as UTF-8.
            grid.SaveGrid(fileName, format, flags, Encoding.UTF8);
        }

        /// <summary>
        /// Exports data from this control into a file, using the given export format.
        /// </summary>
        /// <param name="fileName">Name of the export file.</param>
        /// <param name="format">Format of the export file.</param>
        public static void SaveGrid(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName, FileFormatEnum format)
        {
            // Saves with no flags, so the exporter's defaults decide which cells are written.
            grid.SaveGrid(fileName, format, FileFlags.None);
        }

        /// <summary>
        /// Saves this control to a file, with the options for specifying the cells to be exported.
        /// </summary>
        /// <param name="fileName">Name of the file to be saved.</param>
        /// <param name="sheetName">Name of the Excel Worksheet that will be created.</param>
        /// <param name="flags">Flags that indicate various elements to export.</param>
        /// <param name="ps">PrinterSettings to be used by the Excel file.</param>
        public static void SaveExcel(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName, string sheetName, FileFlags flags, PrinterSettings ps)
        {
            FlexGridExporter exporter = new FlexGridExporter(grid);
            // A null PrinterSettings leaves the workbook's page setup to the exporter.
            exporter.SaveExcelFile(fileName, sheetName, flags, ps);
        }

        /// <summary>
        /// Saves this control's contents into a stream, with the options for specifying the cells to be saved.
        /// </summary>
        /// <param name="stream">Stream to be saved to.</param>
        /// <param name="sheetName">Name of the Excel Worksheet that will be created.</param>
        /// <param name="flags">Flags that indicate various elements to export.</param>
        /// <param name="ps">PrinterSettings to be used by the Excel file.</param>
        public static void SaveExcel(this C1.Win.FlexGrid.C1FlexGridBase grid, Stream stream, string sheetName, FileFlags flags, PrinterSettings ps = null)
        {
            FlexGridExporter exporter = new FlexGridExporter(grid);
            // The printer settings are optional here and default to null.
            exporter.SaveExcelStream(stream, sheetName, flags, ps);
        }

        /// <summary>
        /// Saves this control to a file, with the options for specifying the cells to be saved.
        /// </summary>
        /// <param name="fileName">Name of the file to be saved.</param>
        /// <param name="sheetName">Name of the Excel Worksheet that will be created.</param>
        /// <param name="flags">Flags that indicate various elements to export.</param>
        public static void SaveExcel(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName, string sheetName, FileFlags flags)
        {
            // Saves without printer settings.
            grid.SaveExcel(fileName, sheetName, flags, null);
        }

        /// <summary>
        /// Saves this control to a file, with the options to specify the Excel Worksheet name.
        /// </summary>
        /// <param name="fileName">Name of the file saved.</param>
        /// <param name="sheetName">Name of the Excel Worksheet that will be created.</param>
        public static void SaveExcel(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName, string sheetName)
        {
            // Saves with no flags and no printer settings.
            grid.SaveExcel(fileName, sheetName, FileFlags.None, null);
        }

        /// <summary>
        /// Saves this control to a file, with the option to specify the cells saved.
        /// </summary>
        /// <param name="fileName">Name of the file to be saved.</param>
        /// <param name="flags">Flags that indicate various elements to export.</param>
        public static void SaveExcel(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName, FileFlags flags)
        {
            // A null sheet name leaves the worksheet name to the exporter.
            grid.SaveExcel(fileName, null, flags, null);
        }

        /// <summary>
        /// Saves this control to a file.
        /// </summary>
        /// <param name="fileName">Name of the file to be saved.</param>
        public static void SaveExcel(this C1.Win.FlexGrid.C1FlexGridBase grid, string fileName)
        {
            // Both the sheet name and the printer settings are left to the exporter.
            grid.SaveExcel(fileName, null, FileFlags.None, null);
        }
        #endregion
    }
}
