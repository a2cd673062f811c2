/*
 * Exposes localized message and label texts as static members of ResourceStrings. Each member is a
 * one-line wrapper that hands a fixed key string to resourceLookup.GetString and returns the
 * result. The parameterless properties call the single-argument overload. The methods further down
 * take a CultureInfo from the caller and forward it, so text can be fetched for a chosen culture.
 * No member stores or caches anything, so every access repeats the lookup. Some member names do
 * not spell the key they read, so the string literal decides which text a caller gets.
 */
namespace GrapeCity.Documents.Excel.Resources {
    internal static partial class ResourceStrings {
        /// <summary>
        /// Every getter in this run passes one literal key to the single-argument GetString
        /// overload and returns the result as it comes back, without storing it. Each read
        /// therefore repeats the lookup. The usual name is the key with underscores removed plus a
        /// trailing 2: Pivot_DateGroup_YearFormat becomes PivotDateGroupYearFormat2. Because the
        /// key is a plain string literal, nothing checks it against the resource entries at compile
        /// time. A renamed resource key has to be changed here by hand.
        /// </summary>
        public static string PivotDateGroupYearFormat2 {
            get {
                return resourceLookup.GetString("Pivot_DateGroup_YearFormat");
            }
        }
        
        /// <summary>
        /// Reads Pivot_FieldNameExist and follows the name-from-key rule: drop the underscores and
        /// append 2. A member added next to it in the same way stays easy to match to its resource
        /// entry.
        /// </summary>
        public static string PivotFieldNameExist2 {
            get {
                return resourceLookup.GetString("Pivot_FieldNameExist");
            }
        }
        
        /// <summary>
        /// Returns the entry under Pivot_FormulaNotSupport. Editing the literal changes which text
        /// this property yields, and no compiler error results, so keep the literal and the
        /// resource key identical.
        /// </summary>
        public static string PivotFormulaNotSupport2 {
            get {
                return resourceLookup.GetString("Pivot_FormulaNotSupport");
            }
        }
        
        /// <summary>
        /// The Pivot_Fun_ getters that start here each map to one key. PivotFunAverage2 reads
        /// Pivot_Fun_Average. PivotFunCountNumbers2, below, reads Pivot_Fun_CountNumbers, where the
        /// second word is joined without an underscore.
        /// </summary>
        public static string PivotFunAverage2 {
            get {
                return resourceLookup.GetString("Pivot_Fun_Average");
            }
        }
        
        /// <summary>
        /// Pivot_Fun_Count and Pivot_Fun_CountNumbers are separate keys. PivotFunCount2 and
        /// PivotFunCountNumbers2 can therefore return different texts even though one name is a
        /// prefix of the other.
        /// </summary>
        public static string PivotFunCount2 {
            get {
                return resourceLookup.GetString("Pivot_Fun_Count");
            }
        }
        
        public static string PivotFunCountNumbers2 {
            get {
                return resourceLookup.GetString("Pivot_Fun_CountNumbers");
            }
        }
        
        /// <summary>
        /// The Max and Min getters sit next to each other and differ only in the last word of the
        /// key. A slip that swaps the literals compiles cleanly and hands each caller the other
        /// function's text.
        /// </summary>
        public static string PivotFunMax2 {
            get {
                return resourceLookup.GetString("Pivot_Fun_Max");
            }
        }
        
        public static string PivotFunMin2 {
            get {
                return resourceLookup.GetString("Pivot_Fun_Min");
            }
        }
        
        /// <summary>
        /// Pivot_Fun_Product follows the same pattern: underscores dropped, 2 appended, with no
        /// argument and no caching.
        /// </summary>
        public static string PivotFunProduct2 {
            get {
                return resourceLookup.GetString("Pivot_Fun_Product");
            }
        }
        
        /// <summary>
        /// PivotFunStdDev2 and PivotFunStdDevp2, below, differ only by the trailing p, matching the
        /// keys Pivot_Fun_StdDev and Pivot_Fun_StdDevp. A one-letter change in either literal
        /// selects a different entry and still compiles.
        /// </summary>
        public static string PivotFunStdDev2 {
            get {
                return resourceLookup.GetString("Pivot_Fun_StdDev");
            }
        }
        
        public static string PivotFunStdDevp2 {
            get {
                return resourceLookup.GetString("Pivot_Fun_StdDevp");
            }
        }
        
        public static string PivotFunSum2 {
            get {
                return resourceLookup.GetString("Pivot_Fun_Sum");
            }
        }
        
        /// <summary>
        /// PivotFunVar2 reads Pivot_Fun_Var. The Pivot_Fun_Varp key is not read by a PivotFunVarp2
        /// member. It is read by the next property, whose name does not follow the name-from-key
        /// rule.
        /// </summary>
        public static string PivotFunVar2 {
            get {
                return resourceLookup.GetString("Pivot_Fun_Var");
            }
        }
        
        /// <summary>
        /// Reads Pivot_Fun_Varp, so a caller asking for PivotFunOfFieldNameText gets the text
        /// stored under that key. In this class, each member whose name ends in Text reads a key
        /// its name does not spell. When changing one of them, go by the literal rather than the
        /// name.
        /// </summary>
        public static string PivotFunOfFieldNameText {
            get {
                return resourceLookup.GetString("Pivot_Fun_Varp");
            }
        }
        
        /// <summary>
        /// Reads Pivot_FunOfFieldName, which has no underscore between Fun and OfFieldName. A
        /// search for the Pivot_Fun_ prefix therefore does not find this key among the
        /// function-name keys above.
        /// </summary>
        public static string PivotFunOfFieldName2 {
            get {
                return resourceLookup.GetString("Pivot_FunOfFieldName");
            }
        }
        
        /// <summary>
        /// Pivot_GrandTotal is read directly. PivotItemTotal2, below, reads the separate key
        /// Pivot_ItemTotal, so the two totals texts are looked up independently.
        /// </summary>
        public static string PivotGrandTotal2 {
            get {
                return resourceLookup.GetString("Pivot_GrandTotal");
            }
        }
        
        /// <summary>
        /// The Pivot_Item keys that start here (ItemDataFieldName, ItemFun, ItemFunOfFieldName,
        /// ItemTotal) form a separate group from Pivot_FunOfFieldName above.
        /// PivotItemFunOfFieldName2 and PivotFunOfFieldName2 read different entries.
        /// </summary>
        public static string PivotItemDataFieldName2 {
            get {
                return resourceLookup.GetString("Pivot_ItemDataFieldName");
            }
        }
        
        public static string PivotItemFun2 {
            get {
                return resourceLookup.GetString("Pivot_ItemFun");
            }
        }
        
        /// <summary>
        /// PivotItemFunOfFieldName2 reads Pivot_ItemFunOfFieldName. Its name matches its key,
        /// unlike PivotFunOfFieldNameText, which reads the Pivot_Fun_Varp entry.
        /// </summary>
        public static string PivotItemFunOfFieldName2 {
            get {
                return resourceLookup.GetString("Pivot_ItemFunOfFieldName");
            }
        }
        
        public static string PivotItemTotal2 {
            get {
                return resourceLookup.GetString("Pivot_ItemTotal");
            }
        }
        
