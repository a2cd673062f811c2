using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// PartKinds is a bit set, so members combine with bitwise OR and are tested by masking. Format
    /// is 6, which is Style | Span, not a bit of its own. Testing (x &amp; Format) != 0 is true
    /// when either of those bits is set.
    /// </summary>
    [Flags]
    internal enum PartKinds
    {

        /// <summary>
        /// The none.
        /// </summary>
        None = 0,

        /// <summary>
        /// The content.
        /// </summary>
        Content = 1,

        /// <summary>
        /// The style.
        /// </summary>
        Style = 2,

        /// <summary>
        /// The span.
        /// </summary>
        Span = 4,

        /// <summary>
        /// The floating objects.
        /// </summary>
        FloatingObjects = 8,

        /// <summary>
        /// The format.
        /// </summary>
        Format = 6,

        /// <summary>
        /// The all.
        /// </summary>
        All = Content | Style | Span
    }
}

namespace GrapeCity.Documents.Excel
{
    internal interface IRefreshable
    {

        /// <summary>
        /// Refreshes the object.
        /// </summary>
        void Refresh();
    }
}

namespace GrapeCity.Documents.Excel
{
    internal interface IValueSetter
    {
        /// <summary>
        /// Sets the value.
        /// </summary>
        void SetValue(string ImageUrl, bool contentChanged);
    }
}

namespace GrapeCity.Documents.Excel
{
    internal interface ICharSource
    {

        /// <summary>
        /// Length
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Index of
        /// </summary>
        /// <param name="index">Passed in index value</param>
        [System.Runtime.CompilerServices.IndexerName("lp")]
        char this[int index] { get; }

        /// <summary>
        /// Fill copies the source characters into dest, so dest is expected to hold at least Length
        /// characters.
        /// </summary>
        void Fill(char[] dest);
    }
}

namespace GrapeCity.Documents.Excel
{
    internal interface IAsyncStreamWorker
    {
        void Reset();

        void WriteAsync(IWorkbook2 portName, System.Threading.CancellationToken cancellationToken, object state);

        void ReadAsync(IWorkbook2 portName, System.Threading.CancellationToken cancellationToken, object state);
    }
}

namespace GrapeCity.Documents.Excel
{
    internal interface IImageExporter
    {

        /// <summary>
        /// The to image.
        /// </summary>
        /// <param name="directory">
        /// The directory.
        /// </param>
        /// <param name="pageIndex">
        /// The page index.
        /// </param>
        /// <param name="size">
        /// The size.
        /// </param>
        void ToImage(string directory, object pageIndex, object size);

        /// <summary>
        /// The to image.
        /// </summary>
        /// <param name="outStream">
        /// The out stream.
        /// </param>
        /// <param name="pageIndex">
        /// The page index.
        /// </param>
        /// <param name="size">
        /// The size.
        /// </param>
        /// <param name="imageFormatInfo">
        /// The image format info.
        /// </param>
        void ToImage(Stream outStream, object pageIndex, object size, object imageFormatInfo);

        /// <summary>
        /// The to image.
        /// </summary>
        /// <param name="outStream">
        /// The out stream.
        /// </param>
        /// <param name="imageFormat">
        /// The image type.
        /// </param>
        /// <param name="printInformation">
        /// The print information.
        /// </param>
        void ExportImage(Stream outStream, string imageFormat, GrapeCity.Documents.Excel.CellRange5 printInformation, bool getDataAndShutDownForGogLogic);

        /// <summary>
        /// The get image size.
        /// </summary>
        /// <param name="PngImagePath">
        /// The png image path.
        /// </param>
        /// <returns>
        /// The <see cref="Tuple"/>.
        /// </returns>
        Tuple<double, double> MeasureImage(string PngImagePath);

        /// <summary>
        /// The get image size.
        /// </summary>
        /// <param name="pngImage">
        /// The png image.
        /// </param>
        /// <returns>
        /// The <see cref="Tuple"/>.
        /// </returns>
        Tuple<double, double> MeasureImage(Stream pngImage);
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The values are implicit and sequential from TokenStart = 0 up to End. Inserting a member
    /// shifts every later number, which matters wherever the numbers are stored or compared by
    /// range.
    /// </summary>
    internal enum FormatTokenKind2
    {
        #region major token
        /// <summary>
        /// Token Start column
        /// </summary>
        TokenStart = 0,

        /// <summary>
        /// Number column
        /// </summary>
        Number,

        /// <summary>
        /// Integer column
        /// </summary>
        Integer,

        /// <summary>
        /// Decimal column
        /// </summary>
        Decimal,

        /// <summary>
        /// Minus column
        /// </summary>
        Minus,

        /// <summary>
        /// Plus column
        /// </summary>
        Plus,

        /// <summary>
        /// Single fraction
        /// </summary>
        Fraction,

        /// <summary>
        /// Double fraction
        /// </summary>
        DoubleFraction,

        /// <summary>
        /// White space
        /// </summary>
        WhiteSpace,

        /// <summary>
        /// Scientific
        /// </summary>
        Scientific,
        /// <summary>
        /// LeftPercentage
        /// </summary>
        LeftPercentage,

        /// <summary>
        /// RightPercentage
        /// </summary>
        RightPercentage,
        /// <summary>
        /// Currency
        /// </summary>
        Currency,
        /// <summary>
        /// Left parenthesis
        /// </summary>
        LeftParenthesis,
        /// <summary>
        /// Right parenthesis
        /// </summary>
        RightParenthesis,
        /// <summary>
        /// PercentageWithDecimal
        /// </summary>
        PercentageWithDecimal,
        /// <summary>
        /// Date
        /// </summary>
        Date,
        /// <summary>
        /// Error
        /// </summary>
        Error,
        /// <summary>
        /// End column
        /// </summary>
        End,
        #endregion
    }
}

namespace GrapeCity.Documents.Excel
{
    internal partial interface IIndexedValues
    {

        /// <summary>
        /// Gets the value at the specified index.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// Value at the specified index.
        /// </returns>
        object GetObject(int index);

        string GetString(int index);

        bool GetBool(int index);
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// All the relationship constants.
    /// </summary>
    internal static class OfficeXmlConstants
    {
        /// <summary>
        /// The office document relationship.
        /// </summary>
        private const string Constants_RelationshipsNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";

        /// <summary>
        /// Each namespace base ends in a slash so that appending a type name gives the full URI.
        /// For example, ThemeRel becomes ".../2006/relationships/theme". A base without the slash
        /// would produce URIs that no reader matches.
        /// </summary>
        private const string Constants_RelationshipsNamespace_2007 = "http://schemas.microsoft.com/office/2007/relationships/";

        private const string Constants_RelationshipsNamespace_2006 = "http://schemas.microsoft.com/office/2006/relationships/";

        private const string Constants_RelationshipsNamespace_2014 = "http://schemas.microsoft.com/office/2014/relationships/";

        private const string Constants_RelationshipsNamespace_2011 = "http://schemas.microsoft.com/office/2011/relationships/";

        private const string Constants_RelationshipsNamespace_2017 = "http://schemas.microsoft.com/office/2017/10/relationships/";

