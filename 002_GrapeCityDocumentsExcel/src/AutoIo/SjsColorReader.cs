/*
 * Reads a color scheme from JSON with a Newtonsoft JsonReader and builds objects of the Colors
 * namespace from it, reporting problems through the ReaderContext c. ReadColorStyle is the only
 * public method; its "c_" property leads to ReadThemeColorSetList, each item of which is read by
 * ReadThemeColorSet, and those objects in turn call ReadPercentage, ReadInteger and
 * ReadGradientStopList, which ends in ReadColorTransform. Every object reader follows the same
 * order of calls: check for StartObject, record the depth, step onto the first property, run a
 * properties loop that returns at EndObject, then confirm the depth. List readers do the same with
 * StartArray and EndArray, and the scalar readers never advance the reader. No fields are shared,
 * so the reader's position is the only state that passes from one call to the next.
 */
namespace GrapeCity.Documents.Excel.AutoIo
{
    // deserializer code from JSON to CS 

    #pragma warning disable CS1591
    // ReSharper disable All
    // Generated code

    using System;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// Has no fields, so every method works only on the JsonReader and ReaderContext it is given.
    /// Each method leaves the reader on the last token it consumed: an object reader on its closing
    /// brace, a list reader on its closing bracket, and a scalar reader on the scalar itself. The
    /// caller's own Read then moves past it.
    /// </summary>
    class SjsColorReader
    {
        /// <summary>
        /// Accepts a reader that either has not started or stands on the opening brace. Any other
        /// token goes to c.UnexpectedTokenError and, if that returns, null comes back with the
        /// reader left where it was. Example: for {"n_":"a","id":3} it returns a ColorScheme with
        /// Description "a" and Index 3, and the reader rests on the closing brace.
        /// </summary>
        public static GrapeCity.Documents.Excel.AutoIo.Colors.ColorScheme ReadColorStyle(JsonReader j, ReaderContext c)
        {
            // A reader that has not started has TokenType None. One Read moves it onto the first
            // token, so a root-level object can be passed without priming the reader first. If the
            // input is empty, TokenType stays None and the StartObject check below rejects it.
            if (j.TokenType == JsonToken.None)
                j.Read();
            if (j.TokenType != JsonToken.StartObject)
            {
                c.UnexpectedTokenError("SjsCtColorStyle", ReaderContext.ExpectedToken.Object, j);
                return null;
            }

            var p = new GrapeCity.Documents.Excel.AutoIo.Colors.ColorScheme();
            // d is the depth of the opening brace, and the matching closing brace reports the same
            // depth. Example: a root object opens at depth 0, its property names and scalar values
            // sit at depth 1, and its closing brace is back at 0.
            int d = j.Depth;

            // Steps past the opening brace, so the properties loop starts on the first property
            // name, or directly on the closing brace for {}. For {} the loop returns at once and
            // the scheme comes back with nothing set.
            if (!j.Read())
                throw c.EOFError("Error reading from JsonReader. File was truncated.");

            ReadColorStyleProperties(j, p, c);

            // The properties loop also ends when Read returns false, without ever seeing
            // EndObject. Stopping at any depth other than d means the reader is not on this
            // object's own closing brace. That case throws EOFError instead of returning a partly
            // filled scheme.
            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }

        /// <summary>
        /// Dispatches on each property name in turn. Every case first reads onto the value and
        /// leaves the reader on that value's last token, so the do-while's Read lands on the next
        /// name or on the closing brace. The loop returns only at EndObject. Any token that is
        /// neither a name nor EndObject throws EOFError.
        /// </summary>
        static void ReadColorStyleProperties(JsonReader j, GrapeCity.Documents.Excel.AutoIo.Colors.ColorScheme p, ReaderContext c)
        {
            do
            {
                switch (j.TokenType)
                {
                    case JsonToken.PropertyName:
                        // The string switch matches names exactly and case-sensitively. If the
                        // same name appears twice, the later value overwrites the earlier one,
                        // because each case simply assigns.
                        string pn = (string)j.Value;
                        switch (pn)
                        {
                            case "n_":
                                // This Read moves from the name onto its value. If no token
                                // follows the name, the value is missing and EOFError is thrown.
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // n_
                                // Null clears Description. An object or array value is handed to
                                // c.UnexpectedTokenError and Description is not assigned. Any
                                // other scalar is turned into text by Convert.ToString and then
                                // interned, so a number 5 is stored as "5" and true as "True".
                                if (j.TokenType == JsonToken.Null)
                                    p.Description = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Description = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "meth":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // meth
                                // Name follows the same three-way rule as Description: null clears
                                // it, a container is reported, and any scalar becomes interned
                                // text.
                                if (j.TokenType == JsonToken.Null)
                                    p.Name = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Name = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "id":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // id
                                // Index is a nullable int, so a JSON null sets it to no value
                                // rather than to 0. Scalars go through Convert.ToInt32, which
                                // parses numeric strings, turns true into 1 and rounds a float tie
                                // to the even neighbour (2.5 gives 2, 3.5 gives 4). It throws
                                // OverflowException for integers outside the int range and
                                // FormatException for text that is not a number.
                                if (j.TokenType == JsonToken.Null)
                                    p.Index = default(int?);
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Index = Convert.ToInt32(j.Value);
                                break;

                            case "c_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // c_
                                // A null value stores null, not an empty list. Any other token
                                // goes to ReadThemeColorSetList, which reads the array and leaves
                                // the reader on its closing bracket, or reports a non-array token
                                // and returns null.
                                p.Entries = j.TokenType == JsonToken.Null ? null : ReadThemeColorSetList(j,  c);
                                break;

                            default:
                                // unknown property - skip;
                                c.UnknownPropertyWarning("", pn, j);
                                break;
                        }
                        break;

                    case JsonToken.EndObject:
                        return;

                    default:
                        // Reached for a token that cannot begin a property. It throws at once, so
                        // a scheme whose properties are out of shape is never returned half-read.
                        throw c.EOFError("Unexpected token while loading JObject. The reader is at unexpected position.");
                }
            } while (j.Read());
        }