        /// <summary>
        /// Pivot_RowLabels and Pivot_Values, two members further down, follow the plain
        /// name-from-key rule. A caller needing either text reads the 2-suffixed property.
        /// </summary>
        public static string PivotRowLabels2 {
            get {
                return resourceLookup.GetString("Pivot_RowLabels");
            }
        }
        
        /// <summary>
        /// Pivot_TotalDataFieldName is separate from Pivot_ItemDataFieldName above. The Total and
        /// Item prefixes pick different entries even though both names end in DataFieldName.
        /// </summary>
        public static string PivotTotalDataFieldName2 {
            get {
                return resourceLookup.GetString("Pivot_TotalDataFieldName");
            }
        }
        
        public static string PivotValues2 {
            get {
                return resourceLookup.GetString("Pivot_Values");
            }
        }
        
        /// <summary>
        /// Leaves the Pivot_ group: Shape_RangeNotInSameSheet becomes ShapeRangeNotInSameSheet2.
        /// The key prefix (Shape, ShowValueAs, Signature) is kept as the first word of the member
        /// name.
        /// </summary>
        public static string ShapeRangeNotInSameSheet2 {
            get {
                return resourceLookup.GetString("Shape_RangeNotInSameSheet");
            }
        }
        
        /// <summary>
        /// The two ShowValueAs keys differ only in their last word, BaseField versus BaseItem. The
        /// matching properties differ in the same way.
        /// </summary>
        public static string ShowValueAsNotSupportSetBaseField2 {
            get {
                return resourceLookup.GetString("ShowValueAs_NotSupportSetBaseField");
            }
        }
        
        public static string ShowValueAsNotSupportSetBaseItem2 {
            get {
                return resourceLookup.GetString("ShowValueAs_NotSupportSetBaseItem");
            }
        }
        
        /// <summary>
        /// Signature_ keys and SignatureLine_ keys both turn into names starting with Signature,
        /// because the dropped underscore hides the boundary. SignatureAttemptsToDeleteNotSigned2
        /// reads the Signature_ entry, while the SignatureLine2-style names further down read
        /// SignatureLine_ entries.
        /// </summary>
        public static string SignatureAttemptsToDeleteNotSigned2 {
            get {
                return resourceLookup.GetString("Signature_AttemptsToDeleteNotSigned");
            }
        }
        
        /// <summary>
        /// Reads Signature_CannotCountersignInDigitalSignatureOnlyMode, the longest key in this
        /// run. The property name copies it word for word with only the underscore removed.
        /// </summary>
        public static string SignatureCannotCountersignInDigitalSignatureOnlyMode2 {
            get {
                return resourceLookup.GetString("Signature_CannotCountersignInDigitalSignatureOnlyMode");
            }
        }
        
        /// <summary>
        /// Reads Signature_UnableToAddSignatureLine, a Signature_ key, not a SignatureLine_ one.
        /// SignatureLineInvalidSignatureText therefore returns that entry, and
        /// SignatureLineInvalidSignature2, next, returns the SignatureLine_InvalidSignature entry.
        /// </summary>
        public static string SignatureLineInvalidSignatureText {
            get {
                return resourceLookup.GetString("Signature_UnableToAddSignatureLine");
            }
        }
        
        /// <summary>
        /// From here to SignatureLineSigner2 the keys carry the SignatureLine_ prefix, and each
        /// name matches its key under the usual rule.
        /// </summary>
        public static string SignatureLineInvalidSignature2 {
            get {
                return resourceLookup.GetString("SignatureLine_InvalidSignature");
            }
        }
        
        public static string SignatureLineRecoverableSignature2 {
            get {
                return resourceLookup.GetString("SignatureLine_RecoverableSignature");
            }
        }
        
        public static string SignatureLineSigner2 {
            get {
                return resourceLookup.GetString("SignatureLine_Signer");
            }
        }
        
        /// <summary>
        /// Reads Slicer_EmptyItem, so this member gives the slicer entry whatever its name says.
        /// The offset-boundary text is read by TheOffsetedRangeExceedOutOfTheWorksheetBoundary,
        /// next.
        /// </summary>
        public static string OffsetedRangeOutOfBoundaryText {
            get {
                return resourceLookup.GetString("Slicer_EmptyItem");
            }
        }
        
        /// <summary>
        /// Name and key are the same string, TheOffsetedRangeExceedOutOfTheWorksheetBoundary, with
        /// no 2 suffix. It does not follow the suffix rule used by most of the properties around
        /// it.
        /// </summary>
        public static string TheOffsetedRangeExceedOutOfTheWorksheetBoundary {
            get {
                return resourceLookup.GetString("TheOffsetedRangeExceedOutOfTheWorksheetBoundary");
            }
        }
        
        /// <summary>
        /// The Watermark_ getters that start here each read one key.
        /// Watermark_NoLicense_ExceedSaveNumber keeps two underscores after the prefix, and both
        /// are dropped in WatermarkNoLicenseExceedSaveNumber2.
        /// </summary>
        public static string WatermarkEvaluationLicense2 {
            get {
                return resourceLookup.GetString("Watermark_EvaluationLicense");
            }
        }
        
        public static string WatermarkEvaluationLicenseExpired2 {
            get {
                return resourceLookup.GetString("Watermark_EvaluationLicenseExpired");
            }
        }
        
        /// <summary>
        /// WatermarkNoLicense2 and WatermarkNoLicenseExceedSaveNumber2 read separate keys. The
        /// first name being a prefix of the second does not mean one entry contains the other.
        /// </summary>
        public static string WatermarkNoLicense2 {
            get {
                return resourceLookup.GetString("Watermark_NoLicense");
            }
        }
        
        public static string WatermarkNoLicenseExceedSaveNumber2 {
            get {
                return resourceLookup.GetString("Watermark_NoLicense_ExceedSaveNumber");
            }
        }
        
        public static string WatermarkProductLicenseExpired2 {
            get {
                return resourceLookup.GetString("Watermark_ProductLicenseExpired");
            }
        }
        
        /// <summary>
        /// Watermark_WorksheetName is read like the other Watermark_ keys: fresh on each access,
        /// with no culture argument.
        /// </summary>
        public static string WatermarkWorksheetName2 {
            get {
                return resourceLookup.GetString("Watermark_WorksheetName");
            }
        }
        
        /// <summary>
        /// Word_At is a single short key, mapped to WordAt2 by the same rule.
        /// </summary>
        public static string WordAt2 {
            get {
                return resourceLookup.GetString("Word_At");
            }
        }
        
        /// <summary>
        /// The two WorkbookReference_ properties read FileUriNotSupported and UriNoFileName. The
        /// WorkbookReference_UriNoHost key is read by InvalidDataFieldText, next, not by a
        /// WorkbookReference-named member.
        /// </summary>
        public static string WorkbookReferenceFileUriNotSupported2 {
            get {
                return resourceLookup.GetString("WorkbookReference_FileUriNotSupported");
            }
        }
        
        public static string WorkbookReferenceUriNoFileName2 {
            get {
                return resourceLookup.GetString("WorkbookReference_UriNoFileName");
            }
        }
        
