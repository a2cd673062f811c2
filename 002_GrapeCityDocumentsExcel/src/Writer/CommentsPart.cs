/*
 * Builds the legacy cell-comments part of a workbook package and serializes it to a stream.
 * WriteContent hands CommentsSerializer a root tree with an authors section followed by a
 * commentList section, both filled from the two sheets given to the constructor. The author list
 * holds the legacy author strings followed by one placeholder per threaded comment, and each
 * legacy comment points into that combined list by index. Each comment carries its cell reference,
 * an optional thread id, rich text built run by run with its font properties, and an optional
 * shape style.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Comments;

namespace GrapeCity.Documents.Excel.Writer
{
    using CommentCollection = GrapeCity.Documents.Excel.AutoIo.Comments.CommentCollection;
    using CommentStyle = GrapeCity.Documents.Excel.AutoIo.Comments.CommentStyle;
    using DataPoint = GrapeCity.Documents.Excel.AutoIo.Comments.DataPoint;
    using CommentAuthor = GrapeCity.Documents.Excel.AutoIo.Comments.CommentAuthor;

    internal class CommentsPart : ExportPart
    {
        /// <summary>
        /// Supplies the author strings and the comment items; read again on each WriteContent call,
        /// so changes made before writing show up in the output.
        /// </summary>
        private LegacyCommentsSheet legacyComments;
        /// <summary>
        /// Used only for its thread ids, which become extra author placeholders after the legacy
        /// authors.
        /// </summary>
        private CommentsSheet threadedComments;

        public CommentsPart(LegacyCommentsSheet legacyComments, CommentsSheet threadedComments)
            : base("comments")
        {
            this.legacyComments = legacyComments;
            this.threadedComments = threadedComments;
        }

        /// <summary>
        /// Marks the part as writing its own bytes through WriteContent(Stream) rather than through
        /// a JSON writer.
        /// </summary>
        public override bool IsStreamBased
        {
            get
            {
                return true;
            }
        }

        public override void WriteContent(Stream stream)
        {
            // The whole tree is rebuilt on every call, so repeated writes reflect the sheets'
            // current state.
            new AutoIo.CommentsSerializer()
            {
                Root = CreateRoot()
            }.Save(stream);
        }

        CommentsRoot CreateRoot()
        {
            return new CommentsRoot()
            {
                ElementName = "comments",
                Sections = CreateSections()
            };
        }
        IReadOnlyList<CommentSection> CreateSections()
        {
            // Authors must come before the comment list, because each comment's author index
            // refers to positions in the authors section.
            return new List<CommentSection>()
            {
                CreateAuthors(),
                CreateCommentList()
            };
        }



        /// <summary>
        /// Collects the comment author list.
        /// </summary>
        CommentSection CreateAuthors()
        {
            var authors = new List<CommentCollection>();

            // Legacy authors come first, so their positions 0..n-1 match the AuthorIndex values on
            // legacy comments; with two legacy authors and one thread, the thread's placeholder
            // lands at index 2.
            foreach (var author in legacyComments.Comments.Strings) 
            {
                authors.Add(CreateAuthor(author));
            }

            foreach (var thread in threadedComments.Comments)
            {
                authors.Add(CreateThreadedAuthor(thread.Id));
            }

            return new CommentSection()
            {
                ElementName = "authors",
                Items = authors
            };
        }

        /// <summary>
        /// Wraps one author string as a single-reply collection so the serializer emits it as an
        /// author element.
        /// </summary>
        CommentCollection CreateAuthor(string author)
        {
            var replies = new List<CommentReply>();

            replies.Add(new CommentReply()
            {
                Text = author
            });

            return new CommentCollection()
            {
                Summary = "author",
                Replies = replies
            };
        }

        CommentCollection CreateThreadedAuthor(string threadId)
        {
            var replies = new List<CommentReply>();

            // The doubled braces are escapes in the interpolated string, so a thread id of abc
            // yields the text tc={abc}.
            replies.Add(new CommentReply()
            {
                Text = $"tc={{{threadId}}}"
            });

            return new CommentCollection()
            {
                Summary = "author",

                Replies = replies
            };
        }

        CommentSection CreateCommentList()
        {
            var comments = new List<CommentCollection>();
            // Only legacy comments get a commentList entry; threaded comments appear here only
            // through the thread id set on their legacy counterpart.
            foreach (LegacyComment comment in legacyComments.Comments.Items)
            {
                comments.Add(CreateComment(comment));
            }            

            return new CommentSection()
            {
                ElementName = "commentList",
                Items = comments
            };
        }

        CommentCollection CreateComment(LegacyComment comment)
        { 
            var element = new CommentCollection()
            {
                Summary = "comment"
            };

            // Row is zero-based, so Row 4 is written as 5 after the column name; the int is
            // appended through string concatenation.
            element.Subject = CellReferenceHelper.GetColumnName(comment.Range.Column) + (comment.Range.Row + 1);

            // Index of the authors
            element.SubjectColor = ElementModel.FromInt(comment.AuthorIndex);

            // Guid of the threaded comment
            element.HeaderColor = comment.ThreadGuid == null ? null : new ElementModel { d = comment.ThreadGuid };

            // Text and style are attached after the reference and ids; CreateStyle may leave Style
            // null.
            element.Replies = CreateCommentTexts(comment);
            element.Style = CreateStyle(comment.ShapeOptions);

            return element;
        }

        /// <summary>
        /// A comment always gets exactly one reply, which holds the whole rich text as a list of
        /// runs.
        /// </summary>
        List<CommentReply> CreateCommentTexts(LegacyComment comment)
        {
            var replies = new List<CommentReply>();

            CommentReply reply = new CommentReply();
            reply.Owner = CreateText(comment.Runs);

            replies.Add(reply);

            return replies;
        }

        CommentAuthor CreateText(IList<FontRun> runs)
        {
            List<CommentRunElement> elements = new List<CommentRunElement>();

            // Null runs are skipped, so a list holding only nulls gives a text element with no
            // runs.
            for (int i = 0; i < runs.Count; i++)
            {
                if (runs[i] != null)
                {
                    elements.Add(CreateRun(runs[i]));
                }
            }

            return new CommentAuthor()
            {
                ElementName = "text",
                Runs = elements
            };
        }

        /// <summary>
        /// Wraps a run's plain text in a "t" element whose single entry carries the text.
        /// </summary>
        AutoIo.Comments.CommentThread CreateTextElement(string text)
        {
            var entries = new List<CommentEntry>();
            entries.Add(new CommentEntry() { Author = text });
            return new AutoIo.Comments.CommentThread() { ThreadId = "t", Entries = entries };
        }

        CommentRunElement CreateRun(FontRun run)
        {
            // Run properties go before the text, so each run is written as rPr followed by t.
            var parts = new List<CommentGroup>();
            parts.Add(new CommentGroup() { Thread = CreateRunProperties(run.Font) });
            parts.Add(new CommentGroup(){ Thread = CreateTextElement(run.Text) });

            return new CommentRunElement() { ElementName = "r", Parts = parts };
        }


        /// <summary>
        /// The rPr element is always created, even when the font is null and it has no entries.
        /// </summary>
        AutoIo.Comments.CommentThread CreateRunProperties(FontInfo2 font)
        {
            return new AutoIo.Comments.CommentThread() { ThreadId = "rPr", Entries = CreateFontProperties(font) };
        }

        List<CommentEntry> CreateFontProperties(FontInfo2 font)
        {
            // A missing font yields no property list at all rather than an empty one.
            if (font == null)
                return null;

            // Each property is tested on its own and appended in this fixed order; flags that are
            // off add nothing.
            var properties = new List<CommentEntry>();

            if (font.IsBold)
            {
                properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "b", Marker = new DataPoint() } });
            }

            if (font.IsItalic)
            {
                properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "i", Marker = new DataPoint() } });
            }

            if (font.Underline != UnderlineType.None)
            {
                // A single underline is written as a bare marker; any other kind carries its enum
                // name in camel case as the label.
                if (font.Underline == UnderlineType.Single)
                    properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "u", Marker = new DataPoint() } });
                else
                    properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "u", Marker = new DataPoint() { Label = VisibilityConverter.ToCamelCase(font.Underline.ToString()) } } });
            }

            // Baseline is the default and is omitted; other positions are written by their
            // camel-cased enum name.
            if (font.VerticalAlignment != ScriptPosition.Baseline)
            {
                properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "vertAlign", Marker = new DataPoint() { Label = VisibilityConverter.ToCamelCase(font.VerticalAlignment.ToString())}}});
            }

            // Zero or negative sizes are left out; the invariant format keeps a point as decimal
            // separator, so 10.5 is written as 10.5 under any culture.
            if (font.Size > 0)
            {
                properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "sz", Marker = new DataPoint() { Label = font.Size.ToString(FormatContext.Invariant)}}});
            }

            properties.Add(CreateColor(font.Color));

            if (!string.IsNullOrEmpty(font.FontName))
            {
                properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "rFont", Marker = new DataPoint() { Label = font.FontName } } });
            }

            // The 0.#### format drops trailing zeros and keeps at most four decimals, so a whole
            // number is written without a decimal point.
            if (font.Family > 0)
            {
                properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "family", Marker = new DataPoint() { Label = (font.Family).ToString("0.####", FormatContext.Invariant) } } });
            }

            if (font.Charset > 0)
            {
                properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "charset", Marker = new DataPoint() { Label = (font.Charset).ToString("0.####", FormatContext.Invariant) } } });
            }

            if (font.IsShadow)
            {
                properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "shadow", Marker = new DataPoint() } });
            }

            if (font.IsOutline)
            {
                properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "outline", Marker = new DataPoint() } });
            }

            if (font.IsCondensed)
            {
                properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "condense", Marker = new DataPoint() } });
            }

            if (font.IsExtended)
            {
                properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "extend", Marker = new DataPoint() } });
            }

            if (font.IsStrikethrough)
            {
                properties.Add(new CommentEntry() { Content = new CommentContent() { Note = "strike", Marker = new DataPoint() } });
            }

            return properties;
        }

        /// <summary>
        /// Returns null for None and Auto kinds; other kinds fill exactly one color field according
        /// to the switch.
        /// </summary>
        CommentEntry CreateColor(ThemeColor2 color)
        {
            if (color.Kind == ColorKind.None)
                return null;

            if (color.Kind == ColorKind.Auto)
                return null;

            var content = new CommentContent();
            content.Note = "color";
 
            switch (color.Kind)
            {
                case ColorKind.Index:
                    content.CaptionColor = ElementModel.FromInt(color.Value);
                    break;
                case ColorKind.RGB:
                    // A partly transparent color is blended over white per channel as 255 - a +
                    // a/255 * c; with alpha 128 a channel of 255 stays 255 and a channel of 0
                    // becomes 127, and alpha 0 turns every channel to 255.
                    int tAlpha = (color.Value >> 24) & 0xFF;
                    if (tAlpha != 255)
                    {
                        int r = (color.Value >> 16) & 0xFF;
                        int g = (color.Value >> 8) & 0xFF;
                        int b = (color.Value >> 0) & 0xFF;
                        r = (int)Math.Round(255.0 - tAlpha + (tAlpha / 255.0 * r));
                        g = (int)Math.Round(255.0 - tAlpha + (tAlpha / 255.0 * g));
                        b = (int)Math.Round(255.0 - tAlpha + (tAlpha / 255.0 * b));
                        // The alpha byte is forced to 255; since that sets the sign bit, the int
                        // is negative and ToString("X") prints all eight hex digits in two's
                        // complement, so 0x80FF0000 becomes FFFF7F7F.
                        int tArgb = (r << 16) + (g << 8) + (b << 0) + (255 << 24);
                        content.Footer = tArgb.ToString("X");
                    }
                    else
                    {
                        // A fully opaque value is written unchanged as hex.
                        content.Footer = color.Value.ToString("X");
                    }

                    break;
                case ColorKind.Theme:
                    content.FooterColor = ElementModel.FromInt(color.Value);
                    break;
                case ColorKind.Auto:
                    content.Caption = "1";
                    break;
            }

            // A zero tint is omitted; any other tint is written alongside whichever color field
            // was set above.
            if (color.Tint != 0.0)
            {
                content.TextFont = new BoxSizeInfo()
                {
                    Value = color.Tint
                };
            }

            return new CommentEntry()
            {
                Content = content
            };
        }

        CommentStyle CreateStyle(Drawing.CommentShapeOptions options)
        {
            // A comment without shape options gets no style element.
            if (options == null)
                return null;

            return new CommentStyle()
            {
                IsEnabled = options.IsEnabled,
                Opacity = options.Opacity,
                Label = options.Label,
                IsLocked = options.IsLocked,
                Priority = options.Priority
            };
        }
    }
}