        private const string Constants_RelationshipsNamespace_2017_06 = "http://schemas.microsoft.com/office/2017/06/relationships/";

        private const string Constants_RelationshipsNamespace_2020 = "http://schemas.microsoft.com/office/2020/07/relationships/";

        private const string Constants_RelationshipsNamespace_2022 = "http://schemas.microsoft.com/office/2022/10/relationships/";
        /// <summary>
        /// In this class, only FeaturePropertyBagRel is built on the 2022/11 base. The capital F in
        /// "FeaturePropertyBag" is part of the type string, and relationship types are compared as
        /// exact text.
        /// </summary>
        private const string Constants_RelationshipsNamespace_2022_11 = "http://schemas.microsoft.com/office/2022/11/relationships/";

        /// <summary>
        /// The relationship type main document.
        /// </summary>
        public const string OfficeDocumentRel = Constants_RelationshipsNamespace + "officeDocument";

        /// <summary>
        /// The relationship type worksheet.
        /// </summary>
        public const string WorksheetRel = Constants_RelationshipsNamespace + "worksheet";

        /// <summary>
        /// The relationship type chartsheet.
        /// </summary>
        public const string ChartsheetRel = Constants_RelationshipsNamespace + "chartsheet";

        public const string ThemeRel = Constants_RelationshipsNamespace + "theme";

        public const string StylesRel = Constants_RelationshipsNamespace + "styles";

        public const string SharedStringsRel = Constants_RelationshipsNamespace + "sharedStrings";

        public const string DrawingRel = Constants_RelationshipsNamespace + "drawing";

        public const string CommentsRel = Constants_RelationshipsNamespace + "comments";

        public const string ThreadedCommentRel = Constants_RelationshipsNamespace_2017 + "threadedComment";

        public const string PersonRel = Constants_RelationshipsNamespace_2017 + "person";

        public const string HyperlinkRel = Constants_RelationshipsNamespace + "hyperlink";

        public const string VmlDrawingRel = Constants_RelationshipsNamespace + "vmlDrawing";

        public const string TableRel = Constants_RelationshipsNamespace + "table";

        public const string PivotCacheRecordsRel = Constants_RelationshipsNamespace + "pivotCacheRecords";

        public const string PivotCacheDefinitionRel = Constants_RelationshipsNamespace + "pivotCacheDefinition";

        public const string PivotTableRel = Constants_RelationshipsNamespace + "pivotTable";

        public const string ExternalLinkPathRel = Constants_RelationshipsNamespace + "externalLinkPath";

        public const string CustomXmlRel = Constants_RelationshipsNamespace + "customXml";

        public const string ConnectionsRel = Constants_RelationshipsNamespace + "connections";

        public const string ExternalLinkRel = Constants_RelationshipsNamespace + "externalLink";

        public const string PrinterSettingsRel = Constants_RelationshipsNamespace + "printerSettings";

        /// <summary>
        /// The relationship type slicer cache.
        /// </summary>
        public const string SlicerCacheRel = Constants_RelationshipsNamespace_2007 + "slicerCache";

        /// <summary>
        /// The relationship type TimelineCache
        /// </summary>
        public const string TimelineCacheRel = Constants_RelationshipsNamespace_2011 + "timelineCache";

        public const string SlicerRel = Constants_RelationshipsNamespace_2007 + "slicer";

        public const string TimelineRel = Constants_RelationshipsNamespace_2011 + "timeline";

        public const string CustomPropertyRel = Constants_RelationshipsNamespace + "customProperty";

        public const string ImageRel = Constants_RelationshipsNamespace + "image";

        public const string ChartRel = Constants_RelationshipsNamespace + "chart";

        public const string ChartExRel = Constants_RelationshipsNamespace_2014 + "chartEx";

        public const string VbaProjectSignatureAgileRel = Constants_RelationshipsNamespace_2014 + "vbaProjectSignatureAgile";

        public const string VbaProjectSignatureRel = Constants_RelationshipsNamespace_2006 + "vbaProjectSignature";

        public const string ChartStyleRel = Constants_RelationshipsNamespace_2011 + "chartStyle";

        public const string ChartColorStyleRel = Constants_RelationshipsNamespace_2011 + "chartColorStyle";

        public const string VbaProjectRel = Constants_RelationshipsNamespace_2006 + "vbaProject";

        public const string AttachedToolbarsRel = Constants_RelationshipsNamespace_2006 + "attachedToolbars";

        public const string SheetMetadataRel = OfficeXmlConstants.Constants_RelationshipsNamespace + "sheetMetadata";

        public const string RdRichValueRel = OfficeXmlConstants.Constants_RelationshipsNamespace_2017_06 + "rdRichValue";

        public const string RdRichValueStructureRel = OfficeXmlConstants.Constants_RelationshipsNamespace_2017_06 + "rdRichValueStructure";

        public const string RdRichValueTypesRel = OfficeXmlConstants.Constants_RelationshipsNamespace_2017_06 + "rdRichValueTypes";

        public const string RdRichValueWebImageRel = OfficeXmlConstants.Constants_RelationshipsNamespace_2020 + "rdRichValueWebImage";

        /// <summary>
        /// The constant name says "Link", but the appended type text is "richValueRel". The string,
        /// not the member name, is what goes into the package.
        /// </summary>
        public const string RichValueLinkRel = OfficeXmlConstants.Constants_RelationshipsNamespace_2022 + "richValueRel";
        public const string FeaturePropertyBagRel = OfficeXmlConstants.Constants_RelationshipsNamespace_2022_11 + "FeaturePropertyBag";
        public const string RdArrayRel = OfficeXmlConstants.Constants_RelationshipsNamespace_2017_06 + "rdArray";

        public const string RdSupportingPropertyBagRel = OfficeXmlConstants.Constants_RelationshipsNamespace_2017_06 + "rdSupportingPropertyBag";

        public const string RdSupportingPropertyBagStructureRel = OfficeXmlConstants.Constants_RelationshipsNamespace_2017_06 + "rdSupportingPropertyBagStructure";

        public const string RichPivotRecordsRel = OfficeXmlConstants.Constants_RelationshipsNamespace + "richPivotRecords";

        public const string ChartUserShapesRel = Constants_RelationshipsNamespace + "chartUserShapes";

        public const string ChartColorStyle2011Rel = Constants_RelationshipsNamespace_2011 + "chartColorStyle";

        public const string ChartStyle2011Rel = Constants_RelationshipsNamespace_2011 + "chartStyle";

        public const string PrinterSettingsAltRel = Constants_RelationshipsNamespace + "printerSettings";

        public const string CtrlPropRel = Constants_RelationshipsNamespace + "ctrlProp";

        public const string ControlRel = Constants_RelationshipsNamespace + "control";

        public const string OleObjectRel = Constants_RelationshipsNamespace + "oleObject";

        public const string PackageRel = Constants_RelationshipsNamespace + "package";

        /// <summary>
        /// Content types are written to and matched against [Content_Types].xml as exact strings.
        /// Keep their case as shown, for example "vmlDrawing" and "activeX".
        /// </summary>
        public const string DrawingContentType = "application/vnd.openxmlformats-officedocument.drawing+xml";

