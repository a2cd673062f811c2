/*
 * Loads each external-link part of a workbook into its own WorkbookBuilder, appended to
 * book.ExternalReferences in the order of the given link list. For each part, ReadExternalBook
 * parses sheet names, cached sheet data and defined names. ReadRelationships then resolves the
 * linked file's name and folder from the part's rels file, using the r:id taken from the
 * externalBook element. Sheet names must be registered before sheet data is read, because cells
 * are stored by sheet position. Defined names are applied only after the whole part is read, so
 * sheet-scoped names can find their sheets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// 读取工作簿中外部连接
    /// </summary>
    /// <remarks>
    /// 因为没有地址就无法找到external link。又external link和defined name也有关系，所以同时读取。
    /// </remarks>
    internal static class ExternalLinkLoader
    {
        /// <summary>
        /// Processes the links in list order; each part found adds one entry to
        /// book.ExternalReferences.
        /// </summary>
        internal static void LoadExternalLinks(IPackage package, SpreadsheetDocument book, List<string> links)
        {
            foreach (var item in links)
            {
                // A target of "/xl/externalLinks/externalLink1.xml" becomes
                // "xl/externalLinks/externalLink1.xml". A relative
                // "externalLinks/externalLink1.xml" is resolved against "xl/", giving the same
                // entry name.
                var link = item;
                string target = null;
                WorkbookBuilder ebook = null;
                if (link.StartsWith("/"))//外部连接就是绝对路径，这里没用更好的方式获取绝对路径。
                {
                    link = link.Substring(1);
                }
                else
                {
                    link = "xl/" + link;
                }
                var external_item = package.GetEntry(link);
                // A missing part returns from the method, so links after it in the list are not
                // loaded at all; a missing rels file only skips that one link.
                if (external_item == null) return;

                // target receives the externalBook r:id, which is used below to pick the matching
                // relationship.
                ebook = ReadExternalBook(book, ref target, external_item, link);

                // The link "xl/externalLinks/externalLink1.xml" looks for
                // "xl/externalLinks/_rels/externalLink1.xml.rels".
                var external_rels_item = package.GetEntry("xl/externalLinks/_rels/" + Path.GetFileName(link) + ".rels");
                // Without a rels file the linked book keeps no file name or folder; the
                // remaining links are still loaded.
                if (external_rels_item == null) continue;
                ReadRelationships(target, ebook, external_rels_item);
            }
        }

        /// <summary>
        /// 应对一个工作簿的扫描
        /// </summary>
        private static WorkbookBuilder ReadExternalBook(SpreadsheetDocument book, ref string target, IPackageEntry xml, string link)
        {
            var definedName = new List<DefinedNameKey>();
            // The builder is appended to ExternalReferences before parsing, so its position
            // matches the link's place in the list. A 1-based sheet index in a name reference
            // selects it as ExternalReferences[index - 1].
            WorkbookBuilder ebook = new WorkbookBuilder(new SpreadsheetDocument(book.Options, book.Culture)); //新建book
            book.ExternalReferences.Add(ebook);

            // Collects decoded sheet names, ignoring case. A name's position in this list is the
            // sheetId that sheetData uses.
            var sheetAddresses = new UniqueList<string>(4, StringComparer.OrdinalIgnoreCase);
            using (Stream file = xml.Open())
            {
                using (CellReader xr = new CellReader(new StreamReader(file)))
                {
                    // Elements are handled in the order they appear. sheetData relies on
                    // sheetNames having been read earlier in the part, because both the sheet
                    // entry and its name come from what ReadSheetNames registered.
                    while (xr.Read())
                    {
                        if (xr.NodeType == XmlNodeType.Element)
                        {
                            if (xr.LocalName == "externalBook") 
                            {
                                while (xr.MoveToNextAttribute())
                                {
                                    if (xr.GetName() == "r:id")
                                        target = xr.GetValue();
                                }
                            }
                            else if (xr.LocalName == "sheetNames") 
                            {
                                ReadSheetNames(ebook, xr, sheetAddresses, link);
                            }
                            else if (xr.LocalName == "definedNames") 
                            {
                                ReadDefinedNames(xr, definedName);
                            }
                            else if (xr.LocalName == "sheetData")
                            {
                                ReadSheetData(ebook, xr, sheetAddresses);
                            }
                        }
                    }
                }
            }
            // Applied after the stream is finished, so sheet-scoped names can find the sheets
            // created by ReadSheetNames.
            ApplyDefinedNames(ebook, definedName, sheetAddresses);
            return ebook;
        }

        /// <summary>
        /// 读工作簿中的sheetName
        /// </summary>
        private static void ReadSheetNames(WorkbookBuilder ebook, CellReader reader, UniqueList<string> sheetAddresses, string link)
        {
            // A self-closing sheetNames element registers no sheets.
            if (reader.IsEmptyElement) return;

            string name = reader.LocalName;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.LocalName == "sheetName") 
                    {
                        while (reader.MoveToNextAttribute())
                        {
                            if (reader.GetName() == "val")
                            {
                                string sheetAddress = ExternalLinkHelper.DecodeName(reader.GetValue());
                                // TryAdd fails on a name already present when case is ignored,
                                // such as "Sales" followed by "SALES". The part is then rejected
                                // with a FormatException naming the sheet and the link.
                                if (!sheetAddresses.TryAdd(sheetAddress))
                                {
                                    throw new FormatException(
                                        string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.LocalizedMessages.ExceptionInvalidArgumentDuplicate, "external worksheet", sheetAddress, link));
                                }
                            }
                        }
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == name)
                {
                    // Sheets are created only at the closing tag, in list order, so each sheet's
                    // index equals its position in sheetAddresses.
                    foreach (var item in sheetAddresses)
                    {
                        ebook.AddSheetEntry(item);
                    }
                    break;
                }
            }
        }

        private static void ReadSheetData(WorkbookBuilder ebook, CellReader reader, UniqueList<string> sheetAddresses)
        {
            SheetEntry entry = null;
            bool refreshError = false;
            int sheetId = -1;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.GetName())
                {
                    case "sheetId":
                        sheetId = reader.GetIntValue();
                        // sheetId is used directly as a zero-based index into Sheets here, and
                        // into sheetAddresses below.
                        entry = ebook.Sheets[sheetId];
                        break;
                    case "refreshError":
                        refreshError = reader.GetBoolValue();
                        break;
                }
            }

            // Without a sheetId attribute, entry stays null and the sheet data is ignored.
            if (entry != null)
            {
                // A sheet with refreshError is flagged hidden, and its cached cells are not
                // loaded.
                entry.IsHidden = refreshError;
                if (!entry.IsHidden)
                {
                    // Only cell data is imported from the cached sheet.
                    ImportOptions importInfos = new ImportOptions()
                    {
                        Flags = ImportFlags.Data
                    };

                    string sheetAddress = sheetAddresses.AsList()[sheetId];
                    var ws = ebook.GetSheetByIndexAndName(sheetId, sheetAddress);
                    ExternalLinkHelper.LoadSheetCells(ws, ws.Book, reader, importInfos);
                }
            }
        }

        /// <summary>
        /// 读取外部连接提供数据链接
        /// </summary>
        private static void ReadRelationships(string target, WorkbookBuilder ebook, IPackageEntry rels)
        {
            var xlStarTarget = new Dictionary<string, string>();
            using (Stream file = rels.Open())
            {
                using (CellReader xr = new CellReader(new StreamReader(file)))
                {
                    while (xr.Read())
                    {
                        if (xr.NodeType == XmlNodeType.Element && xr.LocalName == "Relationship")
                        {
                            string id = null, relTarget = null, type = null;
                            while (xr.MoveToNextAttribute())
                            {
                                string name = xr.GetName();
                                if (name == "Id") id = xr.GetValue();
                                else if (name == "Type") type = xr.GetValue();
                                else if (name == "Target")
                                {
                                    relTarget = HttpUtility.UrlDecode(ExternalLinkHelper.DecodeName(xr.GetValue()));
                                    if (relTarget.StartsWith("file:///", StringComparison.Ordinal))
                                    {
                                        relTarget = relTarget.Substring(8);
                                    }
                                    // For non-http targets, every run of '/' or '\' collapses into
                                    // one PathHelper.DirectorySeparator. For example,
                                    // "C:/Books//Q1\a.xlsx" becomes C:, Books, Q1 and a.xlsx
                                    // joined by single separators.
                                    if (!relTarget.StartsWith("http", StringComparison.Ordinal))
                                    {
                                        StringBuilder builder = new StringBuilder();
                                        bool hasSlash = false;
                                        foreach (var value in relTarget)
                                        {
                                            if (value == '/' || value == '\\')
                                            {
                                                if (!hasSlash)
                                                {
                                                    builder.Append(PathHelper.DirectorySeparator);
                                                    hasSlash = true;
                                                }
                                            }
                                            else
                                            {
                                                builder.Append(value);
                                                hasSlash = false;
                                            }
                                        }
                                        relTarget = builder.ToString();
                                    }
                                }
                            }

                            // A long-path target holds two values split at the last '?': the text
                            // after it is the key and the text before it is the real path.
                            // "D:\Full\a.xlsx?abc" maps "abc" to "D:\Full\a.xlsx". Dictionary.Add
                            // throws if the same key appears twice.
                            if (type == "http://schemas.microsoft.com/office/2019/04/relationships/externalLinkLongPath")
                            {
                                int index = relTarget.LastIndexOf('?');
                                if (index >= 0)
                                {
                                    xlStarTarget.Add(relTarget.Substring(index + 1), relTarget.Substring(0, index));//xlstart里用？分割了路径
                                }
                            }

                            // The relationship whose Id equals the externalBook r:id names the
                            // linked file.
                            if (id == target)
                            {
                                ebook.FileName = PathHelper.GetFileName(relTarget);
                                ebook.DirectoryName = PathHelper.GetDirectory(relTarget);
                                if (type == "http://schemas.microsoft.com/office/2006/relationships/xlExternalLinkPath/xlPathMissing")
                                {
                                    ebook.Flag = true;
                                }
                                // Reading stops at the matching relationship, so long-path
                                // relationships listed after it are not collected.
                                break;
                            }
                        }
                    }
                }
            }
            if (xlStarTarget.Count > 0)//这算是微软的bug。xlstart里独占的工作簿，其链接指向指向的文件名会变成随机，且没有给后缀名。而外部连接里会指明真正的文件名。
            {
                // The last segment of DirectoryName is the lookup key. On a match, both the folder
                // and the file name are replaced with those of the long path.
                var xlstartfilename = PathHelper.GetFileName(ebook.DirectoryName);
                if (xlStarTarget.ContainsKey(xlstartfilename))
                {
                    var realxlsxtarget = xlStarTarget[xlstartfilename];
                    ebook.DirectoryName = PathHelper.GetDirectory(realxlsxtarget);
                    ebook.FileName = PathHelper.GetFileName(realxlsxtarget);
                }
            }
        }

        /// <summary>
        /// 读取外部连接中提供的命名引用
        /// </summary>
        private static void ReadDefinedNames(CellReader reader, List<DefinedNameKey> definedNames)
        {
            // A self-closing definedNames adds nothing. Otherwise the loop ends at the first node
            // back at or above this element's depth, which is its end tag.
            if (reader.IsEmptyElement) return;
            var rootstack = reader.Depth;
            {
                while (reader.Read())
                {
                    if (reader.Depth <= rootstack)
                        break;
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "definedName")
                    {
                        var name = new DefinedNameKey();

                        if (reader.MoveToFirstAttribute())
                        {
                            do
                            {
                                string n = reader.GetName();
                                if (n == "name") name.Name = reader.GetValue();
                                else if (n == "refersTo")
                                {
                                    name.Scope = reader.GetValue();
                                    // refersTo is kept in Scope without its leading '=', so
                                    // "=Sheet1!$A$1" is stored as "Sheet1!$A$1".
                                    if (name.Scope.StartsWith("="))
                                        name.Scope = name.Scope.Substring(1);

                                }
                                else if (n == "sheetId") name.Index = reader.GetIndexValue();
                            } while (reader.MoveToNextAttribute());
                        }

                        // Every definedName element is added, even one that lacks name or
                        // refersTo.
                        definedNames.Add(name);
                    }
                }
            }
        }

        /// <summary>
        /// 将命名引用写入工作簿
        /// </summary>
        internal static void ApplyDefinedNames(WorkbookBuilder ebook, List<DefinedNameKey> definedName, UniqueList<string> sheetAddresses)
        {
            // NameKeys keeps the raw list, while the loop below registers each name.
            ebook.NameKeys = definedName;


            foreach (var item in definedName)
            {
                // Each name becomes a CellFormat5 whose FontName holds the name and whose Text
                // holds the reference.
                CellFormat5 name = new CellFormat5();
                name.FontName = item.Name;
                name.Text = item.Scope;

                if (item.Index < 0)//工作簿有效，工作表无效
                {
                    // Duplicates are not kept: an existing name with the same spelling is removed
                    // before the new one is added, so the last definition in the part wins.
                    if (!ebook.Workbook.CellMap.Names.ContainsName(name.FontName))
                    {
                        ebook.Workbook.CellMap.Names.Add(name);
                    }
                    else
                    {
                        ebook.Workbook.CellMap.Names.RemoveName(name.FontName); // 工作簿级别的定义域顺序是反着放的，应该新的放在集合最末时能被找到。
                        ebook.Workbook.CellMap.Names.Add(name);
                    }
                }
                else
                {
                    //工作表有效，工作簿无效
                    var sheet = ebook.GetSheetByIndex(item.Index, false);
                    // A name whose sheet index finds no sheet is dropped.
                    if (sheet != null)
                    {
                        if (!sheet.Formulas.Names.ContainsName(name.FontName))
                        {
                            sheet.Formulas.Names.Add(name);
                        }
                        else
                        {
                            sheet.Formulas.Names.RemoveName(name.FontName);
                            sheet.Formulas.Names.Add(name);
                        }
                    }
                }
            }
        }
    }
}
