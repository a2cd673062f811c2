/*
 * Turns a fixed set of message keys into culture-specific strings through one lookup member shared
 * by the whole partial class. Each method is a single pass-through: it hands one literal key and
 * the caller's CultureInfo to resourceLookup.GetString and returns the result unchanged. Nothing
 * here caches, formats or falls back. The methods share no state beyond resourceLookup and never
 * call one another, so they can be called in any order. The same accessor can return different
 * text depending only on which culture the caller passes.
 */
using System.Globalization;

namespace GrapeCity.Documents.Excel.Resources
{
    internal static partial class LocalizedMessages
    {
        /// <summary>
        /// Each method takes the caller's culture and passes it, together with its key, straight to
        /// the store's GetString. None of the methods checks the culture for null or replaces it,
        /// so a null argument reaches GetString as it is.
        /// </summary>
        public static string CannotInsertCell(CultureInfo culture)
        {
            // This key has no "Exception_" prefix. It is one of five such keys: this one and the
            // four accessors just below it. Every later accessor in the class puts "Exception_" in
            // front of its key. Renaming a method leaves its lookup unchanged, because only the
            // string literal reaches GetString.
            return resourceLookup.GetString("CannotInsertCell", culture);
        }

        public static string CalculatedItemGroupedField(CultureInfo culture)
        {
            // The method name drops the key's underscore, so "CalculatedItem_GroupedField" becomes
            // CalculatedItemGroupedField. Three accessors share this CalculatedItem_ family, which
            // is separate from CalcItemExist and NotSupportCalculatedItem; those two read
            // "Exception_" keys.
            return resourceLookup.GetString("CalculatedItem_GroupedField", culture);
        }

        public static string CalculatedItemInvalidItemName(CultureInfo culture)
        {
            // Same family as the accessor above. Only the suffix after "CalculatedItem_" differs,
            // so each of the three returns its own stored text for the same culture.
            return resourceLookup.GetString("CalculatedItem_InvalidItemName", culture);
        }

        public static string CalculatedItemOtherField(CultureInfo culture)
        {
            // Last of the three CalculatedItem_ keys; like the other two, it carries no
            // "Exception_" prefix.
            return resourceLookup.GetString("CalculatedItem_OtherField", culture);
        }

        public static string CurrentRangeAndRange2MustInSameSheet(CultureInfo culture)
        {
            // The key and the method name are identical here. CannotInsertCell is the only other
            // accessor where no segment is dropped or joined.
            return resourceLookup.GetString("CurrentRangeAndRange2MustInSameSheet", culture);
        }

        public static string ArrayEmpty(CultureInfo culture)
        {
            // From here to the end of the class, each key is "Exception_" followed by the method
            // name, with underscores inserted at some segment breaks. For example,
            // "Exception_ArrayEmpty" gives ArrayEmpty. DrawingEmptyArray and SequenceEmpty read
            // separate keys, so their texts can differ from this one.
            return resourceLookup.GetString("Exception_ArrayEmpty", culture);
        }

        public static string AxisNotEntireLine(CultureInfo culture)
        {
            // "Exception_Axis_NotEntireLine" becomes AxisNotEntireLine by removing the prefix and
            // the inner underscore.
            return resourceLookup.GetString("Exception_Axis_NotEntireLine", culture);
        }

        public static string BindingFailurePrefix(CultureInfo culture)
        {
            // The text comes back exactly as stored. If a caller combines it with other text, that
            // happens outside this method.
            return resourceLookup.GetString("Exception_BindingFailure_Prefix", culture);
        }

        public static string CalcItemExist(CultureInfo culture)
        {
            // This reads an "Exception_" key, unlike the three CalculatedItem_ accessors above, so
            // its entry is stored apart from theirs.
            return resourceLookup.GetString("Exception_CalcItemExist", culture);
        }

        public static string CalculatedFieldOrientation(CultureInfo culture)
        {
            // The key has no inner underscore, so the method name is simply the key without its
            // "Exception_" prefix.
            return resourceLookup.GetString("Exception_CalculatedFieldOrientation", culture);
        }

        public static string ChartDataTableNotSupportedChartType(CultureInfo culture)
        {
            // First of three chart accessors whose keys use different middle segments:
            // "ChartDataTable", "ChartDataType" and "ChartSheet". Each method name joins its
            // segment with its suffix.
            return resourceLookup.GetString("Exception_ChartDataTable_NotSupportedChartType", culture);
        }

        public static string ChartDataTypeHasDataTableIsFalse(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_ChartDataType_HasDataTableIsFalse", culture);
        }

        public static string ChartSheetHasNoChart(CultureInfo culture)
        {
            // The "ChartSheet" segment is kept whole, so this entry sits apart from the two
            // ChartData accessors above.
            return resourceLookup.GetString("Exception_ChartSheet_HasNoChart", culture);
        }

        public static string CommentAddFail(CultureInfo culture)
        {
            // CommentAddFail reads an "Exception_Comment_" key, while the next two read
            // "Exception_CommentThreaded_" keys. Plain and threaded comment texts are therefore
            // separate entries.
            return resourceLookup.GetString("Exception_Comment_AddFail", culture);
        }

        public static string CommentThreadedAlreadyExistWhenAdding(CultureInfo culture)
        {
            // The two CommentThreaded accessors differ only in their suffix after the
            // "CommentThreaded_" segment.
            return resourceLookup.GetString("Exception_CommentThreaded_AlreadyExistWhenAdding", culture);
        }

        public static string CommentThreadedModifyWhenResolved(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_CommentThreaded_ModifyWhenResolved", culture);
        }