        public const string ChartContentType = "application/vnd.openxmlformats-officedocument.drawingml.chart+xml";

        public const string ChartExContentType = "application/vnd.ms-office.chartex+xml";

        public const string ChartStyleContentType = "application/vnd.ms-office.chartstyle+xml";

        public const string ChartColorStyleContentType = "application/vnd.ms-office.chartcolorstyle+xml";

        public const string ChartShapesContentType = "application/vnd.openxmlformats-officedocument.drawingml.chartshapes+xml";

        public const string ChartsheetContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.chartsheet+xml";

        public const string CommentsContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.comments+xml";

        public const string ThreadedCommentsContentType = "application/vnd.ms-excel.threadedcomments+xml";

        public const string PersonContentType = "application/vnd.ms-excel.person+xml";

        public const string VmlDrawingContentType = "application/vnd.openxmlformats-officedocument.vmlDrawing";

        public const string ModelDataContentType = "application/vnd.openxmlformats-officedocument.model+data";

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

        public const string PackageRelationshipsContentType = "application/vnd.openxmlformats-package.relationships+xml";

        public const string CorePropertiesContentType = "application/vnd.openxmlformats-package.core-properties+xml";

        public const string ExtendedPropertiesContentType = "application/vnd.openxmlformats-officedocument.extended-properties+xml";

        public const string CustomPropertiesContentType = "application/vnd.openxmlformats-officedocument.custom-properties+xml";

        public const string CustomXmlPropertiesContentType = "application/vnd.openxmlformats-officedocument.customXmlProperties+xml";

        public const string ConnectionsContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.connections+xml";

        public const string ExternalLinkContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.externalLink+xml";

        /// <summary>
        /// The print out content type.
        /// </summary>
        public const string PrinterSettingsContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.printerSettings";

        /// <summary>
        /// The slicer cache content type.
        /// </summary>
        public const string SlicerCacheContentType = "application/vnd.ms-excel.slicerCache+xml";

        /// <summary>
        /// The slicer content type.
        /// </summary>
        public const string SlicerContentType = "application/vnd.ms-excel.slicer+xml";

        /// <summary>
        /// The timeline cache content type.
        /// </summary>
        public const string TimelineCacheContentType = "application/vnd.ms-excel.timelineCache+xml";

        /// <summary>
        /// The timeline content type.
        /// </summary>
        public const string TimelineContentType = "application/vnd.ms-excel.timeline+xml";

        public const string CustomPropertyContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.customProperty";

        public const string FeaturePropertyBagContentType = "application/vnd.ms-excel.featurepropertybag+xml";

        public const string MacroEnabledWorkbookContentType = "application/vnd.ms-excel.sheet.macroEnabled.main+xml";

        /// <summary>
        /// Image content types are plain MIME types, unlike the OOXML part types above.
        /// </summary>
        public const string EmfImageContentType = "image/x-emf";

        public const string TiffImageContentType = "image/tiff";

        public const string IconImageContentType = "image/x-icon";

        public const string ControlPropertiesContentType = "application/vnd.ms-excel.controlproperties+xml";

        public const string ActiveXContentType = "application/vnd.ms-office.activeX+xml";

        public const string ActiveXBinaryContentType = "application/vnd.ms-office.activeX";

        public const string VbaProjectContentType = "application/vnd.ms-office.vbaProject";

        public const string AttachedToolbarsContentType = "application/vnd.ms-excel.attachedToolbars";

        public const string VbaProjectSignatureContentType = "application/vnd.ms-office.vbaProjectSignature";

        public const string VbaProjectSignatureAgileContentType = "application/vnd.ms-office.vbaProjectSignatureAgile";

        public const string VbaProjectSignatureV3ContentType = "application/vnd.ms-office.vbaProjectSignatureV3";

        public const string OleObjectContentType = "application/vnd.openxmlformats-officedocument.oleObject";

        public const string DigitalSignatureContentType = "application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml";

        public const string DigitalSignatureOriginContentType = "application/vnd.openxmlformats-package.digital-signature-origin";

        public const string WordDocContentType = "application/msword";

        public const string WordMacroDocContentType = "application/vnd.ms-word.document.macroEnabled.12";

        public const string WordDocxContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";

        public const string PowerPointContentType = "application/vnd.ms-powerpoint";

        public const string PowerPointMacroContentType = "application/vnd.ms-powerpoint.presentation.macroEnabled.12";

        public const string PresentationContentType = "application/vnd.openxmlformats-officedocument.presentationml.presentation";

        public const string VisioDrawingContentType = "application/vnd.ms-visio.drawing";

        public const string ExcelContentType = "application/vnd.ms-excel";

        public const string ExcelMacroWorkbookContentType = "application/vnd.ms-excel.sheet.macroEnabled.12";

        public const string ExcelBinaryMacroWorkbookContentType = "application/vnd.ms-excel.sheet.binary.macroEnabled.12";

        public const string ExcelWorkbookContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

        public const string PowerPointMacroSlideContentType = "application/vnd.ms-powerpoint.slide.macroEnabled.12";

        public const string PowerPointSlideContentType = "application/vnd.openxmlformats-officedocument.presentationml.slide";

        public const string ExcelTemplateContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.template.main+xml";

        /// <summary>
        /// These three are written out in full instead of using a namespace base. CorePropertiesRel
        /// lives under the package namespace, not officeDocument, so it cannot be built from
        /// Constants_RelationshipsNamespace.
        /// </summary>
        public const string ExtendedPropertiesRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties";

        public const string CorePropertiesRel = "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties";

        public const string CustomPropertiesRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties";

        /// <summary>
        /// The guid worksheet extension string.
        /// </summary>
        public const string ExtensionUri1 = "{31F19639-BCED-4A60-ADC4-E9642A236FB7}";

        /// <summary>
        /// The guid webextension prop.
        /// </summary>
        public const string ExtensionUri2 = "{E45631CC-5BF2-4C18-A39C-3461C7D3F71A}";

        public const string ExtensionUri3 = "{909E8E84-426E-40DD-AFC4-6F175D3DCCD1}";

        public const string ExtensionUri4 = "{91240B29-F687-4F45-9708-019B960494DF}";

        public const string ExtensionUri5 = "{84589F7E-364E-4C9E-8A38-B11213B215E9}";

        public const string ExtensionUri6 = "{FF2B5EF4-FFF2-40B4-BE49-F238E27FC236}";

        public const string ExtensionUri7 = "{C183D7F6-B498-43B3-948B-1728B52AA6E4}";

        public const string ExtensionUri8 = "{63B3BB69-23CF-44E3-9099-C40C66FF867C}";

        public const string ExtensionUri9 = "{96DAC541-7B7A-43D3-8B79-37D633B846F1}";

        public const string ExtensionUri10 = "{C7286773-470A-42A8-94C5-96B5CB345126}";

        /// <summary>
        /// This is an XML namespace for element names, not a relationship type, so it has no
        /// trailing slash.
        /// </summary>
        public const string FeaturePropertyBag2022Ns = "http://schemas.microsoft.com/office/spreadsheetml/2022/featurepropertybag";
    }
}

namespace GrapeCity.Documents.Excel
{