        /// <summary>
        /// Reads WorkbookReference_UriNoHost, so InvalidDataFieldText returns that entry. The
        /// Exception_InvalidDataField text is reached through ExceptionInvalidDataField, next.
        /// </summary>
        public static string InvalidDataFieldText {
            get {
                return resourceLookup.GetString("WorkbookReference_UriNoHost");
            }
        }
        
        /// <summary>
        /// Name and key match with only underscores removed and no 2 suffix:
        /// Exception_InvalidDataField becomes ExceptionInvalidDataField.
        /// </summary>
        public static string ExceptionInvalidDataField {
            get {
                return resourceLookup.GetString("Exception_InvalidDataField");
            }
        }
        
        /// <summary>
        /// The Pivot_PageField keys, All and MultipleItems, are read as plain properties like the
        /// earlier Pivot_ getters.
        /// </summary>
        public static string PivotPageFieldAll2 {
            get {
                return resourceLookup.GetString("Pivot_PageFieldAll");
            }
        }
        
        public static string PivotPageFieldMultipleItems2 {
            get {
                return resourceLookup.GetString("Pivot_PageFieldMultipleItems");
            }
        }
        
        /// <summary>
        /// Worksheet_InvalidRowColCount is read under its own name. The Null and Negative
        /// row/column keys that follow are split across two members whose names do not map
        /// one-to-one to them.
        /// </summary>
        public static string WorksheetInvalidRowColCount2 {
            get {
                return resourceLookup.GetString("Worksheet_InvalidRowColCount");
            }
        }
        
        /// <summary>
        /// Reads Worksheet_NullRowColCount, not a Negative key. Callers of
        /// WorksheetNegativeRowColCountText get the null-count entry, while
        /// WorksheetNegativeRowColCount2, next, reads Worksheet_NegativeRowColCount.
        /// </summary>
        public static string WorksheetNegativeRowColCountText {
            get {
                return resourceLookup.GetString("Worksheet_NullRowColCount");
            }
        }
        
        public static string WorksheetNegativeRowColCount2 {
            get {
                return resourceLookup.GetString("Worksheet_NegativeRowColCount");
            }
        }
        
        /// <summary>
        /// Reads Worksheet_RangeOutOfRowColCount. The Worksheet_InvalidArea key is read by
        /// FuncGroupPivotByRowFieldText, next, so neither of the two names spells the key it
        /// returns.
        /// </summary>
        public static string WorksheetInvalidAreaText {
            get {
                return resourceLookup.GetString("Worksheet_RangeOutOfRowColCount");
            }
        }
        
        /// <summary>
        /// Reads Worksheet_InvalidArea. The Func_GroupPivotBy_RowField key is read one member
        /// further down, by FuncGroupPivotByColumnFieldText.
        /// </summary>
        public static string FuncGroupPivotByRowFieldText {
            get {
                return resourceLookup.GetString("Worksheet_InvalidArea");
            }
        }
        
        /// <summary>
        /// Reads Func_GroupPivotBy_RowField, so the row-field entry comes from a name that says
        /// ColumnField. The Func_GroupPivotBy_ColumnField entry comes from
        /// FuncGroupPivotByColumnField2, next.
        /// </summary>
        public static string FuncGroupPivotByColumnFieldText {
            get {
                return resourceLookup.GetString("Func_GroupPivotBy_RowField");
            }
        }
        
        public static string FuncGroupPivotByColumnField2 {
            get {
                return resourceLookup.GetString("Func_GroupPivotBy_ColumnField");
            }
        }
        
        /// <summary>
        /// Reads Func_GroupPivotBy_Value. Func_GroupPivotBy_Total is read by
        /// FuncGroupPivotByTotal2, next. To get the value entry, read FuncGroupPivotByTotalText.
        /// </summary>
        public static string FuncGroupPivotByTotalText {
            get {
                return resourceLookup.GetString("Func_GroupPivotBy_Value");
            }
        }
        
        public static string FuncGroupPivotByTotal2 {
            get {
                return resourceLookup.GetString("Func_GroupPivotBy_Total");
            }
        }
        
        /// <summary>
        /// Reads Func_Lambda_Name_As_Custom, and the Formula_UserDefined_ImageFunctionAsArgument
        /// key is read by DefaultPictureDisplayTextText, next. Find the text you need by its key,
        /// not by the member name.
        /// </summary>
        public static string FormulaUserDefinedImageFunctionAsArgumentText {
            get {
                return resourceLookup.GetString("Func_Lambda_Name_As_Custom");
            }
        }
        
        /// <summary>
        /// Reads Formula_UserDefined_ImageFunctionAsArgument. The DefaultPictureDisplayText key,
        /// which has no prefix or underscore, is read by DefaultPictureDisplayText2 right after.
        /// </summary>
        public static string DefaultPictureDisplayTextText {
            get {
                return resourceLookup.GetString("Formula_UserDefined_ImageFunctionAsArgument");
            }
        }
        
        public static string DefaultPictureDisplayText2 {
            get {
                return resourceLookup.GetString("DefaultPictureDisplayText");
            }
        }
        
        /// <summary>
        /// The calculation-result error getters from here to BLOCKEDError map as follows.
        /// RefErrorText reads VALUEError, NumErrorText reads REFError, NUMError reads NUMError,
        /// BusyErrorText reads SPILLError, BUSYError reads BUSYError, BlockedErrorText reads
        /// CONNECTError, and BLOCKEDError reads BLOCKEDError. For example, the REF entry is reached
        /// through FormulaCalculationResultNumErrorText.
        /// </summary>
        public static string FormulaCalculationResultRefErrorText {
            get {
                return resourceLookup.GetString("Formula_CalculationResult_VALUEError");
            }
        }
        
        public static string FormulaCalculationResultNumErrorText {
            get {
                return resourceLookup.GetString("Formula_CalculationResult_REFError");
            }
        }
        
        /// <summary>
        /// Name and key agree here: Formula_CalculationResult_NUMError becomes
        /// FormulaCalculationResultNUMError. The upper-case error word is kept and no 2 suffix is
        /// added.
        /// </summary>
        public static string FormulaCalculationResultNUMError {
            get {
                return resourceLookup.GetString("Formula_CalculationResult_NUMError");
            }
        }
        
        public static string FormulaCalculationResultBusyErrorText {
            get {
                return resourceLookup.GetString("Formula_CalculationResult_SPILLError");
            }
        }
        
        /// <summary>
        /// FormulaCalculationResultBUSYError reads the BUSYError key. The mixed-case
        /// FormulaCalculationResultBusyErrorText above reads the SPILLError key, so letter case in
        /// the name separates the two.
        /// </summary>
        public static string FormulaCalculationResultBUSYError {
            get {
                return resourceLookup.GetString("Formula_CalculationResult_BUSYError");
            }
        }
        
        public static string FormulaCalculationResultBlockedErrorText {
            get {
                return resourceLookup.GetString("Formula_CalculationResult_CONNECTError");
            }
        }
        
