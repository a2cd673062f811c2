/*
 * Holds the string identifiers needed to read and write Office Open XML packages. Relationship
 * type URIs appear in the Type attribute of Relationship elements in .rels parts. Content types
 * appear in the Default and Override entries of [Content_Types].xml. The class also holds MIME
 * types for whole documents and images, a set of GUID strings and one XML namespace. Each value
 * must match the standard's text exactly, since a changed character is simply a different,
 * unrecognized identifier. The second class gives the Strict-conformance spellings of a few
 * relationship types, whose URIs differ from the transitional ones in the first.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Relationship type URIs come first, under two roots: the standard officeDocument
    /// relationships namespace and the Office extension namespace. Content types and MIME types
    /// start at DrawingContentType.
    /// </summary>
    internal static class OpenXmlConstants
    {
        /// <summary>
        /// The relationship type that the package-root .rels uses to point at the main workbook
        /// part, where reading a package starts.
        /// </summary>
        public const string OfficeDocument = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";
        /// <summary>
        /// Worksheet and Chartsheet are both relationships from the workbook part to a sheet; they
        /// differ only in their final path segment, so that segment alone tells the two sheet kinds
        /// apart.
        /// </summary>
        public const string Worksheet = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet";
        public const string Chartsheet = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/chartsheet";
        public const string Theme = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/theme";
        public const string Styles = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles";
        public const string SharedStrings = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings";
        public const string Drawing = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/drawing";
        public const string Comments = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments";
        /// <summary>
        /// ThreadedComment and Person use the Office extension namespace, not the officeDocument
        /// one that Comments above uses.
        /// </summary>
        public const string ThreadedComment = "http://schemas.microsoft.com/office/2017/10/relationships/threadedComment";
        public const string Person = "http://schemas.microsoft.com/office/2017/10/relationships/person";
        public const string Hyperlink = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink";
        /// <summary>
        /// VmlDrawing is a separate relationship type from Drawing, and a sheet part can hold
        /// relationships of both types.
        /// </summary>
        public const string VmlDrawing = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/vmlDrawing";
        public const string Table = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/table";
        /// <summary>
        /// PivotCacheRecords and PivotCacheDefinition share the pivotCache stem and differ only in
        /// their suffix, so a prefix match would confuse them.
        /// </summary>
        public const string PivotCacheRecords = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotCacheRecords";
        public const string PivotCacheDefinition = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotCacheDefinition";
        public const string PivotTable = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotTable";
        /// <summary>
        /// ExternalLinkPath and ExternalLink differ only by the trailing Path, so a starts-with
        /// test for ExternalLink would also match ExternalLinkPath.
        /// </summary>
        public const string ExternalLinkPath = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLinkPath";
        public const string CustomXml = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXml";
        public const string Connections = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/connections";
        public const string ExternalLink = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLink";
        public const string PrinterSettings = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/printerSettings";
        /// <summary>
        /// SlicerCache with Slicer, and TimelineCache with Timeline, each pair a cache relationship
        /// with a view relationship, all four in the extension namespace.
        /// </summary>
        public const string SlicerCache = "http://schemas.microsoft.com/office/2007/relationships/slicerCache";
        public const string TimelineCache = "http://schemas.microsoft.com/office/2011/relationships/timelineCache";
        public const string Slicer = "http://schemas.microsoft.com/office/2007/relationships/slicer";
        public const string Timeline = "http://schemas.microsoft.com/office/2011/relationships/timeline";
        public const string CustomProperty = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customProperty";
        public const string Image = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image";
        public const string Chart = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/chart";
        /// <summary>
        /// ChartEx sits in the extension namespace while Chart above is in the standard one, so a
        /// chart part may be reached through either type depending on its kind.
        /// </summary>
        public const string ChartEx = "http://schemas.microsoft.com/office/2014/relationships/chartEx";
        /// <summary>
        /// VbaProjectSignatureAgile and VbaProjectSignature are separate types under different
        /// extension paths; VbaProjectSignatureV3Type further down has a content type but no
        /// relationship constant in this class.
        /// </summary>
        public const string VbaProjectSignatureAgile = "http://schemas.microsoft.com/office/2014/relationships/vbaProjectSignatureAgile";
        public const string VbaProjectSignature = "http://schemas.microsoft.com/office/2006/relationships/vbaProjectSignature";
        public const string ChartStyle = "http://schemas.microsoft.com/office/2011/relationships/chartStyle";
        public const string ChartColorStyle = "http://schemas.microsoft.com/office/2011/relationships/chartColorStyle";
        public const string VbaProject = "http://schemas.microsoft.com/office/2006/relationships/vbaProject";
        public const string AttachedToolbars = "http://schemas.microsoft.com/office/2006/relationships/attachedToolbars";
        /// <summary>
        /// SheetMetadata is in the standard namespace, while the rich value types that follow,
        /// RichValue through RdSupportingPropertyBagStructure, are all in the extension namespace.
        /// </summary>
        public const string SheetMetadata = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/sheetMetadata";
        public const string RichValue = "http://schemas.microsoft.com/office/2017/06/relationships/rdRichValue";
        public const string RichValueStructure = "http://schemas.microsoft.com/office/2017/06/relationships/rdRichValueStructure";
        public const string RichValueTypes = "http://schemas.microsoft.com/office/2017/06/relationships/rdRichValueTypes";
        public const string RichStyles = "http://schemas.microsoft.com/office/2017/06/relationships/richStyles";
        public const string RichValueWebImage = "http://schemas.microsoft.com/office/2020/07/relationships/rdRichValueWebImage";
        public const string RichValueRel = "http://schemas.microsoft.com/office/2022/10/relationships/richValueRel";
        public const string FeaturePropertyBag = "http://schemas.microsoft.com/office/2022/11/relationships/FeaturePropertyBag";
        public const string RdArray = "http://schemas.microsoft.com/office/2017/06/relationships/rdArray";
        public const string RdSupportingPropertyBag = "http://schemas.microsoft.com/office/2017/06/relationships/rdSupportingPropertyBag";
        public const string RdSupportingPropertyBagStructure = "http://schemas.microsoft.com/office/2017/06/relationships/rdSupportingPropertyBagStructure";
        /// <summary>
        /// RichPivotRecords returns to the standard officeDocument namespace, unlike the rich value
        /// types just above.
        /// </summary>
        public const string RichPivotRecords = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/richPivotRecords";
        public const string ChartUserShapes = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/chartUserShapes";
        /// <summary>
        /// ChartColorStyleLegacy, ChartStyleLegacy and PrinterSettingsLegacy hold exactly the same
        /// text as ChartColorStyle, ChartStyle and PrinterSettings above, so a comparison against
        /// either name gives the same result.
        /// </summary>
        public const string ChartColorStyleLegacy = "http://schemas.microsoft.com/office/2011/relationships/chartColorStyle";
        public const string ChartStyleLegacy = "http://schemas.microsoft.com/office/2011/relationships/chartStyle";
        public const string PrinterSettingsLegacy = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/printerSettings";
        public const string CtrlProp = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/ctrlProp";
        public const string Control = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/control";
        public const string OleObject = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/oleObject";
        public const string Package = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/package";
        /// <summary>
        /// From here on the constants are content types and MIME types, not relationship URIs; most
        /// XML part types end in +xml.
        /// </summary>
        public const string DrawingContentType = "application/vnd.openxmlformats-officedocument.drawing+xml";
        public const string ChartContentType = "application/vnd.openxmlformats-officedocument.drawingml.chart+xml";
        public const string ChartExContentType = "application/vnd.ms-office.chartex+xml";
        public const string ChartStyleContentType = "application/vnd.ms-office.chartstyle+xml";
        public const string ChartColorStyleContentType = "application/vnd.ms-office.chartcolorstyle+xml";
        public const string ChartShapesContentType = "application/vnd.openxmlformats-officedocument.drawingml.chartshapes+xml";
        public const string ChartsheetContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.chartsheet+xml";
        /// <summary>
        /// CommentsContentType uses the spreadsheetml family, while ThreadedCommentsContentType and
        /// PersonContentType use the vnd.ms-excel prefix, matching the namespace split of their
        /// relationship types.
        /// </summary>
        public const string CommentsContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.comments+xml";
        public const string ThreadedCommentsContentType = "application/vnd.ms-excel.threadedcomments+xml";
        public const string PersonContentType = "application/vnd.ms-excel.person+xml";
        /// <summary>
        /// VmlDrawingContentType has no +xml suffix, unlike the other drawing content types around
        /// it.
        /// </summary>
        public const string VmlDrawingContentType = "application/vnd.openxmlformats-officedocument.vmlDrawing";
        public const string DataModelContentType = "application/vnd.openxmlformats-officedocument.model+data";
        /// <summary>
        /// WorkbookContentType is the main-part type of an ordinary workbook;
        /// MacroEnabledWorkbookContentType and TemplateContentType further down are the main-part
        /// types a macro-enabled workbook or a template carries instead.
        /// </summary>
        public const string WorkbookContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml";
        public const string WorksheetContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml";
        public const string PivotCacheDefinitionContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.pivotCacheDefinition+xml";
        public const string PivotCacheRecordsContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.pivotCacheRecords+xml";
        public const string ThemeContentType = "application/vnd.openxmlformats-officedocument.theme+xml";
        public const string StylesContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml";
        public const string SheetMetadataContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheetMetadata+xml";
        public const string SharedStringsContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml";
        public const string PivotTableContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.pivotTable+xml";
        public const string TableContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.table+xml";
        public const string QueryTableContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.queryTable+xml";
        public const string RelationshipsContentType = "application/vnd.openxmlformats-package.relationships+xml";
        public const string CorePropertiesContentType = "application/vnd.openxmlformats-package.core-properties+xml";
        public const string ExtendedPropertiesContentType = "application/vnd.openxmlformats-officedocument.extended-properties+xml";
        public const string CustomPropertiesContentType = "application/vnd.openxmlformats-officedocument.custom-properties+xml";
        public const string CustomXmlPropertiesContentType = "application/vnd.openxmlformats-officedocument.customXmlProperties+xml";
        public const string ConnectionsContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.connections+xml";
        public const string ExternalLinkContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.externalLink+xml";
        /// <summary>
        /// PrinterSettingsContentType carries no +xml suffix, and neither does
        /// CustomPropertyContentType below.
        /// </summary>
        public const string PrinterSettingsContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.printerSettings";
        public const string SlicerCacheContentType = "application/vnd.ms-excel.slicerCache+xml";
        public const string SlicerContentType = "application/vnd.ms-excel.slicer+xml";
        public const string TimelineCacheContentType = "application/vnd.ms-excel.timelineCache+xml";
        public const string TimelineContentType = "application/vnd.ms-excel.timeline+xml";
        public const string CustomPropertyContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.customProperty";
        public const string FeaturePropertyBagContentType = "application/vnd.ms-excel.featurepropertybag+xml";
        public const string MacroEnabledWorkbookContentType = "application/vnd.ms-excel.sheet.macroEnabled.main+xml";
        public const string EmfImageType = "image/x-emf";
        public const string TiffImageType = "image/tiff";
        public const string IconImageType = "image/x-icon";
        public const string ControlPropertiesContentType = "application/vnd.ms-excel.controlproperties+xml";
        /// <summary>
        /// ActiveXContentType and ActiveXType differ only by the +xml suffix, so they identify two
        /// different parts and must not be compared loosely.
        /// </summary>
        public const string ActiveXContentType = "application/vnd.ms-office.activeX+xml";
        public const string ActiveXType = "application/vnd.ms-office.activeX";
        /// <summary>
        /// VbaProjectType and the signature types carry no +xml suffix, and AttachedToolbarsType
        /// sits among them in the vnd.ms-excel family rather than vnd.ms-office.
        /// </summary>
        public const string VbaProjectType = "application/vnd.ms-office.vbaProject";
        public const string AttachedToolbarsType = "application/vnd.ms-excel.attachedToolbars";
        public const string VbaProjectSignatureType = "application/vnd.ms-office.vbaProjectSignature";
        public const string VbaProjectSignatureAgileType = "application/vnd.ms-office.vbaProjectSignatureAgile";
        public const string VbaProjectSignatureV3Type = "application/vnd.ms-office.vbaProjectSignatureV3";
        public const string OleObjectType = "application/vnd.openxmlformats-officedocument.oleObject";
        /// <summary>
        /// DigitalSignatureContentType marks a signature XML part; DigitalSignatureOriginType,
        /// without +xml, marks the signature origin part from which signature parts are related.
        /// </summary>
        public const string DigitalSignatureContentType = "application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml";
        public const string DigitalSignatureOriginType = "application/vnd.openxmlformats-package.digital-signature-origin";
        /// <summary>
        /// MIME types of whole documents in legacy binary and OOXML forms; the macro-enabled
        /// variants end in macroEnabled.12, and MacroEnabledBinarySheetType is the binary
        /// macro-enabled workbook form.
        /// </summary>
        public const string WordDocumentType = "application/msword";
        public const string WordMacroDocumentType = "application/vnd.ms-word.document.macroEnabled.12";
        public const string WordDocumentContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        public const string PowerPointType = "application/vnd.ms-powerpoint";
        public const string PowerPointMacroPresentationType = "application/vnd.ms-powerpoint.presentation.macroEnabled.12";
        public const string PowerPointPresentationContentType = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
        public const string VisioDrawingType = "application/vnd.ms-visio.drawing";
        public const string ExcelType = "application/vnd.ms-excel";
        public const string MacroEnabledSheetType = "application/vnd.ms-excel.sheet.macroEnabled.12";
        public const string MacroEnabledBinarySheetType = "application/vnd.ms-excel.sheet.binary.macroEnabled.12";
        public const string SheetContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        public const string PowerPointMacroSlideType = "application/vnd.ms-powerpoint.slide.macroEnabled.12";
        public const string PowerPointSlideType = "application/vnd.openxmlformats-officedocument.presentationml.slide";
        /// <summary>
        /// TemplateContentType is a main-part content type like WorkbookContentType, not a
        /// whole-document MIME type like those just above.
        /// </summary>
        public const string TemplateContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.template.main+xml";
        /// <summary>
        /// CorePropertiesRelationship lives in the package namespace, while
        /// ExtendedPropertiesRelationship and CustomPropertiesRelationship live in the
        /// officeDocument one, so the three cannot be built from one shared prefix.
        /// </summary>
        public const string ExtendedPropertiesRelationship = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties";
        public const string CorePropertiesRelationship = "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties";
        public const string CustomPropertiesRelationship = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties";
        /// <summary>
        /// Ten brace-wrapped, upper-case GUID strings kept as text rather than System.Guid values,
        /// so string equality with them depends on that exact formatting.
        /// </summary>
        public const string ClassIdFeatureA = "{31F19639-BCED-4A60-ADC4-E9642A236FB7}";
        public const string ClassIdFeatureB = "{E45631CC-5BF2-4C18-A39C-3461C7D3F71A}";
        public const string ClassIdFeatureC = "{909E8E84-426E-40DD-AFC4-6F175D3DCCD1}";
        public const string ClassIdFeatureD = "{91240B29-F687-4F45-9708-019B960494DF}";
        public const string ClassIdFeatureE = "{84589F7E-364E-4C9E-8A38-B11213B215E9}";
        public const string ClassIdFeatureF = "{FF2B5EF4-FFF2-40B4-BE49-F238E27FC236}";
        public const string ClassIdFeatureG = "{C183D7F6-B498-43B3-948B-1728B52AA6E4}";
        public const string ClassIdFeatureH = "{63B3BB69-23CF-44E3-9099-C40C66FF867C}";
        public const string ClassIdFeatureI = "{96DAC541-7B7A-43D3-8B79-37D633B846F1}";
        public const string ClassIdFeatureJ = "{C7286773-470A-42A8-94C5-96B5CB345126}";
        /// <summary>
        /// FeaturePropertyBagNamespace is an XML namespace for element names. It is neither a
        /// relationship type like FeaturePropertyBag nor a content type like
        /// FeaturePropertyBagContentType.
        /// </summary>
        public const string FeaturePropertyBagNamespace = "http://schemas.microsoft.com/office/spreadsheetml/2022/featurepropertybag";
    }

    /// <summary>
    /// Strict-conformance spellings of six relationship types. Each value is PurlRelationshipBase
    /// followed by the same final segment as its transitional counterpart; for example, the base
    /// plus chart gives Chart.
    /// </summary>
    internal static class PurlRelationshipTypes
    {
        /// <summary>
        /// The base ends with a slash, so appending a segment such as image yields Image with no
        /// separator to add.
        /// </summary>
        public const string PurlRelationshipBase = "http://purl.oclc.org/ooxml/officeDocument/relationships/";
        public const string PivotTable = "http://purl.oclc.org/ooxml/officeDocument/relationships/pivotTable";
        public const string Drawing = "http://purl.oclc.org/ooxml/officeDocument/relationships/drawing";
        public const string Comments = "http://purl.oclc.org/ooxml/officeDocument/relationships/comments";
        public const string Image = "http://purl.oclc.org/ooxml/officeDocument/relationships/image";
        public const string Chart = "http://purl.oclc.org/ooxml/officeDocument/relationships/chart";
        /// <summary>
        /// ChartEx here sits under the Strict base, whereas OpenXmlConstants.ChartEx uses the
        /// extension namespace, so the two are not a transitional and Strict pair like the others.
        /// </summary>
        public const string ChartEx = "http://purl.oclc.org/ooxml/officeDocument/relationships/chartEx";
    }
}