    /// <summary>
    /// The strict relationship constants.
    /// </summary>
    internal static class StrictRelationshipUris
    {
        /// <summary>
        /// The constants_relationship.
        /// </summary>
        public const string StrictRelationshipBaseUri = "http://purl.oclc.org/ooxml/officeDocument/relationships/";

        /// <summary>
        /// The relationship pivot table.
        /// </summary>
        public const string StrictPivotTableRel = "http://purl.oclc.org/ooxml/officeDocument/relationships/pivotTable";

        /// <summary>
        /// The relationship drawing.
        /// </summary>
        public const string StrictDrawingRel = "http://purl.oclc.org/ooxml/officeDocument/relationships/drawing";

        /// <summary>
        /// The relationship comments.
        /// </summary>
        public const string StrictCommentsRel = "http://purl.oclc.org/ooxml/officeDocument/relationships/comments";

        /// <summary>
        /// The relationship image.
        /// </summary>
        public const string StrictImageRel = "http://purl.oclc.org/ooxml/officeDocument/relationships/image";

        /// <summary>
        /// The relationship chart.
        /// </summary>
        public const string StrictChartRel = "http://purl.oclc.org/ooxml/officeDocument/relationships/chart";

        /// <summary>
        /// The relationship chart ex.
        /// </summary>
        public const string StrictChartExRel = "http://purl.oclc.org/ooxml/officeDocument/relationships/chartEx";
    }
}

namespace GrapeCity.Documents.Excel
{

    /// <summary>
    /// The context provider interface.
    /// </summary>
    internal interface IContextProvider
    {
        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <returns>
        /// The <see cref="IContextData"/>.
        /// </returns>
        IContextData GetContext();
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The context data interface.
    /// </summary>
    internal interface IContextData
    {
        object Owner { get; }

        object Parent { get; }

        object Host { get; }

        object Container { get; }

        object Source { get; }

        object Target { get; }

        object Context { get; }

        object Handle { get; }
    }
}


namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// SelectionKinds is a bit set. Each value is a distinct power of two, so a selection can hold
    /// several kinds at once, for example Row | Column = 6.
    /// </summary>
    [Flags]
    internal enum SelectionKinds
    {
        /// <summary>
        /// None = 0 is the empty set. Testing (x &amp; None) is always 0, so check for None with
        /// equality instead.
        /// </summary>
        None = 0,
        Cell = 1,
        Row = 2,
        Column = 4,
        Sheet = 8
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Axis of ranges
    /// </summary>
    internal enum AxisKind
    {

        /// <summary>
        /// Column range
        /// </summary>
        Column,

        /// <summary>
        /// Row range
        /// </summary>
        Row
    }
}


namespace GrapeCity.Documents.Excel
{
    internal interface IServiceLocator
    {

        object GetService(System.Type type);
    }
}

namespace GrapeCity.Documents.Excel
{

    /// <summary>
    /// These are the sheet size limits: 2^20 rows and 2^14 columns. As 1-based indexes the last
    /// valid row is 1048576 and the last column is 16384. As 0-based indexes they are 1048575 and
    /// 16383.
    /// </summary>
    internal static class SheetLimits
    {

        /// <summary>
        /// The maximum row count.
        /// </summary>
        internal const int MaxRowCount = 1048576;

        /// <summary>
        /// The maximum column count.
        /// </summary>
        internal const int MaxColumnCount = 16384;
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The bounds of a shape.
    /// </summary>
    internal struct ShapeBounds
    {
        /// <summary>
        /// The left.
        /// </summary>
        public double Left;

        /// <summary>
        /// The top.
        /// </summary>
        public double Top;

        /// <summary>
        /// The width.
        /// </summary>
        public double Width;

        /// <summary>
        /// The height.
        /// </summary>
        public double Height;

        /// <summary>
        /// The order.
        /// </summary>
        public int ZOrder;
    }
}
namespace GrapeCity.Documents.Excel
{
    internal struct ChartAreaLayout
    {
        public double X;

        public double Y;

        public double LayoutWidth;

        /// <summary>
        /// WidthAuto and HeightAuto sit beside the explicit sizes they relate to.
        /// </summary>
        public bool WidthAuto;

        public double LayoutHeight;

        public double LayoutTop;

        public bool HeightAuto;

        public double InnerX;

        public double InnerY;

        public double InnerWidth;
    }
}

namespace GrapeCity.Documents.Excel
{

    /// <summary>
    /// The name type.
    /// </summary>
    internal enum BuiltInNameKind2
    {
        /// <summary>
        /// The print area.
        /// </summary>
        PrintArea,

        /// <summary>
        /// The print titles.
        /// </summary>
        PrintTitles,

        /// <summary>
        /// The rows.
        /// </summary>
        Rows,

        /// <summary>
        /// The cols.
        /// </summary>
        Cols,

        /// <summary>
        /// The filter data.
        /// </summary>
        FilterData
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The rd value type.
    /// </summary>
    internal enum CellValueType2
    {
        /// <summary>
        /// Empty is 0, so default(CellValueType2) is Empty.
        /// </summary>
        Empty,
        Number,
        Text,
        Logical,
        Error,
        Array,
        UserDefined,
        Lambda
    }

}

namespace GrapeCity.Documents.Excel
{
    internal interface IValueSource
    {
        object GetValue();
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The callout type.
    /// </summary>
    internal enum CalloutShape
    {

        /// <summary>
        /// The circle.
        /// </summary>
        circle,

        /// <summary>
        /// The dogear.
        /// </summary>
        dogear,

        /// <summary>
        /// The ICON callout.
        /// </summary>
        icon
    }
}

namespace GrapeCity.Documents.Excel
{

    /// <summary>
    /// Corners
    /// </summary>
    internal enum AnchorPosition
    {
        /// <summary>
        /// Undefined
        /// </summary>
        None = -1,

        /// <summary>
        /// Top Left corner
        /// </summary>
        TopLeft = 0,

        /// <summary>
        /// Top Right corner
        /// </summary>
        TopRight = 1,

        /// <summary>
        /// Bottom right corner
        /// </summary>
        BottomRight = 2,

        /// <summary>
        /// Bottom Left corner
        /// </summary>
        BottomLeft = 3,

        /// <summary>
        /// Left
        /// </summary>
        OutsideLeft = 4,

        /// <summary>
        /// Right
        /// </summary>
        OutsideRight = 5
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The common criterion type.
    /// </summary>
    internal enum ValidationOperator2
    {
        /// <summary>
        /// The between.
        /// </summary>
        Between,

        /// <summary>
        /// The not between.
        /// </summary>
        NotBetween,

        /// <summary>
        /// The equal.
        /// </summary>
        Equal,

        /// <summary>
        /// The not equal.
        /// </summary>
        NotEqual,

        /// <summary>
        /// The greater than.
        /// </summary>
        GreaterThan,

        /// <summary>
        /// The less than.
        /// </summary>
        LessThan,

