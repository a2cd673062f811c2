/*
 * Reads a sheet's comments part into its CommentSheet with a forward-only XmlReader. Authors and
 * comment entries are parsed separately, then combined so that only comments with a valid,
 * non-threaded author are kept, and author ids are renumbered against a compact author list. Each
 * reader method notes the depth of its start element and reads until the depth falls back to it,
 * which leaves the caller on the child's end element. After parsing, text runs without a font take
 * the first entry of the workbook's Borders table, or stay null when that table is empty.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    internal class CommentsPartReader
    {
        public static void ReadComments(IPackageEntry part, Worksheet2 sheet, IPackage package)
        {
            var comments = (sheet.CellComments as CommentSheet);

            using (XmlReader reader = XmlReader.Create(part.Open()))
            {
                reader.MoveToContent();
                comments.Comments = ReadCommentList(reader);

                FontInfo2 standardThemeClrScheme = null;
                // Runs left without a font, such as the plain t runs, fall back to this first
                // Borders entry.
                if (sheet.Book.Events.sr.Borders.Length > 0)
                {
                    standardThemeClrScheme = sheet.Book.Events.sr.Borders[0];
                }

                using (var enumerator = comments.Comments.GetComments())
                {
                    while (enumerator.MoveNext())
                    {
                        // Runs that already carry a font are left unchanged.
                        foreach (var richtext in ((LegacyComment)enumerator.Current).l)
                        {
                            if (richtext.nas == null)
                            {
                                richtext.nas = standardThemeClrScheme;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty collection for a self-closing root, with or without attributes;
        /// otherwise it collects the authors and commentList children and passes both to
        /// BuildCommentList. A missing child leaves its list empty, so a part without commentList
        /// adds no comments.
        /// </summary>
        private static CommentCollection ReadCommentList(XmlReader reader)
        {
            var commentContainer = new CommentCollection();

            //"/>の場合、<commentList />の場合は処理しない
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return commentContainer;
            }
            if (reader.IsEmptyElement)
            {
                return commentContainer;
            }
            var authors = new List<string>();
            var comments = new List<LegacyComment>();

            int startingDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.Depth <= startingDepth)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "authors":
                            authors = ReadAuthors(reader);
                            break;

                        case "commentList":
                            comments = ReadCommentEntries(reader);
                            break;
                    }
                }

                // Checked again after a child reader has moved the stream, so the loop stops once
                // the root element has closed.
                if (reader.Depth <= startingDepth)
                {
                    break;
                }
            }

            reader.MoveToElement();

            BuildCommentList(commentContainer, authors, comments);
            return commentContainer;
        }

        /// <summary>
        /// Commentのauthorsの抽出
        /// </summary>
        private static List<string> ReadAuthors(XmlReader reader)
        {
            var authors = new List<string>();

            //"/>の場合、<authors />の場合は処理しない
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return authors;
            }
            if (reader.IsEmptyElement)
            {
                return authors;
            }
            // <authors />のみ取得
            int startingDepth = reader.Depth;
            // ReadElementContentAsString leaves the reader on the node after the author's end tag,
            // so moved skips the next Read; without it the second of two adjacent author elements
            // would be lost.
            bool moved = false;
            while (moved || reader.Read())
            {
                moved = false;
                if (reader.Depth <= startingDepth)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "author")
                {
                    authors.Add(reader.ReadElementContentAsString());
                    moved = true;
                }

                if (reader.Depth <= startingDepth)
                {
                    break;
                }
            }

            reader.MoveToElement();

            return authors;
        }

        /// <summary>
        /// Commentの抽出
        /// </summary>
        private static List<LegacyComment> ReadCommentEntries(XmlReader reader)
        {
            var comments = new List<LegacyComment>();

            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return comments;
            }
            if (reader.IsEmptyElement)
            {
                return comments;
            }
            // <comment />のみ取得
            int startingDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.Depth <= startingDepth)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "comment")
                {
                    var comment = ReadComment(reader);
                    comments.Add(comment);
                }
                if (reader.Depth <= startingDepth)
                {
                    break;
                }
            }

            reader.MoveToElement();

            return comments;
        }

        /// <summary>
        /// Reads the ref, authorId, shapeId and uid attributes, then the text: r children become
        /// rich runs through SharedStringsReader.ReadRichTextRun and t children become plain runs.
        /// ReadContentAsInt throws when authorId or shapeId is not an integer.
        /// </summary>
        private static LegacyComment ReadComment(XmlReader reader)
        {
            var comment = new LegacyComment();

            //"/>の場合、<comment/>の場合は処理しない
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return comment;
            }

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "ref":
                        {
                            comment.h = CellRange5.Parse(reader.ReadContentAsString());
                            break;
                        }
                    case "authorId":
                        {
                            comment.i = reader.ReadContentAsInt();
                            break;
                        }
                    case "shapeId":
                        {
                            comment.ShapeId = reader.ReadContentAsInt();
                            break;
                        }
                    case "uid":
                        {
                            comment.j = reader.ReadContentAsString();
                            break;
                        }
                }
            }
            // Returns to the element before IsEmptyElement is tested, because that property is
            // false while the reader is on an attribute.
            reader.MoveToElement();

            if (reader.IsEmptyElement)
            {
                return comment;
            }

            int startingDepth2 = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= startingDepth2)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.LocalName == "r")
                    {
                        comment.l.Add(SharedStringsReader.ReadRichTextRun(reader));
                    }
                    else if (reader.LocalName == "t")
                    {
                        var p = new FontRun();
                        // A null font marks the run for the default font that ReadComments assigns
                        // afterwards.
                        p.nas = null;
                        p.Text = reader.ReadElementContentAsString();
                        comment.l.Add(p);
                    }
                }
                if (reader.Depth <= startingDepth2)
                {
                    break;
                }
            }

            reader.MoveToElement();

            return comment;
        }

        /// <summary>
        /// Keeps a comment only if its authorId indexes authors and that name is not a
        /// threaded-comment tag, and renumbers it against a list holding only the authors actually
        /// used, in first-use order. Example: authors [Ann, tc={...}, Bob] and comments with ids 2,
        /// 0, 1, 5 keep the first two as Bob 0 and Ann 1, drop the tag and the out-of-range id, and
        /// Strings becomes [Bob, Ann].
        /// </summary>
        public static void BuildCommentList(CommentCollection commentContainer, List<string> authors, List<LegacyComment> comments)
        {
            var tAuthorContainerEnglishWithIndex = new List<string>();

            foreach (var comment in comments)
            {
                if (comment.i >= 0 && comment.i < authors.Count && IsThreadedCommentGuid(authors[comment.i]) == false)
                {
                    var ckz = authors[comment.i];

                    // Repeated author names share a single index.
                    if (!tAuthorContainerEnglishWithIndex.Contains(ckz))
                    {
                        tAuthorContainerEnglishWithIndex.Add(ckz);
                    }

                    comment.i = tAuthorContainerEnglishWithIndex.IndexOf(ckz);

                    commentContainer.Add(comment);
                }
            }

            commentContainer.Strings = tAuthorContainerEnglishWithIndex;
        }

        /// <summary>無視するauthor名</summary>
        public static bool IsThreadedCommentGuid(string authorName)
        {
            // True when the name contains, anywhere, tc={ followed by hex groups of 8, 4, 4, 4 and
            // 12 digits and a closing brace.
            if (Regex.IsMatch(authorName, @"((tc=\{)[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}?)(})") == true)
            {
                return true;
            }

            return false;
        }
    }
}
