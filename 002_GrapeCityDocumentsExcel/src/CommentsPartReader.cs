/*
 * Parses a worksheet comments part into a CommentCollection and stores it on the worksheet's
 * import result. Read opens the part and hands the root element to ReadComments, which walks the
 * authors and commentList children. ReadCommentList calls ReadComment for each comment, and
 * ReadComment gathers plain and rich text runs into Runs. AssignAuthors keeps only comments whose
 * author index is in range and is not a threaded-comment id, and renumbers them against a list of
 * distinct names. Read then gives every run that still lacks a font the workbook's first font
 * entry. Each reader method starts on an element and stops when the reader comes back to that
 * element's depth.
 */
using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    class CommentsPartReader
    {
        public static void Read(PackagePart part, Worksheet worksheet, OutputPackage package)
        {
            // Formulas2 is expected to hold an ImportResult, because the parsed collection is
            // stored on it through bl.
            ImportResult result = (object)worksheet.Formulas2 as ImportResult;
            using (XmlReader reader = XmlReader.Create(part.b()))
            {
                // MoveToContent skips the XML declaration and any whitespace, so ReadComments
                // starts on the root element.
                reader.MoveToContent();
                result.bl = ReadComments(reader);
                // Runs without a font take the first entry of worksheet.Book.kr.sy.uh. When that
                // array is empty, defaultFont stays null and those runs stay unstyled.
                FontFormat defaultFont = null;
                if (worksheet.Book.kr.sy.uh.Length != 0)
                {
                    defaultFont = worksheet.Book.kr.sy.uh[0];
                }
                using (var enumerator = result.bl.GetComments())
                {
                    while (enumerator.MoveNext())
                    {
                        foreach (var run in ((Comment2)enumerator.Current).Runs)
                        {
                            // Plain t runs from ReadComment are created with a null font, so this
                            // is where they get one. Runs that already have a font keep it.
                            if (run.noj == null)
                            {
                                run.noj = defaultFont;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Reads authors and commentList in whichever order they appear. A missing child leaves its
        /// list empty: with no authors every comment is dropped by AssignAuthors, and with no
        /// commentList the collection stays empty.
        /// </summary>
        static CommentCollection ReadComments(XmlReader reader)
        {
            CommentCollection comments = new CommentCollection();
            // A self-closing root has no children, so an empty collection is returned here whether
            // or not the root has attributes.
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return comments;
            }

            if (reader.IsEmptyElement)
            {
                return comments;
            }
            List<string> authors = new List<string>();
            List<Comment2> commentList = new List<Comment2>();
            // The loop ends on the first node at or above this depth, which is the root's end tag.
            // The check is repeated after the switch because a nested reader may already have
            // moved the reader there.
            int depth = reader.Depth;

            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "authors":
                            authors = ReadAuthors(reader);
                            break;
                        case "commentList":
                            commentList = ReadCommentList(reader);
                            break;
                    }
                }
                if (reader.Depth <= depth) break;
            }
            reader.MoveToElement();

            AssignAuthors(comments, authors, commentList);
            return comments;
        }

        /// <summary>
        /// The flag skips the next Read after ReadElementContentAsString, because that call already
        /// leaves the reader on the node after &lt;/author&gt;. For
        /// &lt;authors&gt;&lt;author&gt;A&lt;/author&gt;&lt;author&gt;B&lt;/author&gt;&lt;/authors&gt;,
        /// an extra Read would step into B's text and B would be lost.
        /// </summary>
        static List<string> ReadAuthors(XmlReader reader)
        {
            List<string> list = new List<string>();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return list;
            }

            if (reader.IsEmptyElement)
            {
                return list;
            }
            int depth = reader.Depth;

            bool flag = false;
            while (flag || reader.Read())
            {
                flag = false;
                if (reader.Depth <= depth)
                    break;

                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "author")
                {
                    list.Add(reader.ReadElementContentAsString());
                    flag = true;
                }
                if (reader.Depth <= depth) break;
            }
            reader.MoveToElement();
            return list;
        }

        /// <summary>
        /// Collects comment elements in document order and passes over any other child element.
        /// </summary>
        static List<Comment2> ReadCommentList(XmlReader reader)
        {
            List<Comment2> list = new List<Comment2>();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return list;
            }

            if (reader.IsEmptyElement)
            {
                return list;
            }
            int depth = reader.Depth;

            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.LocalName == "comment")
                    {
                        Comment2 comment = ReadComment(reader);
                        list.Add(comment);
                    }
                }
                if (reader.Depth <= depth) break;
            }
            reader.MoveToElement();
            return list;
        }

        /// <summary>
        /// Attributes are read first: ref becomes Address through CellRange.i, authorId becomes
        /// Index, shapeId becomes Order and uid is stored in Text. An authorId or shapeId that is
        /// not an integer makes ReadContentAsInt throw.
        /// </summary>
        static Comment2 ReadComment(XmlReader reader)
        {
            Comment2 comment = new Comment2();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return comment;
            }
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "ref":
                        comment.Address = CellRange.i(reader.ReadContentAsString());
                        break;
                    case "authorId":
                        comment.Index = reader.ReadContentAsInt();
                        break;
                    case "shapeId":
                        comment.Order = reader.ReadContentAsInt();
                        break;
                    case "uid":
                        comment.Text = reader.ReadContentAsString();
                        break;
                }
            }

            // MoveToElement returns from the last attribute to the element node, so IsEmptyElement
            // reports on the comment element itself.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return comment;
            }
            int depth = reader.Depth;

            // Every element below the comment is visited, so t and r elements are found inside a
            // wrapping text element as well.
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "t":
                            {
                                RichTextRun run = new RichTextRun();
                                // A null font marks the run as unstyled, so Read can fill in the
                                // default font later.
                                run.noj = null;
                                run.naq = reader.ReadElementContentAsString();
                                comment.Runs.Add(run);
                            }
                            break;
                        case "r":
                            comment.Runs.Add(SharedStringsReader.ReadRichRunText(reader));
                            break;
                    }
                }
                if (reader.Depth <= depth) break;
            }
            reader.MoveToElement();
            return comment;
        }

        /// <summary>
        /// Kept comments are renumbered against a list of distinct author names. For authors [A,
        /// tc={…}, A] and comments with authorId 0, 1 and 2, the first and third are kept with
        /// Index 0, the second is dropped, and Strings becomes [A]. An authorId outside the authors
        /// list also drops the comment.
        /// </summary>
        public static void AssignAuthors(CommentCollection comments, List<string> authors, List<Comment2> commentList)
        {
            List<string> list = new List<string>();
            foreach (Comment2 item in commentList)
            {
                if (item.Index >= 0 && item.Index < authors.Count && !IsThreadedCommentId(authors[item.Index]))
                {
                    string text = authors[item.Index];
                    if (!list.Contains(text))
                    {
                        list.Add(text);
                    }
                    item.Index = list.IndexOf(text);
                    comments.Add(item);
                }
            }
            comments.Strings = list;
        }

        /// <summary>
        /// The pattern is not anchored, so it matches anywhere in the name: tc={ followed by hex
        /// groups of 8, 4, 4, 4 and 12 digits joined by hyphens and then a closing brace, as in
        /// tc={01234567-89ab-cdef-0123-456789abcdef}.
        /// </summary>
        public static bool IsThreadedCommentId(string author)
        {
            return Regex.IsMatch(author, "((tc=\\{)[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}?)(})");
        }
    }
}