        /// <summary>
        /// The greater than or equal.
        /// </summary>
        GreaterThanOrEqual,

        /// <summary>
        /// The less than or equal.
        /// </summary>
        LessThanOrEqual,
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The validation alert level.
    /// </summary>
    internal enum ValidationAlertStyle2
    {

        /// <summary>
        /// The stop.
        /// </summary>
        Stop,

        /// <summary>
        /// The warning.
        /// </summary>
        Warning,

        /// <summary>
        /// The information.
        /// </summary>
        Information,
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The data validation interface.
    /// </summary>
    internal partial interface IDataValidation : IFilterSheet
    {
        #region public properties

        /// <summary>
        /// Gets the owner.
        /// </summary>
        Worksheet3 Owner { get; }

        /// <summary>
        /// IgnoreBlank, when set, lets empty cells pass validation.
        /// </summary>
        bool IgnoreBlank { get; set; }

        int Row { get; set; }

        int Column { get; set; }

        System.Collections.Generic.IList<DataValidationRule> Rules { get; }
        #endregion

        #region public methods

        /// <summary>
        /// minValue and maxValue are object so that they can hold numbers, dates, text or formulas.
        /// With Between and NotBetween, both bounds are used.
        /// </summary>
        void Add(GrapeCity.Documents.Excel.ValidationType valueType, GrapeCity.Documents.Excel.ValidationAlertStyle2 alertLevel, GrapeCity.Documents.Excel.ValidationOperator2 criterion, object minValue, object maxValue, System.Collections.Generic.IEnumerable<GrapeCity.Documents.Excel.CellRange5> ranges);

        void Modify(GrapeCity.Documents.Excel.ValidationType valueType, GrapeCity.Documents.Excel.ValidationAlertStyle2 alertLevel, GrapeCity.Documents.Excel.ValidationOperator2 criterion, object minValue, object maxValue, System.Collections.Generic.IEnumerable<GrapeCity.Documents.Excel.CellRange5> ranges);

        void Remove(System.Collections.Generic.IEnumerable<GrapeCity.Documents.Excel.CellRange5> ranges);

        GrapeCity.Documents.Excel.DataValidationRule Copy(System.Collections.Generic.IEnumerable<GrapeCity.Documents.Excel.CellRange5> ranges);

        GrapeCity.Documents.Excel.DataValidationRule Paste(System.Collections.Generic.IEnumerable<GrapeCity.Documents.Excel.CellRange5> ranges);

        void OffsetRows(int startRow, int endRow);

        void OffsetColumns(int startRow, int endRow);

        void ResizeRows(int startColumn, int endColumn);

        void ResizeColumns(int startColumn, int endColumn);

        /// <summary>
        /// The move range.
        /// </summary>
        /// <param name="sourceSheetData">
        /// The source sheet data.
        /// </param>
        /// <param name="sourceRange">
        /// The source range.
        /// </param>
        /// <param name="destStartRow">
        /// The destination start row.
        /// </param>
        /// <param name="destStartColumn">
        /// The destination start column.
        /// </param>
        /// <param name="currentSheetViewData">
        /// The current sheet view data.
        /// </param>
        void MoveTo(GrapeCity.Documents.Excel.NameRegistry sourceSheetData, GrapeCity.Documents.Excel.CellRange5 sourceRange, int destStartRow, int destStartColumn, GrapeCity.Documents.Excel.IDataValidation currentSheetViewData);

        /// <summary>
        /// The copy range.
        /// </summary>
        /// <param name="sourceSheetData">
        /// The source sheet data.
        /// </param>
        /// <param name="sourceRange">
        /// The source range.
        /// </param>
        /// <param name="distRange">
        /// The dist range.
        /// </param>
        /// <param name="currentSheetViewData">
        /// The current sheet view data.
        /// </param>
        void CopyTo(GrapeCity.Documents.Excel.NameRegistry sourceSheetData, GrapeCity.Documents.Excel.CellRange5 sourceRange, GrapeCity.Documents.Excel.CellRange5 distRange, GrapeCity.Documents.Excel.IDataValidation currentSheetViewData);

        /// <summary>
        /// The copy range to all.
        /// </summary>
        /// <param name="sourceSheetData">
        /// The source sheet data.
        /// </param>
        /// <param name="sourceRange">
        /// The source range.
        /// </param>
        /// <param name="destStartRow">
        /// The dest start row.
        /// </param>
        /// <param name="destStartColumn">
        /// The dest start column.
        /// </param>
        /// <param name="currentSheetViewData">
        /// The current sheet view data.
        /// </param>
        void CopyTo(GrapeCity.Documents.Excel.NameRegistry sourceSheetData, GrapeCity.Documents.Excel.CellRange5 sourceRange, int destStartRow, int destStartColumn, GrapeCity.Documents.Excel.IDataValidation currentSheetViewData);

        /// <summary>
        /// The order here is top, left, bottom, right.
        /// </summary>
        bool IsInRange(int top, int left, int bottom, int right, bool isColumns);

        bool IsOverlapping(int top, int left, int bottom, int right, bool isColumns);

        void Validate(System.Collections.Generic.IEnumerable<GrapeCity.Documents.Excel.CellRange5> areas);
        #endregion

        bool CanAdd(System.Collections.Generic.IEnumerable<GrapeCity.Documents.Excel.CellRange5> ranges);
        bool CanRemove(System.Collections.Generic.IEnumerable<GrapeCity.Documents.Excel.CellRange5> ranges);
        /// <summary>
        /// Passing cacheNew binds the clone to another sheet. Leaving it null keeps the default.
        /// </summary>
        DataValidationList Clone(Worksheet3 cacheNew = null);

    }
}

namespace GrapeCity.Documents.Excel
{
    internal interface IWorksheetCollection2 : System.Collections.Generic.IEnumerable<GrapeCity.Documents.Excel.Worksheet4>, System.Collections.IEnumerable
    {

        int IndexOf(GrapeCity.Documents.Excel.Worksheet4 sheetData);

        bool Contains(GrapeCity.Documents.Excel.Worksheet4 sheetView);

        Worksheet4 this[int index] { get; }

        Worksheet4 this[string worksheetName] { get; }

        int Count { get; }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook interface.
    /// </summary>
    internal interface IWorkbook3
    {
        string Name { get; set; }

        string FullName { get; set; }

        /// <summary>
        /// Gets the options.
        /// </summary>
        ICalcEngineProvider Options { get; }

        /// <summary>
        /// Gets the culture.
        /// </summary>
        FormatContext Culture { get; }

        /// <summary>
        /// Gets a value indicating whether the workbook is protected.
        /// </summary>
        bool IsProtected { get; }

        /// <summary>
        /// Gets the active worksheet.
        /// </summary>
        Worksheet4 ActiveWorksheet { get; }

        /// <summary>
        /// Gets the worksheets.
        /// </summary>
        IWorksheetCollection2 Worksheets { get; }

        IWorksheetCollection2 SheetTabs { get; }

        int ActiveSheetIndex { get; }

        bool IsReadOnly { get; }

        int SetSheetValue(int hash, object o);

