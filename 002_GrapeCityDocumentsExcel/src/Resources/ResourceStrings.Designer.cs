namespace GrapeCity.Documents.Excel.Resources {
    internal static partial class ResourceStrings {
        
        private static readonly ResourceStore resourceLookup = LocalizedMessages.Store;

        public static string CannotInsertCell2 {
            get {
                return ResourceStrings.resourceLookup.GetString("CannotInsertCell");
            }
        }

        public static string CalculatedItemGroupedField2 {
            get {
                return ResourceStrings.resourceLookup.GetString("CalculatedItem_GroupedField");
            }
        }
        
        public static string CalculatedItemInvalidItemName2 {
            get {
                return ResourceStrings.resourceLookup.GetString("CalculatedItem_InvalidItemName");
            }
        }
        
        public static string CalculatedItemOtherField2 {
            get {
                return ResourceStrings.resourceLookup.GetString("CalculatedItem_OtherField");
            }
        }
        
        public static string CurrentRangeAndRange2MustInSameSheet2 {
            get {
                return ResourceStrings.resourceLookup.GetString("CurrentRangeAndRange2MustInSameSheet");
            }
        }
        
        public static string ExceptionArrayEmpty2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ArrayEmpty");
            }
        }
        
        public static string ExceptionAxisNotEntireLine2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Axis_NotEntireLine");
            }
        }
        
        public static string ExceptionBindingFailurePrefix2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_BindingFailure_Prefix");
            }
        }
        
        public static string ExceptionCalcItemExist2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_CalcItemExist");
            }
        }
        
        public static string ExceptionCalculatedFieldOrientation2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_CalculatedFieldOrientation");
            }
        }
        
        public static string ExceptionChartDataTableNotSupportedChartType2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ChartDataTable_NotSupportedChartType");
            }
        }
        
        public static string ExceptionChartDataTypeHasDataTableIsFalse2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ChartDataType_HasDataTableIsFalse");
            }
        }
        
        public static string ExceptionChartSheetHasNoChart2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ChartSheet_HasNoChart");
            }
        }
        
        public static string ExceptionCommentAddFail2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Comment_AddFail");
            }
        }
        
        public static string ExceptionCommentThreadedAlreadyExistWhenAdding2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_CommentThreaded_AlreadyExistWhenAdding");
            }
        }
        
        public static string ExceptionCommentThreadedModifyWhenResolved2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_CommentThreaded_ModifyWhenResolved");
            }
        }
        
        public static string ExceptionConditionalFormatNoOperator2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ConditionalFormat_NoOperator");
            }
        }
        
        public static string ExceptionCopySheetError2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_CopySheetError");
            }
        }
        
        public static string ExceptionCoreInvalidDateTime2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Core_InvalidDateTime");
            }
        }
        
        public static string ExceptionCoreInvalidDefaultValue2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Core_InvalidDefaultValue");
            }
        }
        
        public static string ExceptionCoreKeyExist2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Core_KeyExist");
            }
        }
        
        public static string ExceptionCriteria1Invalid2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Criteria1_Invalid");
            }
        }
        
        public static string ExceptionCustomViewInvalidOperation2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_CustomView_InvalidOperation");
            }
        }
        
        public static string ExceptionDataArrayFormulaWithMergeCell2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Data_ArrayFormulaWithMergeCell");
            }
        }
        
        public static string ExceptionDataCanNotCharacters2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Data_CanNotCharacters");
            }
        }
        
        public static string ExceptionDataCanNotOperateOnMultipleRuns {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Data_CanNotOperateOnMultipleRuns");
            }
        }
        
        public static string ExceptionDataPartOfArrayIsChanged2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Data_PartOfArrayIsChanged");
            }
        }
        
        public static string ExceptionDataValidationNoFormula2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Data_Validation_No_Formula");
            }
        }
        
        public static string ExceptionDataWrongRankOfArray2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Data_WrongRankOfArray");
            }
        }
        
        public static string ExceptionDataValidationAlreadHasValidation2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_DataValidation_AlreadHasValidation");
            }
        }
        
        public static string ExceptionDataValidationHasNoValidationCell2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_DataValidation_HasNoValidationCell");
            }
        }
        
        public static string ExceptionDataValidationMultipleValidation2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_DataValidation_MultipleValidation");
            }
        }
        
        public static string ExceptionDataValidationNoValidation2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_DataValidation_NoValidation");
            }
        }
        
        public static string ExceptionDefinedNameTableName2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_DefinedName_TableName");
            }
        }
        
        public static string ExceptionDocumentPropertyDulicateName2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_DocumentProperty_DulicateName");
            }
        }
        
        public static string ExceptionDrawingCanNotSetChartTypeForStockChart2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_CanNotSetChartTypeForStockChart");
            }
        }
        
        public static string ExceptionDrawingChange3DOfAxisGroup2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_Change3DOfAxisGroup");
            }
        }
        
        public static string ExceptionDrawingChange3DOfSeries2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_Change3DOfSeries");
            }
        }
        
        public static string ExceptionDrawingCombo2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_Combo");
            }
        }
        
        public static string ExceptionDrawingEmptyArray2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_EmptyArray");
            }
        }
        
        public static string ExceptionDrawingEnsureAxisCategoryType2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_EnsureAxisCategoryType");
            }
        }
        
        public static string ExceptionDrawingEnsureAxisType2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_EnsureAxisType");
            }
        }
        
        public static string ExceptionDrawingEnsureNotAxisCategoryType2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_EnsureNotAxisCategoryType");
            }
        }
        
        public static string ExceptionDrawingEnsureNotAxisType2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_EnsureNotAxisType");
            }
        }
        
        public static string ExceptionDrawingInvalidArrayElement2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_InvalidArrayElement");
            }
        }
        
        public static string ExceptionDrawingInvalidChartType2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_InvalidChartType");
            }
        }
        
        public static string ExceptionDrawingInvalidPosition2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_InvalidPosition");
            }
        }
        
        public static string ExceptionDrawingInvalidReference2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_InvalidReference");
            }
        }
        
        public static string ExceptionDrawingInvalidValue2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_InvalidValue");
            }
        }
        
        public static string ExceptionDrawingLogBase2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_LogBase");
            }
        }
        
        public static string ExceptionDrawingNonUnionFormula2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_NonUnionFormula");
            }
        }
        
        public static string ExceptionDrawingNoRange2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_NoRange");
            }
        }
        
        public static string ExceptionDrawingNoReferenceNode2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_NoReferenceNode");
            }
        }
        
        public static string ExceptionDrawingNoSingleRange2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_NoSingleRange");
            }
        }
        
        public static string ExceptionDrawingNotInteger2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_NotInteger");
            }
        }
        
        public static string ExceptionDrawingNotSupportErrorBar2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_NotSupportErrorBar");
            }
        }
        
        public static string ExceptionDrawingNotSupportXErrorBar2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_NotSupportXErrorBar");
            }
        }
        
        public static string ExceptionDrawingNotTheSameSheet2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_NotTheSameSheet");
            }
        }
        
        public static string ExceptionDrawingSameAxis2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_SameAxis");
            }
        }
        
        public static string ExceptionDrawingSeriesName2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_SeriesName");
            }
        }
        
        public static string ExceptionDrawingTickLabelSpacing2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Drawing_TickLabelSpacing");
            }
        }
        
        public static string ExceptionElementNull2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ElementNull");
            }
        }
        
        public static string ExceptionElementTypeError2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ElementTypeError");
            }
        }
        
        public static string ExceptionEncryptFail2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Encrypt_Fail");
            }
        }
        
        public static string ExceptionEncryptInvalidPassword2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Encrypt_InvalidPassword");
            }
        }
        
        public static string ExceptionEncryptNoPassword2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Encrypt_NoPassword");
            }
        }
        
        public static string ExceptionErrorMessage2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ErrorMessage");
            }
        }
        
        public static string ExceptionFillWrongPosition2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Fill_WrongPosition");
            }
        }
        
        public static string ExceptionFilterColumnIsOutOfRange2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Filter_ColumnIsOutOfRange");
            }
        }
        
        public static string ExceptionFilterIntersectWithTable2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Filter_IntersectWithTable");
            }
        }
        
        public static string ExceptionFilterInvalidTrue2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Filter_InvalidTrue");
            }
        }
        
        public static string ExceptionFilterNoFilter2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Filter_NoFilter");
            }
        }
        
        public static string ExceptionFormatEmptyString2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Format_EmptyString");
            }
        }
        
        public static string ExceptionFormatInvalidChar2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Format_InvalidChar");
            }
        }
        
        public static string ExceptionFormulaCanNotEvaluateFormula2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Formula_CanNotEvaluateFormula");
            }
        }
        
        public static string ExceptionFormulaCanNotGetRange2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Formula_CanNotGetRange");
            }
        }
        
        public static string ExceptionFormulaDuplicateName2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Formula_DuplicateName");
            }
        }
        
        public static string ExceptionFormulaInvalid2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Formula_Invalid");
            }
        }
        
        public static string ExceptionFormulaInvalidArrayFormulas2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Formula_InvalidArrayFormulas");
            }
        }
        
        public static string ExceptionFormulaInvalidParameters2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Formula_InvalidParameters");
            }
        }
        
        public static string ExceptionFormulaNameExists2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Formula_NameExists");
            }
        }
        
        public static string ExceptionHorizontalPageBreaksLimits2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_HorizontalPageBreaks_Limits");
            }
        }
        
        public static string ExceptionIdLessThan02 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_IdLessThan0");
            }
        }
        
        public static string ExceptionIndexContainsDuplicates2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_IndexContainsDuplicates");
            }
        }
        
        public static string ExceptionIndexContainsNullItemAtIndex2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_IndexContainsNullItemAtIndex");
            }
        }
        
        public static string ExceptionInvalidIJsonSerializerSerialize2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Invalid_IJsonSerializer_Serialize");
            }
        }
        
        public static string ExceptionInvalidZipFileFormat2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Invalid_Zip_File_Format");
            }
        }
        
        public static string ExceptionInvalidArgument2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidArgument");
            }
        }
        
        public static string ExceptionInvalidArgumentDuplicate2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidArgument_Duplicate");
            }
        }
        
        public static string ExceptionInvalidArgumentDuplicateName2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidArgument_DuplicateName");
            }
        }
        
        public static string ExceptionInvalidCalcError2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidCalcError");
            }
        }
        
        public static string ExceptionInvalidCastInt2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidCast_Int");
            }
        }
        
        public static string ExceptionInvalidCastNumber2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidCast_Number");
            }
        }
        
        public static string ExceptionInvalidCellName2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidCellName");
            }
        }
        
        public static string ExceptionInvalidChartTypePivotChart2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidChartType_PivotChart");
            }
        }
        
        public static string ExceptionInvalidColumnName2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidColumnName");
            }
        }
        
        public static string ExceptionInvalidForMultipleSelection2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidForMultipleSelection");
            }
        }
        
        public static string ExceptionInvalidLinkedPictureFormula2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidLinkedPictureFormula");
            }
        }
        
        public static string ExceptionInvalidOperation2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidOperation");
            }
        }
        
        public static string ExceptionInvalidOperationSelectionMixed2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidOperation_Selection_Mixed");
            }
        }
        
        public static string ExceptionInvalidOperationSelectionOverlapping2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidOperation_Selection_Overlapping");
            }
        }
        
        public static string ExceptionInvalidOperationTableDamaged2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidOperation_TableDamaged");
            }
        }
        
        public static string ExceptionInvalidOperationTableDamagedWhenBinding2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidOperation_TableDamagedWhenBinding");
            }
        }
        
        public static string ExceptionInvalidPageNumberOrPageCountFunction2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidPageNumberOrPageCountFunction");
            }
        }
        
        public static string ExceptionInvalidPasteOperation2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidPasteOperation");
            }
        }
        
        public static string ExceptionInvalidRowName2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidRowName");
            }
        }
        
        public static string ExceptionInvalidShapeFormula2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidShapeFormula");
            }
        }
        
        public static string ExceptionInvalidSheetName2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidSheetName");
            }
        }
        
        public static string ExceptionInvalidValue2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_InvalidValue");
            }
        }
        
        public static string ExceptionItemMissing2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ItemMissing");
            }
        }
        
        public static string ExceptionJsonInvalidColorString2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Json_InvalidColorString");
            }
        }
        
        public static string ExceptionJsonInvalidImageFormat2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Json_InvalidImageFormat");
            }
        }
        
        public static string ExceptionJsonInvalidState2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Json_InvalidState");
            }
        }
        
        public static string ExceptionJsonWrongColorScaleCount2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Json_WrongColorScaleCount");
            }
        }
        
        public static string ExceptionLBound12 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_LBound1");
            }
        }
        
        public static string ExceptionLicenseCreateWorkbookEvaluationLicense2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_license_CreateWorkbook_EvaluationLicense");
            }
        }
        
        public static string ExceptionLicenseCreateWorkbookNoLicense2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_license_CreateWorkbook_NoLicense");
            }
        }
        
        public static string ExceptionLicenseCreateWorkbookProductLicense2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_license_CreateWorkbook_ProductLicense");
            }
        }
        
        public static string ExceptionLicenseInvalidKey2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_License_InvalidKey");
            }
        }
        
        public static string ExceptionLicenseInvalidVersion2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_License_InvalidVersion");
            }
        }
        
        public static string ExceptionLicenseOpenEvaluationLicense2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_license_Open_EvaluationLicense");
            }
        }
        
        public static string ExceptionLicenseOpenNoLicense2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_license_Open_NoLicense");
            }
        }
        
        public static string ExceptionLicenseOpenProductLicense2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_license_Open_ProductLicense");
            }
        }
        
        public static string ExceptionNameSyntaxError2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_NameSyntaxError");
            }
        }
        
        public static string ExceptionNegativeArgument2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_NegativeArgument");
            }
        }
        
        public static string ExceptionNotAllowedDeletePareto2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_NotAllowed_Delete_Pareto");
            }
        }
        
        public static string ExceptionNotImplemented2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_NotImplemented");
            }
        }
        
        public static string ExceptionNotSupportDecrypt2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_NotSupport_Decrypt");
            }
        }
        
        public static string ExceptionNotSupportCalculatedItem2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_NotSupportCalculatedItem");
            }
        }
        
        public static string ExceptionNotSupported2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_NotSupported");
            }
        }
        
        public static string ExceptionNotSupportedSortMerge2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_NotSupported_Sort_Merge");
            }
        }
        
        public static string ExceptionNotSupportedValue2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_NotSupported_Value");
            }
        }
        
        public static string ExceptionNoVisibleSheet2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_NoVisibleSheet");
            }
        }
        
        public static string ExceptionNullArgument2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_NullArgument");
            }
        }
        
        public static string ExceptionNullViewName2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_NullViewName");
            }
        }
        
        public static string ExceptionOpenNotSupportedFormat2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Open_NotSupportedFormat");
            }
        }
        
        public static string ExceptionOpenUseFromJson2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Open_UseFromJson");
            }
        }
        
        public static string ExceptionOperatorNodeChildrenCount2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_OperatorNodeChildrenCount");
            }
        }
        
        public static string ExceptionOperatorNodeChildType2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_OperatorNodeChildType");
            }
        }
        
        public static string ExceptionOutOfRange2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_OutOfRange");
            }
        }
        
        public static string ExceptionOutOfRangeColumnWidth2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_OutOfRange_ColumnWidth");
            }
        }
        
        public static string ExceptionOutOfRangeColumnWidthPixels2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_OutOfRange_ColumnWidthPixels");
            }
        }
        
        public static string ExceptionOutOfRangeIndex2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_OutOfRange_Index");
            }
        }
        
        public static string ExceptionPageSetupImageTypeNotSupport2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PageSetup_ImageType_NotSupport");
            }
        }
        
        public static string ExceptionPathNoDir2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PathNoDir");
            }
        }
        
        public static string ExceptionPathNoFile2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PathNoFile");
            }
        }
        
        public static string ExceptionPDFFontsFolderPathNotExist2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PDF_FontsFolderPathNotExist");
            }
        }
        
        public static string ExceptionPDFKeepTogetherAndRepeatHeightTooLarge2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PDF_KeepTogetherAndRepeatHeightTooLarge");
            }
        }
        
        public static string ExceptionPDFKeepTogetherAndRepeatWidthTooLarge2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PDF_KeepTogetherAndRepeatWidthTooLarge");
            }
        }
        
        public static string ExceptionPDFKeepTogetherHeightTooLarge2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PDF_KeepTogetherHeightTooLarge");
            }
        }
        
        public static string ExceptionPDFKeepTogetherWidthTooLarge2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PDF_KeepTogetherWidthTooLarge");
            }
        }
        
        public static string ExceptionPDFNoContentToPrint2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PDF_NoContentToPrint");
            }
        }
        
        public static string ExceptionPDFRepeatHeightTooLarge2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PDF_RepeatHeightTooLarge");
            }
        }
        
        public static string ExceptionPDFRepeatWidthTooLarge2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PDF_RepeatWidthTooLarge");
            }
        }
        
        public static string ExceptionPDFSetFontsFolderPath2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PDF_SetFontsFolderPath");
            }
        }
        
        public static string ExceptionPDFTitleAndTailColumnsWidthTooLarge2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PDF_TitleAndTailColumnsWidthTooLarge");
            }
        }
        
        public static string ExceptionPDFTitleAndTailRowsHeightTooLarge2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_PDF_TitleAndTailRowsHeightTooLarge");
            }
        }
        
        public static string ExceptionPivotAxisForbidden2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_AxisForbidden");
            }
        }
        
        public static string ExceptionPivotCannotClear2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_CannotClear");
            }
        }
        
        public static string ExceptionPivotDataOnly2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_DataOnly");
            }
        }
        
        public static string ExceptionPivotInvalidPivotItemPosition2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_InvalidPivotItemPosition");
            }
        }
        
        public static string ExceptionPivotInvalidRangeWhenAdd2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_InvalidRangeWhenAdd");
            }
        }
        
        public static string ExceptionPivotGroupFieldNotGrouped2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_FieldNotGrouped");
            }
        }
        
        public static string ExceptionPivotGroupOnlySourceField2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_OnlySourceField");
            }
        }
        
        public static string ExceptionPivotGroupCalculatedFieldNotSupported2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_CalculatedFieldNotSupported");
            }
        }
        
        public static string ExceptionPivotGroupFieldWithCalculatedItemsNotSupported2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_FieldWithCalculatedItemsNotSupported");
            }
        }
        
        public static string ExceptionPivotGroupFieldMissingInCache2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_FieldMissingInCache");
            }
        }
        
        public static string ExceptionPivotGroupFieldAlreadyGrouped2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_FieldAlreadyGrouped");
            }
        }
        
        public static string ExceptionPivotGroupDateStartMustBeLessThanEnd2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_DateStartMustBeLessThanEnd");
            }
        }
        
        public static string ExceptionPivotGroupDayIntervalMustBeGreaterThanZero2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_DayIntervalMustBeGreaterThanZero");
            }
        }
        
        public static string ExceptionPivotGroupDayIntervalMustBeWholeNumber2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_DayIntervalMustBeWholeNumber");
            }
        }
        
        public static string ExceptionPivotGroupNumericRangeMustBeFinite2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_NumericRangeMustBeFinite");
            }
        }
        
        public static string ExceptionPivotGroupNumericIntervalMustBeGreaterThanZero2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_NumericIntervalMustBeGreaterThanZero");
            }
        }
        
        public static string ExceptionPivotGroupNumericStartMustBeLessThanEnd2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_NumericStartMustBeLessThanEnd");
            }
        }
        
        public static string ExceptionPivotGroupDiscreteMappingItemCountMismatch2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_DiscreteMappingItemCountMismatch");
            }
        }
        
        public static string ExceptionPivotGroupSelectedItemsAlreadyGrouped2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_SelectedItemsAlreadyGrouped");
            }
        }
        
        public static string ExceptionPivotGroupAtLeastOnePivotItemRequired2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_AtLeastOnePivotItemRequired");
            }
        }
        
        public static string ExceptionPivotGroupOnlyDateField2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_OnlyDateField");
            }
        }
        
        public static string ExceptionPivotGroupDateFieldMustBeDateOnly2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_DateFieldMustBeDateOnly");
            }
        }
        
        public static string ExceptionPivotGroupOnlyNumericField2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_OnlyNumericField");
            }
        }
        
        public static string ExceptionPivotGroupNumericFieldMustBeNumericOnly2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_NumericFieldMustBeNumericOnly");
            }
        }
        
        public static string ExceptionPivotGroupDiscreteItemNotFound2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_DiscreteItemNotFound");
            }
        }
        
        public static string ExceptionPivotGroupAtLeastOneDateUnitRequired2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_AtLeastOneDateUnitRequired");
            }
        }
        
        public static string ExceptionPivotGroupIntervalCreatesTooManyPivotItems2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_IntervalCreatesTooManyPivotItems");
            }
        }
        
        public static string ExceptionPivotGroupStartDateRequiredWhenAutoStartFalse2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_StartDateRequiredWhenAutoStartFalse");
            }
        }
        
        public static string ExceptionPivotGroupEndDateRequiredWhenAutoEndFalse2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_EndDateRequiredWhenAutoEndFalse");
            }
        }
        
        public static string ExceptionPivotGroupStartNumberRequiredWhenAutoStartFalse2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_StartNumberRequiredWhenAutoStartFalse");
            }
        }
        
        public static string ExceptionPivotGroupEndNumberRequiredWhenAutoEndFalse {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_Group_EndNumberRequiredWhenAutoEndFalse");
            }
        }
        
        public static string ExceptionPivotSourceSheetNotFound {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_SourceSheet_NotFound");
            }
        }
        
        public static string ExceptionPivotInvalidSource {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_InvalidSource");
            }
        }
        
        public static string ExceptionPivotNonDataOnly {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_NonDataOnly");
            }
        }
        
        public static string ExceptionPivotNullFieldName {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_NullFieldName");
            }
        }
        
        public static string ExceptionPivotPageOnly {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_PageOnly");
            }
        }
        
        public static string ExceptionPivotRefreshIsDisabled {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_RefreshIsDisabled");
            }
        }
        
        public static string ExceptionPivotStyleNotAvailable {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_StyleNotAvailable");
            }
        }
        
        public static string ExceptionPivotSubtotalLocationInvalidArg {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_SubtotalLocationInvalidArg");
            }
        }
        
        public static string ExceptionPrinterInvalidValue {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Printer_InvalidValue");
            }
        }
        
        public static string ExceptionRangeEmpty {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Range_Empty");
            }
        }
        
        public static string ExceptionRangeInvalid {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Range_Invalid");
            }
        }
        
        public static string ExceptionRangeMultiSelection {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Range_MultiSelection");
            }
        }
        
        public static string ExceptionRangeNumberFormatInvalid {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Range_NumberFormatInvalid");
            }
        }
        
        public static string ExceptionRangeSingleRowOrColumn {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Range_SingleRowOrColumn");
            }
        }
        
        public static string ExceptionRangeJsonMultiRects {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_RangeJson_Multi_Rects");
            }
        }
        
        public static string ExceptionReferenceHasError {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ReferenceHasError");
            }
        }
        
        public static string ExceptionReferenceNoColumn {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ReferenceNoColumn");
            }
        }
        
        public static string ExceptionReferenceNoRow {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ReferenceNoRow");
            }
        }
        
        public static string ExceptionResizeTableNotAlign {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ResizeTable_NotAlign");
            }
        }
        
        public static string ExceptionResizeTableNotIntersect {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ResizeTable_NotIntersect");
            }
        }
        
        public static string ExceptionSelectedItemNotFound {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_SelectedItem_NotFound");
            }
        }
        
        public static string ExceptionSequenceEmpty {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_SequenceEmpty");
            }
        }
        
        public static string ExceptionShapeGetGroupItem {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Shape_GetGroupItem");
            }
        }
        
        public static string ExceptionShapeInvalidConnectionSite {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Shape_InvalidConnectionSite");
            }
        }
        
        public static string ExceptionShapeSize {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Shape_Size");
            }
        }
        
        public static string ExceptionShapeRangeRequireMoreThan1Item {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ShapeRange_RequireMoreThan1Item");
            }
        }
        
        public static string ExceptionShapeRangeRequireMoreThan2Items {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ShapeRange_RequireMoreThan2Items");
            }
        }
        
        public static string ExceptionSheetNotFoundInTargetWorkbook {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_SheetNotFoundInTargetWorkbook");
            }
        }
        
        public static string ExceptionShellFindAfterOutOfRange {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Shell_FindAfterOutOfRange");
            }
        }
        
        public static string ExceptionShellRangeShouldBeCell {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Shell_RangeShouldBeCell");
            }
        }
        
        public static string ExceptionShellWildcardNotSupported {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Shell_WildcardNotSupported");
            }
        }
        
        public static string ExceptionShowDetail {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ShowDetail");
            }
        }
        
        public static string ExceptionSignatureLineCountersignNotSignedFile {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_SignatureLine_CountersignNotSignedFile");
            }
        }
        
        public static string ExceptionSignatureLineInternalError {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_SignatureLine_InternalError");
            }
        }
        
        public static string ExceptionSignatureLineMissingSigOnVisibleSigLine {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_SignatureLine_MissingSigOnVisibleSigLine");
            }
        }
        
        public static string ExceptionSignatureLineSigImageOnInvisibleSigLine {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_SignatureLine_SigImageOnInvisibleSigLine");
            }
        }
        
        public static string ExceptionSignatureLineSigTextOnInvisibleSigLine {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_SignatureLine_SigTextOnInvisibleSigLine");
            }
        }
        
        public static string ExceptionSlicerDulicateName {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_DulicateName");
            }
        }
        
        public static string ExceptionSlicerDuplicateNameCache {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_DuplicateName_Cache");
            }
        }
        
        public static string ExceptionSlicerInvalidCache {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_InvalidCache");
            }
        }
        
        public static string ExceptionSlicerInvalidName {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_InvalidName");
            }
        }
        
        public static string ExceptionSlicerInvalidSize {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_InvalidSize");
            }
        }
        
        public static string ExceptionSlicerInvalidSource {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_InvalidSource");
            }
        }
        
        public static string ExceptionSlicerNoWorksheet {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_NoWorksheet");
            }
        }
        
        public static string ExceptionSlicerNullSource {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_NullSource");
            }
        }
        
        public static string ExceptionSlicerNullSourceName {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_NullSourceName");
            }
        }
        
        public static string ExceptionSlicerPivotFieldMissing {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_PivotFieldMissing");
            }
        }
        
        public static string ExceptionSlicerSourceNameMissing {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_SourceNameMissing");
            }
        }
        
        public static string ExceptionSlicerStyleNotAvailable {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_StyleNotAvailable");
            }
        }
        
        public static string ExceptionSlicerTableColumnMissing {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_TableColumnMissing");
            }
        }
        
        public static string ExceptionSparklineInvalidLocalRange {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Sparkline_InvalidLocalRange");
            }
        }
        
        public static string ExceptionStyleApplyNameStyle {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Style_ApplyNameStyle");
            }
        }
        
        public static string ExceptionStyleCannotRemove {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Style_CannotRemove");
            }
        }
        
        public static string ExceptionStyleInvalidFormat {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Style_InvalidFormat");
            }
        }
        
        public static string ExceptionSyntaxErrorFormula {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_SyntaxErrorFormula");
            }
        }
        
        public static string ExceptionTableAdd {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Table_Add");
            }
        }
        
        public static string ExceptionTableChangeRange {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Table_ChangeRange");
            }
        }
        
        public static string ExceptionTableDeleteRow {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Table_DeleteRow");
            }
        }
        
        public static string ExceptionTableDeleteStyle {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Table_DeleteStyle");
            }
        }
        
        public static string ExceptionTableInvalidStyleName {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Table_InvalidStyleName");
            }
        }
        
        public static string ExceptionSlicerInvalidStyleName {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Slicer_InvalidStyleName");
            }
        }
        
        public static string ExceptionPivotInvalidStyleName {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Pivot_InvalidStyleName");
            }
        }
        
        public static string ExceptionTableRemoveBuildinStyle {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Table_RemoveBuildinStyle");
            }
        }
        
        public static string ExceptionTableShowHeaderOutOfRange {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Table_ShowHeader_OutOfRange");
            }
        }
        
        public static string ExceptionTableTableStyleNameIsNull {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Table_TableStyleNameIsNull");
            }
        }
        
        public static string ExceptionTableWrongColumn {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Table_WrongColumn");
            }
        }
        
        public static string ExceptionTableWrongStyleName {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Table_WrongStyleName");
            }
        }
        
        public static string ExceptionThemeInvalidName {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Theme_InvalidName");
            }
        }
        
        public static string ExceptionUnsupportedImageType {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_Unsupported_ImageType");
            }
        }
        
        public static string ExceptionValueInfinite {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ValueInfinite");
            }
        }
        
        public static string ExceptionValueNaN {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_ValueNaN");
            }
        }
        
        public static string ExceptionVerticalPageBreaksLimits {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_VerticalPageBreaks_Limits");
            }
        }
        
        public static string ExceptionWorksheetCollectionTooSmall {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_WorksheetCollectionTooSmall");
            }
        }
        
        public static string ExceptionWorksheetNotExists {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_WorksheetNotExists");
            }
        }
        
        public static string ExceptionWorksheetNotFound {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_WorksheetNotFound");
            }
        }
        
        public static string ExceptionWritePasswordTooLong {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_WritePassword_TooLong");
            }
        }
        
        public static string ExceptionWriteReservedByInvalid {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_WriteReservedBy_Invalid");
            }
        }
        
        public static string ExceptionWrongTypeCFFromJson {
            get {
                return ResourceStrings.resourceLookup.GetString("Exception_WrongType_CF_FromJson");
            }
        }
        
        public static string ImageWatermarkEvaluationLicense2 {
            get {
                return ResourceStrings.resourceLookup.GetString("ImageWatermark_EvaluationLicense");
            }
        }
        
        public static string ImageWatermarkEvaluationLicenseExpired2 {
            get {
                return ResourceStrings.resourceLookup.GetString("ImageWatermark_EvaluationLicenseExpired");
            }
        }
        
        public static string ImageWatermarkNoLicense2 {
            get {
                return ResourceStrings.resourceLookup.GetString("ImageWatermark_NoLicense");
            }
        }
        
        public static string ImageWatermarkProductLicenseExpired2 {
            get {
                return ResourceStrings.resourceLookup.GetString("ImageWatermark_ProductLicenseExpired");
            }
        }
        
        public static string LicenseNoLicenseOpenSaveCountError2 {
            get {
                return ResourceStrings.resourceLookup.GetString("License_NoLicenseOpenSaveCountError");
            }
        }
        
        public static string OutlineGrandTotalAverage2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_GrandTotal_Average");
            }
        }
        
        public static string OutlineGrandTotalCount2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_GrandTotal_Count");
            }
        }
        
        public static string OutlineGrandTotalCountNums2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_GrandTotal_CountNums");
            }
        }
        
        public static string OutlineGrandTotalMax2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_GrandTotal_Max");
            }
        }
        
        public static string OutlineGrandTotalMin2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_GrandTotal_Min");
            }
        }
        
        public static string OutlineGrandTotalProduct2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_GrandTotal_Product");
            }
        }
        
        public static string OutlineGrandTotalStdDev2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_GrandTotal_StdDev");
            }
        }
        
        public static string OutlineGrandTotalStdDevp2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_GrandTotal_StdDevp");
            }
        }
        
        public static string OutlineGrandTotalSum2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_GrandTotal_Sum");
            }
        }
        
        public static string OutlineGrandTotalVar2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_GrandTotal_Var");
            }
        }
        
        public static string OutlineGrandTotalVarp2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_GrandTotal_Varp");
            }
        }
        
        public static string OutlineSubtotalAverage2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_Subtotal_Average");
            }
        }
        
        public static string OutlineSubtotalCount2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_Subtotal_Count");
            }
        }
        
        public static string OutlineSubtotalCountNums2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_Subtotal_CountNums");
            }
        }
        
        public static string OutlineSubtotalMax2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_Subtotal_Max");
            }
        }
        
        public static string OutlineSubtotalMin2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_Subtotal_Min");
            }
        }
        
        public static string OutlineSubtotalProduct2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_Subtotal_Product");
            }
        }
        
        public static string OutlineSubtotalStdDev2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_Subtotal_StdDev");
            }
        }
        
        public static string OutlineSubtotalStdDevp2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_Subtotal_StdDevp");
            }
        }
        
        public static string OutlineSubtotalSum2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_Subtotal_Sum");
            }
        }
        
        public static string OutlineSubtotalVar2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_Subtotal_Var");
            }
        }
        
        public static string OutlineSubtotalVarp2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Outline_Subtotal_Varp");
            }
        }
        
        public static string PDFWatermarkEvaluationLicense {
            get {
                return ResourceStrings.resourceLookup.GetString("PDFWatermark_EvaluationLicense");
            }
        }
        
        public static string PDFWatermarkEvaluationLicenseExpired {
            get {
                return ResourceStrings.resourceLookup.GetString("PDFWatermark_EvaluationLicenseExpired");
            }
        }
        
        public static string PDFWatermarkNoLicense {
            get {
                return ResourceStrings.resourceLookup.GetString("PDFWatermark_NoLicense");
            }
        }
        
        public static string PDFWatermarkProductLicenseExpired {
            get {
                return ResourceStrings.resourceLookup.GetString("PDFWatermark_ProductLicenseExpired");
            }
        }
        
        public static string PivotBlank2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Pivot_Blank");
            }
        }
        
        public static string PivotCircularReference2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Pivot_CircularReference");
            }
        }
        
        public static string PivotColumnLabels2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Pivot_ColumnLabels");
            }
        }
        
        public static string PivotDateGroupDayFormat2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Pivot_DateGroup_DayFormat");
            }
        }
        
        public static string PivotDateGroupHourFormat2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Pivot_DateGroup_HourFormat");
            }
        }
        
        public static string PivotDateGroupMonthFormat2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Pivot_DateGroup_MonthFormat");
            }
        }
        
        public static string PivotDateGroupQuarterFormat2 {
            get {
                return ResourceStrings.resourceLookup.GetString("Pivot_DateGroup_QuarterFormat");
            }
        }
    }
}