        public static string ConditionalFormatNoOperator(CultureInfo culture)
        {
            // The "ConditionalFormat" segment and its suffix are joined in the method name; the
            // key keeps the underscore between them.
            return resourceLookup.GetString("Exception_ConditionalFormat_NoOperator", culture);
        }

        public static string CopySheetError(CultureInfo culture)
        {
            // This key has no inner underscore, so the method name maps straight onto it.
            return resourceLookup.GetString("Exception_CopySheetError", culture);
        }

        public static string CoreInvalidDateTime(CultureInfo culture)
        {
            // Three accessors share the "Exception_Core_" segment, which becomes the Core prefix
            // of each method name.
            return resourceLookup.GetString("Exception_Core_InvalidDateTime", culture);
        }

        public static string CoreInvalidDefaultValue(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Core_InvalidDefaultValue", culture);
        }

        public static string CoreKeyExist(CultureInfo culture)
        {
            // CoreKeyExist is the last of the three Core accessors.
            return resourceLookup.GetString("Exception_Core_KeyExist", culture);
        }

        public static string Criteria1Invalid(CultureInfo culture)
        {
            // The digit in the key is kept in the method name as it stands.
            return resourceLookup.GetString("Exception_Criteria1_Invalid", culture);
        }

        public static string CustomViewInvalidOperation(CultureInfo culture)
        {
            // The "CustomView" segment here is separate from NullViewName, which reads its own
            // key.
            return resourceLookup.GetString("Exception_CustomView_InvalidOperation", culture);
        }

        public static string DataArrayFormulaWithMergeCell(CultureInfo culture)
        {
            // Six accessors read "Exception_Data_" keys: this one, the next three,
            // DataValidationNoFormula and DataWrongRankOfArray.
            return resourceLookup.GetString("Exception_Data_ArrayFormulaWithMergeCell", culture);
        }

        public static string DataCanNotCharacters(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Data_CanNotCharacters", culture);
        }

        public static string DataCanNotOperateOnMultipleRuns(CultureInfo culture)
        {
            // The key's segments are joined without underscores in the method name, as in the
            // other Data_ accessors.
            return resourceLookup.GetString("Exception_Data_CanNotOperateOnMultipleRuns", culture);
        }

        public static string DataPartOfArrayIsChanged(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Data_PartOfArrayIsChanged", culture);
        }

        public static string DataValidationNoFormula(CultureInfo culture)
        {
            // Its name starts like the four DataValidation accessors below it, but this key is
            // "Exception_Data_Validation_No_Formula". That places it in the Data_ family, with an
            // underscore between every word, whereas the other four read
            // "Exception_DataValidation_" keys. The method name prefix alone does not show which
            // key family an accessor uses.
            return resourceLookup.GetString("Exception_Data_Validation_No_Formula", culture);
        }

        public static string DataWrongRankOfArray(CultureInfo culture)
        {
            // This is the sixth and last Data_ key.
            return resourceLookup.GetString("Exception_Data_WrongRankOfArray", culture);
        }

        public static string DataValidationAlreadHasValidation(CultureInfo culture)
        {
            // Four accessors read "Exception_DataValidation_" keys. Each key is passed exactly as
            // written, and each method name mirrors it without changing its spelling.
            return resourceLookup.GetString("Exception_DataValidation_AlreadHasValidation", culture);
        }

        public static string DataValidationHasNoValidationCell(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_DataValidation_HasNoValidationCell", culture);
        }

        public static string DataValidationMultipleValidation(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_DataValidation_MultipleValidation", culture);
        }

        public static string DataValidationNoValidation(CultureInfo culture)
        {
            // This is the last of the four DataValidation_ accessors.
            return resourceLookup.GetString("Exception_DataValidation_NoValidation", culture);
        }

        public static string DefinedNameTableName(CultureInfo culture)
        {
            // The "DefinedName" segment stays in the method name. The key is separate from the
            // Table accessors at the end of the class.
            return resourceLookup.GetString("Exception_DefinedName_TableName", culture);
        }

        public static string DocumentPropertyDulicateName(CultureInfo culture)
        {
            // The method name mirrors the key's spelling. SlicerDulicateName does the same, while
            // FormulaDuplicateName, SlicerDuplicateNameCache and InvalidArgumentDuplicateName use
            // the other spelling; each reads its own entry.
            return resourceLookup.GetString("Exception_DocumentProperty_DulicateName", culture);
        }

        public static string DrawingCanNotSetChartTypeForStockChart(CultureInfo culture)
        {
            // Twenty-six accessors, from here through DrawingTickLabelSpacing, read
            // "Exception_Drawing_" keys. The "Drawing" segment becomes the prefix of each method
            // name.
            return resourceLookup.GetString("Exception_Drawing_CanNotSetChartTypeForStockChart", culture);
        }

        public static string DrawingChange3DOfAxisGroup(CultureInfo culture)
        {
            // The key "Change3DOfAxisGroup" keeps its digit and capitals in the method name.
            return resourceLookup.GetString("Exception_Drawing_Change3DOfAxisGroup", culture);
        }

        public static string DrawingChange3DOfSeries(CultureInfo culture)
        {
            // This is a separate key from Change3DOfAxisGroup above, so each returns its own text.
            return resourceLookup.GetString("Exception_Drawing_Change3DOfSeries", culture);
        }

        public static string DrawingCombo(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Drawing_Combo", culture);
        }

        public static string DrawingEmptyArray(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Drawing_EmptyArray", culture);
        }

