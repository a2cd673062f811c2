/*
 * Reads and writes several worksheet JSON sections and holds state shared by the partial
 * SheetSerializer. Each reader walks a JsonTokenReader from a property's value to the end token
 * whose nz matches the one saved on entry. Along the way it copies outline-column settings,
 * outline images, checked rows, cell formulas, the background image and threaded comments into the
 * Worksheet2. ReadCellFormulas looks up arrayFormulaKinds, so that map must be filled before
 * formulas are read. Threaded comments are written as rows, then columns, then a replies array led
 * by the root comment, and are read back into one root CommentThread with its replies.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using GrapeCity.Documents.Excel.Drawing;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.AutoIo;

namespace GrapeCity.Documents.Excel
{
    internal partial class SheetSerializer
    {
        /// <summary>
        /// Copies one outline-column object into sheet.OutlineColumn. Unknown property names have
        /// no case, so their tokens are read past until the EndObject whose nz equals the saved
        /// value. Convert.ToInt32 and Convert.ToBoolean throw on values they cannot convert, which
        /// aborts the whole read.
        /// </summary>
        private void ReadOutlineColumn(Worksheet2 sheet, JsonTokenReader reader)
        {
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
                    break;

                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "columnIndex":
                            reader.abq();
                            // When HasFilterState() reports true the value is skipped and the outline column
                            // field keeps its previous setting.
                            if (HasFilterState())
                                continue;
                            sheet.OutlineColumn.SelectedIndex = Convert.ToInt32(reader.nx, FormatContext.e);
                            break;
                        case "showImage":
                            reader.abq();
                            if (HasFilterState())
                                continue;
                            sheet.OutlineColumn.IsEnabled = Convert.ToBoolean(reader.nx);
                            break;
                        case "images":
                            // Images and checked rows are delegated; those readers apply
                            // HasFilterState() to each element themselves.
                            reader.abq();
                            ReadOutlineImages(sheet, reader);
                            break;
                        case "showCheckBox":
                            reader.abq();
                            if (HasFilterState())
                                continue;
                            sheet.OutlineColumn.IsLoaded = Convert.ToBoolean(reader.nx);
                            break;
                        case "showIndicator":
                            reader.abq();
                            if (HasFilterState())
                                continue;
                            sheet.OutlineColumn.AutoRelease = Convert.ToBoolean(reader.nx);
                            break;
                        case "expandIndicator":
                            reader.abq();
                            // The image is parsed before HasFilterState() is checked, so a malformed base64
                            // string throws here even if the value would later be skipped.
                            var expandImage = ParseImageData(reader.nx as string);
                            // A null or empty value makes ParseImageData return null and leaves
                            // Primary unchanged.
                            if (expandImage == null || HasFilterState())
                                continue;
                            sheet.OutlineColumn.Primary = expandImage;
                            break;
                        case "collapseIndicator":
                            reader.abq();
                            var collapseImage = ParseImageData(reader.nx as string);
                            if (collapseImage == null || HasFilterState())
                                continue;
                            sheet.OutlineColumn.Secondary = collapseImage;
                            break;
                        case "maxLevel":
                            reader.abq();
                            if (HasFilterState())
                                continue;
                            sheet.OutlineColumn.MaxSize = Convert.ToInt32(reader.nx, FormatContext.e);
                            break;
                        case "data":
                            reader.abq();
                            ReadCheckedIndices(sheet, reader);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Each array element becomes one entry in OutlineColumn.Entries, in array order; a null or empty
        /// element adds a null entry unless HasFilterState() skips it.
        /// </summary>
        private void ReadOutlineImages(Worksheet2 sheet, JsonTokenReader reader)
        {
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
                    break;

                var tuple = ParseImageData(reader.nx as string);

                if (HasFilterState())
                    continue;

                // Entries is not cleared first, so images are appended after any already present.
                sheet.OutlineColumn.Entries.Add(tuple);
            }
        }

        /// <summary>
        /// Splits a data URL into its decoded bytes and image type, or keeps any other text as it
        /// is. When the string contains "base64" and a comma, the text after the last comma is
        /// base64-decoded. The type comes from StyleConverter3.GetImageFormat on the whole string,
        /// mapped through ChartConverter.ToImageType. For "data:image/png;base64,AAAA" the last
        /// comma is at index 21 and "AAAA" is decoded. Text lacking either, such as a plain URL, is
        /// stored unchanged with type PNG, and null or empty input returns null.
        /// </summary>
        private Tuple<object, ImageType> ParseImageData(string source)
        {
            if (string.IsNullOrEmpty(source)) return null;

            Tuple<object, ImageType> result = null;
            int comma = source.LastIndexOf(",", StringComparison.Ordinal);
            if (comma != -1 && source.Contains("base64"))
            {
                byte[] value = Convert.FromBase64String(source.Substring(comma + 1));

                var type = ChartConverter.ToImageType(StyleConverter3.GetImageFormat(source));

                result = new Tuple<object, ImageType>(value, type);
            }
            else
            {
                result = new Tuple<object, ImageType>(source, ImageType.PNG);
            }

            return result;
        }

        /// <summary>
        /// The "data" object is keyed by row index, and each value is an object that may hold
        /// "checked". Only rows whose "checked" is true are added to OutlineColumn.Ids, so false or
        /// skipped values add nothing.
        /// </summary>
        private void ReadCheckedIndices(Worksheet2 sheet, JsonTokenReader reader)
        {
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
                    break;

                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    // The row key must be numeric; Convert.ToInt32 throws on anything else.
                    int rowIndex = Convert.ToInt32(reader.nx);
                    int rowDepth = reader.nz;
                    reader.abq();
                    while (reader.abq())
                    {
                        if (reader.nw == JsonTokenType2.EndObject && rowDepth == reader.nz)
                            break;

                        // Properties of the row object other than "checked" are ignored.
                        if (reader.nw == JsonTokenType2.PropertyName && (reader.nx as string) == "checked")
                        {
                            reader.abq();
                            if (!HasFilterState() && Convert.ToBoolean(reader.nx))
                                sheet.OutlineColumn.Ids.Add(rowIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each numeric property key identifies a cell. Its object value holds formula, baseRow and
        /// baseColumn, which default to null, 0 and 0 when absent. Each formula is registered
        /// through sheet.Formulas.ko with the FormulaKind recorded for that key in
        /// arrayFormulaKinds, or the default value 0. Keys whose formula raises
        /// InvalidFormulaException are collected and passed to DropInvalidSharedFormulas once the
        /// whole object has been read.
        /// </summary>
        private void ReadCellFormulas(Worksheet2 sheet, JsonTokenReader reader, IList<JsonError> errors, bool parseOption)
        {
            int depth = reader.nz;
            var invalidKeys = new List<int>();
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
                    break;

                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    // A non-numeric key gets no special handling; the loop simply passes over its
                    // value's tokens.
                    if (int.TryParse(reader.nx.ToString(), out int cellKey))
                    {
                        reader.abq();
                        if (reader.nw == JsonTokenType2.StartObject)
                        {
                            string formula = null;
                            int baseRow = 0;
                            int baseColumn = 0;
                            int formulaDepth = reader.nz;
                            while (reader.abq())
                            {
                                if (reader.nw == JsonTokenType2.EndObject && formulaDepth == reader.nz)
                                    break;

                                if (reader.nw == JsonTokenType2.PropertyName)
                                {
                                    switch (reader.nx as string)
                                    {
                                        case "formula":
                                            reader.abq();
                                            formula = reader.nx as string;
                                            // Only one leading "=" is removed: "=SUM(A1)" becomes
                                            // "SUM(A1)", and text without it is kept as it is.
                                            if (formula != null && formula.StartsWith("="))
                                                formula = formula.Substring(1);
                                            break;
                                        case "baseRow":
                                            reader.abq();
                                            baseRow = Convert.ToInt32(reader.nx);
                                            break;
                                        case "baseColumn":
                                            reader.abq();
                                            baseColumn = Convert.ToInt32(reader.nx);
                                            break;
                                    }
                                }
                            }
                            // Only the registration call is guarded; a conversion error in baseRow
                            // or baseColumn above propagates out of the method.
                            try
                            {
                                var formulaKind = arrayFormulaKinds.TryGetValue(cellKey, out var kind) ? kind : 0;
                                sheet.Formulas.ko(formula, cellKey, new IntPoint(baseRow, baseColumn), parseOption, formulaKind);
                            }
                            catch (InvalidFormulaException exf)
                            {
                                // Only invalid-formula failures are recorded for removal and
                                // reported in errors; any other exception is only logged and the
                                // key stays.
                                invalidKeys.Add(cellKey);
                                logger.LogWarning(exf, "Catch InvalidFormulaException in: sheet[" + sheet.Name + "], cell[" + baseRow + "," + baseColumn + "], formula[" + formula + "].");
                                errors?.Add(new FormulaJsonError("Invalid formula", sheet.Name, baseRow, baseColumn, formula));
                            }
                            catch (Exception ex)
                            {
                                logger.LogWarning(ex, "Catch InvalidFormulaException in: sheet[" + sheet.Name + "], cell[" + baseRow + "," + baseColumn + "], formula[" + formula + "].");
                            }
                        }
                    }
                }
            }
            // Runs once after all cells, even when invalidKeys is empty, and before
            // EndFormulaLoad.
            sheet.ChartObjects.DropInvalidSharedFormulas(invalidKeys);
            sheet.ChartObjects.EndFormulaLoad();
        }

        /// <summary>
        /// Builds a new ImageData from layout, fitScreenDPI and src and always assigns it to
        /// sheet.imageData. This replaces any earlier image even when the object has none of these
        /// properties.
        /// </summary>
        private void ReadBackgroundImage(Worksheet2 sheet, JsonTokenReader reader)
        {
            int depth = reader.nz;
            var image = new ImageData();
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
                    break;

                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "layout":
                            reader.abq();
                            // layout names a RepeatMode member, matched ignoring case; an unknown
                            // name or a non-string value makes Enum.Parse throw.
                            image.Kind = (RepeatMode?)Enum.Parse(typeof(RepeatMode), reader.nx as string, true);
                            break;
                        case "fitScreenDPI":
                            reader.abq();
                            image.HasAlpha = Convert.ToBoolean(reader.nx);
                            break;
                        case "src":
                            reader.abq();
                            image.ParseDataUrl(reader.nx as string);
                            break;
                    }
                }
            }
            sheet.imageData = image;
        }

        #region ThreadedComments

        /// <summary>
        /// Nothing is written when sheet.Sparklines or its Comments is null or empty. Otherwise a
        /// "threadedComments" object is always written, even as {} when every comment is null or
        /// unanchored. A thread at row 3, column 1 yields {"3":{"1":{"replies":[root, reply,
        /// ...],"resolved":false}}}.
        /// </summary>
        private static void WriteThreadedComments(Worksheet2 sheet, JsonWriter2 writer)
        {
            var commentSheet = sheet.Sparklines;
            if (commentSheet == null || commentSheet.Comments == null || commentSheet.Comments.Count == 0)
                return;

            // threadedComments
            writer.WritePropertyName("threadedComments");
            writer.WriteStartObject();

            // Groups threads by anchor row and then by column; a second thread on the same cell
            // replaces the first, so only the last one is written.
            Dictionary<int /*rowIndex*/, Dictionary<int/*columnIndex*/, CommentThread>> dic = new Dictionary<int, Dictionary<int, CommentThread>>();

            foreach (var tc in commentSheet.Comments)
            {
                if (tc == null) continue;
                if (tc.Anchor.IsEmpty) continue;
                int rowIndex = tc.Anchor.Row, colIndex = tc.Anchor.Column;
                if (!dic.ContainsKey(rowIndex))
                {
                    dic[rowIndex] = new Dictionary<int, CommentThread>();
                }
                dic[rowIndex][colIndex] = tc;
            }
            foreach (var pair in dic)
            {
                int rowIndex = pair.Key;
                var rowThreadComments = pair.Value;
                string rs = rowIndex.ToString();

                writer.WritePropertyName(rs);
                writer.WriteStartObject();

                // write threaded comment in a column
                foreach (var pair2 in rowThreadComments)
                {
                    int colIndex = pair2.Key;
                    CommentThread tc = pair2.Value;
                    string cs = colIndex.ToString();

                    writer.WritePropertyName(cs);
                    writer.WriteStartObject();

                    writer.WritePropertyName("replies");
                    writer.WriteStartArray();

                    // root message
                    WriteThreadedComment(writer, tc);

                    // comment replies
                    if (tc.Replies != null)
                    {
                        foreach (CommentThread reply in tc.Replies)
                        {
                            WriteThreadedComment(writer, reply);
                        }
                    }

                    writer.WriteEndArray();

                    writer.WriteEmptyProperty();

                    // resolved is taken from the root thread only.
                    writer.WriteProperty("resolved", tc.IsResolved);

                    writer.WriteEndObject();

                    writer.WriteEmptyProperty();
                }
                writer.WriteEndObject();

                writer.WriteEmptyProperty();
            }

            writer.WriteEndObject();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// write a threaded comment into json
        /// </summary>
        private static void WriteThreadedComment(JsonWriter2 writer, CommentThread comment)
        {
            writer.WriteStartObject();

            // A default Timestamp omits createdAt. The format keeps hundredths of a second, so
            // 14:05:09.123 is written as 14:05:09.12 after the T.
            if (comment.Timestamp != default(DateTime))
                writer.WriteProperty("createdAt", comment.Timestamp.ToString("yyyy-MM-dd'T'HH:mm:ss.ff", System.Globalization.CultureInfo.CurrentCulture));

            if (!string.IsNullOrEmpty(comment.Author))
                writer.WriteProperty("authorId", comment.Author);

            writer.WritePropertyName("message");
            writer.WriteStartArray();

            var messages = comment.Runs;
            // Runs take precedence. Without runs, non-empty Text becomes one type-0 part, and with
            // neither the message array stays empty.
            if (messages != null && messages.Count > 0)
            {
                foreach (var message in messages)
                {
                    WriteCommentPart(writer, message);
                }
            }
            else if (!string.IsNullOrEmpty(comment.Text))
            {
                writer.WriteStartObject();
                writer.WriteProperty("type", 0);
                writer.WriteProperty("value", comment.Text);
                writer.WriteEndObject();
            }

            writer.WriteEndArray();

            writer.WriteEmptyProperty();

            writer.WriteEndObject();
        }

        /// <summary>
        /// Write a threaded comment message into json
        /// </summary>
        private static void WriteCommentPart(JsonWriter2 writer, IRichTextRun run)
        {
            writer.WriteStartObject();

            // type is the numeric RunKind; ReadCommentPart maps 0, 1 and 2 back to TextRun,
            // MentionRun and LinkRun.
            writer.WriteProperty("type", (int)run.RunKind);

            // A run of any other class gets only its type field.
            if (run is TextRun textRun)
            {
                writer.WriteProperty("value", textRun.Text);
            }
            else if (run is MentionRun mentionRun)
            {
                writer.WriteProperty("userId", mentionRun.MentionName);
            }
            else if (run is LinkRun linkRun)
            {
                writer.WriteProperty("href", linkRun.Text);
                writer.WriteProperty("text", linkRun.Url);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Expects an object keyed by row index whose values are objects keyed by column index,
        /// each holding one thread. Nothing is read when sheet.Sparklines is null. Row and column
        /// keys go through int.Parse, which throws on non-numeric text. RegenerateIds runs once,
        /// after every thread has been added.
        /// </summary>
        private static void ReadThreadedComments(Worksheet2 sheet, JsonTokenReader reader)
        {
            if (sheet.Sparklines == null)
                return;

            int rootLevel = reader.nz;

            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && reader.nz == rootLevel)
                    break;

                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    int r = int.Parse(reader.nx.ToString());
                    // A row value that is not an object is passed over.
                    if (reader.abq() && reader.nw == JsonTokenType2.StartObject)
                    {
                        int rowLevel = reader.nz;
                        while (reader.abq())
                        {
                            if (reader.nw == JsonTokenType2.EndObject && reader.nz == rowLevel)
                                break;
                            if (reader.nw == JsonTokenType2.PropertyName)
                            {
                                int c = int.Parse(reader.nx.ToString());
                                if (reader.abq() && reader.nw == JsonTokenType2.StartObject)
                                {
                                    ReadThreadedCommentThread(sheet, reader, r, c);
                                }
                            }
                        }
                    }
                }
            }

            sheet.Sparklines.RegenerateIds();
        }

        /// <summary>
        /// Collects every comment in replies, treats the first as the root and the rest as its
        /// replies, and gives all of them a 1x1 CellRange5 at (r, c). resolved may come before or
        /// after replies, because it is applied to the root only after the object is read. A thread
        /// with no comments adds nothing. The cast throws InvalidCastException unless
        /// sheet.Sparklines is a ThreadedCommentSheet.
        /// </summary>
        private static void ReadThreadedCommentThread(Worksheet2 sheet, JsonTokenReader reader, int r, int c)
        {
            var list = new List<CommentThread>();

            bool resolved = false;
            int p = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && reader.nz == p)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    string n = reader.nx.ToString();
                    if (string.Equals(n, "replies", StringComparison.OrdinalIgnoreCase))
                    {
                        if (reader.abq() && reader.nw == JsonTokenType2.StartArray)
                        {
                            ReadCommentReplies(sheet, reader, list);
                        }
                    }
                    else if (string.Equals(n, "resolved", StringComparison.OrdinalIgnoreCase))
                    {
                        reader.abq();

                        resolved = Convert.ToBoolean(reader.nx);
                    }
                }
            }

            if (list.Count > 0)
            {
                var root = list[0];
                root.Range = new CellRange5(r, c, 1, 1);
                root.IsResolved = resolved;
                for (int i = 1; i < list.Count; i++)
                {
                    var reply = list[i];
                    reply.Range = new CellRange5(r, c, 1, 1);
                    root.Replies.Add(reply);
                }
                ((ThreadedCommentSheet)sheet.Sparklines).AddCommentWithShape(root);
            }
        }

        /// <summary>
        /// Appends each object in the array to comments in array order and stops at the first
        /// EndArray token.
        /// </summary>
        private static void ReadCommentReplies(Worksheet2 sheet, JsonTokenReader reader, List<CommentThread> comments)
        {
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray)
                    break;

                if (reader.nw == JsonTokenType2.StartObject)
                {
                    CommentThread comment = ReadThreadedComment(sheet, reader);
                    if (comment != null)
                    {
                        comments.Add(comment);
                    }
                }
            }
        }

        /// <summary>
        /// Property names are matched ignoring case. An unparsable createdAt is swallowed and
        /// leaves Timestamp at its default, which WriteThreadedComment then omits. The message
        /// parts go to ResolveCommentMentions, which sets Text, Mentions and Links from them.
        /// </summary>
        private static CommentThread ReadThreadedComment(Worksheet2 sheet, JsonTokenReader reader)
        {
            CommentThread comment = new CommentThread();
            int objectLevel = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && reader.nz == objectLevel)
                    break;

                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    string n = reader.nx.ToString();
                    if (string.Equals(n, "createdAt", StringComparison.OrdinalIgnoreCase))
                    {
                        reader.abq();
                        string v = reader.nx.ToString();

                        try
                        {
                            comment.Timestamp = DateTime.Parse(v, sheet.Book.Culture);
                        }
                        catch
                        {
                        }
                    }
                    else if (string.Equals(n, "authorId", StringComparison.OrdinalIgnoreCase))
                    {
                        reader.abq();
                        comment.Author = reader.nx.ToString();
                    }
                    else if (string.Equals(n, "message", StringComparison.OrdinalIgnoreCase))
                    {
                        if (reader.abq() && reader.nw == JsonTokenType2.StartArray)
                        {
                            var messages = ReadCommentParts(reader);

                            ResolveCommentMentions(comment, messages, sheet.Book);
                        }
                    }
                }
            }

            return comment;
        }

        /// <summary>
        /// Parts that ReadCommentPart cannot map to a run are dropped, so the list may be shorter
        /// than the array.
        /// </summary>
        private static List<IRichTextRun> ReadCommentParts(JsonTokenReader reader)
        {
            List<IRichTextRun> list = new List<IRichTextRun>();
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray)
                    break;

                if (reader.nw == JsonTokenType2.StartObject)
                {
                    var commentMessage = ReadCommentPart(reader);
                    if (commentMessage != null)
                    {
                        list.Add(commentMessage);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Fields may appear in any order because their values are buffered until the object ends.
        /// Type 0 gives a TextRun from value, 1 a MentionRun from userId and 2 a LinkRun from href
        /// and text; a missing or other type returns null. Example: {"type":1,"userId":"u1"} gives
        /// MentionRun("u1").
        /// </summary>
        private static IRichTextRun ReadCommentPart(JsonTokenReader reader)
        {
            int type = -1;
            string value = null;
            string userId = null;
            string href = null;
            string text = null;
            int objectLevel = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && reader.nz == objectLevel)
                    break;

                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    string n = reader.nx.ToString();
                    if (string.Equals(n, "type", StringComparison.OrdinalIgnoreCase))
                    {
                        reader.abq();
                        // Convert.ToInt32 throws when type is not numeric.
                        type = Convert.ToInt32(reader.nx);
                    }
                    else if (string.Equals(n, "value", StringComparison.OrdinalIgnoreCase))
                    {
                        reader.abq();
                        value = reader.nx?.ToString();
                    }
                    else if (string.Equals(n, "userId", StringComparison.OrdinalIgnoreCase))
                    {
                        reader.abq();
                        userId = reader.nx?.ToString();
                    }
                    else if (string.Equals(n, "href", StringComparison.OrdinalIgnoreCase))
                    {
                        reader.abq();
                        href = reader.nx?.ToString();
                    }
                    else if (string.Equals(n, "text", StringComparison.OrdinalIgnoreCase))
                    {
                        reader.abq();
                        text = reader.nx?.ToString();
                    }
                }
            }

            if (type == 0)
            {
                return new TextRun() { Text = value };
            }
            else if (type == 1)
            {
                return new MentionRun(userId);
            }
            else if (type == 2)
            {
                return new LinkRun(href, text);
            }

            return null;
        }

        private static void ResolveCommentMentions(CommentThread thread, List<IRichTextRun> runs, SpreadsheetDocument book)
        {
            if (runs == null || runs.Count == 0)
                return;

            StringBuilder sb = new StringBuilder();
            var list1 = new List<MentionRange>();
            var list2 = new List<LinkRange>();
            foreach (var item in runs)
            {
                int startIndex = sb.Length;

                if (item is TextRun textRun)
                {
                    sb.Append(textRun.Text);
                }
                else if (item is MentionRun mentionRun)
                {
                    var userName = mentionRun.MentionName;
                    var names = book.ObjectModel;
                    if (names != null)
                    {
                        var definedName = names.FindName(mentionRun.MentionName);
                        if (definedName != null)
                        {
                            if (!string.IsNullOrEmpty(definedName.Name))
                                userName = definedName.Name;
                        }
                    }

                    var name = "@" + userName;
                    sb.Append(name);

                    var mention = new MentionRange()
                    {
                        Name = mentionRun.MentionName,
                        Id = Guid.NewGuid().ToString(),
                        Start = startIndex,
                        Length = name.Length,
                    };

                    list1.Add(mention);
                }
                else if (item is LinkRun linkRun)
                {
                    var txt = linkRun.Url;
                    sb.Append(txt);

                    var link = new LinkRange()
                    {
                        Text = linkRun.Text,
                        Url = txt,
                        Start = startIndex,
                        Length = txt.Length,
                    };

                    list2.Add(link);
                }
            }

            thread.Text = sb.ToString();

            // Mentions and Links are assigned only when non-empty, leaving the thread's existing
            // values otherwise.
            if (list1.Count > 0)
                thread.Mentions = list1;

            if (list2.Count > 0)
                thread.Links = list2;
        }

        #endregion

        /// <summary>
        /// Looked up by CellStyleKey, which compares the StyleReference's fields, so distinct
        /// StyleReference objects with equal fields share one entry.
        /// </summary>
        private Dictionary<CellStyleKey, StyleReference> referenceCache = new Dictionary<CellStyleKey, StyleReference>();
        private List<StyleRangeSelector> columnStyleRanges = new List<StyleRangeSelector>();
        private List<StyleRangeSelector> deferredItemsB = new List<StyleRangeSelector>();
        private List<StyleRangeSelector> deferredItemsC = new List<StyleRangeSelector>();
        /// <summary>
        /// Keyed by the same cell key as the formulas object; ReadCellFormulas falls back to the
        /// default FormulaKind when a key is absent.
        /// </summary>
        private Dictionary<int, FormulaKind> arrayFormulaKinds = new Dictionary<int, FormulaKind>();

        /// <summary>
        /// Gives a StyleReference value equality over numberFormat, data, basedOnName and style,
        /// each compared null-safely. If those fields change while a key sits in referenceCache,
        /// its hash no longer matches and the entry cannot be found.
        /// </summary>
        private sealed class CellStyleKey
        {
            private StyleReference reference;

            public CellStyleKey(StyleReference reference)
            {
                this.reference = reference;
            }

            public override bool Equals(object obj)
            {
                if (this == obj)
                    return true;
                if (obj == null)
                    return false;
                // Requires an exact type match; with the class sealed, this only excludes other
                // types.
                if (obj.GetType() != GetType())
                    return false;
                var other = (CellStyleKey) obj;
                var otherReference = other.reference;
                if (this.reference.numberFormat == null)
                {
                    if (otherReference.numberFormat != null)
                        return false;
                }
                else if (!this.reference.numberFormat.Equals(otherReference.numberFormat))
                    return false;
                if (this.reference.data == null)
                {
                    if (otherReference.data != null)
                        return false;
                }
                else if (!this.reference.data.Equals(otherReference.data))
                    return false;
                if (this.reference.basedOnName == null)
                {
                    if (otherReference.basedOnName != null)
                        return false;
                }
                else if (!this.reference.basedOnName.Equals(otherReference.basedOnName))
                    return false;
                if (this.reference.style == null)
                {
                    if (otherReference.style != null)
                        return false;
                }
                else if (!this.reference.style.Equals(otherReference.style))
                    return false;
                return true;
            }

            public override int GetHashCode()
            {
                // Uses the same four fields as Equals, combined with the multiplier 31; with all
                // four null the hash is 31*31*31*31 = 923521.
                int hash = 1;
                hash = 31 * hash + ((this.reference.numberFormat == null) ? 0 : this.reference.numberFormat.GetHashCode());
                hash = 31 * hash + ((this.reference.data == null) ? 0 : this.reference.data.GetHashCode());
                hash = 31 * hash + ((this.reference.basedOnName == null) ? 0 : this.reference.basedOnName.GetHashCode());
                hash = 31 * hash + ((this.reference.style == null) ? 0 : this.reference.style.GetHashCode());
                return hash;
            }
        }

        /// <summary>
        /// A single static logger shared by all instances; ReadCellFormulas uses it for formula
        /// warnings.
        /// </summary>
        private static readonly ILogger logger = AppLogger.CreateLogger<SheetSerializer>();

        private readonly IndexBuffer indexBuffer = new IndexBuffer();

        private class IndexBuffer
        {
            public List<int> Indexes = new List<int>();
            public bool IsDirty;
        }

        /// <summary>
        /// Serialize-only: returns the text from GetRawJson of a RawJsonBase. The value must be a
        /// RawJsonBase; anything else makes the as-cast null, and the call throws
        /// NullReferenceException.
        /// </summary>
        private class RawJsonSerializer : IJsonSerializer
        {
            public static RawJsonSerializer Instance => instance;

            private static readonly RawJsonSerializer instance = new RawJsonSerializer();

            public object Deserialize(string json)
            {
                throw new NotSupportedException();
            }

            public string Serialize(object value)
            {
                return (value as RawJsonBase).GetRawJson();
            }
        }

        /// <summary>
        /// Serialize-only serializer that uses Json.NET's JsonConvert.SerializeObject with default
        /// settings.
        /// </summary>
        private class JsonNetSerializer : IJsonSerializer
        {
            public static JsonNetSerializer Instance => instance;

            private static readonly JsonNetSerializer instance = new JsonNetSerializer();

            public object Deserialize(string json)
            {
                throw new NotSupportedException();
            }

            public string Serialize(object value)
            {
                return JsonConvert.SerializeObject(value);
            }
        }
    }
}
