/*
 * Converts ProtectionSettings to and from a flat JSON object. WriteProtectionAttributes emits each
 * setting under a fixed property key, and ReadProtectionAttributes maps the same keys back to the
 * same settings, so an object read back gives equal values for every setting that was written.
 * Most boolean settings are written only when true; AllowEditRanges, AllowScenarios and
 * AllowFormatRows are written only when false, and the key allowEditObjects is always written.
 * SerializeProtection and ParseProtection wrap the two core methods for plain strings. The core
 * methods work on a JsonWriter2 or JsonTokenReader passed in, and the reader loop stops at the end
 * of the current object.
 */
using System;
using System.Globalization;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    internal class SheetProtectionSerializer
    {
        /// <summary>
        /// Keys shared by the writer and the reader; each constant pairs with one setting on both
        /// sides, e.g. allowResizeRows with ProtectRecalc and formatCells with AllowInsertColumns.
        /// </summary>
        private const string AllowResizeRowsKey = "allowResizeRows";
        private const string AllowResizeColumnsKey = "allowResizeColumns";
        private const string FormatCellsKey = "formatCells";
        private const string FormatRowsKey = "formatRows";
        private const string FormatColumnsKey = "formatColumns";
        private const string AllowEditObjectsKey = "allowEditObjects";
        private const string AllowOutlineRowsKey = "allowOutlineRows";
        private const string AllowOutlineColumnsKey = "allowOutlineColumns";

        public static string SerializeProtection(ProtectionSettings settings)
        {
            JsonStringBuilder builder = new JsonStringBuilder();
            WriteProtectionAttributes(settings, builder);
            return builder.ToString();
        }

        internal static void WriteProtectionAttributes(ProtectionSettings settings, JsonWriter2 writer)
        {
            writer.WriteStartObject();
            // With ProtectWindows set, a non-empty PasswordVerifier is written alone as password;
            // otherwise the algorithm name, hash, salt and spin count are written. Without
            // ProtectWindows no password data is written at all.
            if (settings.ProtectWindows)
            {
                if (!string.IsNullOrEmpty(settings.PasswordVerifier))
                {
                    writer.WriteProperty("password", settings.PasswordVerifier);
                }
                else
                {
                    writer.WriteProperty("algorithmName", settings.HashAlgorithm);
                    writer.WriteProperty("hashValue", settings.PasswordHash);
                    writer.WriteProperty("saltValue", settings.PasswordSalt);
                    writer.WriteProperty("spinCount", settings.SpinCount);
                }
            }

            // AllowEditRanges and AllowScenarios appear only when false, under
            // allowSelectLockedCells and allowSelectUnlockedCells. When they are true the keys are
            // omitted, and the reader leaves those settings as they were.
            if (!settings.AllowEditRanges)
            {
                writer.WriteProperty("allowSelectLockedCells", settings.AllowEditRanges);
            }

            if (!settings.AllowScenarios)
            {
                writer.WriteProperty("allowSelectUnlockedCells", settings.AllowScenarios);
            }

            // allowEditObjects carries AllowFormatColumns and is written unconditionally; the
            // reader presets AllowFormatColumns to true, so an object without this key reads as
            // true.
            writer.WriteProperty(AllowEditObjectsKey, settings.AllowFormatColumns);
            // From here each true flag adds its key with value true and a false flag adds nothing,
            // e.g. AllowSelectLocked true writes "allowSort": true and AllowPivot true writes
            // "allowDeleteRows": true.
            if (settings.AllowSelectLocked)
            {
                writer.WriteProperty("allowSort", true);
            }

            if (settings.AllowSelectUnlocked)
            {
                writer.WriteProperty("allowFilter", true);
            }

            if (settings.AllowDeleteColumns)
            {
                writer.WriteProperty("allowInsertColumns", true);
            }

            if (settings.AllowFilter)
            {
                writer.WriteProperty("allowDeleteColumns", true);
            }

            if (settings.AllowDeleteRows)
            {
                writer.WriteProperty("allowInsertRows", true);
            }

            if (settings.AllowPivot)
            {
                writer.WriteProperty("allowDeleteRows", true);
            }

            if (settings.AllowAutoFilter)
            {
                writer.WriteProperty("allowDragInsertColumns", true);
            }

            if (settings.AllowPivotTables)
            {
                writer.WriteProperty("allowDragInsertRows", true);
            }

            if (settings.ProtectRecalc)
            {
                writer.WriteProperty(AllowResizeRowsKey, true);
            }

            if (settings.ProtectSheet)
            {
                writer.WriteProperty(AllowResizeColumnsKey, true);
            }

            if (settings.AllowInsertColumns)
            {
                writer.WriteProperty(FormatCellsKey, true);
            }

            if (settings.AllowInsertRows)
            {
                writer.WriteProperty(FormatColumnsKey, true);
            }

            if (settings.AllowInsertHyperlinks)
            {
                writer.WriteProperty(FormatRowsKey, true);
            }

            if (settings.AllowSort)
            {
                writer.WriteProperty("insertHyperlinks", true);
            }

            if (settings.AllowObjects)
            {
                writer.WriteProperty("allowUsePivotTable", true);
            }

            // scenarios carries AllowFormatRows and is the one key written as false; with
            // AllowFormatRows true it is omitted, and the reader's preset of true applies.
            if (!settings.AllowFormatRows)
            {
                writer.WriteProperty("scenarios", false);
            }

            if (settings.ProtectStructure)
            {
                writer.WriteProperty(AllowOutlineColumnsKey, true);
            }

            if (settings.AllowInsertCells)
            {
                writer.WriteProperty(AllowOutlineRowsKey, true);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads a standalone JSON string into an existing settings object; settings whose keys are
        /// absent keep their values, except the two the reader presets.
        /// </summary>
        public static void ParseProtection(ProtectionSettings settings, string json)
        {
            JsonTokenReader reader = new JsonTokenReader(new StringReader(json));
            ReadProtectionAttributes(settings, reader);
        }

        internal static void ReadProtectionAttributes(ProtectionSettings settings, JsonTokenReader reader)
        {
            // Presets the two settings whose keys the writer omits in their default state:
            // AllowFormatColumns, for input without allowEditObjects, and AllowFormatRows, which
            // the writer emits only as scenarios false. Every other setting keeps its prior value
            // when its key is absent, so true flags already on a reused settings object remain.
            settings.AllowFormatColumns = true;
            settings.AllowFormatRows = true;
            // Depth is captured on entry. The loop ends at the EndObject at this same depth, so
            // the end of a nested object does not stop it; without such an EndObject it runs until
            // the reader has no more tokens.
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && depth == reader.Depth)
                {
                    break;
                }

                // Values and structural tokens are passed over here; a property name not in the
                // switch is ignored, and its value token then falls to this check.
                if (reader.TokenType != JsonTokenType2.PropertyName)
                {
                    continue;
                }

                switch (reader.Value as string)
                {
                    // Each case first calls Read to move from the property name to its value
                    // token, then converts that value with Convert; a value that Convert cannot
                    // handle throws.
                    case "password":
                        reader.Read();
                        settings.PasswordVerifier = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
                        // Either password or hashValue turns ProtectWindows on, matching the
                        // writer, which emits them only when ProtectWindows is set; algorithmName,
                        // saltValue and spinCount alone do not.
                        settings.ProtectWindows = true;
                        break;
                    case "algorithmName":
                        reader.Read();
                        settings.HashAlgorithm = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
                        break;
                    case "hashValue":
                        reader.Read();
                        settings.PasswordHash = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
                        settings.ProtectWindows = true;
                        break;
                    case "saltValue":
                        reader.Read();
                        settings.PasswordSalt = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
                        break;
                    case "spinCount":
                        reader.Read();
                        settings.SpinCount = Convert.ToInt32(reader.Value);
                        break;
                    // The boolean cases mirror the writer: each key sets the same setting it was
                    // written from, e.g. allowSort sets AllowSelectLocked and allowDeleteColumns
                    // sets AllowFilter.
                    case "allowSelectLockedCells":
                        reader.Read();
                        settings.AllowEditRanges = Convert.ToBoolean(reader.Value);
                        break;
                    case "allowSelectUnlockedCells":
                        reader.Read();
                        settings.AllowScenarios = Convert.ToBoolean(reader.Value);
                        break;
                    case "allowSort":
                        reader.Read();
                        settings.AllowSelectLocked = Convert.ToBoolean(reader.Value);
                        break;
                    case "allowFilter":
                        reader.Read();
                        settings.AllowSelectUnlocked = Convert.ToBoolean(reader.Value);
                        break;
                    case AllowEditObjectsKey:
                        reader.Read();
                        settings.AllowFormatColumns = Convert.ToBoolean(reader.Value);
                        break;
                    case "scenarios":
                        reader.Read();
                        settings.AllowFormatRows = Convert.ToBoolean(reader.Value);
                        break;
                    case AllowResizeRowsKey:
                        reader.Read();
                        settings.ProtectRecalc = Convert.ToBoolean(reader.Value);
                        break;
                    case AllowResizeColumnsKey:
                        reader.Read();
                        settings.ProtectSheet = Convert.ToBoolean(reader.Value);
                        break;
                    case "allowDragInsertColumns":
                        reader.Read();
                        settings.AllowAutoFilter = Convert.ToBoolean(reader.Value);
                        break;
                    case "allowDragInsertRows":
                        reader.Read();
                        settings.AllowPivotTables = Convert.ToBoolean(reader.Value);
                        break;
                    case "allowInsertRows":
                        reader.Read();
                        settings.AllowDeleteRows = Convert.ToBoolean(reader.Value);
                        break;
                    case "allowInsertColumns":
                        reader.Read();
                        settings.AllowDeleteColumns = Convert.ToBoolean(reader.Value);
                        break;
                    case "allowDeleteRows":
                        reader.Read();
                        settings.AllowPivot = Convert.ToBoolean(reader.Value);
                        break;
                    case "allowDeleteColumns":
                        reader.Read();
                        settings.AllowFilter = Convert.ToBoolean(reader.Value);
                        break;
                    case FormatColumnsKey:
                        reader.Read();
                        settings.AllowInsertRows = Convert.ToBoolean(reader.Value);
                        break;
                    case FormatRowsKey:
                        reader.Read();
                        settings.AllowInsertHyperlinks = Convert.ToBoolean(reader.Value);
                        break;
                    case FormatCellsKey:
                        reader.Read();
                        settings.AllowInsertColumns = Convert.ToBoolean(reader.Value);
                        break;
                    case "insertHyperlinks":
                        reader.Read();
                        settings.AllowSort = Convert.ToBoolean(reader.Value);
                        break;
                    case "allowUsePivotTable":
                        reader.Read();
                        settings.AllowObjects = Convert.ToBoolean(reader.Value);
                        break;
                    case AllowOutlineColumnsKey:
                        reader.Read();
                        settings.ProtectStructure = Convert.ToBoolean(reader.Value);
                        break;
                    case AllowOutlineRowsKey:
                        reader.Read();
                        settings.AllowInsertCells = Convert.ToBoolean(reader.Value);
                        break;
                }
            }
        }
    }
}