        public static string DrawingEnsureAxisCategoryType(CultureInfo culture)
        {
            // Four Ensure accessors form two pairs, each with and without "Not":
            // EnsureAxisCategoryType with EnsureNotAxisCategoryType, and EnsureAxisType with
            // EnsureNotAxisType.
            return resourceLookup.GetString("Exception_Drawing_EnsureAxisCategoryType", culture);
        }

        public static string DrawingEnsureAxisType(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Drawing_EnsureAxisType", culture);
        }

        public static string DrawingEnsureNotAxisCategoryType(CultureInfo culture)
        {
            // This is the "Not" partner of DrawingEnsureAxisCategoryType.
            return resourceLookup.GetString("Exception_Drawing_EnsureNotAxisCategoryType", culture);
        }

        public static string DrawingEnsureNotAxisType(CultureInfo culture)
        {
            // This is the "Not" partner of DrawingEnsureAxisType.
            return resourceLookup.GetString("Exception_Drawing_EnsureNotAxisType", culture);
        }

        public static string DrawingInvalidArrayElement(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Drawing_InvalidArrayElement", culture);
        }

        public static string DrawingInvalidChartType(CultureInfo culture)
        {
            // DrawingInvalidChartType and InvalidChartTypePivotChart read different keys, so the
            // returned text depends on which accessor is called.
            return resourceLookup.GetString("Exception_Drawing_InvalidChartType", culture);
        }

        public static string DrawingInvalidPosition(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Drawing_InvalidPosition", culture);
        }

        public static string DrawingInvalidReference(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Drawing_InvalidReference", culture);
        }

        public static string DrawingInvalidValue(CultureInfo culture)
        {
            // DrawingInvalidValue, InvalidValue and PrinterInvalidValue read three different keys.
            // The text therefore depends on which accessor the caller picks, not only on the
            // culture.
            return resourceLookup.GetString("Exception_Drawing_InvalidValue", culture);
        }

        public static string DrawingLogBase(CultureInfo culture)
        {
            // The "LogBase" suffix is joined directly onto the Drawing prefix.
            return resourceLookup.GetString("Exception_Drawing_LogBase", culture);
        }

        public static string DrawingNonUnionFormula(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Drawing_NonUnionFormula", culture);
        }

        public static string DrawingNoRange(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Drawing_NoRange", culture);
        }

        public static string DrawingNoReferenceNode(CultureInfo culture)
        {
            // This key is separate from the two OperatorNode accessors further down.
            return resourceLookup.GetString("Exception_Drawing_NoReferenceNode", culture);
        }

        public static string DrawingNoSingleRange(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Drawing_NoSingleRange", culture);
        }

        public static string DrawingNotInteger(CultureInfo culture)
        {
            // This key is separate from InvalidCastInt, which reads its own entry.
            return resourceLookup.GetString("Exception_Drawing_NotInteger", culture);
        }

        public static string DrawingNotSupportErrorBar(CultureInfo culture)
        {
            // NotSupportErrorBar and NotSupportXErrorBar differ only by the X in their keys and
            // return separate entries.
            return resourceLookup.GetString("Exception_Drawing_NotSupportErrorBar", culture);
        }

        public static string DrawingNotSupportXErrorBar(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Drawing_NotSupportXErrorBar", culture);
        }

        public static string DrawingNotTheSameSheet(CultureInfo culture)
        {
            // DrawingNotTheSameSheet and CurrentRangeAndRange2MustInSameSheet read unrelated keys;
            // one has the "Exception_" prefix and the other does not.
            return resourceLookup.GetString("Exception_Drawing_NotTheSameSheet", culture);
        }

        public static string DrawingSameAxis(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Drawing_SameAxis", culture);
        }

        public static string DrawingSeriesName(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Drawing_SeriesName", culture);
        }

        public static string DrawingTickLabelSpacing(CultureInfo culture)
        {
            // This is the last of the twenty-six Drawing accessors.
            return resourceLookup.GetString("Exception_Drawing_TickLabelSpacing", culture);
        }

        public static string ElementNull(CultureInfo culture)
        {
            // ElementNull, NullArgument and IndexContainsNullItemAtIndex each read their own key.
            return resourceLookup.GetString("Exception_ElementNull", culture);
        }

        public static string ElementTypeError(CultureInfo culture)
        {
            // This key has no inner underscore, so the name maps straight onto it.
            return resourceLookup.GetString("Exception_ElementTypeError", culture);
        }

        public static string EncryptFail(CultureInfo culture)
        {
            // Three accessors read "Exception_Encrypt_" keys. NotSupportDecrypt lives under
            // "NotSupport_" instead.
            return resourceLookup.GetString("Exception_Encrypt_Fail", culture);
        }

        public static string EncryptInvalidPassword(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Encrypt_InvalidPassword", culture);
        }

        public static string EncryptNoPassword(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Encrypt_NoPassword", culture);
        }

        public static string ErrorMessage(CultureInfo culture)
        {
            // The key is "Exception_ErrorMessage", so the method name repeats only the part after
            // the prefix.
            return resourceLookup.GetString("Exception_ErrorMessage", culture);
        }

        public static string FillWrongPosition(CultureInfo culture)
        {
            // The "Fill" segment and its suffix are joined in the method name.
            return resourceLookup.GetString("Exception_Fill_WrongPosition", culture);
        }

        public static string FilterColumnIsOutOfRange(CultureInfo culture)
        {
            // Four accessors read "Exception_Filter_" keys, from here through FilterNoFilter.
            return resourceLookup.GetString("Exception_Filter_ColumnIsOutOfRange", culture);
        }

