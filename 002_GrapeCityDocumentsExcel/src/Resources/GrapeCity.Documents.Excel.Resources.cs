/*
 * Maps fixed resource keys to localized strings for exception messages, watermark and license
 * notices, outline and pivot labels, signature lines, worksheet checks, formula error results and
 * table item names. Every value comes from one shared object, resourceLookup. Its GetString is
 * called either with only a key or with a key and a CultureInfo. Each key has two members that use
 * the identical key string: a read-only property ending in Text that passes no culture, and a Get
 * method that takes a CultureInfo. GetResourceValue and GetResourceValueForCulture accept any key
 * string, and nothing is cached, checked or altered on the way back.
 */
namespace GrapeCity.Documents.Excel.Resources
{
    using System.Resources;

    internal static partial class LocalizedMessages {
        
        /// <summary>
        /// Each read calls resourceLookup.GetString with the key alone, so resourceLookup decides
        /// which culture is used. The string is fetched again on every access and is never stored
        /// in this class. GetSlicerInvalidStyleName is the culture-specific twin and repeats the
        /// same "Exception_Slicer_InvalidStyleName" literal. If the key is renamed in the resource
        /// data, both literals must change together, or one of the two members stops finding its
        /// text.
        /// </summary>
        public static string SlicerInvalidStyleNameText {
            get {
                // The global::-qualified path pins the call to this class's resourceLookup member
                // even if a nested scope also declared something named GrapeCity or
                // LocalizedMessages. Every member in the class uses this same fully qualified
                // form.
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Slicer_InvalidStyleName");
            }
        }
        
