/*
 * Supplies the rest of the library with named, culture-aware strings read from the
 * "GrapeCity.Documents.Word.Localization.Strings" resources embedded in the assembly that holds
 * this class. The ResourceManager getter builds one manager on first use and keeps it in a static
 * field. Every string property then calls GetString with its own key and the shared
 * resourceCulture. With resourceCulture left null, each lookup follows the calling thread's
 * CurrentUICulture, so one property can return different text on different threads. Setting
 * Culture once redirects every later lookup in the process.
 */
using System.Text;
using System.Resources;
using System.Reflection;

namespace GrapeCity.Documents.Word.Localization
{
    /// <summary>
    /// Only the static members carry behaviour, and callers reach them through the type name. No
    /// string is cached in this class. Each property read is a fresh ResourceManager lookup, so a
    /// change to Culture takes effect on the very next read.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Strings
    {
        /// <summary>
        /// Null until ResourceManager is first read, then the single manager that every string
        /// property uses. The null check and the assignment are not under a lock, so two threads
        /// arriving together may each build a manager. Both managers use the same base name and
        /// assembly, and the field keeps whichever assignment lands last.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        /// <summary>
        /// Culture override passed to every GetString call. While it is null, ResourceManager
        /// resolves each lookup against the CurrentUICulture of the calling thread at that moment.
        /// The field is static, so a value set here applies to all threads and all properties.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// The class holds no instance fields, so an instance made with this constructor exposes
        /// nothing beyond the static members.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings()
        {
        }

        /// <summary>
        /// Returns the shared manager, creating it on the first call. Every string property reads
        /// through this getter, so this is the only place that fixes the base name and the source
        /// assembly.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // This branch runs only until the field is set. After that the same manager is
                // returned each time, and its internal resource-set cache is reused across all
                // lookups.
                if ((resourceMan == null))
                {
                    // The base name must match the manifest name of the embedded resource exactly.
                    // The constructor loads nothing. A wrong name shows up later, when GetString
                    // finds no resource set even for the neutral culture and throws
                    // MissingManifestResourceException. Passing this class's own assembly makes
                    // the manager look for satellite assemblies alongside it.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GrapeCity.Documents.Word.Localization.Strings", typeof(Strings).GetTypeInfo().Assembly);
                    // The local is filled first and then stored, so the field never refers to an
                    // object whose constructor has not finished.
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Exposes the culture override that all string properties pass to the manager. It reads as
        /// null unless some caller has assigned it.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                // The new value takes effect at the next property read, since nothing here caches
                // text. Assigning null returns lookups to the thread's CurrentUICulture. For
                // example, after setting a French culture, a read of Above asks the French
                // resources first and falls back toward the neutral resources if the key is
                // missing there.
                resourceCulture = value;
            }
        }

        /// <summary>
        /// First of the string properties, and every one follows this pattern. It passes a key and
        /// resourceCulture to GetString. If no resource set in the fallback chain holds that key,
        /// the result is null rather than an exception, so a caller that formats or throws with the
        /// value receives null.
        /// </summary>
        internal static string Above
        {
            get { return ResourceManager.GetString("Above", resourceCulture); }
        }

        /// <summary>
        /// The key literal equals the property name. If the entry is renamed in the resource file,
        /// this literal must change with it, or the getter quietly starts returning null.
        /// </summary>
        internal static string AbsentImageCodecException
        {
            get { return ResourceManager.GetString("AbsentImageCodecException", resourceCulture); }
        }

        /// <summary>
        /// Here the key differs from the property name: the literal keeps the underscore in
        /// "Arg_ArrayPlusOffTooSmall" that the property name drops. A search of the resource file
        /// for the property name will not find this entry.
        /// </summary>
        internal static string ArgArrayPlusOffTooSmall
        {
            get { return ResourceManager.GetString("Arg_ArrayPlusOffTooSmall", resourceCulture); }
        }

        /// <summary>
        /// Another entry whose key carries an underscore absent from the property name. The lookup
        /// depends only on the literal.
        /// </summary>
        internal static string ArgKeyNotFoundWithKey
        {
            get { return ResourceManager.GetString("Arg_KeyNotFoundWithKey", resourceCulture); }
        }

        /// <summary>
        /// The property drops the underscore, but the key "Argument_AddingDuplicateWithKey" keeps
        /// it. Any rename must follow the literal.
        /// </summary>
        internal static string ArgumentAddingDuplicateWithKey
        {
            get { return ResourceManager.GetString("Argument_AddingDuplicateWithKey", resourceCulture); }
        }

        /// <summary>
        /// The same underscore mapping applies: ArgumentInvalidOffLen reads the entry stored as
        /// "Argument_InvalidOffLen".
        /// </summary>
        internal static string ArgumentInvalidOffLen
        {
            get { return ResourceManager.GetString("Argument_InvalidOffLen", resourceCulture); }
        }

        /// <summary>
        /// From here the Argument keys again match their property names character for character.
        /// </summary>
        internal static string ArgumentBelongsToAnotherBodyException
        {
            get { return ResourceManager.GetString("ArgumentBelongsToAnotherBodyException", resourceCulture); }
        }

        /// <summary>
        /// If the resource stored under this key were not a string, GetString would throw
        /// InvalidOperationException instead of returning it. Every property here relies on its
        /// entry being string-typed.
        /// </summary>
        internal static string ArgumentGreaterThenCollectionCountException
        {
            get { return ResourceManager.GetString("ArgumentGreaterThenCollectionCountException", resourceCulture); }
        }

        /// <summary>
        /// The text is looked up again on each read. Two reads separated by a change to Culture can
        /// return text from two different cultures.
        /// </summary>
        internal static string ArgumentMustBeBetweenException
        {
            get { return ResourceManager.GetString("ArgumentMustBeBetweenException", resourceCulture); }
        }

        /// <summary>
        /// The literal must stay identical to the entry name as written in the resources,
        /// "Exeption" included. Changing the spelling in only one of the two places breaks the
        /// lookup.
        /// </summary>
        internal static string ArgumentMustBeGreaterOrEqualsExeption
        {
            get { return ResourceManager.GetString("ArgumentMustBeGreaterOrEqualsExeption", resourceCulture); }
        }

        /// <summary>
        /// The culture argument is the static field, not a parameter, so a caller cannot choose a
        /// culture for a single read of this property.
        /// </summary>
        internal static string ArgumentMustBeLessException
        {
            get { return ResourceManager.GetString("ArgumentMustBeLessException", resourceCulture); }
        }

        /// <summary>
        /// This key has no underscore, so it matches the property name exactly.
        /// </summary>
        internal static string ArgumentMustBeZeroOrPositiveException
        {
            get { return ResourceManager.GetString("ArgumentMustBeZeroOrPositiveException", resourceCulture); }
        }