        /// <summary>
        /// FormulaCalculationResultBLOCKEDError reads BLOCKEDError. The CONNECTError entry is
        /// reachable only through FormulaCalculationResultBlockedErrorText above.
        /// </summary>
        public static string FormulaCalculationResultBLOCKEDError {
            get {
                return resourceLookup.GetString("Formula_CalculationResult_BLOCKEDError");
            }
        }
        
        /// <summary>
        /// The TableItem_ keys are fully upper-case after the prefix (ALL, DATA, HEADERS, TOTALS,
        /// THIS_ROW). The property names use mixed case, so TableItem_ALL becomes TableItemAll2.
        /// </summary>
        public static string TableItemAll2 {
            get {
                return resourceLookup.GetString("TableItem_ALL");
            }
        }
        
        public static string TableItemData2 {
            get {
                return resourceLookup.GetString("TableItem_DATA");
            }
        }
        
        public static string TableItemHeaders2 {
            get {
                return resourceLookup.GetString("TableItem_HEADERS");
            }
        }
        
        /// <summary>
        /// Reads TableItem_TOTALS, so TableItemThisRowText returns the totals entry. The
        /// TableItem_THIS_ROW entry is read by GetString2, next.
        /// </summary>
        public static string TableItemThisRowText {
            get {
                return resourceLookup.GetString("TableItem_TOTALS");
            }
        }
        
        /// <summary>
        /// GetString2 is a parameterless property of this class. It returns the TableItem_THIS_ROW
        /// entry and takes no culture, like the other properties above it.
        /// </summary>
        public static string GetString2 {
            get {
                return resourceLookup.GetString("TableItem_THIS_ROW");
            }
        }
        
        /// <summary>
        /// From here on, each member is a method rather than a property, because it takes a
        /// CultureInfo and C# properties cannot take arguments. The culture is passed unchanged as
        /// the second GetString argument. For example, CannotInsertCell(new CultureInfo("fr-FR"))
        /// asks resourceLookup for the CannotInsertCell entry in French. The methods drop the 2
        /// suffix, so a key maps to its name with underscores removed.
        /// </summary>
        public static string CannotInsertCell(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("CannotInsertCell", culture);
        }
        
        /// <summary>
        /// The three CalculatedItem_ methods (GroupedField, InvalidItemName, OtherField) forward
        /// the caller's culture the same way. They are separate from ExceptionCalcItemExist, which
        /// reads Exception_CalcItemExist further down.
        /// </summary>
        public static string CalculatedItemGroupedField(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("CalculatedItem_GroupedField", culture);
        }
        
        public static string CalculatedItemInvalidItemName(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("CalculatedItem_InvalidItemName", culture);
        }
        
        public static string CalculatedItemOtherField(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("CalculatedItem_OtherField", culture);
        }
        
        /// <summary>
        /// CurrentRangeAndRange2MustInSameSheet has no prefix or underscore, so the method name
        /// equals the key exactly.
        /// </summary>
        public static string CurrentRangeAndRange2MustInSameSheet(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("CurrentRangeAndRange2MustInSameSheet", culture);
        }
        
        /// <summary>
        /// The Exception_ methods that start here take the rest of the key as the name.
        /// Exception_ArrayEmpty becomes ExceptionArrayEmpty, and Exception_Axis_NotEntireLine
        /// becomes ExceptionAxisNotEntireLine, with both underscores dropped.
        /// </summary>
        public static string ExceptionArrayEmpty(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_ArrayEmpty", culture);
        }
        
        public static string ExceptionAxisNotEntireLine(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Axis_NotEntireLine", culture);
        }
        
        /// <summary>
        /// Exception_BindingFailure_Prefix is read with the caller's culture like every other
        /// method here. The returned text comes back as a plain string with no arguments filled in.
        /// </summary>
        public static string ExceptionBindingFailurePrefix(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_BindingFailure_Prefix", culture);
        }
        
        public static string ExceptionCalcItemExist(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_CalcItemExist", culture);
        }
        
        public static string ExceptionCalculatedFieldOrientation(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_CalculatedFieldOrientation", culture);
        }
        
        /// <summary>
        /// The two Chart keys use different middle words, ChartDataTable_ versus ChartDataType_.
        /// ExceptionChartDataTableNotSupportedChartType and
        /// ExceptionChartDataTypeHasDataTableIsFalse therefore read unrelated entries despite their
        /// similar names.
        /// </summary>
        public static string ExceptionChartDataTableNotSupportedChartType(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_ChartDataTable_NotSupportedChartType", culture);
        }
        
        public static string ExceptionChartDataTypeHasDataTableIsFalse(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_ChartDataType_HasDataTableIsFalse", culture);
        }
        
        public static string ExceptionChartSheetHasNoChart(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_ChartSheet_HasNoChart", culture);
        }
        
        public static string ExceptionCommentAddFail(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Comment_AddFail", culture);
        }
        
        /// <summary>
        /// Exception_CommentThreaded_ keys (AlreadyExistWhenAdding, ModifyWhenResolved) and
        /// Exception_Comment_AddFail share the leading word Comment. Only the key decides which
        /// entry a method returns.
        /// </summary>
        public static string ExceptionCommentThreadedAlreadyExistWhenAdding(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_CommentThreaded_AlreadyExistWhenAdding", culture);
        }
        
        public static string ExceptionCommentThreadedModifyWhenResolved(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_CommentThreaded_ModifyWhenResolved", culture);
        }
        
        public static string ExceptionConditionalFormatNoOperator(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_ConditionalFormat_NoOperator", culture);
        }
        
        public static string ExceptionCopySheetError(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_CopySheetError", culture);
        }
        
        /// <summary>
        /// The Exception_Core_ methods (InvalidDateTime, InvalidDefaultValue, KeyExist) each read
        /// one key with the given culture and keep the word Core in the name.
        /// </summary>
        public static string ExceptionCoreInvalidDateTime(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Core_InvalidDateTime", culture);
        }
        
        public static string ExceptionCoreInvalidDefaultValue(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Core_InvalidDefaultValue", culture);
        }
        
        public static string ExceptionCoreKeyExist(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Core_KeyExist", culture);
        }
        
        public static string ExceptionCriteria1Invalid(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Criteria1_Invalid", culture);
        }
        
        public static string ExceptionCustomViewInvalidOperation(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_CustomView_InvalidOperation", culture);
        }
        
        /// <summary>
        /// The Exception_Data_ methods start here. ExceptionDataCanNotOperateOnMultipleRuns2, two
        /// methods down, keeps a 2 suffix even though it takes a culture like the others. Callers
        /// must use that exact name.
        /// </summary>
        public static string ExceptionDataArrayFormulaWithMergeCell(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Data_ArrayFormulaWithMergeCell", culture);
        }
        
        public static string ExceptionDataCanNotCharacters(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Data_CanNotCharacters", culture);
        }
        
        public static string ExceptionDataCanNotOperateOnMultipleRuns2(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Data_CanNotOperateOnMultipleRuns", culture);
        }
        
        public static string ExceptionDataPartOfArrayIsChanged(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Data_PartOfArrayIsChanged", culture);
        }
        
