/*
 * Reads a sheet's threaded-comments part into CommentThread objects held by the sheet's Sparklines
 * collection. ReadComments walks each threadedComment element. ReadComment takes ids, author, time
 * and resolved state from attributes, and takes text, mentions and hyperlinks from child elements
 * through ReadMentions and ReadLinks. A comment with no parent id becomes a top-level thread,
 * while one with a parent id is appended to the replies of the comment found under that id, so
 * parents must come first in the part. Each reader bounds its loop by the depth of the element it
 * started on.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// import threaded comments data from xlsx
    /// </summary>
    internal class ThreadedCommentReader
    {
        public static void LoadThreadedComments(IPackageEntry item, Worksheet2 sheet, IPackage package)
        {
            using (var reader = XmlReader.Create(item.Open()))
            {
                // Skips the declaration and leading whitespace, so ReadComments starts on the root
                // element.
                reader.MoveToContent();

                ReadComments(reader, sheet);
            }
        }

        /// <summary>
        /// 读取备注列表 
        /// </summary>
        private static void ReadComments(XmlReader reader, Worksheet2 sheet)
        {
            //根节点 threadedComments
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return;

            // Together with the check above, any empty root returns, with or without attributes.
            if (reader.IsEmptyElement)
                return;

            var count = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= count)
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                    if (reader.LocalName.Equals("threadedComment"))
                    {
                        // ReadComment leaves the reader on the comment's end tag, or on the
                        // element itself when it is empty, so the next Read resumes at the
                        // following sibling.
                        var iComment = ReadComment(reader);
                        // Title holds the parent id. When it is set, the parent is looked up among
                        // comments already added, so a reply that comes before its parent cannot
                        // be attached.
                        if (iComment.Title == null)
                        {
                            ((IThreadedCommentSheet)sheet.Sparklines).Add(iComment);
                        }
                        else
                        {
                            sheet.Sparklines.FindComment(iComment.Title).Replies.Add(iComment);
                        }
                    }

                // Checked again because ReadComment moves the reader; once it is back at root
                // depth, the list is finished.
                if (reader.Depth <= count)
                    break;
            }

            reader.MoveToElement();
        }

        /// <summary>
        /// 读取备注内容
        /// </summary>
        private static CommentThread ReadComment(XmlReader reader)
        {
            CommentThread iComment = new CommentThread();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return iComment;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "ref"://a1
                        // ref holds a cell address such as "B3", which is parsed into Range.
                        iComment.Range = CellRange5.Parse(reader.ReadContentAsString());
                        break;
                    case "dT":
                        // Convert.ToDateTime uses the current culture and throws FormatException
                        // on text it cannot read.
                        iComment.Timestamp = Convert.ToDateTime(reader.ReadContentAsString());
                        break;
                    case "personId":
                        var personId = reader.ReadContentAsString();
                        // Drops the first and last character, so "{X}" gives "X". A value shorter
                        // than two characters makes Substring throw ArgumentOutOfRangeException.
                        // id and parentId are handled the same way.
                        iComment.Author = personId.Substring(1, personId.Length - 2);
                        break;
                    case "id":
                        var id = reader.ReadContentAsString();
                        iComment.Id = id.Substring(1, id.Length - 2);
                        break;
                    case "parentId":
                        var parentId = reader.ReadContentAsString();
                        iComment.Title = parentId.Substring(1, parentId.Length - 2);
                        break;
                    case "done":
                        // Only the exact text "1" marks the thread resolved; "true" leaves it
                        // unresolved.
                        iComment.IsResolved = reader.ReadContentAsString().Equals("1");
                        break;
                    default:
                        break;
                }
            }
            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return iComment;

            string text = null;
            List<MentionRange> mentions = new List<MentionRange>();
            List<LinkRange> links = new List<LinkRange>();
            var count = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= count)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "text":
                            // Steps from the text element onto its text node before reading the
                            // content.
                            reader.Read();
                            text = reader.ReadContentAsString();
                            break;
                        case "mentions":
                            ReadMentions(reader, mentions);
                            break;
                        case "extLst":
                            // The extension list's checkSum text becomes Metadata, while its
                            // hyperlinks fill the links list.
                            iComment.Metadata = ReadLinks(reader, links);
                            break;
                    }

                    // If a child reader left the reader at or above the comment's depth, the
                    // comment is complete.
                    if (reader.Depth <= count)
                        break;
                }
            }

            if (text != null)
            {
                iComment.Text = text;
                //根据超链接的偏移修改偏移结果  只支持值替换[比如:实际值=http://www.baidu.com对应文本值替换=百度]
                foreach (var item in links)
                {
                    // A link whose Url is still empty takes the span of the comment text it
                    // covers. With text "see docs", Start 4 and Length 4 give "docs", while a span
                    // outside the text leaves Url empty.
                    if (string.IsNullOrEmpty(item.Url) && item.Start >= 0 && item.Length > 0 && item.Start + item.Length <= text.Length)
                        item.Url = text.Substring(item.Start, item.Length);
                }
            }
            //公共弹出数据
            if (mentions.Count > 0)
                iComment.Mentions = mentions;
            //超链接
            if (links.Count > 0)
                iComment.Links = links;

            reader.MoveToElement();
            return iComment;
        }

        /// <summary>
        /// 读取提示消息
        /// </summary>
        private static void ReadMentions(XmlReader reader, List<MentionRange> mentions)
        {
            if (reader.IsEmptyElement)
                return;

            var count = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= count)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                    if (reader.LocalName.Equals("mention"))
                    {
                        //公共消息结构体
                        var mention = new MentionRange();
                        //公共属性
                        while (reader.MoveToNextAttribute())
                        {
                            switch (reader.LocalName)
                            {
                                // Strips the first and last character, as for the comment ids.
                                case "mentionpersonId":
                                    var personId = reader.ReadContentAsString();
                                    mention.Name = personId.Substring(1, personId.Length - 2);
                                    break;
                                case "mentionId":
                                    var id = reader.ReadContentAsString();
                                    mention.Id = id.Substring(1, id.Length - 2);
                                    break;
                                case "startIndex":
                                    // ReadContentAsInt throws on text that is not an integer.
                                    mention.Start = reader.ReadContentAsInt();
                                    break;
                                case "length":
                                    mention.Length = reader.ReadContentAsInt();
                                    break;
                                default:
                                    break;
                            }
                        }
                        mentions.Add(mention);
                        reader.MoveToElement();
                    }
            }
            reader.MoveToElement();
        }

        /// <summary>
        /// 读取链接
        /// </summary>
        private static string ReadLinks(XmlReader reader, List<LinkRange> links)
        {
            string text = null;
            if (reader.IsEmptyElement)
                return text;

            var count = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= count)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                    if (reader.LocalName.Equals("hyperlink"))
                    {
                        //超链接消息结构体
                        var linkInfo = new LinkRange();
                        while (reader.MoveToNextAttribute())
                        {
                            switch (reader.LocalName)
                            {
                                case "url":
                                    // The url attribute is stored in Text; the span goes into
                                    // Start and Length.
                                    linkInfo.Text = reader.ReadContentAsString();
                                    break;
                                case "startIndex":
                                    linkInfo.Start = reader.ReadContentAsInt();
                                    break;
                                case "length":
                                    linkInfo.Length = reader.ReadContentAsInt();
                                    break;
                                default:
                                    break;
                            }
                        }
                        links.Add(linkInfo);
                        reader.MoveToElement();
                    }
                    else if (reader.LocalName.Equals("checkSum"))
                    {
                        // Steps onto the text node inside the checkSum element before reading its
                        // content.
                        if (!reader.IsEmptyElement)
                        {
                            reader.Read();
                            text = reader.ReadContentAsString();
                        }
                    }
            }
            reader.MoveToElement();
            // Returns the checkSum text, or null when the list is empty or has no non-empty
            // checkSum.
            return text;
        }
    }
}