        /// <summary>
        /// Lookups are case-sensitive because the manager's IgnoreCase stays at its default of
        /// false. "NullOrEmpty" must match the resource entry's casing.
        /// </summary>
        internal static string ArgumentNullOrEmptyException
        {
            get { return ResourceManager.GetString("ArgumentNullOrEmptyException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name. A missing entry gives null in every culture, because
        /// even the neutral resources lack it.
        /// </summary>
        internal static string ArgumentNullOrWhiteSpaceException
        {
            get { return ResourceManager.GetString("ArgumentNullOrWhiteSpaceException", resourceCulture); }
        }

        /// <summary>
        /// The key is "ArgumentOutOfRange_Index", with an underscore the property name omits.
        /// </summary>
        internal static string ArgumentOutOfRangeIndex
        {
            get { return ResourceManager.GetString("ArgumentOutOfRange_Index", resourceCulture); }
        }

        /// <summary>
        /// The key is "ArgumentOutOfRange_NeedNonNegNum". As with the other underscore keys, only
        /// the literal ties this property to its entry.
        /// </summary>
        internal static string ArgumentOutOfRangeNeedNonNegNum
        {
            get { return ResourceManager.GetString("ArgumentOutOfRange_NeedNonNegNum", resourceCulture); }
        }

        /// <summary>
        /// From here the keys return to the plain form, equal to the property name.
        /// </summary>
        internal static string BaseStyleListTypeException
        {
            get { return ResourceManager.GetString("BaseStyleListTypeException", resourceCulture); }
        }

        /// <summary>
        /// A short key with no suffix. While Culture is null, the returned text depends on the UI
        /// culture of whichever thread performs the read.
        /// </summary>
        internal static string Below
        {
            get { return ResourceManager.GetString("Below", resourceCulture); }
        }

        /// <summary>
        /// Like the other getters, it reads through ResourceManager on each access, so the shared
        /// manager is created here if this is the first string read in the process.
        /// </summary>
        internal static string BodyDoNotSupportContentTypeException
        {
            get { return ResourceManager.GetString("BodyDoNotSupportContentTypeException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name, and the value comes back exactly as stored, with no
        /// trimming or formatting applied here.
        /// </summary>
        internal static string BookmarkNameAlreadyExistsException
        {
            get { return ResourceManager.GetString("BookmarkNameAlreadyExistsException", resourceCulture); }
        }

        /// <summary>
        /// This key lacks the Exception suffix that many neighbours carry. The lookup works the
        /// same way, since the suffix is only part of the key text.
        /// </summary>
        internal static string BrokenTableStructure
        {
            get { return ResourceManager.GetString("BrokenTableStructure", resourceCulture); }
        }

        /// <summary>
        /// Reads the entry under the exact property name, using the shared culture.
        /// </summary>
        internal static string BulletListOneCharException
        {
            get { return ResourceManager.GetString("BulletListOneCharException", resourceCulture); }
        }

        internal static string BulletListPropertyException
        {
            get { return ResourceManager.GetString("BulletListPropertyException", resourceCulture); }
        }

        /// <summary>
        /// The lookup goes through the same cached manager as every other property, so repeated
        /// reads cost a dictionary lookup in the manager's resource set rather than a reload.
        /// </summary>
        internal static string CannotChangeRelatedPropertyException
        {
            get { return ResourceManager.GetString("CannotChangeRelatedPropertyException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name. Any formatting or argument substitution happens in
        /// the caller after this returns.
        /// </summary>
        internal static string CannotCompileExpressionException
        {
            get { return ResourceManager.GetString("CannotCompileExpressionException", resourceCulture); }
        }

        internal static string CannotCopyOMathElementException
        {
            get { return ResourceManager.GetString("CannotCopyOMathElementException", resourceCulture); }
        }

        /// <summary>
        /// A culture-specific satellite resource can override this text. Without one, the neutral
        /// embedded resource supplies it.
        /// </summary>
        internal static string CannotUpdateFieldException
        {
            get { return ResourceManager.GetString("CannotUpdateFieldException", resourceCulture); }
        }

        /// <summary>
        /// The key is identical to the property name.
        /// </summary>
        internal static string CellIdAlreadyExistsException
        {
            get { return ResourceManager.GetString("CellIdAlreadyExistsException", resourceCulture); }
        }

        internal static string ChildlessTemplateException
        {
            get { return ResourceManager.GetString("ChildlessTemplateException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name, and the lookup uses resourceCulture at the moment of
        /// the call.
        /// </summary>
        internal static string CollectionCountCannotBeLessThanException
        {
            get { return ResourceManager.GetString("CollectionCountCannotBeLessThanException", resourceCulture); }
        }

        /// <summary>
        /// Another key without the Exception suffix. The lookup is otherwise identical.
        /// </summary>
        internal static string ColorIsAbsent
        {
            get { return ResourceManager.GetString("ColorIsAbsent", resourceCulture); }
        }

        internal static string CommentAlreadyRegisteredException
        {
            get { return ResourceManager.GetString("CommentAlreadyRegisteredException", resourceCulture); }
        }

        /// <summary>
        /// The text comes back unformatted. Filling in any placeholders it may hold is left to the
        /// caller, and a null result would reach that formatting call unchanged.
        /// </summary>
        internal static string CommentLabelFormat
        {
            get { return ResourceManager.GetString("CommentLabelFormat", resourceCulture); }
        }

        internal static string CommentParagraphIdAlreadyExistsException
        {
            get { return ResourceManager.GetString("CommentParagraphIdAlreadyExistsException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name. The FC-suffixed entry two properties down is a
        /// separate key with its own value.
        /// </summary>
        internal static string ComplexFieldCopyUnknownException
        {
            get { return ResourceManager.GetString("ComplexFieldCopyUnknownException", resourceCulture); }
        }

        /// <summary>
        /// A distinct key from the property above. The extra "FC" in the literal makes these two
        /// independent resource entries.
        /// </summary>
        internal static string ComplexFieldCopyUnknownFCException
        {
            get { return ResourceManager.GetString("ComplexFieldCopyUnknownFCException", resourceCulture); }
        }

        internal static string ContentChildlessException
        {
            get { return ResourceManager.GetString("ContentChildlessException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name, and the lookup follows the shared culture.
        /// </summary>
        internal static string ContentMarkDeleteException
        {
            get { return ResourceManager.GetString("ContentMarkDeleteException", resourceCulture); }
        }

        internal static string ContentNotCloneableException
        {
            get { return ResourceManager.GetString("ContentNotCloneableException", resourceCulture); }
        }

        internal static string ContentNotSplittableException
        {
            get { return ResourceManager.GetString("ContentNotSplittableException", resourceCulture); }
        }

        /// <summary>
        /// Values read here are not validated. Whatever string the resolved culture holds is
        /// returned as is.
        /// </summary>
        internal static string CustomXmlPartAlreadyExistsException
        {
            get { return ResourceManager.GetString("CustomXmlPartAlreadyExistsException", resourceCulture); }
        }

        /// <summary>
        /// This starts a run of properties whose keys all begin with "DataSource". Each key equals
        /// its property name, and each is read with the shared culture.
        /// </summary>
        internal static string DataSourceActionNotProvided
        {
            get { return ResourceManager.GetString("DataSourceActionNotProvided", resourceCulture); }
        }

        internal static string DataSourceAlreadyDefinedName
        {
            get { return ResourceManager.GetString("DataSourceAlreadyDefinedName", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name, and the value is looked up fresh on every read.
        /// </summary>
        internal static string DataSourceAnonymousAccessRestricted
        {
            get { return ResourceManager.GetString("DataSourceAnonymousAccessRestricted", resourceCulture); }
        }

        internal static string DataSourceCannotFindField
        {
            get { return ResourceManager.GetString("DataSourceCannotFindField", resourceCulture); }
        }

        /// <summary>
        /// A separate entry from the one just above; the extra "OfType" in the key keeps them
        /// apart.
        /// </summary>
        internal static string DataSourceCannotFindFieldOfType
        {
            get { return ResourceManager.GetString("DataSourceCannotFindFieldOfType", resourceCulture); }
        }

        internal static string DataSourceInvalidTemplateField
        {
            get { return ResourceManager.GetString("DataSourceInvalidTemplateField", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name. Its text, like all others, can differ by UI culture.
        /// </summary>
        internal static string DataSourceIsNull
        {
            get { return ResourceManager.GetString("DataSourceIsNull", resourceCulture); }
        }

        internal static string DataSourceMalformedName
        {
            get { return ResourceManager.GetString("DataSourceMalformedName", resourceCulture); }
        }

        /// <summary>
        /// The lookup is case-sensitive, so the lowercase "b" in "Mustbe" must match the resource
        /// entry exactly.
        /// </summary>
        internal static string DataSourceMustbeSingle
        {
            get { return ResourceManager.GetString("DataSourceMustbeSingle", resourceCulture); }
        }

        internal static string DataSourceNameNotFound
        {
            get { return ResourceManager.GetString("DataSourceNameNotFound", resourceCulture); }
        }

        internal static string DataSourceNotAvailable
        {
            get { return ResourceManager.GetString("DataSourceNotAvailable", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name, resolved through the usual culture fallback.
        /// </summary>
        internal static string DataSourceNotExists
        {
            get { return ResourceManager.GetString("DataSourceNotExists", resourceCulture); }
        }

        internal static string DataSourceNotFoundTemplatePath
        {
            get { return ResourceManager.GetString("DataSourceNotFoundTemplatePath", resourceCulture); }
        }

        /// <summary>
        /// The last key with the "DataSource" prefix, and it follows the same pattern as the rest.
        /// </summary>
        internal static string DataSourceTableNotExists
        {
            get { return ResourceManager.GetString("DataSourceTableNotExists", resourceCulture); }
        }

        /// <summary>
        /// This value is read through the same culture lookup as the messages. A satellite assembly
        /// for a culture can therefore supply a different value, and a missing entry yields null to
        /// a caller that uses the result as a default.
        /// </summary>
        internal static string DefaultCheckboxFont
        {
            get { return ResourceManager.GetString("DefaultCheckboxFont", resourceCulture); }
        }

        /// <summary>
        /// Also a default resolved per culture. With Culture null, a thread with a different UI
        /// culture can receive a different value.
        /// </summary>
        internal static string DefaultCheckedCharacter
        {
            get { return ResourceManager.GetString("DefaultCheckedCharacter", resourceCulture); }
        }

        /// <summary>
        /// A per-culture value. Changing Culture changes which resource set supplies it on the next
        /// read.
        /// </summary>
        internal static string DefaultContentControlDateFormat
        {
            get { return ResourceManager.GetString("DefaultContentControlDateFormat", resourceCulture); }
        }

        /// <summary>
        /// The value is resolved through resourceCulture like every other entry. Caching a copy of
        /// the result elsewhere would freeze it at the culture active at that moment.
        /// </summary>
        internal static string DefaultContentControlDateLocale
        {
            get { return ResourceManager.GetString("DefaultContentControlDateLocale", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name and is read with the shared culture.
        /// </summary>
        internal static string DefaultContentControlGallery
        {
            get { return ResourceManager.GetString("DefaultContentControlGallery", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string DefaultListStyleChangeException
        {
            get { return ResourceManager.GetString("DefaultListStyleChangeException", resourceCulture); }
        }

        internal static string DefaultParagraphStyleChangeException
        {
            get { return ResourceManager.GetString("DefaultParagraphStyleChangeException", resourceCulture); }
        }

        /// <summary>
        /// The literal must match the resource entry as written, "Placehoder" included. The same
        /// holds for the four properties that follow.
        /// </summary>
        internal static string DefaultPlacehoderBuildingBlock
        {
            get { return ResourceManager.GetString("DefaultPlacehoderBuildingBlock", resourceCulture); }
        }

        /// <summary>
        /// The key shares the "DefaultPlacehoder" prefix with its neighbours. Each of them is a
        /// separate entry.
        /// </summary>
        internal static string DefaultPlacehoderDate
        {
            get { return ResourceManager.GetString("DefaultPlacehoderDate", resourceCulture); }
        }

        internal static string DefaultPlacehoderList
        {
            get { return ResourceManager.GetString("DefaultPlacehoderList", resourceCulture); }
        }

        internal static string DefaultPlacehoderRepeat
        {
            get { return ResourceManager.GetString("DefaultPlacehoderRepeat", resourceCulture); }
        }

        /// <summary>
        /// The key matches its property name letter for letter, including case.
        /// </summary>
        internal static string DefaultPlacehoderText
        {
            get { return ResourceManager.GetString("DefaultPlacehoderText", resourceCulture); }
        }

        /// <summary>
        /// This key is spelled "PlaceHolder" with a capital H, unlike the "Placehoder" keys above.
        /// Because lookups are case-sensitive, each key must match its own entry exactly.
        /// </summary>
        internal static string DefaultPlaceHolderImageName
        {
            get { return ResourceManager.GetString("DefaultPlaceHolderImageName", resourceCulture); }
        }

        /// <summary>
        /// A plain key, equal to the property name.
        /// </summary>
        internal static string DefaultStyleIsNullException
        {
            get { return ResourceManager.GetString("DefaultStyleIsNullException", resourceCulture); }
        }

        internal static string DefaultTableStyleChangeException
        {
            get { return ResourceManager.GetString("DefaultTableStyleChangeException", resourceCulture); }
        }

        /// <summary>
        /// Read through the same lookup as the checked-character default above, so both come from
        /// the same culture's resources when that culture defines them.
        /// </summary>
        internal static string DefaultUncheckedCharacter
        {
            get { return ResourceManager.GetString("DefaultUncheckedCharacter", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name, and the shared culture applies.
        /// </summary>
        internal static string DeleteBuiltInStyleException
        {
            get { return ResourceManager.GetString("DeleteBuiltInStyleException", resourceCulture); }
        }

        internal static string DeleteInheritedTabStopException
        {
            get { return ResourceManager.GetString("DeleteInheritedTabStopException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name and is resolved afresh on each read.
        /// </summary>
        internal static string DeleteLonelySectionException
        {
            get { return ResourceManager.GetString("DeleteLonelySectionException", resourceCulture); }
        }

        internal static string DetachedNodeForXpathException
        {
            get { return ResourceManager.GetString("DetachedNodeForXpathException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name. The returned text is not combined with any argument
        /// here.
        /// </summary>
        internal static string DocumentPropertyAlreadyExistsException
        {
            get { return ResourceManager.GetString("DocumentPropertyAlreadyExistsException", resourceCulture); }
        }

        internal static string DocumentVariableAlreadyExistsException
        {
            get { return ResourceManager.GetString("DocumentVariableAlreadyExistsException", resourceCulture); }
        }

        internal static string DummyString
        {
            get { return ResourceManager.GetString("DummyString", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string EmbeddedFontAlreadyExistsException
        {
            get { return ResourceManager.GetString("EmbeddedFontAlreadyExistsException", resourceCulture); }
        }

        internal static string EmptyListTemplateNameException
        {
            get { return ResourceManager.GetString("EmptyListTemplateNameException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name, and a missing key yields null.
        /// </summary>
        internal static string EmptyStyleNameException
        {
            get { return ResourceManager.GetString("EmptyStyleNameException", resourceCulture); }
        }

        internal static string EndTemplateException
        {
            get { return ResourceManager.GetString("EndTemplateException", resourceCulture); }
        }

        /// <summary>
        /// This starts the keys prefixed "Field". Each key matches its property name and is read
        /// with the shared culture.
        /// </summary>
        internal static string FieldArgumentTooLarge
        {
            get { return ResourceManager.GetString("FieldArgumentTooLarge", resourceCulture); }
        }

        internal static string FieldBookmarkEmptyError
        {
            get { return ResourceManager.GetString("FieldBookmarkEmptyError", resourceCulture); }
        }

        /// <summary>
        /// A separate entry from FieldBookmarkEmptyError just above; the extra "Empty" makes it a
        /// different key.
        /// </summary>
        internal static string FieldBookmarkError
        {
            get { return ResourceManager.GetString("FieldBookmarkError", resourceCulture); }
        }

        internal static string FieldFormatExceedQuotedRegion
        {
            get { return ResourceManager.GetString("FieldFormatExceedQuotedRegion", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string FieldFormatNoArgument
        {
            get { return ResourceManager.GetString("FieldFormatNoArgument", resourceCulture); }
        }

        internal static string FieldFormatSpaceRestricted
        {
            get { return ResourceManager.GetString("FieldFormatSpaceRestricted", resourceCulture); }
        }

        /// <summary>
        /// This entry and the next are separate keys; "Double" in the literal is what tells them
        /// apart.
        /// </summary>
        internal static string FieldFormatUnmatchedDoubleQuote
        {
            get { return ResourceManager.GetString("FieldFormatUnmatchedDoubleQuote", resourceCulture); }
        }

        internal static string FieldFormatUnmatchedQuote
        {
            get { return ResourceManager.GetString("FieldFormatUnmatchedQuote", resourceCulture); }
        }

        internal static string FieldMainBodyOnly
        {
            get { return ResourceManager.GetString("FieldMainBodyOnly", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name, and the value follows the culture in effect at the
        /// read.
        /// </summary>
        internal static string FieldNumericSwitchMustBeFirst
        {
            get { return ResourceManager.GetString("FieldNumericSwitchMustBeFirst", resourceCulture); }
        }

        internal static string FieldSeqEmpty
        {
            get { return ResourceManager.GetString("FieldSeqEmpty", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string FieldSwitchAlreadyRegistered
        {
            get { return ResourceManager.GetString("FieldSwitchAlreadyRegistered", resourceCulture); }
        }

        internal static string FieldSwitchCannotConvertStringToNumber
        {
            get { return ResourceManager.GetString("FieldSwitchCannotConvertStringToNumber", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name exactly, and its length is no concern to
        /// ResourceManager.
        /// </summary>
        internal static string FieldSwitchCultureConverterAlreadyRegistered
        {
            get { return ResourceManager.GetString("FieldSwitchCultureConverterAlreadyRegistered", resourceCulture); }
        }

        internal static string FieldSwitchCultureUniversalConverterNotFound
        {
            get { return ResourceManager.GetString("FieldSwitchCultureUniversalConverterNotFound", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name and is read with resourceCulture.
        /// </summary>
        internal static string FieldSwitchLeadingPlusSignForbidden
        {
            get { return ResourceManager.GetString("FieldSwitchLeadingPlusSignForbidden", resourceCulture); }
        }

        internal static string FieldSwitchNotSpecified
        {
            get { return ResourceManager.GetString("FieldSwitchNotSpecified", resourceCulture); }
        }

        internal static string FieldTocEmpty
        {
            get { return ResourceManager.GetString("FieldTocEmpty", resourceCulture); }
        }

        /// <summary>
        /// A different key from FieldTocEmpty above. The two literals differ by one letter and name
        /// separate entries.
        /// </summary>
        internal static string FieldTofEmpty
        {
            get { return ResourceManager.GetString("FieldTofEmpty", resourceCulture); }
        }

        internal static string FieldTooManyNumericSwitches
        {
            get { return ResourceManager.GetString("FieldTooManyNumericSwitches", resourceCulture); }
        }

        internal static string FieldUnknownSwitchArgument
        {
            get { return ResourceManager.GetString("FieldUnknownSwitchArgument", resourceCulture); }
        }

        /// <summary>
        /// The last "Field"-prefixed key, read like the others.
        /// </summary>
        internal static string FieldUpdaterOutlineTextCollectorIllegalState
        {
            get { return ResourceManager.GetString("FieldUpdaterOutlineTextCollectorIllegalState", resourceCulture); }
        }

        /// <summary>
        /// This starts the "FillAllowed" keys. Each one names its own entry, and they share no
        /// value.
        /// </summary>
        internal static string FillAllowedGradientException
        {
            get { return ResourceManager.GetString("FillAllowedGradientException", resourceCulture); }
        }

        internal static string FillAllowedImageException
        {
            get { return ResourceManager.GetString("FillAllowedImageException", resourceCulture); }
        }

        internal static string FillAllowedNoFillException
        {
            get { return ResourceManager.GetString("FillAllowedNoFillException", resourceCulture); }
        }

        /// <summary>
        /// This is a separate key from FillAllowedImageException; the "No" in the literal
        /// distinguishes them.
        /// </summary>
        internal static string FillAllowedNoImageException
        {
            get { return ResourceManager.GetString("FillAllowedNoImageException", resourceCulture); }
        }

        internal static string FillAllowedPatternException
        {
            get { return ResourceManager.GetString("FillAllowedPatternException", resourceCulture); }
        }

        internal static string FillAllowedSolidException
        {
            get { return ResourceManager.GetString("FillAllowedSolidException", resourceCulture); }
        }

        internal static string FillAllowedTextException
        {
            get { return ResourceManager.GetString("FillAllowedTextException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name and is resolved through the shared culture.
        /// </summary>
        internal static string FillTypeGeometryDisabledException
        {
            get { return ResourceManager.GetString("FillTypeGeometryDisabledException", resourceCulture); }
        }

        internal static string FillTypeNotCompatibleException
        {
            get { return ResourceManager.GetString("FillTypeNotCompatibleException", resourceCulture); }
        }

        internal static string FillTypeUnavailableException
        {
            get { return ResourceManager.GetString("FillTypeUnavailableException", resourceCulture); }
        }

        /// <summary>
        /// This starts the "FindReplace" keys. Each is a plain key read with the shared culture.
        /// </summary>
        internal static string FindReplaceCannotReplaceEmptyTextException
        {
            get { return ResourceManager.GetString("FindReplaceCannotReplaceEmptyTextException", resourceCulture); }
        }

        internal static string FindReplaceFinishedInsideTwoComplexFieldsException
        {
            get { return ResourceManager.GetString("FindReplaceFinishedInsideTwoComplexFieldsException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string FindReplacePatternIsNullException
        {
            get { return ResourceManager.GetString("FindReplacePatternIsNullException", resourceCulture); }
        }

        internal static string FontAlreadyEmbeddedException
        {
            get { return ResourceManager.GetString("FontAlreadyEmbeddedException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name, with no suffix variant.
        /// </summary>
        internal static string FontCanEmbedException
        {
            get { return ResourceManager.GetString("FontCanEmbedException", resourceCulture); }
        }

        /// <summary>
        /// Another key without the Exception suffix; the lookup is unaffected.
        /// </summary>
        internal static string FontDirectoryDoesNotExist
        {
            get { return ResourceManager.GetString("FontDirectoryDoesNotExist", resourceCulture); }
        }

        internal static string FontInfoAlreadyExistsException
        {
            get { return ResourceManager.GetString("FontInfoAlreadyExistsException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name, and the text can differ per culture.
        /// </summary>
        internal static string FormatSchemeFormatMismatch
        {
            get { return ResourceManager.GetString("FormatSchemeFormatMismatch", resourceCulture); }
        }

        internal static string GeometryDoesntSupportTextFramesException
        {
            get { return ResourceManager.GetString("GeometryDoesntSupportTextFramesException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string HashAlgorithmNotSupported
        {
            get { return ResourceManager.GetString("HashAlgorithmNotSupported", resourceCulture); }
        }

        internal static string HasUnresolvedTemplate
        {
            get { return ResourceManager.GetString("HasUnresolvedTemplate", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name and is read with the shared culture.
        /// </summary>
        internal static string IllegalMoveDestinationRangeException
        {
            get { return ResourceManager.GetString("IllegalMoveDestinationRangeException", resourceCulture); }
        }

        /// <summary>
        /// The literal must match the resource entry as written, "Inavlid" included. A rename has
        /// to change both places together.
        /// </summary>
        internal static string InavlidOMathElementToDeleteException
        {
            get { return ResourceManager.GetString("InavlidOMathElementToDeleteException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string IncorrectPasswordLength
        {
            get { return ResourceManager.GetString("IncorrectPasswordLength", resourceCulture); }
        }

        /// <summary>
        /// This entry and the next differ only by the plural "Parameters". They are two separate
        /// keys.
        /// </summary>
        internal static string IncorrectUsageOfTemplateParameterException
        {
            get { return ResourceManager.GetString("IncorrectUsageOfTemplateParameterException", resourceCulture); }
        }

        internal static string IncorrectUsageOfTemplateParametersException
        {
            get { return ResourceManager.GetString("IncorrectUsageOfTemplateParametersException", resourceCulture); }
        }

        internal static string InlineWrapTypeException
        {
            get { return ResourceManager.GetString("InlineWrapTypeException", resourceCulture); }
        }

        /// <summary>
        /// Lookups are case-sensitive, so the capital R after "In" must match the resource entry.
        /// </summary>
        internal static string InReadingModeException
        {
            get { return ResourceManager.GetString("InReadingModeException", resourceCulture); }
        }

        internal static string InsertBetweenSectionsException
        {
            get { return ResourceManager.GetString("InsertBetweenSectionsException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name, and the usual fallback chain applies.
        /// </summary>
        internal static string InsertCellRangeHasNoTableException
        {
            get { return ResourceManager.GetString("InsertCellRangeHasNoTableException", resourceCulture); }
        }

        internal static string InsertInsideSectionException
        {
            get { return ResourceManager.GetString("InsertInsideSectionException", resourceCulture); }
        }

        internal static string InsertPositionOutsideBodyException
        {
            get { return ResourceManager.GetString("InsertPositionOutsideBodyException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string InsertRowRangeHasNoTableException
        {
            get { return ResourceManager.GetString("InsertRowRangeHasNoTableException", resourceCulture); }
        }

        internal static string InstanceContainsDataException
        {
            get { return ResourceManager.GetString("InstanceContainsDataException", resourceCulture); }
        }

        /// <summary>
        /// This starts a long run of "Invalid"-prefixed keys, each equal to its property name.
        /// </summary>
        internal static string InvalidArgumentStyleTypeException
        {
            get { return ResourceManager.GetString("InvalidArgumentStyleTypeException", resourceCulture); }
        }

        internal static string InvalidBaseStyleTypeException
        {
            get { return ResourceManager.GetString("InvalidBaseStyleTypeException", resourceCulture); }
        }

        internal static string InvalidBuildingBlockPlaceholderTypeException
        {
            get { return ResourceManager.GetString("InvalidBuildingBlockPlaceholderTypeException", resourceCulture); }
        }

        internal static string InvalidCharactersException
        {
            get { return ResourceManager.GetString("InvalidCharactersException", resourceCulture); }
        }

        internal static string InvalidCharacterStyleException
        {
            get { return ResourceManager.GetString("InvalidCharacterStyleException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string InvalidCharSetException
        {
            get { return ResourceManager.GetString("InvalidCharSetException", resourceCulture); }
        }

        internal static string InvalidCharStringLengthException
        {
            get { return ResourceManager.GetString("InvalidCharStringLengthException", resourceCulture); }
        }

        internal static string InvalidChildForSplitException
        {
            get { return ResourceManager.GetString("InvalidChildForSplitException", resourceCulture); }
        }

        internal static string InvalidChildTemplateKeyException
        {
            get { return ResourceManager.GetString("InvalidChildTemplateKeyException", resourceCulture); }
        }

        internal static string InvalidChildTemplateSyntaxException
        {
            get { return ResourceManager.GetString("InvalidChildTemplateSyntaxException", resourceCulture); }
        }

        /// <summary>
        /// This starts the "InvalidConditionalInTable" keys. They are long literals that must match
        /// the resource entries exactly.
        /// </summary>
        internal static string InvalidConditionalInTableContentAfterEndException
        {
            get { return ResourceManager.GetString("InvalidConditionalInTableContentAfterEndException", resourceCulture); }
        }

        internal static string InvalidConditionalInTableContentBeforeAfterElseException
        {
            get { return ResourceManager.GetString("InvalidConditionalInTableContentBeforeAfterElseException", resourceCulture); }
        }

        internal static string InvalidConditionalInTableContentBeforeElseException
        {
            get { return ResourceManager.GetString("InvalidConditionalInTableContentBeforeElseException", resourceCulture); }
        }

        internal static string InvalidConditionalInTableContentBeforeStartException
        {
            get { return ResourceManager.GetString("InvalidConditionalInTableContentBeforeStartException", resourceCulture); }
        }

        internal static string InvalidConditionalInTableElseNotFirstOrLastColumnException
        {
            get { return ResourceManager.GetString("InvalidConditionalInTableElseNotFirstOrLastColumnException", resourceCulture); }
        }

        /// <summary>
        /// This key lacks the Exception suffix that the surrounding conditional keys carry. The
        /// literal is what the lookup uses.
        /// </summary>
        internal static string InvalidConditionalInTableElseSameCellAsStartOrEnd
        {
            get { return ResourceManager.GetString("InvalidConditionalInTableElseSameCellAsStartOrEnd", resourceCulture); }
        }

        internal static string InvalidConditionalInTableEndNotLastColumnException
        {
            get { return ResourceManager.GetString("InvalidConditionalInTableEndNotLastColumnException", resourceCulture); }
        }

        internal static string InvalidConditionalInTableStartNotFirstColumnException
        {
            get { return ResourceManager.GetString("InvalidConditionalInTableStartNotFirstColumnException", resourceCulture); }
        }

        /// <summary>
        /// This starts the "InvalidContentControl" keys. Each one is a distinct entry despite the
        /// long shared prefix.
        /// </summary>
        internal static string InvalidContentControlChildControlException
        {
            get { return ResourceManager.GetString("InvalidContentControlChildControlException", resourceCulture); }
        }

        internal static string InvalidContentControlChildException
        {
            get { return ResourceManager.GetString("InvalidContentControlChildException", resourceCulture); }
        }

        internal static string InvalidContentControlLevelChildException
        {
            get { return ResourceManager.GetString("InvalidContentControlLevelChildException", resourceCulture); }
        }

        internal static string InvalidContentControlLevelParentChildException
        {
            get { return ResourceManager.GetString("InvalidContentControlLevelParentChildException", resourceCulture); }
        }

        internal static string InvalidContentControlParentChildException
        {
            get { return ResourceManager.GetString("InvalidContentControlParentChildException", resourceCulture); }
        }

        internal static string InvalidContentControlSingleCharException
        {
            get { return ResourceManager.GetString("InvalidContentControlSingleCharException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string InvalidContentControlSingleChildException
        {
            get { return ResourceManager.GetString("InvalidContentControlSingleChildException", resourceCulture); }
        }

        /// <summary>
        /// A key without the Exception suffix, read the same way as the others.
        /// </summary>
        internal static string InvalidContentObjectType
        {
            get { return ResourceManager.GetString("InvalidContentObjectType", resourceCulture); }
        }

        internal static string InvalidControlContentTypeException
        {
            get { return ResourceManager.GetString("InvalidControlContentTypeException", resourceCulture); }
        }

        internal static string InvalidEmptyValueException
        {
            get { return ResourceManager.GetString("InvalidEmptyValueException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string InvalidEndTemplateException
        {
            get { return ResourceManager.GetString("InvalidEndTemplateException", resourceCulture); }
        }

        /// <summary>
        /// The literal must match the resource entry as written, "Lenght" included.
        /// </summary>
        internal static string InvalidFontNameLenghtException
        {
            get { return ResourceManager.GetString("InvalidFontNameLenghtException", resourceCulture); }
        }

        internal static string InvalidFontPanoseException
        {
            get { return ResourceManager.GetString("InvalidFontPanoseException", resourceCulture); }
        }

        /// <summary>
        /// Another key with no suffix. It is read through the same manager and culture as the rest.
        /// </summary>
        internal static string InvalidHeadingLevelRange
        {
            get { return ResourceManager.GetString("InvalidHeadingLevelRange", resourceCulture); }
        }

        internal static string InvalidInsertLocationToSplitException
        {
            get { return ResourceManager.GetString("InvalidInsertLocationToSplitException", resourceCulture); }
        }

        internal static string InvalidInsertPositionException
        {
            get { return ResourceManager.GetString("InvalidInsertPositionException", resourceCulture); }
        }

        /// <summary>
        /// The literal must match the resource entry as written, "Muliline" included.
        /// </summary>
        internal static string InvalidMulilineContentControlParentChildException
        {
            get { return ResourceManager.GetString("InvalidMulilineContentControlParentChildException", resourceCulture); }
        }

        internal static string InvalidNodeTypeForXpathException
        {
            get { return ResourceManager.GetString("InvalidNodeTypeForXpathException", resourceCulture); }
        }

        /// <summary>
        /// The key is "InvalidOperation_ConcurrentOperationsNotSupported", with an underscore the
        /// property name drops.
        /// </summary>
        internal static string InvalidOperationConcurrentOperationsNotSupported
        {
            get { return ResourceManager.GetString("InvalidOperation_ConcurrentOperationsNotSupported", resourceCulture); }
        }

        /// <summary>
        /// The key is "InvalidOperation_EnumFailedVersion"; only the literal links it to the
        /// resource entry.
        /// </summary>
        internal static string InvalidOperationEnumFailedVersion
        {
            get { return ResourceManager.GetString("InvalidOperation_EnumFailedVersion", resourceCulture); }
        }

        /// <summary>
        /// From here the keys match their property names again.
        /// </summary>
        internal static string InvalidParentComplexFieldException
        {
            get { return ResourceManager.GetString("InvalidParentComplexFieldException", resourceCulture); }
        }

        internal static string InvalidParentContentControlLevelException
        {
            get { return ResourceManager.GetString("InvalidParentContentControlLevelException", resourceCulture); }
        }

        internal static string InvalidParentContentException
        {
            get { return ResourceManager.GetString("InvalidParentContentException", resourceCulture); }
        }

        internal static string InvalidParentContentExtendedException
        {
            get { return ResourceManager.GetString("InvalidParentContentExtendedException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string InvalidParentNodeForXpathException
        {
            get { return ResourceManager.GetString("InvalidParentNodeForXpathException", resourceCulture); }
        }

        internal static string InvalidParentRowException
        {
            get { return ResourceManager.GetString("InvalidParentRowException", resourceCulture); }
        }

        internal static string InvalidParentTableException
        {
            get { return ResourceManager.GetString("InvalidParentTableException", resourceCulture); }
        }

        internal static string InvalidPathGradientTypeException
        {
            get { return ResourceManager.GetString("InvalidPathGradientTypeException", resourceCulture); }
        }

        /// <summary>
        /// This entry and the next differ only by the plural "Types". They are separate keys.
        /// </summary>
        internal static string InvalidPropertyStyleTypeException
        {
            get { return ResourceManager.GetString("InvalidPropertyStyleTypeException", resourceCulture); }
        }

        internal static string InvalidPropertyStyleTypesException
        {
            get { return ResourceManager.GetString("InvalidPropertyStyleTypesException", resourceCulture); }
        }

        /// <summary>
        /// A key without the Exception suffix, read like the rest.
        /// </summary>
        internal static string InvalidPropertyValue
        {
            get { return ResourceManager.GetString("InvalidPropertyValue", resourceCulture); }
        }

        internal static string InvalidRangePositionException
        {
            get { return ResourceManager.GetString("InvalidRangePositionException", resourceCulture); }
        }

        internal static string InvalidRootTemplateException
        {
            get { return ResourceManager.GetString("InvalidRootTemplateException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string InvalidSiblingsTemplateDispositionException
        {
            get { return ResourceManager.GetString("InvalidSiblingsTemplateDispositionException", resourceCulture); }
        }

        internal static string InvalidSinglelineContentControlSingleChildException
        {
            get { return ResourceManager.GetString("InvalidSinglelineContentControlSingleChildException", resourceCulture); }
        }

        internal static string InvalidSplitPositionException
        {
            get { return ResourceManager.GetString("InvalidSplitPositionException", resourceCulture); }
        }

        internal static string InvalidTableSplitLocationException
        {
            get { return ResourceManager.GetString("InvalidTableSplitLocationException", resourceCulture); }
        }

        internal static string InvalidTableSplitRowLocationException
        {
            get { return ResourceManager.GetString("InvalidTableSplitRowLocationException", resourceCulture); }
        }

        /// <summary>
        /// This key and the next share the "InvalidTemplateStructRoot" prefix and are distinct
        /// entries.
        /// </summary>
        internal static string InvalidTemplateStructRootEmptyException
        {
            get { return ResourceManager.GetString("InvalidTemplateStructRootEmptyException", resourceCulture); }
        }

        internal static string InvalidTemplateStructRootSeveralException
        {
            get { return ResourceManager.GetString("InvalidTemplateStructRootSeveralException", resourceCulture); }
        }

        internal static string InvalidThemeNoneValueException
        {
            get { return ResourceManager.GetString("InvalidThemeNoneValueException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string InvalidTypeUsedInAggregateFunctionException
        {
            get { return ResourceManager.GetString("InvalidTypeUsedInAggregateFunctionException", resourceCulture); }
        }

        internal static string InvalidValueTemplateException
        {
            get { return ResourceManager.GetString("InvalidValueTemplateException", resourceCulture); }
        }

        internal static string InvalidXmlMappingTypeException
        {
            get { return ResourceManager.GetString("InvalidXmlMappingTypeException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name and is read with the shared culture.
        /// </summary>
        internal static string IsBuiltInStyleListTemplateException
        {
            get { return ResourceManager.GetString("IsBuiltInStyleListTemplateException", resourceCulture); }
        }

        internal static string IsDefinitionListTemplateException
        {
            get { return ResourceManager.GetString("IsDefinitionListTemplateException", resourceCulture); }
        }

        internal static string IsNotPictureBulletImageDataException
        {
            get { return ResourceManager.GetString("IsNotPictureBulletImageDataException", resourceCulture); }
        }

        internal static string IsUserStyleException
        {
            get { return ResourceManager.GetString("IsUserStyleException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string ItemAlreadyExistsException
        {
            get { return ResourceManager.GetString("ItemAlreadyExistsException", resourceCulture); }
        }

        internal static string ItemsCountGreaterException
        {
            get { return ResourceManager.GetString("ItemsCountGreaterException", resourceCulture); }
        }

        internal static string ItemsCountLessException
        {
            get { return ResourceManager.GetString("ItemsCountLessException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string IterationOverDataTableColumnException
        {
            get { return ResourceManager.GetString("IterationOverDataTableColumnException", resourceCulture); }
        }

        internal static string JoinTemplateTypeException
        {
            get { return ResourceManager.GetString("JoinTemplateTypeException", resourceCulture); }
        }

        /// <summary>
        /// A different key from JoinTemplateTypeException above; the literal begins with "Joint".
        /// </summary>
        internal static string JointTemplateKeyException
        {
            get { return ResourceManager.GetString("JointTemplateKeyException", resourceCulture); }
        }

        internal static string LinkedTextFrameAlreadyExistsException
        {
            get { return ResourceManager.GetString("LinkedTextFrameAlreadyExistsException", resourceCulture); }
        }

        /// <summary>
        /// The literal must match the resource entry as written, "Exists" followed by "tException".
        /// </summary>
        internal static string ListTemplateNameAlreadyExiststException
        {
            get { return ResourceManager.GetString("ListTemplateNameAlreadyExiststException", resourceCulture); }
        }

        internal static string LoopBaseStyleException
        {
            get { return ResourceManager.GetString("LoopBaseStyleException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string MalformedUriFoundException
        {
            get { return ResourceManager.GetString("MalformedUriFoundException", resourceCulture); }
        }

        internal static string MaxCountOfColumnsIsExceededException
        {
            get { return ResourceManager.GetString("MaxCountOfColumnsIsExceededException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string MaxParagraphIdInCommentExceededException
        {
            get { return ResourceManager.GetString("MaxParagraphIdInCommentExceededException", resourceCulture); }
        }

        internal static string MemberNotFoundException
        {
            get { return ResourceManager.GetString("MemberNotFoundException", resourceCulture); }
        }

        /// <summary>
        /// This starts the "Merge" keys, each a plain key equal to its property name.
        /// </summary>
        internal static string MergeDifferentTypeObjectsException
        {
            get { return ResourceManager.GetString("MergeDifferentTypeObjectsException", resourceCulture); }
        }

        internal static string MergeFirstSectionException
        {
            get { return ResourceManager.GetString("MergeFirstSectionException", resourceCulture); }
        }

        internal static string MergeLastSectionException
        {
            get { return ResourceManager.GetString("MergeLastSectionException", resourceCulture); }
        }

        internal static string MergeNonAdjacentObjectsException
        {
            get { return ResourceManager.GetString("MergeNonAdjacentObjectsException", resourceCulture); }
        }

        /// <summary>
        /// The literal must match the resource entry as written, "Obects" included.
        /// </summary>
        internal static string MergeObectsFromDifferentBodiesException
        {
            get { return ResourceManager.GetString("MergeObectsFromDifferentBodiesException", resourceCulture); }
        }

        internal static string MergeWrongTypeException
        {
            get { return ResourceManager.GetString("MergeWrongTypeException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string NestedShapePropertyException
        {
            get { return ResourceManager.GetString("NestedShapePropertyException", resourceCulture); }
        }

        internal static string NoClipboardAvailableException
        {
            get { return ResourceManager.GetString("NoClipboardAvailableException", resourceCulture); }
        }

        internal static string NotBooleanResultException
        {
            get { return ResourceManager.GetString("NotBooleanResultException", resourceCulture); }
        }

        /// <summary>
        /// A key without the Exception suffix, read the same way.
        /// </summary>
        internal static string NotFoundSuitableFonts
        {
            get { return ResourceManager.GetString("NotFoundSuitableFonts", resourceCulture); }
        }

        internal static string NotInlineLevelContentControlException
        {
            get { return ResourceManager.GetString("NotInlineLevelContentControlException", resourceCulture); }
        }

        internal static string NotLocalFileException
        {
            get { return ResourceManager.GetString("NotLocalFileException", resourceCulture); }
        }

        /// <summary>
        /// This and the next two keys differ by their middle words. Each names its own entry.
        /// </summary>
        internal static string NotMemberExpressionException
        {
            get { return ResourceManager.GetString("NotMemberExpressionException", resourceCulture); }
        }

        internal static string NotPropertyExpressionException
        {
            get { return ResourceManager.GetString("NotPropertyExpressionException", resourceCulture); }
        }

        internal static string NotPublicPropertyExpressionException
        {
            get { return ResourceManager.GetString("NotPublicPropertyExpressionException", resourceCulture); }
        }

        internal static string NotRangeTemplateException
        {
            get { return ResourceManager.GetString("NotRangeTemplateException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string NotRowLevelContentControlException
        {
            get { return ResourceManager.GetString("NotRowLevelContentControlException", resourceCulture); }
        }

        internal static string NotSolidColorException
        {
            get { return ResourceManager.GetString("NotSolidColorException", resourceCulture); }
        }

        /// <summary>
        /// The key is "NotSupported_KeyCollectionSet", with the underscore that the property name
        /// drops.
        /// </summary>
        internal static string NotSupportedKeyCollectionSet
        {
            get { return ResourceManager.GetString("NotSupported_KeyCollectionSet", resourceCulture); }
        }

        /// <summary>
        /// The key is "NotSupported_ValueCollectionSet"; the underscore mapping is the same as
        /// above.
        /// </summary>
        internal static string NotSupportedValueCollectionSet
        {
            get { return ResourceManager.GetString("NotSupported_ValueCollectionSet", resourceCulture); }
        }

        /// <summary>
        /// The keys return to the plain form here.
        /// </summary>
        internal static string NotXmlMappingPropertyException
        {
            get { return ResourceManager.GetString("NotXmlMappingPropertyException", resourceCulture); }
        }

        internal static string NullValueUsedInAggregateFunctionException
        {
            get { return ResourceManager.GetString("NullValueUsedInAggregateFunctionException", resourceCulture); }
        }

        internal static string ObfuscatedDataLengthException
        {
            get { return ResourceManager.GetString("ObfuscatedDataLengthException", resourceCulture); }
        }

        internal static string OnlyEndTemplateException
        {
            get { return ResourceManager.GetString("OnlyEndTemplateException", resourceCulture); }
        }

        /// <summary>
        /// A short key without a suffix. Its text depends on the culture resolved at the read.
        /// </summary>
        internal static string OnPage
        {
            get { return ResourceManager.GetString("OnPage", resourceCulture); }
        }

        internal static string ParentContentNotSplittableException
        {
            get { return ResourceManager.GetString("ParentContentNotSplittableException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string PasswordCannotBeConstructedException
        {
            get { return ResourceManager.GetString("PasswordCannotBeConstructedException", resourceCulture); }
        }

        internal static string PasswordCannotBeNullOrEmpty
        {
            get { return ResourceManager.GetString("PasswordCannotBeNullOrEmpty", resourceCulture); }
        }

        /// <summary>
        /// This starts the "Property" keys, each equal to its property name.
        /// </summary>
        internal static string PropertyIsReadOnlyException
        {
            get { return ResourceManager.GetString("PropertyIsReadOnlyException", resourceCulture); }
        }

        internal static string PropertyMustBeBetweenException
        {
            get { return ResourceManager.GetString("PropertyMustBeBetweenException", resourceCulture); }
        }

        /// <summary>
        /// The literal must match the resource entry as written, "Exeption" included, just like the
        /// Argument counterpart.
        /// </summary>
        internal static string PropertyMustBeGreaterOrEqualsExeption
        {
            get { return ResourceManager.GetString("PropertyMustBeGreaterOrEqualsExeption", resourceCulture); }
        }

        internal static string PropertyMustBeZeroOrPositiveException
        {
            get { return ResourceManager.GetString("PropertyMustBeZeroOrPositiveException", resourceCulture); }
        }

        internal static string PropertyNullOrWhiteSpaceException
        {
            get { return ResourceManager.GetString("PropertyNullOrWhiteSpaceException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string ReadingModeRequiredForPropertyWorkException
        {
            get { return ResourceManager.GetString("ReadingModeRequiredForPropertyWorkException", resourceCulture); }
        }

        internal static string RemoveBuiltInCustomXmlPartException
        {
            get { return ResourceManager.GetString("RemoveBuiltInCustomXmlPartException", resourceCulture); }
        }

        internal static string RenameBuiltInStyleException
        {
            get { return ResourceManager.GetString("RenameBuiltInStyleException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name, however long it is.
        /// </summary>
        internal static string RepeatingSectionItemOutsideRepeatingSectionException
        {
            get { return ResourceManager.GetString("RepeatingSectionItemOutsideRepeatingSectionException", resourceCulture); }
        }

        internal static string RestartBulletListException
        {
            get { return ResourceManager.GetString("RestartBulletListException", resourceCulture); }
        }

        internal static string RestartParagraphWithoutListException
        {
            get { return ResourceManager.GetString("RestartParagraphWithoutListException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string SectionBreakAlreadyExistsException
        {
            get { return ResourceManager.GetString("SectionBreakAlreadyExistsException", resourceCulture); }
        }

        internal static string SectionBreakInTableException
        {
            get { return ResourceManager.GetString("SectionBreakInTableException", resourceCulture); }
        }

        internal static string SectionNotInMainBodyException
        {
            get { return ResourceManager.GetString("SectionNotInMainBodyException", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string ShapeEffectAbsentColorException
        {
            get { return ResourceManager.GetString("ShapeEffectAbsentColorException", resourceCulture); }
        }

        internal static string ShapeNotSupportStylesException
        {
            get { return ResourceManager.GetString("ShapeNotSupportStylesException", resourceCulture); }
        }

        internal static string SourceNotCompatibleException
        {
            get { return ResourceManager.GetString("SourceNotCompatibleException", resourceCulture); }
        }

        /// <summary>
        /// This key and the next differ by "Id" versus "Name". They are two separate entries.
        /// </summary>
        internal static string StyleIdAlreadyExistsException
        {
            get { return ResourceManager.GetString("StyleIdAlreadyExistsException", resourceCulture); }
        }

        internal static string StyleNameAlreadyExistsException
        {
            get { return ResourceManager.GetString("StyleNameAlreadyExistsException", resourceCulture); }
        }

        /// <summary>
        /// This key and the next share a prefix but differ in wording; each is read on its own.
        /// </summary>
        internal static string StylesReplacementNonEmptyDocumentException
        {
            get { return ResourceManager.GetString("StylesReplacementNonEmptyDocumentException", resourceCulture); }
        }

        internal static string StylesReplaceSameDocumentException
        {
            get { return ResourceManager.GetString("StylesReplaceSameDocumentException", resourceCulture); }
        }

        internal static string TabStopAlreadyExistsException
        {
            get { return ResourceManager.GetString("TabStopAlreadyExistsException", resourceCulture); }
        }

        /// <summary>
        /// This starts the "TemplateBatchRootBlock" keys. The long literals must match the resource
        /// entries exactly.
        /// </summary>
        internal static string TemplateBatchRootBlockCannotAdd
        {
            get { return ResourceManager.GetString("TemplateBatchRootBlockCannotAdd", resourceCulture); }
        }

        internal static string TemplateBatchRootBlockCannotHideAlreadyDeleted
        {
            get { return ResourceManager.GetString("TemplateBatchRootBlockCannotHideAlreadyDeleted", resourceCulture); }
        }

        internal static string TemplateBatchRootBlockCannotHideAlreadyHidden
        {
            get { return ResourceManager.GetString("TemplateBatchRootBlockCannotHideAlreadyHidden", resourceCulture); }
        }

        internal static string TemplateBatchRootBlockCannotRestoreAlreadyDeleted
        {
            get { return ResourceManager.GetString("TemplateBatchRootBlockCannotRestoreAlreadyDeleted", resourceCulture); }
        }

        internal static string TemplateBatchRootBlockCannotRestoreAlreadyRestored
        {
            get { return ResourceManager.GetString("TemplateBatchRootBlockCannotRestoreAlreadyRestored", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string TemplateBothSeqAndFollowerFormattersDefined
        {
            get { return ResourceManager.GetString("TemplateBothSeqAndFollowerFormattersDefined", resourceCulture); }
        }

        internal static string TemplateCannotFollowSequence
        {
            get { return ResourceManager.GetString("TemplateCannotFollowSequence", resourceCulture); }
        }

        /// <summary>
        /// This starts the "TemplateCollector" keys. This entry and the next are separate, the
        /// second adding "CannotAdd".
        /// </summary>
        internal static string TemplateCollectorAlreadyFinalized
        {
            get { return ResourceManager.GetString("TemplateCollectorAlreadyFinalized", resourceCulture); }
        }

        internal static string TemplateCollectorAlreadyFinalizedCannotAdd
        {
            get { return ResourceManager.GetString("TemplateCollectorAlreadyFinalizedCannotAdd", resourceCulture); }
        }

        internal static string TemplateCollectorCannotFindParentRange
        {
            get { return ResourceManager.GetString("TemplateCollectorCannotFindParentRange", resourceCulture); }
        }

        internal static string TemplateCollectorEndNotFound
        {
            get { return ResourceManager.GetString("TemplateCollectorEndNotFound", resourceCulture); }
        }

        /// <summary>
        /// The literal must match the resource entry as written, "Synthethic" included.
        /// </summary>
        internal static string TemplateCollectorInternalEmptySynthethicRange
        {
            get { return ResourceManager.GetString("TemplateCollectorInternalEmptySynthethicRange", resourceCulture); }
        }

        internal static string TemplateCollectorMismatchSameTemplateStartEnd
        {
            get { return ResourceManager.GetString("TemplateCollectorMismatchSameTemplateStartEnd", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string TemplateCollectorNotFinalizedException
        {
            get { return ResourceManager.GetString("TemplateCollectorNotFinalizedException", resourceCulture); }
        }

        internal static string TemplateCollectorStartNotFound
        {
            get { return ResourceManager.GetString("TemplateCollectorStartNotFound", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name, read with the shared culture.
        /// </summary>
        internal static string TemplateDataMemberNotFound
        {
            get { return ResourceManager.GetString("TemplateDataMemberNotFound", resourceCulture); }
        }

        internal static string TemplateDataSourcesConflicts
        {
            get { return ResourceManager.GetString("TemplateDataSourcesConflicts", resourceCulture); }
        }

        internal static string TemplateFillerIndexingValueTemplate
        {
            get { return ResourceManager.GetString("TemplateFillerIndexingValueTemplate", resourceCulture); }
        }

        internal static string TemplateFormatterConflict
        {
            get { return ResourceManager.GetString("TemplateFormatterConflict", resourceCulture); }
        }

        internal static string TemplateFormatterUnknownTypeApply
        {
            get { return ResourceManager.GetString("TemplateFormatterUnknownTypeApply", resourceCulture); }
        }

        internal static string TemplateIndexerParentLinkNotFound
        {
            get { return ResourceManager.GetString("TemplateIndexerParentLinkNotFound", resourceCulture); }
        }

        /// <summary>
        /// This starts the "TemplateInvalidFormatterFormat" keys. Each key names one distinct
        /// entry.
        /// </summary>
        internal static string TemplateInvalidFormatterFormatAbsentClosingBrace
        {
            get { return ResourceManager.GetString("TemplateInvalidFormatterFormatAbsentClosingBrace", resourceCulture); }
        }

        internal static string TemplateInvalidFormatterFormatAbsentColon
        {
            get { return ResourceManager.GetString("TemplateInvalidFormatterFormatAbsentColon", resourceCulture); }
        }

        internal static string TemplateInvalidFormatterFormatAbsentFormatterName
        {
            get { return ResourceManager.GetString("TemplateInvalidFormatterFormatAbsentFormatterName", resourceCulture); }
        }

        internal static string TemplateInvalidFormatterFormatAbsentOpenBrace
        {
            get { return ResourceManager.GetString("TemplateInvalidFormatterFormatAbsentOpenBrace", resourceCulture); }
        }

        internal static string TemplateInvalidFormatterFormatInvalidChar
        {
            get { return ResourceManager.GetString("TemplateInvalidFormatterFormatInvalidChar", resourceCulture); }
        }

        internal static string TemplateInvalidFormatterFormatInvalidServiceCharInsideParam
        {
            get { return ResourceManager.GetString("TemplateInvalidFormatterFormatInvalidServiceCharInsideParam", resourceCulture); }
        }

        internal static string TemplateInvalidFormatterFormatMultipleColons
        {
            get { return ResourceManager.GetString("TemplateInvalidFormatterFormatMultipleColons", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string TemplateInvalidKeyName
        {
            get { return ResourceManager.GetString("TemplateInvalidKeyName", resourceCulture); }
        }

        /// <summary>
        /// This starts the "TemplateInvalidTagFormat" keys, each read like the rest.
        /// </summary>
        internal static string TemplateInvalidTagFormatEmptyTag
        {
            get { return ResourceManager.GetString("TemplateInvalidTagFormatEmptyTag", resourceCulture); }
        }

        internal static string TemplateInvalidTagFormatEndsWithPoint
        {
            get { return ResourceManager.GetString("TemplateInvalidTagFormatEndsWithPoint", resourceCulture); }
        }

        internal static string TemplateInvalidTagFormatInvalidChar
        {
            get { return ResourceManager.GetString("TemplateInvalidTagFormatInvalidChar", resourceCulture); }
        }

        internal static string TemplateInvalidTagFormatMultipleConsecutivePoints
        {
            get { return ResourceManager.GetString("TemplateInvalidTagFormatMultipleConsecutivePoints", resourceCulture); }
        }

        internal static string TemplateInvalidTagFormatMultipleOpenBraces
        {
            get { return ResourceManager.GetString("TemplateInvalidTagFormatMultipleOpenBraces", resourceCulture); }
        }

        internal static string TemplateInvalidTagFormatSpaceInbetween
        {
            get { return ResourceManager.GetString("TemplateInvalidTagFormatSpaceInbetween", resourceCulture); }
        }

        internal static string TemplateInvalidTagFormatStartsFromPoint
        {
            get { return ResourceManager.GetString("TemplateInvalidTagFormatStartsFromPoint", resourceCulture); }
        }

        /// <summary>
        /// This entry and the next differ by "Follower" versus "Seq". They are separate keys.
        /// </summary>
        internal static string TemplateMultipleFollowerFormattersDefined
        {
            get { return ResourceManager.GetString("TemplateMultipleFollowerFormattersDefined", resourceCulture); }
        }

        internal static string TemplateMultipleSeqFormattersDefined
        {
            get { return ResourceManager.GetString("TemplateMultipleSeqFormattersDefined", resourceCulture); }
        }

        internal static string TemplateOpenRange
        {
            get { return ResourceManager.GetString("TemplateOpenRange", resourceCulture); }
        }

        /// <summary>
        /// A short key. Lookups are case-sensitive, so the letter case in "Pbb" and "Rbb" must
        /// match the resource entries.
        /// </summary>
        internal static string TemplatePbbInRbb
        {
            get { return ResourceManager.GetString("TemplatePbbInRbb", resourceCulture); }
        }

        internal static string TemplatePbbInWrongPlace
        {
            get { return ResourceManager.GetString("TemplatePbbInWrongPlace", resourceCulture); }
        }

        internal static string TemplateRangeFormatterUsedAsValue
        {
            get { return ResourceManager.GetString("TemplateRangeFormatterUsedAsValue", resourceCulture); }
        }

        internal static string TemplateRbbInWrongPlace
        {
            get { return ResourceManager.GetString("TemplateRbbInWrongPlace", resourceCulture); }
        }

        /// <summary>
        /// This starts the "TemplateSeq" keys, each equal to its property name.
        /// </summary>
        internal static string TemplateSeqInvalidName
        {
            get { return ResourceManager.GetString("TemplateSeqInvalidName", resourceCulture); }
        }

        internal static string TemplateSeqNameAlreadyPresent
        {
            get { return ResourceManager.GetString("TemplateSeqNameAlreadyPresent", resourceCulture); }
        }

        /// <summary>
        /// The literal must match the resource entry as written, "Doesnt" followed by "Exists".
        /// </summary>
        internal static string TemplateSeqNameDoesntExists
        {
            get { return ResourceManager.GetString("TemplateSeqNameDoesntExists", resourceCulture); }
        }

        internal static string TemplateShapeImageNotAloneException
        {
            get { return ResourceManager.GetString("TemplateShapeImageNotAloneException", resourceCulture); }
        }

        internal static string TemplateShapeWrongFormatter
        {
            get { return ResourceManager.GetString("TemplateShapeWrongFormatter", resourceCulture); }
        }

        /// <summary>
        /// This starts the "TemplateSubstring" keys. The two "Argument" entries differ by
        /// "Negative" versus "Positive".
        /// </summary>
        internal static string TemplateSubstringFormatterWrongInput
        {
            get { return ResourceManager.GetString("TemplateSubstringFormatterWrongInput", resourceCulture); }
        }

        internal static string TemplateSubstringNonNegativeArgument
        {
            get { return ResourceManager.GetString("TemplateSubstringNonNegativeArgument", resourceCulture); }
        }

        internal static string TemplateSubstringNonPositiveArgument
        {
            get { return ResourceManager.GetString("TemplateSubstringNonPositiveArgument", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string TemplateSyntheticPbbInconsistentStartEnd
        {
            get { return ResourceManager.GetString("TemplateSyntheticPbbInconsistentStartEnd", resourceCulture); }
        }

        internal static string TemplateUnknownFormatter
        {
            get { return ResourceManager.GetString("TemplateUnknownFormatter", resourceCulture); }
        }

        internal static string TemplateValueFormatterUsedAsRange
        {
            get { return ResourceManager.GetString("TemplateValueFormatterUsedAsRange", resourceCulture); }
        }

        /// <summary>
        /// The key equals the property name.
        /// </summary>
        internal static string TemplateValueHaveNoParent
        {
            get { return ResourceManager.GetString("TemplateValueHaveNoParent", resourceCulture); }
        }

        internal static string TemplateValueOnlyFormatters
        {
            get { return ResourceManager.GetString("TemplateValueOnlyFormatters", resourceCulture); }
        }

        internal static string TextFrameAlreadyExistsException
        {
            get { return ResourceManager.GetString("TextFrameAlreadyExistsException", resourceCulture); }
        }

        /// <summary>
        /// The key matches the property name.
        /// </summary>
        internal static string UnknownValueInTypeException
        {
            get { return ResourceManager.GetString("UnknownValueInTypeException", resourceCulture); }
        }

        internal static string UnsupportedContentControlTypeException
        {
            get { return ResourceManager.GetString("UnsupportedContentControlTypeException", resourceCulture); }
        }

        /// <summary>
        /// This key and the next have no Exception suffix. They are read like every other entry.
        /// </summary>
        internal static string UnsupportedContentForDirectInsertion
        {
            get { return ResourceManager.GetString("UnsupportedContentForDirectInsertion", resourceCulture); }
        }

        internal static string UnsupportedContentTypeForBody
        {
            get { return ResourceManager.GetString("UnsupportedContentTypeForBody", resourceCulture); }
        }

        internal static string UnsupportedMethodException
        {
            get { return ResourceManager.GetString("UnsupportedMethodException", resourceCulture); }
        }

        internal static string UnsupportedPropertyValueException
        {
            get { return ResourceManager.GetString("UnsupportedPropertyValueException", resourceCulture); }
        }

        /// <summary>
        /// The last string property. Like all the others, it returns whatever the culture chain
        /// resolves for its key, or null when no resource set holds the key.
        /// </summary>
        internal static string UseCanAddContentControl
        {
            get { return ResourceManager.GetString("UseCanAddContentControl", resourceCulture); }
        }
    }
}