        public static string FilterIntersectWithTable(CultureInfo culture)
        {
            // This key is separate from the Table accessors, even though both concern tables.
            return resourceLookup.GetString("Exception_Filter_IntersectWithTable", culture);
        }

        public static string FilterInvalidTrue(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Filter_InvalidTrue", culture);
        }

        public static string FilterNoFilter(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Filter_NoFilter", culture);
        }

        public static string FormatEmptyString(CultureInfo culture)
        {
            // Two accessors read "Exception_Format_" keys. StyleInvalidFormat and
            // RangeNumberFormatInvalid read keys from other families.
            return resourceLookup.GetString("Exception_Format_EmptyString", culture);
        }

        public static string FormatInvalidChar(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Format_InvalidChar", culture);
        }

        public static string FormulaCanNotEvaluateFormula(CultureInfo culture)
        {
            // Seven accessors, from here through FormulaNameExists, read "Exception_Formula_"
            // keys. SyntaxErrorFormula has "Formula" at the end of its key and stays outside this
            // group.
            return resourceLookup.GetString("Exception_Formula_CanNotEvaluateFormula", culture);
        }

        public static string FormulaCanNotGetRange(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Formula_CanNotGetRange", culture);
        }

        public static string FormulaDuplicateName(CultureInfo culture)
        {
            // FormulaDuplicateName, FormulaNameExists and InvalidArgumentDuplicateName read three
            // separate keys.
            return resourceLookup.GetString("Exception_Formula_DuplicateName", culture);
        }

        public static string FormulaInvalid(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Formula_Invalid", culture);
        }

        public static string FormulaInvalidArrayFormulas(CultureInfo culture)
        {
            // The key's suffix keeps its plural form in the method name.
            return resourceLookup.GetString("Exception_Formula_InvalidArrayFormulas", culture);
        }

        public static string FormulaInvalidParameters(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Formula_InvalidParameters", culture);
        }

        public static string FormulaNameExists(CultureInfo culture)
        {
            // This is the last of the seven Formula_ accessors.
            return resourceLookup.GetString("Exception_Formula_NameExists", culture);
        }

        public static string HorizontalPageBreaksLimits(CultureInfo culture)
        {
            // The "HorizontalPageBreaks" segment is kept whole in the method name.
            return resourceLookup.GetString("Exception_HorizontalPageBreaks_Limits", culture);
        }

        public static string IdLessThan0(CultureInfo culture)
        {
            // The digit at the end of the key is kept as it stands.
            return resourceLookup.GetString("Exception_IdLessThan0", culture);
        }

        public static string IndexContainsDuplicates(CultureInfo culture)
        {
            // IndexContainsDuplicates and IndexContainsNullItemAtIndex read separate keys with no
            // shared middle segment.
            return resourceLookup.GetString("Exception_IndexContainsDuplicates", culture);
        }

        public static string IndexContainsNullItemAtIndex(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_IndexContainsNullItemAtIndex", culture);
        }

        public static string InvalidIJsonSerializerSerialize(CultureInfo culture)
        {
            // The key splits "Invalid" into its own segment
            // ("Exception_Invalid_IJsonSerializer_Serialize"), unlike the InvalidArgument and
            // InvalidCast keys, which join it.
            return resourceLookup.GetString("Exception_Invalid_IJsonSerializer_Serialize", culture);
        }

        public static string InvalidZipFileFormat(CultureInfo culture)
        {
            // This is the same "Invalid_" segment pattern as the accessor above, with an
            // underscore between every word of the key.
            return resourceLookup.GetString("Exception_Invalid_Zip_File_Format", culture);
        }

        public static string InvalidArgument(CultureInfo culture)
        {
            // Three accessors read "Exception_InvalidArgument" keys: the bare key and two with
            // suffixes after an underscore.
            return resourceLookup.GetString("Exception_InvalidArgument", culture);
        }

        public static string InvalidArgumentDuplicate(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_InvalidArgument_Duplicate", culture);
        }

        public static string InvalidArgumentDuplicateName(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_InvalidArgument_DuplicateName", culture);
        }

        public static string InvalidCalcError(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_InvalidCalcError", culture);
        }

        public static string InvalidCastInt(CultureInfo culture)
        {
            // Two accessors read "Exception_InvalidCast_" keys, with Int and Number as suffixes.
            return resourceLookup.GetString("Exception_InvalidCast_Int", culture);
        }

        public static string InvalidCastNumber(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_InvalidCast_Number", culture);
        }

        public static string InvalidCellName(CultureInfo culture)
        {
            // InvalidCellName, InvalidColumnName, InvalidRowName and InvalidSheetName each read a
            // separate key.
            return resourceLookup.GetString("Exception_InvalidCellName", culture);
        }

        public static string InvalidChartTypePivotChart(CultureInfo culture)
        {
            // The key is "Exception_InvalidChartType_PivotChart". It is not a "Pivot_" key, so it
            // stands outside the thirteen Pivot accessors further down.
            return resourceLookup.GetString("Exception_InvalidChartType_PivotChart", culture);
        }

        public static string InvalidColumnName(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_InvalidColumnName", culture);
        }

        public static string InvalidForMultipleSelection(CultureInfo culture)
        {
            // This key is separate from InvalidOperationSelectionMixed and RangeMultiSelection.
            return resourceLookup.GetString("Exception_InvalidForMultipleSelection", culture);
        }

        public static string InvalidLinkedPictureFormula(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_InvalidLinkedPictureFormula", culture);
        }