        /// <summary>
        /// Sheets here are identified by an int hash, not by index. GetSheetIndex and
        /// FindSheetIndex convert names to positions.
        /// </summary>
        CellReference AddSheet(int callerSheetHash, string tableName, string column);

        /// <summary>
        /// endRow and endColumn are out parameters that must be assigned by every implementation,
        /// even when the reference is a single cell.
        /// </summary>
        CellReference AddSheetFromTemplate(
            int hash,
            string worksheetName,
            TableArea cellReferenceType,
            string endWorksheetNameOrRowText,
            string endColumnText,
            out int endRow,
            out int endColumn);

        string GetSheetName(int sheetHash, string defaultName);

        IWorksheet3 GetNamedItem(int hash, string text);

        int GetSheetIndex(int callerSheetHash, string text);

        /// <summary>
        /// The get sheet hash from name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The System.Int32.</returns>
        int FindSheetIndex(string name);

        /// <summary>
        /// Gets the defined name with the specified name.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        TextFormatter GetDefinedName(string name);

        bool IsNameValid(int sheetHash, string middle1, string text);

        Dictionary<string, int> NameIndexMap { get; }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The worksheet interface.
    /// </summary>
    internal interface IWorksheet4
    {
        Worksheet4 GetRange(HitTestArea ctx);

        bool TryGetCellText(string key, object o, out string ret);

        /// <summary>
        /// Gets the page setup.
        /// </summary>
        CalcOperand GetPageSetup();

        /// <summary>
        /// Gets the formula.
        /// </summary>
        /// <param name="row1Index">
        /// The row 1 index.
        /// </param>
        /// <param name="col1Index">
        /// The col 1 index.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        string GetFormula(int row1Index, int col1Index);

        /// <summary>
        /// value is a double.
        /// </summary>
        ValueKind3 CreateNumberRef(string speed, double value);

        // <summary>
        // Validates and returns the range address for the given address.
        // </summary>
        // <param name="address">The address.</param>
        // <returns>Range.</returns>
        CellRange5 GetCellByAddress(string address);

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <param name="rowIndex">
        /// The row index.
        /// </param>
        /// <param name="columnIndex">
        /// The column index.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        string GetText(int rowIndex, int columnIndex);

        /// <summary>
        /// Gets the selected cells.
        /// </summary>
        System.Collections.Generic.IList<CellRange5> GetSelectedCells();

        /// <summary>
        /// Gets the merged cells.
        /// </summary>
        System.Collections.Generic.IList<CellRange5> GetMergedCells();

        /// <summary>
        /// Gets the data area.
        /// </summary>
        CellRefSet GetDataArea();

        /// <summary>
        /// Gets a value indicating whether the sheet has charts.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        bool HasCharts();

        /// <summary>
        /// Gets the active cell.
        /// </summary>
        IntPoint ActiveCell { get; }

        /// <summary>
        /// Gets the index.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Sets the formula.
        /// </summary>
        void SetFormula(string active, int hash, string text);

        /// <summary>
        /// Sets the page setup.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        void SetPageSetup(CalcOperand value);

        /// <summary>
        /// Gets a value indicating whether the ranges are merged.
        /// </summary>
        /// <param name="ranges">
        /// The areas.
        /// </param>
        bool IsMerged(System.Collections.Generic.IEnumerable<CellRange5> ranges);

        /// <summary>
        /// Sets the style.
        /// </summary>
        void SetStyle(int row1Index, int col1Index, string formulaString);

        /// <summary>
        /// Gets all the columns that have the column width property as an attribute.
        /// </summary>
        RangeMap<int> GetColumnIndexes();

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="rowIndex">
        /// The row index.
        /// </param>
        /// <param name="columnIndex">
        /// The column index.
        /// </param>
        void WriteValue(int rowIndex, int columnIndex, string formulaString);

        /// <summary>
        /// Gets the display text.
        /// </summary>
        /// <param name="row1Index">
        /// The row 1 index.
        /// </param>
        /// <param name="column1Index">
        /// The column 1 index.
        /// </param>
        string GetDisplayText(int row1Index, int column1Index);

        /// <summary>
        /// Gets the range names.
        /// </summary>
        /// <param name="cellRef">
        /// The cell ref.
        /// </param>
        RangeMap<string> GetRangeNames(CellRange5 cellRef);

        /// <summary>
        /// Resolves the references.
        /// </summary>
        /// <param name="nameText">
        /// The name text.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        System.Collections.Generic.List<CellRange5> ResolveReferences(string nameText, CellReference worksheet, System.Collections.Generic.Dictionary<string, string> args, ref CalcError error);

        /// <summary>
        /// Checks whether the cell is locked.
        /// </summary>
        bool IsCellLocked(int colIndex, int row0Index);

        bool HasComment(int row0Index, int colIndex);

        /// <summary>
        /// Checks whether the cell has a formula.
        /// </summary>
        bool HasFormula(int rowIndex, int col0Index);

        /// <summary>
        /// Gets the formula text.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        string GetFormulaText(int row0Index, int col0Index);

        string GetAlignmentPrefix(int row0Index, int col0Index);

        /// <summary>
        /// The tuple holds the row height and whether wrapping applies.
        /// </summary>
        Tuple<double, bool> GetRowHeightAndWrap(int row1Index, int col1Index);

        bool SetRowVisible(int row1Index, bool visible);

        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <returns>
        /// The <see cref="String"/>.
        /// </returns>
        string GetAddress(int row0Index, int col0Index);

        /// <summary>
        /// The visible flag selects whether the index counts visible rows only or all rows.
        /// </summary>
        int GetRowIndex(int row1Index, bool visible);
        int GetColumnIndex(int col1Index, bool visible);
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// WorksheetChangeFlags is a bit set, with each change kind its own power of two.
    /// </summary>
    [Flags]
    internal enum WorksheetChangeFlags
    {
        None = 0,

        AddCanSpillDynamicArrayFormula = 1,

        ValueChanged = 2,

        InsertDelete = 4,

        MergeChanged = 8,

        TableChanged = 0x10,

        Dirty = 0x20,

        /// <summary>
        /// All is 0x3F, the OR of every flag above. A new flag must take the next free bit (0x40)
        /// and be added here, or All will not cover it.
        /// </summary>
        All = AddCanSpillDynamicArrayFormula | ValueChanged | InsertDelete | MergeChanged | TableChanged | Dirty
    }
}

namespace GrapeCity.Documents.Excel
{
    internal enum PivotFieldKind
    {
        m,

        v,

        s,

        c,

        r,

        p,

        k,
    }
}

namespace GrapeCity.Documents.Excel
{
    internal enum ChartSeriesKind
    {
        v,

        g,

        s,

        t,

        w,

        m
    }
}

namespace GrapeCity.Documents.Excel
{
    internal enum DataLabelPosition
    {
        u,

        a,

        d,

        aa,

        ad,

        na,

        nd,
    }
}

namespace GrapeCity.Documents.Excel
{
    using ExcelSheetRange = GrapeCity.Documents.Excel.CellRange5;

    /// <summary>
    /// The Hyperlink interface.
    /// </summary>
    internal interface IHyperlinkInfo
    {
        /// <summary>
        /// Gets the address.
        /// </summary>
        string Address { get; }

