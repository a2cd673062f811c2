namespace GrapeCity.Documents.Excel.Resources {
    internal static partial class LocalizedMessages {
        
        private static ResourceStore resourceLookup;
        
        public static string PrimaryText {
            get {
                return LocalizedMessages.resourceLookup.GetString("CannotInsertCell");
            }
        }

        public static string SecondaryText {
            get {
                return LocalizedMessages.resourceLookup.GetString("CalculatedItem_GroupedField");
            }
        }
        
        public static string CalculatedItemInvalidItemName2 {
            get {
                return LocalizedMessages.resourceLookup.GetString("CalculatedItem_InvalidItemName");
            }
        }
        
        public static string CalculatedItemOtherField2 {
            get {
                return LocalizedMessages.resourceLookup.GetString("CalculatedItem_OtherField");
            }
        }
        
        public static string CurrentRangeAndRange2MustInSameSheet2 {
            get {
                return LocalizedMessages.resourceLookup.GetString("CurrentRangeAndRange2MustInSameSheet");
            }
        }

        public static string ExceptionArrayEmpty {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ArrayEmpty");
            }
        }
        
        public static string ExceptionAxisNotEntireLine {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Axis_NotEntireLine");
            }
        }
        
        public static string ExceptionBindingFailurePrefix {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_BindingFailure_Prefix");
            }
        }
        
        public static string ExceptionCalcItemExist {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_CalcItemExist");
            }
        }
        
        public static string ExceptionCalculatedFieldOrientation {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_CalculatedFieldOrientation");
            }
        }
        
        public static string ExceptionChartDataTableNotSupportedChartType {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ChartDataTable_NotSupportedChartType");
            }
        }
        
        public static string ExceptionChartDataTypeHasDataTableIsFalse {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ChartDataType_HasDataTableIsFalse");
            }
        }
        
        public static string ExceptionChartSheetHasNoChart {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ChartSheet_HasNoChart");
            }
        }
        
        public static string ExceptionCommentAddFail {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Comment_AddFail");
            }
        }
        
        public static string ExceptionCommentThreadedAlreadyExistWhenAdding {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_CommentThreaded_AlreadyExistWhenAdding");
            }
        }
        
        public static string ExceptionCommentThreadedModifyWhenResolved {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_CommentThreaded_ModifyWhenResolved");
            }
        }
        
        public static string ExceptionConditionalFormatNoOperator {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ConditionalFormat_NoOperator");
            }
        }
        
        public static string ExceptionCopySheetError {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_CopySheetError");
            }
        }
        
        public static string ExceptionCoreInvalidDateTime {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Core_InvalidDateTime");
            }
        }
        
        public static string ExceptionCoreInvalidDefaultValue {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Core_InvalidDefaultValue");
            }
        }
        
        public static string ExceptionCoreKeyExist {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Core_KeyExist");
            }
        }
        
        public static string ExceptionCriteria1Invalid {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Criteria1_Invalid");
            }
        }
        
        public static string ExceptionCustomViewInvalidOperation {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_CustomView_InvalidOperation");
            }
        }
        
        public static string ExceptionDataArrayFormulaWithMergeCell {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Data_ArrayFormulaWithMergeCell");
            }
        }

        public static string ExceptionDataCanNotCharacters {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Data_CanNotCharacters");
            }
        }

        public static string ExceptionDataCanNotOperateOnMultipleRuns {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Data_CanNotOperateOnMultipleRuns");
            }
        }
        
        public static string ExceptionDataPartOfArrayIsChanged {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Data_PartOfArrayIsChanged");
            }
        }
        
        public static string ExceptionDataValidationNoFormula {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Data_Validation_No_Formula");
            }
        }
        
        public static string ExceptionDataWrongRankOfArray {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Data_WrongRankOfArray");
            }
        }
        
        public static string ExceptionDataValidationAlreadHasValidation {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_DataValidation_AlreadHasValidation");
            }
        }
        
        public static string ExceptionDataValidationHasNoValidationCell {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_DataValidation_HasNoValidationCell");
            }
        }
        
        public static string ExceptionDataValidationMultipleValidation {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_DataValidation_MultipleValidation");
            }
        }
        
        public static string ExceptionDataValidationNoValidation {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_DataValidation_NoValidation");
            }
        }
        
        public static string ExceptionDefinedNameTableName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_DefinedName_TableName");
            }
        }
        
        public static string ExceptionDocumentPropertyDulicateName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_DocumentProperty_DulicateName");
            }
        }
        
        public static string ExceptionDrawingCanNotSetChartTypeForStockChart {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_CanNotSetChartTypeForStockChart");
            }
        }
        
        public static string ExceptionDrawingChange3DOfAxisGroup {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_Change3DOfAxisGroup");
            }
        }
        
        public static string ExceptionDrawingChange3DOfSeries {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_Change3DOfSeries");
            }
        }
        
        public static string ExceptionDrawingCombo {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_Combo");
            }
        }
        
        public static string ExceptionDrawingEmptyArray {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_EmptyArray");
            }
        }
        
        public static string ExceptionDrawingEnsureAxisCategoryType {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_EnsureAxisCategoryType");
            }
        }
        
        public static string ExceptionDrawingEnsureAxisType {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_EnsureAxisType");
            }
        }
        
        public static string ExceptionDrawingEnsureNotAxisCategoryType {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_EnsureNotAxisCategoryType");
            }
        }
        
        public static string ExceptionDrawingEnsureNotAxisType {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_EnsureNotAxisType");
            }
        }
        
        public static string ExceptionDrawingInvalidArrayElement {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_InvalidArrayElement");
            }
        }
        
        public static string ExceptionDrawingInvalidChartType {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_InvalidChartType");
            }
        }
        
        public static string ExceptionDrawingInvalidPosition {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_InvalidPosition");
            }
        }
        
        public static string ExceptionDrawingInvalidReference {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_InvalidReference");
            }
        }
        
        public static string ExceptionDrawingInvalidValue {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_InvalidValue");
            }
        }
        
        public static string ExceptionDrawingLogBase {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_LogBase");
            }
        }
        
        public static string ExceptionDrawingNonUnionFormula {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_NonUnionFormula");
            }
        }
        
        public static string ExceptionDrawingNoRange {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_NoRange");
            }
        }
        
        public static string ExceptionDrawingNoReferenceNode {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_NoReferenceNode");
            }
        }
        
        public static string ExceptionDrawingNoSingleRange {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_NoSingleRange");
            }
        }
        
        public static string ExceptionDrawingNotInteger {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_NotInteger");
            }
        }
        
        public static string ExceptionDrawingNotSupportErrorBar {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_NotSupportErrorBar");
            }
        }
        
        public static string ExceptionDrawingNotSupportXErrorBar {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_NotSupportXErrorBar");
            }
        }
        
        public static string ExceptionDrawingNotTheSameSheet {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_NotTheSameSheet");
            }
        }
        
        public static string ExceptionDrawingSameAxis {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_SameAxis");
            }
        }
        
        public static string ExceptionDrawingSeriesName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_SeriesName");
            }
        }
        
        public static string ExceptionDrawingTickLabelSpacing {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Drawing_TickLabelSpacing");
            }
        }
        
        public static string ExceptionElementNull {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ElementNull");
            }
        }
        
        public static string ExceptionElementTypeError {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ElementTypeError");
            }
        }
        
        public static string ExceptionEncryptFail {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Encrypt_Fail");
            }
        }
        
        public static string ExceptionEncryptInvalidPassword {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Encrypt_InvalidPassword");
            }
        }
        
        public static string ExceptionEncryptNoPassword {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Encrypt_NoPassword");
            }
        }
        
        public static string ExceptionErrorMessage {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ErrorMessage");
            }
        }
        
        public static string ExceptionFillWrongPosition {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Fill_WrongPosition");
            }
        }
        
        public static string ExceptionFilterColumnIsOutOfRange {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Filter_ColumnIsOutOfRange");
            }
        }
        
        public static string ExceptionFilterIntersectWithTable {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Filter_IntersectWithTable");
            }
        }
        
        public static string ExceptionFilterInvalidTrue {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Filter_InvalidTrue");
            }
        }
        
        public static string ExceptionFilterNoFilter {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Filter_NoFilter");
            }
        }
        
        public static string ExceptionFormatEmptyString {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Format_EmptyString");
            }
        }
        
        public static string ExceptionFormatInvalidChar {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Format_InvalidChar");
            }
        }
        
        public static string ExceptionFormulaCanNotEvaluateFormula {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Formula_CanNotEvaluateFormula");
            }
        }
        
        public static string ExceptionFormulaCanNotGetRange {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Formula_CanNotGetRange");
            }
        }
        
        public static string ExceptionFormulaDuplicateName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Formula_DuplicateName");
            }
        }
        
        public static string ExceptionFormulaInvalid {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Formula_Invalid");
            }
        }
        
        public static string ExceptionFormulaInvalidArrayFormulas {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Formula_InvalidArrayFormulas");
            }
        }
        
        public static string ExceptionFormulaInvalidParameters {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Formula_InvalidParameters");
            }
        }
        
        public static string ExceptionFormulaNameExists {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Formula_NameExists");
            }
        }
        
        public static string ExceptionHorizontalPageBreaksLimits {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_HorizontalPageBreaks_Limits");
            }
        }
        
        public static string ExceptionIdLessThan0 {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_IdLessThan0");
            }
        }
        
        public static string ExceptionIndexContainsDuplicates {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_IndexContainsDuplicates");
            }
        }
        
        public static string ExceptionIndexContainsNullItemAtIndex {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_IndexContainsNullItemAtIndex");
            }
        }
        
        public static string ExceptionInvalidIJsonSerializerSerialize {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Invalid_IJsonSerializer_Serialize");
            }
        }
        
        public static string ExceptionInvalidZipFileFormat {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Invalid_Zip_File_Format");
            }
        }
        
        public static string ExceptionInvalidArgument {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidArgument");
            }
        }
        
        public static string ExceptionInvalidArgumentDuplicate {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidArgument_Duplicate");
            }
        }
        
        public static string ExceptionInvalidArgumentDuplicateName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidArgument_DuplicateName");
            }
        }
        
        public static string ExceptionInvalidCalcError {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidCalcError");
            }
        }
        
        public static string ExceptionInvalidCastInt {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidCast_Int");
            }
        }
        
        public static string ExceptionInvalidCastNumber {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidCast_Number");
            }
        }
        
        public static string ExceptionInvalidCellName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidCellName");
            }
        }
        
        public static string ExceptionInvalidChartTypePivotChart {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidChartType_PivotChart");
            }
        }
        
        public static string ExceptionInvalidColumnName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidColumnName");
            }
        }
        
        public static string ExceptionInvalidForMultipleSelection {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidForMultipleSelection");
            }
        }
        
        public static string ExceptionInvalidLinkedPictureFormula {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidLinkedPictureFormula");
            }
        }
        
        public static string ExceptionInvalidOperation {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidOperation");
            }
        }
        
        public static string ExceptionInvalidOperationSelectionMixed {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidOperation_Selection_Mixed");
            }
        }
        
        public static string ExceptionInvalidOperationSelectionOverlapping {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidOperation_Selection_Overlapping");
            }
        }
        
        public static string ExceptionInvalidOperationTableDamaged {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidOperation_TableDamaged");
            }
        }
        
        public static string ExceptionInvalidOperationTableDamagedWhenBinding {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidOperation_TableDamagedWhenBinding");
            }
        }
        
        public static string ExceptionInvalidPageNumberOrPageCountFunction {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidPageNumberOrPageCountFunction");
            }
        }
        
        public static string ExceptionInvalidPasteOperation {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidPasteOperation");
            }
        }
        
        public static string ExceptionInvalidRowName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidRowName");
            }
        }
        
        public static string ExceptionInvalidShapeFormula {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidShapeFormula");
            }
        }
        
        public static string ExceptionInvalidSheetName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidSheetName");
            }
        }
        
        public static string ExceptionInvalidValue {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_InvalidValue");
            }
        }
        
        public static string ExceptionItemMissing {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ItemMissing");
            }
        }
        
        public static string ExceptionJsonInvalidColorString {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Json_InvalidColorString");
            }
        }
        
        public static string ExceptionJsonInvalidImageFormat {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Json_InvalidImageFormat");
            }
        }
        
        public static string ExceptionJsonInvalidState {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Json_InvalidState");
            }
        }
        
        public static string ExceptionJsonWrongColorScaleCount {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Json_WrongColorScaleCount");
            }
        }
        
        public static string ExceptionLBound1 {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_LBound1");
            }
        }
        
        public static string ExceptionLicenseCreateWorkbookEvaluationLicense {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_license_CreateWorkbook_EvaluationLicense");
            }
        }
        
        public static string ExceptionLicenseCreateWorkbookNoLicense {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_license_CreateWorkbook_NoLicense");
            }
        }
        
        public static string ExceptionLicenseCreateWorkbookProductLicense {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_license_CreateWorkbook_ProductLicense");
            }
        }
        
        public static string ExceptionLicenseInvalidKey {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_License_InvalidKey");
            }
        }
        
        public static string ExceptionLicenseInvalidVersion {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_License_InvalidVersion");
            }
        }
        
        public static string ExceptionLicenseOpenEvaluationLicense {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_license_Open_EvaluationLicense");
            }
        }
        
        public static string ExceptionLicenseOpenNoLicense {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_license_Open_NoLicense");
            }
        }
        
        public static string ExceptionLicenseOpenProductLicense {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_license_Open_ProductLicense");
            }
        }
        
        public static string ExceptionNameSyntaxError {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_NameSyntaxError");
            }
        }
        
        public static string ExceptionNegativeArgument {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_NegativeArgument");
            }
        }
        
        public static string ExceptionNotAllowedDeletePareto {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_NotAllowed_Delete_Pareto");
            }
        }
        
        public static string ExceptionNotImplemented {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_NotImplemented");
            }
        }
        
        public static string ExceptionNotSupportDecrypt {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_NotSupport_Decrypt");
            }
        }
        
        public static string ExceptionNotSupportCalculatedItem {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_NotSupportCalculatedItem");
            }
        }
        
        public static string ExceptionNotSupported {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_NotSupported");
            }
        }
        
        public static string ExceptionNotSupportedSortMerge {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_NotSupported_Sort_Merge");
            }
        }
        
        public static string ExceptionNotSupportedValue {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_NotSupported_Value");
            }
        }

        public static string ExceptionNoVisibleSheet {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_NoVisibleSheet");
            }
        }

        public static string ExceptionNullArgument {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_NullArgument");
            }
        }
        
        public static string ExceptionNullViewName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_NullViewName");
            }
        }
        
        public static string ExceptionOpenNotSupportedFormat {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Open_NotSupportedFormat");
            }
        }
        
        public static string ExceptionOpenUseFromJson {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Open_UseFromJson");
            }
        }
        
        public static string ExceptionOperatorNodeChildrenCount {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_OperatorNodeChildrenCount");
            }
        }
        
        public static string ExceptionOperatorNodeChildType {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_OperatorNodeChildType");
            }
        }
        
        public static string ExceptionOutOfRange {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_OutOfRange");
            }
        }
        
        public static string ExceptionOutOfRangeColumnWidth {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_OutOfRange_ColumnWidth");
            }
        }
        
        public static string ExceptionOutOfRangeColumnWidthPixels {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_OutOfRange_ColumnWidthPixels");
            }
        }
        
        public static string ExceptionOutOfRangeIndex {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_OutOfRange_Index");
            }
        }
        
        public static string ExceptionPageSetupImageTypeNotSupport {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PageSetup_ImageType_NotSupport");
            }
        }
        
        public static string ExceptionPathNoDir {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PathNoDir");
            }
        }
        
        public static string ExceptionPathNoFile {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PathNoFile");
            }
        }
        
        public static string ExceptionPDFFontsFolderPathNotExist {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PDF_FontsFolderPathNotExist");
            }
        }
        
        public static string ExceptionPDFKeepTogetherAndRepeatHeightTooLarge {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PDF_KeepTogetherAndRepeatHeightTooLarge");
            }
        }
        
        public static string ExceptionPDFKeepTogetherAndRepeatWidthTooLarge {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PDF_KeepTogetherAndRepeatWidthTooLarge");
            }
        }
        
        public static string ExceptionPDFKeepTogetherHeightTooLarge {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PDF_KeepTogetherHeightTooLarge");
            }
        }
        
        public static string ExceptionPDFKeepTogetherWidthTooLarge {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PDF_KeepTogetherWidthTooLarge");
            }
        }
        
        public static string ExceptionPDFNoContentToPrint {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PDF_NoContentToPrint");
            }
        }
        
        public static string ExceptionPDFRepeatHeightTooLarge {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PDF_RepeatHeightTooLarge");
            }
        }
        
        public static string ExceptionPDFRepeatWidthTooLarge {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PDF_RepeatWidthTooLarge");
            }
        }
        
        public static string ExceptionPDFSetFontsFolderPath {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PDF_SetFontsFolderPath");
            }
        }
        
        public static string ExceptionPDFTitleAndTailColumnsWidthTooLarge {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PDF_TitleAndTailColumnsWidthTooLarge");
            }
        }
        
        public static string ExceptionPDFTitleAndTailRowsHeightTooLarge {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_PDF_TitleAndTailRowsHeightTooLarge");
            }
        }
        
        public static string ExceptionPivotAxisForbidden {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Pivot_AxisForbidden");
            }
        }
        
        public static string ExceptionPivotCannotClear {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Pivot_CannotClear");
            }
        }
        
        public static string ExceptionPivotDataOnly {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Pivot_DataOnly");
            }
        }
        
        public static string ExceptionPivotInvalidPivotItemPosition {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Pivot_InvalidPivotItemPosition");
            }
        }
        
        public static string ExceptionPivotInvalidRangeWhenAdd {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Pivot_InvalidRangeWhenAdd");
            }
        }
        
        public static string ExceptionPivotSourceSheetNotFound {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Pivot_SourceSheet_NotFound");
            }
        }
        
        public static string ExceptionPivotInvalidSource {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Pivot_InvalidSource");
            }
        }
        
        public static string ExceptionPivotNonDataOnly {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Pivot_NonDataOnly");
            }
        }
        
        public static string ExceptionPivotNullFieldName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Pivot_NullFieldName");
            }
        }
        
        public static string ExceptionPivotPageOnly {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Pivot_PageOnly");
            }
        }
        
        public static string ExceptionPivotRefreshIsDisabled {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Pivot_RefreshIsDisabled");
            }
        }
        
        public static string ExceptionPivotStyleNotAvailable {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Pivot_StyleNotAvailable");
            }
        }
        
        public static string ExceptionPivotSubtotalLocationInvalidArg {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Pivot_SubtotalLocationInvalidArg");
            }
        }
        
        public static string ExceptionPrinterInvalidValue {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Printer_InvalidValue");
            }
        }
        
        public static string ExceptionRangeEmpty {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Range_Empty");
            }
        }
        
        public static string ExceptionRangeInvalid {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Range_Invalid");
            }
        }
        
        public static string ExceptionRangeMultiSelection {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Range_MultiSelection");
            }
        }
        
        public static string ExceptionRangeNumberFormatInvalid {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Range_NumberFormatInvalid");
            }
        }
        
        public static string ExceptionRangeSingleRowOrColumn {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Range_SingleRowOrColumn");
            }
        }
        
        public static string ExceptionRangeJsonMultiRects {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_RangeJson_Multi_Rects");
            }
        }
        
        public static string ExceptionReferenceHasError {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ReferenceHasError");
            }
        }
        
        public static string ExceptionReferenceNoColumn {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ReferenceNoColumn");
            }
        }
        
        public static string ExceptionReferenceNoRow {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ReferenceNoRow");
            }
        }
        
        public static string ExceptionResizeTableNotAlign {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ResizeTable_NotAlign");
            }
        }
        
        public static string ExceptionResizeTableNotIntersect {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ResizeTable_NotIntersect");
            }
        }
        
        public static string ExceptionSelectedItemNotFound {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_SelectedItem_NotFound");
            }
        }
        
        public static string ExceptionSequenceEmpty {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_SequenceEmpty");
            }
        }
        
        public static string ExceptionShapeGetGroupItem {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Shape_GetGroupItem");
            }
        }
        
        public static string ExceptionShapeInvalidConnectionSite {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Shape_InvalidConnectionSite");
            }
        }
        
        public static string ExceptionShapeSize {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Shape_Size");
            }
        }
        
        public static string ExceptionShapeRangeRequireMoreThan1Item {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ShapeRange_RequireMoreThan1Item");
            }
        }
        
        public static string ExceptionShapeRangeRequireMoreThan2Items {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ShapeRange_RequireMoreThan2Items");
            }
        }
        
        public static string ExceptionSheetNotFoundInTargetWorkbook {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_SheetNotFoundInTargetWorkbook");
            }
        }
        
        public static string ExceptionShellFindAfterOutOfRange {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Shell_FindAfterOutOfRange");
            }
        }
        
        public static string ExceptionShellRangeShouldBeCell {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Shell_RangeShouldBeCell");
            }
        }
        
        public static string ExceptionShellWildcardNotSupported {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Shell_WildcardNotSupported");
            }
        }
        
        public static string ExceptionShowDetail {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_ShowDetail");
            }
        }
        
        public static string ExceptionSignatureLineCountersignNotSignedFile {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_SignatureLine_CountersignNotSignedFile");
            }
        }
        
        public static string ExceptionSignatureLineInternalError {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_SignatureLine_InternalError");
            }
        }
        
        public static string ExceptionSignatureLineMissingSigOnVisibleSigLine {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_SignatureLine_MissingSigOnVisibleSigLine");
            }
        }
        
        public static string ExceptionSignatureLineSigImageOnInvisibleSigLine {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_SignatureLine_SigImageOnInvisibleSigLine");
            }
        }
        
        public static string ExceptionSignatureLineSigTextOnInvisibleSigLine {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_SignatureLine_SigTextOnInvisibleSigLine");
            }
        }
        
        public static string ExceptionSlicerDulicateName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Slicer_DulicateName");
            }
        }
        
        public static string ExceptionSlicerDuplicateNameCache {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Slicer_DuplicateName_Cache");
            }
        }
        
        public static string ExceptionSlicerInvalidCache {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Slicer_InvalidCache");
            }
        }
        
        public static string ExceptionSlicerInvalidName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Slicer_InvalidName");
            }
        }
        
        public static string ExceptionSlicerInvalidSize {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Slicer_InvalidSize");
            }
        }
        
        public static string ExceptionSlicerInvalidSource {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Slicer_InvalidSource");
            }
        }
        
        public static string ExceptionSlicerNoWorksheet {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Slicer_NoWorksheet");
            }
        }
        
        public static string ExceptionSlicerNullSource {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Slicer_NullSource");
            }
        }
        
        public static string ExceptionSlicerNullSourceName {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Slicer_NullSourceName");
            }
        }
        
        public static string ExceptionSlicerPivotFieldMissing {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Slicer_PivotFieldMissing");
            }
        }
        
        public static string ExceptionSlicerSourceNameMissing {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Slicer_SourceNameMissing");
            }
        }
        
        public static string ExceptionSlicerStyleNotAvailable {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Slicer_StyleNotAvailable");
            }
        }
        
        public static string ExceptionSlicerTableColumnMissing {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Slicer_TableColumnMissing");
            }
        }
        
        public static string ExceptionSparklineInvalidLocalRange {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Sparkline_InvalidLocalRange");
            }
        }
        
        public static string ExceptionStyleApplyNameStyle {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Style_ApplyNameStyle");
            }
        }
        
        public static string ExceptionStyleCannotRemove {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Style_CannotRemove");
            }
        }
        
        public static string ExceptionStyleInvalidFormat {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Style_InvalidFormat");
            }
        }
        
        public static string ExceptionSyntaxErrorFormula {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_SyntaxErrorFormula");
            }
        }
        
        public static string ExceptionTableAdd {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Table_Add");
            }
        }
        
        public static string ExceptionTableChangeRange {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Table_ChangeRange");
            }
        }
        
        public static string ExceptionTableDeleteRow {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Table_DeleteRow");
            }
        }
        
        public static string ExceptionTableDeleteStyle {
            get {
                return LocalizedMessages.resourceLookup.GetString("Exception_Table_DeleteStyle");
            }
        }
        
    }
}