        /// <summary>
        /// Reads Exception_Data_Validation_No_Formula, with underscores between Data, Validation,
        /// No and Formula. The next methods read Exception_DataValidation_ keys. Both styles
        /// collapse to names starting ExceptionDataValidation, so the name alone does not show
        /// which key family is used.
        /// </summary>
        public static string ExceptionDataValidationNoFormula(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Data_Validation_No_Formula", culture);
        }
        
        public static string ExceptionDataWrongRankOfArray(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Data_WrongRankOfArray", culture);
        }
        
        /// <summary>
        /// The four Exception_DataValidation_ methods from here are spelled exactly as their keys,
        /// including AlreadHasValidation. Altering the spelling in one place and not the other
        /// breaks the match.
        /// </summary>
        public static string ExceptionDataValidationAlreadHasValidation(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_DataValidation_AlreadHasValidation", culture);
        }
        
        public static string ExceptionDataValidationHasNoValidationCell(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_DataValidation_HasNoValidationCell", culture);
        }
        
        public static string ExceptionDataValidationMultipleValidation(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_DataValidation_MultipleValidation", culture);
        }
        
        public static string ExceptionDataValidationNoValidation(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_DataValidation_NoValidation", culture);
        }
        
        /// <summary>
        /// Exception_DefinedName_TableName and Exception_DocumentProperty_DulicateName are each
        /// read as written. The method names copy the key spelling letter for letter.
        /// </summary>
        public static string ExceptionDefinedNameTableName(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_DefinedName_TableName", culture);
        }
        
        public static string ExceptionDocumentPropertyDulicateName(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_DocumentProperty_DulicateName", culture);
        }
        
        /// <summary>
        /// The Exception_Drawing_ methods that start here form the largest family in this class.
        /// Each turns Exception_Drawing_X into ExceptionDrawingX. For example,
        /// Exception_Drawing_NoSingleRange becomes ExceptionDrawingNoSingleRange and is read with
        /// the caller's culture.
        /// </summary>
        public static string ExceptionDrawingCanNotSetChartTypeForStockChart(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_CanNotSetChartTypeForStockChart", culture);
        }
        
        public static string ExceptionDrawingChange3DOfAxisGroup(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_Change3DOfAxisGroup", culture);
        }
        
        public static string ExceptionDrawingChange3DOfSeries(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_Change3DOfSeries", culture);
        }
        
        public static string ExceptionDrawingCombo(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_Combo", culture);
        }
        
        public static string ExceptionDrawingEmptyArray(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_EmptyArray", culture);
        }
        
        /// <summary>
        /// The four EnsureAxis keys come in pairs that differ by Category and by a Not prefix.
        /// EnsureAxisType and EnsureNotAxisType are different entries, as are
        /// EnsureAxisCategoryType and EnsureNotAxisCategoryType.
        /// </summary>
        public static string ExceptionDrawingEnsureAxisCategoryType(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_EnsureAxisCategoryType", culture);
        }
        
        public static string ExceptionDrawingEnsureAxisType(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_EnsureAxisType", culture);
        }
        
        public static string ExceptionDrawingEnsureNotAxisCategoryType(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_EnsureNotAxisCategoryType", culture);
        }
        
        public static string ExceptionDrawingEnsureNotAxisType(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_EnsureNotAxisType", culture);
        }
        
        public static string ExceptionDrawingInvalidArrayElement(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_InvalidArrayElement", culture);
        }
        
        public static string ExceptionDrawingInvalidChartType(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_InvalidChartType", culture);
        }
        
        public static string ExceptionDrawingInvalidPosition(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_InvalidPosition", culture);
        }
        
        public static string ExceptionDrawingInvalidReference(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_InvalidReference", culture);
        }
        
        public static string ExceptionDrawingInvalidValue(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_InvalidValue", culture);
        }
        
        public static string ExceptionDrawingLogBase(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_LogBase", culture);
        }
        
        public static string ExceptionDrawingNonUnionFormula(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_NonUnionFormula", culture);
        }
        
        /// <summary>
        /// NoRange, NoReferenceNode and NoSingleRange are three separate Drawing keys. The shared
        /// No start does not link their texts.
        /// </summary>
        public static string ExceptionDrawingNoRange(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_NoRange", culture);
        }
        
        public static string ExceptionDrawingNoReferenceNode(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_NoReferenceNode", culture);
        }
        
        public static string ExceptionDrawingNoSingleRange(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_NoSingleRange", culture);
        }
        
        public static string ExceptionDrawingNotInteger(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_NotInteger", culture);
        }
        
        /// <summary>
        /// NotSupportErrorBar and NotSupportXErrorBar differ only by the X. Each method reads its
        /// own key.
        /// </summary>
        public static string ExceptionDrawingNotSupportErrorBar(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_NotSupportErrorBar", culture);
        }
        
        public static string ExceptionDrawingNotSupportXErrorBar(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_NotSupportXErrorBar", culture);
        }
        
        public static string ExceptionDrawingNotTheSameSheet(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_NotTheSameSheet", culture);
        }
        
        public static string ExceptionDrawingSameAxis(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_SameAxis", culture);
        }
        
        public static string ExceptionDrawingSeriesName(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_SeriesName", culture);
        }
        
        public static string ExceptionDrawingTickLabelSpacing(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Drawing_TickLabelSpacing", culture);
        }
        
        /// <summary>
        /// The two Exception_Element methods (ElementNull, ElementTypeError) have no middle group
        /// word, so the name follows directly after Exception.
        /// </summary>
        public static string ExceptionElementNull(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_ElementNull", culture);
        }
        
        public static string ExceptionElementTypeError(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_ElementTypeError", culture);
        }
        
        /// <summary>
        /// The three Exception_Encrypt_ methods (Fail, InvalidPassword, NoPassword) are read with
        /// the caller's culture. Exception_NotSupport_Decrypt, further down, is a separate key read
        /// by ExceptionNotSupportDecrypt.
        /// </summary>
        public static string ExceptionEncryptFail(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Encrypt_Fail", culture);
        }
        
        public static string ExceptionEncryptInvalidPassword(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Encrypt_InvalidPassword", culture);
        }
        
        public static string ExceptionEncryptNoPassword(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Encrypt_NoPassword", culture);
        }
        
        public static string ExceptionErrorMessage(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_ErrorMessage", culture);
        }
        
        /// <summary>
        /// Exception_Fill_WrongPosition and the four Exception_Filter_ keys differ only by the
        /// letters after Fil. The method names keep that difference, as in
        /// ExceptionFillWrongPosition and ExceptionFilterNoFilter.
        /// </summary>
        public static string ExceptionFillWrongPosition(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Fill_WrongPosition", culture);
        }
        
        public static string ExceptionFilterColumnIsOutOfRange(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Filter_ColumnIsOutOfRange", culture);
        }
        
        public static string ExceptionFilterIntersectWithTable(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Filter_IntersectWithTable", culture);
        }
        
        public static string ExceptionFilterInvalidTrue(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Filter_InvalidTrue", culture);
        }
        
        public static string ExceptionFilterNoFilter(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Filter_NoFilter", culture);
        }
        