        /// <summary>
        /// Reads one ColorGradient with the same steps as ReadColorStyle. A non-object token is
        /// reported and null is returned. On success the reader rests on the gradient's closing
        /// brace.
        /// </summary>
        static GrapeCity.Documents.Excel.AutoIo.Colors.ColorGradient ReadColorGradient(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None)
                j.Read();
            if (j.TokenType != JsonToken.StartObject)
            {
                c.UnexpectedTokenError("SjsCtScRgbColor", ReaderContext.ExpectedToken.Object, j);
                return null;
            }

            var p = new GrapeCity.Documents.Excel.AutoIo.Colors.ColorGradient();
            // Records the depth of the opening brace. The check after the properties loop compares
            // against it to make sure the loop stopped on this object's own closing brace.
            int d = j.Depth;

            if (!j.Read())
                throw c.EOFError("Error reading from JsonReader. File was truncated.");

            ReadColorGradientProperties(j, p, c);

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }

        /// <summary>
        /// Fills Kind from "n_", and fills StartColor, MidColor and EndColor from "r", "g" and "b".
        /// Stops comes from the "c_" array. Each value is read in place, and the do-while's Read
        /// steps past it.
        /// </summary>
        static void ReadColorGradientProperties(JsonReader j, GrapeCity.Documents.Excel.AutoIo.Colors.ColorGradient p, ReaderContext c)
        {
            do
            {
                switch (j.TokenType)
                {
                    case JsonToken.PropertyName:
                        string pn = (string)j.Value;
                        switch (pn)
                        {
                            case "n_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // n_
                                if (j.TokenType == JsonToken.Null)
                                    p.Kind = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Kind = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "r":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // r
                                // Null stores null. Any scalar is handed to ReadPercentage, which
                                // puts a number into member c and a string into member d. Example:
                                // "r":0.25 gives a StartColor whose c is 0.25.
                                p.StartColor = j.TokenType == JsonToken.Null ? null : ReadPercentage(j,  c);
                                break;

                            case "g":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // g
                                p.MidColor = j.TokenType == JsonToken.Null ? null : ReadPercentage(j,  c);
                                break;

                            case "b":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // b
                                p.EndColor = j.TokenType == JsonToken.Null ? null : ReadPercentage(j,  c);
                                break;

                            case "c_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // c_
                                // "c_" here is an array of GradientStop2 objects. Each item ends
                                // up in the list in array order, and null items appear as null
                                // entries.
                                p.Stops = j.TokenType == JsonToken.Null ? null : ReadGradientStopList(j,  c);
                                break;

                            default:
                                // unknown property - skip;
                                c.UnknownPropertyWarning("", pn, j);
                                break;
                        }
                        break;

                    case JsonToken.EndObject:
                        return;

                    default:
                        throw c.EOFError("Unexpected token while loading JObject. The reader is at unexpected position.");
                }
            } while (j.Read());
        }

        /// <summary>
        /// Reads one NamedColor object. It uses the same entry checks and depth check as the other
        /// object readers, and returns null after a report when the token is not an opening brace.
        /// </summary>
        static GrapeCity.Documents.Excel.AutoIo.Colors.NamedColor ReadNamedColor(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None)
                j.Read();
            if (j.TokenType != JsonToken.StartObject)
            {
                c.UnexpectedTokenError("SjsNamedPercentage", ReaderContext.ExpectedToken.Object, j);
                return null;
            }

            var p = new GrapeCity.Documents.Excel.AutoIo.Colors.NamedColor();
            int d = j.Depth;

            if (!j.Read())
                throw c.EOFError("Error reading from JsonReader. File was truncated.");

