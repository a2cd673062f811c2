/*
 * Exposes the library's message and default texts to internal code as named static members, each
 * forwarding to the matching entry of GrapeCity.Documents.Word.Localization.Strings. Most members
 * are expression-bodied properties that look the text up again on every read. A later block is
 * plain static fields whose initializers copy the text once, when the type is initialized, and
 * keep that copy afterwards. Two properties pre-fill placeholders with fixed type names through
 * string.Format, and FormatMessage fills a template with its caller's member name plus up to two
 * values. One field holds a literal instead of a lookup, and no member reads another, so callers
 * can use them in any order.
 */
namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// Being static, the class has no instances and no per-document state; being internal, only
    /// code in the same assembly can name it. Everything it holds is shared across the process, so
    /// every thread reads the same members. Its members are of three kinds: pass-through
    /// properties, one formatting method, and initialized fields. Callers should know which kind
    /// they use, because the kinds differ in when the text is read and in whether reading can
    /// throw.
    /// </summary>
    internal static class FieldMessages
    {
        /// <summary>
        /// This is a plain pass-through property, like every other `=&gt;` member down to
        /// InvalidHeadingLevelRange except FillAllowedNoImageException and
        /// CannotCopyOMathElementException. The getter has no backing field: each read evaluates
        /// the Strings entry anew and returns that reference unchanged. Nothing is trimmed,
        /// formatted or checked, so a null or empty entry reaches the caller as it is. Any
        /// placeholders in the text stay for the caller to fill.
        /// </summary>
        public static string InvalidParentContentException => GrapeCity.Documents.Word.Localization.Strings.InvalidParentContentException;
        public static string InvalidRangePositionException => GrapeCity.Documents.Word.Localization.Strings.InvalidRangePositionException;
        public static string InvalidInsertPositionException => GrapeCity.Documents.Word.Localization.Strings.InvalidInsertPositionException;
        public static string InvalidSplitPositionException => GrapeCity.Documents.Word.Localization.Strings.InvalidSplitPositionException;
        public static string ContentNotSplittableException => GrapeCity.Documents.Word.Localization.Strings.ContentNotSplittableException;
        public static string ContentChildlessException => GrapeCity.Documents.Word.Localization.Strings.ContentChildlessException;
        public static string ContentMarkDeleteException => GrapeCity.Documents.Word.Localization.Strings.ContentMarkDeleteException;
        public static string InvalidInsertLocationToSplitException => GrapeCity.Documents.Word.Localization.Strings.InvalidInsertLocationToSplitException;
        public static string InvalidChildForSplitException => GrapeCity.Documents.Word.Localization.Strings.InvalidChildForSplitException;
        /// <summary>
        /// Document properties and document variables get separate entries even though their
        /// getters have the same form, so the two texts can be worded and translated independently.
        /// </summary>
        public static string DocumentPropertyAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.DocumentPropertyAlreadyExistsException;
        public static string DocumentVariableAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.DocumentVariableAlreadyExistsException;
        public static string PropertyMustBeZeroOrPositiveException => GrapeCity.Documents.Word.Localization.Strings.PropertyMustBeZeroOrPositiveException;
        public static string NotSolidColorException => GrapeCity.Documents.Word.Localization.Strings.NotSolidColorException;
        public static string EmptyStyleNameException => GrapeCity.Documents.Word.Localization.Strings.EmptyStyleNameException;
        public static string StyleNameAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.StyleNameAlreadyExistsException;
        public static string IsUserStyleException => GrapeCity.Documents.Word.Localization.Strings.IsUserStyleException;
        public static string StyleIdAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.StyleIdAlreadyExistsException;
        public static string DefaultStyleIsNullException => GrapeCity.Documents.Word.Localization.Strings.DefaultStyleIsNullException;
        public static string DeleteBuiltInStyleException => GrapeCity.Documents.Word.Localization.Strings.DeleteBuiltInStyleException;
        public static string InvalidPropertyStyleTypeException => GrapeCity.Documents.Word.Localization.Strings.InvalidPropertyStyleTypeException;
        public static string InvalidPropertyStyleTypesException => GrapeCity.Documents.Word.Localization.Strings.InvalidPropertyStyleTypesException;
        public static string RenameBuiltInStyleException => GrapeCity.Documents.Word.Localization.Strings.RenameBuiltInStyleException;
        public static string LoopBaseStyleException => GrapeCity.Documents.Word.Localization.Strings.LoopBaseStyleException;
        public static string InvalidBaseStyleTypeException => GrapeCity.Documents.Word.Localization.Strings.InvalidBaseStyleTypeException;
        public static string BaseStyleListTypeException => GrapeCity.Documents.Word.Localization.Strings.BaseStyleListTypeException;
        public static string ArgumentMustBeZeroOrPositiveException => GrapeCity.Documents.Word.Localization.Strings.ArgumentMustBeZeroOrPositiveException;
        /// <summary>
        /// The text comes back as a raw template. Any bounds or names a caller wants shown must be
        /// supplied through string.Format or FormatMessage, because this member adds no values of
        /// its own. The same holds for the Less and GreaterOrEquals entries that follow.
        /// </summary>
        public static string ArgumentMustBeBetweenException => GrapeCity.Documents.Word.Localization.Strings.ArgumentMustBeBetweenException;
        public static string ArgumentMustBeLessException => GrapeCity.Documents.Word.Localization.Strings.ArgumentMustBeLessException;
        public static string MaxCountOfColumnsIsExceededException => GrapeCity.Documents.Word.Localization.Strings.MaxCountOfColumnsIsExceededException;
        public static string ArgumentMustBeGreaterOrEqualsExeption => GrapeCity.Documents.Word.Localization.Strings.ArgumentMustBeGreaterOrEqualsExeption;
        public static string PropertyMustBeGreaterOrEqualsExeption => GrapeCity.Documents.Word.Localization.Strings.PropertyMustBeGreaterOrEqualsExeption;
        public static string PropertyMustBeBetweenException => GrapeCity.Documents.Word.Localization.Strings.PropertyMustBeBetweenException;
        public static string DeleteInheritedTabStopException => GrapeCity.Documents.Word.Localization.Strings.DeleteInheritedTabStopException;
        public static string TabStopAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.TabStopAlreadyExistsException;
        public static string InvalidArgumentStyleTypeException => GrapeCity.Documents.Word.Localization.Strings.InvalidArgumentStyleTypeException;
        public static string EmptyListTemplateNameException => GrapeCity.Documents.Word.Localization.Strings.EmptyListTemplateNameException;
        public static string ListTemplateNameAlreadyExiststException => GrapeCity.Documents.Word.Localization.Strings.ListTemplateNameAlreadyExiststException;
        public static string IsDefinitionListTemplateException => GrapeCity.Documents.Word.Localization.Strings.IsDefinitionListTemplateException;
        public static string IsBuiltInStyleListTemplateException => GrapeCity.Documents.Word.Localization.Strings.IsBuiltInStyleListTemplateException;
        public static string InlineWrapTypeException => GrapeCity.Documents.Word.Localization.Strings.InlineWrapTypeException;
        public static string IsNotPictureBulletImageDataException => GrapeCity.Documents.Word.Localization.Strings.IsNotPictureBulletImageDataException;
        public static string NotLocalFileException => GrapeCity.Documents.Word.Localization.Strings.NotLocalFileException;
        /// <summary>
        /// This entry is distinct from ArgumentNullOrEmptyException further down. A caller chooses
        /// one per check, and since each reads its own Strings entry, the two can carry different
        /// wording.
        /// </summary>
        public static string ArgumentNullOrWhiteSpaceException => GrapeCity.Documents.Word.Localization.Strings.ArgumentNullOrWhiteSpaceException;
        public static string SectionNotInMainBodyException => GrapeCity.Documents.Word.Localization.Strings.SectionNotInMainBodyException;
        public static string DeleteLonelySectionException => GrapeCity.Documents.Word.Localization.Strings.DeleteLonelySectionException;
        public static string MergeFirstSectionException => GrapeCity.Documents.Word.Localization.Strings.MergeFirstSectionException;
        public static string MergeLastSectionException => GrapeCity.Documents.Word.Localization.Strings.MergeLastSectionException;
        public static string ContentNotCloneableException => GrapeCity.Documents.Word.Localization.Strings.ContentNotCloneableException;
        public static string PropertyIsReadOnlyException => GrapeCity.Documents.Word.Localization.Strings.PropertyIsReadOnlyException;
        public static string PropertyNullOrWhiteSpaceException => GrapeCity.Documents.Word.Localization.Strings.PropertyNullOrWhiteSpaceException;
        public static string InvalidParentTableException => GrapeCity.Documents.Word.Localization.Strings.InvalidParentTableException;
        public static string InvalidTableSplitRowLocationException => GrapeCity.Documents.Word.Localization.Strings.InvalidTableSplitRowLocationException;
        public static string InvalidTableSplitLocationException => GrapeCity.Documents.Word.Localization.Strings.InvalidTableSplitLocationException;
        public static string InsertRowRangeHasNoTableException => GrapeCity.Documents.Word.Localization.Strings.InsertRowRangeHasNoTableException;
        public static string InvalidParentRowException => GrapeCity.Documents.Word.Localization.Strings.InvalidParentRowException;
        public static string InsertCellRangeHasNoTableException => GrapeCity.Documents.Word.Localization.Strings.InsertCellRangeHasNoTableException;
        public static string CellIdAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.CellIdAlreadyExistsException;
        public static string InvalidParentComplexFieldException => GrapeCity.Documents.Word.Localization.Strings.InvalidParentComplexFieldException;
        public static string MaxParagraphIdInCommentExceededException => GrapeCity.Documents.Word.Localization.Strings.MaxParagraphIdInCommentExceededException;
        public static string CommentParagraphIdAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.CommentParagraphIdAlreadyExistsException;
        public static string BookmarkNameAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.BookmarkNameAlreadyExistsException;
        public static string ParentContentNotSplittableException => GrapeCity.Documents.Word.Localization.Strings.ParentContentNotSplittableException;
        public static string InvalidParentContentExtendedException => GrapeCity.Documents.Word.Localization.Strings.InvalidParentContentExtendedException;
        public static string InsertPositionOutsideBodyException => GrapeCity.Documents.Word.Localization.Strings.InsertPositionOutsideBodyException;
        public static string InsertBetweenSectionsException => GrapeCity.Documents.Word.Localization.Strings.InsertBetweenSectionsException;
        public static string InsertInsideSectionException => GrapeCity.Documents.Word.Localization.Strings.InsertInsideSectionException;
        public static string SectionBreakAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.SectionBreakAlreadyExistsException;
        public static string SectionBreakInTableException => GrapeCity.Documents.Word.Localization.Strings.SectionBreakInTableException;
        public static string InvalidControlContentTypeException => GrapeCity.Documents.Word.Localization.Strings.InvalidControlContentTypeException;
        public static string InvalidXmlMappingTypeException => GrapeCity.Documents.Word.Localization.Strings.InvalidXmlMappingTypeException;
        public static string UnsupportedContentControlTypeException => GrapeCity.Documents.Word.Localization.Strings.UnsupportedContentControlTypeException;
        public static string InvalidParentContentControlLevelException => GrapeCity.Documents.Word.Localization.Strings.InvalidParentContentControlLevelException;
        public static string InvalidBuildingBlockPlaceholderTypeException => GrapeCity.Documents.Word.Localization.Strings.InvalidBuildingBlockPlaceholderTypeException;
        public static string NotInlineLevelContentControlException => GrapeCity.Documents.Word.Localization.Strings.NotInlineLevelContentControlException;
        public static string NotRowLevelContentControlException => GrapeCity.Documents.Word.Localization.Strings.NotRowLevelContentControlException;
        public static string RepeatingSectionItemOutsideRepeatingSectionException => GrapeCity.Documents.Word.Localization.Strings.RepeatingSectionItemOutsideRepeatingSectionException;
        public static string RemoveBuiltInCustomXmlPartException => GrapeCity.Documents.Word.Localization.Strings.RemoveBuiltInCustomXmlPartException;
        public static string CustomXmlPartAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.CustomXmlPartAlreadyExistsException;
        public static string BulletListPropertyException => GrapeCity.Documents.Word.Localization.Strings.BulletListPropertyException;
        public static string BulletListOneCharException => GrapeCity.Documents.Word.Localization.Strings.BulletListOneCharException;
        public static string NotMemberExpressionException => GrapeCity.Documents.Word.Localization.Strings.NotMemberExpressionException;
        public static string MemberNotFoundException => GrapeCity.Documents.Word.Localization.Strings.MemberNotFoundException;
        public static string NotXmlMappingPropertyException => GrapeCity.Documents.Word.Localization.Strings.NotXmlMappingPropertyException;
        public static string InvalidNodeTypeForXpathException => GrapeCity.Documents.Word.Localization.Strings.InvalidNodeTypeForXpathException;
        public static string DetachedNodeForXpathException => GrapeCity.Documents.Word.Localization.Strings.DetachedNodeForXpathException;
        public static string InvalidParentNodeForXpathException => GrapeCity.Documents.Word.Localization.Strings.InvalidParentNodeForXpathException;
        public static string InvalidContentControlChildException => GrapeCity.Documents.Word.Localization.Strings.InvalidContentControlChildException;
        public static string InvalidContentControlChildControlException => GrapeCity.Documents.Word.Localization.Strings.InvalidContentControlChildControlException;
        public static string InvalidContentControlLevelChildException => GrapeCity.Documents.Word.Localization.Strings.InvalidContentControlLevelChildException;
        public static string InvalidContentControlSingleChildException => GrapeCity.Documents.Word.Localization.Strings.InvalidContentControlSingleChildException;
        public static string InvalidSinglelineContentControlSingleChildException => GrapeCity.Documents.Word.Localization.Strings.InvalidSinglelineContentControlSingleChildException;
        public static string InvalidContentControlSingleCharException => GrapeCity.Documents.Word.Localization.Strings.InvalidContentControlSingleCharException;
        public static string InvalidContentControlParentChildException => GrapeCity.Documents.Word.Localization.Strings.InvalidContentControlParentChildException;
        public static string InvalidMulilineContentControlParentChildException => GrapeCity.Documents.Word.Localization.Strings.InvalidMulilineContentControlParentChildException;
        public static string InvalidContentControlLevelParentChildException => GrapeCity.Documents.Word.Localization.Strings.InvalidContentControlLevelParentChildException;
        public static string NotPropertyExpressionException => GrapeCity.Documents.Word.Localization.Strings.NotPropertyExpressionException;
        public static string NotPublicPropertyExpressionException => GrapeCity.Documents.Word.Localization.Strings.NotPublicPropertyExpressionException;
        public static string CannotCompileExpressionException => GrapeCity.Documents.Word.Localization.Strings.CannotCompileExpressionException;
        public static string NestedShapePropertyException => GrapeCity.Documents.Word.Localization.Strings.NestedShapePropertyException;
        public static string UnsupportedMethodException => GrapeCity.Documents.Word.Localization.Strings.UnsupportedMethodException;
        public static string ComplexFieldCopyUnknownException => GrapeCity.Documents.Word.Localization.Strings.ComplexFieldCopyUnknownException;
        public static string ComplexFieldCopyUnknownFCException => GrapeCity.Documents.Word.Localization.Strings.ComplexFieldCopyUnknownFCException;
        public static string IllegalMoveDestinationRangeException => GrapeCity.Documents.Word.Localization.Strings.IllegalMoveDestinationRangeException;
        public static string CommentAlreadyRegisteredException => GrapeCity.Documents.Word.Localization.Strings.CommentAlreadyRegisteredException;
        public static string TextFrameAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.TextFrameAlreadyExistsException;
        public static string LinkedTextFrameAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.LinkedTextFrameAlreadyExistsException;
        public static string ArgumentBelongsToAnotherBodyException => GrapeCity.Documents.Word.Localization.Strings.ArgumentBelongsToAnotherBodyException;
        public static string ArgumentGreaterThenCollectionCountException => GrapeCity.Documents.Word.Localization.Strings.ArgumentGreaterThenCollectionCountException;
        public static string DefaultParagraphStyleChangeException => GrapeCity.Documents.Word.Localization.Strings.DefaultParagraphStyleChangeException;
        public static string DefaultTableStyleChangeException => GrapeCity.Documents.Word.Localization.Strings.DefaultTableStyleChangeException;
        public static string DefaultListStyleChangeException => GrapeCity.Documents.Word.Localization.Strings.DefaultListStyleChangeException;
        public static string MalformedUriFoundException => GrapeCity.Documents.Word.Localization.Strings.MalformedUriFoundException;
        public static string AbsentImageCodecException => GrapeCity.Documents.Word.Localization.Strings.AbsentImageCodecException;
        public static string BodyDoNotSupportContentTypeException => GrapeCity.Documents.Word.Localization.Strings.BodyDoNotSupportContentTypeException;
        public static string InvalidCharSetException => GrapeCity.Documents.Word.Localization.Strings.InvalidCharSetException;
        public static string InReadingModeException => GrapeCity.Documents.Word.Localization.Strings.InReadingModeException;
        public static string FontInfoAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.FontInfoAlreadyExistsException;
        public static string InvalidCharactersException => GrapeCity.Documents.Word.Localization.Strings.InvalidCharactersException;
        public static string ItemAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.ItemAlreadyExistsException;
        public static string EmbeddedFontAlreadyExistsException => GrapeCity.Documents.Word.Localization.Strings.EmbeddedFontAlreadyExistsException;
        public static string ArgumentNullOrEmptyException => GrapeCity.Documents.Word.Localization.Strings.ArgumentNullOrEmptyException;
        public static string ObfuscatedDataLengthException => GrapeCity.Documents.Word.Localization.Strings.ObfuscatedDataLengthException;
        public static string ItemsCountGreaterException => GrapeCity.Documents.Word.Localization.Strings.ItemsCountGreaterException;
        public static string ItemsCountLessException => GrapeCity.Documents.Word.Localization.Strings.ItemsCountLessException;
        public static string InvalidFontPanoseException => GrapeCity.Documents.Word.Localization.Strings.InvalidFontPanoseException;
        public static string FontCanEmbedException => GrapeCity.Documents.Word.Localization.Strings.FontCanEmbedException;
        public static string FontAlreadyEmbeddedException => GrapeCity.Documents.Word.Localization.Strings.FontAlreadyEmbeddedException;
        /// <summary>
        /// From here on, some members lack the Exception suffix. They are read in exactly the same
        /// way, so the suffix carries no behaviour, and whether a text ends up in an exception
        /// depends only on the caller.
        /// </summary>
        public static string InvalidPropertyValue => GrapeCity.Documents.Word.Localization.Strings.InvalidPropertyValue;
        public static string InvalidCharacterStyleException => GrapeCity.Documents.Word.Localization.Strings.InvalidCharacterStyleException;
        public static string InvalidFontNameLenghtException => GrapeCity.Documents.Word.Localization.Strings.InvalidFontNameLenghtException;
        public static string UnsupportedPropertyValueException => GrapeCity.Documents.Word.Localization.Strings.UnsupportedPropertyValueException;
        public static string CannotChangeRelatedPropertyException => GrapeCity.Documents.Word.Localization.Strings.CannotChangeRelatedPropertyException;
        public static string InavlidOMathElementToDeleteException => GrapeCity.Documents.Word.Localization.Strings.InavlidOMathElementToDeleteException;
        public static string InvalidCharStringLengthException => GrapeCity.Documents.Word.Localization.Strings.InvalidCharStringLengthException;
        public static string InvalidContentObjectType => GrapeCity.Documents.Word.Localization.Strings.InvalidContentObjectType;
        public static string UnsupportedContentForDirectInsertion => GrapeCity.Documents.Word.Localization.Strings.UnsupportedContentForDirectInsertion;
        public static string UseCanAddContentControl => GrapeCity.Documents.Word.Localization.Strings.UseCanAddContentControl;
        public static string UnsupportedContentTypeForBody => GrapeCity.Documents.Word.Localization.Strings.UnsupportedContentTypeForBody;
        /// <summary>
        /// In code these default-named members are identical to the error-named ones around them.
        /// They come from the same Strings source, so whatever that source returns for them is also
        /// what content built from them will contain.
        /// </summary>
        public static string DefaultPlacehoderText => GrapeCity.Documents.Word.Localization.Strings.DefaultPlacehoderText;
        public static string DefaultPlacehoderList => GrapeCity.Documents.Word.Localization.Strings.DefaultPlacehoderList;
        public static string DefaultPlacehoderDate => GrapeCity.Documents.Word.Localization.Strings.DefaultPlacehoderDate;
        public static string DefaultPlacehoderRepeat => GrapeCity.Documents.Word.Localization.Strings.DefaultPlacehoderRepeat;
        public static string DefaultPlacehoderBuildingBlock => GrapeCity.Documents.Word.Localization.Strings.DefaultPlacehoderBuildingBlock;
        public static string DefaultPlaceHolderImageName => GrapeCity.Documents.Word.Localization.Strings.DefaultPlaceHolderImageName;
        public static string UnknownValueInTypeException => GrapeCity.Documents.Word.Localization.Strings.UnknownValueInTypeException;
        public static string PasswordCannotBeConstructedException => GrapeCity.Documents.Word.Localization.Strings.PasswordCannotBeConstructedException;
        public static string PasswordCannotBeNullOrEmpty => GrapeCity.Documents.Word.Localization.Strings.PasswordCannotBeNullOrEmpty;
        public static string HashAlgorithmNotSupported => GrapeCity.Documents.Word.Localization.Strings.HashAlgorithmNotSupported;
        public static string IncorrectPasswordLength => GrapeCity.Documents.Word.Localization.Strings.IncorrectPasswordLength;
        /// <summary>
        /// Each default here is returned as a string. Anything that needs a char, a font or a
        /// culture from it must convert the text itself, and a conversion failure surfaces at that
        /// conversion, not in this getter.
        /// </summary>
        public static string DefaultCheckedCharacter => GrapeCity.Documents.Word.Localization.Strings.DefaultCheckedCharacter;
        public static string DefaultUncheckedCharacter => GrapeCity.Documents.Word.Localization.Strings.DefaultUncheckedCharacter;
        public static string DefaultCheckboxFont => GrapeCity.Documents.Word.Localization.Strings.DefaultCheckboxFont;
        public static string DefaultContentControlDateFormat => GrapeCity.Documents.Word.Localization.Strings.DefaultContentControlDateFormat;
        public static string DefaultContentControlDateLocale => GrapeCity.Documents.Word.Localization.Strings.DefaultContentControlDateLocale;
        public static string DefaultContentControlGallery => GrapeCity.Documents.Word.Localization.Strings.DefaultContentControlGallery;
        public static string MergeObectsFromDifferentBodiesException => GrapeCity.Documents.Word.Localization.Strings.MergeObectsFromDifferentBodiesException;
        public static string MergeNonAdjacentObjectsException => GrapeCity.Documents.Word.Localization.Strings.MergeNonAdjacentObjectsException;
        public static string MergeDifferentTypeObjectsException => GrapeCity.Documents.Word.Localization.Strings.MergeDifferentTypeObjectsException;
        public static string MergeWrongTypeException => GrapeCity.Documents.Word.Localization.Strings.MergeWrongTypeException;
        public static string NoClipboardAvailableException => GrapeCity.Documents.Word.Localization.Strings.NoClipboardAvailableException;
        public static string FindReplaceCannotReplaceEmptyTextException => GrapeCity.Documents.Word.Localization.Strings.FindReplaceCannotReplaceEmptyTextException;
        public static string FindReplacePatternIsNullException => GrapeCity.Documents.Word.Localization.Strings.FindReplacePatternIsNullException;
        public static string ShapeNotSupportStylesException => GrapeCity.Documents.Word.Localization.Strings.ShapeNotSupportStylesException;
        public static string InvalidEmptyValueException => GrapeCity.Documents.Word.Localization.Strings.InvalidEmptyValueException;
        public static string FillTypeNotCompatibleException => GrapeCity.Documents.Word.Localization.Strings.FillTypeNotCompatibleException;
        public static string FillTypeGeometryDisabledException => GrapeCity.Documents.Word.Localization.Strings.FillTypeGeometryDisabledException;
        public static string SourceNotCompatibleException => GrapeCity.Documents.Word.Localization.Strings.SourceNotCompatibleException;
        public static string GeometryDoesntSupportTextFramesException => GrapeCity.Documents.Word.Localization.Strings.GeometryDoesntSupportTextFramesException;
        public static string CollectionCountCannotBeLessThanException => GrapeCity.Documents.Word.Localization.Strings.CollectionCountCannotBeLessThanException;
        public static string InvalidThemeNoneValueException => GrapeCity.Documents.Word.Localization.Strings.InvalidThemeNoneValueException;
        public static string InvalidPathGradientTypeException => GrapeCity.Documents.Word.Localization.Strings.InvalidPathGradientTypeException;
        public static string ColorIsAbsent => GrapeCity.Documents.Word.Localization.Strings.ColorIsAbsent;
        public static string FormatSchemeFormatMismatch => GrapeCity.Documents.Word.Localization.Strings.FormatSchemeFormatMismatch;
        public static string NotSupportedValueCollectionSet => GrapeCity.Documents.Word.Localization.Strings.NotSupportedValueCollectionSet;
        public static string NotSupportedKeyCollectionSet => GrapeCity.Documents.Word.Localization.Strings.NotSupportedKeyCollectionSet;
        /// <summary>
        /// These collection-style entries are unformatted like the rest. A key, index or offset
        /// that a caller wants in the message has to be formatted in by that caller.
        /// </summary>
        public static string InvalidOperationEnumFailedVersion => GrapeCity.Documents.Word.Localization.Strings.InvalidOperationEnumFailedVersion;
        public static string InvalidOperationConcurrentOperationsNotSupported => GrapeCity.Documents.Word.Localization.Strings.InvalidOperationConcurrentOperationsNotSupported;
        public static string ArgKeyNotFoundWithKey => GrapeCity.Documents.Word.Localization.Strings.ArgKeyNotFoundWithKey;
        public static string ArgArrayPlusOffTooSmall => GrapeCity.Documents.Word.Localization.Strings.ArgArrayPlusOffTooSmall;
        public static string ArgumentInvalidOffLen => GrapeCity.Documents.Word.Localization.Strings.ArgumentInvalidOffLen;
        public static string ArgumentAddingDuplicateWithKey => GrapeCity.Documents.Word.Localization.Strings.ArgumentAddingDuplicateWithKey;
        public static string ArgumentOutOfRangeNeedNonNegNum => GrapeCity.Documents.Word.Localization.Strings.ArgumentOutOfRangeNeedNonNegNum;
        public static string ArgumentOutOfRangeIndex => GrapeCity.Documents.Word.Localization.Strings.ArgumentOutOfRangeIndex;
        public static string StylesReplaceSameDocumentException => GrapeCity.Documents.Word.Localization.Strings.StylesReplaceSameDocumentException;
        public static string StylesReplacementNonEmptyDocumentException => GrapeCity.Documents.Word.Localization.Strings.StylesReplacementNonEmptyDocumentException;
        public static string RestartParagraphWithoutListException => GrapeCity.Documents.Word.Localization.Strings.RestartParagraphWithoutListException;
        public static string RestartBulletListException => GrapeCity.Documents.Word.Localization.Strings.RestartBulletListException;
        /// <summary>
        /// The six FillAllowed entries from NoFill through Text are plain lookups. Only
        /// FillAllowedNoImageException just below pre-formats its text.
        /// </summary>
        public static string FillAllowedNoFillException => GrapeCity.Documents.Word.Localization.Strings.FillAllowedNoFillException;
        public static string FillAllowedSolidException => GrapeCity.Documents.Word.Localization.Strings.FillAllowedSolidException;
        public static string FillAllowedPatternException => GrapeCity.Documents.Word.Localization.Strings.FillAllowedPatternException;
        public static string FillAllowedGradientException => GrapeCity.Documents.Word.Localization.Strings.FillAllowedGradientException;
        public static string FillAllowedImageException => GrapeCity.Documents.Word.Localization.Strings.FillAllowedImageException;
        public static string FillAllowedTextException => GrapeCity.Documents.Word.Localization.Strings.FillAllowedTextException;
        /// <summary>
        /// string.Format runs on every read and puts the literal Image into placeholder {0}. With a
        /// template such as "{0} fill is not allowed", a read would return "Image fill is not
        /// allowed". If the template has no {0}, the argument is ignored and the text comes back as
        /// it is. A placeholder above {0} or an unpaired brace makes string.Format throw
        /// FormatException, and a null template makes it throw ArgumentNullException, so unlike the
        /// pass-through properties this getter can throw.
        /// </summary>
        public static string FillAllowedNoImageException => string.Format(GrapeCity.Documents.Word.Localization.Strings.FillAllowedNoImageException, "Image");
        /// <summary>
        /// This follows the same pattern with two arguments: {0} receives OMathElement and {1}
        /// receives OMathStruct. Both are fixed text, whatever type is actually involved at the
        /// call site. A {2} or higher in the template would throw FormatException on every read.
        /// </summary>
        public static string CannotCopyOMathElementException => string.Format(GrapeCity.Documents.Word.Localization.Strings.CannotCopyOMathElementException, "OMathElement", "OMathStruct");
        /// <summary>
        /// FieldBookmarkEmptyError and FieldBookmarkError are handed back as strings like the rest.
        /// Nothing here throws them, so whether they appear in an exception or in document text is
        /// decided by the caller.
        /// </summary>
        public static string FieldBookmarkEmptyError => GrapeCity.Documents.Word.Localization.Strings.FieldBookmarkEmptyError;
        public static string FieldBookmarkError => GrapeCity.Documents.Word.Localization.Strings.FieldBookmarkError;
        /// <summary>
        /// OnPage, Above and Below are read the same way. Any spacing or casing around these
        /// fragments comes from the Strings entry, not from this getter, so code that joins them
        /// with other text must add its own separators.
        /// </summary>
        public static string OnPage => GrapeCity.Documents.Word.Localization.Strings.OnPage;
        public static string Above => GrapeCity.Documents.Word.Localization.Strings.Above;
        public static string Below => GrapeCity.Documents.Word.Localization.Strings.Below;
        public static string FieldSeqEmpty => GrapeCity.Documents.Word.Localization.Strings.FieldSeqEmpty;
        public static string FieldTocEmpty => GrapeCity.Documents.Word.Localization.Strings.FieldTocEmpty;
        public static string FieldTofEmpty => GrapeCity.Documents.Word.Localization.Strings.FieldTofEmpty;
        public static string FieldSwitchNotSpecified => GrapeCity.Documents.Word.Localization.Strings.FieldSwitchNotSpecified;
        public static string FieldNumericSwitchMustBeFirst => GrapeCity.Documents.Word.Localization.Strings.FieldNumericSwitchMustBeFirst;
        public static string FieldUnknownSwitchArgument => GrapeCity.Documents.Word.Localization.Strings.FieldUnknownSwitchArgument;
        public static string CannotUpdateFieldException => GrapeCity.Documents.Word.Localization.Strings.CannotUpdateFieldException;
        public static string FieldMainBodyOnly => GrapeCity.Documents.Word.Localization.Strings.FieldMainBodyOnly;
        /// <summary>
        /// This is the last re-read property. It carries no range values of its own, so any levels
        /// a reader sees come only from what the caller formats into it.
        /// </summary>
        public static string InvalidHeadingLevelRange => GrapeCity.Documents.Word.Localization.Strings.InvalidHeadingLevelRange;

        /// <summary>
        /// Builds a message by passing format to string.Format with the member name as argument
        /// {0}, arg1 as {1} and arg2 as {2}, so templates for this method must number their
        /// placeholders that way. CallerMemberName sets memberName to the calling method or
        /// property name (".ctor" from a constructor) unless the caller passes one. For example, a
        /// call from a property named Width with format "{0} must be at least {1}" and arg1 = 5
        /// returns "Width must be at least 5". A null arg1 or arg2 prints as empty text.
        /// </summary>
        public static string FormatMessage(string format, object arg1 = null, object arg2 = null, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "")
        {
            // The name always goes into slot {0}, even when arg1 and arg2 are left out. A template
            // that uses only {1} or {2} leaves the name out of the result. A null format throws
            // ArgumentNullException, and a placeholder above {2} throws FormatException.
            return string.Format(format, memberName, arg1, arg2);
        }

        /// <summary>
        /// From here to the end, the members are static fields with initializers, not properties.
        /// The runtime runs these initializers once, in declaration order, before the first read of
        /// any of these fields, and every later read returns the copied reference. If what Strings
        /// returns changes during the process, these fields keep their first value while the
        /// properties above follow the change. A Strings getter that throws during that one run
        /// fails the type initializer, and every later read of these fields then throws
        /// TypeInitializationException.
        /// </summary>
        public static string FindReplaceFinishedInsideTwoComplexFieldsException = GrapeCity.Documents.Word.Localization.Strings.FindReplaceFinishedInsideTwoComplexFieldsException;
        /// <summary>
        /// These fields are not readonly. An assignment to one anywhere in the assembly replaces
        /// the text for every later reader in the process, and nothing in this class restores the
        /// original value.
        /// </summary>
        public static string HasUnresolvedTemplate = GrapeCity.Documents.Word.Localization.Strings.HasUnresolvedTemplate;
        public static string DataSourceAlreadyDefinedName = GrapeCity.Documents.Word.Localization.Strings.DataSourceAlreadyDefinedName;
        public static string DataSourceNameNotFound = GrapeCity.Documents.Word.Localization.Strings.DataSourceNameNotFound;
        public static string DataSourceMustbeSingle = GrapeCity.Documents.Word.Localization.Strings.DataSourceMustbeSingle;
        public static string DataSourceMalformedName = GrapeCity.Documents.Word.Localization.Strings.DataSourceMalformedName;
        public static string DataSourceNotExists = GrapeCity.Documents.Word.Localization.Strings.DataSourceNotExists;
        public static string DataSourceTableNotExists = GrapeCity.Documents.Word.Localization.Strings.DataSourceTableNotExists;
        public static string DataSourceActionNotProvided = GrapeCity.Documents.Word.Localization.Strings.DataSourceActionNotProvided;
        public static string DataSourceIsNull = GrapeCity.Documents.Word.Localization.Strings.DataSourceIsNull;
        public static string DataSourceCannotFindField = GrapeCity.Documents.Word.Localization.Strings.DataSourceCannotFindField;
        /// <summary>
        /// The OfType variant is a separate template from DataSourceCannotFindField. The caller
        /// decides which one applies and what field name and type to format into it.
        /// </summary>
        public static string DataSourceCannotFindFieldOfType = GrapeCity.Documents.Word.Localization.Strings.DataSourceCannotFindFieldOfType;
        public static string DataSourceInvalidTemplateField = GrapeCity.Documents.Word.Localization.Strings.DataSourceInvalidTemplateField;
        public static string TemplateShapeWrongFormatter = GrapeCity.Documents.Word.Localization.Strings.TemplateShapeWrongFormatter;
        public static string TemplateSubstringFormatterWrongInput = GrapeCity.Documents.Word.Localization.Strings.TemplateSubstringFormatterWrongInput;
        public static string TemplateSubstringNonNegativeArgument = GrapeCity.Documents.Word.Localization.Strings.TemplateSubstringNonNegativeArgument;
        public static string TemplateSubstringNonPositiveArgument = GrapeCity.Documents.Word.Localization.Strings.TemplateSubstringNonPositiveArgument;
        public static string TemplateUnknownFormatter = GrapeCity.Documents.Word.Localization.Strings.TemplateUnknownFormatter;
        public static string TemplateValueOnlyFormatters = GrapeCity.Documents.Word.Localization.Strings.TemplateValueOnlyFormatters;
        public static string TemplateOpenRange = GrapeCity.Documents.Word.Localization.Strings.TemplateOpenRange;
        public static string ChildlessTemplateException = GrapeCity.Documents.Word.Localization.Strings.ChildlessTemplateException;
        public static string EndTemplateException = GrapeCity.Documents.Word.Localization.Strings.EndTemplateException;
        public static string InvalidChildTemplateSyntaxException = GrapeCity.Documents.Word.Localization.Strings.InvalidChildTemplateSyntaxException;
        public static string InvalidChildTemplateKeyException = GrapeCity.Documents.Word.Localization.Strings.InvalidChildTemplateKeyException;
        public static string OnlyEndTemplateException = GrapeCity.Documents.Word.Localization.Strings.OnlyEndTemplateException;
        public static string InvalidEndTemplateException = GrapeCity.Documents.Word.Localization.Strings.InvalidEndTemplateException;
        public static string JoinTemplateTypeException = GrapeCity.Documents.Word.Localization.Strings.JoinTemplateTypeException;
        public static string JointTemplateKeyException = GrapeCity.Documents.Word.Localization.Strings.JointTemplateKeyException;
        public static string InvalidRootTemplateException = GrapeCity.Documents.Word.Localization.Strings.InvalidRootTemplateException;
        public static string InvalidTemplateStructRootEmptyException = GrapeCity.Documents.Word.Localization.Strings.InvalidTemplateStructRootEmptyException;
        public static string InvalidTemplateStructRootSeveralException = GrapeCity.Documents.Word.Localization.Strings.InvalidTemplateStructRootSeveralException;
        public static string InvalidValueTemplateException = GrapeCity.Documents.Word.Localization.Strings.InvalidValueTemplateException;
        public static string NotRangeTemplateException = GrapeCity.Documents.Word.Localization.Strings.NotRangeTemplateException;
        public static string TemplateShapeImageNotAloneException = GrapeCity.Documents.Word.Localization.Strings.TemplateShapeImageNotAloneException;
        public static string TemplateCollectorNotFinalizedException = GrapeCity.Documents.Word.Localization.Strings.TemplateCollectorNotFinalizedException;
        public static string TemplateCollectorAlreadyFinalizedCannotAdd = GrapeCity.Documents.Word.Localization.Strings.TemplateCollectorAlreadyFinalizedCannotAdd;
        public static string TemplateCollectorAlreadyFinalized = GrapeCity.Documents.Word.Localization.Strings.TemplateCollectorAlreadyFinalized;
        public static string TemplateCollectorCannotFindParentRange = GrapeCity.Documents.Word.Localization.Strings.TemplateCollectorCannotFindParentRange;
        public static string TemplateCollectorInternalEmptySynthethicRange = GrapeCity.Documents.Word.Localization.Strings.TemplateCollectorInternalEmptySynthethicRange;
        public static string TemplateCollectorMismatchSameTemplateStartEnd = GrapeCity.Documents.Word.Localization.Strings.TemplateCollectorMismatchSameTemplateStartEnd;
        public static string TemplateCollectorStartNotFound = GrapeCity.Documents.Word.Localization.Strings.TemplateCollectorStartNotFound;
        public static string TemplateCollectorEndNotFound = GrapeCity.Documents.Word.Localization.Strings.TemplateCollectorEndNotFound;
        public static string TemplateIndexerParentLinkNotFound = GrapeCity.Documents.Word.Localization.Strings.TemplateIndexerParentLinkNotFound;
        public static string TemplateFillerIndexingValueTemplate = GrapeCity.Documents.Word.Localization.Strings.TemplateFillerIndexingValueTemplate;
        public static string TemplateDataSourcesConflicts = GrapeCity.Documents.Word.Localization.Strings.TemplateDataSourcesConflicts;
        public static string TemplateSeqInvalidName = GrapeCity.Documents.Word.Localization.Strings.TemplateSeqInvalidName;
        public static string TemplateInvalidKeyName = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidKeyName;
        public static string TemplateSeqNameAlreadyPresent = GrapeCity.Documents.Word.Localization.Strings.TemplateSeqNameAlreadyPresent;
        public static string TemplateCannotFollowSequence = GrapeCity.Documents.Word.Localization.Strings.TemplateCannotFollowSequence;
        public static string TemplateSeqNameDoesntExists = GrapeCity.Documents.Word.Localization.Strings.TemplateSeqNameDoesntExists;
        public static string TemplateMultipleFollowerFormattersDefined = GrapeCity.Documents.Word.Localization.Strings.TemplateMultipleFollowerFormattersDefined;
        public static string TemplateMultipleSeqFormattersDefined = GrapeCity.Documents.Word.Localization.Strings.TemplateMultipleSeqFormattersDefined;
        public static string TemplateBothSeqAndFollowerFormattersDefined = GrapeCity.Documents.Word.Localization.Strings.TemplateBothSeqAndFollowerFormattersDefined;
        public static string TemplateValueFormatterUsedAsRange = GrapeCity.Documents.Word.Localization.Strings.TemplateValueFormatterUsedAsRange;
        public static string TemplateRangeFormatterUsedAsValue = GrapeCity.Documents.Word.Localization.Strings.TemplateRangeFormatterUsedAsValue;
        public static string TemplateFormatterUnknownTypeApply = GrapeCity.Documents.Word.Localization.Strings.TemplateFormatterUnknownTypeApply;
        public static string TemplateDataMemberNotFound = GrapeCity.Documents.Word.Localization.Strings.TemplateDataMemberNotFound;
        public static string TemplateValueHaveNoParent = GrapeCity.Documents.Word.Localization.Strings.TemplateValueHaveNoParent;
        public static string TemplateBatchRootBlockCannotAdd = GrapeCity.Documents.Word.Localization.Strings.TemplateBatchRootBlockCannotAdd;
        public static string TemplateBatchRootBlockCannotHideAlreadyHidden = GrapeCity.Documents.Word.Localization.Strings.TemplateBatchRootBlockCannotHideAlreadyHidden;
        public static string TemplateBatchRootBlockCannotHideAlreadyDeleted = GrapeCity.Documents.Word.Localization.Strings.TemplateBatchRootBlockCannotHideAlreadyDeleted;
        public static string TemplateBatchRootBlockCannotRestoreAlreadyRestored = GrapeCity.Documents.Word.Localization.Strings.TemplateBatchRootBlockCannotRestoreAlreadyRestored;
        public static string TemplateBatchRootBlockCannotRestoreAlreadyDeleted = GrapeCity.Documents.Word.Localization.Strings.TemplateBatchRootBlockCannotRestoreAlreadyDeleted;
        public static string IterationOverDataTableColumnException = GrapeCity.Documents.Word.Localization.Strings.IterationOverDataTableColumnException;
        public static string InvalidSiblingsTemplateDispositionException = GrapeCity.Documents.Word.Localization.Strings.InvalidSiblingsTemplateDispositionException;
        public static string TemplateFormatterConflict = GrapeCity.Documents.Word.Localization.Strings.TemplateFormatterConflict;
        public static string TemplatePbbInWrongPlace = GrapeCity.Documents.Word.Localization.Strings.TemplatePbbInWrongPlace;
        public static string TemplateSyntheticPbbInconsistentStartEnd = GrapeCity.Documents.Word.Localization.Strings.TemplateSyntheticPbbInconsistentStartEnd;
        public static string TemplateRbbInWrongPlace = GrapeCity.Documents.Word.Localization.Strings.TemplateRbbInWrongPlace;
        public static string TemplatePbbInRbb = GrapeCity.Documents.Word.Localization.Strings.TemplatePbbInRbb;
        /// <summary>
        /// The formatter-format and tag-format entries from here to
        /// TemplateInvalidTagFormatEmptyTag are texts only. The parsing rules their names refer to,
        /// such as colons, braces, points and spaces, are checked by whichever code raises them,
        /// not here.
        /// </summary>
        public static string TemplateInvalidFormatterFormatAbsentColon = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidFormatterFormatAbsentColon;
        public static string TemplateInvalidFormatterFormatMultipleColons = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidFormatterFormatMultipleColons;
        public static string TemplateInvalidFormatterFormatInvalidServiceCharInsideParam = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidFormatterFormatInvalidServiceCharInsideParam;
        public static string TemplateInvalidFormatterFormatInvalidChar = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidFormatterFormatInvalidChar;
        public static string TemplateInvalidFormatterFormatAbsentOpenBrace = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidFormatterFormatAbsentOpenBrace;
        public static string TemplateInvalidFormatterFormatAbsentClosingBrace = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidFormatterFormatAbsentClosingBrace;
        public static string TemplateInvalidFormatterFormatAbsentFormatterName = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidFormatterFormatAbsentFormatterName;
        public static string TemplateInvalidTagFormatMultipleOpenBraces = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidTagFormatMultipleOpenBraces;
        public static string TemplateInvalidTagFormatSpaceInbetween = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidTagFormatSpaceInbetween;
        public static string TemplateInvalidTagFormatInvalidChar = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidTagFormatInvalidChar;
        public static string TemplateInvalidTagFormatStartsFromPoint = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidTagFormatStartsFromPoint;
        public static string TemplateInvalidTagFormatEndsWithPoint = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidTagFormatEndsWithPoint;
        public static string TemplateInvalidTagFormatMultipleConsecutivePoints = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidTagFormatMultipleConsecutivePoints;
        public static string TemplateInvalidTagFormatEmptyTag = GrapeCity.Documents.Word.Localization.Strings.TemplateInvalidTagFormatEmptyTag;
        public static string NullValueUsedInAggregateFunctionException = GrapeCity.Documents.Word.Localization.Strings.NullValueUsedInAggregateFunctionException;
        public static string InvalidTypeUsedInAggregateFunctionException = GrapeCity.Documents.Word.Localization.Strings.InvalidTypeUsedInAggregateFunctionException;
        public static string InstanceContainsDataException = GrapeCity.Documents.Word.Localization.Strings.InstanceContainsDataException;
        public static string NotBooleanResultException = GrapeCity.Documents.Word.Localization.Strings.NotBooleanResultException;
        public static string IncorrectUsageOfTemplateParametersException = GrapeCity.Documents.Word.Localization.Strings.IncorrectUsageOfTemplateParametersException;
        /// <summary>
        /// Unlike the entries around it, this field is set from a fixed English literal rather than
        /// a Strings lookup, so its text does not vary with the resource set. The doubled braces
        /// are escape pairs for string.Format, which turns each {{ into { and each }} into } when
        /// the text is used as a format string. The literal names the if, else and endif tags and
        /// requires them to stay within one table.
        /// </summary>
        public static string InvalidConditionalInTableSameTableException = "'{{if}}', '{{else}}' and '{{endif}}' tags of {{if}}...{{endif}} or {{if}}...{{else}}...{{endif}} blocks must remain in same table.";
        /// <summary>
        /// The remaining conditional-in-table entries are lookups again, so within this family only
        /// the same-table text stays fixed when the resource set changes.
        /// </summary>
        public static string InvalidConditionalInTableStartNotFirstColumnException = GrapeCity.Documents.Word.Localization.Strings.InvalidConditionalInTableStartNotFirstColumnException;
        public static string InvalidConditionalInTableContentBeforeStartException = GrapeCity.Documents.Word.Localization.Strings.InvalidConditionalInTableContentBeforeStartException;
        public static string InvalidConditionalInTableEndNotLastColumnException = GrapeCity.Documents.Word.Localization.Strings.InvalidConditionalInTableEndNotLastColumnException;
        public static string InvalidConditionalInTableContentAfterEndException = GrapeCity.Documents.Word.Localization.Strings.InvalidConditionalInTableContentAfterEndException;
        public static string InvalidConditionalInTableElseNotFirstOrLastColumnException = GrapeCity.Documents.Word.Localization.Strings.InvalidConditionalInTableElseNotFirstOrLastColumnException;
        public static string InvalidConditionalInTableContentBeforeElseException = GrapeCity.Documents.Word.Localization.Strings.InvalidConditionalInTableContentBeforeElseException;
        public static string InvalidConditionalInTableContentBeforeAfterElseException = GrapeCity.Documents.Word.Localization.Strings.InvalidConditionalInTableContentBeforeAfterElseException;
        public static string InvalidConditionalInTableElseSameCellAsStartOrEnd = GrapeCity.Documents.Word.Localization.Strings.InvalidConditionalInTableElseSameCellAsStartOrEnd;
        public static string IncorrectUsageOfTemplateParameterException = GrapeCity.Documents.Word.Localization.Strings.IncorrectUsageOfTemplateParameterException;
        public static string FillTypeUnavailableException = GrapeCity.Documents.Word.Localization.Strings.FillTypeUnavailableException;
        public static string ShapeEffectAbsentColorException = GrapeCity.Documents.Word.Localization.Strings.ShapeEffectAbsentColorException;
        public static string ReadingModeRequiredForPropertyWorkException = GrapeCity.Documents.Word.Localization.Strings.ReadingModeRequiredForPropertyWorkException;
        /// <summary>
        /// FieldTooManyNumericSwitches and the field entries after it are initialized once. The
        /// related FieldSwitchNotSpecified and FieldNumericSwitchMustBeFirst further up are
        /// properties that re-read their text on each access. Both kinds return the Strings text,
        /// but only the properties pick up a later change.
        /// </summary>
        public static string FieldTooManyNumericSwitches = GrapeCity.Documents.Word.Localization.Strings.FieldTooManyNumericSwitches;
        public static string FieldArgumentTooLarge = GrapeCity.Documents.Word.Localization.Strings.FieldArgumentTooLarge;
        public static string FieldFormatUnmatchedQuote = GrapeCity.Documents.Word.Localization.Strings.FieldFormatUnmatchedQuote;
        public static string FieldFormatUnmatchedDoubleQuote = GrapeCity.Documents.Word.Localization.Strings.FieldFormatUnmatchedDoubleQuote;
        public static string FieldFormatSpaceRestricted = GrapeCity.Documents.Word.Localization.Strings.FieldFormatSpaceRestricted;
        public static string FieldFormatNoArgument = GrapeCity.Documents.Word.Localization.Strings.FieldFormatNoArgument;
        public static string FieldFormatExceedQuotedRegion = GrapeCity.Documents.Word.Localization.Strings.FieldFormatExceedQuotedRegion;
        public static string FieldSwitchLeadingPlusSignForbidden = GrapeCity.Documents.Word.Localization.Strings.FieldSwitchLeadingPlusSignForbidden;
        public static string FieldSwitchCannotConvertStringToNumber = GrapeCity.Documents.Word.Localization.Strings.FieldSwitchCannotConvertStringToNumber;
        /// <summary>
        /// Separate entries exist for a duplicate switch and a duplicate culture converter. A
        /// registration path that reports both cases can therefore give distinct texts without
        /// formatting them apart.
        /// </summary>
        public static string FieldSwitchAlreadyRegistered = GrapeCity.Documents.Word.Localization.Strings.FieldSwitchAlreadyRegistered;
        public static string FieldSwitchCultureConverterAlreadyRegistered = GrapeCity.Documents.Word.Localization.Strings.FieldSwitchCultureConverterAlreadyRegistered;
        public static string FieldSwitchCultureUniversalConverterNotFound = GrapeCity.Documents.Word.Localization.Strings.FieldSwitchCultureUniversalConverterNotFound;
        /// <summary>
        /// This is the last initializer in declaration order. Each initializer reads only its own
        /// Strings entry and none reads another field of this class, so the order in which they run
        /// does not change any value.
        /// </summary>
        public static string FieldUpdaterOutlineTextCollectorIllegalState = GrapeCity.Documents.Word.Localization.Strings.FieldUpdaterOutlineTextCollectorIllegalState;
    }
}
