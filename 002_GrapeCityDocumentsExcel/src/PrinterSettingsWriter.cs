/*
 * Writes each entry of state.PrinterSettings to its own binary part, numbered from one: index 0
 * goes to printerSettings1.bin and index 1 to printerSettings2.bin.
 */
using System.IO;


namespace GrapeCity.Documents.Excel
{
  static class PrinterSettingsWriter
  {
    internal static void WritePrinterSettings(OutputPackage package, Workbook2 state)
    {
      var printerSettingsCount = state.PrinterSettings.Count;

      for (int i = 0; i < printerSettingsCount; i++)
      {
        var part = package.GetPart($"xl/printerSettings/printerSettings{(i + 1).ToString()}.bin");
        using (var stream = part.OpenStream())
        {
          var bw = new BinaryWriter(stream);
          bw.Write(state.PrinterSettings[i]);
          bw.Flush();
        }
      }
    }
  }


}