            ReadNamedColorProperties(j, p, c);

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }

        /// <summary>
        /// Recognizes "n_" for Name and "val" for Color. Unknown names go to
        /// UnknownPropertyWarning, and a token other than a name or the closing brace throws
        /// EOFError.
        /// </summary>
        static void ReadNamedColorProperties(JsonReader j, GrapeCity.Documents.Excel.AutoIo.Colors.NamedColor p, ReaderContext c)
        {
            do
            {
                switch (j.TokenType)
                {
                    case JsonToken.PropertyName:
                        string pn = (string)j.Value;
                        switch (pn)
                        {
                            case "n_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // n_
                                if (j.TokenType == JsonToken.Null)
                                    p.Name = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Name = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "val":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // val
                                // Color accepts a number or a string through ReadPercentage. A
                                // boolean reaches ReadPercentage's default branch and is reported
                                // there.
                                p.Color = j.TokenType == JsonToken.Null ? null : ReadPercentage(j,  c);
                                break;

                            default:
                                // unknown property - skip;
                                c.UnknownPropertyWarning("", pn, j);
                                break;
                        }
                        break;

                    case JsonToken.EndObject:
                        return;

                    default:
                        throw c.EOFError("Unexpected token while loading JObject. The reader is at unexpected position.");
                }
            } while (j.Read());
        }

        /// <summary>
        /// Reads one SchemeColor object. It returns null after a report when the current token is
        /// not an opening brace, and otherwise leaves the reader on the object's closing brace.
        /// </summary>
        static GrapeCity.Documents.Excel.AutoIo.Colors.SchemeColor ReadSchemeColor(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None)
                j.Read();
            if (j.TokenType != JsonToken.StartObject)
            {
                c.UnexpectedTokenError("SjsNamedInteger", ReaderContext.ExpectedToken.Object, j);
                return null;
            }

            var p = new GrapeCity.Documents.Excel.AutoIo.Colors.SchemeColor();
            int d = j.Depth;

            if (!j.Read())
                throw c.EOFError("Error reading from JsonReader. File was truncated.");

            ReadSchemeColorProperties(j, p, c);

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }

        /// <summary>
        /// Recognizes "n_" for Scheme and "val" for Value. Unlike NamedColor, the value is read as
        /// an integer.
        /// </summary>
        static void ReadSchemeColorProperties(JsonReader j, GrapeCity.Documents.Excel.AutoIo.Colors.SchemeColor p, ReaderContext c)
        {
            do
            {
                switch (j.TokenType)
                {
                    case JsonToken.PropertyName:
                        string pn = (string)j.Value;
                        switch (pn)
                        {
                            case "n_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // n_
                                if (j.TokenType == JsonToken.Null)
                                    p.Scheme = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Scheme = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "val":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // val
                                // ReadInteger accepts only Integer and String tokens. "val":7
                                // gives IntegerValue 7, while "val":7.5 is a Float token and is
                                // reported as unexpected, leaving a ColorValue2 with nothing set.
                                p.Value = j.TokenType == JsonToken.Null ? null : ReadInteger(j,  c);
                                break;

                            default:
                                // unknown property - skip;
                                c.UnknownPropertyWarning("", pn, j);
                                break;
                        }
                        break;

                    case JsonToken.EndObject:
                        return;

                    default:
                        throw c.EOFError("Unexpected token while loading JObject. The reader is at unexpected position.");
                }
            } while (j.Read());
        }

        /// <summary>
        /// Reads one GradientStop2. It is called both directly for array items by
        /// ReadGradientStopItems and through every "c_" property that holds a GradientStop2 list.
        /// </summary>
        static GrapeCity.Documents.Excel.AutoIo.Colors.GradientStop2 ReadGradientStop(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None)
                j.Read();
            if (j.TokenType != JsonToken.StartObject)
            {
                c.UnexpectedTokenError("SjsEgColorTransform", ReaderContext.ExpectedToken.Object, j);
                return null;
            }

            var p = new GrapeCity.Documents.Excel.AutoIo.Colors.GradientStop2();
            int d = j.Depth;

            if (!j.Read())
                throw c.EOFError("Error reading from JsonReader. File was truncated.");

            ReadGradientStopProperties(j, p, c);

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }

        /// <summary>
        /// Recognizes "n_" for Name and "val" for Transform. Any other name produces an
        /// UnknownPropertyWarning.
        /// </summary>
        static void ReadGradientStopProperties(JsonReader j, GrapeCity.Documents.Excel.AutoIo.Colors.GradientStop2 p, ReaderContext c)
        {
            do
            {
                switch (j.TokenType)
                {
                    case JsonToken.PropertyName:
                        string pn = (string)j.Value;
                        switch (pn)
                        {
                            case "n_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // n_
                                if (j.TokenType == JsonToken.Null)
                                    p.Name = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Name = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "val":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // val
                                // ReadColorTransform chooses the field by token type, so the JSON
                                // number's form decides whether Amount or Offset is filled.
                                p.Transform = j.TokenType == JsonToken.Null ? null : ReadColorTransform(j,  c);
                                break;

                            default:
                                // unknown property - skip;
                                c.UnknownPropertyWarning("", pn, j);
                                break;
                        }
                        break;

                    case JsonToken.EndObject:
                        return;

                    default:
                        throw c.EOFError("Unexpected token while loading JObject. The reader is at unexpected position.");
                }
            } while (j.Read());
        }

        /// <summary>
        /// Reads one ColorDefinition with the shared steps: optional priming Read, StartObject
        /// check, depth capture, properties loop and depth check.
        /// </summary>
        static GrapeCity.Documents.Excel.AutoIo.Colors.ColorDefinition ReadColorDefinition(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None)
                j.Read();
            if (j.TokenType != JsonToken.StartObject)
            {
                c.UnexpectedTokenError("SjsCtSrgbColor", ReaderContext.ExpectedToken.Object, j);
                return null;
            }

            var p = new GrapeCity.Documents.Excel.AutoIo.Colors.ColorDefinition();
            int d = j.Depth;

            if (!j.Read())
                throw c.EOFError("Error reading from JsonReader. File was truncated.");

            ReadColorDefinitionProperties(j, p, c);

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }

        /// <summary>
        /// Takes Name from "n_", Code from "val" and Components from "c_". Code is kept as text
        /// even when the JSON value is a number, because Convert.ToString is applied.
        /// </summary>
        static void ReadColorDefinitionProperties(JsonReader j, GrapeCity.Documents.Excel.AutoIo.Colors.ColorDefinition p, ReaderContext c)
        {
            do
            {
                switch (j.TokenType)
                {
                    case JsonToken.PropertyName:
                        string pn = (string)j.Value;
                        switch (pn)
                        {
                            case "n_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // n_
                                if (j.TokenType == JsonToken.Null)
                                    p.Name = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Name = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "val":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // val
                                // A numeric value such as 255 is stored as the string "255". An
                                // object or array value is reported and Code is left unassigned.
                                if (j.TokenType == JsonToken.Null)
                                    p.Code = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Code = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "c_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // c_
                                // Components shares the GradientStop2 list reader used by the
                                // other "c_" properties.
                                p.Components = j.TokenType == JsonToken.Null ? null : ReadGradientStopList(j,  c);
                                break;

                            default:
                                // unknown property - skip;
                                c.UnknownPropertyWarning("", pn, j);
                                break;
                        }
                        break;

                    case JsonToken.EndObject:
                        return;

                    default:
                        throw c.EOFError("Unexpected token while loading JObject. The reader is at unexpected position.");
                }
            } while (j.Read());
        }

        /// <summary>
        /// Reads one ColorFill. It returns null after a report for a non-object token, and
        /// otherwise leaves the reader on the closing brace.
        /// </summary>
        static GrapeCity.Documents.Excel.AutoIo.Colors.ColorFill ReadColorFill(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None)
                j.Read();
            if (j.TokenType != JsonToken.StartObject)
            {
                c.UnexpectedTokenError("SjsCtHslColor", ReaderContext.ExpectedToken.Object, j);
                return null;
            }

            var p = new GrapeCity.Documents.Excel.AutoIo.Colors.ColorFill();
            int d = j.Depth;

            if (!j.Read())
                throw c.EOFError("Error reading from JsonReader. File was truncated.");

            ReadColorFillProperties(j, p, c);

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }

        /// <summary>
        /// Maps "n_" to Kind, "hue" to Primary, "sat" to Secondary, "lum" to Tertiary and "c_" to
        /// Stops.
        /// </summary>
        static void ReadColorFillProperties(JsonReader j, GrapeCity.Documents.Excel.AutoIo.Colors.ColorFill p, ReaderContext c)
        {
            do
            {
                switch (j.TokenType)
                {
                    case JsonToken.PropertyName:
                        string pn = (string)j.Value;
                        switch (pn)
                        {
                            case "n_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // n_
                                if (j.TokenType == JsonToken.Null)
                                    p.Kind = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Kind = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "hue":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // hue
                                // "hue" goes through ReadInteger, so it accepts 120 but reports
                                // 120.5. "sat" and "lum" below go through ReadPercentage, which
                                // accepts both integer and float numbers.
                                p.Primary = j.TokenType == JsonToken.Null ? null : ReadInteger(j,  c);
                                break;

                            case "sat":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // sat
                                p.Secondary = j.TokenType == JsonToken.Null ? null : ReadPercentage(j,  c);
                                break;

                            case "lum":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // lum
                                p.Tertiary = j.TokenType == JsonToken.Null ? null : ReadPercentage(j,  c);
                                break;

                            case "c_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // c_
                                p.Stops = j.TokenType == JsonToken.Null ? null : ReadGradientStopList(j,  c);
                                break;

                            default:
                                // unknown property - skip;
                                c.UnknownPropertyWarning("", pn, j);
                                break;
                        }
                        break;

                    case JsonToken.EndObject:
                        return;

                    default:
                        throw c.EOFError("Unexpected token while loading JObject. The reader is at unexpected position.");
                }
            } while (j.Read());
        }

        /// <summary>
        /// Reads one ColorMix using the same steps as the other object readers, including the final
        /// depth check.
        /// </summary>
        static GrapeCity.Documents.Excel.AutoIo.Colors.ColorMix ReadColorMix(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None)
                j.Read();
            if (j.TokenType != JsonToken.StartObject)
            {
                c.UnexpectedTokenError("SjsCtSystemColor", ReaderContext.ExpectedToken.Object, j);
                return null;
            }

            var p = new GrapeCity.Documents.Excel.AutoIo.Colors.ColorMix();
            int d = j.Depth;

            if (!j.Read())
                throw c.EOFError("Error reading from JsonReader. File was truncated.");

            ReadColorMixProperties(j, p, c);

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }

        /// <summary>
        /// All three scalar properties are stored as interned text: "n_" in Red, "val" in Green and
        /// "lastClr" in Blue. The "c_" array fills Swatches.
        /// </summary>
        static void ReadColorMixProperties(JsonReader j, GrapeCity.Documents.Excel.AutoIo.Colors.ColorMix p, ReaderContext c)
        {
            do
            {
                switch (j.TokenType)
                {
                    case JsonToken.PropertyName:
                        string pn = (string)j.Value;
                        switch (pn)
                        {
                            case "n_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // n_
                                // A JSON number here is not kept as a number. Convert.ToString
                                // turns it into text before interning, so 12 becomes "12".
                                if (j.TokenType == JsonToken.Null)
                                    p.Red = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Red = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "val":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // val
                                if (j.TokenType == JsonToken.Null)
                                    p.Green = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Green = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "lastClr":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // lastClr
                                if (j.TokenType == JsonToken.Null)
                                    p.Blue = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Blue = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "c_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // c_
                                // Null stores null. Otherwise the GradientStop2 list reader
                                // consumes the whole array, up to and including its closing
                                // bracket.
                                p.Swatches = j.TokenType == JsonToken.Null ? null : ReadGradientStopList(j,  c);
                                break;

                            default:
                                // unknown property - skip;
                                c.UnknownPropertyWarning("", pn, j);
                                break;
                        }
                        break;

                    case JsonToken.EndObject:
                        return;

                    default:
                        throw c.EOFError("Unexpected token while loading JObject. The reader is at unexpected position.");
                }
            } while (j.Read());
        }

        /// <summary>
        /// Reads one ColorBlend. A non-object token is reported and null is returned, with the
        /// reader not advanced.
        /// </summary>
        static GrapeCity.Documents.Excel.AutoIo.Colors.ColorBlend ReadColorBlend(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None)
                j.Read();
            if (j.TokenType != JsonToken.StartObject)
            {
                c.UnexpectedTokenError("SjsCtSchemeColor", ReaderContext.ExpectedToken.Object, j);
                return null;
            }

            var p = new GrapeCity.Documents.Excel.AutoIo.Colors.ColorBlend();
            int d = j.Depth;

            if (!j.Read())
                throw c.EOFError("Error reading from JsonReader. File was truncated.");

            ReadColorBlendProperties(j, p, c);

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }

        /// <summary>
        /// Takes Source from "n_", Target from "val" and Steps from "c_". Each scalar follows the
        /// null, container or text rule used throughout this file.
        /// </summary>
        static void ReadColorBlendProperties(JsonReader j, GrapeCity.Documents.Excel.AutoIo.Colors.ColorBlend p, ReaderContext c)
        {
            do
            {
                switch (j.TokenType)
                {
                    case JsonToken.PropertyName:
                        string pn = (string)j.Value;
                        switch (pn)
                        {
                            case "n_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // n_
                                if (j.TokenType == JsonToken.Null)
                                    p.Source = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Source = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "val":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // val
                                if (j.TokenType == JsonToken.Null)
                                    p.Target = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Target = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "c_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // c_
                                p.Steps = j.TokenType == JsonToken.Null ? null : ReadGradientStopList(j,  c);
                                break;

                            default:
                                // unknown property - skip;
                                c.UnknownPropertyWarning("", pn, j);
                                break;
                        }
                        break;

                    case JsonToken.EndObject:
                        return;

                    default:
                        throw c.EOFError("Unexpected token while loading JObject. The reader is at unexpected position.");
                }
            } while (j.Read());
        }

        /// <summary>
        /// Reads one ColorShade with the shared object-reading steps.
        /// </summary>
        static GrapeCity.Documents.Excel.AutoIo.Colors.ColorShade ReadColorShade(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None)
                j.Read();
            if (j.TokenType != JsonToken.StartObject)
            {
                c.UnexpectedTokenError("SjsCtPresetColor", ReaderContext.ExpectedToken.Object, j);
                return null;
            }

            var p = new GrapeCity.Documents.Excel.AutoIo.Colors.ColorShade();
            int d = j.Depth;

            if (!j.Read())
                throw c.EOFError("Error reading from JsonReader. File was truncated.");

            ReadColorShadeProperties(j, p, c);

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }

        /// <summary>
        /// Takes Base from "n_", Overlay from "val" and Tones from "c_". Any other name is passed
        /// to UnknownPropertyWarning.
        /// </summary>
        static void ReadColorShadeProperties(JsonReader j, GrapeCity.Documents.Excel.AutoIo.Colors.ColorShade p, ReaderContext c)
        {
            do
            {
                switch (j.TokenType)
                {
                    case JsonToken.PropertyName:
                        string pn = (string)j.Value;
                        switch (pn)
                        {
                            case "n_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // n_
                                if (j.TokenType == JsonToken.Null)
                                    p.Base = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Base = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "val":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // val
                                if (j.TokenType == JsonToken.Null)
                                    p.Overlay = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Overlay = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "c_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // c_
                                p.Tones = j.TokenType == JsonToken.Null ? null : ReadGradientStopList(j,  c);
                                break;

                            default:
                                // unknown property - skip;
                                c.UnknownPropertyWarning("", pn, j);
                                break;
                        }
                        break;

                    case JsonToken.EndObject:
                        return;

                    default:
                        throw c.EOFError("Unexpected token while loading JObject. The reader is at unexpected position.");
                }
            } while (j.Read());
        }

        /// <summary>
        /// Reads one ThemeColorSet. ReadThemeColorSetItems calls it for every object item in a
        /// scheme's "c_" array, and the reader is already on that item's opening brace, so the
        /// priming Read does not run.
        /// </summary>
        static GrapeCity.Documents.Excel.AutoIo.Colors.ThemeColorSet ReadThemeColorSet(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None)
                j.Read();
            if (j.TokenType != JsonToken.StartObject)
            {
                c.UnexpectedTokenError("SjsEgColors", ReaderContext.ExpectedToken.Object, j);
                return null;
            }

            var p = new GrapeCity.Documents.Excel.AutoIo.Colors.ThemeColorSet();
            // This is the depth of the item's opening brace. For an item directly inside a root
            // scheme's "c_" array, the value is 2.
            int d = j.Depth;

            if (!j.Read())
                throw c.EOFError("Error reading from JsonReader. File was truncated.");

            ReadThemeColorSetProperties(j, p, c);

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }

        /// <summary>
        /// Recognizes ten property names. "r", "g", "b", "sat" and "lum" are read through
        /// ReadPercentage, "hue" through ReadInteger, "lastClr", "n_" and "val" as interned text,
        /// and "c_" as a GradientStop2 list.
        /// </summary>
        static void ReadThemeColorSetProperties(JsonReader j, GrapeCity.Documents.Excel.AutoIo.Colors.ThemeColorSet p, ReaderContext c)
        {
            do
            {
                switch (j.TokenType)
                {
                    case JsonToken.PropertyName:
                        string pn = (string)j.Value;
                        switch (pn)
                        {
                            case "r":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // r
                                p.PrimaryColor = j.TokenType == JsonToken.Null ? null : ReadPercentage(j,  c);
                                break;

                            case "g":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // g
                                p.SecondaryColor = j.TokenType == JsonToken.Null ? null : ReadPercentage(j,  c);
                                break;

                            case "b":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // b
                                p.TertiaryColor = j.TokenType == JsonToken.Null ? null : ReadPercentage(j,  c);
                                break;

                            case "hue":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // hue
                                // AltColor uses ReadInteger, so a float here is reported rather
                                // than stored, whereas the neighbouring "sat" and "lum" accept
                                // floats.
                                p.AltColor = j.TokenType == JsonToken.Null ? null : ReadInteger(j,  c);
                                break;

                            case "sat":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // sat
                                p.AltSecondaryColor = j.TokenType == JsonToken.Null ? null : ReadPercentage(j,  c);
                                break;

                            case "lum":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // lum
                                p.AltTertiaryColor = j.TokenType == JsonToken.Null ? null : ReadPercentage(j,  c);
                                break;

                            case "lastClr":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // lastClr
                                // Null clears Pattern. A container is reported, and any scalar
                                // becomes interned text.
                                if (j.TokenType == JsonToken.Null)
                                    p.Pattern = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Pattern = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "n_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // n_
                                if (j.TokenType == JsonToken.Null)
                                    p.Theme = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Theme = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "val":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // val
                                if (j.TokenType == JsonToken.Null)
                                    p.Variant = null;
                                else if (j.TokenType == JsonToken.StartObject || j.TokenType == JsonToken.StartArray)
                                    c.UnexpectedTokenError("", pn, j);
                                else
                                    p.Variant = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                                break;

                            case "c_":
                                if (!j.Read()) throw c.EOFError("Error reading from JsonReader. File was truncated."); // c_
                                // Gradients holds the GradientStop2 list. A null item inside that
                                // array becomes a null entry rather than being dropped.
                                p.Gradients = j.TokenType == JsonToken.Null ? null : ReadGradientStopList(j,  c);
                                break;

                            default:
                                // unknown property - skip;
                                c.UnknownPropertyWarning("", pn, j);
                                break;
                        }
                        break;

                    case JsonToken.EndObject:
                        return;

                    default:
                        throw c.EOFError("Unexpected token while loading JObject. The reader is at unexpected position.");
                }
            } while (j.Read());
        }

        /// <summary>
        /// Reads an array of ThemeColorSet objects into a List and returns it as IReadOnlyList.
        /// Unlike the object readers, it throws EOFError immediately when an unstarted reader has
        /// no tokens, instead of falling through to the type check. A non-array token is reported
        /// and null is returned.
        /// </summary>
        static IReadOnlyList<GrapeCity.Documents.Excel.AutoIo.Colors.ThemeColorSet> ReadThemeColorSetList(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None && !j.Read())
                throw c.EOFError("Error reading JArray from JsonReader. File was truncated.");

            if (j.TokenType != JsonToken.StartArray)
            {
                c.UnexpectedTokenError("IReadOnlyListOfSjsEgColors", ReaderContext.ExpectedToken.Sequence, j);
                return null;
            }

            List<GrapeCity.Documents.Excel.AutoIo.Colors.ThemeColorSet> value = new List<GrapeCity.Documents.Excel.AutoIo.Colors.ThemeColorSet>();
            // d is the depth of the opening bracket, and the closing bracket reports the same
            // depth. Example: in a root scheme, the "c_" array opens at depth 1, its items sit at
            // depth 2, and the closing bracket is back at depth 1.
            int d = j.Depth;

            // Steps onto the first item, or onto the closing bracket for an empty array. In that
            // case the items loop returns at once and an empty list comes back.
            if (!j.Read())
                throw c.EOFError("Error reading from JsonReader. File was truncated.");

            ReadThemeColorSetItems(j, value, c);

            // If the items loop ended because input ran out rather than at the matching closing
            // bracket, the depth differs from d and EOFError is thrown.
            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return value;
        }

        /// <summary>
        /// Appends one entry for each item until the closing bracket. Each object item is read in
        /// place and leaves the reader on its closing brace, so the do-while's Read moves to the
        /// next item. Example: [{...}, null, 5] gives three entries: a ThemeColorSet, null, and
        /// null again after the 5 is reported.
        /// </summary>
        static void ReadThemeColorSetItems(JsonReader j, List<GrapeCity.Documents.Excel.AutoIo.Colors.ThemeColorSet> value, ReaderContext c)
        {
            do
            {
                GrapeCity.Documents.Excel.AutoIo.Colors.ThemeColorSet v;
                switch (j.TokenType)
                {
                    case JsonToken.StartObject:
                        v = ReadThemeColorSet(j,         c);
                        break;

                    case JsonToken.Null:
                        v = null;
                        break;

                    // Returning here skips the Add below, so the closing bracket never adds an
                    // entry.
                    case JsonToken.EndArray:
                        return;

                    default:
                        // A scalar item such as a number or string is reported as an unexpected
                        // array item. If the report returns, null is stored in its place, which
                        // keeps each entry aligned with its array position.
                        c.UnexpectedTokenError("IReadOnlyListOfSjsEgColors", ReaderContext.ExpectedToken.ArrayItem, j);
                        v = null;
                        break;
                }
                // Every branch that reaches this point has assigned v, possibly null, so the list
                // can contain null entries.
                value.Add(v);
            } while (j.Read());
        }

        /// <summary>
        /// Reads an array of GradientStop2 objects in the same way as ReadThemeColorSetList. Every
        /// "c_" property that holds gradient stops uses it, as does ThemeColorSet's "c_".
        /// </summary>
        static IReadOnlyList<GrapeCity.Documents.Excel.AutoIo.Colors.GradientStop2> ReadGradientStopList(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None && !j.Read())
                throw c.EOFError("Error reading JArray from JsonReader. File was truncated.");

            if (j.TokenType != JsonToken.StartArray)
            {
                c.UnexpectedTokenError("IReadOnlyListOfSjsEgColorTransform", ReaderContext.ExpectedToken.Sequence, j);
                return null;
            }

            List<GrapeCity.Documents.Excel.AutoIo.Colors.GradientStop2> value = new List<GrapeCity.Documents.Excel.AutoIo.Colors.GradientStop2>();
            // Records the depth of the opening bracket. The check after the items loop uses it to
            // confirm that the loop stopped on this array's own closing bracket.
            int d = j.Depth;

            if (!j.Read())
                throw c.EOFError("Error reading from JsonReader. File was truncated.");

            ReadGradientStopItems(j, value, c);

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return value;
        }

        /// <summary>
        /// Each object item is read by ReadGradientStop. Null items and reported non-object items
        /// are stored as null, and the loop ends at the closing bracket without adding an entry for
        /// it.
        /// </summary>
        static void ReadGradientStopItems(JsonReader j, List<GrapeCity.Documents.Excel.AutoIo.Colors.GradientStop2> value, ReaderContext c)
        {
            do
            {
                GrapeCity.Documents.Excel.AutoIo.Colors.GradientStop2 v;
                switch (j.TokenType)
                {
                    case JsonToken.StartObject:
                        v = ReadGradientStop(j,         c);
                        break;

                    case JsonToken.Null:
                        v = null;
                        break;

                    case JsonToken.EndArray:
                        return;

                    default:
                        c.UnexpectedTokenError("IReadOnlyListOfSjsEgColorTransform", ReaderContext.ExpectedToken.ArrayItem, j);
                        v = null;
                        break;
                }
                value.Add(v);
            } while (j.Read());
        }

        static ElementModelAlt ReadPercentage(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None)
                j.Read();

            var d = j.Depth;
            ElementModelAlt p = new ElementModelAlt();

            // Nothing below calls Read, so the method ends on the scalar it inspected and the
            // depth equals d. The caller's loop Read then steps past the value.
            switch (j.TokenType)
            {
                case JsonToken.Integer:
                case JsonToken.Float:
                    p.c = Convert.ToDouble(j.Value);
                    break;

                case JsonToken.String:
                    p.d = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                    break;

                case JsonToken.Null:
                    break;

                default:
                    c.UnexpectedTokenError("SjsStPercentage", ReaderContext.ExpectedToken.Primitive, j);
                    break;
            }

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }

        /// <summary>
        /// Reads one scalar into a new ColorValue2 and returns it even when the token was rejected.
        /// Only Integer and String tokens fill a field. A Float such as 7.5 is reported, and the
        /// object comes back with neither IntegerValue nor TextValue set.
        /// </summary>
        static ColorValue2 ReadInteger(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None)
                j.Read();

            var d = j.Depth;
            ColorValue2 p = new ColorValue2();

            switch (j.TokenType)
            {
                case JsonToken.Integer:
                    // Convert.ToInt64 widens the integer the reader supplies, so 42 becomes
                    // IntegerValue 42.
                    p.IntegerValue = Convert.ToInt64(j.Value);
                    break;

                case JsonToken.String:
                    p.TextValue = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                    break;

                case JsonToken.Null:
                    break;

                default:
                    c.UnexpectedTokenError("SjsInteger", ReaderContext.ExpectedToken.Primitive, j);
                    break;
            }

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }

        /// <summary>
        /// Reads one scalar into a new ColorTransform, filling exactly one field chosen by token
        /// type: a Float fills Amount, a String fills Method and an Integer fills Offset. Example:
        /// 0.5 sets Amount, "x" sets Method and 5 sets Offset, but 5.0 is a Float token, so it sets
        /// Amount and not Offset. Null and rejected tokens return the object with no field set.
        /// </summary>
        static GrapeCity.Documents.Excel.AutoIo.Colors.ColorTransform ReadColorTransform(JsonReader j, ReaderContext c)
        {
            if (j.TokenType == JsonToken.None)
                j.Read();

            var d = j.Depth;
            GrapeCity.Documents.Excel.AutoIo.Colors.ColorTransform p = new GrapeCity.Documents.Excel.AutoIo.Colors.ColorTransform();

            switch (j.TokenType)
            {
                case JsonToken.Float:
                    p.Amount = Convert.ToDouble(j.Value);
                    break;

                case JsonToken.String:
                    p.Method = StringInterner<string, string, ConverterContext>.Default.Intern(Convert.ToString(j.Value));
                    break;

                case JsonToken.Integer:
                    p.Offset = Convert.ToInt64(j.Value);
                    break;

                case JsonToken.Null:
                    break;

                default:
                    // A boolean or the start of an object or array lands here. After the report
                    // the method still returns the empty ColorTransform and does not move the
                    // reader.
                    c.UnexpectedTokenError("SjsPercentageOrInteger", ReaderContext.ExpectedToken.Primitive, j);
                    break;
            }

            if (j.Depth != d)
                throw c.EOFError("Error reading from JsonReader. The reader is at unexpected position.");

            return p;
        }
    }
}
