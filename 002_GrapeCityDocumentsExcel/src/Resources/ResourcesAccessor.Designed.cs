/*
 * Maps fixed resource keys to localized text. Each named static method passes one hard-coded key
 * string and the caller's CultureInfo to the shared resourceLookup field, and returns whatever
 * that call yields. Nothing is cached, formatted or checked here. Callers pick a message by method
 * name rather than by raw key, so every key literal is written once, in this class. The two
 * methods at the end take the key as an argument instead. The only state any method touches is
 * resourceLookup, which every method here reads and none of them assigns.
 */
using System.Globalization;

namespace GrapeCity.Documents.Excel.Resources
{
    internal static partial class ResourceStrings
    {
        /// <summary>
        /// The key literal, not the method name, is what has to match the stored entry. Here the
        /// two differ: the key adds "WhenAutoEndFalse", so a search for the method name will not
        /// find it among the resources. Renaming the method is harmless, but editing the literal
        /// changes which entry is read.
        /// </summary>
        public static string PivotGroupEndNumberRequired(CultureInfo culture) { return resourceLookup.GetString("Exception_Pivot_Group_EndNumberRequiredWhenAutoEndFalse", culture); }
        /// <summary>
        /// The pivot exception accessors all use keys prefixed "Exception_Pivot_". Their order in
        /// this class has no effect at runtime, since each method is an independent one-line
        /// lookup. Two more pivot keys of the same prefix appear further down beside the table
        /// entries.
        /// </summary>
        public static string PivotSourceSheetNotFound(CultureInfo culture) { return resourceLookup.GetString("Exception_Pivot_SourceSheet_NotFound", culture); }
        public static string PivotInvalidSource(CultureInfo culture) { return resourceLookup.GetString("Exception_Pivot_InvalidSource", culture); }
        public static string PivotNonDataOnly(CultureInfo culture) { return resourceLookup.GetString("Exception_Pivot_NonDataOnly", culture); }
        public static string PivotNullFieldName(CultureInfo culture) { return resourceLookup.GetString("Exception_Pivot_NullFieldName", culture); }
        public static string PivotPageOnly(CultureInfo culture) { return resourceLookup.GetString("Exception_Pivot_PageOnly", culture); }
        /// <summary>
        /// The key ends in "RefreshIsDisabled" while the method drops "Is". Keep the literal
        /// exactly as written when moving or renaming this accessor.
        /// </summary>
        public static string PivotRefreshDisabled(CultureInfo culture) { return resourceLookup.GetString("Exception_Pivot_RefreshIsDisabled", culture); }
        public static string PivotStyleNotAvailable(CultureInfo culture) { return resourceLookup.GetString("Exception_Pivot_StyleNotAvailable", culture); }
        /// <summary>
        /// The key carries an "InvalidArg" suffix that the method name leaves out, so it is another
        /// place where name and key must not be assumed to line up.
        /// </summary>
        public static string PivotSubtotalLocationInvalid(CultureInfo culture) { return resourceLookup.GetString("Exception_Pivot_SubtotalLocationInvalidArg", culture); }
        public static string PrinterInvalidValue(CultureInfo culture) { return resourceLookup.GetString("Exception_Printer_InvalidValue", culture); }
        /// <summary>
        /// These five accessors share the "Exception_Range_" prefix. Each returns only the text;
        /// choosing the exception type and throwing it are left to the caller.
        /// </summary>
        public static string RangeEmpty(CultureInfo culture) { return resourceLookup.GetString("Exception_Range_Empty", culture); }
        public static string RangeInvalid(CultureInfo culture) { return resourceLookup.GetString("Exception_Range_Invalid", culture); }
        public static string RangeMultiSelection(CultureInfo culture) { return resourceLookup.GetString("Exception_Range_MultiSelection", culture); }
        public static string RangeNumberFormatInvalid(CultureInfo culture) { return resourceLookup.GetString("Exception_Range_NumberFormatInvalid", culture); }
        public static string RangeSingleRowOrColumn(CultureInfo culture) { return resourceLookup.GetString("Exception_Range_SingleRowOrColumn", culture); }
        /// <summary>
        /// The prefix "Exception_RangeJson_" is separate from the plain range keys above, and the
        /// key is spelled "Multi_Rects" with an underscore that the method name does not have.
        /// </summary>
        public static string RangeJsonMultiRects(CultureInfo culture) { return resourceLookup.GetString("Exception_RangeJson_Multi_Rects", culture); }
        public static string ReferenceHasError(CultureInfo culture) { return resourceLookup.GetString("Exception_ReferenceHasError", culture); }
        public static string ReferenceNoColumn(CultureInfo culture) { return resourceLookup.GetString("Exception_ReferenceNoColumn", culture); }
        public static string ReferenceNoRow(CultureInfo culture) { return resourceLookup.GetString("Exception_ReferenceNoRow", culture); }
        /// <summary>
        /// The two resize-table keys differ only in their last word, "NotAlign" versus
        /// "NotIntersect", so a copy-and-paste slip here would silently return the other message.
        /// </summary>
        public static string ResizeTableNotAlign(CultureInfo culture) { return resourceLookup.GetString("Exception_ResizeTable_NotAlign", culture); }
        public static string ResizeTableNotIntersect(CultureInfo culture) { return resourceLookup.GetString("Exception_ResizeTable_NotIntersect", culture); }
        public static string SelectedItemNotFound(CultureInfo culture) { return resourceLookup.GetString("Exception_SelectedItem_NotFound", culture); }
        public static string SequenceEmpty(CultureInfo culture) { return resourceLookup.GetString("Exception_SequenceEmpty", culture); }
        public static string ShapeGetGroupItem(CultureInfo culture) { return resourceLookup.GetString("Exception_Shape_GetGroupItem", culture); }
        public static string ShapeInvalidConnectionSite(CultureInfo culture) { return resourceLookup.GetString("Exception_Shape_InvalidConnectionSite", culture); }
        public static string ShapeSize(CultureInfo culture) { return resourceLookup.GetString("Exception_Shape_Size", culture); }
        /// <summary>
        /// This accessor and the next read two distinct keys, "RequireMoreThan1Item" and
        /// "RequireMoreThan2Items". They are not interchangeable, and each caller has to pick the
        /// one that fits its own count check.
        /// </summary>
        public static string ShapeRangeRequireMoreThan1Item(CultureInfo culture) { return resourceLookup.GetString("Exception_ShapeRange_RequireMoreThan1Item", culture); }
        public static string ShapeRangeRequireMoreThan2Items(CultureInfo culture) { return resourceLookup.GetString("Exception_ShapeRange_RequireMoreThan2Items", culture); }
        public static string SheetNotFoundInTargetWorkbook(CultureInfo culture) { return resourceLookup.GetString("Exception_SheetNotFoundInTargetWorkbook", culture); }
        /// <summary>
        /// The three "Exception_Shell_" keys follow. As with every method here, only the culture
        /// argument changes the text returned for a given key.
        /// </summary>
        public static string ShellFindAfterOutOfRange(CultureInfo culture) { return resourceLookup.GetString("Exception_Shell_FindAfterOutOfRange", culture); }
        public static string ShellRangeShouldBeCell(CultureInfo culture) { return resourceLookup.GetString("Exception_Shell_RangeShouldBeCell", culture); }
        public static string ShellWildcardNotSupported(CultureInfo culture) { return resourceLookup.GetString("Exception_Shell_WildcardNotSupported", culture); }
        public static string ShowDetail(CultureInfo culture) { return resourceLookup.GetString("Exception_ShowDetail", culture); }
        /// <summary>
        /// The signature-line exception keys start here. The key read by
        /// SignatureLineMissingSigOnVisibleLine ends in "VisibleSigLine", one word longer than the
        /// method name.
        /// </summary>
        public static string SignatureLineCountersignNotSignedFile(CultureInfo culture) { return resourceLookup.GetString("Exception_SignatureLine_CountersignNotSignedFile", culture); }
        public static string SignatureLineInternalError(CultureInfo culture) { return resourceLookup.GetString("Exception_SignatureLine_InternalError", culture); }
        public static string SignatureLineMissingSigOnVisibleLine(CultureInfo culture) { return resourceLookup.GetString("Exception_SignatureLine_MissingSigOnVisibleSigLine", culture); }
        /// <summary>
        /// The image and text variants on this line and the next read separate keys, so each
        /// message can be localized on its own.
        /// </summary>
        public static string SignatureLineSigImageOnInvisibleLine(CultureInfo culture) { return resourceLookup.GetString("Exception_SignatureLine_SigImageOnInvisibleSigLine", culture); }
        public static string SignatureLineSigTextOnInvisibleLine(CultureInfo culture) { return resourceLookup.GetString("Exception_SignatureLine_SigTextOnInvisibleSigLine", culture); }
        /// <summary>
        /// The key literal "Exception_Slicer_DulicateName" must be kept character for character as
        /// it stands. It and the key on the next line, which ends in "DuplicateName_Cache", are two
        /// separate entries, and neither lookup falls back to the other.
        /// </summary>
        public static string SlicerDulicateName(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_DulicateName", culture); }
        public static string SlicerDuplicateNameCache(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_DuplicateName_Cache", culture); }
        public static string SlicerInvalidCache(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_InvalidCache", culture); }
        public static string SlicerInvalidName(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_InvalidName", culture); }
        public static string SlicerInvalidSize(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_InvalidSize", culture); }
        public static string SlicerInvalidSource(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_InvalidSource", culture); }
        public static string SlicerNoWorksheet(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_NoWorksheet", culture); }
        /// <summary>
        /// Null source and null source name are separate keys, on this line and the next. Likewise
        /// the field-missing and column-missing keys further down stay separate.
        /// </summary>
        public static string SlicerNullSource(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_NullSource", culture); }
        public static string SlicerNullSourceName(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_NullSourceName", culture); }
        public static string SlicerPivotFieldMissing(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_PivotFieldMissing", culture); }
        public static string SlicerSourceNameMissing(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_SourceNameMissing", culture); }
        public static string SlicerStyleNotAvailable(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_StyleNotAvailable", culture); }
        public static string SlicerTableColumnMissing(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_TableColumnMissing", culture); }
        /// <summary>
        /// This is the only sparkline key in the class. It follows the same pattern, a fixed
        /// literal plus the passed culture.
        /// </summary>
        public static string SparklineInvalidLocalRange(CultureInfo culture) { return resourceLookup.GetString("Exception_Sparkline_InvalidLocalRange", culture); }
        /// <summary>
        /// The three "Exception_Style_" keys run to the formula-syntax key below. None of these
        /// methods adds arguments or context to the returned text.
        /// </summary>
        public static string StyleApplyNameStyle(CultureInfo culture) { return resourceLookup.GetString("Exception_Style_ApplyNameStyle", culture); }
        public static string StyleCannotRemove(CultureInfo culture) { return resourceLookup.GetString("Exception_Style_CannotRemove", culture); }
        public static string StyleInvalidFormat(CultureInfo culture) { return resourceLookup.GetString("Exception_Style_InvalidFormat", culture); }
        public static string SyntaxErrorFormula(CultureInfo culture) { return resourceLookup.GetString("Exception_SyntaxErrorFormula", culture); }
        /// <summary>
        /// The table exception keys begin here. Although the next two entries sit among them, they
        /// read "Exception_Slicer_InvalidStyleName" and "Exception_Pivot_InvalidStyleName" rather
        /// than table keys, so a change to the table style-name message affects only this group's
        /// own keys.
        /// </summary>
        public static string TableAdd(CultureInfo culture) { return resourceLookup.GetString("Exception_Table_Add", culture); }
        public static string TableChangeRange(CultureInfo culture) { return resourceLookup.GetString("Exception_Table_ChangeRange", culture); }
        public static string TableDeleteRow(CultureInfo culture) { return resourceLookup.GetString("Exception_Table_DeleteRow", culture); }
        public static string TableDeleteStyle(CultureInfo culture) { return resourceLookup.GetString("Exception_Table_DeleteStyle", culture); }
        public static string TableInvalidStyleName(CultureInfo culture) { return resourceLookup.GetString("Exception_Table_InvalidStyleName", culture); }
        /// <summary>
        /// This slicer accessor is placed among the table entries, yet it is independent of them.
        /// Its key shares only the "InvalidStyleName" suffix.
        /// </summary>
        public static string SlicerInvalidStyleName(CultureInfo culture) { return resourceLookup.GetString("Exception_Slicer_InvalidStyleName", culture); }
        public static string PivotInvalidStyleName(CultureInfo culture) { return resourceLookup.GetString("Exception_Pivot_InvalidStyleName", culture); }
        public static string TableRemoveBuildinStyle(CultureInfo culture) { return resourceLookup.GetString("Exception_Table_RemoveBuildinStyle", culture); }
        /// <summary>
        /// The key contains "ShowHeader_OutOfRange" with an underscore between its parts, unlike
        /// the method name.
        /// </summary>
        public static string TableShowHeaderOutOfRange(CultureInfo culture) { return resourceLookup.GetString("Exception_Table_ShowHeader_OutOfRange", culture); }
        /// <summary>
        /// The key repeats "Table" as "Exception_Table_TableStyleNameIsNull". That literal is what
        /// must be preserved.
        /// </summary>
        public static string TableStyleNameIsNull(CultureInfo culture) { return resourceLookup.GetString("Exception_Table_TableStyleNameIsNull", culture); }
        public static string TableWrongColumn(CultureInfo culture) { return resourceLookup.GetString("Exception_Table_WrongColumn", culture); }
        public static string TableWrongStyleName(CultureInfo culture) { return resourceLookup.GetString("Exception_Table_WrongStyleName", culture); }
        public static string ThemeInvalidName(CultureInfo culture) { return resourceLookup.GetString("Exception_Theme_InvalidName", culture); }
        public static string UnsupportedImageType(CultureInfo culture) { return resourceLookup.GetString("Exception_Unsupported_ImageType", culture); }
        /// <summary>
        /// There are separate keys for infinite values and for NaN, so a caller validating a double
        /// picks whichever of the two matches the case it detected.
        /// </summary>
        public static string ValueInfinite(CultureInfo culture) { return resourceLookup.GetString("Exception_ValueInfinite", culture); }
        public static string ValueNaN(CultureInfo culture) { return resourceLookup.GetString("Exception_ValueNaN", culture); }
        public static string VerticalPageBreaksLimits(CultureInfo culture) { return resourceLookup.GetString("Exception_VerticalPageBreaks_Limits", culture); }
        public static string WorksheetCollectionTooSmall(CultureInfo culture) { return resourceLookup.GetString("Exception_WorksheetCollectionTooSmall", culture); }
        public static string WorksheetNotExists(CultureInfo culture) { return resourceLookup.GetString("Exception_WorksheetNotExists", culture); }
        public static string WorksheetNotFound(CultureInfo culture) { return resourceLookup.GetString("Exception_WorksheetNotFound", culture); }
        /// <summary>
        /// The write-password and reserved-by keys cover two separate settings, and each has its
        /// own entry.
        /// </summary>
        public static string WritePasswordTooLong(CultureInfo culture) { return resourceLookup.GetString("Exception_WritePassword_TooLong", culture); }
        public static string WriteReservedByInvalid(CultureInfo culture) { return resourceLookup.GetString("Exception_WriteReservedBy_Invalid", culture); }
        /// <summary>
        /// The key is spelled "WrongType_CF_FromJson", with upper-case letters, and must be written
        /// exactly as shown.
        /// </summary>
        public static string WrongTypeCfFromJson(CultureInfo culture) { return resourceLookup.GetString("Exception_WrongType_CF_FromJson", culture); }
        /// <summary>
        /// From here on most keys drop the "Exception_" prefix. The code treats every key alike, so
        /// whether a string ends up in an exception, a label or a watermark is decided by the
        /// caller. Three parallel watermark groups use the same four endings: "Image" on the four
        /// lines starting here, "PDF" at the PdfWatermark entries, and plain "Watermark" further
        /// down.
        /// </summary>
        public static string ImageWatermarkEvaluationLicense(CultureInfo culture) { return resourceLookup.GetString("ImageWatermark_EvaluationLicense", culture); }
        public static string ImageWatermarkEvaluationLicenseExpired(CultureInfo culture) { return resourceLookup.GetString("ImageWatermark_EvaluationLicenseExpired", culture); }
        public static string ImageWatermarkNoLicense(CultureInfo culture) { return resourceLookup.GetString("ImageWatermark_NoLicense", culture); }
        public static string ImageWatermarkProductLicenseExpired(CultureInfo culture) { return resourceLookup.GetString("ImageWatermark_ProductLicenseExpired", culture); }
        /// <summary>
        /// This is the only key under the "License_" prefix.
        /// </summary>
        public static string LicenseNoLicenseOpenSaveCountError(CultureInfo culture) { return resourceLookup.GetString("License_NoLicenseOpenSaveCountError", culture); }
        /// <summary>
        /// There are eleven grand-total keys, one per aggregate: Average, Count, CountNums, Max,
        /// Min, Product, StdDev, StdDevp, Sum, Var and Varp. The subtotal block that follows
        /// mirrors these same eleven suffixes, so adding an aggregate normally means adding a line
        /// to both blocks.
        /// </summary>
        public static string OutlineGrandTotalAverage(CultureInfo culture) { return resourceLookup.GetString("Outline_GrandTotal_Average", culture); }
        public static string OutlineGrandTotalCount(CultureInfo culture) { return resourceLookup.GetString("Outline_GrandTotal_Count", culture); }
        public static string OutlineGrandTotalCountNums(CultureInfo culture) { return resourceLookup.GetString("Outline_GrandTotal_CountNums", culture); }
        public static string OutlineGrandTotalMax(CultureInfo culture) { return resourceLookup.GetString("Outline_GrandTotal_Max", culture); }
        public static string OutlineGrandTotalMin(CultureInfo culture) { return resourceLookup.GetString("Outline_GrandTotal_Min", culture); }
        public static string OutlineGrandTotalProduct(CultureInfo culture) { return resourceLookup.GetString("Outline_GrandTotal_Product", culture); }
        public static string OutlineGrandTotalStdDev(CultureInfo culture) { return resourceLookup.GetString("Outline_GrandTotal_StdDev", culture); }
        public static string OutlineGrandTotalStdDevp(CultureInfo culture) { return resourceLookup.GetString("Outline_GrandTotal_StdDevp", culture); }
        public static string OutlineGrandTotalSum(CultureInfo culture) { return resourceLookup.GetString("Outline_GrandTotal_Sum", culture); }
        public static string OutlineGrandTotalVar(CultureInfo culture) { return resourceLookup.GetString("Outline_GrandTotal_Var", culture); }
        public static string OutlineGrandTotalVarp(CultureInfo culture) { return resourceLookup.GetString("Outline_GrandTotal_Varp", culture); }
        /// <summary>
        /// The eleven subtotal keys match the grand-total suffixes one for one. Only the
        /// "Outline_Subtotal_" prefix differs.
        /// </summary>
        public static string OutlineSubtotalAverage(CultureInfo culture) { return resourceLookup.GetString("Outline_Subtotal_Average", culture); }
        public static string OutlineSubtotalCount(CultureInfo culture) { return resourceLookup.GetString("Outline_Subtotal_Count", culture); }
        public static string OutlineSubtotalCountNums(CultureInfo culture) { return resourceLookup.GetString("Outline_Subtotal_CountNums", culture); }
        public static string OutlineSubtotalMax(CultureInfo culture) { return resourceLookup.GetString("Outline_Subtotal_Max", culture); }
        public static string OutlineSubtotalMin(CultureInfo culture) { return resourceLookup.GetString("Outline_Subtotal_Min", culture); }
        public static string OutlineSubtotalProduct(CultureInfo culture) { return resourceLookup.GetString("Outline_Subtotal_Product", culture); }
        public static string OutlineSubtotalStdDev(CultureInfo culture) { return resourceLookup.GetString("Outline_Subtotal_StdDev", culture); }
        public static string OutlineSubtotalStdDevp(CultureInfo culture) { return resourceLookup.GetString("Outline_Subtotal_StdDevp", culture); }
        public static string OutlineSubtotalSum(CultureInfo culture) { return resourceLookup.GetString("Outline_Subtotal_Sum", culture); }
        public static string OutlineSubtotalVar(CultureInfo culture) { return resourceLookup.GetString("Outline_Subtotal_Var", culture); }
        public static string OutlineSubtotalVarp(CultureInfo culture) { return resourceLookup.GetString("Outline_Subtotal_Varp", culture); }
        /// <summary>
        /// The PDF watermark keys use the prefix "PDFWatermark_" in capitals, while the methods are
        /// named PdfWatermark. The literal casing is what is looked up.
        /// </summary>
        public static string PdfWatermarkEvaluationLicense(CultureInfo culture) { return resourceLookup.GetString("PDFWatermark_EvaluationLicense", culture); }
        public static string PdfWatermarkEvaluationLicenseExpired(CultureInfo culture) { return resourceLookup.GetString("PDFWatermark_EvaluationLicenseExpired", culture); }
        public static string PdfWatermarkNoLicense(CultureInfo culture) { return resourceLookup.GetString("PDFWatermark_NoLicense", culture); }
        public static string PdfWatermarkProductLicenseExpired(CultureInfo culture) { return resourceLookup.GetString("PDFWatermark_ProductLicenseExpired", culture); }
        /// <summary>
        /// These pivot keys lack the "Exception_" prefix: Blank, CircularReference, ColumnLabels
        /// and so on.
        /// </summary>
        public static string PivotBlank(CultureInfo culture) { return resourceLookup.GetString("Pivot_Blank", culture); }
        public static string PivotCircularReference(CultureInfo culture) { return resourceLookup.GetString("Pivot_CircularReference", culture); }
        public static string PivotColumnLabels(CultureInfo culture) { return resourceLookup.GetString("Pivot_ColumnLabels", culture); }
        /// <summary>
        /// There are five date-group keys, one each for day, hour, month, quarter and year. The
        /// text comes back unmodified, and any use as a format is up to the caller.
        /// </summary>
        public static string PivotDateGroupDayFormat(CultureInfo culture) { return resourceLookup.GetString("Pivot_DateGroup_DayFormat", culture); }
        public static string PivotDateGroupHourFormat(CultureInfo culture) { return resourceLookup.GetString("Pivot_DateGroup_HourFormat", culture); }
        public static string PivotDateGroupMonthFormat(CultureInfo culture) { return resourceLookup.GetString("Pivot_DateGroup_MonthFormat", culture); }
        public static string PivotDateGroupQuarterFormat(CultureInfo culture) { return resourceLookup.GetString("Pivot_DateGroup_QuarterFormat", culture); }
        public static string PivotDateGroupYearFormat(CultureInfo culture) { return resourceLookup.GetString("Pivot_DateGroup_YearFormat", culture); }
        public static string PivotFieldNameExist(CultureInfo culture) { return resourceLookup.GetString("Pivot_FieldNameExist", culture); }
        public static string PivotFormulaNotSupport(CultureInfo culture) { return resourceLookup.GetString("Pivot_FormulaNotSupport", culture); }
        /// <summary>
        /// There are eleven aggregate-function keys under "Pivot_Fun_", matching the outline set.
        /// The one difference is that the count-numbers key is spelled "CountNumbers" here and
        /// "CountNums" in both outline blocks.
        /// </summary>
        public static string PivotFunAverage(CultureInfo culture) { return resourceLookup.GetString("Pivot_Fun_Average", culture); }
        public static string PivotFunCount(CultureInfo culture) { return resourceLookup.GetString("Pivot_Fun_Count", culture); }
        public static string PivotFunCountNumbers(CultureInfo culture) { return resourceLookup.GetString("Pivot_Fun_CountNumbers", culture); }
        public static string PivotFunMax(CultureInfo culture) { return resourceLookup.GetString("Pivot_Fun_Max", culture); }
        public static string PivotFunMin(CultureInfo culture) { return resourceLookup.GetString("Pivot_Fun_Min", culture); }
        public static string PivotFunProduct(CultureInfo culture) { return resourceLookup.GetString("Pivot_Fun_Product", culture); }
        public static string PivotFunStdDev(CultureInfo culture) { return resourceLookup.GetString("Pivot_Fun_StdDev", culture); }
        public static string PivotFunStdDevp(CultureInfo culture) { return resourceLookup.GetString("Pivot_Fun_StdDevp", culture); }
        public static string PivotFunSum(CultureInfo culture) { return resourceLookup.GetString("Pivot_Fun_Sum", culture); }
        public static string PivotFunVar(CultureInfo culture) { return resourceLookup.GetString("Pivot_Fun_Var", culture); }
        public static string PivotFunVarp(CultureInfo culture) { return resourceLookup.GetString("Pivot_Fun_Varp", culture); }
        /// <summary>
        /// The name-building keys follow: FunOfFieldName, ItemDataFieldName, ItemFun,
        /// ItemFunOfFieldName and TotalDataFieldName. They are returned as raw text, and no field
        /// name or function name is inserted here.
        /// </summary>
        public static string PivotFunOfFieldName(CultureInfo culture) { return resourceLookup.GetString("Pivot_FunOfFieldName", culture); }
        public static string PivotGrandTotal(CultureInfo culture) { return resourceLookup.GetString("Pivot_GrandTotal", culture); }
        public static string PivotItemDataFieldName(CultureInfo culture) { return resourceLookup.GetString("Pivot_ItemDataFieldName", culture); }
        public static string PivotItemFun(CultureInfo culture) { return resourceLookup.GetString("Pivot_ItemFun", culture); }
        public static string PivotItemFunOfFieldName(CultureInfo culture) { return resourceLookup.GetString("Pivot_ItemFunOfFieldName", culture); }
        public static string PivotItemTotal(CultureInfo culture) { return resourceLookup.GetString("Pivot_ItemTotal", culture); }
        public static string PivotRowLabels(CultureInfo culture) { return resourceLookup.GetString("Pivot_RowLabels", culture); }
        public static string PivotTotalDataFieldName(CultureInfo culture) { return resourceLookup.GetString("Pivot_TotalDataFieldName", culture); }
        public static string PivotValues(CultureInfo culture) { return resourceLookup.GetString("Pivot_Values", culture); }
        /// <summary>
        /// This shape key uses the prefix "Shape_" without "Exception_". It is therefore separate
        /// from the "Exception_Shape_" keys above.
        /// </summary>
        public static string ShapeRangeNotInSameSheet(CultureInfo culture) { return resourceLookup.GetString("Shape_RangeNotInSameSheet", culture); }
        /// <summary>
        /// The base-field and base-item keys are separate entries under "ShowValueAs_".
        /// </summary>
        public static string ShowValueAsNotSupportSetBaseField(CultureInfo culture) { return resourceLookup.GetString("ShowValueAs_NotSupportSetBaseField", culture); }
        public static string ShowValueAsNotSupportSetBaseItem(CultureInfo culture) { return resourceLookup.GetString("ShowValueAs_NotSupportSetBaseItem", culture); }
        /// <summary>
        /// Three keys use the "Signature_" prefix and three more use "SignatureLine_". All six are
        /// distinct from the "Exception_SignatureLine_" keys read earlier.
        /// </summary>
        public static string SignatureAttemptsToDeleteNotSigned(CultureInfo culture) { return resourceLookup.GetString("Signature_AttemptsToDeleteNotSigned", culture); }
        public static string SignatureCannotCountersignInDigitalSignatureOnlyMode(CultureInfo culture) { return resourceLookup.GetString("Signature_CannotCountersignInDigitalSignatureOnlyMode", culture); }
        public static string SignatureUnableToAddSignatureLine(CultureInfo culture) { return resourceLookup.GetString("Signature_UnableToAddSignatureLine", culture); }
        public static string SignatureLineInvalidSignature(CultureInfo culture) { return resourceLookup.GetString("SignatureLine_InvalidSignature", culture); }
        public static string SignatureLineRecoverableSignature(CultureInfo culture) { return resourceLookup.GetString("SignatureLine_RecoverableSignature", culture); }
        public static string SignatureLineSigner(CultureInfo culture) { return resourceLookup.GetString("SignatureLine_Signer", culture); }
        /// <summary>
        /// The empty-item key for slicers is separate from every slicer exception key.
        /// </summary>
        public static string SlicerEmptyItem(CultureInfo culture) { return resourceLookup.GetString("Slicer_EmptyItem", culture); }
        /// <summary>
        /// The key is a single camel-cased phrase with no prefix or underscore,
        /// "TheOffsetedRangeExceedOutOfTheWorksheetBoundary", which the method shortens. Copy it
        /// exactly if it is ever moved.
        /// </summary>
        public static string OffsetedRangeOutOfBoundary(CultureInfo culture) { return resourceLookup.GetString("TheOffsetedRangeExceedOutOfTheWorksheetBoundary", culture); }
        /// <summary>
        /// The plain "Watermark_" group repeats the four license endings used by the image and PDF
        /// groups. It then adds two keys of its own, ExceedSaveNumber and WorksheetName.
        /// </summary>
        public static string WatermarkEvaluationLicense(CultureInfo culture) { return resourceLookup.GetString("Watermark_EvaluationLicense", culture); }
        public static string WatermarkEvaluationLicenseExpired(CultureInfo culture) { return resourceLookup.GetString("Watermark_EvaluationLicenseExpired", culture); }
        public static string WatermarkNoLicense(CultureInfo culture) { return resourceLookup.GetString("Watermark_NoLicense", culture); }
        public static string WatermarkNoLicenseExceedSaveNumber(CultureInfo culture) { return resourceLookup.GetString("Watermark_NoLicense_ExceedSaveNumber", culture); }
        public static string WatermarkProductLicenseExpired(CultureInfo culture) { return resourceLookup.GetString("Watermark_ProductLicenseExpired", culture); }
        public static string WatermarkWorksheetName(CultureInfo culture) { return resourceLookup.GetString("Watermark_WorksheetName", culture); }
        /// <summary>
        /// This is the only "Word_" key, a single word returned by itself.
        /// </summary>
        public static string WordAt(CultureInfo culture) { return resourceLookup.GetString("Word_At", culture); }
        /// <summary>
        /// These three keys cover URIs for workbook references: a file URI, a missing file name and
        /// a missing host.
        /// </summary>
        public static string WorkbookReferenceFileUriNotSupported(CultureInfo culture) { return resourceLookup.GetString("WorkbookReference_FileUriNotSupported", culture); }
        public static string WorkbookReferenceUriNoFileName(CultureInfo culture) { return resourceLookup.GetString("WorkbookReference_UriNoFileName", culture); }
        public static string WorkbookReferenceUriNoHost(CultureInfo culture) { return resourceLookup.GetString("WorkbookReference_UriNoHost", culture); }
        /// <summary>
        /// This key keeps the "Exception_" prefix even though it sits among prefix-less entries.
        /// Placement in the class has no effect on which entry is read.
        /// </summary>
        public static string InvalidDataField(CultureInfo culture) { return resourceLookup.GetString("Exception_InvalidDataField", culture); }
        /// <summary>
        /// The two page-field keys are for all items and for multiple items. Both are plain
        /// lookups.
        /// </summary>
        public static string PivotPageFieldAll(CultureInfo culture) { return resourceLookup.GetString("Pivot_PageFieldAll", culture); }
        public static string PivotPageFieldMultipleItems(CultureInfo culture) { return resourceLookup.GetString("Pivot_PageFieldMultipleItems", culture); }
        /// <summary>
        /// The five "Worksheet_" keys split row and column count problems into invalid, null,
        /// negative and out-of-range cases, followed by an invalid-area key. Each case has its own
        /// entry.
        /// </summary>
        public static string WorksheetInvalidRowColCount(CultureInfo culture) { return resourceLookup.GetString("Worksheet_InvalidRowColCount", culture); }
        public static string WorksheetNullRowColCount(CultureInfo culture) { return resourceLookup.GetString("Worksheet_NullRowColCount", culture); }
        public static string WorksheetNegativeRowColCount(CultureInfo culture) { return resourceLookup.GetString("Worksheet_NegativeRowColCount", culture); }
        public static string WorksheetRangeOutOfRowColCount(CultureInfo culture) { return resourceLookup.GetString("Worksheet_RangeOutOfRowColCount", culture); }
        public static string WorksheetInvalidArea(CultureInfo culture) { return resourceLookup.GetString("Worksheet_InvalidArea", culture); }
        /// <summary>
        /// The four GroupPivotBy keys under "Func_" name the row field, column field, value and
        /// total. The lambda key follows them.
        /// </summary>
        public static string FuncGroupPivotByRowField(CultureInfo culture) { return resourceLookup.GetString("Func_GroupPivotBy_RowField", culture); }
        public static string FuncGroupPivotByColumnField(CultureInfo culture) { return resourceLookup.GetString("Func_GroupPivotBy_ColumnField", culture); }
        public static string FuncGroupPivotByValue(CultureInfo culture) { return resourceLookup.GetString("Func_GroupPivotBy_Value", culture); }
        public static string FuncGroupPivotByTotal(CultureInfo culture) { return resourceLookup.GetString("Func_GroupPivotBy_Total", culture); }
        public static string FuncLambdaNameAsCustom(CultureInfo culture) { return resourceLookup.GetString("Func_Lambda_Name_As_Custom", culture); }
        /// <summary>
        /// The image-function-as-argument key and the default picture display text are independent
        /// entries. The second has no prefix at all.
        /// </summary>
        public static string FormulaUserDefinedImageFunctionAsArgument(CultureInfo culture) { return resourceLookup.GetString("Formula_UserDefined_ImageFunctionAsArgument", culture); }
        public static string DefaultPictureDisplayText(CultureInfo culture) { return resourceLookup.GetString("DefaultPictureDisplayText", culture); }
        /// <summary>
        /// The seven calculation-result keys write the error token in capitals, as in "VALUEError"
        /// and "SPILLError", while the method names use Pascal case. The literals must keep that
        /// casing.
        /// </summary>
        public static string FormulaCalculationResultValueError(CultureInfo culture) { return resourceLookup.GetString("Formula_CalculationResult_VALUEError", culture); }
        public static string FormulaCalculationResultRefError(CultureInfo culture) { return resourceLookup.GetString("Formula_CalculationResult_REFError", culture); }
        public static string FormulaCalculationResultNumError(CultureInfo culture) { return resourceLookup.GetString("Formula_CalculationResult_NUMError", culture); }
        public static string FormulaCalculationResultSpillError(CultureInfo culture) { return resourceLookup.GetString("Formula_CalculationResult_SPILLError", culture); }
        public static string FormulaCalculationResultBusyError(CultureInfo culture) { return resourceLookup.GetString("Formula_CalculationResult_BUSYError", culture); }
        public static string FormulaCalculationResultConnectError(CultureInfo culture) { return resourceLookup.GetString("Formula_CalculationResult_CONNECTError", culture); }
        public static string FormulaCalculationResultBlockedError(CultureInfo culture) { return resourceLookup.GetString("Formula_CalculationResult_BLOCKEDError", culture); }
        /// <summary>
        /// The five table-item keys are also capitalized, ending in "ALL", "DATA", "HEADERS",
        /// "TOTALS" and "THIS_ROW". The method names do not reflect that.
        /// </summary>
        public static string TableItemAll(CultureInfo culture) { return resourceLookup.GetString("TableItem_ALL", culture); }
        public static string TableItemData(CultureInfo culture) { return resourceLookup.GetString("TableItem_DATA", culture); }
        public static string TableItemHeaders(CultureInfo culture) { return resourceLookup.GetString("TableItem_HEADERS", culture); }
        public static string TableItemTotals(CultureInfo culture) { return resourceLookup.GetString("TableItem_TOTALS", culture); }
        public static string TableItemThisRow(CultureInfo culture) { return resourceLookup.GetString("TableItem_THIS_ROW", culture); }
        /// <summary>
        /// This is the only method that takes no culture. It calls the single-argument GetString on
        /// resourceLookup, so the culture used is whatever that overload chooses, not one supplied
        /// by the caller. The key is passed through without any check, so a null or unknown key
        /// gets whatever result resourceLookup gives for it.
        /// </summary>
        public static string GetString(string key) { return resourceLookup.GetString(key); }
        /// <summary>
        /// This is the general form of every named accessor above. For example,
        /// GetStringWithCulture("Exception_Range_Empty", c) makes exactly the same call as
        /// RangeEmpty(c). It serves callers that hold the key as a runtime string rather than
        /// through a named method.
        /// </summary>
        public static string GetStringWithCulture(string key, CultureInfo culture) { return resourceLookup.GetString(key, culture); }
    }
}
