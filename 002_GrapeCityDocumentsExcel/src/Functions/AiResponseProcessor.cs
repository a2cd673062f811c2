/*
 * Turns a range argument into JSON for an AI model request and turns the model's reply back into a
 * worksheet array. SendAiRequestAsync sends the request through the workbook's
 * AIModelRequestHandler. On success it passes the content to ParseResponse, which first checks for
 * an error marker and then tries three parse levels in order, each feeding ParseJsonArray and then
 * ToObjectMatrix. The levels share the content string by reference, so text cut out of a code
 * fence at level 2 is what level 3 cleans. If no level parses, the reply text itself is returned.
 */
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel.Functions
{
    internal static class AiResponseProcessor
    {
        /// <summary>
        /// Used for debug messages naming the level that succeeded, and for a warning when every
        /// level fails.
        /// </summary>
        private static readonly ILogger Logger = AppLogger.CreateLogger(typeof(AiResponseProcessor));
        /// <summary>
        /// Captures the text between the first pair of triple backticks, with an optional json tag
        /// in any letter case; Singleline lets the lazy group span newlines, so a reply of prose
        /// followed by a fenced [[1,2]] yields just [[1,2]].
        /// </summary>
        private static readonly Regex CodeFenceRegex = new("```(?:json|JSON)?\\s*(.*?)\\s*```", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public static readonly string UserRole = "user";
        public static readonly string SystemRole = "system";


        // Parameter -> JSON二维数组格式字符串
        public static string SerializeToJson(RangeReference parameter)
        {
            // Each row of the first area becomes an inner JSON array, so a 2x3 range serializes as
            // an outer array holding two arrays of three values.
            var values = ToJaggedArray(parameter);
            return JsonSerializer.Serialize(values);
        }


        public static object[][] ToJaggedArray(RangeReference parameter)
        {
            // Only area 0 is read, so a multi-area reference contributes just its first area.
            var grid = parameter.GetArea(0, PoolMode.None);
            int rowCount = grid.Rows;
            int columnCount = grid.Columns;
            var result = new object[rowCount][];
            for (int row = 0; row < rowCount; row++)
            {
                result[row] = new object[columnCount];
                for (int column = 0; column < columnCount; column++)
                {
                    var value = grid[row, column];
                    // Each cell is converted by CalcHelpers.ToPlainValue, using the reference's
                    // CellInfo and SheetInfo, before JsonSerializer sees it.
                    result[row][column] = CalcHelpers.ToPlainValue(parameter.CellInfo, parameter.SheetInfo, value);
                }
            }
            return result;
        }


        // content -> 二维数组
        public static object ParseResponse(string content)
        {
            // Kept because the level methods take content by ref and levels 2 and 3 overwrite it,
            // while the fallback must return the reply as received.
            var original = content;
            // The marker counts anywhere in the text, even inside otherwise valid JSON such as a
            // one-cell array holding it, and turns the whole reply into CalcError.Value before any
            // parsing.
            if (HasErrorMarker(content))
                return CalcError.Value;
            if (TryParseLevel1(ref content, out var result))
                return result;
            // When level 2 found a fence, level 3 works on the fenced text rather than on the full
            // reply.
            if (TryParseLevel2(ref content, out result))
                return result;
            if (TryParseLevel3(ref content, out result))
                return result;
            // A reply that no level can parse comes back as a single text value, not as an error.
            return original;
        }

        // Check for AI error marker
        private static bool HasErrorMarker(string content)
        {
            if (content.Contains("#AI_ERROR!"))
                return true;
            return false;
        }

        // Primary strategy: Direct JSON parsing
        public static object[][] ParseJsonArray(string content)
        {
            // Null, empty or whitespace content throws; the TryParseLevel callers catch every
            // exception and report failure.
            if (string.IsNullOrWhiteSpace(content))
                throw new ArgumentNullException(nameof(content), "JSON content cannot be null or empty");
            using var document = JsonDocument.Parse(content);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Array)
                throw new InvalidOperationException("JSON root element is not an array");
            // One row is allocated per top-level element, and rows may differ in length;
            // ToObjectMatrix squares them off later.
            var result = new object[root.GetArrayLength()][];
            int rowIndex = 0;
            foreach (var row in root.EnumerateArray())
            {
                if (row.ValueKind == JsonValueKind.Array)
                {
                    int length = row.GetArrayLength();
                    result[rowIndex] = new object[length];
                    int columnIndex = 0;
                    foreach (var cell in row.EnumerateArray())
                    {
                        result[rowIndex][columnIndex] = ConvertElement(cell);
                        columnIndex++;
                    }
                }
                else
                {
                    // A non-array top-level element becomes a one-cell row, so [[1,2],3] parses as
                    // the rows {1,2} and {3}.
                    result[rowIndex] = new object[] { ConvertElement(row) };
                }
                rowIndex++;
            }
            return result;
        }

        private static object ConvertElement(JsonElement element)
        {
            // Whole numbers that fit in a long stay long and the rest become double: 42 gives 42L,
            // while 2.5 and 1e30 give doubles. Nested objects or arrays fall to the default arm
            // and become their JSON text.
            return element.ValueKind switch
            {
                JsonValueKind.String => element.GetString(),
                JsonValueKind.Number =>
                    element.TryGetInt64(out long number) ? number : element.GetDouble(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                _ => element.ToString()
            };
        }

        // Level 1: Clean parsing - direct call to ParseJsonArray
        public static bool TryParseLevel1(ref string content, out object result)
        {
            // Any exception, whether from bad JSON, a non-array root or empty input, makes this
            // level return false with a null result.
            try
            {
                var values = ParseJsonArray(content);
                result = ToObjectMatrix(values);
                Logger.LogDebug("ProcessAIResponseL1 succeeded");
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "ProcessAIResponseL1 failed, falling back to L2");
                result = null;
                return false;
            }
        }

        // Level 2: Regex extraction + parsing
        public static bool TryParseLevel2(ref string content, out object result)
        {
            try
            {
                // Written back to content, so the caller and level 3 see the extracted text;
                // without a fence the text is unchanged and this level parses the same input that
                // level 1 did.
                content = ExtractCodeFence(content);
                var values = ParseJsonArray(content);
                result = ToObjectMatrix(values);
                Logger.LogDebug("ProcessAIResponseL2 succeeded");
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "ProcessAIResponseL2 failed, falling back to L3");
                result = null;
                return false;
            }
        }

        // Level 3: Clean and parse
        public static bool TryParseLevel3(ref string content, out object result)
        {
            try
            {
                // Drops CR and LF, turns backslash-quote pairs into plain quotes and trims, so a
                // reply whose quotes arrive escaped becomes parseable; line breaks inside string
                // values are removed as well.
                content = content
                    .Replace("\r", "")
                    .Replace("\n", "")
                    .Replace("\\\"", "\"")
                    .Trim();
                var values = ParseJsonArray(content);
                result = ToObjectMatrix(values);
                Logger.LogDebug("ProcessAIResponseL3 succeeded");
                return true;
            }
            catch (Exception ex)
            {
                // Logged as a warning, unlike the debug messages of the earlier levels, because
                // ParseResponse now falls back to the raw text.
                Logger.LogWarning(ex, "All AI response processing levels failed");
                result = null;
                return false;
            }
        }

        // Extract JSON content from markdown code blocks
        public static string ExtractCodeFence(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                return content;
            var match = CodeFenceRegex.Match(content);
            if (match.Success)
            {
                // Group 1 is the fence body; without a match the input is returned unchanged.
                var extracted = match.Groups[1].Value.Trim();
                return extracted;
            }
            return content;
        }

        // Convert parsed 2D array to Excel array format
        private static object ToObjectMatrix(object[][] values)
        {
            // An empty top-level array such as [] yields CalcError.Value.
            if (values == null || values.Length == 0)
                return CalcError.Value;
            var rowCount = values.Length;
            int columnCount = 0;
            // The width is that of the longest row: [[1,2,3],[4]] makes a 2x3 matrix.
            for (int row = 0; row < rowCount; row++)
            {
                if (values[row] != null && values[row].Length > columnCount)
                {
                    columnCount = values[row].Length;
                }
            }
            // Rows that are all empty, as in [[],[]], also yield CalcError.Value.
            if (columnCount == 0)
                return CalcError.Value;
            var result = new object[rowCount, columnCount];
            for (int row = 0; row < rowCount; row++)
            {
                if (values[row] != null)
                {
                    for (int column = 0; column < values[row].Length && column < columnCount; column++)
                    {
                        // JSON nulls become empty strings, so the matrix holds no null cells.
                        result[row, column] = values[row][column] ?? string.Empty;
                    }
                    // Pads short rows with empty strings; in the 2x3 example the second row
                    // becomes 4, empty, empty.
                    for (int column = values[row].Length; column < columnCount; column++)
                    {
                        result[row, column] = string.Empty;
                    }
                }
                else
                {
                    for (int column = 0; column < columnCount; column++)
                    {
                        result[row, column] = string.Empty;
                    }
                }
            }
            return result;
        }

        public static async Task<object> SendAiRequestAsync(ICalcState context, AIModelRequest request)
        {
            // The handler is used without a null check; AiTranslateFunction checks it before
            // calling.
            var response = await context.Sheet.Workbook.AIModelRequestHandler.SendRequestAsync(request);
            if (response.IsSuccess)
                return ParseResponse(response.Content);
            // An unsuccessful response gives CalcError.Connect, and its content is not inspected.
            return CalcError.Connect;
        }
    }

}