        /// <summary>
        /// Gets or sets the range.
        /// </summary>
        ExcelSheetRange Range { get; set; }

        /// <summary>
        /// Gets or sets the shape.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.Shape2 Shape { get; set; }

        /// <summary>
        /// Gets or sets the sub address.
        /// </summary>
        string SubAddress { get; set; }

        /// <summary>
        /// Gets or sets the screen tip.
        /// </summary>
        string ScreenTip { get; set; }

        /// <summary>
        /// Gets or sets the text to display.
        /// </summary>
        string TextToDisplay { get; set; }

        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        string Target { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the link is external.
        /// </summary>
        bool IsExternal { get; set; }

        /// <summary>
        /// Gets or sets the moniker.
        /// </summary>
        string Moniker { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether visible.
        /// </summary>
        bool IsVisible { get; set; }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        string Id { get; set; }
    }
}

namespace GrapeCity.Documents.Excel
{
    internal partial interface IHyperlinks2 : IFilterSheet
    {
        #region Public Properties

        Worksheet3 Owner { get; }

        System.Collections.Generic.IEnumerable<GrapeCity.Documents.Excel.Hyperlink2> GetHyperlinks(CellRange5 area);

        /// <summary>
        /// Gets all <seealso cref="GrapeCity.Documents.Excel.Hyperlink2"/>
        /// </summary>
        System.Collections.Generic.IList<GrapeCity.Documents.Excel.Hyperlink2> Items { get; }

        #endregion

        IHyperlinkInfo Add(
            System.Collections.Generic.IList<CellRange5> rects,
            string address,
            string subAddress,
            string screenTip,
            string textToDisplay);

        IHyperlinkInfo Add(
            CellRange5 rect,
            string address,
            string subAddress,
            string screenTip,
            string textToDisplay);

        IHyperlinkInfo Add(
            GrapeCity.Documents.Excel.Drawing.Shape2 shape,
            string address,
            string subAddress,
            string screenTip,
            string textToDisplay);

        void Add(Hyperlink2 hyperLinkData);

        RangeMap<int> RangeIndexes { get; }

        void Remove(System.Collections.Generic.IEnumerable<CellRange5> areas);

        void Remove(GrapeCity.Documents.Excel.Drawing.Shape2 shape);

        void Validate(System.Collections.Generic.IEnumerable<CellRange5> areas);

        void OffsetRows(int startRow, int endRow);

        void ResizeRows(int startColumn, int endColumn);

        void OffsetColumns(int startRow, int endRow);

        void ResizeColumns(int startColumn, int endColumn);

        /// <summary>
        /// These take Left, Top, Right, Bottom, while the DataValidation versions take top, left,
        /// bottom, right. Argument order differs between the two interfaces.
        /// </summary>
        void IsInRange(int Left, int Top, int Right, int Bottom, bool IsColumns);

        void IsOverlapping(int Left, int Top, int Right, int Bottom, bool IsColumns);

        void CopyTo(GrapeCity.Documents.Excel.CellRange5 range, CellRange5 srcRange, IHyperlinks2 currentHyperlinks);

        void CopyTo(GrapeCity.Documents.Excel.CellRange5 range, int destRow, int destColumn, IHyperlinks2 currentHyperlinks);

        void MoveTo(CellRange5 range, int destRow, int destColumn, IHyperlinks2 currentHyperlinks);

        void Clear();

        void RemoveAt(CellRange5 range);

        /// <summary>
        /// This works like the DataValidation Clone: a null cacheNew keeps the default owner.
        /// </summary>
        IHyperlinks2 Clone(Worksheet3 cacheNew = null);
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The chart host interface.
    /// </summary>
    internal interface IChartHost
    {
        StackPosition Data { get; }

        CalcState2 Layout { get; }

        /// <summary>
        /// Gets or sets the changed callback.
        /// </summary>
        System.Action Changed { get; set; }

        void Refresh();

        object GetState();
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A rectangle of cells.
    /// </summary>
    internal struct CellRect
    {
        /// <summary>
        /// All four bounds are inclusive cell indexes.
        /// </summary>
        public int FirstRow;

        public int FirstColumn;

        public int LastRow;

        public int LastColumn;

        /// <summary>
        /// The Has* flags are separate from the bounds, and each one marks one side.
        /// </summary>
        public bool HasTop;

        public bool HasLeft;

        public bool HasBottom;

        public bool HasRight;
    }
}

namespace GrapeCity.Documents.Excel
{
    internal interface IPackageReader
    {
        INameCollection Package { get; }

        bool IsPartPresent(string s);
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The visual borders enum.
    /// </summary>
    [Flags]
    internal enum BorderPosition
    {
        /// <summary>
        /// BorderPosition bits stand for the four corners. Each edge and diagonal is the pair of
        /// corners it joins, so combined values can share bits.
        /// </summary>
        None = 0,

        LeftTop = 0x1,

        RightTop = 0x2,

        LeftBottom = 0x4,

        RightBottom = 0x8,

        /// <summary>
        /// combination value, all edge
        /// </summary>
        All = LeftTop | RightTop | LeftBottom | RightBottom,

        /// <summary>
        /// combination value, top edge
        /// </summary>
        TopEdge = LeftTop | RightTop,

        /// <summary>
        /// combination value, right edge
        /// </summary>
        RightEdge = RightTop | RightBottom,

        /// <summary>
        /// combination value, bottom edge
        /// </summary>
        BottomEdge = LeftBottom | RightBottom,

        /// <summary>
        /// combination value, left edge
        /// </summary>
        LeftEdge = LeftTop | LeftBottom,

        /// <summary>
        /// DownDiagonal joins top-left to bottom-right, giving 0x9.
        /// </summary>
        DownDiagonal = LeftTop | RightBottom,

        /// <summary>
        /// UpDiagonal joins top-right to bottom-left, giving 0x6. A diagonal cannot be told apart
        /// from the same two corners set separately, so (x &amp; TopEdge) == TopEdge is also true
        /// for All.
        /// </summary>
        UpDiagonal = RightTop | LeftBottom,
    }
}

namespace GrapeCity.Documents.Excel
{
    internal enum SheetEditKind
    {

        /// <summary>
        /// The insert column.
        /// </summary>
        InsertColumn,

        /// <summary>
        /// The delete column.
        /// </summary>
        DeleteColumn,

        /// <summary>
        /// The insert row.
        /// </summary>
        InsertRow,

        /// <summary>
        /// The delete row.
        /// </summary>
        DeleteRow,

        /// <summary>
        /// The insert cells.
        /// </summary>
        InsertCells,

        /// <summary>
        /// The delete cells.
        /// </summary>
        DeleteCells,

        /// <summary>
        /// Copy and Cut come after the insert and delete kinds, so their values are 6 and 7.
        /// </summary>
        Copy,

        Cut,
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// FormatAsAbove is 0 and so is the default mode.
    /// </summary>
    internal enum FormatPasteMode
    {

        /// <summary>
        /// The format as above.
        /// </summary>
        FormatAsAbove,

