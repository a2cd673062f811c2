namespace GrapeCity.Documents.Excel.Resources
{
    internal static partial class LocalizedMessages
    {
        // Many callers read the messages under short names (a, b, ..., aa, ab, ...). Those are the
        // message properties named in order, one name for each message key taken in the
        // case-insensitive order of the keys (C# keywords such as "do" skipped), over the keys of
        // the first message list (the later block of GrapeCity.Documents.Excel.Resources.cs, all
        // but DefaultPictureDisplayText, is not part of that list; one key between
        // Exception_DefinedName_TableName and Exception_Drawing_SameAxis is not either). Each one
        // here reads the entry its position names.
        public static string k => resourceLookup.GetString("Exception_CalculatedFieldOrientation");

        public static string o => resourceLookup.GetString("Exception_Comment_AddFail");

        public static string p => resourceLookup.GetString("Exception_CommentThreaded_AlreadyExistWhenAdding");

        public static string q => resourceLookup.GetString("Exception_CommentThreaded_ModifyWhenResolved");

        public static string v => resourceLookup.GetString("Exception_Core_KeyExist");

        public static string aa => resourceLookup.GetString("Exception_Data_CanNotOperateOnMultipleRuns");

        public static string ae => resourceLookup.GetString("Exception_DataValidation_AlreadHasValidation");

        public static string af => resourceLookup.GetString("Exception_DataValidation_HasNoValidationCell");

        public static string ag => resourceLookup.GetString("Exception_DataValidation_MultipleValidation");

        public static string ah => resourceLookup.GetString("Exception_DataValidation_NoValidation");

        public static string ai => resourceLookup.GetString("Exception_DefinedName_TableName");

        public static string bh => resourceLookup.GetString("Exception_Drawing_SameAxis");

        public static string bm => resourceLookup.GetString("Exception_Encrypt_Fail");

        public static string bn => resourceLookup.GetString("Exception_Encrypt_InvalidPassword");

        public static string br => resourceLookup.GetString("Exception_Filter_ColumnIsOutOfRange");

        public static string bu => resourceLookup.GetString("Exception_Filter_NoFilter");

        public static string bz => resourceLookup.GetString("Exception_Formula_DuplicateName");

        public static string cd => resourceLookup.GetString("Exception_Formula_NameExists");

        public static string ck => resourceLookup.GetString("Exception_InvalidArgument");

        public static string cl => resourceLookup.GetString("Exception_InvalidArgument_Duplicate");

        public static string cm => resourceLookup.GetString("Exception_InvalidArgument_DuplicateName");

        public static string co => resourceLookup.GetString("Exception_InvalidCast_Int");

        public static string cp => resourceLookup.GetString("Exception_InvalidCast_Number");

        public static string cv => resourceLookup.GetString("Exception_InvalidOperation");

        public static string cw => resourceLookup.GetString("Exception_InvalidOperation_Selection_Mixed");

        public static string cx => resourceLookup.GetString("Exception_InvalidOperation_Selection_Overlapping");

        public static string cz => resourceLookup.GetString("Exception_InvalidOperation_TableDamagedWhenBinding");

        public static string da => resourceLookup.GetString("Exception_InvalidPageNumberOrPageCountFunction");

        public static string dh => resourceLookup.GetString("Exception_Json_InvalidColorString");

        public static string di => resourceLookup.GetString("Exception_Json_InvalidImageFormat");

        public static string dj => resourceLookup.GetString("Exception_Json_InvalidState");

        public static string dm => resourceLookup.GetString("Exception_license_CreateWorkbook_EvaluationLicense");

        public static string dn => resourceLookup.GetString("Exception_license_CreateWorkbook_NoLicense");

        public static string dp => resourceLookup.GetString("Exception_license_CreateWorkbook_ProductLicense");

        public static string dq => resourceLookup.GetString("Exception_License_InvalidKey");

        public static string dr => resourceLookup.GetString("Exception_License_InvalidVersion");

        public static string ds => resourceLookup.GetString("Exception_license_Open_EvaluationLicense");

        public static string dt => resourceLookup.GetString("Exception_license_Open_NoLicense");

        public static string du => resourceLookup.GetString("Exception_license_Open_ProductLicense");

        public static string dv => resourceLookup.GetString("Exception_NameSyntaxError");

        public static string dw => resourceLookup.GetString("Exception_NegativeArgument");

        public static string dz => resourceLookup.GetString("Exception_NotSupport_Decrypt");

        public static string ea => resourceLookup.GetString("Exception_NotSupportCalculatedItem");

        public static string ed => resourceLookup.GetString("Exception_NotSupported_Value");

        public static string ee => resourceLookup.GetString("Exception_NoVisibleSheet");

        public static string ef => resourceLookup.GetString("Exception_NullArgument");

        public static string eh => resourceLookup.GetString("Exception_Open_NotSupportedFormat");

        public static string el => resourceLookup.GetString("Exception_OutOfRange");

        public static string em => resourceLookup.GetString("Exception_OutOfRange_ColumnWidth");

        public static string en => resourceLookup.GetString("Exception_OutOfRange_ColumnWidthPixels");

        public static string fe => resourceLookup.GetString("Exception_Pivot_CannotClear");

        public static string ff => resourceLookup.GetString("Exception_Pivot_DataOnly");

        public static string fr => resourceLookup.GetString("Exception_Range_Empty");

        public static string fs => resourceLookup.GetString("Exception_Range_Invalid");

        public static string gg => resourceLookup.GetString("Exception_Shape_Size");

        public static string gn => resourceLookup.GetString("Exception_ShowDetail");

        public static string gt => resourceLookup.GetString("Exception_Slicer_DulicateName");

        public static string gu => resourceLookup.GetString("Exception_Slicer_DuplicateName_Cache");

        public static string gv => resourceLookup.GetString("Exception_Slicer_InvalidCache");

        public static string gw => resourceLookup.GetString("Exception_Slicer_InvalidName");

        public static string gx => resourceLookup.GetString("Exception_Slicer_InvalidSize");

        public static string gy => resourceLookup.GetString("Exception_Slicer_InvalidSource");

        public static string gz => resourceLookup.GetString("Exception_Slicer_NoWorksheet");
    }
}
