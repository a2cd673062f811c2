using System;
using System.Collections.Generic;
#if WINDOWS
#endif
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    static class ExternalLinkWriter
    {
        internal static void WriteExternalLinks(IPackage package, SpreadsheetDocument document)
        {
            for (int i = 0; i < document.ExternalReferences.Count; i++)
            {
                using (var stream = package.OpenEntry("xl/externalLinks/externalLink" + (i + 1).ToString() + ".xml").Open())
                {
                    var settings = new System.Xml.XmlWriterSettings();
                    settings.Encoding = new UTF8Encoding();

                    using (var w = XmlWriter.Create(stream, settings))
                    {
                        w.WriteStartDocument(true);

                        w.WriteStartElement("externalLink", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
                        w.WriteAttributeString("xmlns", "mc", null, "http://schemas.openxmlformats.org/markup-compatibility/2006");
                        w.WriteAttributeString("mc", "Ignorable", null, "x14");
                        w.WriteAttributeString("xmlns", "x14", null, "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");
                        {
                            w.WriteStartElement("externalBook");
                            w.WriteAttributeString("xmlns", "r", null, "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
                            w.WriteAttributeString("r", "id", null, "rId1");

                            w.WriteStartElement("sheetNames");
                            SpreadsheetDocument book = document.ExternalReferences[i].Build();
                            for (int j = 0; j < book.Worksheets2.Count; j++)
                            {
                                w.WriteStartElement("sheetName");
                                w.WriteAttributeString("val", book.Worksheets2[j].Name);
                                w.WriteEndElement();
                            }
                            w.WriteEndElement();

                            bool haveNames = false;
                            if (book.CellMap.ek.Count > 0)
                            {
                                haveNames = true;
                            }
                            if (!haveNames)
                            {
                                foreach (Worksheet2 sheet in book.Worksheets2)
                                {
                                    if (sheet.Formulas.ek.Count > 0)
                                    {
                                        haveNames = true;
                                        break;
                                    }
                                }
                            }

                            if (haveNames)
                            {
                                w.WriteStartElement("definedNames");

                                List<DefinedNameKey> curBookFixDefNames = document.ExternalReferences[i].NameKeys;
                                HashSet<CellFormat5> writtenNames = new HashSet<CellFormat5>();
                                if (curBookFixDefNames != null && curBookFixDefNames.Count > 0)
                                {
                                    foreach (DefinedNameKey name in curBookFixDefNames)
                                    {
                                        CellFormat5 definedName = null;
                                        if (name.Index < 0)
                                        {
                                            definedName = book.CellMap.ex(name.Name);
                                        }
                                        else
                                        {
                                            if (name.Index < book.Worksheets2.Count)
                                            {
                                                definedName = book.Worksheets2[name.Index].Formulas.ex(name.Name);
                                            }
                                        }
                                        if (definedName != null)
                                        {
                                            w.WriteStartElement("definedName");
                                            w.WriteAttributeString("name", name.Name);
                                            w.WriteAttributeString("refersTo", name.Scope);
                                            w.WriteEndElement();

                                            writtenNames.Add(definedName);
                                        }
                                    }
                                }

                                foreach (CellFormat5 name in book.CellMap.ek)
                                {
                                    if (!writtenNames.Contains(name))
                                    {
                                        w.WriteStartElement("definedName");
                                        w.WriteAttributeString("name", name.FontName);
                                        w.WriteAttributeString("refersTo", name.Text);

                                        w.WriteEndElement();
                                    }
                                }

                                foreach (Worksheet2 sheet in book.Worksheets2)
                                {
                                    foreach (CellFormat5 name in sheet.Formulas.ek)
                                    {
                                        if (!writtenNames.Contains(name))
                                        {
                                            w.WriteStartElement("definedName");
                                            w.WriteAttributeString("name", name.FontName);
                                            w.WriteAttributeString("refersTo", name.Text);
                                            w.WriteAttributeString("sheetId", book.Worksheets2.IndexOf(sheet).ToString());
                                            w.WriteEndElement();
                                        }
                                    }
                                }

                                w.WriteEndElement();
                            }
                            
                            w.WriteStartElement("sheetDataSet");
                            for (int j = 0; j < book.Worksheets2.Count; j++)
                            {
                                w.WriteStartElement("sheetData");
                                w.WriteAttributeString("sheetId", j.ToString());

                                Worksheet2 dataSheet = book.Worksheets2[j];
                                if (dataSheet.IsSelected2)
                                {
                                    w.WriteAttributeString("refreshError", "1");
                                }

                                CalcOperand rows = dataSheet.ChartObjects.s().av();
                                rows.Transpose();

                                foreach (CellRun row in rows)
                                {
                                    for (int k = row.ivk; k < row.ivl; k++)
                                    {
                                        w.WriteStartElement("row");
                                        w.WriteAttributeString("r", (k + 1).ToString());

                                        foreach (IndexSpan span in rows.FindRun(k).e)
                                        {
                                            for (int m = span.iux; m < span.iuy; m++)
                                            {
                                                var cellValue = dataSheet.GetCellValue(k, m, false, true);
                                                if (cellValue != null)
                                                {
                                                    w.WriteStartElement("cell");
                                                    w.WriteAttributeString("r", CellReferenceHelper.e(m) + (k + 1).ToString());

                                                    if (cellValue is string)
                                                    {
                                                        w.WriteAttributeString("t", "str");
                                                    }
                                                    else if (cellValue is CalcError)
                                                    {
                                                        w.WriteAttributeString("t", "e");
                                                    }

                                                    w.WriteStartElement("v");
                                                    if (cellValue is double)
                                                    {
                                                        double value = (double)cellValue;
                                                        w.WriteValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                                                    }
                                                    else if (cellValue is string)
                                                    {
                                                        if (VisibilityConverter.NeedsSpacePreserve(TextDecoder.Escape(cellValue as string)))
                                                        {
                                                            w.WriteAttributeString("xml", "space", null, "preserve");
                                                        }
                                                        w.WriteValue(cellValue as string);
                                                    }
                                                    else if (cellValue is bool)
                                                    {
                                                        w.WriteValue((bool)cellValue ? "1" : "0");
                                                    }
                                                    else if (cellValue is CalcError)
                                                    {
                                                        w.WriteValue(CalcErrors.GetErrorText((CalcError)cellValue));
                                                    }

                                                    w.WriteEndElement(); // v
                                                    w.WriteEndElement(); // cell
                                                }
                                            }
                                        }

                                        w.WriteEndElement(); // row
                                    }
                                }
                                w.WriteEndElement(); // sheet
                            }
                            w.WriteEndElement(); // sheetDataSet

                            w.WriteEndElement(); // externalBook
                        }
                        w.WriteEndElement(); // externalLink

                        w.WriteEndDocument();
                    }
                }

                if (i < document.ExternalReferences.Count)
                {
                    using (var relsStream = package.OpenEntry("xl/externalLinks/_rels/externalLink" + (i + 1).ToString() + ".xml.rels").Open())
                    {
                        var relsSettings = new System.Xml.XmlWriterSettings();
                        relsSettings.Encoding = new UTF8Encoding();
                        using (var relsWriter = XmlWriter.Create(relsStream, relsSettings))
                        {
                            relsWriter.WriteStartDocument(true);
                            relsWriter.WriteStartElement("Relationships", "http://schemas.openxmlformats.org/package/2006/relationships");

                            string bookPath = document.ExternalReferences[i].Password;
                            string root = Path.GetPathRoot(bookPath);
                            if (!string.IsNullOrEmpty(root) && root != @"\" && !root.StartsWith("http"))
                                bookPath = "file:///" + bookPath;

                            string curBookUrl = XmlEscape.EscapeUriString(XmlEscape.EscapeXml(bookPath));
                            if (curBookUrl.Length > 218)
                            {
                                var randomFolder = RandomString();

                                relsWriter.WriteStartElement("Relationship");
                                relsWriter.WriteAttributeString("Id", "rId2");
                                relsWriter.WriteAttributeString("Type", "http://schemas.microsoft.com/office/2019/04/relationships/externalLinkLongPath");
                                relsWriter.WriteAttributeString("Target", curBookUrl + "?" + randomFolder);
                                relsWriter.WriteAttributeString("TargetMode", "External");
                                relsWriter.WriteEndElement();

                                bookPath = "file:///" + @"\\" + randomFolder + @"\" + document.ExternalReferences[i].FileName;
                                curBookUrl = XmlEscape.EscapeUriString(XmlEscape.EscapeXml(bookPath));
                            }

                            relsWriter.WriteStartElement("Relationship");
                            relsWriter.WriteAttributeString("Id", "rId1");
                            if (document.ExternalReferences[i].Flag)
                            {
                                relsWriter.WriteAttributeString("Type", "http://schemas.microsoft.com/office/2006/relationships/xlExternalLinkPath/xlPathMissing");
                            }
                            else
                            {
                                relsWriter.WriteAttributeString("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLinkPath");
                            }
                            
                            relsWriter.WriteAttributeString("Target", curBookUrl);
                            relsWriter.WriteAttributeString("TargetMode", "External");
                            relsWriter.WriteEndElement(); // Relationship

                            relsWriter.WriteEndDocument();
                        }
                    }
                }

            }
        }

        static string RandomString()
        {
            StringBuilder sb = new StringBuilder();
            Random rand = new Random();
            for (int i = 0; i < 8; i++)
            {
                int num = rand.Next(26); // Zero to 25
                sb.Append((char)('A' + num));
            }
            return sb.ToString();
        }
    }
}
