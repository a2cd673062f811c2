// Joins of two names the sheet model's files use, to the classes they point at:
// ExtensionList (RichValueMetadata.Format, the metadata part's last child besides the types, strings, mdx,
// future, cell and value metadata read and written in MetadataXmlReader/MetadataXmlWriter) is the
// part's extLst: the extension list model the other parts keep (Drawing.OOModels.ExtensionList).
// WorkbookView (Template.TemplateRegion.WorkbookViewInfo: the view of the workbook a region is laid
// out for) is the workbook window's view the public workbook hands out as BookView (IWorkbookView,
// WorkbookViewSettings).
global using WorkbookView = GrapeCity.Documents.Excel.IWorkbookView;
