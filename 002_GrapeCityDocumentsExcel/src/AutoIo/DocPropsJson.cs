/*
 * Converts the workbook's app, core and custom document properties to and from JSON, both as three
 * separate parts of the JSON package and as the single "docProps" object of the JSON workbook.
 * DocumentPropertiesConverter does the mapping from entry tables. Create walks a table and emits
 * only the values that are set. Apply walks the same table the other way, sets each key present
 * and registers its built-in name. DocPropsSerializer and DocumentPropertiesJson only move the
 * resulting JObject and JArray tokens through Newtonsoft readers and writers, with date parsing
 * off so that date strings reach the converter as text. The three part readers each load one part
 * and apply it; the custom reader replaces the whole custom list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// The workbook's document properties as JSON: the extended (app) and core properties as
    /// objects keyed by their OOXML element names (Template, TotalTime, ... / title, subject,
    /// creator, ...), the custom properties as an array of {name, type, value, linkTarget} with
    /// the docProps value types (lpwstr, i4, r8, filetime, bool). The JSON package keeps each in its
    /// own part (docProps/docPropsApp.json, docPropsCore.json, docPropsCustom.json); the JSON
    /// workbook keeps all three in one "docProps" object (app, core, custom).
    /// </summary>
    internal static class DocumentPropertiesConverter
    {
        /// <summary>
        /// One row of a property table. It holds the JSON key, the name added to
        /// BuiltInDocumentProperties once the key is applied, a getter that returns null for an
        /// unset value so Create can leave the key out, and a setter that casts the JSON token.
        /// </summary>
        private sealed class Entry
        {
            public string Key;
            public string BuiltInName;
            public Func<SpreadsheetDocument, object> Get;
            public Action<SpreadsheetDocument, JToken> Set;
        }

        /// <summary>
        /// A null or empty string reads as null, so an empty text property is never written. Set
        /// uses Newtonsoft's explicit string conversion of the token.
        /// </summary>
        private static Entry Text(string key, string builtIn, Func<SpreadsheetDocument, string> get, Action<SpreadsheetDocument, string> set)
            => new Entry { Key = key, BuiltInName = builtIn, Get = d => string.IsNullOrEmpty(get(d)) ? null : get(d), Set = (d, v) => set(d, (string)v) };

        /// <summary>
        /// Zero and negative numbers count as unset and are omitted, so a stored 0 is written as an
        /// absent key and reading it leaves the member as it was. The int cast throws on text or
        /// out-of-range tokens, which Apply catches.
        /// </summary>
        private static Entry Number(string key, string builtIn, Func<SpreadsheetDocument, int> get, Action<SpreadsheetDocument, int> set)
            => new Entry { Key = key, BuiltInName = builtIn, Get = d => get(d) > 0 ? get(d) : null, Set = (d, v) => set(d, (int)v) };

        /// <summary>
        /// Only true is written. False counts as unset, so the key is absent and Apply leaves the
        /// member unchanged.
        /// </summary>
        private static Entry Flag(string key, string builtIn, Func<SpreadsheetDocument, bool> get, Action<SpreadsheetDocument, bool> set)
            => new Entry { Key = key, BuiltInName = builtIn, Get = d => get(d) ? true : null, Set = (d, v) => set(d, (bool)v) };

        /// <summary>
        /// DateTime.MinValue marks an unset date. A set date is converted to UTC and written in
        /// sortable form with Z appended; a local 10:00 at UTC+2 is written with time part
        /// 08:00:00Z. On read the string is parsed as UTC and turned back into local time, giving
        /// 10:00 again on the same machine.
        /// </summary>
        private static Entry Date(string key, string builtIn, Func<SpreadsheetDocument, DateTime> get, Action<SpreadsheetDocument, DateTime> set)
            => new Entry
            {
                Key = key,
                BuiltInName = builtIn,
                Get = d => get(d) == DateTime.MinValue ? null : get(d).ToUniversalTime().ToString("s", CultureInfo.InvariantCulture) + "Z",
                Set = (d, v) => set(d, DateTime.Parse((string)v, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).ToLocalTime()),
            };

        // The element names and built-in names are those the package's property parts use
        // (DocumentPropertiesLoader/DocumentPropertiesWriter), on the same workbook members.
        private static readonly Entry[] AppEntries =
        {
            Text("Template", "Template", d => d.Category, (d, v) => d.Category = v),
            Number("TotalTime", "TotalEditingTime", d => d.MajorVersion, (d, v) => d.MajorVersion = v),
            Number("Pages", "Pages", d => d.MinorVersion, (d, v) => d.MinorVersion = v),
            Number("Words", "Words", d => d.BuildNumber, (d, v) => d.BuildNumber = v),
            Number("Characters", "Characters", d => d.LanguageId, (d, v) => d.LanguageId = v),
            Text("Application", "NameOfApplication", d => d.Keywords, (d, v) => d.Keywords = v),
            Number("DocSecurity", "Security", d => d.PageCount, (d, v) => d.PageCount = v),
            Text("PresentationFormat", "PresentationFormat", d => d.Format, (d, v) => d.Format = v),
            Number("Lines", "Lines", d => d.WordCount, (d, v) => d.WordCount = v),
            Number("Paragraphs", "Paragraphs", d => d.Paragraphs, (d, v) => d.Paragraphs = v),
            Number("Slides", "Slides", d => d.LineCount, (d, v) => d.LineCount = v),
            Number("Notes", "Notes", d => d.CharCount, (d, v) => d.CharCount = v),
            Number("HiddenSlides", "HiddenSlides", d => d.SlideCount, (d, v) => d.SlideCount = v),
            Number("MMClips", "MMClips", d => d.NoteCount, (d, v) => d.NoteCount = v),
            Flag("ScaleCrop", "ScaleCrop", d => d.HiddenSlides, (d, v) => d.HiddenSlides = v),
            Text("Manager", "Manager", d => d.Manager, (d, v) => d.Manager = v),
            Text("Company", "Company", d => d.Company, (d, v) => d.Company = v),
            Flag("LinksUpToDate", "LinksUpToDate", d => d.LinksUpToDate, (d, v) => d.LinksUpToDate = v),
            Number("CharactersWithSpaces", "CharactersWithSpaces", d => d.Flags, (d, v) => d.Flags = v),
            Flag("SharedDoc", "SharedDoc", d => d.IsTemplate, (d, v) => d.IsTemplate = v),
            Text("HyperlinkBase", "HyperlinkBase", d => d.HyperlinkBase, (d, v) => d.HyperlinkBase = v),
            Flag("HyperlinksChanged", "HyperlinksChanged", d => d.HasPictures, (d, v) => d.HasPictures = v),
            Text("AppVersion", "ApplicationVersion", d => d.ContentStatus, (d, v) => d.ContentStatus = v),
        };

        /// <summary>
        /// Create writes keys in table order, so this order is the key order of the core JSON
        /// object. The three Date entries use the UTC string form built by Date.
        /// </summary>
        private static readonly Entry[] CoreEntries =
        {
            Text("title", "Title", d => d.Title, (d, v) => d.Title = v),
            Text("subject", "Subject", d => d.Subject, (d, v) => d.Subject = v),
            Text("creator", "Author", d => d.Location, (d, v) => d.Location = v),
            Text("keywords", "Keywords", d => d.Author, (d, v) => d.Author = v),
            Text("description", "Comments", d => d.Comments, (d, v) => d.Comments = v),
            Text("lastModifiedBy", "LastSavedBy", d => d.LastSavedBy, (d, v) => d.LastSavedBy = v),
            Text("revision", "RevisionNumber", d => d.RevisionText, (d, v) => d.RevisionText = v),
            Date("lastPrinted", "LastPrinted", d => d.CreatedDate, (d, v) => d.CreatedDate = v),
            Date("created", "CreatedDate", d => d.ModifiedDate, (d, v) => d.ModifiedDate = v),
            Date("modified", "LastSavedTime", d => d.PrintedDate, (d, v) => d.PrintedDate = v),
            Text("category", "Category", d => d.TemplateName, (d, v) => d.TemplateName = v),
            Text("contentType", "ContentType", d => d.AppName, (d, v) => d.AppName = v),
            Text("contentStatus", "ContentStatus", d => d.DocumentStatus, (d, v) => d.DocumentStatus = v),
            Text("language", "Language", d => d.LanguageName, (d, v) => d.LanguageName = v),
            Text("version", "DocumentVersion", d => d.DocumentVersion, (d, v) => d.DocumentVersion = v),
        };

        /// <summary>
        /// With every member at its default, CreateApp and CreateCore return an empty object rather
        /// than null.
        /// </summary>
        public static JObject CreateApp(SpreadsheetDocument document) => Create(document, AppEntries);

        public static JObject CreateCore(SpreadsheetDocument document) => Create(document, CoreEntries);

        /// <summary>
        /// ApplyApp and ApplyCore accept a null object and then change nothing.
        /// </summary>
        public static void ApplyApp(SpreadsheetDocument document, JObject app) => Apply(document, app, AppEntries);

        public static void ApplyCore(SpreadsheetDocument document, JObject core) => Apply(document, core, CoreEntries);

        /// <summary>
        /// Builds the object in table order. JToken.FromObject turns the getter's string, int, bool
        /// or formatted date string into the matching JSON value.
        /// </summary>
        private static JObject Create(SpreadsheetDocument document, Entry[] entries)
        {
            var result = new JObject();
            foreach (var entry in entries)
            {
                var value = entry.Get(document);
                // A null from the getter means unset, so the key is left out rather than written
                // as JSON null.
                if (value != null)
                {
                    result[entry.Key] = JToken.FromObject(value);
                }
            }
            return result;
        }

        /// <summary>
        /// Sets each known key that the object holds and lists it among the built-in properties
        /// present; a value of the wrong kind is skipped, as the package readers skip values that
        /// do not parse.
        /// </summary>
        private static void Apply(SpreadsheetDocument document, JObject values, Entry[] entries)
        {
            // A missing part or a missing section arrives here as null and leaves the workbook
            // untouched.
            if (values == null)
            {
                return;
            }
            foreach (var entry in entries)
            {
                var value = values[entry.Key];
                // A missing key and an explicit JSON null are both treated as absent: the member
                // keeps its value and its built-in name is not added.
                if (value == null || value.Type == JTokenType.Null)
                {
                    continue;
                }
                // The setter's cast or parse can throw. The string "abc" for an int entry raises
                // FormatException, the integer 3000000000 raises OverflowException, and an object
                // token raises ArgumentException.
                try
                {
                    entry.Set(document, value);
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException || ex is OverflowException)
                {
                    // Skipping here also skips the registration below, so only keys that were
                    // applied are listed as built-in properties present.
                    continue;
                }
                // The Contains check keeps each built-in name listed once, even when Apply runs
                // more than once on the same workbook.
                if (!document.BuiltInDocumentProperties.Contains(entry.BuiltInName))
                {
                    document.BuiltInDocumentProperties.Add(entry.BuiltInName);
                }
            }
        }

        /// <summary>The custom properties with a value, as {name, type, value[, linkTarget][, fmtid]}.</summary>
        public static JArray CreateCustom(List<EmbeddedObjectInfo> properties)
        {
            var result = new JArray();
            // A null list yields an empty array, so the custom section or part is always an array.
            if (properties == null)
            {
                return result;
            }
            foreach (var property in properties)
            {
                // Properties with no data are left out of the output entirely.
                if (property.Data == null)
                {
                    continue;
                }
                var item = new JObject { ["name"] = property.ProgId };
                // The runtime type of Data picks the docProps type. Any other type, strings
                // included, is written as lpwstr text through an invariant-culture conversion, so
                // a decimal 1.5 becomes "1.5".
                switch (property.Data)
                {
                    case int number:
                        item["type"] = "i4";
                        item["value"] = number;
                        break;
                    case double real:
                        item["type"] = "r8";
                        item["value"] = real;
                        break;
                    case bool flag:
                        item["type"] = "bool";
                        item["value"] = flag;
                        break;
                    case DateTime date:
                        item["type"] = "filetime";
                        // The clock time is written as it stands, with Z appended. ApplyCustom
                        // parses it with AdjustToUniversal, so the same clock time reads back.
                        item["value"] = date.ToString("s", CultureInfo.InvariantCulture) + "Z";
                        break;
                    default:
                        item["type"] = "lpwstr";
                        item["value"] = Convert.ToString(property.Data, CultureInfo.InvariantCulture);
                        break;
                }
                // linkTarget appears only for linked properties, and fmtid only when Label holds a
                // value.
                if (property.IsLinked)
                {
                    item["linkTarget"] = property.Path;
                }
                if (property.Label != null)
                {
                    item["fmtid"] = property.Label;
                }
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Adds the custom properties the array gives (a linked one keeps its link target and gets
        /// its value when the workbook's names are resolved); with replace, the list is emptied
        /// first. A property named twice keeps the later value.
        /// </summary>
        public static void ApplyCustom(List<EmbeddedObjectInfo> properties, JArray items, bool replace)
        {
            // Clearing comes before the null check, so with replace a null or non-array part still
            // empties the list.
            if (replace)
            {
                properties.Clear();
            }
            if (items == null)
            {
                return;
            }
            foreach (var token in items)
            {
                // Items that are not objects, and objects without a name, are ignored.
                if (!(token is JObject item) || item["name"] == null)
                {
                    continue;
                }
                // Label becomes null when fmtid is absent.
                var info = new EmbeddedObjectInfo { ProgId = (string)item["name"], Label = (string)item["fmtid"] };
                var link = (string)item["linkTarget"];
                // An empty linkTarget is treated as no link.
                if (!string.IsNullOrEmpty(link))
                {
                    info.IsLinked = true;
                    info.Path = link;
                }
                var value = item["value"];
                try
                {
                    // A missing or unknown type falls to lpwstr; if value is also missing, Data is
                    // then null.
                    switch ((string)item["type"])
                    {
                        case "i4":
                            // If value is missing, the int cast throws ArgumentNullException, an
                            // ArgumentException, so the item is skipped. The same holds for r8 and
                            // bool.
                            info.Data = (int)value;
                            info.Storage = PropertyValueType.Int32;
                            break;
                        case "r8":
                            info.Data = (double)value;
                            info.Storage = PropertyValueType.Double;
                            break;
                        case "bool":
                            info.Data = (bool)value;
                            info.Storage = PropertyValueType.Boolean;
                            break;
                        case "filetime":
                            // A string ending in Z parses to a UTC DateTime with the same clock
                            // time, which matches what CreateCustom writes.
                            info.Data = DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                            info.Storage = PropertyValueType.DateTime;
                            break;
                        default:
                            info.Data = (string)value;
                            info.Storage = PropertyValueType.String;
                            break;
                    }
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException || ex is OverflowException)
                {
                    // A value that does not convert drops the whole item, so any existing property
                    // of that name stays in place.
                    continue;
                }
                // Removing by name before adding makes the later of two same-named items win. It
                // also moves a replaced property to the end of the list.
                properties.RemoveAll(p => p.ProgId == info.ProgId);
                properties.Add(info);
            }
        }
    }

    /// <summary>
    /// One document property part of the JSON package (docProps/docPropsApp.json,
    /// docPropsCore.json or docPropsCustom.json): JsonType says which; Save writes App, Core or
    /// Custom, Load reads the part back into the same member.
    /// </summary>
    internal class DocPropsSerializer
    {
        public enum JsonType
        {
            DocPropsApp,
            DocPropsCore,
            DocPropsCustom,
        }

        public DocPropsSerializer(JsonType type)
        {
            Type = type;
        }

        public JsonType Type { get; }

        public JObject App { get; set; }

        public JObject Core { get; set; }

        public JArray Custom { get; set; }

        /// <summary>
        /// The member that matches Type. Any value other than App or Core falls to Custom.
        /// </summary>
        private JToken Content
        {
            get => Type == JsonType.DocPropsApp ? App : Type == JsonType.DocPropsCore ? Core : (JToken)Custom;
        }

        public void Save(Stream stream)
        {
            // A part with nothing set is still written as valid JSON: an empty array for custom,
            // an empty object otherwise.
            var content = Content ?? (Type == JsonType.DocPropsCustom ? new JArray() : (JToken)new JObject());
            // UTF-8 without a BOM, with leaveOpen true so the caller's stream stays open.
            // Disposing the writers flushes the text into it.
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            using (var json = new JsonTextWriter(writer))
            {
                content.WriteTo(json);
            }
        }

        public void Load(Stream stream)
        {
            JToken content;
            // Honours a BOM if one is present, and leaves the caller's stream open.
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
            using (var json = new JsonTextReader(reader) { DateParseHandling = DateParseHandling.None })
            {
                content = JToken.ReadFrom(json);
            }
            // A root of the wrong kind, such as an array in the app part, becomes null, which the
            // Apply methods treat as nothing to apply.
            switch (Type)
            {
                case JsonType.DocPropsApp:
                    App = content as JObject;
                    break;
                case JsonType.DocPropsCore:
                    Core = content as JObject;
                    break;
                default:
                    Custom = content as JArray;
                    break;
            }
        }
    }

    /// <summary>
    /// The JSON workbook's "docProps" object: the three property sets in one object (app, core,
    /// custom), written and read with a Newtonsoft writer/reader of their own.
    /// </summary>
    internal class DocumentPropertiesJson
    {
        public JObject App { get; set; }

        public JObject Core { get; set; }

        public JArray Custom { get; set; }

        /// <summary>
        /// Builds the three sections with the same converter the package parts use, so both forms
        /// carry identical content.
        /// </summary>
        public static DocumentPropertiesJson From(SpreadsheetDocument document) => new DocumentPropertiesJson
        {
            Custom = DocumentPropertiesConverter.CreateCustom(document.CustomDocumentProperties),
            Core = DocumentPropertiesConverter.CreateCore(document),
            App = DocumentPropertiesConverter.CreateApp(document),
        };

        /// <summary>
        /// Unlike the package's custom part reader, this merges into the existing custom list
        /// (replace is false) instead of clearing it first.
        /// </summary>
        public void ApplyTo(SpreadsheetDocument document)
        {
            DocumentPropertiesConverter.ApplyCustom(document.CustomDocumentProperties, Custom, false);
            DocumentPropertiesConverter.ApplyCore(document, Core);
            DocumentPropertiesConverter.ApplyApp(document, App);
        }

        /// <summary>
        /// Writes one object as the writer's next value, so inside an enclosing object the property
        /// name must come first. A null section is written empty.
        /// </summary>
        public void Write(JsonWriter writer)
        {
            new JObject
            {
                ["app"] = App ?? new JObject(),
                ["core"] = Core ?? new JObject(),
                ["custom"] = Custom ?? new JArray(),
            }.WriteTo(writer);
        }

        public static DocumentPropertiesJson Read(JsonReader reader)
        {
            // Sets date handling on the caller's reader before reading, and the setting stays on
            // that reader afterwards.
            reader.DateParseHandling = DateParseHandling.None;
            // A value that is not an object leaves all three sections null, which ApplyTo then
            // treats as nothing to apply.
            var root = JToken.ReadFrom(reader) as JObject;
            return new DocumentPropertiesJson
            {
                App = root?["app"] as JObject,
                Core = root?["core"] as JObject,
                Custom = root?["custom"] as JArray,
            };
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    using GrapeCity.Documents.Excel.AutoIo;

    /// <summary>The JSON package's docProps/docPropsApp.json part, read into the workbook.</summary>
    internal class DocPropsAppReader : IPartWriter
    {
        /// <summary>
        /// The workbook that the read part is applied to.
        /// </summary>
        private readonly SpreadsheetDocument workbook;

        public DocPropsAppReader(SpreadsheetDocument workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>
        /// Reads the whole stream as one JSON token and applies it straight away; properties absent
        /// from the part keep their current values.
        /// </summary>
        public void Read(Stream stream)
        {
            var part = new DocPropsSerializer(DocPropsSerializer.JsonType.DocPropsApp);
            part.Load(stream);
            DocumentPropertiesConverter.ApplyApp(workbook, part.App);
        }
    }

    /// <summary>The JSON package's docProps/docPropsCore.json part, read into the workbook.</summary>
    internal class DocPropsCoreReader : IPartWriter
    {
        private readonly SpreadsheetDocument workbook;

        public DocPropsCoreReader(SpreadsheetDocument workbook)
        {
            this.workbook = workbook;
        }

        public void Read(Stream stream)
        {
            var part = new DocPropsSerializer(DocPropsSerializer.JsonType.DocPropsCore);
            part.Load(stream);
            // Core values are applied in the same way as app values; dates come back as local
            // time.
            DocumentPropertiesConverter.ApplyCore(workbook, part.Core);
        }
    }

    /// <summary>The JSON package's docProps/docPropsCustom.json part, read into the workbook.</summary>
    internal class DocPropsCustomReader : IPartWriter
    {
        private readonly SpreadsheetDocument workbook;

        public DocPropsCustomReader(SpreadsheetDocument workbook)
        {
            this.workbook = workbook;
        }

        public void Read(Stream stream)
        {
            var part = new DocPropsSerializer(DocPropsSerializer.JsonType.DocPropsCustom);
            part.Load(stream);
            // With replace true, this part decides the whole custom list, which ends up empty when
            // the part is empty or not an array.
            DocumentPropertiesConverter.ApplyCustom(workbook.CustomDocumentProperties, part.Custom, true);
        }
    }
}