        public static string InvalidOperation(CultureInfo culture)
        {
            // Five accessors read "Exception_InvalidOperation" keys: the bare key and four with
            // suffixes.
            return resourceLookup.GetString("Exception_InvalidOperation", culture);
        }

        public static string InvalidOperationSelectionMixed(CultureInfo culture)
        {
            // The key has two underscore-separated suffixes, Selection and Mixed, which are joined
            // in the method name.
            return resourceLookup.GetString("Exception_InvalidOperation_Selection_Mixed", culture);
        }

        public static string InvalidOperationSelectionOverlapping(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_InvalidOperation_Selection_Overlapping", culture);
        }

        public static string InvalidOperationTableDamaged(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_InvalidOperation_TableDamaged", culture);
        }

        public static string InvalidOperationTableDamagedWhenBinding(CultureInfo culture)
        {
            // TableDamaged and TableDamagedWhenBinding are separate keys, so each returns its own
            // text.
            return resourceLookup.GetString("Exception_InvalidOperation_TableDamagedWhenBinding", culture);
        }

        public static string InvalidPageNumberOrPageCountFunction(CultureInfo culture)
        {
            // This key has no inner underscore, so the method name maps straight onto it.
            return resourceLookup.GetString("Exception_InvalidPageNumberOrPageCountFunction", culture);
        }

        public static string InvalidPasteOperation(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_InvalidPasteOperation", culture);
        }

        public static string InvalidRowName(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_InvalidRowName", culture);
        }

        public static string InvalidShapeFormula(CultureInfo culture)
        {
            // InvalidShapeFormula and InvalidLinkedPictureFormula each read their own key.
            return resourceLookup.GetString("Exception_InvalidShapeFormula", culture);
        }

        public static string InvalidSheetName(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_InvalidSheetName", culture);
        }

        public static string InvalidValue(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_InvalidValue", culture);
        }

        public static string ItemMissing(CultureInfo culture)
        {
            // This key is separate from SelectedItemNotFound.
            return resourceLookup.GetString("Exception_ItemMissing", culture);
        }

        public static string JsonInvalidColorString(CultureInfo culture)
        {
            // Four accessors read "Exception_Json_" keys. RangeJsonMultiRects and
            // InvalidIJsonSerializerSerialize use other segments.
            return resourceLookup.GetString("Exception_Json_InvalidColorString", culture);
        }

        public static string JsonInvalidImageFormat(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Json_InvalidImageFormat", culture);
        }

        public static string JsonInvalidState(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Json_InvalidState", culture);
        }

        public static string JsonWrongColorScaleCount(CultureInfo culture)
        {
            // This is the last of the four Json_ accessors.
            return resourceLookup.GetString("Exception_Json_WrongColorScaleCount", culture);
        }

        public static string LBound1(CultureInfo culture)
        {
            // The digit is kept as it stands in the key.
            return resourceLookup.GetString("Exception_LBound1", culture);
        }

        public static string LicenseCreateWorkbookEvaluationLicense(CultureInfo culture)
        {
            // Eight License accessors run from here through LicenseOpenProductLicense. Six of
            // their keys spell the segment "license" in lower case. The InvalidKey and
            // InvalidVersion keys use "License". All eight method names capitalise it, so a search
            // by key must use the literal.
            return resourceLookup.GetString("Exception_license_CreateWorkbook_EvaluationLicense", culture);
        }

        public static string LicenseCreateWorkbookNoLicense(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_license_CreateWorkbook_NoLicense", culture);
        }

        public static string LicenseCreateWorkbookProductLicense(CultureInfo culture)
        {
            // This is the third of the CreateWorkbook trio: EvaluationLicense, NoLicense and
            // ProductLicense.
            return resourceLookup.GetString("Exception_license_CreateWorkbook_ProductLicense", culture);
        }

        public static string LicenseInvalidKey(CultureInfo culture)
        {
            // This key uses the capitalised "License" segment, unlike the CreateWorkbook and Open
            // keys around it.
            return resourceLookup.GetString("Exception_License_InvalidKey", culture);
        }

        public static string LicenseInvalidVersion(CultureInfo culture)
        {
            // This key also uses the capitalised segment.
            return resourceLookup.GetString("Exception_License_InvalidVersion", culture);
        }

        public static string LicenseOpenEvaluationLicense(CultureInfo culture)
        {
            // The Open trio mirrors the CreateWorkbook trio: the same three suffixes under a
            // different middle segment.
            return resourceLookup.GetString("Exception_license_Open_EvaluationLicense", culture);
        }

        public static string LicenseOpenNoLicense(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_license_Open_NoLicense", culture);
        }

        public static string LicenseOpenProductLicense(CultureInfo culture)
        {
            // This is the last of the eight License accessors.
            return resourceLookup.GetString("Exception_license_Open_ProductLicense", culture);
        }

        public static string NameSyntaxError(CultureInfo culture)
        {
            // NameSyntaxError and SyntaxErrorFormula read separate keys.
            return resourceLookup.GetString("Exception_NameSyntaxError", culture);
        }

        public static string NegativeArgument(CultureInfo culture)
        {
            // NegativeArgument and IdLessThan0 are separate entries.
            return resourceLookup.GetString("Exception_NegativeArgument", culture);
        }

        public static string NotAllowedDeletePareto(CultureInfo culture)
        {
            // The key has underscores between every word, and all of them are dropped in the
            // method name.
            return resourceLookup.GetString("Exception_NotAllowed_Delete_Pareto", culture);
        }

        public static string NotImplemented(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_NotImplemented", culture);
        }

