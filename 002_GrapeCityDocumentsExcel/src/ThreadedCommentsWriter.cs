/*
 * Writes one threaded comments part per sheet that has threads, named
 * xl/threadedComments/threadedCommentN.xml and numbered from 1 in sheet order. WriteCommentList
 * writes each thread as a threadedComment element, using BuildCommentData for its text, mentions
 * and hyperlinks. It then writes the replies by recursion, as sibling elements after the parent.
 * FormatId maps author and mention person ids through the caller's personIds dictionary and wraps
 * each id in braces. When hyperlinks are present, a checksum is written next to them.
 */
namespace GrapeCity.Documents.Excel;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using GrapeCity.Documents.Excel.Core;

internal class ThreadedCommentsWriter
{
    public static void WriteThreadedComments(IPackage package, SpreadsheetDocument document, Dictionary<string, string> personIds)
    {
        // Advances only for sheets with threads, so sheets without any leave no gap in the
        // numbering.
        int partIndex = 1;
        foreach (Worksheet2 sheet in document.GetSheets(false))
        {
            ThreadedCommentSheet threadedComments = (ThreadedCommentSheet)sheet.Sparklines;
            if (threadedComments.Comments.Count > 0)
            {
                ThreadedCommentsWriter.WriteThreadedCommentsPart(package, threadedComments, partIndex, document, personIds);
                partIndex++;
            }
        }
    }

