/*
 * Stores localized texts by key and picks the text for a culture name, falling back from a
 * specific culture to its parent culture and then to English. Each message class builds one
 * ResourceStore in its static constructor from a fixed array of ResourceEntry objects, each
 * holding the per-culture texts for one key. The class's properties and Get methods pass a key,
 * with or without a CultureInfo, to GetString. GetString finds the entry in a map built lazily
 * from the entry list, and the entry's Translate resolves the culture. When no culture is given,
 * the static UiCulture setting or the thread's UI culture decides, and the static
 * SupportedCultures list can send that choice to the default culture.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using System.IO;
namespace GrapeCity.Documents.Excel.Resources{internal class ResourceStore{public static readonly string DefaultCulture;public static readonly List<string>SupportedCultures;private static string uiCulture;static ResourceStore(){
// SupportedCultures starts empty; the service that filled it stands nowhere in the code, so no
// culture is forced to the default and every Translate call uses the texts of its own culture.
DefaultCulture=CultureCodes.EnglishCode;SupportedCultures=new List<string>();}
/// <summary>
/// Builds the key map on first read with double-checked locking, so concurrent first readers build
/// it once and later reads skip the lock. Only the constructor taking entries sets entryMap to
/// null. A store made with the parameterless constructor keeps its initial empty map and never
/// reads entryList. The map uses the default ordinal, case-sensitive comparer, so a lookup key must
/// match an entry's Key exactly.
/// </summary>
private Dictionary<string,ResourceEntry>Entries{get{if(this.entryMap==null){lock(syncRoot){if(this.entryMap==null){Dictionary<string,ResourceEntry>map=new Dictionary<string,ResourceEntry>();foreach(ResourceEntry entry in entryList){
// Dictionary.Add throws ArgumentException when two entries share a key, and ArgumentNullException
// for a null Key, so such input fails on the first lookup rather than at construction.
map.Add(entry.Key,entry);}
// The field is assigned only after every entry has been added, so a reader that finds it non-null
// outside the lock gets the complete map.
this.entryMap=map;}}}
return this.entryMap;}}
/// <summary>
/// A null or empty stored value means no override. Each read then returns
/// CultureInfo.CurrentUICulture.Name, so the result follows the calling thread's UI culture at that
/// moment, for example "ja-JP" on a thread set to Japanese. Under the invariant culture that name
/// is empty, and Translate then ends at the default culture.
/// </summary>
public static string UiCulture{get{if(string.IsNullOrEmpty(uiCulture)){return CultureInfo.CurrentUICulture.Name;}
return uiCulture;}
// The value is static, so setting it changes the culture used by every store's key-only lookups.
// Setting null or an empty string restores the thread-culture fallback.
set=>uiCulture=value;}
/// <summary>
/// Lock object that guards only the lazy build of entryMap. In the shown members, entries are added
/// only in the constructor.
/// </summary>
private readonly object syncRoot=new object();
/// <summary>
/// Source entries in the order given. They are read once, when Entries builds the map.
/// </summary>
private readonly List<ResourceEntry>entryList=new List<ResourceEntry>();
/// <summary>
/// Starts as an empty map rather than null, so a store from the parameterless constructor answers
/// every lookup with null without building anything.
/// </summary>
private Dictionary<string,ResourceEntry>entryMap=new Dictionary<string,ResourceEntry>();
public ResourceStore(){}
public ResourceStore(IEnumerable<ResourceEntry>entries){
// Clearing the map makes Entries build it from entryList on the first lookup.
entryList.AddRange(entries);entryMap=null;}
public static Stream OpenStream(string name){
// The null-conditional call returns null when no StreamProvider.Current is set. The name is passed
// through unchanged.
return StreamProvider.Current?.OpenStream(name);}
/// <summary>
/// Passing a null culture name makes Translate use UiCulture, with the SupportedCultures rule
/// applied.
/// </summary>
public string GetString(string key){
return this.Lookup(key,null);}
/// <summary>
/// culture must not be null, because reading Name from a null reference throws
/// NullReferenceException. CultureInfo.InvariantCulture has an empty Name, so Translate treats it
/// like no culture and resolves through UiCulture instead.
/// </summary>
public string GetString(string key,CultureInfo culture){
return Lookup(key,culture.Name);}
/// <summary>
/// A null key makes TryGetValue throw ArgumentNullException. An unknown key returns null. Otherwise
/// the result is whatever the entry's Translate returns, which is also null when neither the
/// culture chain nor the default culture has a text.
/// </summary>
public string Lookup(string key,string cultureName){
ResourceEntry entry;if(!Entries.TryGetValue(key,out entry)){return null;}
return entry.Translate(cultureName);}}
/// <summary>
/// One localizable text: its key plus a table from culture name to text.
/// </summary>
internal class ResourceEntry{
private string source;
private string key;
public string Source{get=>source;set=>source=value;}
public string Key{get=>key;set=>key=value;}
/// <summary>
/// The table is case-insensitive, so culture names from CultureInfo such as "zh-CN" match table
/// keys written in any case, and "EN" finds an "en" text.
/// </summary>
public Dictionary<string,string>Translations=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
public ResourceEntry(){}
public ResourceEntry(string key,Dictionary<string,string>translations){
// Copies each pair with the indexer, so two source keys that differ only in case do not throw, and
// the later one wins. Key is set here, but Source is left unassigned.
this.Key=key;foreach(KeyValuePair<string,string>pair in translations){Translations[pair.Key]=pair.Value;}}
/// <summary>
/// Resolves a name in up to three stages: exact match, then the name with its last "-" segment
/// removed (repeated), then the default culture. Example: "zh-Hant-TW" tries "zh-Hant-TW",
/// "zh-Hant", "zh", then "en". Null comes back only when "en" has no text either. The recursion
/// ends because each step shortens the name or switches to "en", which has no dash and equals the
/// default.
/// </summary>
public string Translate(string cultureName){if(string.IsNullOrEmpty(cultureName)){
// Only a missing name is replaced, so explicit culture names skip the SupportedCultures check. If
// the UI culture is listed and is not "en", the lookup starts from "en". Example: with "ja" listed
// and UI culture "ja", the lookup uses "en", while UI culture "ja-JP" (not listed) keeps its name
// and later falls back to "ja".
cultureName=ResourceStore.UiCulture;if(ResourceStore.SupportedCultures!=null&&ResourceStore.SupportedCultures.Contains(cultureName)&&cultureName!=ResourceStore.DefaultCulture){cultureName=ResourceStore.DefaultCulture;}}
// An exact match returns at once, even when the stored text is an empty string.
string text;if(Translations.TryGetValue(cultureName,out text)){return text;}
// Drops only the last segment, so "zh-Hans-CN" becomes "zh-Hans" before "zh". Each recursive call
// starts again with an exact match.
int dashIndex=cultureName.LastIndexOf('-');if(dashIndex>=0){cultureName=cultureName.Substring(0,dashIndex);return this.Translate(cultureName);}
// Reached for a name with no dash that has no text, including an empty name. The switch to "en"
// happens once, since the recursive call with "en" fails this test and returns null when "en" is
// missing.
if(cultureName!=ResourceStore.DefaultCulture){cultureName=ResourceStore.DefaultCulture;return this.Translate(cultureName);}
return null;}}
/// <summary>
/// EnglishCode is the value of ResourceStore.DefaultCulture, so the fallback chain in Translate
/// ends at this name.
/// </summary>
internal static class CultureCodes{public static readonly string EnglishCode="en";public static readonly string ChineseCode="zh";public static readonly string JapaneseCode="ja";public static readonly string KoreanCode="ko";}
}
namespace GrapeCity.Documents.Excel.Resources{internal static class MarketStrings{private static ResourceStore store;public static string CnCompany{get{return store.GetString("Market.CN.Company");}
}
/// <summary>
/// Key-only properties resolve through UiCulture, so the same property can return different texts
/// on threads with different UI cultures. Entries holding only an "en" text give that text under
/// every culture.
/// </summary>
public static string CnMail{get{return store.GetString("Market.CN.Mail");}
}
public static string CnPurchaseLink{get{return store.GetString("Market.CN.PurchaseLink");}
}
public static string CnPhoneNumber{get{return store.GetString("Market.CN.PhoneNumber");}
}
public static string UsCompany{get{return store.GetString("Market.US.Company");}
}
public static string UsMail{get{return store.GetString("Market.US.Mail");}
}
public static string UsPurchaseLink{get{return store.GetString("Market.US.PurchaseLink");}
}
/// <summary>
/// This entry has en, zh, ko and ja texts. A "ko-KR" UI culture gets the "ko" text through the dash
/// fallback, while "fr-FR" goes through "fr" to "en".
/// </summary>
public static string TempMail{get{return store.GetString("Market.Temp.Mail");}
}
public static string TempPurchaseLink{get{return store.GetString("Market.Temp.PurchaseLink");}
}
public static string UsPhoneNumber{get{return store.GetString("Market.US.PhoneNumber");}
}
public static string TempPhoneNumber{get{return store.GetString("Market.Temp.PhoneNumber");}
}
public static string TempCompany{get{return store.GetString("Market.Temp.Company");}
}
/// <summary>
/// This entry has only en and ja texts, so a "zh-CN" culture falls through "zh" and gets the
/// English text.
/// </summary>
public static string TempProductShortName{get{return store.GetString("Market.Temp.ProductShortName");}
}
public static string TempProductFullName{get{return store.GetString("Market.Temp.ProductFullName");}
}
public static string UsProductShortName{get{return store.GetString("Market.US.ProductShortName");}
}
public static string UsProductFullName{get{return store.GetString("Market.US.ProductFullName");}
}
public static string CnProductShortName{get{return store.GetString("Market.CN.ProductShortName");}
}
public static string CnProductFullName{get{return store.GetString("Market.CN.ProductFullName");}
}
/// <summary>
/// Each Market.JP entry holds only an "en" text, so it returns the same value under any culture,
/// including "ja-JP".
/// </summary>
public static string JpPhoneNumber{get{return store.GetString("Market.JP.PhoneNumber");}
}
public static string JpMail{get{return store.GetString("Market.JP.Mail");}
}
public static string JpPurchaseLink{get{return store.GetString("Market.JP.PurchaseLink");}
}
public static string JpProductFullName{get{return store.GetString("Market.JP.ProductFullName");}
}
/// <summary>
/// Each Get method passes the caller's culture straight to the store. A null culture throws before
/// any lookup, and the invariant culture falls back to UiCulture.
/// </summary>
public static string GetCnCompany(CultureInfo culture){return store.GetString("Market.CN.Company",culture);}
public static string GetCnMail(CultureInfo culture){return store.GetString("Market.CN.Mail",culture);}
public static string GetCnPurchaseLink(CultureInfo culture){return store.GetString("Market.CN.PurchaseLink",culture);}
public static string GetCnPhoneNumber(CultureInfo culture){return store.GetString("Market.CN.PhoneNumber",culture);}
public static string GetUsCompany(CultureInfo culture){return store.GetString("Market.US.Company",culture);}
public static string GetUsMail(CultureInfo culture){return store.GetString("Market.US.Mail",culture);}
public static string GetUsPurchaseLink(CultureInfo culture){return store.GetString("Market.US.PurchaseLink",culture);}
public static string GetTempMail(CultureInfo culture){return store.GetString("Market.Temp.Mail",culture);}
public static string GetTempPurchaseLink(CultureInfo culture){return store.GetString("Market.Temp.PurchaseLink",culture);}
public static string GetUsPhoneNumber(CultureInfo culture){return store.GetString("Market.US.PhoneNumber",culture);}
public static string GetTempPhoneNumber(CultureInfo culture){return store.GetString("Market.Temp.PhoneNumber",culture);}
public static string GetTempCompany(CultureInfo culture){return store.GetString("Market.Temp.Company",culture);}
public static string GetTempProductShortName(CultureInfo culture){return store.GetString("Market.Temp.ProductShortName",culture);}
public static string GetTempProductFullName(CultureInfo culture){return store.GetString("Market.Temp.ProductFullName",culture);}
public static string GetUsProductShortName(CultureInfo culture){return store.GetString("Market.US.ProductShortName",culture);}
public static string GetUsProductFullName(CultureInfo culture){return store.GetString("Market.US.ProductFullName",culture);}
public static string GetCnProductShortName(CultureInfo culture){return store.GetString("Market.CN.ProductShortName",culture);}
public static string GetCnProductFullName(CultureInfo culture){return store.GetString("Market.CN.ProductFullName",culture);}
public static string GetJpPhoneNumber(CultureInfo culture){return store.GetString("Market.JP.PhoneNumber",culture);}
public static string GetJpMail(CultureInfo culture){return store.GetString("Market.JP.Mail",culture);}
public static string GetJpPurchaseLink(CultureInfo culture){return store.GetString("Market.JP.PurchaseLink",culture);}
public static string GetJpProductFullName(CultureInfo culture){return store.GetString("Market.JP.ProductFullName",culture);}
/// <summary>
/// Lookup by any key. Each class owns a separate store, so a key defined only in another class's
/// entry array returns null here.
/// </summary>
public static string GetMarketText(string key){return store.GetString(key);}
public static string GetMarketText(string key,CultureInfo culture){
return store.GetString(key,culture);}
/// <summary>
/// The static constructor runs before the first use of any member, so store is set before a
/// property reads it. A duplicate key in this array would not fail here but on the first lookup,
/// when Entries builds the map.
/// </summary>
static MarketStrings(){store=new ResourceStore(new ResourceEntry[]{new ResourceEntry("Market.CN.Company",new Dictionary<string,string>(){{"en","Example Corp."},{"zh","Example Corp."}}),new ResourceEntry("Market.CN.Mail",new Dictionary<string,string>(){{"en","info@corp.example"}}),new ResourceEntry("Market.CN.PurchaseLink",new Dictionary<string,string>(){{"en","https://cn.corp.example/excel-net"}}),new ResourceEntry("Market.CN.PhoneNumber",new Dictionary<string,string>(){{"en","400-555-0100"}}),new ResourceEntry("Market.US.Company",new Dictionary<string,string>(){{"en","Sample Vendor LLC"}}),new ResourceEntry("Market.US.Mail",new Dictionary<string,string>(){{"en","sales@vendor.example"}, { "ko", "sales-kr@vendor.example" }}), new ResourceEntry("Market.US.PurchaseLink", new Dictionary<string, string>(){{"en","https://www.vendor.example/pricing"}, { "ko", "https://kr.vendor.example/pricing" }}), new ResourceEntry("Market.Temp.Mail", new Dictionary<string, string>(){{"en","sales@corp.example"},{"zh","info@corp.example"}, { "ko", "sales-kr@corp.example" }, { "ja", "sales-jp@corp.example" }}), new ResourceEntry("Market.Temp.PurchaseLink", new Dictionary<string, string>(){{"en","https://www.corp.example/pricing"}, { "ko", "https://kr.corp.example/pricing" }, { "zh", "https://cn.corp.example/excel-net" }, { "ja", "https://jp.corp.example/purchase" }}), new ResourceEntry("Market.US.PhoneNumber", new Dictionary<string, string>(){{"en","1.800.555.0100 | 555.555.0101"}, { "ko", "82.0000.0100" }}), new ResourceEntry("Market.Temp.PhoneNumber", new Dictionary<string, string>(){{"en","1.800.555.0100 | 555.555.0101"}, { "zh", "400-555-0100" }, { "ja", "022.555.0100" }, { "ko", "82.0000.0100" }}), new ResourceEntry("Market.Temp.Company", new Dictionary<string, string>(){{"en","Respective holders"},{"zh","Example Corp."}}),new ResourceEntry("Market.Temp.ProductShortName",new Dictionary<string,string>(){{"en","GcExcel"},{"ja","DioDocs for Excel"}}),new ResourceEntry("Market.Temp.ProductFullName",new Dictionary<string,string>(){{"en","Example Documents for Excel"},{"ja","DioDocs for Excel"}}),new ResourceEntry("Market.US.ProductShortName",new Dictionary<string,string>(){{"en","DsExcel"}}),new ResourceEntry("Market.US.ProductFullName",new Dictionary<string,string>(){{"en","Document Solutions for Excel"}}),new ResourceEntry("Market.CN.ProductShortName",new Dictionary<string,string>(){{"en","GcExcel"}}),new ResourceEntry("Market.CN.ProductFullName",new Dictionary<string,string>(){{"en","Example Documents for Excel"},{"zh","GcExcel 服务端表格组件"}}),new ResourceEntry("Market.JP.PhoneNumber",new Dictionary<string,string>(){{"en","022.555.0100"}}),new ResourceEntry("Market.JP.Mail",new Dictionary<string,string>(){{"en","sales-jp@vendor.example"}}),new ResourceEntry("Market.JP.PurchaseLink",new Dictionary<string,string>(){{"en","https://jp.vendor.example/purchase"}}),new ResourceEntry("Market.JP.ProductFullName",new Dictionary<string,string>(){{"en","DioDocs for Excel"}})});}
}
}
namespace GrapeCity.Documents.Excel.Resources{internal static class TrendlineMessages{private static ResourceStore store;
/// <summary>
/// Both trendline keys have en, zh, ja and ko texts, so any other language falls back to "en"
/// through Translate.
/// </summary>
public static string TrendLineLabelNotSupported{get{return store.GetString("Exception_TrendLineDataLabel_NotSupported");}
}
/// <summary>
/// The text has no placeholder and can be used as returned.
/// </summary>
public static string TrendlineOrderOutOfRange{get{return store.GetString("Exception_OutOfRange_TrendlineOrder");}
}
/// <summary>
/// The culture's name drives the lookup, so "ja-JP" resolves to the "ja" text through the dash
/// fallback.
/// </summary>
public static string GetTrendLineLabelNotSupported(CultureInfo culture){
return store.GetString("Exception_TrendLineDataLabel_NotSupported",culture);}
public static string GetTrendlineOrderOutOfRange(CultureInfo culture){
return store.GetString("Exception_OutOfRange_TrendlineOrder",culture);}
/// <summary>
/// Accepts any key, but this store holds only the two trendline keys, so any other key returns
/// null.
/// </summary>
public static string GetText(string key){
return store.GetString(key);}
public static string GetText(string key,CultureInfo culture){
return store.GetString(key,culture);}
/// <summary>
/// Built on first use of the class, so the map of both entries is created lazily at the first
/// lookup.
/// </summary>
static TrendlineMessages(){store=new ResourceStore(new ResourceEntry[]{new ResourceEntry("Exception_TrendLineDataLabel_NotSupported",new Dictionary<string,string>(){{"en","The trendline equation label does not support this property."},{"zh","趋势线公式标签不支持该属性。"},{"ja","近似曲線の数式ラベルはこのプロパティをサポートしていません。"},{"ko","추세선 균등화 레이블은 이 속성을 지원하지 않습니다."}}),new ResourceEntry("Exception_OutOfRange_TrendlineOrder",new Dictionary<string,string>(){{"en","The order must be between 2 and 6."},{"zh","阶数必须在2到6之间。"},{"ja","2から6の間でなければなりません。"},{"ko","order은 2에서 6 사이여야 합니다."}})});}}
}
namespace GrapeCity.Documents.Excel.Resources{internal static class ExcelMessages{private static ResourceStore store;
/// <summary>
/// The text keeps its {0} placeholder. The property returns it unformatted, so filling in the
/// formula is left to the caller.
/// </summary>
public static string InvalidFormula{get{return store.GetString("InvalidFormulaException");}
}
/// <summary>
/// The "ko" entry holds the English sentence, so Korean cultures get English text from an exact
/// match, without any fallback.
/// </summary>
public static string FitSelectionNotSupported{get{return store.GetString("FitSelectionNotSupportedException");}
}
/// <summary>
/// This entry and the next three store English sentences under "ja" and "ko", so only "zh" differs
/// from the English text.
/// </summary>
public static string FormulaInCellMustResultInANumber{get{return store.GetString("Exception_FormulaInCellMustResultInANumber");}
}
public static string ChangingCellMustContainAValue{get{return store.GetString("Exception_ChangingCellMustContainAValue");}
}
public static string CellMustContainAFormula{get{return store.GetString("Exception_CellMustContainAFormula");}
}
public static string MustBeASingleCell{get{return store.GetString("Exception_MustBeASingleCell");}
}
public static string InvalidDefaultValueRange{get{return store.GetString("Exception_InvalidDefaultValueRange");}
}
public static string AsyncCustomFunctionCannotUseReference{get{return store.GetString("Exception_AsyncCustomFunction_CannotUseReference");}
}
/// <summary>
/// Property names need not equal keys. This one reads
/// "ColumnOrderMappingIsNotSupportedForCustomObjects", and lookups are case-sensitive, so a key
/// renamed on only one side returns null.
/// </summary>
public static string ColumnOrderMappingNotSupportedForCustomObjects{get{return store.GetString("ColumnOrderMappingIsNotSupportedForCustomObjects");}
}
public static string DataColumnMappingNotSupportedForCustomObjects{get{return store.GetString("DataColumnMappingIsNotSupportedForCustomObjects");}
}
public static string ColumnNameMappingNotSupportedForNestedCollections{get{return store.GetString("ColumnNameMappingIsNotSupportedForNestedCollections");}
}
public static string ColumnNameMappingNotSupportedForPrimitiveTypes{get{return store.GetString("ColumnNameMappingIsNotSupportedForPrimitiveTypes");}
}
public static string ColumnSelectorUnsupportedType{get{return store.GetString("ColumnSelectorUnsupportedType");}
}
public static string MultidimensionalArraysMoreThan2DNotSupported{get{return store.GetString("MultidimensionalArraysMoreThan2DAreNotSupported");}
}
public static string NestedMtArrayNotSupported{get{return store.GetString("NestedMtArrayNotSupported");}
}
public static string PropertyGetterShapeMismatch{get{return store.GetString("PropertyGetterShapeMismatch");}
}
public static string GetterDelegateMustReturnValue{get{return store.GetString("TheGetterDelegateMustReturnAValue");}
}
public static string GetterDelegateMustNotBeNull{get{return store.GetString("TheGetterDelegateMustNotBeNull");}
}
public static string ColumnNameCannotBeNull{get{return store.GetString("ColumnNameCannotBeNull");}
}
/// <summary>
/// The text holds two placeholders, {0} for the expected type and {1} for the actual one, and is
/// returned unformatted.
/// </summary>
public static string BadColumnGetter{get{return store.GetString("BadColumnGetter");}
}
/// <summary>
/// The key differs from the property name: it reads "ChangingCellsMustInCurrentWorksheet", which is
/// the spelling used in the entry array.
/// </summary>
public static string ChangingCellsMustBeInCurrentWorksheet{get{return store.GetString("ChangingCellsMustInCurrentWorksheet");}
}
public static string ScenarioNameAlreadyExists{get{return store.GetString("ScenarioNameAlreadyExists");}
}
public static string AutoMergeRangeCannotIntersect{get{return store.GetString("AutoMergeRangeCannotIntersect");}
}
public static string AutoMergeRangeAlreadyExists{get{return store.GetString("AutoMergeRangeAlreadyExists");}
}
/// <summary>
/// This entry has no "ko" text, so a Korean culture falls through "ko" to the "en" text.
/// </summary>
public static string ResizeTableBindingDataManager{get{return store.GetString("Exception_Resize_TableBindingDataManager");}
}
/// <summary>
/// A null culture throws NullReferenceException inside GetString. The invariant culture resolves
/// through UiCulture like the key-only property.
/// </summary>
public static string GetInvalidFormula(CultureInfo culture){return store.GetString("InvalidFormulaException",culture);}
public static string GetFitSelectionNotSupported(CultureInfo culture){return store.GetString("FitSelectionNotSupportedException",culture);}
/// <summary>
/// Pass a culture to get a text independent of UiCulture; "zh-TW" still resolves to "zh" here.
/// </summary>
public static string GetFormulaInCellMustResultInANumber(CultureInfo culture){
return store.GetString("Exception_FormulaInCellMustResultInANumber",culture);}
public static string GetChangingCellMustContainAValue(CultureInfo culture){
return store.GetString("Exception_ChangingCellMustContainAValue",culture);}
public static string GetCellMustContainAFormula(CultureInfo culture){
return store.GetString("Exception_CellMustContainAFormula",culture);}
public static string GetMustBeASingleCell(CultureInfo culture){
return store.GetString("Exception_MustBeASingleCell",culture);}
public static string GetInvalidDefaultValueRange(CultureInfo culture){
return store.GetString("Exception_InvalidDefaultValueRange",culture);}
public static string GetAsyncCustomFunctionCannotUseReference(CultureInfo culture){
return store.GetString("Exception_AsyncCustomFunction_CannotUseReference",culture);}
public static string GetColumnOrderMappingNotSupportedForCustomObjects(CultureInfo culture){
return store.GetString("ColumnOrderMappingIsNotSupportedForCustomObjects",culture);}
public static string GetDataColumnMappingNotSupportedForCustomObjects(CultureInfo culture){return store.GetString("DataColumnMappingIsNotSupportedForCustomObjects",culture);}
public static string GetColumnNameMappingNotSupportedForNestedCollections(CultureInfo culture){
return store.GetString("ColumnNameMappingIsNotSupportedForNestedCollections",culture);}
public static string GetColumnNameMappingNotSupportedForPrimitiveTypes(CultureInfo culture){
return store.GetString("ColumnNameMappingIsNotSupportedForPrimitiveTypes",culture);}
public static string GetColumnSelectorUnsupportedType(CultureInfo culture){return store.GetString("ColumnSelectorUnsupportedType",culture);}
public static string GetMultidimensionalArraysMoreThan2DNotSupported(CultureInfo culture){return store.GetString("MultidimensionalArraysMoreThan2DAreNotSupported",culture);}
public static string GetNestedMtArrayNotSupported(CultureInfo culture){return store.GetString("NestedMtArrayNotSupported",culture);}
public static string GetPropertyGetterShapeMismatch(CultureInfo culture){return store.GetString("PropertyGetterShapeMismatch",culture);}
public static string GetGetterDelegateMustReturnValue(CultureInfo culture){return store.GetString("TheGetterDelegateMustReturnAValue",culture);}
public static string GetGetterDelegateMustNotBeNull(CultureInfo culture){return store.GetString("TheGetterDelegateMustNotBeNull",culture);}
public static string GetColumnNameCannotBeNull(CultureInfo culture){return store.GetString("ColumnNameCannotBeNull",culture);}
public static string GetBadColumnGetter(CultureInfo culture){return store.GetString("BadColumnGetter",culture);}
public static string GetChangingCellsMustBeInCurrentWorksheet(CultureInfo culture){return store.GetString("ChangingCellsMustInCurrentWorksheet",culture);}
public static string GetScenarioNameAlreadyExists(CultureInfo culture){return store.GetString("ScenarioNameAlreadyExists",culture);}
public static string GetAutoMergeRangeCannotIntersect(CultureInfo culture){return store.GetString("AutoMergeRangeCannotIntersect",culture);}
public static string GetAutoMergeRangeAlreadyExists(CultureInfo culture){return store.GetString("AutoMergeRangeAlreadyExists",culture);}
public static string GetResizeTableBindingDataManager(CultureInfo culture){
return store.GetString("Exception_Resize_TableBindingDataManager",culture);}
/// <summary>
/// A null key throws ArgumentNullException from the dictionary lookup. An unknown key returns null.
/// </summary>
public static string GetText(string key){return store.GetString(key);}
public static string GetText(string key,CultureInfo culture){
return store.GetString(key,culture);}
/// <summary>
/// Each entry is created with its culture table copied into a case-insensitive dictionary. The key
/// map is not built until the first lookup, so a mistake in this array appears at that point.
/// </summary>
static ExcelMessages(){store=new ResourceStore(new ResourceEntry[]{new ResourceEntry("InvalidFormulaException",new Dictionary<string,string>(){{"en","The formula is invalid! [{0}]"},{"zh","公式非法！[{0}]"},{"ja","数式が無効です！[{0}]"},{"ko","수식이 잘못되었습니다! [{0}]"}}),new ResourceEntry("FitSelectionNotSupportedException",new Dictionary<string,string>(){{"en","FitSelection is only supported on chart sheet types. The current worksheet type is not supported."},{"zh","FitSelection 仅支持图表工作表类型，当前工作表类型不受支持。"},{"ja","FitSelectionプロパティはチャートシートのみサポートしています。現在のワークシート形式ではサポートされていません。"},{"ko","FitSelection is only supported on chart sheet types. The current worksheet type is not supported."}}),new ResourceEntry("Exception_FormulaInCellMustResultInANumber",new Dictionary<string,string>(){{"en","Formula in cell must result in a number."},{"zh","单元格中的公式结果必须为数字。"},{"ja","Formula in cell must result in a number."},{"ko","Formula in cell must result in a number."}}),new ResourceEntry("Exception_ChangingCellMustContainAValue",new Dictionary<string,string>(){{"en","Changing cell must contain a value."},{"zh","变化的单元格必须包含一个值。"},{"ja","Changing cell must contain a value."},{"ko","Changing cell must contain a value."}}),new ResourceEntry("Exception_CellMustContainAFormula",new Dictionary<string,string>(){{"en","Cell must contain a formula."},{"zh","该单元格必须包含一个公式。"},{"ja","Cell must contain a formula."},{"ko","Cell must contain a formula."}}),new ResourceEntry("Exception_MustBeASingleCell",new Dictionary<string,string>(){{"en","Must be a single cell."},{"zh","必须为单个单元格。"},{"ja","Must be a single cell."},{"ko","Must be a single cell."}}),new ResourceEntry("Exception_InvalidDefaultValueRange",new Dictionary<string,string>(){{"en","Setting a default value for an entire row/column is not supported."},{"zh","不支持为整行/列设置默认值。"},{"ja","行/列全体のデフォルト値の設定はサポートされていません。"},{"ko","전체 행/열에 대한 기본값 설정은 지원되지 않습니다."}}),new ResourceEntry("Exception_AsyncCustomFunction_CannotUseReference",new Dictionary<string,string>(){{"en","AsyncCustomFunction is not allowed to accept reference!"},{"zh","异步函数的参数不允许使用单元格引用！"},{"ja","AsyncCustomFunctionは参照を受け入れることができません。"},{"ko","AsyncCustomFunction은 참조를 허용할 수 없습니다!"}}),new ResourceEntry("ColumnOrderMappingIsNotSupportedForCustomObjects",new Dictionary<string,string>(){{"en","Column order mapping is not supported for custom objects."},{"zh","自定义对象不支持列顺序映射。"},{"ja","カスタムオブジェクトでは列順序のマッピングはサポートされていません。"},{"ko","사용자 정의 객체에 대해 열 순서 매핑은 지원되지 않습니다."}}),new ResourceEntry("DataColumnMappingIsNotSupportedForCustomObjects",new Dictionary<string,string>(){{"en","DataColumn mapping is not supported for custom objects."},{"zh","自定义对象不支持 DataColumn 映射。"},{"ja","カスタムオブジェクトでは DataColumn のマッピングはサポートされていません。"},{"ko","사용자 정의 객체에 대해 DataColumn 매핑은 지원되지 않습니다."}}),new ResourceEntry("ColumnNameMappingIsNotSupportedForNestedCollections",new Dictionary<string,string>(){{"en","Column name mapping is not supported for nested collections."},{"zh","嵌套集合不支持列名映射。"},{"ja","ネストされたコレクションでは列名のマッピングはサポートされていません。"},{"ko","중첩된 컬렉션에 대해 열 이름 매핑은 지원되지 않습니다."}}),new ResourceEntry("ColumnNameMappingIsNotSupportedForPrimitiveTypes",new Dictionary<string,string>(){{"en","Column name mapping is not supported for primitive types."},{"zh","基础类型不支持列名映射。"},{"ja","プリミティブ型では列名のマッピングはサポートされていません。"},{"ko","원시 타입에 대해 열 이름 매핑은 지원되지 않습니다."}}),new ResourceEntry("ColumnSelectorUnsupportedType",new Dictionary<string,string>(){{"en","Columns selector is of an unsupported type. See the documentation for more details."},{"zh","列选择器的类型不受支持。有关详细信息，请参阅文档。"},{"ja","列セレクターがサポートされていない型です。詳細はドキュメントを参照してください。"},{"ko","열 선택기가 지원되지 않는 유형입니다. 자세한 내용은 문서를 참조하세요."}}),new ResourceEntry("MultidimensionalArraysMoreThan2DAreNotSupported",new Dictionary<string,string>(){{"en","Multidimensional arrays more than 2D are not supported."},{"zh","不支持二维以上的多维数组。"},{"ja","2次元を超える多次元配列はサポートされていません。"},{"ko","2D 이상의 다차원 배열은 지원되지 않습니다."}}),new ResourceEntry("NestedMtArrayNotSupported",new Dictionary<string,string>(){{"en","The element type of nested collection is not supported. Use Linq to flatten the array and try again."},{"zh","不支持嵌套集合的元素类型。使用 Linq 对数组进行扁平化处理，然后再试一次。"},{"ja","ネストされたコレクションの要素型はサポートされていません。Linq を使用して配列をフラット化し、再試行してください。"},{"ko","중첩된 컬렉션의 요소 타입은 지원되지 않습니다. 배열을 평탄화하려면 Linq를 사용하고 다시 시도하세요."}}),new ResourceEntry("PropertyGetterShapeMismatch",new Dictionary<string,string>(){{"en","The getter delegate type must be System.Func that has 1 input parameter."},{"zh","列选择器委托类型必须是有 1 个输入参数的 System.Func。"},{"ja","ゲッター デリゲート型は、1 つの入力パラメーターを持つ System.Func でなければなりません。"},{"ko","getter delegate 유형은 1개의 입력 매개변수를 가진 System.Func여야 합니다."}}),new ResourceEntry("TheGetterDelegateMustReturnAValue",new Dictionary<string,string>(){{"en","The getter delegate must return a value."},{"zh","列选择器委托必须返回一个值。"},{"ja","ゲッター デリゲートは値を返す必要があります。"},{"ko","getter delegate는 값을 반환해야 합니다."}}),new ResourceEntry("TheGetterDelegateMustNotBeNull",new Dictionary<string,string>(){{"en","The getter delegate must not be null."},{"zh","列选择器委托不得为空。"},{"ja","ゲッター デリゲートを null にすることはできません。"},{"ko","getter delegate는 null일 수 없습니다."}}),new ResourceEntry("ColumnNameCannotBeNull",new Dictionary<string,string>(){{"en","Column name cannot be null."},{"zh","列名不能为空。"},{"ja","列名を null にすることはできません。"},{"ko","열 이름은 비워둘 수 없습니다."}}),new ResourceEntry("BadColumnGetter",new Dictionary<string,string>(){{"en","The column getter is incompatible with the element type or property type. Expected: {0}, actual: {1}"},{"zh","列获取器与元素类型或属性类型不兼容。预期: {0}, 实际: {1}"},{"ja","列ゲッターについて、要素型またはプロパティ型と互換性がありません。期待値: {0}、実際値: {1}"},{"ko","열 getter가 요소 타입 또는 속성 타입과 호환되지 않습니다. 예상: {0}, 실제: {1}"}}),new ResourceEntry("ChangingCellsMustInCurrentWorksheet",new Dictionary<string,string>(){{"en","The changingcells can only be cells in the current worksheet."},{"zh","可变单元格只能是当前工作表中的单元格。"},{"ja","変更可能なセルは、現在のワークシート内のセルに限られます。"},{"ko","changingcells는 현재 워크시트의 셀만 사용할 수 있습니다."}}),new ResourceEntry("ScenarioNameAlreadyExists",new Dictionary<string,string>(){{"en","The scenario name already exists."},{"zh","方案的名称已存在。"},{"ja","シナリオ名は既に存在しています。"},{"ko","시나리오 이름이 이미 존재합니다."}}),new ResourceEntry("AutoMergeRangeCannotIntersect",new Dictionary<string,string>(){{"en","The range cannot intersect each other."},{"zh","范围之间不能相交。"},{"ja","範囲同士が交差することはできません。"},{"ko","범위는 서로 교차할 수 없습니다."}}),new ResourceEntry("AutoMergeRangeAlreadyExists",new Dictionary<string,string>(){{"en","The range should not intersect with exist ranges."},{"zh","该范围不应与现有范围相交。"},{"ja","範囲は既存の範囲と交差してはなりません。"},{"ko","범위는 기존 범위와 교차해서는 안 됩니다."}}),new ResourceEntry("Exception_Resize_TableBindingDataManager",new Dictionary<string,string>(){{"en","The table data comes from the Data Manager, and resizing the table is not allowed."},{"zh","该表格数据来自数据管理器，不允许调整该表格大小。"},{"ja","テーブルデータはデータマネージャーからのもので、テーブルのサイズを変更することはできない。"}})});}}
}