        public static string NotSupportDecrypt(CultureInfo culture)
        {
            // Two keys here use "NotSupport" (this one and NotSupportCalculatedItem). Three use
            // "NotSupported" (the bare key, Sort_Merge and Value). The method names mirror that
            // difference.
            return resourceLookup.GetString("Exception_NotSupport_Decrypt", culture);
        }

        public static string NotSupportCalculatedItem(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_NotSupportCalculatedItem", culture);
        }

        public static string NotSupported(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_NotSupported", culture);
        }

        public static string NotSupportedSortMerge(CultureInfo culture)
        {
            // The key ends in "_Sort_Merge", and both underscores are dropped in the name.
            return resourceLookup.GetString("Exception_NotSupported_Sort_Merge", culture);
        }

        public static string NotSupportedValue(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_NotSupported_Value", culture);
        }

        public static string NoVisibleSheet(CultureInfo culture)
        {
            // This key has no inner underscore, so the name maps straight onto it.
            return resourceLookup.GetString("Exception_NoVisibleSheet", culture);
        }

        public static string NullArgument(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_NullArgument", culture);
        }

        public static string NullViewName(CultureInfo culture)
        {
            // This key is separate from CustomViewInvalidOperation.
            return resourceLookup.GetString("Exception_NullViewName", culture);
        }

        public static string OpenNotSupportedFormat(CultureInfo culture)
        {
            // Two accessors read "Exception_Open_" keys. The License Open accessors use the
            // "license_Open_" segment instead.
            return resourceLookup.GetString("Exception_Open_NotSupportedFormat", culture);
        }

        public static string OpenUseFromJson(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Open_UseFromJson", culture);
        }

        public static string OperatorNodeChildrenCount(CultureInfo culture)
        {
            // Two OperatorNode accessors differ by their ChildrenCount and ChildType suffixes.
            return resourceLookup.GetString("Exception_OperatorNodeChildrenCount", culture);
        }

        public static string OperatorNodeChildType(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_OperatorNodeChildType", culture);
        }

        public static string OutOfRange(CultureInfo culture)
        {
            // Four accessors read "Exception_OutOfRange" keys: the bare key and three suffixed
            // ones. FilterColumnIsOutOfRange and ShellFindAfterOutOfRange are separate keys.
            return resourceLookup.GetString("Exception_OutOfRange", culture);
        }

        public static string OutOfRangeColumnWidth(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_OutOfRange_ColumnWidth", culture);
        }

        public static string OutOfRangeColumnWidthPixels(CultureInfo culture)
        {
            // ColumnWidth and ColumnWidthPixels are separate keys, so each returns its own text.
            return resourceLookup.GetString("Exception_OutOfRange_ColumnWidthPixels", culture);
        }

        public static string OutOfRangeIndex(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_OutOfRange_Index", culture);
        }

        public static string PageSetupImageTypeNotSupport(CultureInfo culture)
        {
            // The key's three segments are all joined in the method name.
            return resourceLookup.GetString("Exception_PageSetup_ImageType_NotSupport", culture);
        }

        public static string PathNoDir(CultureInfo culture)
        {
            // PathNoDir and PathNoFile read separate keys.
            return resourceLookup.GetString("Exception_PathNoDir", culture);
        }

        public static string PathNoFile(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_PathNoFile", culture);
        }

        public static string PDFFontsFolderPathNotExist(CultureInfo culture)
        {
            // Eleven accessors, from here through PDFTitleAndTailRowsHeightTooLarge, read
            // "Exception_PDF_" keys. The upper-case "PDF" segment is kept as the method prefix.
            return resourceLookup.GetString("Exception_PDF_FontsFolderPathNotExist", culture);
        }

        public static string PDFKeepTogetherAndRepeatHeightTooLarge(CultureInfo culture)
        {
            // The keys split by dimension: KeepTogether, Repeat and the two combined each have a
            // Height key and a Width key, giving six entries.
            return resourceLookup.GetString("Exception_PDF_KeepTogetherAndRepeatHeightTooLarge", culture);
        }

        public static string PDFKeepTogetherAndRepeatWidthTooLarge(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_PDF_KeepTogetherAndRepeatWidthTooLarge", culture);
        }

        public static string PDFKeepTogetherHeightTooLarge(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_PDF_KeepTogetherHeightTooLarge", culture);
        }

        public static string PDFKeepTogetherWidthTooLarge(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_PDF_KeepTogetherWidthTooLarge", culture);
        }

        public static string PDFNoContentToPrint(CultureInfo culture)
        {
            // This key is separate from the dimension keys around it.
            return resourceLookup.GetString("Exception_PDF_NoContentToPrint", culture);
        }

        public static string PDFRepeatHeightTooLarge(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_PDF_RepeatHeightTooLarge", culture);
        }

        public static string PDFRepeatWidthTooLarge(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_PDF_RepeatWidthTooLarge", culture);
        }

        public static string PDFSetFontsFolderPath(CultureInfo culture)
        {
            // SetFontsFolderPath and FontsFolderPathNotExist read separate keys.
            return resourceLookup.GetString("Exception_PDF_SetFontsFolderPath", culture);
        }

        public static string PDFTitleAndTailColumnsWidthTooLarge(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_PDF_TitleAndTailColumnsWidthTooLarge", culture);
        }

        public static string PDFTitleAndTailRowsHeightTooLarge(CultureInfo culture)
        {
            // This is the last of the eleven PDF accessors.
            return resourceLookup.GetString("Exception_PDF_TitleAndTailRowsHeightTooLarge", culture);
        }

