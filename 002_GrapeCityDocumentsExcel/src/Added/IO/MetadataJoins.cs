// The cell metadata part (xl/metadata.xml, RichValueMetadata) ends with its extension list
// (extLst), which RichValueMetadata.Format holds: the same extension list model the other parts
// keep (a:extLst / x:extLst: the extensions in order, each with its uri).
global using dad = GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionList;