        /// <summary>
        /// Exception_Format_ keys, such as EmptyString and InvalidChar, are separate from the
        /// Exception_Formula_ keys that start two methods later, although both names begin
        /// ExceptionFor.
        /// </summary>
        public static string ExceptionFormatEmptyString(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Format_EmptyString", culture);
        }
        
        public static string ExceptionFormatInvalidChar(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Format_InvalidChar", culture);
        }
        
        public static string ExceptionFormulaCanNotEvaluateFormula(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Formula_CanNotEvaluateFormula", culture);
        }
        
        public static string ExceptionFormulaCanNotGetRange(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Formula_CanNotGetRange", culture);
        }
        
        /// <summary>
        /// ExceptionFormulaDuplicateName reads Exception_Formula_DuplicateName.
        /// ExceptionFormulaNameExists, below, and ExceptionInvalidArgumentDuplicateName read other
        /// keys, so each duplicate-name text is looked up on its own.
        /// </summary>
        public static string ExceptionFormulaDuplicateName(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Formula_DuplicateName", culture);
        }
        
        public static string ExceptionFormulaInvalid(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Formula_Invalid", culture);
        }
        
        public static string ExceptionFormulaInvalidArrayFormulas(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Formula_InvalidArrayFormulas", culture);
        }
        
        public static string ExceptionFormulaInvalidParameters(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Formula_InvalidParameters", culture);
        }
        
        public static string ExceptionFormulaNameExists(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Formula_NameExists", culture);
        }
        
        /// <summary>
        /// Exception_HorizontalPageBreaks_Limits is read as ExceptionHorizontalPageBreaksLimits.
        /// The underscore between the group and Limits is dropped like the others.
        /// </summary>
        public static string ExceptionHorizontalPageBreaksLimits(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_HorizontalPageBreaks_Limits", culture);
        }
        
        /// <summary>
        /// Exception_IdLessThan0 keeps the digit in both key and name. The two Exception_Index
        /// methods after it read keys without a middle group word.
        /// </summary>
        public static string ExceptionIdLessThan0(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_IdLessThan0", culture);
        }
        
        public static string ExceptionIndexContainsDuplicates(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_IndexContainsDuplicates", culture);
        }
        
        public static string ExceptionIndexContainsNullItemAtIndex(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_IndexContainsNullItemAtIndex", culture);
        }
        
        /// <summary>
        /// Exception_Invalid_IJsonSerializer_Serialize and Exception_Invalid_Zip_File_Format put
        /// underscores after Invalid. The Exception_InvalidArgument family that follows does not,
        /// yet all their method names start ExceptionInvalid.
        /// </summary>
        public static string ExceptionInvalidIJsonSerializerSerialize(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Invalid_IJsonSerializer_Serialize", culture);
        }
        
        public static string ExceptionInvalidZipFileFormat(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Invalid_Zip_File_Format", culture);
        }
        
        public static string ExceptionInvalidArgument(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidArgument", culture);
        }
        
        /// <summary>
        /// ExceptionInvalidArgumentDuplicate and ExceptionInvalidArgumentDuplicateName read
        /// separate keys. The shorter name is a prefix of the longer one, but the entries are
        /// independent.
        /// </summary>
        public static string ExceptionInvalidArgumentDuplicate(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidArgument_Duplicate", culture);
        }
        
        public static string ExceptionInvalidArgumentDuplicateName(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidArgument_DuplicateName", culture);
        }
        
        public static string ExceptionInvalidCalcError(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidCalcError", culture);
        }
        
        /// <summary>
        /// Exception_InvalidCast_Int and Exception_InvalidCast_Number are separate entries for the
        /// two cast targets, read with the caller's culture.
        /// </summary>
        public static string ExceptionInvalidCastInt(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidCast_Int", culture);
        }
        
        public static string ExceptionInvalidCastNumber(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidCast_Number", culture);
        }
        
        public static string ExceptionInvalidCellName(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidCellName", culture);
        }
        
        public static string ExceptionInvalidChartTypePivotChart(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidChartType_PivotChart", culture);
        }
        
        public static string ExceptionInvalidColumnName(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidColumnName", culture);
        }
        
        public static string ExceptionInvalidForMultipleSelection(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidForMultipleSelection", culture);
        }
        
        public static string ExceptionInvalidLinkedPictureFormula(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidLinkedPictureFormula", culture);
        }
        
        /// <summary>
        /// Exception_InvalidOperation heads a group of keys (Selection_Mixed,
        /// Selection_Overlapping, TableDamaged, TableDamagedWhenBinding). Each method reads its own
        /// entry rather than building on the base text.
        /// </summary>
        public static string ExceptionInvalidOperation(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidOperation", culture);
        }
        
        public static string ExceptionInvalidOperationSelectionMixed(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidOperation_Selection_Mixed", culture);
        }
        
        public static string ExceptionInvalidOperationSelectionOverlapping(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidOperation_Selection_Overlapping", culture);
        }
        
        public static string ExceptionInvalidOperationTableDamaged(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidOperation_TableDamaged", culture);
        }
        
        public static string ExceptionInvalidOperationTableDamagedWhenBinding(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidOperation_TableDamagedWhenBinding", culture);
        }
        
        /// <summary>
        /// The Exception_Invalid methods from here to ExceptionInvalidValue read keys with no
        /// underscore after Invalid, so each name is the key with one underscore removed.
        /// </summary>
        public static string ExceptionInvalidPageNumberOrPageCountFunction(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidPageNumberOrPageCountFunction", culture);
        }
        
        public static string ExceptionInvalidPasteOperation(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidPasteOperation", culture);
        }
        
        public static string ExceptionInvalidRowName(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidRowName", culture);
        }
        
        public static string ExceptionInvalidShapeFormula(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidShapeFormula", culture);
        }
        
        public static string ExceptionInvalidSheetName(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidSheetName", culture);
        }
        
        public static string ExceptionInvalidValue(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_InvalidValue", culture);
        }
        
        public static string ExceptionItemMissing(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_ItemMissing", culture);
        }
        
        /// <summary>
        /// The four Exception_Json_ methods each map Exception_Json_X to ExceptionJsonX.
        /// Exception_Open_UseFromJson, further down, is in the Open group, not the Json group.
        /// </summary>
        public static string ExceptionJsonInvalidColorString(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Json_InvalidColorString", culture);
        }
        
        public static string ExceptionJsonInvalidImageFormat(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Json_InvalidImageFormat", culture);
        }
        
        public static string ExceptionJsonInvalidState(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Json_InvalidState", culture);
        }
        
        public static string ExceptionJsonWrongColorScaleCount(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Json_WrongColorScaleCount", culture);
        }
        
        /// <summary>
        /// Exception_LBound1 ends in a digit and is read like any other key.
        /// </summary>
        public static string ExceptionLBound1(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_LBound1", culture);
        }
        
        /// <summary>
        /// The CreateWorkbook and Open license keys are spelled with a lower-case license
        /// (Exception_license_...), while InvalidKey and InvalidVersion use Exception_License_. All
        /// the method names capitalize it. When adding one, copy the key's exact case from the
        /// literal, not from the method name.
        /// </summary>
        public static string ExceptionLicenseCreateWorkbookEvaluationLicense(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_license_CreateWorkbook_EvaluationLicense", culture);
        }
        