        public static string PivotAxisForbidden(CultureInfo culture)
        {
            // Thirteen accessors, from here through PivotSubtotalLocationInvalidArg, read
            // "Exception_Pivot_" keys.
            return resourceLookup.GetString("Exception_Pivot_AxisForbidden", culture);
        }

        public static string PivotCannotClear(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Pivot_CannotClear", culture);
        }

        public static string PivotDataOnly(CultureInfo culture)
        {
            // PivotDataOnly, PivotNonDataOnly and PivotPageOnly are three separate keys.
            return resourceLookup.GetString("Exception_Pivot_DataOnly", culture);
        }

        public static string PivotInvalidPivotItemPosition(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Pivot_InvalidPivotItemPosition", culture);
        }

        public static string PivotInvalidRangeWhenAdd(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Pivot_InvalidRangeWhenAdd", culture);
        }

        public static string PivotSourceSheetNotFound(CultureInfo culture)
        {
            // This key has an extra underscore ("Pivot_SourceSheet_NotFound") that the method name
            // drops.
            return resourceLookup.GetString("Exception_Pivot_SourceSheet_NotFound", culture);
        }

        public static string PivotInvalidSource(CultureInfo culture)
        {
            // PivotInvalidSource and SlicerInvalidSource read separate keys.
            return resourceLookup.GetString("Exception_Pivot_InvalidSource", culture);
        }

        public static string PivotNonDataOnly(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Pivot_NonDataOnly", culture);
        }

        public static string PivotNullFieldName(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Pivot_NullFieldName", culture);
        }

        public static string PivotPageOnly(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Pivot_PageOnly", culture);
        }

        public static string PivotRefreshIsDisabled(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Pivot_RefreshIsDisabled", culture);
        }

        public static string PivotStyleNotAvailable(CultureInfo culture)
        {
            // PivotStyleNotAvailable and SlicerStyleNotAvailable are separate entries.
            return resourceLookup.GetString("Exception_Pivot_StyleNotAvailable", culture);
        }

        public static string PivotSubtotalLocationInvalidArg(CultureInfo culture)
        {
            // This is the last of the thirteen Pivot accessors.
            return resourceLookup.GetString("Exception_Pivot_SubtotalLocationInvalidArg", culture);
        }

        public static string PrinterInvalidValue(CultureInfo culture)
        {
            // The "Printer" segment keeps this key apart from InvalidValue and
            // DrawingInvalidValue.
            return resourceLookup.GetString("Exception_Printer_InvalidValue", culture);
        }

        public static string RangeEmpty(CultureInfo culture)
        {
            // Five accessors read "Exception_Range_" keys. RangeJsonMultiRects uses a separate
            // "RangeJson_" segment.
            return resourceLookup.GetString("Exception_Range_Empty", culture);
        }

        public static string RangeInvalid(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Range_Invalid", culture);
        }

        public static string RangeMultiSelection(CultureInfo culture)
        {
            // This key is separate from InvalidForMultipleSelection.
            return resourceLookup.GetString("Exception_Range_MultiSelection", culture);
        }

        public static string RangeNumberFormatInvalid(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Range_NumberFormatInvalid", culture);
        }

        public static string RangeSingleRowOrColumn(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Range_SingleRowOrColumn", culture);
        }

        public static string RangeJsonMultiRects(CultureInfo culture)
        {
            // The key "Exception_RangeJson_Multi_Rects" has two underscores, both dropped in the
            // method name.
            return resourceLookup.GetString("Exception_RangeJson_Multi_Rects", culture);
        }

        public static string ReferenceHasError(CultureInfo culture)
        {
            // Three accessors read "Exception_Reference" keys: HasError, NoColumn and NoRow.
            return resourceLookup.GetString("Exception_ReferenceHasError", culture);
        }

        public static string ReferenceNoColumn(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_ReferenceNoColumn", culture);
        }

        public static string ReferenceNoRow(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_ReferenceNoRow", culture);
        }

        public static string ResizeTableNotAlign(CultureInfo culture)
        {
            // Two accessors read "Exception_ResizeTable_" keys, with NotAlign and NotIntersect as
            // suffixes.
            return resourceLookup.GetString("Exception_ResizeTable_NotAlign", culture);
        }

        public static string ResizeTableNotIntersect(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_ResizeTable_NotIntersect", culture);
        }

        public static string SelectedItemNotFound(CultureInfo culture)
        {
            // The key is "SelectedItem_NotFound"; the method name joins its two segments.
            return resourceLookup.GetString("Exception_SelectedItem_NotFound", culture);
        }

        public static string SequenceEmpty(CultureInfo culture)
        {
            // This key is separate from ArrayEmpty and RangeEmpty.
            return resourceLookup.GetString("Exception_SequenceEmpty", culture);
        }

        public static string ShapeGetGroupItem(CultureInfo culture)
        {
            // Three accessors read "Exception_Shape_" keys. The two ShapeRange accessors below use
            // a separate "ShapeRange_" segment.
            return resourceLookup.GetString("Exception_Shape_GetGroupItem", culture);
        }

        public static string ShapeInvalidConnectionSite(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Shape_InvalidConnectionSite", culture);
        }

        public static string ShapeSize(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Shape_Size", culture);
        }

        public static string ShapeRangeRequireMoreThan1Item(CultureInfo culture)
        {
            // RequireMoreThan1Item and RequireMoreThan2Items are separate keys that differ in
            // their digit and plural.
            return resourceLookup.GetString("Exception_ShapeRange_RequireMoreThan1Item", culture);
        }

        public static string ShapeRangeRequireMoreThan2Items(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_ShapeRange_RequireMoreThan2Items", culture);
        }

