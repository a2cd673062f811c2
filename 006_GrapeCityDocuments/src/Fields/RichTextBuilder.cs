/*
 * Parses the code of a field part into a name and a list of segments. FieldRangeConverter copies
 * the code into a temporary paragraph, walks its markers and hands runs, text, breaks, shapes and
 * nested fields to a RichTextBuilder. The builder tokenizes the characters with a single mode
 * value (none, field, escape, quoted) and keeps pending text in WriterState.Sink. The first
 * committed token becomes the part's Name, and later tokens go straight into the part's Elements
 * as RichTextSegment or CharSegment entries. WalkRange must end with Flush so the last token is
 * committed, and Convert clears the temporary body afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class RichTextBuilder
    {
        /// <summary>
        /// Same list object as the part's Elements, so each segment added here lands directly on
        /// the part.
        /// </summary>
        List<IKindOwner> segments;
        /// <summary>
        /// Run in buffer that receives flushed text; it is set to null after each commit and after
        /// a nested field copy, so the next content starts a new run.
        /// </summary>
        Run currentRun;
        /// <summary>
        /// Last content passed to EnsureRun, kept so Flush can open a run for trailing text when
        /// none is open.
        /// </summary>
        ContentObject lastContent;

        IDocumentPart fieldPart;

        #region state

        readonly WriterState state;

        #endregion

        /// <summary>
        /// Rich text of the token being built; each Commit replaces it with a fresh instance, so
        /// every RichTextSegment keeps its own buffer.
        /// </summary>
        InlineRichText buffer;

        public RichTextBuilder(IDocumentPart field)
        {
            fieldPart = field;
            segments = field.Elements;
            // Clears the part's existing elements, so the parsed segments replace them instead of
            // being added after them.
            segments.Clear();
            buffer = new InlineRichText(field.Document);
            state = new WriterState();
        }

        #region 內容

        /// <summary>
        /// Inside quotes a break is kept, and pending text is flushed into the current run first so
        /// the break comes after it; outside quotes a break acts like a space separator.
        /// </summary>
        public void WriteBreak(Break breakItem)
        {
            if (state.InQuoted)
            {
                this.EnsureRun(breakItem);
                state.Sink.FlushTo(currentRun);
                currentRun.AddBreak();
            }
            else this.WriteChar(' ');
        }

        /// <summary>
        /// 新增解析後字元
        /// </summary>
        public void WriteChar(char ch)
        {
            switch (ch)
            {
                // Inside quotes a space is literal text. Outside quotes it commits the pending
                // token when in escape or field mode or when Sink.d is false; otherwise it is
                // dropped.
                case ' ':
                    {
                        if (state.InQuoted) state.Sink.AppendChar(' ');
                        else
                        {
                            if (state.InEscape || state.InField || !state.Sink.d) this.Commit();
                        }
                    }
                    break;
                case '\\':
                    {
                        if (state.InQuoted) state.Sink.AppendChar(ch);
                        else
                        {
                            // A backslash right after another one only leaves escape mode and
                            // appends nothing.
                            if (state.InEscape) state.InEscape = false;
                            else
                            {
                                // The pending token is committed first unless in field mode;
                                // setting InEscape then replaces any field mode, because the modes
                                // share one value.
                                if (!state.InField) this.Commit();
                                state.InEscape = true;
                            }
                        }
                    }
                    break;
                // All five quote characters toggle quoting, and any of them can close a quote
                // opened by another, e.g. «abc" reads as the single quoted token abc.
                case '"':
                case '«':
                case '»':
                case '“':
                case '”':
                    {
                        // Right after a backslash, a quote character commits the pending token
                        // instead of opening a quote.
                        if (state.InEscape)
                        {
                            if (state.InQuoted) state.Sink.AppendChar(ch);
                            else this.Commit();
                        }
                        else
                        {
                            // A quote that follows a switch letter first commits that letter as
                            // its own segment.
                            if (state.InField) this.Commit();
                            state.InQuoted = !state.InQuoted;
                            // Closing a quote commits its text as one token, so a quoted value
                            // that contains spaces stays whole.
                            if (!state.InQuoted) this.Commit();
                        }
                    }
                    break;
                default:
                    this.AddChar(ch);
                    break;
            }
        }

        /// <summary>
        /// When action is given it runs after ch is appended, so a nested field's content is
        /// copied into the buffer while '\0' only marks the position.
        /// </summary>
        void AddChar(char ch, Action action = null)
        {
            // In field mode the next character first commits the pending switch as a CharSegment,
            // then goes into a new token.
            if (state.InField) this.Commit();
            if (state.InEscape)
            {
                state.InEscape = false;
                // After an escape, field mode starts only when Sink.d is true; otherwise the
                // character is appended as ordinary text.
                if (state.Sink.d) state.InField = true;
            }
            state.Sink.AppendChar(ch);
            if (action != null) action();
        }

        /// <summary>
        /// Each character goes through WriteChar; EnsureRun creates a run only on the first
        /// character, so a run exists in the buffer before any flush.
        /// </summary>
        void WriteText(ContentObject content, string text)
        {
            string value = text;

            foreach (var ch in value)
            {
                this.EnsureRun(content);
                this.WriteChar(ch);
            }
        }

        /// <summary>
        /// Appends '\0' to the pending text and copies the whole nested field into the buffer, then
        /// drops currentRun so following text goes into a new run after the copy.
        /// </summary>
        public void CopyComplexField(ComplexField complexField)
        {
            this.AddChar('\0', () => complexField.GetRange().CopyTo(buffer.ContentBody, InsertLocation.End, FormattingCopyStrategy.Copy));
            currentRun = null;
        }

        /// <summary>
        /// Same steps as CopyComplexField, for a simple field.
        /// </summary>
        public void CopySimpleField(SimpleField simpleField)
        {
            this.AddChar('\0', () => simpleField.GetRange().CopyTo(buffer.ContentBody, InsertLocation.End, FormattingCopyStrategy.Copy));
            currentRun = null;
        }

        public void WriteFieldCode(FieldCode fieldCode) => this.WriteText(fieldCode, fieldCode.Value);

        /// <summary>
        /// A run is opened for any shape, but only inline shapes are copied into it; other wrap
        /// types are skipped.
        /// </summary>
        public void WriteShape(ShapeBase shape)
        {
            this.EnsureRun(shape);
            if (shape.WrapFormat.Type == WrapType.Inline)
            {
                shape.GetRange().CopyTo(currentRun.GetRange(), InsertLocation.End, FormattingCopyStrategy.Copy);
            }
        }

        /// <summary>
        /// Pending text is flushed into the previous run before a new run is started, so earlier
        /// text stays in the earlier run; in field mode it stays pending.
        /// </summary>
        public void WriteRun(Run run)
        {
            if (currentRun != null && !state.InField) state.Sink.FlushTo(currentRun);
            currentRun = buffer.ContentBody.Paragraphs.First.AddRun();
            run.Font.dr_.ai(currentRun.Font.dr_);
        }

        /// <summary>
        /// Returns at once when a run is open, and the font step is skipped for simple fields.
        /// </summary>
        void EnsureRun(ContentObject content)
        {
            if (currentRun != null) return;
            currentRun = buffer.ContentBody.Paragraphs.First.AddRun();
            lastContent = content;
            if (!(content is SimpleField)) content.a<Run>().Font.dr_.ai(currentRun.Font.dr_);
        }

        #endregion

        /// <summary>
        /// 新增結果
        /// </summary>
        void Commit()
        {
            //不存在設定值
            if (!state.Done)
            {
                // The first commit turns the buffer's text into the field name and adds nothing to
                // segments.
                state.Sink.FlushTo(currentRun);
                fieldPart.Name = buffer.Text;
                buffer.Clear();
                state.Done = true;
            }
            else if (state.InField) segments.Add(new CharSegment(state.Sink.c[0]));
            else if (!state.Sink.d)
            {
                // A plain token is flushed and stored together with its buffer; when Sink.d is
                // true nothing is added.
                state.Sink.FlushTo(currentRun);
                segments.Add(new RichTextSegment(buffer));
            }
            // A new buffer is needed because the old one now belongs to the segment. Reset clears
            // the mode and the sink but keeps Done, so only the first token ever becomes the name.
            buffer = new InlineRichText(fieldPart.Document);
            currentRun = null;
            state.Reset();
        }

        /// <summary>
        /// 完成解析
        /// </summary>
        public void Flush()
        {
            // Opens a run from lastContent when no run is open but trailing text may be pending,
            // so FlushTo has a target before the final commit.
            if (!state.Sink.d && currentRun == null && lastContent != null) this.EnsureRun(lastContent);
            this.Commit();
        }

        /// <summary>
        /// 替換掃描器狀態
        /// </summary>
        internal class WriterState
        {
            /// <summary>
            /// 目前解析位置
            /// </summary>
            WriterMode mode;

            /// <summary>
            /// Set by the first Commit; Reset never clears it.
            /// </summary>
            bool done;

            FieldTextBuilder sink = new FieldTextBuilder();

            public WriterState() => this.Reset();

            /// <summary>
            /// 設值完成
            /// </summary>
            /// <remarks>
            /// 用於區隔結果與改動參數。
            /// </remarks>
            public bool Done
            {
                get => this.done;
                set => this.done = value;
            }

            /// <summary>
            /// 文字轉譯中
            /// </summary>
            public bool InField
            {
                // The three flags share one mode value, so they are mutually exclusive, and
                // setting any of them to false returns to None even if another mode was active.
                get => this.mode == WriterMode.Field;
                set => this.mode = value ? WriterMode.Field : WriterMode.None;
            }

            /// <summary>
            /// 字串中
            /// </summary>
            public bool InQuoted
            {
                get => this.mode == WriterMode.Quoted;
                set => this.mode = value ? WriterMode.Quoted : WriterMode.None;
            }

            /// <summary>
            /// 取消轉譯中
            /// </summary>
            public bool InEscape
            {
                get => this.mode == WriterMode.Escape;
                set => this.mode = value ? WriterMode.Escape : WriterMode.None;
            }

            /// <summary>
            /// 目前解析文字
            /// </summary>
            public FieldTextBuilder Sink
            {
                get => this.sink;
                private set => this.sink = value;
            }

            /// <summary>
            /// Sets the mode to None through InField and resets the sink; Done is left unchanged.
            /// </summary>
            public void Reset()
            {
                this.InField = false;
                this.Sink.Reset();
            }

            /// <summary>
            /// 掃描狀態
            /// </summary>
            enum WriterMode
            {
                None,
                Field,
                Escape,
                Quoted,
            }
        }

        /// <summary>
        /// 解析器
        /// </summary>
        internal class FieldRangeConverter
        {
            readonly RichTextBuilder builder;

            public FieldRangeConverter(IDocumentPart part) => builder = new RichTextBuilder(part);

            #region 來源節點

            /// <summary>
            /// 複製為段落結構
            /// </summary>
            Paragraph CreateCodeParagraph(IDocumentPart part)
            {
                // Builds a separate body holding one paragraph with the part's Code text, which
                // WalkRange then parses as a whole.
                Body body = new Body(part.Document, BodyType.Main, this);
                return body.AddParagraph(part.Code);
            }

            /// <summary>
            /// 複製至段落結構
            /// </summary>
            Paragraph CopyToParagraph(ComplexField complexField)
            {
                // Copies the complex field into a temporary body and flattens it to one paragraph:
                // tables are deleted, content controls are unwrapped, and later paragraphs are
                // merged into the first.
                RangeBase range = complexField.GetRange();

                Body body = new Body(range.Document, BodyType.Main, this);

                ContentObject container = CopyService.c(range);

                //複製至表格，若有則刪除補齊成段落
                if (container == null || container.bu == ContentKind.e)
                {
                    // When CopyService.c returns null or content whose bu is ContentKind.e, the
                    // range goes straight into the body; otherwise it goes into a new empty
                    // paragraph.
                    range.CopyTo(body, InsertLocation.End, FormattingCopyStrategy.Copy);
                }
                else
                {
                    range.CopyTo(body.AddParagraph().GetRange(), InsertLocation.End, FormattingCopyStrategy.Copy);
                }
                while (body.Tables.Count > 0) body.Tables.First.Delete();

                //複製至內容控制項，若有則刪除補齊成段落
                ContentControl control;
                Marker start;
                Marker end;
                RangeBase inner;
                // Each pass moves one control's inner content before it and deletes the control,
                // so the loop ends once no controls remain.
                while (body.ContentControls.Count > 0)
                {
                    control = body.ContentControls.First;
                    // The content's start marker is skipped with Next; when that already equals
                    // the end marker there is nothing to move and the control is only deleted.
                    start = control.Content.GetRange().Start.Next;
                    end = control.Content.GetRange().End;
                    //需排除空白與只有\n時的狀況
                    if (start != end)
                    {
                        // End steps back one marker so the content's own end marker is not moved.
                        end = end.Previous;
                        inner = new RangeBase(control.ParentBody, start, end);
                        inner.MoveTo(control.GetRange(), InsertLocation.Before, FormattingCopyStrategy.Copy);
                    }
                    control.Delete();
                }

                //複製至當前，將所有段落結構集合至單一段落結構以便剖析
                var queue = new Queue<Paragraph>(body.GetChildren<Paragraph>());

                //佇列取段落
                Paragraph first = queue.Dequeue();
                // Each later paragraph is merged into the first with a space run before it, so
                // line breaks turn into token separators; merging stops at the first paragraph for
                // which first.h returns false.
                while (queue.Any())
                {
                    //將後續段落合併至第一個段落
                    Paragraph next = queue.Dequeue();
                    if (!first.h(next)) break;

                    //附加段落成員
                    first.AddRun(" ");
                    first.g(next);
                }
                return first;
            }

            #endregion

            public void Convert(IDocumentPart part)
            {
                // Style, formatting and elements are cleared before parsing, so the results
                // replace earlier ones instead of being added to them.
                part.Style.Clear();
                part.Formatting.Clear();
                part.Elements.Clear();
                Paragraph paragraph = null;
                try
                {
                    if (part is ComplexField complexField)
                    {
                        paragraph = this.CopyToParagraph(complexField);

                        // WalkRange works on the copy's first complex field, so its code range and
                        // the nested == part check refer to the copied field, not the original.
                        ComplexField copy = paragraph.GetRange().ComplexFields.First;

                        this.WalkRange(copy, copy.GetCodeRange());
                    }
                    else
                    {
                        paragraph = this.CreateCodeParagraph(part);
                        this.WalkRange(part, paragraph.GetRange());
                    }
                }
                finally
                {
                    // The temporary body is cleared even when parsing throws.
                    if (paragraph != null) paragraph.ParentBody.Clear();
                }
            }

            /// <summary>
            ///掃描欄位內容，依不同類型組合欄位
            /// </summary>
            internal void WalkRange(IDocumentPart part, RangeBase range)
            {
                // Visits markers from range.Start up to range.End, or until Next gives null.
                Marker marker = range.Start;
                while (marker != range.End)
                {
                    if (marker == null) break;

                    ContentObject content = marker.Content;
                    // End markers of content that is not a Whole marker are skipped, so each run,
                    // text or field code is handled once, at its start.
                    if (content == null || marker.Type != GrapeCity.Documents.Word.MarkerType.Whole && marker == content.End) marker = marker.Next;
                    else
                    {
                        ContentKind kind = content.bu;
                        switch (kind)
                        {
                            case ContentKind.a:
                            case ContentKind.b:
                            case ContentKind.c:
                            case ContentKind.d:
                            case ContentKind.p:
                                // A shape is written once and the walk jumps to its end, skipping
                                // its inner content.
                                builder.WriteShape(content as ShapeBase);
                                marker = content.End;
                                break;
                            case ContentKind.k:
                                builder.WriteBreak(content as Break);
                                break;
                            case ContentKind.h:
                                Run run = content as Run;
                                builder.WriteRun(run);
                                break;
                            case ContentKind.o:
                                ComplexField nested = ((FieldCode)content).Field;
                                // Code belonging to the field being converted is parsed as text;
                                // code of a nested field instead copies the whole nested field,
                                // and the walk resumes after that field's end.
                                if (nested == part) builder.WriteFieldCode(content as FieldCode);
                                else
                                {
                                    builder.CopyComplexField(nested);
                                    //略過轉譯過的集合
                                    marker = nested.GetRange().End;
                                }
                                break;
                            case ContentKind.i:
                                builder.WriteText(content, (content as Text).Value);
                                break;
                        }
                        // Every case, unknown kinds included, advances one marker here; after a
                        // jump this moves past the end marker that was jumped to.
                        marker = marker.Next;
                    }
                }
                // Commits the last token, which no separator has ended.
                builder.Flush();
            }
        }
    }
}
