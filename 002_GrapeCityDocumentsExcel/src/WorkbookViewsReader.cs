/*
 * Reads the bookViews element of a workbook part into a BookViewCollection, with one
 * WorkbookViewModel per workbookView child. Each view's attributes are mapped onto typed
 * properties, and an extLst child is kept only as the list of its ext uris. Every reader method
 * walks by depth and leaves the XmlReader on the end element of what it read, or on the element
 * itself when it is empty, so the caller's Read loop continues with the next sibling.
 */
using System;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    internal class WorkbookViewsReader
    {
        /// <summary>
        /// Returns an empty collection at once for a self-closing bookViews element, because a Read
        /// from it would consume the following sibling.
        /// </summary>
        public static BookViewCollection ReadBookViews(XmlReader reader)
        {
            var result = new BookViewCollection();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            var isEmpty = false;
            // isEmpty records that ReadElementContentAsBoolean has already moved the reader to the
            // following node. The next pass then checks that node instead of calling Read and
            // skipping it.
            while (isEmpty || reader.Read())
            {
                isEmpty = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string localName = reader.LocalName;
                    if (localName != null)
                    {
                        if (localName == "workbookView")
                        {
                            result.Items.Add(WorkbookViewsReader.ReadWorkbookView(reader));
                        }
                        else if (localName == "dumy")
                        {
                            // The element's text must parse as a boolean, or
                            // ReadElementContentAsBoolean throws.
                            result.d = reader.ReadElementContentAsBoolean();
                            isEmpty = true;
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        public static WorkbookViewModel ReadWorkbookView(XmlReader reader)
        {
            var result = new WorkbookViewModel();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            // Unknown attributes are ignored. visibility is parsed case-insensitively into
            // Visibility and throws when the text matches no member.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "visibility":
                        result.Visibility = (Visibility)System.Enum.Parse(typeof(Visibility), reader.ReadContentAsString(), true);
                        break;
                    case "minimized":
                        result.Minimized = reader.ReadContentAsBoolean();
                        break;
                    case "showHorizontalScroll":
                        // The boolean scroll flags become VisibilityMode.Show for true and
                        // VisibilityMode.Hide for false.
                        result.ShowHorizontalScroll = reader.ReadContentAsBoolean() ? VisibilityMode.Show : VisibilityMode.Hide;
                        break;
                    case "showVerticalScroll":
                        result.ShowVerticalScroll = reader.ReadContentAsBoolean() ? VisibilityMode.Show : VisibilityMode.Hide;
                        break;
                    case "showSheetTabs":
                        result.ShowSheetTabs = reader.ReadContentAsBoolean();
                        break;
                    case "xWindow":
                        result.XWindow = reader.ReadContentAsInt();
                        break;
                    case "yWindow":
                        result.YWindow = reader.ReadContentAsInt();
                        break;
                    case "windowWidth":
                        // Window sizes and firstSheet are parsed as UInt32, so negative or
                        // non-numeric text throws.
                        result.WindowWidth = UInt32.Parse(reader.ReadContentAsString());
                        break;
                    case "windowHeight":
                        result.WindowHeight = UInt32.Parse(reader.ReadContentAsString());
                        break;
                    case "tabRatio":
                        // Math.Round rounds halves to even by default, so 600.4 gives 600, 600.5
                        // gives 600, and 601.5 gives 602.
                        result.TabRatio = (int)System.Math.Round(reader.ReadContentAsDouble());
                        break;
                    case "firstSheet":
                        result.ai = UInt32.Parse(reader.ReadContentAsString());
                        break;
                    case "activeTab":
                        result.aj = reader.ReadContentAsInt();
                        break;
                    case "autoFilterDateGrouping":
                        result.AutoFilterDateGrouping = reader.ReadContentAsBoolean();
                        break;
                }
            }
            reader.MoveToElement();
            // A self-closing workbookView has no children to walk, and calling Read here would
            // consume its sibling.
            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "extLst")
                {
                    // ReadExtensionList leaves the reader on the extLst end element, so the next
                    // Read continues with the view's remaining children.
                    result.ExtLst = ReadExtensionList(reader);
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// A view's extLst: the uri of each ext child is kept (its content is not read); the
        /// reader ends on the extLst's end element (or on the extLst itself when it is empty).
        /// </summary>
        private static ExtensionList ReadExtensionList(XmlReader reader)
        {
            var list = new ExtensionList();
            if (reader.IsEmptyElement)
            {
                return list;
            }
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                // The depth + 1 test keeps only direct ext children of the extLst, so elements
                // nested inside an ext are skipped.
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1 && reader.LocalName == "ext")
                {
                    list.b.Add(new Drawing.OOModels.BlipFillItem { d = reader.GetAttribute("uri") });
                }
            }
            return list;
        }
    }
}