        public static string SheetNotFoundInTargetWorkbook(CultureInfo culture)
        {
            // This key has no inner underscore.
            return resourceLookup.GetString("Exception_SheetNotFoundInTargetWorkbook", culture);
        }

        public static string ShellFindAfterOutOfRange(CultureInfo culture)
        {
            // Three accessors read "Exception_Shell_" keys.
            return resourceLookup.GetString("Exception_Shell_FindAfterOutOfRange", culture);
        }

        public static string ShellRangeShouldBeCell(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Shell_RangeShouldBeCell", culture);
        }

        public static string ShellWildcardNotSupported(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Shell_WildcardNotSupported", culture);
        }

        public static string ShowDetail(CultureInfo culture)
        {
            // This key has no inner underscore, so the name maps straight onto it.
            return resourceLookup.GetString("Exception_ShowDetail", culture);
        }

        public static string SignatureLineCountersignNotSignedFile(CultureInfo culture)
        {
            // Five accessors read "Exception_SignatureLine_" keys, from here through
            // SignatureLineSigTextOnInvisibleSigLine.
            return resourceLookup.GetString("Exception_SignatureLine_CountersignNotSignedFile", culture);
        }

        public static string SignatureLineInternalError(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_SignatureLine_InternalError", culture);
        }

        public static string SignatureLineMissingSigOnVisibleSigLine(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_SignatureLine_MissingSigOnVisibleSigLine", culture);
        }

        public static string SignatureLineSigImageOnInvisibleSigLine(CultureInfo culture)
        {
            // The SigImage and SigText keys differ only in that word.
            return resourceLookup.GetString("Exception_SignatureLine_SigImageOnInvisibleSigLine", culture);
        }

        public static string SignatureLineSigTextOnInvisibleSigLine(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_SignatureLine_SigTextOnInvisibleSigLine", culture);
        }

        public static string SlicerDulicateName(CultureInfo culture)
        {
            // Thirteen accessors, from here through SlicerTableColumnMissing, read
            // "Exception_Slicer_" keys.
            return resourceLookup.GetString("Exception_Slicer_DulicateName", culture);
        }

        public static string SlicerDuplicateNameCache(CultureInfo culture)
        {
            // The key adds "_Cache" after DuplicateName; this accessor and SlicerDulicateName read
            // separate entries.
            return resourceLookup.GetString("Exception_Slicer_DuplicateName_Cache", culture);
        }

        public static string SlicerInvalidCache(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Slicer_InvalidCache", culture);
        }

        public static string SlicerInvalidName(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Slicer_InvalidName", culture);
        }

        public static string SlicerInvalidSize(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Slicer_InvalidSize", culture);
        }

        public static string SlicerInvalidSource(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Slicer_InvalidSource", culture);
        }

        public static string SlicerNoWorksheet(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Slicer_NoWorksheet", culture);
        }

        public static string SlicerNullSource(CultureInfo culture)
        {
            // NullSource, NullSourceName and SourceNameMissing are three separate keys.
            return resourceLookup.GetString("Exception_Slicer_NullSource", culture);
        }

        public static string SlicerNullSourceName(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Slicer_NullSourceName", culture);
        }

        public static string SlicerPivotFieldMissing(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Slicer_PivotFieldMissing", culture);
        }

        public static string SlicerSourceNameMissing(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Slicer_SourceNameMissing", culture);
        }

        public static string SlicerStyleNotAvailable(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Slicer_StyleNotAvailable", culture);
        }

        public static string SlicerTableColumnMissing(CultureInfo culture)
        {
            // This is the last of the thirteen Slicer accessors.
            return resourceLookup.GetString("Exception_Slicer_TableColumnMissing", culture);
        }

        public static string SparklineInvalidLocalRange(CultureInfo culture)
        {
            // The key is "Exception_Sparkline_InvalidLocalRange"; only one accessor uses the
            // Sparkline segment.
            return resourceLookup.GetString("Exception_Sparkline_InvalidLocalRange", culture);
        }

        public static string StyleApplyNameStyle(CultureInfo culture)
        {
            // Three accessors read "Exception_Style_" keys. TableDeleteStyle and
            // TableInvalidStyleName use the Table segment.
            return resourceLookup.GetString("Exception_Style_ApplyNameStyle", culture);
        }

        public static string StyleCannotRemove(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Style_CannotRemove", culture);
        }

        public static string StyleInvalidFormat(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Style_InvalidFormat", culture);
        }

        public static string SyntaxErrorFormula(CultureInfo culture)
        {
            // This key has no inner underscore, and it is separate from FormulaInvalid.
            return resourceLookup.GetString("Exception_SyntaxErrorFormula", culture);
        }

        public static string TableAdd(CultureInfo culture)
        {
            // Five accessors, from here to the end, read "Exception_Table_" keys.
            return resourceLookup.GetString("Exception_Table_Add", culture);
        }

        public static string TableChangeRange(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Table_ChangeRange", culture);
        }

        public static string TableDeleteRow(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Table_DeleteRow", culture);
        }

        public static string TableDeleteStyle(CultureInfo culture)
        {
            return resourceLookup.GetString("Exception_Table_DeleteStyle", culture);
        }

        public static string TableInvalidStyleName(CultureInfo culture)
        {
            // TableInvalidStyleName and StyleInvalidFormat read separate keys. Like every accessor
            // in the class, this one passes its key and the caller's culture straight to
            // GetString.
            return resourceLookup.GetString("Exception_Table_InvalidStyleName", culture);
        }
    }
}
