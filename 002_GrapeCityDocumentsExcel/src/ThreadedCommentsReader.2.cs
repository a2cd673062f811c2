/*
 * Turns a JSON document of threaded comments into CommentThread objects on a worksheet. Read opens
 * the stream and finds the ThreadedComments object under the root. ReadThreadedComments then
 * builds one CommentThread per entry through ReadComment, which uses ReadMentions and
 * ReadExtensions to gather mention and hyperlink ranges into the private MentionInfo and
 * HyperlinkInfo holders. Once every entry is read, threads are indexed by Id. Each thread without
 * a Title is added to worksheet.Sparklines, and each one with a Title goes into the Replies of the
 * thread whose Id matches it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel.Reader;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A class which is used for converting xlsxml data into 
    /// internal spread objects, like threaded comments.
    /// </summary>
    internal class ThreadedCommentsReader : JsonConverterBase
    {
        readonly Worksheet2 worksheet;

        #region ctor

        /// <summary>
        /// Keeps the worksheet that receives the threads and passes the load options to the base
        /// class field a.
        /// </summary>
        public ThreadedCommentsReader( Worksheet2 workbook, LoadOptions bindingPath )
        {
            worksheet = workbook;
            base.a = bindingPath;
        }

        #endregion

        /// <summary>
        /// The reader is disposed when the block ends. If the root is not a JsonObject or has no
        /// ThreadedComments object, nothing is added to the worksheet.
        /// </summary>
        public override void Read(Stream stream)
        {
            using (JsonReader2 reader = JsonReaderFactory.a( stream ))
            {
                reader.nj = true;

                reader.aab();
                JsonObject rootObject = reader.aag() as JsonObject;
                if (rootObject != null)
                {
                    var threadedComments = rootObject.Entries["ThreadedComments"] as JsonObject;
                    if (threadedComments != null)
                        ReadThreadedComments(threadedComments);
                }
            }
        }

        void ReadThreadedComments(JsonObject a)
        {
            // Items that are not objects are skipped, and a missing or non-array threadedComment
            // leaves the worksheet unchanged.
            var commentArray = a.Entries["threadedComment"] as JsonArray;
            if (commentArray != null)
            {
                var list1 = new List<CommentThread>();
                foreach (var o in commentArray)
                {
                    var commentObject = o as JsonObject;
                    if (commentObject != null)
                    {
                        var c1 = ReadComment(commentObject);
                        if (c1 != null)
                            list1.Add(c1);
                    }
                }

                // Every thread is indexed before any reply is linked, so a reply listed before its
                // parent still finds it. With duplicate Ids, the later thread takes the slot.
                var dict1 = new Dictionary<string, CommentThread>();

                foreach (var c1 in list1)
                    dict1[c1.Id] = c1;

                foreach (var c1 in list1)
                {
                    // Title holds the parent id set by ReadComment, so an empty Title marks a
                    // top-level thread.
                    if (string.IsNullOrEmpty(c1.Title))
                        worksheet.Sparklines.Add(c1);
                    else
                    {
                        // A reply whose parent id matches no thread is dropped. Replies are added
                        // in document order, and a reply to a reply is attached to that reply, not
                        // to the top thread.
                        if (dict1.TryGetValue(c1.Title, out var c2))
                            c2.Replies.Add(c1);
                    }
                }
            }
        }

        /// <summary>
        /// Raw values are gathered first and converted afterwards, so the order of keys in the
        /// object does not matter. Keys match case-insensitively and unknown keys are ignored.
        /// Absent values leave the matching CommentThread properties untouched.
        /// </summary>
        CommentThread ReadComment(JsonObject a)
        {
            var c = new CommentThread();
            string refValue = null;
            string dateTime = null;
            string personId = null;
            string id = null;
            string parentId = null;
            string done = null;
            string textValue = null;
            var mentionList = new List<MentionInfo>();
            var hyperlinkList = new List<HyperlinkInfo>();
            foreach (var o in a.Entries)
            {
                string s = o.Name;
                if (s.Equals( "ref", StringComparison.OrdinalIgnoreCase ))
                    refValue = o.AsString;
                else if (s.Equals( "dT", StringComparison.OrdinalIgnoreCase ))
                    dateTime = o.AsString;
                else if (s.Equals( "personId", StringComparison.OrdinalIgnoreCase ))
                    personId = o.AsString;
                else if (s.Equals( "id", StringComparison.OrdinalIgnoreCase ))
                    id = o.AsString;
                else if (s.Equals( "parentId", StringComparison.OrdinalIgnoreCase ))
                    parentId = o.AsString;
                else if (s.Equals( "done", StringComparison.OrdinalIgnoreCase ))
                    done = o.AsString;
                else if (s.Equals( "text", StringComparison.OrdinalIgnoreCase ))
                {
                    // The text comes from the v_ entry of a nested object, and a text value that
                    // is not an object is ignored.
                    if (o.Value is JsonObject w1 && w1.Entries["v_"] is object v1)
                    {
                        textValue = v1.ToString();
                    }
                }
                else if (s.Equals( "mentions", StringComparison.OrdinalIgnoreCase ))
                {
                    if (o.Value is JsonObject w1)
                        ReadMentions( w1, mentionList );
                }
                else if (s.Equals( "extLst", StringComparison.OrdinalIgnoreCase ))
                {
                    if (o.Value is JsonObject w1)
                    {
                        // Metadata takes the checkSum text returned by ReadExtensions, which is
                        // null when none is present. The hyperlinks go into hyperlinkList for
                        // conversion below.
                        c.Metadata = ReadExtensions( w1, hyperlinkList );
                    }
                }
            }

            if (!string.IsNullOrEmpty( refValue ))
                c.Range = CellRange5.Parse( refValue );
            // DateTime.TryParse uses the current culture, and an unparseable value leaves
            // Timestamp unset instead of throwing.
            if (!string.IsNullOrEmpty( dateTime ) && DateTime.TryParse( dateTime, out var dt1 ))
                c.Timestamp = dt1;
            if (!string.IsNullOrEmpty( personId ))
                c.Author = personId;
            if (!string.IsNullOrEmpty( id ))
            {
                // Outer braces are removed, so {A1B2} becomes A1B2. parentId is trimmed the same
                // way below, so a Title can match its parent's Id in the lookup dictionary.
                if (id.StartsWith( "{" ) && id.EndsWith( "}" ))
                    id = id.Substring( 1, id.Length - 2 );
                c.Id = id;
            }

            if (!string.IsNullOrEmpty( parentId ))
            {
                if (parentId.StartsWith( "{" ) && parentId.EndsWith( "}" ))
                    parentId = parentId.Substring( 1, parentId.Length - 2 );
                c.Title = parentId;
            }

            // Only the exact string 1 marks the thread resolved. Values such as true or 0 leave
            // IsResolved at its default.
            if (done != null && done.Equals( "1" ))
                c.IsResolved = true;

            if (!string.IsNullOrEmpty( textValue ))
                c.Text = textValue;

            // Each MentionInfo is copied field by field into a MentionRange, and fields missing
            // from the JSON arrive as null or 0.
            if (mentionList.Count > 0)
            {
                var list1 = new List<MentionRange>();
                foreach (var m1 in mentionList)
                {
                    var m2 = new MentionRange();
                    m2.Name = m1.MentionPersonId;
                    m2.Id = m1.MentionId;
                    m2.Start = m1.StartIndex;
                    m2.Length = m1.Length;
                    list1.Add( m2 );
                }

                c.Mentions = list1;
            }

            if (hyperlinkList.Count > 0)
            {
                var list1 = new List<LinkRange>();
                foreach (var m1 in hyperlinkList)
                {
                    var m2 = new LinkRange();
                    // Text receives the link's url value, while Url below receives the span of
                    // comment text that the link covers.
                    m2.Text = m1.Url;
                    m2.Start = m1.StartIndex;
                    m2.Length = m1.Length;
                    // The covered text is taken only when the range lies inside the comment text.
                    // With text of length 10, start 4 and length 6 passes since 4 + 6 = 10, while
                    // length 7 leaves Url unset.
                    if (!string.IsNullOrEmpty( textValue ) && m1.StartIndex >= 0 && m1.Length > 0 &&
                        m1.StartIndex + m1.Length <= textValue.Length)
                    {
                        var text1 = textValue.Substring( m1.StartIndex, m1.Length );
                        m2.Url = text1;
                    }

                    list1.Add( m2 );
                }

                c.Links = list1;
            }

            return c;
        }

        /// <summary>
        /// Appends one MentionInfo to b for each object in the mention array, in array order, and
        /// skips non-object items.
        /// </summary>
        void ReadMentions(JsonObject a, List<MentionInfo> b)
        {
            var mentionArray = a.Entries["mention"] as JsonArray;
            if (mentionArray != null)
            {
                foreach (var o in mentionArray)
                {
                    var mentionObject = o as JsonObject;
                    if (mentionObject != null)
                    {
                        var m = new MentionInfo();
                        foreach (var o1 in mentionObject.Entries)
                        {
                            string s = o1.Name;
                            if (s.Equals( "mentionpersonId", StringComparison.OrdinalIgnoreCase ))
                            {
                                string v = o1.AsString;
                                if (!string.IsNullOrEmpty( v ))
                                {
                                    // Braces are stripped the same way as for id and parentId, and
                                    // a null or empty value is stored unchanged.
                                    if (v.StartsWith( "{" ) && v.EndsWith( "}" ))
                                        v = v.Substring( 1, v.Length - 2 );
                                }

                                m.MentionPersonId = v;
                            }
                            else if (s.Equals( "mentionId", StringComparison.OrdinalIgnoreCase ))
                            {
                                string v = o1.AsString;
                                if (!string.IsNullOrEmpty( v ))
                                {
                                    if (v.StartsWith( "{" ) && v.EndsWith( "}" ))
                                        v = v.Substring( 1, v.Length - 2 );
                                }

                                m.MentionId = v;
                            }
                            else if (s.Equals( "startIndex", StringComparison.OrdinalIgnoreCase ))
                                m.StartIndex = o1.AsInt;
                            else if (s.Equals( "length", StringComparison.OrdinalIgnoreCase ))
                                m.Length = o1.AsInt;
                        }

                        b.Add( m );
                    }
                }
            }
        }

        /// <summary>
        /// Looks only inside the ext object: its hyperlink array fills b, and the text in
        /// checkSum.v_ is returned. The result is null when ext or checkSum is absent or not an
        /// object.
        /// </summary>
        string ReadExtensions(JsonObject a, List<HyperlinkInfo> b)
        {
            string s1 = null;
            if (a.Entries["ext"] is JsonObject w1)
            {
                var hyperlinkArray = w1.Entries["hyperlink"] as JsonArray;
                if (hyperlinkArray != null)
                {
                    foreach (var o in hyperlinkArray)
                    {
                        var hyperlinkObject = o as JsonObject;
                        if (hyperlinkObject != null)
                        {
                            var l1 = new HyperlinkInfo();
                            foreach (var o1 in hyperlinkObject.Entries)
                            {
                                string s = o1.Name;
                                if (s.Equals( "url", StringComparison.OrdinalIgnoreCase ))
                                    l1.Url = o1.AsString;
                                else if (s.Equals( "startIndex", StringComparison.OrdinalIgnoreCase ))
                                    l1.StartIndex = o1.AsInt;
                                else if (s.Equals( "length", StringComparison.OrdinalIgnoreCase ))
                                    l1.Length = o1.AsInt;
                            }

                            b.Add( l1 );
                        }
                    }
                }

                // The checksum is read whether or not a hyperlink array was found.
                var checkSumObject = w1.Entries["checkSum"] as JsonObject;
                if (checkSumObject != null)
                {
                    if (checkSumObject.Entries["v_"] is object v1)
                    {
                        s1 = v1.ToString();
                    }
                }
            }

            return s1;
        }

        /// <summary>
        /// A plain holder for one mention's raw values until ReadComment converts it into a
        /// MentionRange.
        /// </summary>
        private class MentionInfo
        {
            string mentionPersonId;
            string mentionId;
            int startIndex;
            int length;

            public string MentionPersonId
            {
                get => mentionPersonId;
                set => mentionPersonId = value;
            }

            public string MentionId
            {
                get => mentionId;
                set => mentionId = value;
            }

            public int StartIndex
            {
                get => startIndex;
                set => startIndex = value;
            }

            public int Length
            {
                get => length;
                set => length = value;
            }
        }

        /// <summary>
        /// A plain holder for one hyperlink's raw values until ReadComment converts it into a
        /// LinkRange.
        /// </summary>
        private class HyperlinkInfo
        {
            string url;
            int startIndex;
            int length;

            public string Url
            {
                get => url;
                set => url = value;
            }

            public int StartIndex
            {
                get => startIndex;
                set => startIndex = value;
            }

            public int Length
            {
                get => length;
                set => length = value;
            }
        }
    }
}
