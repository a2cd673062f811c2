using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using GrapeCity.Documents.Excel.AutoIo.Comments;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel.AutoIo
{
    using CommentAuthor = GrapeCity.Documents.Excel.AutoIo.Comments.CommentAuthor;
    using CommentCollection = GrapeCity.Documents.Excel.AutoIo.Comments.CommentCollection;
    using CommentThread = GrapeCity.Documents.Excel.AutoIo.Comments.CommentThread;

    /// <summary>
    /// Writes a sheet's comments part of the JSON package (Writer.CommentsPart builds its Root) as
    /// the element tree the package's parts are kept in ("n_" an element's name, its attributes,
    /// "c_" its children and texts), which CommentsReader turns back into the part's XML: the
    /// comments element, its authors (author texts) and its comment list (each comment's ref,
    /// authorId and xr:uid, and its text of runs, each with its rPr and t). A comment's shape
    /// options (Style) are not part of the tree: the comments part reader takes none back.
    /// </summary>
    internal class CommentsSerializer
    {
        public CommentsRoot Root { get; set; }

        public void Save(Stream stream)
        {
            using (StreamWriter text = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("n_");
                writer.WriteValue(Root?.ElementName ?? "comments");
                writer.WritePropertyName("c_");
                writer.WriteStartArray();
                if (Root?.Sections != null)
                {
                    foreach (CommentSection section in Root.Sections)
                    {
                        WriteSection(writer, section);
                    }
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
                writer.Flush();
            }
        }

        private static void WriteSection(JsonWriter writer, CommentSection section)
        {
            if (section == null)
            {
                return;
            }
            writer.WriteStartObject();
            writer.WritePropertyName("n_");
            writer.WriteValue(section.ElementName);
            writer.WritePropertyName("c_");
            writer.WriteStartArray();
            if (section.Items != null)
            {
                foreach (CommentCollection item in section.Items)
                {
                    WriteElement(writer, item);
                }
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        /// <summary>An author (its name as its text) or a comment (ref, authorId, xr:uid and its text).</summary>
        private static void WriteElement(JsonWriter writer, CommentCollection element)
        {
            if (element == null)
            {
                return;
            }
            writer.WriteStartObject();
            writer.WritePropertyName("n_");
            writer.WriteValue(element.Summary);
            if (element.Subject != null)
            {
                writer.WritePropertyName("ref");
                writer.WriteValue(element.Subject);
            }
            if (element.SubjectColor != null)
            {
                writer.WritePropertyName("authorId");
                writer.WriteValue(element.SubjectColor.ToString());
            }
            if (element.HeaderColor != null)
            {
                writer.WritePropertyName("xr:uid");
                writer.WriteValue(element.HeaderColor.ToString());
            }
            writer.WritePropertyName("c_");
            writer.WriteStartArray();
            if (element.Replies != null)
            {
                foreach (CommentReply reply in element.Replies)
                {
                    if (reply == null)
                    {
                        continue;
                    }
                    if (reply.Owner != null)
                    {
                        WriteText(writer, reply.Owner);
                    }
                    else if (reply.Text != null)
                    {
                        writer.WriteValue(reply.Text);
                    }
                }
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        /// <summary>A comment's text: its runs (r), each its groups in order (rPr, then t).</summary>
        private static void WriteText(JsonWriter writer, CommentAuthor text)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("n_");
            writer.WriteValue(text.ElementName ?? "text");
            writer.WritePropertyName("c_");
            writer.WriteStartArray();
            if (text.Runs != null)
            {
                foreach (CommentRunElement run in text.Runs)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("n_");
                    writer.WriteValue(run.ElementName ?? "r");
                    writer.WritePropertyName("c_");
                    writer.WriteStartArray();
                    if (run.Parts != null)
                    {
                        foreach (CommentGroup group in run.Parts)
                        {
                            if (group?.Thread != null)
                            {
                                WriteGroup(writer, group.Thread);
                            }
                        }
                    }
                    writer.WriteEndArray();
                    writer.WriteEndObject();
                }
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        /// <summary>A group of a run (rPr with its font parts, or t with its text).</summary>
        private static void WriteGroup(JsonWriter writer, CommentThread group)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("n_");
            writer.WriteValue(group.ThreadId);
            writer.WritePropertyName("c_");
            writer.WriteStartArray();
            if (group.Entries != null)
            {
                foreach (CommentEntry entry in group.Entries)
                {
                    if (entry == null)
                    {
                        continue;
                    }
                    if (entry.Content != null)
                    {
                        WriteProperty(writer, entry.Content);
                    }
                    else if (entry.Author != null)
                    {
                        writer.WriteValue(entry.Author);
                    }
                }
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        /// <summary>
        /// A font part of a run: its name (Note) with its value (the Marker's Label, as val), or a
        /// colour (auto, indexed, rgb or theme, and its tint) as CommentsPart gives it.
        /// </summary>
        private static void WriteProperty(JsonWriter writer, CommentContent content)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("n_");
            writer.WriteValue(content.Note);
            if (content.Marker?.Label != null)
            {
                writer.WritePropertyName("val");
                writer.WriteValue(content.Marker.Label);
            }
            if (content.Caption != null)
            {
                writer.WritePropertyName("auto");
                writer.WriteValue(content.Caption);
            }
            if (content.CaptionColor != null)
            {
                writer.WritePropertyName("indexed");
                writer.WriteValue(content.CaptionColor.ToString());
            }
            if (content.Footer != null)
            {
                writer.WritePropertyName("rgb");
                writer.WriteValue(content.Footer);
            }
            if (content.FooterColor != null)
            {
                writer.WritePropertyName("theme");
                writer.WriteValue(content.FooterColor.ToString());
            }
            if (content.TextFont?.Value != null)
            {
                writer.WritePropertyName("tint");
                writer.WriteValue(content.TextFont.Value.Value.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteEndObject();
        }
    }
}