    private static void WriteThreadedCommentsPart(IPackage package, CommentsSheet threadedComments, int index, SpreadsheetDocument document, Dictionary<string, string> personIds)
    {
        string partName = "xl/threadedComments/threadedComment" + index + ".xml";
        IPackageEntry entry = package.OpenEntry(partName);
        XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
        xmlWriterSettings.Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
        using (System.IO.Stream output = entry.Open())
        {
            using XmlWriter xmlWriter = XmlWriter.Create(output, xmlWriterSettings);
            xmlWriter.WriteStartDocument(standalone: true);
            xmlWriter.WriteStartElement("ThreadedComments", "http://schemas.microsoft.com/office/spreadsheetml/2018/threadedcomments");
            xmlWriter.WriteAttributeString("xmlns", "x", null, "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
            ThreadedCommentsWriter.WriteCommentList(xmlWriter, threadedComments.Comments, document, personIds);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
        }
    }

    private static void WriteCommentList(XmlWriter writer, List<CommentThread> comments, SpreadsheetDocument document, Dictionary<string, string> personIds)
    {
        foreach (CommentThread comment in comments)
        {
            writer.WriteStartElement("threadedComment");
            string cellRef = CellReferenceHelper.e(comment.Anchor.h) + (comment.Anchor.g + 1);
            writer.WriteAttributeString("ref", cellRef);
            // A default DateTime means no timestamp, so dT is left out; otherwise it is written in
            // invariant culture with two digits of fractional seconds.
            if (comment.Timestamp != default(DateTime))
            {
                writer.WriteAttributeString("dT", comment.Timestamp.ToString("yyyy-MM-dd'T'HH:mm:ss.ff", CultureInfo.InvariantCulture));
            }
            // Only personId and mentionpersonId are translated through personIds; thread ids,
            // parent ids and mention ids are just wrapped in braces.
            writer.WriteAttributeString("personId", ThreadedCommentsWriter.FormatId(comment.Author, personIds, isPersonId: true));
            writer.WriteAttributeString("id", ThreadedCommentsWriter.FormatId(comment.Id, personIds, isPersonId: false));
            // The Title value is written as parentId, and the attribute is left out when Title is
            // null.
            if (comment.Title != null)
            {
                writer.WriteAttributeString("parentId", ThreadedCommentsWriter.FormatId(comment.Title, personIds, isPersonId: false));
            }
            if (comment.IsResolved)
            {
                writer.WriteAttributeString("done", "1");
            }
            ThreadedCommentsWriter.CommentData data = ThreadedCommentsWriter.BuildCommentData(comment, document);
            writer.WriteStartElement("text");
            writer.WriteString(data.Text);
            writer.WriteEndElement();
            // The mentions element and the extLst block are written only when their lists are
            // non-empty.
            if (data.Mentions.Count > 0)
            {
                writer.WriteStartElement("mentions");
                foreach (ThreadedCommentsWriter.MentionData mention in data.Mentions)
                {
                    writer.WriteStartElement("mention");
                    writer.WriteAttributeString("mentionpersonId", ThreadedCommentsWriter.FormatId(mention.MentionPersonId, personIds, isPersonId: true));
                    writer.WriteAttributeString("mentionId", ThreadedCommentsWriter.FormatId(mention.MentionId, personIds, isPersonId: false));
                    writer.WriteAttributeString("startIndex", mention.StartIndex.ToString());
                    writer.WriteAttributeString("length", mention.Length.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            if (data.Hyperlinks.Count > 0)
            {
                // The hyperlinks go in an extension block marked by this fixed uri, with the xltc2
                // prefix declared on the ext element.
                writer.WriteStartElement("extLst");
                writer.WriteStartElement("ext", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
                string value = "{F7C98A9C-CBB3-438F-8F68-D28B6AF4A901}";
                writer.WriteAttributeString("uri", value);
                writer.WriteAttributeString("xmlns", "xltc2", null, "http://schemas.microsoft.com/office/spreadsheetml/2020/threadedcomments2");
                writer.WriteStartElement("checksum", "http://schemas.microsoft.com/office/spreadsheetml/2020/threadedcomments2");
                // A stored Metadata string is written as the checksum unchanged; the checksum is
                // computed from the text only when Metadata is null.
                if (comment.Metadata != null)
                {
                    writer.WriteString(comment.Metadata);
                }
                else
                {
                    writer.WriteString(ThreadedCommentsWriter.ComputeChecksum(data.Text).ToString());
                }
                writer.WriteEndElement();
                foreach (ThreadedCommentsWriter.HyperlinkData hyperlink in data.Hyperlinks)
                {
                    writer.WriteStartElement("hyperlink", "http://schemas.microsoft.com/office/spreadsheetml/2020/threadedcomments2");
                    writer.WriteAttributeString("url", hyperlink.Url);
                    writer.WriteAttributeString("startIndex", hyperlink.StartIndex.ToString());
                    writer.WriteAttributeString("length", hyperlink.Length.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            // The element is closed before the replies are written, so replies come out as
            // following threadedComment siblings rather than nested children, and a reply that has
            // replies of its own recurses again.
            writer.WriteEndElement();
            if (comment.Replies != null && comment.Replies.Count > 0)
            {
                ThreadedCommentsWriter.WriteCommentList(writer, ((IThreadedCommentSheet)comment.Replies).bn, document, personIds);
            }
        }
    }

    private static ThreadedCommentsWriter.CommentData BuildCommentData(CommentThread comment, SpreadsheetDocument document)
    {
        ThreadedCommentsWriter.CommentData data = new ThreadedCommentsWriter.CommentData();
        // Null text becomes empty, so both WriteString and ComputeChecksum always get a string.
        data.Text = comment.Text ?? "";
        // A null Mentions or Links collection leaves its list empty. Otherwise each entry is
        // copied field by field, with the mention Name becoming the person id and the link Text
        // becoming the url.
        if (comment.Mentions != null)
        {
            foreach (MentionRange mention in comment.Mentions)
            {
                data.Mentions.Add(new ThreadedCommentsWriter.MentionData
                {
                    MentionPersonId = mention.Name,
                    MentionId = mention.Id,
                    StartIndex = mention.Start,
                    Length = mention.Length
                });
            }
        }
        if (comment.Links != null)
        {
            foreach (LinkRange link in comment.Links)
            {
                data.Hyperlinks.Add(new ThreadedCommentsWriter.HyperlinkData
                {
                    Url = link.Text,
                    StartIndex = link.Start,
                    Length = link.Length
                });
            }
        }
        return data;
    }

    /// <summary>
    /// Computes hash = hash * 31 + c for each UTF-16 char, keeping 32 bits. For "ab" this gives 97,
    /// then 97 * 31 + 98 = 3105. Empty text gives 0.
    /// </summary>
    private static long ComputeChecksum(string text)
    {
        long hash = 0L;
        string chars = text;
        for (int i = 0; i < chars.Length; i++)
        {
            char character = chars[i];
            // (hash << 5) - hash equals hash * 31; since hash is at most 2^32 - 1 before this
            // step, the result fits in a long without overflow.
            hash = (hash << 5) - hash + character;
            // The mask keeps the low 32 bits, so the result always lies between 0 and 4294967295
            // and prints without a sign.
            hash &= 4294967295L;
        }
        return hash;
    }

    /// <summary>
    /// With personIds mapping A to X, a person id A becomes {X} and an unmapped person id B stays
    /// {B}, while a thread id A with isPersonId false stays {A}.
    /// </summary>
    private static string FormatId(string id, Dictionary<string, string> personIds, bool isPersonId)
    {
        string text = id;
        if (isPersonId && personIds != null && personIds.ContainsKey(id))
        {
            text = personIds[id];
        }
        return "{" + text + "}";
    }

    /// <summary>
    /// Holds the values written for one comment; the lists start out empty, so BuildCommentData can
    /// add to them without null checks.
    /// </summary>
    private class CommentData
    {
        private string text = "";

        private List<ThreadedCommentsWriter.MentionData> mentions = new List<ThreadedCommentsWriter.MentionData>();

        private List<ThreadedCommentsWriter.HyperlinkData> hyperlinks = new List<ThreadedCommentsWriter.HyperlinkData>();

        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
            }
        }

        public List<ThreadedCommentsWriter.MentionData> Mentions
        {
            get
            {
                return this.mentions;
            }
            set
            {
                this.mentions = value;
            }
        }

        public List<ThreadedCommentsWriter.HyperlinkData> Hyperlinks
        {
            get
            {
                return this.hyperlinks;
            }
            set
            {
                this.hyperlinks = value;
            }
        }
    }

    /// <summary>
    /// Ids and position of one mention; StartIndex and Length are copied unchanged from the mention
    /// range and written as decimal attributes.
    /// </summary>
    private class MentionData
    {
        private string mentionPersonId;

        private string mentionId;

        private int startIndex;

        private int length;

        public string MentionPersonId
        {
            get
            {
                return this.mentionPersonId;
            }
            set
            {
                this.mentionPersonId = value;
            }
        }

        public string MentionId
        {
            get
            {
                return this.mentionId;
            }
            set
            {
                this.mentionId = value;
            }
        }

        public int StartIndex
        {
            get
            {
                return this.startIndex;
            }
            set
            {
                this.startIndex = value;
            }
        }

        public int Length
        {
            get
            {
                return this.length;
            }
            set
            {
                this.length = value;
            }
        }
    }

    /// <summary>
    /// Url, start and length of one hyperlink inside the comment text, as written under the
    /// extension block.
    /// </summary>
    private class HyperlinkData
    {
        private string url;

        private int startIndex;

        private int length;

        public string Url
        {
            get
            {
                return this.url;
            }
            set
            {
                this.url = value;
            }
        }

        public int StartIndex
        {
            get
            {
                return this.startIndex;
            }
            set
            {
                this.startIndex = value;
            }
        }

        public int Length
        {
            get
            {
                return this.length;
            }
            set
            {
                this.length = value;
            }
        }
    }
}