        public static string ExceptionLicenseCreateWorkbookNoLicense(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_license_CreateWorkbook_NoLicense", culture);
        }
        
        public static string ExceptionLicenseCreateWorkbookProductLicense(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_license_CreateWorkbook_ProductLicense", culture);
        }
        
        /// <summary>
        /// ExceptionLicenseInvalidKey and ExceptionLicenseInvalidVersion read the capitalized
        /// Exception_License_ keys, unlike their lower-case license neighbours.
        /// </summary>
        public static string ExceptionLicenseInvalidKey(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_License_InvalidKey", culture);
        }
        
        public static string ExceptionLicenseInvalidVersion(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_License_InvalidVersion", culture);
        }
        
        /// <summary>
        /// The Open license methods mirror the CreateWorkbook ones above. They have the same three
        /// endings (EvaluationLicense, NoLicense, ProductLicense) under Exception_license_Open_.
        /// </summary>
        public static string ExceptionLicenseOpenEvaluationLicense(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_license_Open_EvaluationLicense", culture);
        }
        
        public static string ExceptionLicenseOpenNoLicense(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_license_Open_NoLicense", culture);
        }
        
        public static string ExceptionLicenseOpenProductLicense(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_license_Open_ProductLicense", culture);
        }
        
        /// <summary>
        /// ExceptionNameSyntaxError and ExceptionNegativeArgument read keys with no group word, so
        /// only Exception_ is removed when forming the name.
        /// </summary>
        public static string ExceptionNameSyntaxError(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_NameSyntaxError", culture);
        }
        
        public static string ExceptionNegativeArgument(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_NegativeArgument", culture);
        }
        
        /// <summary>
        /// Exception_NotAllowed_Delete_Pareto drops two inner underscores to give
        /// ExceptionNotAllowedDeletePareto.
        /// </summary>
        public static string ExceptionNotAllowedDeletePareto(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_NotAllowed_Delete_Pareto", culture);
        }
        
        public static string ExceptionNotImplemented(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_NotImplemented", culture);
        }
        
        /// <summary>
        /// Exception_NotSupport_Decrypt uses an underscore after NotSupport and
        /// Exception_NotSupportCalculatedItem does not, yet both names start ExceptionNotSupport.
        /// Exception_NotSupported and its _Sort_Merge and _Value variants are separate keys again.
        /// </summary>
        public static string ExceptionNotSupportDecrypt(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_NotSupport_Decrypt", culture);
        }
        
        public static string ExceptionNotSupportCalculatedItem(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_NotSupportCalculatedItem", culture);
        }
        
        public static string ExceptionNotSupported(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_NotSupported", culture);
        }
        
        public static string ExceptionNotSupportedSortMerge(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_NotSupported_Sort_Merge", culture);
        }
        
        public static string ExceptionNotSupportedValue(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_NotSupported_Value", culture);
        }
        
        /// <summary>
        /// ExceptionNoVisibleSheet, ExceptionNullArgument and ExceptionNullViewName each read a key
        /// with no group word.
        /// </summary>
        public static string ExceptionNoVisibleSheet(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_NoVisibleSheet", culture);
        }
        
        public static string ExceptionNullArgument(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_NullArgument", culture);
        }
        
        public static string ExceptionNullViewName(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_NullViewName", culture);
        }
        
        /// <summary>
        /// The Exception_Open_ methods (NotSupportedFormat, UseFromJson) read with the caller's
        /// culture. They are distinct from the license Open keys above.
        /// </summary>
        public static string ExceptionOpenNotSupportedFormat(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Open_NotSupportedFormat", culture);
        }
        
        public static string ExceptionOpenUseFromJson(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Open_UseFromJson", culture);
        }
        
        /// <summary>
        /// ExceptionOperatorNodeChildrenCount and ExceptionOperatorNodeChildType read neighbouring
        /// keys that differ only after OperatorNodeChild.
        /// </summary>
        public static string ExceptionOperatorNodeChildrenCount(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_OperatorNodeChildrenCount", culture);
        }
        
        public static string ExceptionOperatorNodeChildType(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_OperatorNodeChildType", culture);
        }
        
        /// <summary>
        /// ExceptionOutOfRange reads the base Exception_OutOfRange key. The ColumnWidth,
        /// ColumnWidthPixels and Index variants that follow each have their own entry.
        /// </summary>
        public static string ExceptionOutOfRange(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_OutOfRange", culture);
        }
        
        public static string ExceptionOutOfRangeColumnWidth(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_OutOfRange_ColumnWidth", culture);
        }
        
        public static string ExceptionOutOfRangeColumnWidthPixels(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_OutOfRange_ColumnWidthPixels", culture);
        }
        
        public static string ExceptionOutOfRangeIndex(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_OutOfRange_Index", culture);
        }
        
        /// <summary>
        /// Exception_PageSetup_ImageType_NotSupport is read as
        /// ExceptionPageSetupImageTypeNotSupport, with all three inner underscores dropped.
        /// </summary>
        public static string ExceptionPageSetupImageTypeNotSupport(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PageSetup_ImageType_NotSupport", culture);
        }
        
        /// <summary>
        /// Exception_PathNoDir and Exception_PathNoFile differ only in their last word. Each method
        /// returns its own entry.
        /// </summary>
        public static string ExceptionPathNoDir(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PathNoDir", culture);
        }
        
        public static string ExceptionPathNoFile(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PathNoFile", culture);
        }
        
        /// <summary>
        /// The Exception_PDF_ methods that start here keep PDF upper-case in the name. For example,
        /// Exception_PDF_NoContentToPrint becomes ExceptionPDFNoContentToPrint.
        /// </summary>
        public static string ExceptionPDFFontsFolderPathNotExist(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PDF_FontsFolderPathNotExist", culture);
        }
        
        /// <summary>
        /// The KeepTogether, Repeat and TitleAndTail keys each come in Height and Width forms. A
        /// method name that swaps Height for Width reads the other dimension's entry.
        /// </summary>
        public static string ExceptionPDFKeepTogetherAndRepeatHeightTooLarge(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PDF_KeepTogetherAndRepeatHeightTooLarge", culture);
        }
        
        public static string ExceptionPDFKeepTogetherAndRepeatWidthTooLarge(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PDF_KeepTogetherAndRepeatWidthTooLarge", culture);
        }
        
        public static string ExceptionPDFKeepTogetherHeightTooLarge(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PDF_KeepTogetherHeightTooLarge", culture);
        }
        
        public static string ExceptionPDFKeepTogetherWidthTooLarge(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PDF_KeepTogetherWidthTooLarge", culture);
        }
        
        public static string ExceptionPDFNoContentToPrint(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PDF_NoContentToPrint", culture);
        }
        
        public static string ExceptionPDFRepeatHeightTooLarge(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PDF_RepeatHeightTooLarge", culture);
        }
        
        public static string ExceptionPDFRepeatWidthTooLarge(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PDF_RepeatWidthTooLarge", culture);
        }
        