        /// <summary>
        /// In this run of Exception_ keys, the member name drops the "Exception_" prefix and the
        /// underscores. For example, "Exception_Pivot_InvalidStyleName" becomes
        /// PivotInvalidStyleNameText, and the trailing Text marks the parameterless property form.
        /// </summary>
        public static string PivotInvalidStyleNameText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Pivot_InvalidStyleName");
            }
        }
        
        /// <summary>
        /// The member keeps the spelling "Buildin" exactly as the key has it. A text search for the
        /// key therefore finds both this property and GetTableRemoveBuildinStyle.
        /// </summary>
        public static string TableRemoveBuildinStyleText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Table_RemoveBuildinStyle");
            }
        }
        
        /// <summary>
        /// This key has four underscore-separated segments,
        /// "Exception_Table_ShowHeader_OutOfRange". The name drops the "Exception_" prefix and
        /// joins the rest, so the member name alone does not show where the key's underscores fall;
        /// copy the key from the literal.
        /// </summary>
        public static string TableShowHeaderOutOfRangeText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Table_ShowHeader_OutOfRange");
            }
        }
        
        /// <summary>
        /// The Table entries from TableRemoveBuildinStyleText through TableWrongStyleNameText all
        /// sit under the "Exception_Table_" prefix. They contain no throw statements. They only
        /// hand back text, and any exception is built by whoever reads them.
        /// </summary>
        public static string TableStyleNameIsNullText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Table_TableStyleNameIsNull");
            }
        }
        
        /// <summary>
        /// "Exception_Table_WrongColumn" and "Exception_Table_WrongStyleName" are separate keys.
        /// Reading the wrong one gives a message about the other condition, with no error raised
        /// here.
        /// </summary>
        public static string TableWrongColumnText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Table_WrongColumn");
            }
        }
        
        public static string TableWrongStyleNameText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Table_WrongStyleName");
            }
        }
        
        /// <summary>
        /// "Exception_Theme_InvalidName" is the only key in the class with a Theme segment.
        /// GetThemeInvalidName fetches it for an explicit culture.
        /// </summary>
        public static string ThemeInvalidNameText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Theme_InvalidName");
            }
        }
        
        /// <summary>
        /// The key keeps the words in the order "Unsupported_ImageType", and the member name
        /// follows that order as UnsupportedImageTypeText.
        /// </summary>
        public static string UnsupportedImageTypeText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Unsupported_ImageType");
            }
        }
        
        /// <summary>
        /// ValueInfiniteText and ValueNaNText read two distinct keys, "Exception_ValueInfinite" and
        /// "Exception_ValueNaN". A caller that separates an infinite value from NaN must read the
        /// member that matches its case; the two do not share text.
        /// </summary>
        public static string ValueInfiniteText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_ValueInfinite");
            }
        }
        
        public static string ValueNaNText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_ValueNaN");
            }
        }
        
        /// <summary>
        /// "Exception_VerticalPageBreaks_Limits" keeps an underscore before Limits, which the
        /// member name removes. The culture-taking form is GetVerticalPageBreaksLimits.
        /// </summary>
        public static string VerticalPageBreaksLimitsText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_VerticalPageBreaks_Limits");
            }
        }
        
        /// <summary>
        /// The three worksheet exceptions use separate keys:
        /// "Exception_WorksheetCollectionTooSmall", "Exception_WorksheetNotExists" and
        /// "Exception_WorksheetNotFound". Choosing NotExists or NotFound selects different resource
        /// entries, even though the names are close.
        /// </summary>
        public static string WorksheetCollectionTooSmallText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_WorksheetCollectionTooSmall");
            }
        }
        
        public static string WorksheetNotExistsText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_WorksheetNotExists");
            }
        }
        
        /// <summary>
        /// This key differs from the previous one only in its last word ("NotFound" against
        /// "NotExists"). Copying one literal over the other would still compile, so check both
        /// literals when editing either member.
        /// </summary>
        public static string WorksheetNotFoundText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_WorksheetNotFound");
            }
        }
        
        /// <summary>
        /// "Exception_WritePassword_TooLong" and the "Exception_WriteReservedBy_Invalid" key that
        /// follows are the only Write-prefixed keys here. Their culture-taking twins are
        /// GetWritePasswordTooLong and GetWriteReservedByInvalid.
        /// </summary>
        public static string WritePasswordTooLongText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_WritePassword_TooLong");
            }
        }
        
        public static string WriteReservedByInvalidText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_WriteReservedBy_Invalid");
            }
        }
        
        /// <summary>
        /// In the key, the segment is upper case ("Exception_WrongType_CF_FromJson"), while the
        /// member name uses "Cf". When searching resource data, use the key's spelling, not the
        /// member's.
        /// </summary>
        public static string WrongTypeCfFromJsonText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_WrongType_CF_FromJson");
            }
        }
        
        /// <summary>
        /// This starts the "ImageWatermark_" set of four keys: EvaluationLicense,
        /// EvaluationLicenseExpired, NoLicense and ProductLicenseExpired. The same four suffixes
        /// recur under "PDFWatermark_" and "Watermark_". A new state added to one set does not
        /// appear in the other two unless keys and members are added there as well.
        /// </summary>
        public static string ImageWatermarkEvaluationLicenseText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("ImageWatermark_EvaluationLicense");
            }
        }
        
        /// <summary>
        /// EvaluationLicenseExpired and ProductLicenseExpired are separate keys in each watermark
        /// set. A caller picks one by which license condition it is reporting, so the two must not
        /// be swapped.
        /// </summary>
        public static string ImageWatermarkEvaluationLicenseExpiredText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("ImageWatermark_EvaluationLicenseExpired");
            }
        }
        
        public static string ImageWatermarkNoLicenseText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("ImageWatermark_NoLicense");
            }
        }
        
        public static string ImageWatermarkProductLicenseExpiredText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("ImageWatermark_ProductLicenseExpired");
            }
        }
        
        /// <summary>
        /// "License_NoLicenseOpenSaveCountError" is a different key from
        /// "Watermark_NoLicense_ExceedSaveNumber", read by WatermarkNoLicenseExceedSaveNumberText.
        /// Changing the text of one leaves the other untouched.
        /// </summary>
        public static string LicenseNoLicenseOpenSaveCountErrorText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("License_NoLicenseOpenSaveCountError");
            }
        }
        
        /// <summary>
        /// This starts the "Outline_GrandTotal_" set of eleven keys: Average, Count, CountNums,
        /// Max, Min, Product, StdDev, StdDevp, Sum, Var and Varp. The "Outline_Subtotal_" set uses
        /// the same suffixes in the same order. So for an aggregate name such as Sum, the
        /// grand-total key is "Outline_GrandTotal_Sum" and the subtotal key is
        /// "Outline_Subtotal_Sum".
        /// </summary>
        public static string OutlineGrandTotalAverageText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Average");
            }
        }
        
        public static string OutlineGrandTotalCountText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Count");
            }
        }
        
        /// <summary>
        /// The outline keys spell this aggregate as "CountNums", while the pivot set spells it
        /// "Pivot_Fun_CountNumbers". A key built by swapping "Outline_GrandTotal_" for "Pivot_Fun_"
        /// would therefore match for Sum but not for this one.
        /// </summary>
        public static string OutlineGrandTotalCountNumsText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_CountNums");
            }
        }
        
        public static string OutlineGrandTotalMaxText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Max");
            }
        }
        
        public static string OutlineGrandTotalMinText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Min");
            }
        }
        
        public static string OutlineGrandTotalProductText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Product");
            }
        }
        
        public static string OutlineGrandTotalStdDevText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_StdDev");
            }
        }
        
        /// <summary>
        /// "StdDevp" and "Varp" end in a lower-case p in both key and member name, next to "StdDev"
        /// and "Var". Each of the four has its own key, so the p and non-p forms can carry
        /// different text.
        /// </summary>
        public static string OutlineGrandTotalStdDevpText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_StdDevp");
            }
        }
        
        public static string OutlineGrandTotalSumText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Sum");
            }
        }
        
        public static string OutlineGrandTotalVarText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Var");
            }
        }
        
        public static string OutlineGrandTotalVarpText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Varp");
            }
        }
        
        /// <summary>
        /// This starts the "Outline_Subtotal_" set, which mirrors the grand-total set entry for
        /// entry. For example, OutlineSubtotalAverageText reads "Outline_Subtotal_Average", and
        /// OutlineGrandTotalAverageText reads "Outline_GrandTotal_Average".
        /// </summary>
        public static string OutlineSubtotalAverageText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Average");
            }
        }
        
        public static string OutlineSubtotalCountText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Count");
            }
        }
        
        /// <summary>
        /// As in the grand-total set, the suffix here is "CountNums". GetOutlineSubtotalCountNums
        /// uses the same literal.
        /// </summary>
        public static string OutlineSubtotalCountNumsText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_CountNums");
            }
        }
        
        public static string OutlineSubtotalMaxText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Max");
            }
        }
        
        public static string OutlineSubtotalMinText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Min");
            }
        }
        
        public static string OutlineSubtotalProductText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Product");
            }
        }
        
        public static string OutlineSubtotalStdDevText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_StdDev");
            }
        }
        
        public static string OutlineSubtotalStdDevpText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_StdDevp");
            }
        }
        
        public static string OutlineSubtotalSumText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Sum");
            }
        }
        
        public static string OutlineSubtotalVarText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Var");
            }
        }
        
        public static string OutlineSubtotalVarpText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Varp");
            }
        }
        
        /// <summary>
        /// The key prefix is written "PDFWatermark_" in capitals, while the member names use "Pdf".
        /// A search for "PdfWatermark" in resource data will not find these keys.
        /// </summary>
        public static string PdfWatermarkEvaluationLicenseText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("PDFWatermark_EvaluationLicense");
            }
        }
        
        public static string PdfWatermarkEvaluationLicenseExpiredText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("PDFWatermark_EvaluationLicenseExpired");
            }
        }
        
        /// <summary>
        /// The PDF set has the same four suffixes as the image and general watermark sets. For
        /// example, "PDFWatermark_NoLicense" sits beside "ImageWatermark_NoLicense" and
        /// "Watermark_NoLicense", and each has its own text.
        /// </summary>
        public static string PdfWatermarkNoLicenseText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("PDFWatermark_NoLicense");
            }
        }
        
        public static string PdfWatermarkProductLicenseExpiredText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("PDFWatermark_ProductLicenseExpired");
            }
        }
        
        /// <summary>
        /// This starts the "Pivot_" keys. Some are labels (Blank, ColumnLabels, RowLabels,
        /// GrandTotal, Values) and some read like conditions (CircularReference, FieldNameExist,
        /// FormulaNotSupport). Each property returns only the stored string, so whether it ends up
        /// as a label or an error message is up to the reader.
        /// </summary>
        public static string PivotBlankText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Blank");
            }
        }
        
        public static string PivotCircularReferenceText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_CircularReference");
            }
        }
        
        public static string PivotColumnLabelsText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_ColumnLabels");
            }
        }
        
        /// <summary>
        /// "Pivot_FieldNameExist" and "Pivot_FormulaNotSupport" keep the shortened verb forms in
        /// both key and member name. Use them as written when searching.
        /// </summary>
        public static string PivotFieldNameExistText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_FieldNameExist");
            }
        }
        
        public static string PivotFormulaNotSupportText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_FormulaNotSupport");
            }
        }
        
        /// <summary>
        /// This starts the "Pivot_Fun_" set of eleven aggregate names: Average, Count,
        /// CountNumbers, Max, Min, Product, StdDev, StdDevp, Sum, Var and Varp. Apart from
        /// CountNumbers, the suffixes match the two outline sets.
        /// </summary>
        public static string PivotFunAverageText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Average");
            }
        }
        
        public static string PivotFunCountText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Count");
            }
        }
        
        /// <summary>
        /// This is the one pivot suffix that differs from the outline sets ("CountNumbers" against
        /// "CountNums"). Code that maps one aggregate to all three prefixes has to treat this entry
        /// separately.
        /// </summary>
        public static string PivotFunCountNumbersText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_CountNumbers");
            }
        }
        
        public static string PivotFunMaxText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Max");
            }
        }
        
        public static string PivotFunMinText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Min");
            }
        }
        
        public static string PivotFunProductText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Product");
            }
        }
        
        public static string PivotFunStdDevText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_StdDev");
            }
        }
        
        public static string PivotFunStdDevpText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_StdDevp");
            }
        }
        
        public static string PivotFunSumText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Sum");
            }
        }
        
        public static string PivotFunVarText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Var");
            }
        }
        
        public static string PivotFunVarpText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Varp");
            }
        }
        
        /// <summary>
        /// Five keys combine pivot item, function, field and total pieces: "Pivot_FunOfFieldName",
        /// "Pivot_ItemDataFieldName", "Pivot_ItemFun", "Pivot_ItemFunOfFieldName" and
        /// "Pivot_TotalDataFieldName". Each is a plain key lookup with no formatting done here. Any
        /// composition of the returned text with field or item names happens in the caller.
        /// </summary>
        public static string PivotFunOfFieldNameText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_FunOfFieldName");
            }
        }
        
        /// <summary>
        /// "Pivot_GrandTotal" is separate from both "Outline_GrandTotal_" keys. Changing the pivot
        /// wording does not affect outline output, and the reverse is also true.
        /// </summary>
        public static string PivotGrandTotalText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_GrandTotal");
            }
        }
        
        public static string PivotItemDataFieldNameText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_ItemDataFieldName");
            }
        }
        
        public static string PivotItemFunText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_ItemFun");
            }
        }
        
        public static string PivotItemFunOfFieldNameText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_ItemFunOfFieldName");
            }
        }
        
        /// <summary>
        /// "Pivot_ItemTotal" is different from "Pivot_GrandTotal" and from
        /// "Func_GroupPivotBy_Total". These are three independent entries with "Total" in the name.
        /// </summary>
        public static string PivotItemTotalText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_ItemTotal");
            }
        }
        
        public static string PivotRowLabelsText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_RowLabels");
            }
        }
        
        public static string PivotTotalDataFieldNameText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_TotalDataFieldName");
            }
        }
        
        /// <summary>
        /// "Pivot_Values" differs from "Func_GroupPivotBy_Value" in both prefix and plural form.
        /// They are separate entries, and GetPivotValues and GetFuncGroupPivotByValue read them per
        /// culture.
        /// </summary>
        public static string PivotValuesText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Values");
            }
        }
        
        /// <summary>
        /// "Shape_RangeNotInSameSheet" is the only key here with a Shape prefix.
        /// GetShapeRangeNotInSameSheet is its culture-taking form.
        /// </summary>
        public static string ShapeRangeNotInSameSheetText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Shape_RangeNotInSameSheet");
            }
        }
        
        /// <summary>
        /// The two "ShowValueAs_" keys differ only in their last word, BaseField or BaseItem. Each
        /// has its own property and Get method.
        /// </summary>
        public static string ShowValueAsNotSupportSetBaseFieldText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("ShowValueAs_NotSupportSetBaseField");
            }
        }
        
        public static string ShowValueAsNotSupportSetBaseItemText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("ShowValueAs_NotSupportSetBaseItem");
            }
        }
        
        /// <summary>
        /// The "Signature_" prefix covers three keys: AttemptsToDeleteNotSigned,
        /// CannotCountersignInDigitalSignatureOnlyMode and UnableToAddSignatureLine. The separate
        /// "SignatureLine_" prefix that follows covers InvalidSignature, RecoverableSignature and
        /// Signer. Both prefixes must be searched to find every signature-related string.
        /// </summary>
        public static string SignatureAttemptsToDeleteNotSignedText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Signature_AttemptsToDeleteNotSigned");
            }
        }
        
        public static string SignatureCannotCountersignInDigitalSignatureOnlyModeText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Signature_CannotCountersignInDigitalSignatureOnlyMode");
            }
        }
        
        public static string SignatureUnableToAddSignatureLineText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Signature_UnableToAddSignatureLine");
            }
        }
        
        /// <summary>
        /// Member names under the "SignatureLine_" prefix start with SignatureLine, so
        /// SignatureLineSignerText reads "SignatureLine_Signer". By contrast,
        /// SignatureUnableToAddSignatureLineText reads a "Signature_" key.
        /// </summary>
        public static string SignatureLineInvalidSignatureText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("SignatureLine_InvalidSignature");
            }
        }
        
        public static string SignatureLineRecoverableSignatureText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("SignatureLine_RecoverableSignature");
            }
        }
        
        public static string SignatureLineSignerText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("SignatureLine_Signer");
            }
        }
        
        /// <summary>
        /// "Slicer_EmptyItem" has no "Exception_" prefix, unlike
        /// "Exception_Slicer_InvalidStyleName" read by SlicerInvalidStyleNameText. The two slicer
        /// strings live under different key patterns.
        /// </summary>
        public static string SlicerEmptyItemText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Slicer_EmptyItem");
            }
        }
        
        /// <summary>
        /// The key is "TheOffsetedRangeExceedOutOfTheWorksheetBoundary", which contains words the
        /// member name lacks ("The", "Out", "Of", a second "The"). Because the member name cannot
        /// be turned back into the key, copy the literal when looking the entry up.
        /// GetOffsetedRangeExceedWorksheetBoundary repeats it.
        /// </summary>
        public static string OffsetedRangeExceedWorksheetBoundaryText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("TheOffsetedRangeExceedOutOfTheWorksheetBoundary");
            }
        }
        
        /// <summary>
        /// This starts the "Watermark_" set of six keys: the four license suffixes shared with the
        /// image and PDF sets, plus "NoLicense_ExceedSaveNumber" and "WorksheetName". The last two
        /// have no image or PDF counterparts among these members.
        /// </summary>
        public static string WatermarkEvaluationLicenseText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Watermark_EvaluationLicense");
            }
        }
        
        public static string WatermarkEvaluationLicenseExpiredText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Watermark_EvaluationLicenseExpired");
            }
        }
        
        public static string WatermarkNoLicenseText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Watermark_NoLicense");
            }
        }
        
        /// <summary>
        /// The key has an extra underscore inside it ("Watermark_NoLicense_ExceedSaveNumber"). It
        /// therefore starts with the same text as the plain "Watermark_NoLicense" key but is a
        /// separate entry.
        /// </summary>
        public static string WatermarkNoLicenseExceedSaveNumberText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Watermark_NoLicense_ExceedSaveNumber");
            }
        }
        
        public static string WatermarkProductLicenseExpiredText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Watermark_ProductLicenseExpired");
            }
        }
        
        /// <summary>
        /// "Watermark_WorksheetName" sits in the watermark set but names a worksheet rather than a
        /// license state. It is looked up the same way as every other key.
        /// </summary>
        public static string WatermarkWorksheetNameText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Watermark_WorksheetName");
            }
        }
        
        /// <summary>
        /// "Word_At" is the only key with a Word prefix. The property returns that single entry,
        /// and GetWordAt returns it for a chosen culture.
        /// </summary>
        public static string WordAtText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Word_At");
            }
        }
        
        /// <summary>
        /// The three "WorkbookReference_" keys are FileUriNotSupported, UriNoFileName and
        /// UriNoHost. Each has its own property and Get method, so every condition has independent
        /// text.
        /// </summary>
        public static string WorkbookReferenceFileUriNotSupportedText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("WorkbookReference_FileUriNotSupported");
            }
        }
        
        public static string WorkbookReferenceUriNoFileNameText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("WorkbookReference_UriNoFileName");
            }
        }
        
        public static string WorkbookReferenceUriNoHostText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("WorkbookReference_UriNoHost");
            }
        }
        
        /// <summary>
        /// Unlike the earlier Exception_ entries, this member keeps "Exception" in its name
        /// (ExceptionInvalidDataFieldText for "Exception_InvalidDataField"). Searching the member
        /// list for "InvalidDataField" alone finds it, but "PivotInvalid" or similar patterns do
        /// not.
        /// </summary>
        public static string ExceptionInvalidDataFieldText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_InvalidDataField");
            }
        }
        
        /// <summary>
        /// "Pivot_PageFieldAll" and "Pivot_PageFieldMultipleItems" are two separate keys. Each has
        /// a matching Get method for an explicit culture.
        /// </summary>
        public static string PivotPageFieldAllText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_PageFieldAll");
            }
        }
        
        public static string PivotPageFieldMultipleItemsText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_PageFieldMultipleItems");
            }
        }
        
        /// <summary>
        /// This starts the "Worksheet_" set of five keys: InvalidRowColCount, NullRowColCount,
        /// NegativeRowColCount, RangeOutOfRowColCount and InvalidArea. These keys have no
        /// "Exception_" prefix, unlike "Exception_WorksheetNotFound" and its neighbours, so the two
        /// worksheet groups follow different key patterns.
        /// </summary>
        public static string WorksheetInvalidRowColCountText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Worksheet_InvalidRowColCount");
            }
        }
        
        /// <summary>
        /// Null, negative, invalid and out-of-range row or column counts each have their own key. A
        /// caller validating counts reads the member that matches the failing check, and no shared
        /// fallback text is picked here.
        /// </summary>
        public static string WorksheetNullRowColCountText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Worksheet_NullRowColCount");
            }
        }
        
        public static string WorksheetNegativeRowColCountText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Worksheet_NegativeRowColCount");
            }
        }
        
        public static string WorksheetRangeOutOfRowColCountText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Worksheet_RangeOutOfRowColCount");
            }
        }
        
        public static string WorksheetInvalidAreaText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Worksheet_InvalidArea");
            }
        }
        
        /// <summary>
        /// The four "Func_GroupPivotBy_" keys are RowField, ColumnField, Value and Total. They are
        /// independent of the "Pivot_" keys with similar words, such as "Pivot_RowLabels" and
        /// "Pivot_ColumnLabels".
        /// </summary>
        public static string FuncGroupPivotByRowFieldText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Func_GroupPivotBy_RowField");
            }
        }
        
        public static string FuncGroupPivotByColumnFieldText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Func_GroupPivotBy_ColumnField");
            }
        }
        
        public static string FuncGroupPivotByValueText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Func_GroupPivotBy_Value");
            }
        }
        
        public static string FuncGroupPivotByTotalText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Func_GroupPivotBy_Total");
            }
        }
        
        /// <summary>
        /// "Func_Lambda_Name_As_Custom" splits every word with an underscore, while the member name
        /// joins them. The literal is the reliable search term.
        /// </summary>
        public static string FuncLambdaNameAsCustomText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Func_Lambda_Name_As_Custom");
            }
        }
        
        /// <summary>
        /// "Formula_UserDefined_ImageFunctionAsArgument" is separate from the
        /// "Formula_CalculationResult_" set that follows.
        /// GetFormulaUserDefinedImageFunctionAsArgument reads it per culture.
        /// </summary>
        public static string FormulaUserDefinedImageFunctionAsArgumentText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_UserDefined_ImageFunctionAsArgument");
            }
        }
        
        /// <summary>
        /// The key "DefaultPictureDisplayText" already ends in Text and has no prefix. Adding the
        /// usual Text suffix gives the doubled DefaultPictureDisplayTextText member name.
        /// </summary>
        public static string DefaultPictureDisplayTextText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("DefaultPictureDisplayText");
            }
        }
        
        /// <summary>
        /// This starts the "Formula_CalculationResult_" set of seven keys. The middle segment is
        /// upper case in the key (VALUE, REF, NUM, SPILL, BUSY, CONNECT, BLOCKED) and Pascal case
        /// in the member name. For example, FormulaCalculationResultValueErrorText reads
        /// "Formula_CalculationResult_VALUEError", so use the key's casing when editing resource
        /// data.
        /// </summary>
        public static string FormulaCalculationResultValueErrorText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_VALUEError");
            }
        }
        
        public static string FormulaCalculationResultRefErrorText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_REFError");
            }
        }
        
        public static string FormulaCalculationResultNumErrorText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_NUMError");
            }
        }
        
        public static string FormulaCalculationResultSpillErrorText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_SPILLError");
            }
        }
        
        public static string FormulaCalculationResultBusyErrorText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_BUSYError");
            }
        }
        
        public static string FormulaCalculationResultConnectErrorText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_CONNECTError");
            }
        }
        
        public static string FormulaCalculationResultBlockedErrorText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_BLOCKEDError");
            }
        }
        
        /// <summary>
        /// This starts the "TableItem_" set of five upper-case keys: ALL, DATA, HEADERS, TOTALS and
        /// THIS_ROW. The member names use Pascal case and drop the underscore in THIS_ROW, giving
        /// TableItemThisRowText.
        /// </summary>
        public static string TableItemAllText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("TableItem_ALL");
            }
        }
        
        public static string TableItemDataText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("TableItem_DATA");
            }
        }
        
        public static string TableItemHeadersText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("TableItem_HEADERS");
            }
        }
        
        public static string TableItemTotalsText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("TableItem_TOTALS");
            }
        }
        
        /// <summary>
        /// Only this table item key has an underscore inside its upper-case part
        /// ("TableItem_THIS_ROW"). The member name turns it into ThisRow.
        /// </summary>
        public static string TableItemThisRowText {
            get {
                return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("TableItem_THIS_ROW");
            }
        }
        
        /// <summary>
        /// The Get methods repeat the keys of the properties above, each to each, but pass a
        /// caller-supplied CultureInfo to resourceLookup.GetString. The argument goes through
        /// unchanged, with no null check or default here, so null handling and fallback between
        /// cultures are left to resourceLookup. For example, GetSlicerInvalidStyleName(c) reads the
        /// same "Exception_Slicer_InvalidStyleName" entry as SlicerInvalidStyleNameText, but for
        /// culture c.
        /// </summary>
        public static string GetSlicerInvalidStyleName(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Slicer_InvalidStyleName", culture);
        }
        
        public static string GetPivotInvalidStyleName(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Pivot_InvalidStyleName", culture);
        }
        
        /// <summary>
        /// The key here must stay identical to the one in TableRemoveBuildinStyleText, including
        /// "Buildin". Otherwise a culture-specific lookup and a default lookup of the same message
        /// would reach different entries.
        /// </summary>
        public static string GetTableRemoveBuildinStyle(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Table_RemoveBuildinStyle", culture);
        }
        
        public static string GetTableShowHeaderOutOfRange(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Table_ShowHeader_OutOfRange", culture);
        }
        
        public static string GetTableStyleNameIsNull(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Table_TableStyleNameIsNull", culture);
        }
        
        public static string GetTableWrongColumn(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Table_WrongColumn", culture);
        }
        
        public static string GetTableWrongStyleName(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Table_WrongStyleName", culture);
        }
        
        public static string GetThemeInvalidName(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Theme_InvalidName", culture);
        }
        
        public static string GetUnsupportedImageType(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_Unsupported_ImageType", culture);
        }
        
        /// <summary>
        /// GetValueInfinite and GetValueNaN, like their properties, read two distinct keys. Passing
        /// the same culture to both still gives two independent strings.
        /// </summary>
        public static string GetValueInfinite(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_ValueInfinite", culture);
        }
        
        public static string GetValueNaN(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_ValueNaN", culture);
        }
        
        public static string GetVerticalPageBreaksLimits(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_VerticalPageBreaks_Limits", culture);
        }
        
        public static string GetWorksheetCollectionTooSmall(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_WorksheetCollectionTooSmall", culture);
        }
        
        public static string GetWorksheetNotExists(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_WorksheetNotExists", culture);
        }
        
        public static string GetWorksheetNotFound(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_WorksheetNotFound", culture);
        }
        
        public static string GetWritePasswordTooLong(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_WritePassword_TooLong", culture);
        }
        
        public static string GetWriteReservedByInvalid(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_WriteReservedBy_Invalid", culture);
        }
        
        /// <summary>
        /// The literal keeps "CF" in upper case, as in WrongTypeCfFromJsonText. Both must match the
        /// resource entry exactly.
        /// </summary>
        public static string GetWrongTypeCfFromJson(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_WrongType_CF_FromJson", culture);
        }
        
        /// <summary>
        /// The culture-taking watermark methods follow the same prefix grouping as the properties:
        /// four "ImageWatermark_", four "PDFWatermark_" and six "Watermark_". Each method passes
        /// its culture straight through.
        /// </summary>
        public static string GetImageWatermarkEvaluationLicense(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("ImageWatermark_EvaluationLicense", culture);
        }
        
        public static string GetImageWatermarkEvaluationLicenseExpired(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("ImageWatermark_EvaluationLicenseExpired", culture);
        }
        
        public static string GetImageWatermarkNoLicense(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("ImageWatermark_NoLicense", culture);
        }
        
        public static string GetImageWatermarkProductLicenseExpired(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("ImageWatermark_ProductLicenseExpired", culture);
        }
        
        public static string GetLicenseNoLicenseOpenSaveCountError(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("License_NoLicenseOpenSaveCountError", culture);
        }
        
        /// <summary>
        /// The eleven grand-total and eleven subtotal methods mirror the outline properties key for
        /// key. For example, GetOutlineGrandTotalVarp(c) and OutlineGrandTotalVarpText both read
        /// "Outline_GrandTotal_Varp", and only the culture argument differs.
        /// </summary>
        public static string GetOutlineGrandTotalAverage(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Average", culture);
        }
        
        public static string GetOutlineGrandTotalCount(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Count", culture);
        }
        
        public static string GetOutlineGrandTotalCountNums(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_CountNums", culture);
        }
        
        public static string GetOutlineGrandTotalMax(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Max", culture);
        }
        
        public static string GetOutlineGrandTotalMin(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Min", culture);
        }
        
        public static string GetOutlineGrandTotalProduct(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Product", culture);
        }
        
        public static string GetOutlineGrandTotalStdDev(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_StdDev", culture);
        }
        
        public static string GetOutlineGrandTotalStdDevp(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_StdDevp", culture);
        }
        
        public static string GetOutlineGrandTotalSum(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Sum", culture);
        }
        
        public static string GetOutlineGrandTotalVar(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Var", culture);
        }
        
        public static string GetOutlineGrandTotalVarp(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_GrandTotal_Varp", culture);
        }
        
        /// <summary>
        /// The subtotal methods start here and repeat the "Outline_Subtotal_" keys. Their CountNums
        /// spelling matches the properties, not the pivot CountNumbers form.
        /// </summary>
        public static string GetOutlineSubtotalAverage(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Average", culture);
        }
        
        public static string GetOutlineSubtotalCount(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Count", culture);
        }
        
        public static string GetOutlineSubtotalCountNums(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_CountNums", culture);
        }
        
        public static string GetOutlineSubtotalMax(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Max", culture);
        }
        
        public static string GetOutlineSubtotalMin(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Min", culture);
        }
        
        public static string GetOutlineSubtotalProduct(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Product", culture);
        }
        
        public static string GetOutlineSubtotalStdDev(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_StdDev", culture);
        }
        
        public static string GetOutlineSubtotalStdDevp(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_StdDevp", culture);
        }
        
        public static string GetOutlineSubtotalSum(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Sum", culture);
        }
        
        public static string GetOutlineSubtotalVar(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Var", culture);
        }
        
        public static string GetOutlineSubtotalVarp(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Outline_Subtotal_Varp", culture);
        }
        
        /// <summary>
        /// These methods keep the "PDFWatermark_" capitals in their literals even though the method
        /// names use "Pdf".
        /// </summary>
        public static string GetPdfWatermarkEvaluationLicense(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("PDFWatermark_EvaluationLicense", culture);
        }
        
        public static string GetPdfWatermarkEvaluationLicenseExpired(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("PDFWatermark_EvaluationLicenseExpired", culture);
        }
        
        public static string GetPdfWatermarkNoLicense(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("PDFWatermark_NoLicense", culture);
        }
        
        public static string GetPdfWatermarkProductLicenseExpired(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("PDFWatermark_ProductLicenseExpired", culture);
        }
        
        public static string GetPivotBlank(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Blank", culture);
        }
        
        public static string GetPivotCircularReference(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_CircularReference", culture);
        }
        
        public static string GetPivotColumnLabels(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_ColumnLabels", culture);
        }
        
        public static string GetPivotFieldNameExist(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_FieldNameExist", culture);
        }
        
        public static string GetPivotFormulaNotSupport(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_FormulaNotSupport", culture);
        }
        
        /// <summary>
        /// The "Pivot_Fun_" methods start here, with the same eleven suffixes as the properties,
        /// CountNumbers included.
        /// </summary>
        public static string GetPivotFunAverage(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Average", culture);
        }
        
        public static string GetPivotFunCount(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Count", culture);
        }
        
        public static string GetPivotFunCountNumbers(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_CountNumbers", culture);
        }
        
        public static string GetPivotFunMax(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Max", culture);
        }
        
        public static string GetPivotFunMin(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Min", culture);
        }
        
        public static string GetPivotFunProduct(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Product", culture);
        }
        
        public static string GetPivotFunStdDev(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_StdDev", culture);
        }
        
        public static string GetPivotFunStdDevp(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_StdDevp", culture);
        }
        
        public static string GetPivotFunSum(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Sum", culture);
        }
        
        public static string GetPivotFunVar(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Var", culture);
        }
        
        public static string GetPivotFunVarp(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Fun_Varp", culture);
        }
        
        /// <summary>
        /// These methods repeat the combined pivot keys (FunOfFieldName, ItemDataFieldName,
        /// ItemFun, ItemFunOfFieldName, TotalDataFieldName). Like the properties, they return the
        /// raw stored string for the given culture, without formatting.
        /// </summary>
        public static string GetPivotFunOfFieldName(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_FunOfFieldName", culture);
        }
        
        public static string GetPivotGrandTotal(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_GrandTotal", culture);
        }
        
        public static string GetPivotItemDataFieldName(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_ItemDataFieldName", culture);
        }
        
        public static string GetPivotItemFun(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_ItemFun", culture);
        }
        
        public static string GetPivotItemFunOfFieldName(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_ItemFunOfFieldName", culture);
        }
        
        public static string GetPivotItemTotal(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_ItemTotal", culture);
        }
        
        public static string GetPivotRowLabels(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_RowLabels", culture);
        }
        
        public static string GetPivotTotalDataFieldName(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_TotalDataFieldName", culture);
        }
        
        public static string GetPivotValues(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_Values", culture);
        }
        
        public static string GetShapeRangeNotInSameSheet(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Shape_RangeNotInSameSheet", culture);
        }
        
        public static string GetShowValueAsNotSupportSetBaseField(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("ShowValueAs_NotSupportSetBaseField", culture);
        }
        
        public static string GetShowValueAsNotSupportSetBaseItem(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("ShowValueAs_NotSupportSetBaseItem", culture);
        }
        
        /// <summary>
        /// The signature methods read the same two key prefixes as the properties: "Signature_" for
        /// the first three and "SignatureLine_" for the next three.
        /// </summary>
        public static string GetSignatureAttemptsToDeleteNotSigned(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Signature_AttemptsToDeleteNotSigned", culture);
        }
        
        public static string GetSignatureCannotCountersignInDigitalSignatureOnlyMode(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Signature_CannotCountersignInDigitalSignatureOnlyMode", culture);
        }
        
        public static string GetSignatureUnableToAddSignatureLine(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Signature_UnableToAddSignatureLine", culture);
        }
        
        public static string GetSignatureLineInvalidSignature(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("SignatureLine_InvalidSignature", culture);
        }
        
        public static string GetSignatureLineRecoverableSignature(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("SignatureLine_RecoverableSignature", culture);
        }
        
        public static string GetSignatureLineSigner(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("SignatureLine_Signer", culture);
        }
        
        public static string GetSlicerEmptyItem(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Slicer_EmptyItem", culture);
        }
        
        /// <summary>
        /// This method repeats the long "TheOffsetedRangeExceedOutOfTheWorksheetBoundary" literal,
        /// which differs from its own method name. Keep it in step with
        /// OffsetedRangeExceedWorksheetBoundaryText.
        /// </summary>
        public static string GetOffsetedRangeExceedWorksheetBoundary(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("TheOffsetedRangeExceedOutOfTheWorksheetBoundary", culture);
        }
        
        public static string GetWatermarkEvaluationLicense(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Watermark_EvaluationLicense", culture);
        }
        
        public static string GetWatermarkEvaluationLicenseExpired(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Watermark_EvaluationLicenseExpired", culture);
        }
        
        public static string GetWatermarkNoLicense(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Watermark_NoLicense", culture);
        }
        
        /// <summary>
        /// The literal keeps the inner underscore of "Watermark_NoLicense_ExceedSaveNumber", as in
        /// the matching property.
        /// </summary>
        public static string GetWatermarkNoLicenseExceedSaveNumber(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Watermark_NoLicense_ExceedSaveNumber", culture);
        }
        
        public static string GetWatermarkProductLicenseExpired(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Watermark_ProductLicenseExpired", culture);
        }
        
        public static string GetWatermarkWorksheetName(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Watermark_WorksheetName", culture);
        }
        
        public static string GetWordAt(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Word_At", culture);
        }
        
        public static string GetWorkbookReferenceFileUriNotSupported(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("WorkbookReference_FileUriNotSupported", culture);
        }
        
        public static string GetWorkbookReferenceUriNoFileName(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("WorkbookReference_UriNoFileName", culture);
        }
        
        public static string GetWorkbookReferenceUriNoHost(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("WorkbookReference_UriNoHost", culture);
        }
        
        /// <summary>
        /// This method name drops nothing from the key's prefix: GetExceptionInvalidDataField reads
        /// "Exception_InvalidDataField", matching ExceptionInvalidDataFieldText.
        /// </summary>
        public static string GetExceptionInvalidDataField(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Exception_InvalidDataField", culture);
        }
        
        public static string GetPivotPageFieldAll(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_PageFieldAll", culture);
        }
        
        public static string GetPivotPageFieldMultipleItems(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Pivot_PageFieldMultipleItems", culture);
        }
        
        /// <summary>
        /// The five "Worksheet_" methods start here. Each maps one row, column or area check to its
        /// own key for the supplied culture.
        /// </summary>
        public static string GetWorksheetInvalidRowColCount(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Worksheet_InvalidRowColCount", culture);
        }
        
        public static string GetWorksheetNullRowColCount(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Worksheet_NullRowColCount", culture);
        }
        
        public static string GetWorksheetNegativeRowColCount(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Worksheet_NegativeRowColCount", culture);
        }
        
        public static string GetWorksheetRangeOutOfRowColCount(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Worksheet_RangeOutOfRowColCount", culture);
        }
        
        public static string GetWorksheetInvalidArea(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Worksheet_InvalidArea", culture);
        }
        
        /// <summary>
        /// The "Func_GroupPivotBy_" methods repeat the four RowField, ColumnField, Value and Total
        /// keys, followed by the lambda and user-defined formula keys.
        /// </summary>
        public static string GetFuncGroupPivotByRowField(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Func_GroupPivotBy_RowField", culture);
        }
        
        public static string GetFuncGroupPivotByColumnField(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Func_GroupPivotBy_ColumnField", culture);
        }
        
        public static string GetFuncGroupPivotByValue(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Func_GroupPivotBy_Value", culture);
        }
        
        public static string GetFuncGroupPivotByTotal(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Func_GroupPivotBy_Total", culture);
        }
        
        public static string GetFuncLambdaNameAsCustom(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Func_Lambda_Name_As_Custom", culture);
        }
        
        public static string GetFormulaUserDefinedImageFunctionAsArgument(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_UserDefined_ImageFunctionAsArgument", culture);
        }
        
        /// <summary>
        /// The literal here is the bare "DefaultPictureDisplayText", the key behind the
        /// DefaultPictureDisplayTextText property.
        /// </summary>
        public static string GetDefaultPictureDisplayText(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("DefaultPictureDisplayText", culture);
        }
        
        /// <summary>
        /// The seven formula result methods keep the upper-case error segment in their literals,
        /// for example "Formula_CalculationResult_SPILLError" in
        /// GetFormulaCalculationResultSpillError.
        /// </summary>
        public static string GetFormulaCalculationResultValueError(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_VALUEError", culture);
        }
        
        public static string GetFormulaCalculationResultRefError(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_REFError", culture);
        }
        
        public static string GetFormulaCalculationResultNumError(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_NUMError", culture);
        }
        
        public static string GetFormulaCalculationResultSpillError(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_SPILLError", culture);
        }
        
        public static string GetFormulaCalculationResultBusyError(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_BUSYError", culture);
        }
        
        public static string GetFormulaCalculationResultConnectError(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_CONNECTError", culture);
        }
        
        public static string GetFormulaCalculationResultBlockedError(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("Formula_CalculationResult_BLOCKEDError", culture);
        }
        
        /// <summary>
        /// The five table item methods repeat the upper-case "TableItem_" keys, THIS_ROW included,
        /// for an explicit culture.
        /// </summary>
        public static string GetTableItemAll(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("TableItem_ALL", culture);
        }
        
        public static string GetTableItemData(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("TableItem_DATA", culture);
        }
        
        public static string GetTableItemHeaders(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("TableItem_HEADERS", culture);
        }
        
        public static string GetTableItemTotals(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("TableItem_TOTALS", culture);
        }
        
        public static string GetTableItemThisRow(global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString("TableItem_THIS_ROW", culture);
        }
        
        /// <summary>
        /// Looks up any key, with or without a typed member, through the same culture-less
        /// GetString call the properties use. The key is not checked against the list above, and a
        /// null or unknown key goes straight to resourceLookup. For example,
        /// GetResourceValue("Pivot_Values") makes exactly the call that PivotValuesText makes.
        /// </summary>
        public static string GetResourceValue(
            string key) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString(key);
        }
        
        /// <summary>
        /// This is the general form of the Get methods: both the key and the culture are passed to
        /// resourceLookup.GetString as given. For example, GetResourceValueForCulture("Word_At", c)
        /// makes the same call as GetWordAt(c). Keys with no typed member can be read for a chosen
        /// culture this way.
        /// </summary>
        public static string GetResourceValueForCulture(
            string key,
            global::System.Globalization.CultureInfo culture) {
            return global::GrapeCity.Documents.Excel.Resources.LocalizedMessages.resourceLookup.GetString(key, culture);
        }
    }
}
