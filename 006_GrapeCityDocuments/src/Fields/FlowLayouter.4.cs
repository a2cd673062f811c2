/*
 * Lays out a list of paragraph and table items into page columns in two ways. LayoutFragments
 * handles an ordinary column: each paragraph gets page-relative margins, then becomes a
 * TextFragment whose rectangle is anchored below the previous one. LayoutColumn handles a column
 * with a flow direction (IsVerticalFlow). It converts raw blocks into items, then optionally runs
 * a measuring pass (MeasureColumnWidth with TryFitParagraph) that fixes the column's cross size.
 * After that comes a placing pass (PlaceFragments with TryMeasureParagraph and PlaceTextFragment),
 * and finally the column is either resized or aligned. Both paths carry state across items in the
 * work object: the last rectangle and fragment, the running extent, and the IsFirst/IsLast flags.
 * Both empty the item list once they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using Paragraph = GrapeCity.Documents.Text.TextLayout;

namespace GrapeCity.Documents.Fields
{
    // 論理パラメータから配置し直し
    internal partial class FlowLayouter
    {
        // ブロックを順に配置し、配置した高さを返す(配置なしは-1)
        private float LayoutFragments(List<LayoutItem2> a, ColumnMeasure b)
        {
            // The loop reads b.j as the column bounds, and b.g/b.h as the previous rectangle and
            // fragment; CreateTextFragment overwrites b.g/b.h as it goes.
            PageLayoutContext tc = b.k;
            LayoutRect tk = b.j;

            for (int ti = 0; ti < a.Count; ti++)
            {
                LayoutItem2 tr = a[ti];
                var tp = tr as ParagraphItem;
                if (tp != null)
                {
                    // パラグラフ
                    this.LayoutParagraphMargins(tp, b);
                    Paragraph tl = tp.Layout;
                    var tb = tp.AnchoredItems;
                    var ta = tl.AnchoredObjects;
                    var td = new List<ObjectRect>();
                    // Only wrap-with-text shared objects are taken out here. Each one's rectangle
                    // is copied, tagged with its source and registered through b.b, and the object
                    // is removed from AnchoredItems so it is not handled a second time as an
                    // ordinary anchored item.
                    for (int te = 0; te < ta.Count; te++)
                    {
                        var tf = ta[te];
                        if (tf.WrapWithText && tf.Object is SharedObject)
                        {
                            if (tf.ObjectRect != null)
                            {
                                var tg = new ObjectRect(tf.ObjectRect) { Tag = tf };
                                td.Add(tg);
                                b.b(tg);
                            }
                            if (tb != null)
                            {
                                tb.Remove(tf);
                            }
                        }
                    }
                    // The copied wrap rectangles go to the new fragment and are then appended to
                    // the page context, so the next paragraphs' margins and ObjectRects see them.
                    this.CreateTextFragment(b, tp).i = td;
                    tc.AppendPlaced(td);
                    continue;
                }

                var tw = tr as TableRowItem;
                if (tw != null)
                {
                    // テーブル行
                    TableFragment th = tw.Fragment;
                    // The table row is given the full column width (P1X - P0X) before positioning.
                    // If TryPositionTableFragment reports no room, the row is skipped but still
                    // cleared from the list below.
                    float tj = tk.P1X - tk.P0X;
                    bp(th, tj);
                    if (!this.TryPositionTableFragment(th, tc, tk, b.g, b.h))
                    {
                        continue;
                    }
                    // A positioned row is kept in pendingItems and its rectangle becomes both a
                    // flow obstacle in the page context and an entry in b.
                    pendingItems.Add(tw);
                    var to = new ObjectRect(th.hu_) { Tag = tw };
                    b.b(to);
                    tc.AddFlowRect(to);
                    this.AddFragmentCopy(th, b.i, tc, b.g);
                    continue;
                }

                var tx = tr as TableCellItem;
                if (tx != null)
                {
                    // 論理配置情報からテーブルの配置を作成
                    GridBounds ty = bo(b.p ?? ColorConverter.cmp, tk, b.g, b.h);
                    if (ty != null)
                    {
                        TableFragment tt = tx.Fragment;
                        bp(tt, ty.Width);
                        tt.d(tx);
                        // With no interval list, the whole bounds are used if their height reaches
                        // PaddingLeft; otherwise the cell is left unplaced.
                        if (ty.Values == null)
                        {
                            if (ty.Height >= tx.PaddingLeft)
                            {
                                this.SplitTableRows(tx, ty, tc.LayoutPage, b.i, ref b.g, ref b.h);
                            }
                        }
                        else
                        {
                            // 空き区間の中から収まる区間を探す
                            List<float> tm = ty.Values;
                            // Values is read as start/end pairs, and the first pair at least
                            // PaddingBottom long wins. For example, with Values [10, 30, 50, 200]
                            // and PaddingBottom 40, the span 20 fails and the span 150 fits, so
                            // Top=50 and Bottom=200. If no pair fits, nothing is split.
                            for (int tn = 0; tn < tm.Count; tn += 2)
                            {
                                float tq = tm[tn];
                                float tu = tm[tn + 1];
                                if (tu - tq >= tx.PaddingBottom)
                                {
                                    ty.Top = tq;
                                    ty.Bottom = tu;
                                    this.SplitTableRows(tx, ty, tc.LayoutPage, b.i, ref b.g, ref b.h);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The list is cleared whether or not every item was placed, so skipped items are
            // dropped rather than retried.
            a.Clear(); // ブロック配置完了

            LayoutRect tv = b.g;
            if (tv == null)
            {
                // -1 means nothing was placed in this column. Otherwise the result is the height
                // from the column top to the bottom of the last rectangle, e.g. P0Y 72 and P2Y 300
                // give 228.
                return -1;
            }
            return tv.P2Y - tk.P0Y;
        }

        // 作業:論理座標基準、ブロック配置前の段階
        // パラグラフ
        internal void LayoutParagraphMargins(ParagraphItem a, ColumnMeasure b)
        {
            // Sets the paragraph's margins in page coordinates so that its text box matches the
            // column, minus indents and spacing; this must run before CreateTextFragment reads
            // ContentRectangle.
            Paragraph tp = a.Layout;
            ParagraphFormat tf = a.Format;
            Indentation ti = tf.Indentation;

            LayoutRect tg = b.g;
            TextFragment th = b.h;

            // Gap after the previous block: if a previous fragment exists, it is either its c
            // value or its e plus this paragraph's SpacingBottom, depending on its h flag. If only
            // a previous rectangle exists, it is SpacingBottom alone. At the top of the column it
            // is 0.
            float tq = 0;
            if (th != null)
            {
                tq = th.h ? th.c : th.e + a.SpacingBottom;
            }
            else if (tg != null)
            {
                tq = a.SpacingBottom;
            }
            LayoutRect tk = b.j;
            Page tj = b.l;

            // スペーシング
            float ts = 0;
            // Extra spacing from ColorConverter.h applies only when the layout starts a paragraph,
            // not when it continues a split one; the last argument reports whether anything
            // precedes it in the column.
            if (tp.FirstLineIsStartOfParagraph)
            {
                ts = ColorConverter.h(tf.Spacing, a.Paragraph, tg != null);
            }

            // Because MaxWidth and MaxHeight are the whole page, every margin is a distance from a
            // page edge. For example, with page width 612 and column P0X 72, P1X 540, the base
            // left margin is 72 and the right margin is 72.
            tp.MaxWidth = tj.Width;
            tp.MaxHeight = tj.Height;
            // A negative first-line indent (hanging) widens the box on the leading side, so the
            // first line can start left of the body. In right-to-left text it is moved to the
            // right margin instead.
            float tw = Math.Min(tp.FirstLineIndent, 0);
            float tr = 0;
            if (tp.RightToLeft) { tr = tw; tw = 0; }
            tp.MarginLeft = tk.P0X + tw;
            tp.MarginRight = tj.Width - tk.P1X + tr;
            if (tg == null)
                tp.MarginTop = tk.P0Y;
            else
                tp.MarginTop = tg.P2Y + tq;
            tp.MarginTop += ts;
            tp.MarginBottom = tj.Height - tk.P2Y;
            float tl = ti.LeftIndent, tu = ti.RightIndent;
            float tm = 0;
            if (tp.RightToLeft)
            {
                tp.MarginLeft += tu; tp.MarginRight += tl;
            }
            else
            {
                // Only left-to-right text passes a nonzero offset to PositionAnchoredObjects. For
                // example, LeftIndent 36 with FirstLineIndent -18 gives 18, and the left margin
                // becomes 72 - 18 + 36 = 90.
                tp.MarginLeft += tl; tp.MarginRight += tu; tm = tl + tw;
            }

            tp.ObjectRects = b.p;
            PositionAnchoredObjects(a, b.k, false, false, tm, ts);
            tp.PerformLayout(false); // 明確にレイアウトしておかないと2段階レイアウトが必要になる
                                     // 2段階レイアウトするには結構な修正が必要
        }

        // パラグラフ配置
        private TextFragment CreateTextFragment(ColumnMeasure a, // 作業情報
            ParagraphItem b // パラグラフ
            )
        {
            // Turns an already laid-out paragraph into a TextFragment, anchors it in the column
            // below the previous block, creates fragments for its inline and anchored objects, and
            // records it as b.g/b.h for the next item.
            Page ta = a.l;
            Paragraph tp = b.Layout;

            System.Drawing.RectangleF tq = tp.ContentRectangle;

            PageColumn ti = a.i;
            LayoutRect tk = ti.Rect;
            LayoutRect tg = a.g;
            TextFragment th = a.h;

            // Same gap rule as in LayoutParagraphMargins, so the fragment top here matches the
            // MarginTop used there.
            float tt = 0;
            if (th != null)
            {
                tt = th.h ? th.c : th.e + b.SpacingBottom;
            }
            else if (tg != null)
            {
                tt = b.SpacingBottom;
            }

            TextFragment tn = new TextFragment(tp, b);
            var te = tn.dl(ta);
            b.OwnerPage = ta;
            // Shifting by minus the column left and minus the fragment top moves the paragraph's
            // content into fragment-local coordinates. For example, column left 72 and top 100
            // give offset (-72, -100), so a point at (90, 110) becomes (18, 10).
            b.PositionX = -tk.P0X;
            b.PositionY = -(tg == null ? tk.P0Y : tg.P2Y + tt);
            tp.ApplyOffset(b.PositionX, b.PositionY);
            tq.Offset(b.PositionX, b.PositionY);

            // 矩形パラメータ
            te.SetWidth(tk.Width);
            // After the offset, ContentRectangle.Bottom is the content height measured from the
            // fragment top, and that value is used as the fragment height.
            te.SetHeight(tq.Bottom);
            te.SetLeft(tk, AnchorParam.Left, 0);
            if (tg != null)
                te.SetTop(tg, AnchorParam.Bottom, tt); // 重なりがないので高さは有効
            else
                te.SetTop(tk, AnchorParam.Top, 0);

            // セグメント
            // インライン図形(テキストの流れ)

            var tv = tp.InlineObjects;
            // Each inline object needs both a rectangle and an object. Only GroupShape, Picture
            // and Shape kinds produce a fragment; any other kind is skipped.
            int tx = tv.Count;
            if (tx > 0)
            {
                var ts = tn.a(tx);
                for (int tu = 0; tu < tx; tu++)
                {
                    var to = tv[tu];
                    var tz = (SharedObject)to.Object;
                    var tw = to.ObjectRect;
                    if (tw != null
                        && tz != null)
                    {
                        ObjectFragment ue = null;
                        switch (tz.hn_)
                        {
                            case ShapeKind.GroupShape:
                                ue = new GroupShapeFragment((SharedGroupShape)tz);
                                break;
                            case ShapeKind.Picture:
                                ue = new PictureFragment((SharedPicture)tz);
                                break;
                            case ShapeKind.Shape:
                                ue = new ShapeFragment((SharedShape)tz);
                                break;
                        }
                        if (ue != null)
                        {
                            var td = ue.dl(ta);
                            td.SetWidth(tw.Width);
                            td.SetHeight(tw.Height);
                            // Inline fragments are placed relative to the text fragment's
                            // top-left, so they move with it.
                            td.SetLeft(te, AnchorParam.Left, tw.Left);
                            td.SetTop(te, AnchorParam.Top, tw.Top);
                            ts.Add(ue);

                            ue.dk(this);
                        }
                    }
                }
            }

            // アンカー図形
            var ty = tp.AnchoredObjects;
            int tr = ty.Count;
            if (tr > 0)
            {
                var tw = tn.b(tr);
                for (int tq2 = 0; tq2 < tr; tq2++)
                {
                    var to = ty[tq2];
                    // Anchored objects use ContentObjectRect, which is filled in by the paragraph
                    // layout; objects without it are skipped.
                    var tc = to.ContentObjectRect; // レイアウトで更新
                    if (tc != null)
                    {
                        ObjectFragment tf = null;
                        var tz = (SharedObject)to.Object;
                        switch (tz.hn_)
                        {
                            case ShapeKind.GroupShape:
                                tf = new GroupShapeFragment((SharedGroupShape)tz);
                                break;
                            case ShapeKind.Picture:
                                tf = new PictureFragment((SharedPicture)tz);
                                break;
                            case ShapeKind.Shape:
                                tf = new ShapeFragment((SharedShape)tz);
                                break;
                        }
                        if (tf != null)
                        {
                            var tm = tf.dl(ta);
                            tm.SetWidth(tc.Width);
                            tm.SetHeight(tc.Height);
                            // Position kinds whose numeric value is below 20 are placed relative
                            // to the text fragment. The others get a null anchor, so the
                            // rectangle's own coordinates are used without a reference.
                            if ((int)to.HorizontalPosition < 20)
                                tm.SetLeft(te, AnchorParam.Left, tc.Left);
                            else
                                tm.SetLeft(null, AnchorParam.Left, tc.Left);
                            if ((int)to.VerticalPosition < 20)
                                tm.SetTop(te, AnchorParam.Top, tc.Top);
                            else
                                tm.SetTop(null, AnchorParam.Top, tc.Top);
                            // 主にBehindTextをタップ等のためにヒットテストするように記録
                            if (tz.BelowText) ta.r().Add(tf);
                            else if (tz.AboveText) ta.s().Add(tf);
                            else ta.q().Add(tf);
                            tw.Add(tf);

                            tf.dk(this);
                        }
                    }
                }
            }

            // The page layout runs before the object rectangles are read below, so they reflect
            // the constraints set above.
            ta.PerformLayout();

            if (tn.Objects != null)
            {
                int tz = tn.Objects.Count;
                for (int tj = 0; tj < tz; tj++)
                {
                    var to = tn.Objects[tj];
                    LayoutRect tw = to.Rect;

                    if (tw != null
                        && tw.HasArea)
                    {
                        // Each object rectangle with area reports its vertical span through a.a.
                        a.a(tw.P0Y, tw.P2Y);
                    }
                }
            }

            // These two assignments are what LayoutParagraphMargins and the next call here use as
            // the previous rectangle and fragment.
            a.g = te;
            a.h = tn;

            ti.Blocks.Add(tn);

            return tn;
        }

        // 縦書き作業領域作成
        internal void LayoutColumn(ColumnLayout2 a)
        {
            // Converts the column's raw blocks into items, then places them in the flow direction
            // and finally sizes or aligns the column. The empty-line flag tl is threaded by ref
            // through an and @as across all paragraphs.
            List<LayoutItem> te = a.Blocks; // テキスト
            List<LayoutItem2> ta = new List<LayoutItem2>(); // ブロック

            BlockContext tk = a.Context;
            ObjectPlacement tq = tk.w;
            bool ti = tk.x;
            bool tu = tk.y;

            bool tl = false; // 空行か

            int tr = te.Count;
            for (int ts = 0; ts < tr; ts++)
            {
                LayoutItem tj = te[ts];
                var t = tj as ParagraphLayout;
                if (t != null)
                {
                    // Context flags x and y decide whether the context colors t and u override the
                    // paragraph and table colors.
                    if (ti) t.TextColor = tk.t;
                    if (tu) t.BackColor = tk.u;

                    // A new ParagraphItem is built only when an returns false for this paragraph.
                    if (this.an(ta, t, ref tl, tq, false, false) == false)
                    {
                        Paragraph to = this.@as(t, ref tl, t.Style, tq, false);
                        ta.Add(new ParagraphItem(to, t, false));
                    }
                }
                else
                {
                    TableLayout tm = tj as TableLayout;
                    if (tm != null)
                    {
                        // Tables are included only when the placement is LeftAligned; with any
                        // other placement they are dropped from this column.
                        if (tq != ObjectPlacement.LeftAligned) continue;

                        if (ti) tm.BorderColor = tk.t;
                        if (tu) tm.ShadingColor = tk.u;

                        this.AppendTableFragment(ta, tm);
                    }
                }
            }
            // With no items, the column keeps its current size and alignment.
            if (ta.Count == 0) return;

            // The measuring pass is skipped when context flag af is set, and the column's existing
            // BaseX/BaseY are used as they are.
            if (!tk.af) // 均等割りでないとき
                this.MeasureColumnWidth(ta, a);

            this.PlaceFragments(ta, a);

            // If placement stopped without overflow, the last fragment's e value is added to the
            // extent so the trailing spacing counts toward the column size.
            if (a.PendingFragment != null && !a.IsLast)
            {
                a.MaxWidth += a.PendingFragment.e;
            }

            // With context flag ae, the column's extent along the flow is set to the measured
            // MaxWidth, and the page is laid out again to move the column.
            if (tk.ae)
            {
                PageColumn tn = a.Column;
                if (a.IsVerticalFlow)
                {
                    a.BaseY = a.MaxWidth;
                    ((SizeConstraint)tn.Rect.GetConstraint(TargetParam.Height)).Value = a.MaxWidth;
                }
                else
                {
                    a.BaseX = a.MaxWidth;
                    ((SizeConstraint)tn.Rect.GetConstraint(TargetParam.Width)).Value = a.MaxWidth;
                }
                a.Page.PerformLayout(); // 段の座標
            }
            else // 段無し
            {
                // Otherwise, only a column that did not overflow is shifted by the free space, by
                // half of it for Center or all of it for Bottom.
                if (!a.IsLast)
                {
                    if (tk.v == TextVerticalAnchor.Center)
                    {
                        AlignVertically(a, 0.5f);
                    }
                    else if (tk.v == TextVerticalAnchor.Bottom)
                    {
                        AlignVertically(a, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Dry run that finds the column's cross size. It fits paragraphs and tables one after
        /// another and stops at the first that does not fit. The largest cross extent is kept in
        /// Indent and written into the column's width (vertical flow) or height constraint.
        /// </summary>
        private void MeasureColumnWidth(List<LayoutItem2> a, // 作業情報
            ColumnLayout2 b)
        {
            // In this pass MaxWidth is the running extent along the flow and Item is the last
            // fitted paragraph, so both start empty.
            b.MaxWidth = 0;
            b.Item = null;
            b.Indent = 0;
            b.IsFirst = false;
            for (int tu = 0; tu < a.Count; tu++)
            {
                var tr = a[tu];
                var ty = tr as ParagraphItem;
                if (ty != null)
                {
                    // パラグラフ
                    if (this.TryFitParagraph(ty, b) == false)
                    {
                        break;
                    }
                }
                else
                {
                    var tw = tr as TableCellItem;
                    if (tw != null)
                    {
                        // 論理配置情報からテーブルの配置を作成
                        var tx = tw.Fragment;
                        // Tables are measured against the bare column rectangle without a previous
                        // block; a null result ends the pass.
                        GridBounds x = bo(ColorConverter.cmp, b.Column.Rect, null, null); // テーブルの配置矩形を取得
                        if (x == null) { break; }

                        bp(tx, x.Width); // テーブルのレイアウト実行
                        // Only a table with flag k set and flag i clear can widen the column. Its
                        // width counts tx.h as well unless it is centered.
                        if (tx.k
                            && !tx.i) // 分割せず
                        {
                            // 固定幅テーブルがあれば作業幅を更新する

                            float tp = tx.ActualWidth;
                            if (tx.g != TableAlignKind.Center)
                            {
                                tp += tx.h;
                            }
                            if (b.Indent < tp)
                            {
                                // 0.1 is added so the stored extent is strictly larger than the
                                // measured one.
                                b.Indent = tp + 0.1f; // 大きさチェンジを誘発
                            }
                        }
                        // 重なり無し前提 heightConstraintは無効

                        if (b.Item != null)
                        {
                            // The spacing of a paragraph just before a table is added once and
                            // then cleared, so it is not counted twice.
                            b.MaxWidth += b.Item.SpacingLeft;
                            b.Item = null;
                        }

                        b.MaxWidth += tx.ActualHeight;
                        // The table height is added along the flow; reaching BaseY ends the pass,
                        // after the table has been counted.
                        if (b.MaxWidth >= b.BaseY) // 作業領域を超えたら終了
                        {
                            break;
                        }

                        b.IsFirst = true;
                    }
                }
            }

            // The column size is written even if the loop stopped early, and the page layout
            // afterwards turns the new constraint into coordinates for PlaceFragments.
            var tq = b.Column;
            if (b.IsVerticalFlow) // 縦方向に結合してる
            {
                b.BaseX = b.Indent; // 段の方向幅を確定
                ((SizeConstraint)tq.Rect.GetConstraint(TargetParam.Width)).Value = b.Indent;
            }
            else
            {
                b.BaseY = b.Indent; // 段の方向幅を確定
                ((SizeConstraint)tq.Rect.GetConstraint(TargetParam.Height)).Value = b.Indent;
            }
            b.Page.PerformLayout(); // 段に配置する幅が確定
        }

        // true 配置できる false 配置できない
        internal bool TryFitParagraph(ParagraphItem a, // パラグラフ
            ColumnLayout2 b // 作業情報
            )
        {
            Paragraph tp = a.Layout;
            ParagraphFormat ta = a.Format;
            Indentation tg = ta.Indentation;

            ParagraphItem th = b.Item;
            // The start offset is the running extent plus the gap. After a previous paragraph that
            // gap is its SpacingTop if it was split, otherwise its SpacingLeft plus this
            // paragraph's SpacingBottom; with no previous paragraph but earlier content, it is
            // only SpacingBottom.
            float ti = b.MaxWidth;
            if (th != null)
                ti += th.IsSplit ? th.SpacingTop : th.SpacingLeft + a.SpacingBottom;
            else if (b.IsFirst)
                ti += a.SpacingBottom;

            // スペーシング
            if (tp.FirstLineIsStartOfParagraph)
            {
                ti += ColorConverter.h(ta.Spacing, a.Paragraph, b.IsFirst);
            }

            float tq = Math.Min(tp.FirstLineIndent, 0);
            float te = 0;
            if (tp.RightToLeft) { te = tq; tq = 0; }

            float to = tg.LeftIndent, tj = tg.RightIndent;

            var tk = tp.TextAlignment;
            // Alignment is forced to Leading only for this measurement and is restored on every
            // return path.
            tp.TextAlignment = GrapeCity.Documents.Text.TextAlignment.Leading; // 配置精度向上

            tp.MaxWidth = b.BaseX;
            tp.MaxHeight = b.BaseY;
            float tr;
            bool ts = true;
            if (b.IsVerticalFlow) // 縦方向に結合してる
            {
                tp.MarginTop = ti;
                // Less than 0.1 left before BaseY means no room at all, so the paragraph is
                // rejected without being laid out.
                if (b.BaseY - tp.MarginTop < 0.1f)
                {
                    tp.TextAlignment = tk;
                    return false;
                }
                // A margin of -10000 on the far side leaves the length along the flow effectively
                // open, so the paragraph's natural end position can be read from ContentY +
                // ContentHeight.
                tp.MarginBottom = -10000;
                tp.MarginLeft = tq; tp.MarginRight = te;
                if (tp.RightToLeft)
                {
                    tp.MarginLeft += tj; tp.MarginRight += to;
                }
                else
                {
                    tp.MarginLeft += to; tp.MarginRight += tj;
                }
                tp.PerformLayout(false);

                // 方向に収まるか
                b.MaxWidth = tp.ContentY + tp.ContentHeight;
                // For example, BaseY 500, extent 300 and gap 10 give MarginTop 310; content of
                // height 250 ends at 560, which is over 500, so the result is false.
                if (b.MaxWidth > b.BaseY) { ts = false; }

                tr = tp.ContentX + tp.ContentWidth;
            }
            else
            {
                // In the other orientation the roles rotate: the flow runs from the right edge
                // toward the left, indents go on top and bottom, and the extent is BaseX minus
                // ContentX.
                tp.MarginRight = ti;
                if (b.BaseX - tp.MarginRight < 0.1f)
                {
                    tp.TextAlignment = tk;
                    return false;
                }
                tp.MarginLeft = -10000;
                tp.MarginTop = tq; tp.MarginBottom = te;
                if (tp.RightToLeft)
                {
                    tp.MarginTop += tj; tp.MarginBottom += to;
                }
                else
                {
                    tp.MarginTop += to; tp.MarginBottom += tj;
                }
                tp.PerformLayout(false);

                // 方向に収まるか
                b.MaxWidth = b.BaseX - tp.ContentX;
                // MaxWidth exceeds BaseX exactly when ContentX is negative, i.e. the text ran past
                // the left edge.
                if (b.MaxWidth > b.BaseX) { ts = false; }

                tr = tp.ContentY + tp.ContentHeight;
            }
            // 余りサイズ更新
            if (b.Indent < tr)
            {
                b.Indent = tr + 0.1f; // 大きさチェンジを誘発
            }

            // The paragraph is recorded as fitted even when ts is false. MeasureColumnWidth stops
            // on that result, but the extent and Indent already include it.
            b.IsFirst = true;
            b.Item = a;
            tp.TextAlignment = tk;
            return ts;
        }

        /// <summary>
        /// Final pass that places items along the flow using the column size fixed earlier. It
        /// stops after the first item that overflows (IsLast) or cannot start.
        /// </summary>
        private void PlaceFragments(List<LayoutItem2> a, // 作業情報
            ColumnLayout2 b)
        {
            b.MaxWidth = 0;
            b.PendingFragment = null;
            b.PendingRect = null;
            b.IsFirst = false;
            b.IsLast = false;

            PageColumn tl = b.Column;
            LayoutRect tj = tl.Rect;

            for (int tr = 0; tr < a.Count; tr++)
            {
                var tm = a[tr];
                var tp = tm as ParagraphItem;
                if (tp != null)
                {
                    // パラグラフ
                    if (this.TryMeasureParagraph(tp, b) == false)
                    {
                        // 改段行について
                        break;
                    }

                    this.PlaceTextFragment(b, tp);
                }
                else
                {
                    var to = tm as TableCellItem;
                    if (to != null)
                    {
                        // 論理配置情報からテーブルの配置を作成
                        var tx = to.Fragment;
                        // Unlike the measuring pass, tables here are positioned after the pending
                        // rectangle and fragment.
                        GridBounds w = bo(ColorConverter.cmp, tj, b.PendingRect, b.PendingFragment); // テーブルの配置矩形を取得
                        if (w == null) { break; }

                        bp(tx, w.Width); // テーブルのレイアウト実行
                        // 配置後、テーブルが分割、行列が分割等されるといった配置制限を守らなければならない
                        tx.d(to); // 制限

                        // A table taller than the available height marks the column as full, but
                        // it is still split into whatever part fits.
                        if (w.Height < tx.ActualHeight)
                        {
                            b.IsLast = true;
                        }

                        // Rows are split only when the available height reaches PaddingLeft, and
                        // then the extent jumps to the bottom of the last placed part.
                        if (w.Height >= to.PaddingLeft)
                        {
                            this.SplitTableRows(to, w, b.Page, tl, ref b.PendingRect, ref b.PendingFragment);
                            b.MaxWidth = b.PendingRect.P2Y;
                            b.IsFirst = true;
                        }
                    }
                }
                if (b.IsLast)
                {
                    break;
                }
            }

            // The item list is emptied even when the loop broke early.
            a.Clear(); // ブロック配置完了
        }

        // true 配置できる false 配置できない
        internal bool TryMeasureParagraph(ParagraphItem a, // パラグラフ
            ColumnLayout2 b // 作業情報
            )
        {
            Paragraph tp = a.Layout;
            ParagraphFormat tg = a.Format;
            Indentation te = tg.Indentation;

            LayoutRect th = b.PendingRect;
            TextFragment ti = b.PendingFragment;

            // MaxHeight is used here as the gap before this paragraph, with the same rule as in
            // LayoutParagraphMargins; PlaceTextFragment reads it again.
            b.MaxHeight = 0;
            if (ti != null)
            {
                b.MaxHeight = ti.h ? ti.c : ti.e + a.SpacingBottom;
            }
            else if (th != null)
            {
                b.MaxHeight = a.SpacingBottom;
            }

            float tk = 0;
            if (tp.FirstLineIsStartOfParagraph)
            {
                tk = ColorConverter.h(tg.Spacing, a.Paragraph, th != null);
            }

            float tr = Math.Min(tp.FirstLineIndent, 0);

            float tn = 0;
            if (tp.RightToLeft) { tn = tr; tr = 0; }

            float tj = te.LeftIndent, tu = te.RightIndent;


            tp.MaxWidth = b.BaseX;
            tp.MaxHeight = b.BaseY;
            if (b.IsVerticalFlow)
            {
                // The paragraph starts after the running extent, the gap and the paragraph
                // spacing. For example, extent 200, gap 12 and spacing 6 give MarginTop 218.
                tp.MarginTop = b.MaxWidth + b.MaxHeight + tk;
                if (b.BaseY - tp.MarginTop < 0.1f)
                {
                    return false;
                }
                tp.MarginBottom = -10000;
                tp.MarginLeft = tr; tp.MarginRight = tn;
                if (tp.RightToLeft)
                {
                    tp.MarginLeft += tu; tp.MarginRight += tj;
                }
                else
                {
                    tp.MarginLeft += tj; tp.MarginRight += tu;
                }
                tp.PerformLayout(false);
                // Overflow does not reject the paragraph; it only sets IsLast so that
                // PlaceFragments stops after placing it.
                if (tp.ContentY + tp.ContentHeight > b.BaseY)
                {
                    b.IsLast = true;
                }
            }
            else
            {
                tp.MarginRight = b.MaxWidth + b.MaxHeight + tk;
                if (b.BaseX - tp.MarginRight < 0.1f)
                {
                    return false;
                }
                tp.MarginLeft = -10000;
                tp.MarginTop = tr; tp.MarginBottom = tn;
                if (tp.RightToLeft)
                {
                    tp.MarginTop += tu; tp.MarginBottom += tj;
                }
                else
                {
                    tp.MarginTop += tj; tp.MarginBottom += tu;
                }
                tp.PerformLayout(false);
                // In the right-to-left flow, content starting left of 0 means it ran past the
                // column.
                if (tp.ContentX < 0)
                {
                    b.IsLast = true;
                }
            }

            return true;
        }

        // 均等割パラグラフ配置
        private void PlaceTextFragment(ColumnLayout2 a, // 作業情報
            ParagraphItem b // パラグラフ
            )
        {
            // Turns the paragraph measured by TryMeasureParagraph into a TextFragment, anchors it
            // after the pending rectangle and updates the running extent, the pending rectangle
            // and the pending fragment.
            Page tk = a.Page;
            Paragraph tp = b.Layout;

            System.Drawing.RectangleF tq = tp.ContentRectangle;

            var y = a.Column;
            LayoutRect tj = y.Rect;
            ObjectPlacement v = a.Context.w;
            TextFragment tt = new TextFragment(tp, b);
            var tl = tt.dl(tk);
            b.OwnerPage = tk;
            b.PositionX = 0;
            b.PositionY = 0;
            if (a.IsVerticalFlow)
            {
                // The offset removes the extent and the gap but not the paragraph spacing, so that
                // spacing stays inside the fragment.
                b.PositionY = -a.MaxWidth - a.MaxHeight;
                tp.ApplyOffset(0, b.PositionY);
                // The extent is read before tq is offset, so it is the content end in column
                // coordinates. For example, extent 200 and gap 12 give offset -212; content ending
                // at 350 sets the extent to 350 and the fragment height to 138.
                a.MaxWidth = tq.Bottom;
                tq.Offset(0, b.PositionY);

                // 矩形パラメータ
                tl.SetWidth(a.BaseX);
                tl.SetHeight(tq.Bottom);
                tl.SetLeft(tj, AnchorParam.Left, 0);
                // The first fragment is pinned to the column's top; each later one hangs MaxHeight
                // below the pending rectangle.
                if (a.IsFirst)
                    tl.SetTop(a.PendingRect, AnchorParam.Bottom, a.MaxHeight); // 重なりがないので高さは有効
                else
                    tl.SetTop(tj, AnchorParam.Top, 0);
            }
            else
            {
                // Horizontal case: shifting by -tq.X puts the content's left edge at 0, and BaseX
                // - tq.X becomes the extent measured from the right edge.
                b.PositionX = -tq.X;
                a.MaxWidth = a.BaseX + b.PositionX;
                tp.ApplyOffset(b.PositionX, 0);
                tq.Offset(b.PositionX, 0);

                // 矩形パラメータ
                tl.SetWidth(tq.Right);
                tl.SetHeight(a.BaseY);
                tl.SetTop(tj, AnchorParam.Top, 0);
                // Each later fragment's right edge sits MaxHeight to the left of the pending
                // rectangle's left edge.
                if (a.IsFirst)
                    tl.SetRight(a.PendingRect, AnchorParam.Left, -a.MaxHeight); // 重なりがないので高さは有効
                else
                    tl.SetRight(tj, AnchorParam.Right, 0);
            }
            tl.SetAngle(tj, 0);

            // セグメント
            // インライン図形(テキストの流れ)

            var ty = tp.InlineObjects;
            int tr = ty.Count;
            if (tr > 0)
            {
                var tv = tt.a(tr);
                for (int ts = 0; ts < tr; ts++)
                {
                    var ka = ty[ts];
                    var tz = (SharedObject)ka.Object;
                    var tu = ka.ObjectRect;
                    if (tu != null
                        && tz != null)
                    {
                        ObjectFragment ue = null;
                        switch (tz.hn_)
                        {
                            case ShapeKind.GroupShape:
                                ue = new GroupShapeFragment((SharedGroupShape)tz);
                                break;
                            case ShapeKind.Picture:
                                ue = new PictureFragment((SharedPicture)tz);
                                break;
                            case ShapeKind.Shape:
                                ue = new ShapeFragment((SharedShape)tz);
                                break;
                        }
                        if (ue != null)
                        {
                            var td = ue.dl(tk);
                            // 縦書きフラグメント内で配置
                            if (v == ObjectPlacement.LeftAligned || v == ObjectPlacement.Centered)
                            {
                                td.SetWidth(tu.Width);
                                td.SetHeight(tu.Height);
                                td.SetLeft(tl, AnchorParam.Left, tu.Left);
                                td.SetTop(tl, AnchorParam.Top, tu.Top);
                            }
                            else
                            {
                                td.SetWidth(tu.Height);
                                td.SetHeight(tu.Width);
                                if (v == ObjectPlacement.Flipped)
                                {
                                    td.SetRight(tl, AnchorParam.Top, -tu.Top);
                                    td.SetTop(tl, AnchorParam.Left, tu.Left);
                                }
                                else
                                {
                                    td.SetLeft(tl, AnchorParam.Top, tu.Top);
                                    td.SetBottom(tl, AnchorParam.Left, -tu.Left);
                                }
                            }
                            tv.Add(ue);

                            ue.dk(this);
                        }
                    }
                }
            }

            // The page is laid out before this fragment becomes the pending rectangle, so the next
            // item is anchored to resolved coordinates.
            tk.PerformLayout();

            a.PendingRect = tl;
            a.IsFirst = true;

            a.PendingFragment = tt;

            y.Blocks.Add(tt);
        }


        /// <summary>
        /// Moves the column's first block by a fraction (bh, 0 to 1) of the free space. Text
        /// fragments from PlaceTextFragment are anchored to their predecessor, so they move along
        /// with it.
        /// </summary>
        private static void AlignVertically(ColumnLayout2 a, float bh) // 0-1
        {
            // If nothing was placed, there is no first block to move.
            if (a.IsFirst == false) { return; }

            var n = (LayoutRect)a.Column.Blocks[0].Rect;
            var bi = a.Context.w;

            switch (bi)
            {
                case ObjectPlacement.LeftAligned:
                case ObjectPlacement.Flipped:
                case ObjectPlacement.Inverted:
                    // For these placements the free space is BaseY minus the extent. For example,
                    // BaseY 500, extent 300 and bh 0.5 add 100 to the left constraint.
                    float t1 = (a.BaseY - a.MaxWidth) * bh;
                    var t2 = (PositionConstraint)n.GetConstraint(TargetParam.CoordinateLeft);
                    if (t2 != null)
                    {
                        t2.Offset += t1;
                    }
                    break;
                case ObjectPlacement.Stacked:
                case ObjectPlacement.Centered:
                    // For these placements the free space is BaseX minus the extent and is
                    // subtracted from the right constraint; any other placement leaves the block
                    // where it is.
                    float t3 = (a.BaseX - a.MaxWidth) * bh;
                    var t4 = (PositionConstraint)n.GetConstraint(TargetParam.CoordinateRight);
                    if (t4 != null)
                    {
                        t4.Offset -= t3;
                    }
                    break;
            }
            // The layout runs even when no constraint was changed.
            a.Page.PerformLayout(); // 段の座標
        }
    }
}
