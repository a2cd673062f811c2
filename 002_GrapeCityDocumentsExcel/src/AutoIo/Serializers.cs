/*
 * Emits C# or Java source text that reads and writes an object either as a flat
 * "name:value,name:value" string or as a JSON document carried inside a JSON string value. Each
 * generator is an ICodeWriter. BeginObject appends a read method to context.Output and EndObject
 * appends a write method, choosing the C# or Java variant from context.Language and throwing
 * NotSupportedException for any other language. Method names are built from Serialize, so a type
 * Foo gets ReadEncodedDictionaryAsFoo and WriteEncodedDictionaryAsFoo, or readEncodedJObjectAsFoo
 * in Java. The dictionary generator walks context.Model.ae once per method, emitting one switch
 * case on the read side and one append block on the write side for each entry.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// LogicConverter of dictionary encoded class.
    /// </summary>
    internal class EncodedDictionaryGenerator : ICodeWriter
    {
        /// <summary>
        /// Shared instance handed out by Instance. The generator keeps no other fields, and
        /// everything each call needs comes from its GenerationContext argument.
        /// </summary>
        private static readonly EncodedDictionaryGenerator instance = new EncodedDictionaryGenerator();

        public static EncodedDictionaryGenerator Instance
        {
            get { return instance; }
        }

        public void BeginObject(GenerationContext context)
        {
            if (context.Language == CodeLanguage.CSharp)
            {
                genCsRead(context);
                return;
            }

            if (context.Language == CodeLanguage.Java)
            {
                genJavaRead(context);
                return;
            }

            // Any language other than CSharp or Java ends here, which matches what
            // SupportsLanguage reports.
            throw new System.NotSupportedException("Unsupported Language " + context.Language.ToString());
        }

        /// <summary>
        /// Appends a C# method that turns the JSON string at reader.Value into a new object. A null
        /// string gives null, an empty string gives an object with default members, and otherwise
        /// each comma-separated pair is split at its first colon and dispatched by name. For
        /// "A:1,B:x:y" the names are A and B and the values are "1" and "x:y". A pair without a
        /// colon makes the emitted code throw FormatException.
        /// </summary>
        private void genCsRead(GenerationContext context)
        {
            var sb = context.Output;

            var csharp = context.Model.x;
            var readMethodName = "Read" + Serialize(csharp);

            // In this interpolated verbatim string, doubled braces and doubled quotes become
            // single ones in the emitted C#. The switch is left open so that the loop below can
            // append one case per member.
            sb.AppendLine($@"        /// <summary>
        /// Reads dictionary encoded {csharp} from JsonReader.
        /// </summary>
        private static {csharp} {readMethodName}({JsonTypeNames.f} reader, JsonReadState readState)
        {{
            var encoded = (string)reader.Value;
            if (encoded == null)
            {{
                return null;
            }} // End If
            var obj = new {csharp}();
            if (encoded.Length == 0)
            {{
                return obj;
            }} // End If
            foreach (var prop in encoded.Split(','))
            {{
                var separatorPosition = prop.IndexOf(':');
                if (separatorPosition < 0)
                {{
                    throw new FormatException(""Bad encoded dictionary."");
                }} // End If
                var name = prop.Substring(0, separatorPosition);
                var value = prop.Substring(separatorPosition + 1);
                switch (name)
                {{");

            // One case per entry of context.Model.ae: mp.i becomes the case label and mp.j the
            // member assigned on the new object.
            foreach (var mp in context.Model.ae)
            {
                var memberConverter = mp.n;

                var theArg = memberConverter.ag;

                // The C# value is parsed as the member's type, or as the converter's source type
                // when a converter is present. The converter receives that parsed value.
                var parseType = theArg != null ? theArg.d : memberConverter.aa;
                // Convert.ChangeType throws for a Nullable<T> target type, so an int? member is
                // parsed as int before assignment.
                parseType = System.Nullable.GetUnderlyingType(parseType) ?? parseType;
                var parseTypeName = TypeNameFormatter.GetCSharpName(parseType);
                // For an int member this gives "(Int32)Convert.ChangeType(value, typeof(Int32))",
                // because GetCSharpName returns CLR names rather than C# keywords.
                var valueStr = "(" + parseTypeName + ")Convert.ChangeType(value, typeof(" + parseTypeName + "))";

                if (theArg != null)
                {
                    // With a converter, the parsed value is passed to the converter's
                    // Default.Convert. The member then receives the converter's output rather than
                    // the parsed value itself.
                    valueStr = theArg.a(TypeNameFormatter.GetCSharpName) + ".Default.Convert(" + valueStr + ")";
                }

                // Any member whose mp.n.ah is non-null makes generation of the whole read method
                // fail with NotSupportedException.
                if (memberConverter.ah != null)
                {
                    throw new System.NotSupportedException($"Design-time converter '{memberConverter.ah.GetType().Name}' is not supported in encoded dictionary.");
                }

                // When mp.o lists strings, the assignment is guarded: raw text equal to any of
                // them leaves the member at its default (see conditionCs).
                var condition = conditionCs(mp.o);
                if (condition != null)
                {
                    sb.AppendLine($@"                    case ""{mp.i}"":
                        if ({condition})
                        {{
                            obj.{mp.j} = {valueStr};
                        }}
                        break;");
                }
                else
                {
                    sb.AppendLine($@"                    case ""{mp.i}"":
                        obj.{mp.j} = {valueStr};
                        break;");
                }
            }

            // Unknown names are reported through readState.OnMissingProperty with a null reader,
            // and reading continues with the next pair. The closing text ends the switch, the loop
            // and the method opened by the header.
            sb.AppendLine($@"                    default:
                        readState.OnMissingProperty(""{csharp}"", name, (global::Newtonsoft.Json.JsonReader)null);
                        break;
                }} // End Select
            }} // Next prop
            return obj;
        }} // End Function ' {readMethodName}");
        }

        public void EndObject(GenerationContext context)
        {
            if (context.Language == CodeLanguage.CSharp)
            {
                genCsWrite(context);
                return;
            }

            if (context.Language == CodeLanguage.Java)
            {
                genJavaWrite(context);
                return;
            }

            throw new System.NotSupportedException("Unsupported Language " + context.Language.ToString());
        }

        /// <summary>
        /// Appends the C# counterpart of genCsRead. A null object is written as JSON null;
        /// otherwise non-null members are appended as name:value in model order, and the joined
        /// text is written as one JSON string. With A = 1, B = null and C = 3 the output is
        /// "A:1,C:3", because addComma puts a comma before every pair except the first.
        /// </summary>
        private void genCsWrite(GenerationContext context)
        {
            var sb = context.Output;

            var csharp = context.Model.x;
            var writeMethodName = "Write" + Serialize(csharp);

            sb.AppendLine($@"        /// <summary>
        /// Reads dictionary encoded {csharp} from JsonReader.
        /// </summary>
        private static void {writeMethodName}({JsonTypeNames.a} writer, {csharp} value)");

            // The emitted method declares its own StringBuilder named sb. It is separate from this
            // generator's sb, which is context.Output.
            sb.AppendLine(@"        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            } // End If

            var sb = new StringBuilder();
            bool addComma = false;");

            foreach (var mp in context.Model.ae)
            {
                var editor = "value." + mp.j;

                var memberConverter = mp.n;

                var theArg = memberConverter.ag;

                if (theArg != null)
                {
                    // With a converter, ConvertBack maps the member value to the text that gets
                    // appended, mirroring Convert on the read side. The null test emitted below
                    // still checks the raw member.
                    editor = theArg.a(TypeNameFormatter.GetCSharpName) + ".Default.ConvertBack(" + editor + ")";
                }

                // Same rejection as on the read side, so both methods fail for the same members.
                if (memberConverter.ah != null)
                {
                    throw new System.NotSupportedException($"Design-time converter '{memberConverter.ah.GetType().Name}' is not supported in encoded dictionary.");
                }

                // Each block is skipped at run time when its member is null. Such keys are then
                // absent on reading, and the new object keeps its default for them.
                sb.AppendLine($@"
            if (value.{mp.j} != null)
            {{
                if (addComma)
                {{
                    sb.Append("","");
                }} // End If
                sb.Append(""{mp.i}"");
                sb.Append("":"");
                sb.Append({editor});
                addComma = true;
            }} // End If");
            }
            sb.AppendLine($@"
            writer.WriteValue(sb.ToString());
        }} // End Sub ' {writeMethodName}");
        }

        /// <summary>
        /// Appends the Java read method, which takes the text from Gson's JsonReader.nextString. An
        /// empty string gives a fresh instance, and a pair without a colon throws
        /// IllegalArgumentException carrying the whole string.
        /// </summary>
        private void genJavaRead(GenerationContext context)
        {
            var sb = context.Output;

            var className = context.Model.x;
            var methodName = "read" + Serialize(className);

            sb.AppendLine($@"    /**
     * Reads encoded dictionary string of {className}.
     * @param reader The JSON reader.
     * @param state The read state.
     * @return The read {className} object. Not null.
     * @throws IOException Gson throws it.
     */
    private static {className} {methodName}(JsonReader reader, JsonReadState state) throws IOException {{
        String value = reader.nextString();
        {className} obj = new {className}();
        if (value.isEmpty()) {{
            return obj; 
        }}
        for (String pair : value.split("","")) {{
            int indexSplit = pair.indexOf("":"");
            if (indexSplit < 0) {{
                throw new IllegalArgumentException(""Invalid encoded dictionary format: "" + value);
            }} // End If
            String key = pair.substring(0, indexSplit);
            String numValue = pair.substring(indexSplit + 1);
            switch (key) {{");

            foreach (var mp in context.Model.ae)
            {
                var memberConverter = mp.n;

                var theArg = memberConverter.ag;

                string valueStr;

                if (theArg != null)
                {
                    // The text is parsed with valueOf on the converter's input type and then
                    // passed to convert on the converter's default instance. For an int input this
                    // reads Integer.valueOf(numValue).
                    valueStr = TypeNameFormatter.GetConverterDefaultExpression(theArg) + ".convert(" + TypeNameFormatter.GetJavaTypeName(theArg.d) + ".valueOf(numValue))";
                }
                else
                {
                    // GetJavaTypeName already maps nullable types to boxed classes, so no
                    // unwrapping is needed here. For example, double? gives
                    // Double.valueOf(numValue).
                    valueStr = TypeNameFormatter.GetJavaTypeName(memberConverter.aa) + ".valueOf(numValue)";
                }

                if (memberConverter.ah != null)
                {
                    throw new System.NotSupportedException($"Design-time converter '{memberConverter.ah.GetType().Name}' is not supported in encoded dictionary.");
                }

                // Same exclusion rule as in C#, comparing the raw text with equals (see
                // conditionJava).
                var condition = conditionJava(mp.o);
                if (condition != null)
                {
                    sb.AppendLine($@"                case ""{mp.i}"":
                    if ({condition}) {{
                        obj.set{mp.j}({valueStr});
                    }}
                    break;");
                }
                else
                {
                    sb.AppendLine($@"                case ""{mp.i}"":
                    obj.set{mp.j}({valueStr});
                    break;");
                }
            }

            // The default case comes last, so it needs no break. Unknown keys go to
            // state.onMissingProperty with a null reader.
            sb.AppendLine($@"                default:
                    state.onMissingProperty(""{className}"", key, null);
            }} // End Select
        }} // Next pair
        return obj;
    }} // End Function ' {methodName}");
        }

        /// <summary>
        /// Appends the Java write method. Members are read through getters named "get" plus mp.j,
        /// and the emitted logic mirrors genCsWrite, producing the same name:value,name:value
        /// string.
        /// </summary>
        private void genJavaWrite(GenerationContext context)
        {
            var sb = context.Output;

            var className = context.Model.x;
            var methodName = "write" + Serialize(className);

            sb.AppendLine($@"    /**
     * Writes encoded dictionary string of {className}.
     * @param writer The JSON writer.
     * @param value The value to write. Nullable.
     * @throws IOException Gson throws it.
     */
    private static void {methodName}(JsonWriter writer, {className} value) throws IOException {{
        if (value == null) {{
            writer.nullValue();
            return;
        }} // End If
        StringBuilder sb = new StringBuilder();
        boolean addComma = false;");
            foreach (var mp in context.Model.ae)
            {
                var editor = "value.get" + mp.j + "()";

                var memberConverter = mp.n;

                var theArg = memberConverter.ag;

                if (theArg != null)
                {
                    editor = TypeNameFormatter.GetConverterDefaultExpression(theArg) + ".convertBack(" + editor + ")";
                }

                // When mp.n.aa is double?, the value is formatted with Conversions.ToString
                // instead of being appended directly. This check runs after any converter
                // wrapping, so it is the ConvertBack result that gets formatted.
                if (mp.n.aa == typeof(double?))
                {
                    editor = "com.grapecity.documents.excel.utils.Conversions.ToString(" + editor + ")";
                }

                if (memberConverter.ah != null)
                {
                    throw new System.NotSupportedException($"Design-time converter '{memberConverter.ah.GetType().Name}' is not supported in encoded dictionary.");
                }

                sb.AppendLine($@"if (value.get{mp.j}() != null)
            {{
                if (addComma)
                {{
                    sb.append("","");
                }} // End If
                sb.append(""{mp.i}"");
                sb.append("":"");
                sb.append({editor});
                addComma = true;
            }} // End If");
            }
            sb.AppendLine($@"writer.value(sb.toString());
    }} // End Sub ' {methodName}");
        }

        /// <summary>
        /// The returned name is shared by the read and write methods, so both names stay in step
        /// for one type.
        /// </summary>
        public string Serialize(string typeName)
        {
            return "EncodedDictionaryAs" + typeName;
        }

        public IEnumerable<JsonToken> GetTokens()
        {
            // String is the only token declared, matching the single string value the emitted
            // writers produce.
            yield return JsonToken.String;
        }

        public bool SupportsLanguage(CodeLanguage language)
        {
            return language == CodeLanguage.CSharp || language == CodeLanguage.Java;
        }

        /// <summary>
        /// Builds a C# guard from the excluded strings, or returns null when there are none. For
        /// {"0", "-1"} it returns value != "0" &amp;&amp; value != "-1". The guard is tested
        /// against the raw text before conversion, so "0.0" still passes.
        /// </summary>
        private static string conditionCs(string[] conditions)
        {
            if (conditions == null || conditions.Length == 0)
            {
                return null;
            }

            IEnumerable<string> array = conditions.Select(c => "value != \"" + c + "\"");

            return string.Join(" && ", array);
        }

        /// <summary>
        /// Java counterpart of conditionCs over numValue. For example, {"0"} gives
        /// !numValue.equals("0"), and null or empty input gives null, so no guard is emitted.
        /// </summary>
        private static string conditionJava(string[] conditions)
        {
            if (conditions == null || conditions.Length == 0)
            {
                return null;
            }

            IEnumerable<string> array = conditions.Select(c => "!numValue.equals(\"" + c + "\")");

            return string.Join(" && ", array);
        }
    }

    /// <summary>
    /// LogicConverter for string dictionary encoded JObject.
    /// </summary>
    internal class JObjectStringGenerator : ICodeWriter
    {
        private static readonly JObjectStringGenerator instance = new JObjectStringGenerator();

        public static JObjectStringGenerator Instance
        {
            get { return instance; }
        }

        public void BeginObject(GenerationContext context)
        {
            if (context.Language == CodeLanguage.CSharp)
            {
                genCsRead(context);
                return;
            }

            if (context.Language == CodeLanguage.Java)
            {
                genJavaRead(context);
                return;
            }

            throw new System.NotSupportedException("Unsupported Language " + context.Language.ToString());
        }

        /// <summary>
        /// Emits a C# reader that takes the JSON string value, wraps it in a StringReader and in
        /// the type named by JsonTypeNames.c, and hands that to Read{typeName}. The emitted code
        /// compiles only where a method with that name and signature is emitted too.
        /// </summary>
        private void genCsRead(GenerationContext context)
        {
            var sb = context.Output;

            var typeName = context.Model.x;
            var readMethodName = "Read" + Serialize(typeName);

            sb.AppendLine($@"        /// <summary>
        /// Reads {typeName} as string encoded JObject from JsonReader.
        /// </summary>
        private static {typeName} {readMethodName}(global::Newtonsoft.Json.JsonReader reader, JsonReadState readState)
        {{
            var encoded = (string)reader.Value;
            using (var strReader = new StringReader(encoded))
            {{
                using (var reader2 = new {JsonTypeNames.c}(strReader))
                {{
                    return Read{typeName}(reader2, readState);
                }} // End Using
            }} // End Using
        }} // End Function ' {readMethodName}");
        }

        public void EndObject(GenerationContext context)
        {
            if (context.Language == CodeLanguage.CSharp)
            {
                genCsWrite(context);
                return;
            }

            if (context.Language == CodeLanguage.Java)
            {
                genJavaWrite(context);
                return;
            }

            throw new System.NotSupportedException("Unsupported Language " + context.Language.ToString());
        }

        /// <summary>
        /// The object is written through Write{typeName} into a StringWriter, and the collected
        /// text is emitted as one JSON string value, so a nested object becomes an escaped string
        /// inside the outer document. cache is read only after writer2's using block has ended.
        /// </summary>
        private void genCsWrite(GenerationContext context)
        {
            var sb = context.Output;

            var typeName = context.Model.x;
            var writeMethodName = "Write" + Serialize(typeName);

            sb.AppendLine($@"        /// <summary>
        /// Writes {typeName} as string encoded JObject.
        /// </summary>
        private static void {writeMethodName}({JsonTypeNames.a} writer, {typeName} value)
        {{
            if (value == null)
            {{
                writer.WriteNull();
                return;
            }} // End If

            using (var cache = new StringWriter())
            {{
                using (var writer2 = new {JsonTypeNames.b}(cache))
                {{
                    Write{typeName}(writer2, value);
                }} // End Using

                writer.WriteValue(cache.ToString());
            }} // End Using
        }} // End Sub ' {writeMethodName}");
        }

        /// <summary>
        /// Gson counterpart of the C# reader: nextString gives the embedded JSON text, and a second
        /// JsonReader parses it through read{typeName}. try-with-resources closes both readers
        /// whether or not reading throws.
        /// </summary>
        private void genJavaRead(GenerationContext context)
        {
            var sb = context.Output;

            var typeName = context.Model.x;
            var methodName = "read" + Serialize(typeName);

            sb.AppendLine($@"    /**
     * Reads JObject encoded string of {typeName}.
     * @param reader The JSON reader.
     * @param state The read state.
     * @return The read {typeName} object. 
     * @throws IOException Gson throws it.
     */
    private static {typeName} {methodName}(JsonReader reader, JsonReadState state) throws IOException {{
        String value = reader.nextString();
        try (StringReader sr = new StringReader(value)) {{
            try (JsonReader reader2 = new JsonReader(sr)) {{
                return read{typeName}(reader2, state);
            }} // End Using
        }} // End Using
    }} // End Function ' {methodName}");
        }

        /// <summary>
        /// Writes the object through write{typeName} into a StringWriter and emits sw.toString() as
        /// the value while writer2 is still open.
        /// </summary>
        private void genJavaWrite(GenerationContext context)
        {
            var sb = context.Output;

            var typeName = context.Model.x;
            var methodName = "write" + Serialize(typeName);

            sb.AppendLine($@"    /**
     * Writes JObject encoded string of {typeName}.
     * @param writer The JSON writer.
     * @param value The nullable value to write. 
     * @throws IOException Gson throws it.
     */
    private static void {methodName}(JsonWriter writer, {typeName} value) throws IOException {{
        if (value == null) {{
            writer.nullValue();
            return;
        }} // End If
        try (StringWriter sw = new StringWriter()) {{
            try (JsonWriter writer2 = new JsonWriter(sw)) {{
                write{typeName}(writer2, value);
                writer.value(sw.toString());
            }} // End Using
        }} // End Using
    }} // End Sub ' {methodName}");
        }

        /// <summary>
        /// Gives EncodedJObjectAsFoo for Foo, so these method names never clash with the dictionary
        /// generator's EncodedDictionaryAs names for the same type.
        /// </summary>
        public string Serialize(string typeName)
        {
            return "EncodedJObjectAs" + typeName;
        }

        public IEnumerable<JsonToken> GetTokens()
        {
            yield return JsonToken.String;
        }

        public bool SupportsLanguage(CodeLanguage language)
        {
            return language == CodeLanguage.CSharp || language == CodeLanguage.Java;
        }
    }
}