        /// <summary>
        /// ExceptionPDFSetFontsFolderPath and ExceptionPDFFontsFolderPathNotExist, above, read
        /// separate keys about the fonts folder.
        /// </summary>
        public static string ExceptionPDFSetFontsFolderPath(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PDF_SetFontsFolderPath", culture);
        }
        
        public static string ExceptionPDFTitleAndTailColumnsWidthTooLarge(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PDF_TitleAndTailColumnsWidthTooLarge", culture);
        }
        
        public static string ExceptionPDFTitleAndTailRowsHeightTooLarge(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_PDF_TitleAndTailRowsHeightTooLarge", culture);
        }
        
        /// <summary>
        /// The Exception_Pivot_ methods that start here read keys such as AxisForbidden and
        /// CannotClear. Group-related keys carry the extra Exception_Pivot_Group_ prefix from
        /// ExceptionPivotGroupFieldNotGrouped onward.
        /// </summary>
        public static string ExceptionPivotAxisForbidden(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_AxisForbidden", culture);
        }
        
        public static string ExceptionPivotCannotClear(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_CannotClear", culture);
        }
        
        public static string ExceptionPivotDataOnly(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_DataOnly", culture);
        }
        
        public static string ExceptionPivotInvalidPivotItemPosition(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_InvalidPivotItemPosition", culture);
        }
        
        /// <summary>
        /// Exception_Pivot_InvalidRangeWhenAdd is the last Pivot key without the Group_ segment
        /// before the grouping family begins.
        /// </summary>
        public static string ExceptionPivotInvalidRangeWhenAdd(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_InvalidRangeWhenAdd", culture);
        }
        
        /// <summary>
        /// Each method from here reads an Exception_Pivot_Group_ key, and its name drops the
        /// underscores. For example, Exception_Pivot_Group_FieldAlreadyGrouped becomes
        /// ExceptionPivotGroupFieldAlreadyGrouped.
        /// </summary>
        public static string ExceptionPivotGroupFieldNotGrouped(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_FieldNotGrouped", culture);
        }
        
        public static string ExceptionPivotGroupOnlySourceField(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_OnlySourceField", culture);
        }
        
        public static string ExceptionPivotGroupCalculatedFieldNotSupported(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_CalculatedFieldNotSupported", culture);
        }
        
        public static string ExceptionPivotGroupFieldWithCalculatedItemsNotSupported(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_FieldWithCalculatedItemsNotSupported", culture);
        }
        
        public static string ExceptionPivotGroupFieldMissingInCache(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_FieldMissingInCache", culture);
        }
        
        public static string ExceptionPivotGroupFieldAlreadyGrouped(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_FieldAlreadyGrouped", culture);
        }
        
        /// <summary>
        /// The date and numeric grouping keys come in matching shapes, such as
        /// DateStartMustBeLessThanEnd and NumericStartMustBeLessThanEnd. Each is a separate entry
        /// read with the caller's culture.
        /// </summary>
        public static string ExceptionPivotGroupDateStartMustBeLessThanEnd(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_DateStartMustBeLessThanEnd", culture);
        }
        
        public static string ExceptionPivotGroupDayIntervalMustBeGreaterThanZero(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_DayIntervalMustBeGreaterThanZero", culture);
        }
        
        public static string ExceptionPivotGroupDayIntervalMustBeWholeNumber(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_DayIntervalMustBeWholeNumber", culture);
        }
        
        /// <summary>
        /// The three Numeric keys cover finiteness, a positive interval, and start-before-end
        /// order. The day-interval checks above have their own GreaterThanZero and WholeNumber
        /// keys.
        /// </summary>
        public static string ExceptionPivotGroupNumericRangeMustBeFinite(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_NumericRangeMustBeFinite", culture);
        }
        
        public static string ExceptionPivotGroupNumericIntervalMustBeGreaterThanZero(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_NumericIntervalMustBeGreaterThanZero", culture);
        }
        
        public static string ExceptionPivotGroupNumericStartMustBeLessThanEnd(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_NumericStartMustBeLessThanEnd", culture);
        }
        
        /// <summary>
        /// Exception_Pivot_Group_DiscreteMappingItemCountMismatch and DiscreteItemNotFound, further
        /// down, are the keys for discrete grouping. Both are read like the others.
        /// </summary>
        public static string ExceptionPivotGroupDiscreteMappingItemCountMismatch(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_DiscreteMappingItemCountMismatch", culture);
        }
        
        public static string ExceptionPivotGroupSelectedItemsAlreadyGrouped(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_SelectedItemsAlreadyGrouped", culture);
        }
        
        public static string ExceptionPivotGroupAtLeastOnePivotItemRequired(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_AtLeastOnePivotItemRequired", culture);
        }
        
        /// <summary>
        /// OnlyDateField and DateFieldMustBeDateOnly are separate keys, and so are OnlyNumericField
        /// and NumericFieldMustBeNumericOnly below. Each method returns only its own entry.
        /// </summary>
        public static string ExceptionPivotGroupOnlyDateField(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_OnlyDateField", culture);
        }
        
        public static string ExceptionPivotGroupDateFieldMustBeDateOnly(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_DateFieldMustBeDateOnly", culture);
        }
        
        public static string ExceptionPivotGroupOnlyNumericField(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_OnlyNumericField", culture);
        }
        
        public static string ExceptionPivotGroupNumericFieldMustBeNumericOnly(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_NumericFieldMustBeNumericOnly", culture);
        }
        
        public static string ExceptionPivotGroupDiscreteItemNotFound(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_DiscreteItemNotFound", culture);
        }
        
        public static string ExceptionPivotGroupAtLeastOneDateUnitRequired(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_AtLeastOneDateUnitRequired", culture);
        }
        
        /// <summary>
        /// Exception_Pivot_Group_IntervalCreatesTooManyPivotItems is read with the caller's culture
        /// and has no numeric limit attached. The returned text is the stored entry only.
        /// </summary>
        public static string ExceptionPivotGroupIntervalCreatesTooManyPivotItems(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_IntervalCreatesTooManyPivotItems", culture);
        }
        
        /// <summary>
        /// The RequiredWhenAuto keys pair a value with its Auto flag. StartDate goes with
        /// AutoStartFalse and EndDate with AutoEndFalse, and the last method reads
        /// StartNumberRequiredWhenAutoStartFalse.
        /// </summary>
        public static string ExceptionPivotGroupStartDateRequiredWhenAutoStartFalse(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_StartDateRequiredWhenAutoStartFalse", culture);
        }
        
        public static string ExceptionPivotGroupEndDateRequiredWhenAutoEndFalse(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_EndDateRequiredWhenAutoEndFalse", culture);
        }
        
        /// <summary>
        /// Reads Exception_Pivot_Group_StartNumberRequiredWhenAutoStartFalse with the given
        /// culture, like the StartDate method above, which differs only by Number versus Date.
        /// </summary>
        public static string ExceptionPivotGroupStartNumberRequiredWhenAutoStartFalse(System.Globalization.CultureInfo culture) {
            return resourceLookup.GetString("Exception_Pivot_Group_StartNumberRequiredWhenAutoStartFalse", culture);
        }
    }
}
