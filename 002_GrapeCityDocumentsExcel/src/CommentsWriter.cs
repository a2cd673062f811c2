/*
 * Writes one legacy comments part for each sheet that has cell comments or threaded comments,
 * named xl/commentsN.xml and numbered from 1 in sheet order. WriteComments chooses the sheets.
 * WriteCommentsPart opens each entry and writes the root element, then the author list, then the
 * comment list. The two lists share one indexing rule: the legacy author strings come first, then
 * one made-up author per thread, and each comment points at its author by position in that
 * combined list.
 */
namespace GrapeCity.Documents.Excel;

using System;
using System.Text;
using System.Xml;
using GrapeCity.Documents.Excel.Core;

internal static class CommentsWriter
{
    public static void WriteComments(IPackage package, SpreadsheetDocument document)
    {
        // Advances only when a part is written, so sheets without comments leave no gap: with
        // comments on the first and third sheets, the parts are comments1 and comments2.
        int partIndex = 1;
        foreach (Worksheet2 sheet in document.GetSheets(false))
        {
            CommentSheet comments = (CommentSheet)sheet.CellComments;
            // The Sparklines property is cast to the threaded comment sheet type, and its threads
            // are treated as threaded comments throughout this writer.
            ThreadedCommentSheet threadedComments = (ThreadedCommentSheet)sheet.Sparklines;
            if (comments.Comments.g.Count > 0 || threadedComments.Comments.Count > 0)
            {
                CommentsWriter.WriteCommentsPart(package, comments, threadedComments, partIndex);
                partIndex++;
            }
        }
    }

    private static void WriteCommentsPart(IPackage package, LegacyCommentsSheet comments, CommentsSheet threadedComments, int index)
    {
        string partName = "xl/comments" + index + ".xml";
        IPackageEntry entry = package.OpenEntry(partName);
        XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
        // Passing false keeps the UTF-8 byte order mark out of the part.
        xmlWriterSettings.Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
        using (System.IO.Stream output = entry.Open())
        {
            using XmlWriter xmlWriter = XmlWriter.Create(output, xmlWriterSettings);
            xmlWriter.WriteStartDocument(standalone: true);
            xmlWriter.WriteStartElement("comments", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
            // Declares the xr and mc prefixes on the root and marks xr as ignorable, so a consumer
            // that does not know xr may skip the xr:uid attributes written on threaded entries.
            xmlWriter.WriteAttributeString("xmlns", "xr", null, "http://schemas.microsoft.com/office/spreadsheetml/2014/revision");
            xmlWriter.WriteAttributeString("xmlns", "mc", null, "http://schemas.openxmlformats.org/markup-compatibility/2006");
            xmlWriter.WriteAttributeString("mc", "Ignorable", null, "xr");
            // Authors are written before comments because each authorId is a position in this
            // author list.
            CommentsWriter.WriteAuthors(xmlWriter, comments, threadedComments);
            CommentsWriter.WriteCommentList(xmlWriter, comments, threadedComments);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
        }
    }

    private static void WriteAuthors(XmlWriter writer, LegacyCommentsSheet comments, CommentsSheet threadedComments)
    {
        writer.WriteStartElement("authors");
        // A string's position in this list is the authorId that legacy comments use to refer to
        // it.
        foreach (string author in comments.Comments.Strings)
        {
            writer.WriteStartElement("author");
            // When NeedsSpacePreserve returns true for the name, xml:space="preserve" is added so
            // that readers keep the whitespace as written.
            if (VisibilityConverter.NeedsSpacePreserve(author))
            {
                writer.WriteAttributeString("xml", "space", null, "preserve");
            }
            writer.WriteString(author);
            writer.WriteEndElement();
        }
        // Threaded authors follow the legacy ones inside the same authors element, one per thread.
        CommentsWriter.WriteThreadedAuthors(writer, threadedComments);
        writer.WriteEndElement();
    }

    private static void WriteCommentList(XmlWriter writer, LegacyCommentsSheet comments, CommentsSheet threadedComments)
    {
        writer.WriteStartElement("commentList");
        foreach (LegacyComment comment in comments.Comments.g)
        {
            writer.WriteStartElement("comment");
            // The number in the ref is the stored coordinate plus one, so a stored zero is written
            // as 1.
            string cellRef = CellReferenceHelper.e(comment.h.h) + (comment.h.g + 1);
            writer.WriteAttributeString("ref", cellRef);
            writer.WriteAttributeString("authorId", comment.i.ToString(FormatContext.e));
            // shapeId is left out when the comment has no value for it.
            if (comment.ShapeId.HasValue)
            {
                writer.WriteAttributeString("shapeId", comment.ShapeId.Value.ToString(FormatContext.e));
            }
            writer.WriteStartElement("text");
            CommentRunsWriter.WriteRuns(writer, comment.l);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        // Starting authorId at the legacy author count matches each thread to its own made-up
        // author: with 2 legacy authors, the first thread uses authorId 2 and the second uses 3.
        CommentsWriter.WriteThreadedCommentEntries(writer, threadedComments, comments.Comments.Strings.Count);
        writer.WriteEndElement();
    }

    private static void WriteThreadedAuthors(XmlWriter writer, CommentsSheet threadedComments)
    {
        foreach (CommentThread comment in threadedComments.Comments)
        {
            writer.WriteStartElement("author");
            // The author text is tc={Id} built from the thread, so there is one entry per thread
            // even when several threads come from the same person.
            writer.WriteString("tc={" + comment.Id + "}");
            writer.WriteEndElement();
        }
    }

    private static void WriteThreadedCommentEntries(XmlWriter writer, CommentsSheet threadedComments, int authorId)
    {
        foreach (CommentThread comment in threadedComments.Comments)
        {
            writer.WriteStartElement("comment");
            string cellRef = CellReferenceHelper.e(comment.Anchor.h) + (comment.Anchor.g + 1);
            writer.WriteAttributeString("ref", cellRef);
            writer.WriteAttributeString("authorId", authorId.ToString(FormatContext.e));
            authorId++;
            // Threaded entries always get a shapeId of 0 and an xr:uid that holds the thread Id in
            // braces.
            writer.WriteAttributeString("shapeId", "0");
            writer.WriteAttributeString("xr", "uid", null, "{" + comment.Id + "}");
            writer.WriteStartElement("text");
            writer.WriteStartElement("t");
            // The whole fallback text goes into a single t element.
            CommentsWriter.WriteThreadedCommentText(writer, comment);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }

    private static void WriteThreadedCommentText(XmlWriter writer, CommentThread comment)
    {
        StringBuilder stringBuilder = new StringBuilder();
        // The fallback text starts with a fixed notice, followed by the thread's own text on an
        // indented line after a Comment: label.
        stringBuilder.Append("[Threaded comment]\r\n\r\nYour version of Excel allows you to read this threaded comment; however, ").Append("any edits to it will get removed if the file is opened in a newer version of Excel.").Append(" Learn more: https://go.microsoft.com/fwlink/?linkid=870924 \r\n\r\nComment:\r\n    ")
            .Append(comment.Text);
        // Only the thread's direct replies are added, each after a Reply: label with a four-space
        // indent, with CRLF line breaks throughout.
        foreach (CommentThread reply in comment.Replies)
        {
            stringBuilder.Append("\r\nReply:\r\n    ").Append(reply.Text);
        }
        writer.WriteString(stringBuilder.ToString());
    }
}