        /// <summary>
        /// The format as below.
        /// </summary>
        FormatAsBelow,

        /// <summary>
        /// The clear format.
        /// </summary>
        ClearFormat,
    }
}

namespace GrapeCity.Documents.Excel
{

    /// <summary>
    /// The write section.
    /// </summary>
    internal enum JsonWriteToken
    {
        /// <summary>
        /// The none.
        /// </summary>
        None,

        /// <summary>
        /// The start write property.
        /// </summary>
        StartWriteProperty,

        /// <summary>
        /// The end write property.
        /// </summary>
        EndWriteProperty,

        /// <summary>
        /// The start write object.
        /// </summary>
        StartWriteObject,

        /// <summary>
        /// The end write object.
        /// </summary>
        EndWriteObject,

        /// <summary>
        /// The start write array.
        /// </summary>
        StartWriteArray,

        /// <summary>
        /// The end write array.
        /// </summary>
        EndWriteArray,
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A stream with its part information.
    /// </summary>
    internal struct StreamPart
    {
        /// <summary>
        /// The stream.
        /// </summary>
        public System.IO.Stream Stream;

        /// <summary>
        /// The field is named Relationship but its type is ImageFormat2.
        /// </summary>
        public ImageFormat2 Relationship;
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    internal interface IFontStyle
    {
        /// <summary>
        /// FontName and FontFamily are separate properties, and either may be set alone.
        /// </summary>
        string FontName { get; set; }
        string FontFamily { get; set; }
        /// <summary>
        /// The nullable properties let a style leave a value unset, so null can be told apart from
        /// 0 or false.
        /// </summary>
        int? FontSize { get; set; }
        string FontColor { get; set; }
        bool? Bold { get; set; }
        bool? Italic { get; set; }
        string VerticalAlign { get; set; }
        GrapeCity.Documents.Excel.AutoIo.Styles.ButtonSize Underline { get; set; }
        string Charset { get; set; }
        int? Scheme { get; set; }
        int? Family { get; set; }
        bool? Strikethrough { get; set; }
        int? Indent { get; set; }
        /// <summary>
        /// Tint is a double and is nullable like the other optional values.
        /// </summary>
        double? Tint { get; set; }
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    internal interface ICellStyleSheet
    {
        GrapeCity.Documents.Excel.AutoIo.Styles.CornerFold2 Alignment { get; set; }
        System.Collections.Generic.IReadOnlyList<IconImage> Borders { get; set; }
    }
    internal interface IBorderStyle
    {
        string Color { get; set; }
        string Style { get; set; }
        bool? Visible { get; set; }
        bool? Diagonal { get; set; }
    }
    internal interface IFillStyle
    {
        GrapeCity.Documents.Excel.AutoIo.Styles.ButtonOption Pattern { get; set; }
        string Background { get; set; }
        /// <summary>
        /// Transparency is nullable, so it can stay unset instead of defaulting to 0.
        /// </summary>
        int? Transparency { get; set; }
    }
}
namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>
    /// Line is 0 and so is the default sparkline kind.
    /// </summary>
    internal enum SparklineKind
    {
        Line, Column, Winloss
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    internal enum BorderLineStyle2
    {
        /// <summary>
        /// No border
        /// </summary>
        Empty,
        /// <summary>
        /// The values are implicit from Empty = 0, so reordering changes any stored number.
        /// </summary>
        Thin,
        Medium,
        Dashed,
        Dotted,
        Thick,
        Double,
        Hair,
        MediumDashed,
        DashDot,
        MediumDashDot,
        DashDotDot,
        MediumDashDotDot,
        SlantedDashDot
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    internal enum HorizontalAlignment2
    {
        Left,
        Center,
        Right,
        /// <summary>
        /// The general alignment.
        /// </summary>
        General,
        /// <summary>
        /// CenterContinuous and Distributed follow General, so their numeric values are 4 and 5.
        /// </summary>
        CenterContinuous,
        Distributed,
        Justify
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>
    /// Justify is the last value, 3.
    /// </summary>
    internal enum VerticalAlignment2
    {
        Top,
        Center,
        Bottom,
        Justify
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>
    /// FontUnderlineKinds is a bit set. Underline, line-through and overline can be combined, for
    /// example Underline | LineThrough = 0x3.
    /// </summary>
    [System.Flags]
    internal enum FontUnderlineKinds
    {
        None = 0,
        Underline = 0x1,
        LineThrough = 0x2,
        Overline = 0x4,
        DoubleUnderline = 0x8,
        /// <summary>
        /// The accounting underlines are separate bits from Underline and DoubleUnderline. A check
        /// for plain Underline does not match them.
        /// </summary>
        SingleAccountingUnderline = 0x10,
        DoubleAccountingUnderline = 0x20
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    internal enum FillPatternKind
    {

        /// <summary>
        /// The order follows the fill pattern list. Values are implicit, so inserting a member
        /// renumbers every later one.
        /// </summary>
        None,
        Solid,
        DarkGray,
        /// <summary>
        /// Gray125 and Gray0625 are named patterns; keep the spelling.
        /// </summary>
        MediumGray,
        LightGray,
        Gray125,
        Gray0625,
        DarkHorizontal,
        DarkVertical,
        DarkDown,
        DarkUp,
        DarkGrid,
        DarkTrellis,
        LightHorizontal,
        LightVertical,
        LightDown,
        LightUp,
        LightGrid,
        LightTrellis
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.WorksheetStyles
{
    internal interface IWorksheetStyleData
    {
        string Name { get; set; }
        string Parent { get; set; }
        string Category { get; set; }
        Newtonsoft.Json.Linq.JObject Properties { get; set; }
    }
}
namespace GrapeCity.Documents.Excel.Core.Table
{
    /// <summary>
    /// The member names are lower case to match the attribute text of the table schema. ToString
    /// and Enum.Parse use the names, so renaming changes what is read or written.
    /// </summary>
    internal enum TableSourceType
    {
        worksheet,
        xml,
        queryTable
    }
}

namespace GrapeCity.Documents.Excel.Core.Table
{
    internal enum TotalsRowFunction
    {
        none,
        sum,
        average,
        count,
        countNums,
        min,
        max,
        stdDev,
        @var,
        custom
    }
}

namespace GrapeCity.Documents.Excel.Core.Table
{
    internal enum XsdDataType
    {
        @string,
        normalizedString,
        token,
        @byte,
        unsignedByte,
        base64Binary,
        hexBinary,
        integer,
        positiveInteger,
        negativeInteger,
        nonPositiveInteger,
        nonNegativeInteger,
        @int,
        unsignedInt,
        @long,
        unsignedLong,
        @short,
        unsignedShort,
        @decimal,
        @float,
        @double,
        boolean,
        time,
        dateTime,
        duration,
        date,
        gMonth,
        gYear,
        gYearMonth,
        gDay,
        gMonthDay,
        Name,
        QName,
        NCName,
        anyURI,
        language,
        ID,
        IDREF,
        IDREFS,
        ENTITY,
        ENTITIES,
        NOTATION,
        NMTOKEN,
        NMTOKENS,
        anyType
    }
}
