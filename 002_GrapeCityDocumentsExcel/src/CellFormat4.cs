/*
 * Holds one cell's style as optional parts (font, fill, border, alignment) plus protection, format
 * code, quote prefix and cell control. appliedFlags records which of these count as set. Compact
 * and Trim rebuild appliedFlags from the stored values. Add merges another format either by
 * overriding (inner) or by filling only the gaps (outer), and Contains and Remove strip parts that
 * are equal to, or differ from, another format through Diff. Normalize and SetAllExceptBorder fill
 * in every part, after which Normalize2 supplies implied defaults for the pattern fill and the
 * border edges. Equality and hashing include appliedFlags, so equal values with different flags
 * are not equal.
 */
using System.Collections.Generic;

#nullable enable

namespace GrapeCity.Documents.Excel
{
    internal partial class CellFormat4 : IRangeSet<CellFormat4>, System.IEquatable<CellFormat4>, ICopyable<CellFormat4>
    {
        /// <summary>
        /// このスタイルの有効なプロパティ
        /// </summary>
        public StyleParts appliedFlags;

        /// <summary>
        /// フォント情報
        /// </summary>
        public FontInfo2? Font;

        /// <summary>
        /// 塗りつぶし情報
        /// </summary>
        public SortFormat? Fill;

        /// <summary>
        /// 罫線情報
        /// </summary>
        public BorderCollection? Border;

        /// <summary>
        /// 文字配置
        /// </summary>
        public AlignmentInfo? Alignment;

        /// <summary>
        /// セルの保護情報
        /// </summary>
        public CellProtection Protection = new CellProtection() { IsLocked = true, };

        /// <summary>
        /// 表示形式。
        /// </summary>
        public string? FormatCode;

        /// <summary>
        /// Counted as set by Compact and Trim only when true; compared by CompareFormat and mixed
        /// into the hash.
        /// </summary>
        public bool QuotePrefix;

        /// <summary>
        /// Copied by Clone, but it is not compared, not hashed and not touched by Compact, Trim or
        /// either merge.
        /// </summary>
        public int Indent;

        /// <summary>
        /// Counts as set whenever it differs from the enum default; CompareFormat compares it but
        /// GetHashCode leaves it out.
        /// </summary>
        public CellControlType CellControl;

        /// <summary>
        /// Clone keeps this only while Font is non-null and otherwise writes -1; it takes no part
        /// in equality or hashing.
        /// </summary>
        public int FontIndex = -1;

        /// <summary>
        /// Treated like FontIndex: Clone writes -1 when Fill is null, and the field is neither
        /// compared nor hashed.
        /// </summary>
        public int FillIndex = -1;

        /// <summary>
        /// Strict comparison: the flag sets must match as well as the values, and the merge-flag
        /// check is passed down to each part's own comparison.
        /// </summary>
        public bool Equals(CellFormat4? other)
        {
            return CompareFormat(other, true);
        }
        /// <summary>
        /// Two parts match when both are null, or both are non-null and equal; a null on only one
        /// side fails. With withMergeFlag false, appliedFlags is ignored and only the stored values
        /// are compared. A part whose bit was cleared but which still holds a value therefore still
        /// takes part.
        /// </summary>
        public bool CompareFormat(CellFormat4? other, bool withMergeFlag)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            if (withMergeFlag && other.appliedFlags != appliedFlags)
                return false;

            // Each if nests inside the one above it, so true is returned only when every test from
            // Font down to CellControl passes; the first failing test falls through to false.
            if ((Font == null && other.Font == null) || (Font != null && other.Font != null &&
                Font.Equals(other.Font, withMergeFlag)))
            if ((Fill == null && other.Fill == null) || (Fill != null && other.Fill != null &&
                Fill.Equals(other.Fill, withMergeFlag)))
            if ((Border == null && other.Border == null) || (Border != null && other.Border != null &&
                Border.Equals(other.Border, withMergeFlag)))
            if ((Alignment == null && other.Alignment == null) || (Alignment != null && other.Alignment != null &&
                Alignment.Equals(other.Alignment, withMergeFlag)))
            if (Protection.CompareProtection(other.Protection, withMergeFlag))
            if (FormatCode == other.FormatCode)
            if (QuotePrefix == other.QuotePrefix)
            if (CellControl == other.CellControl)
                return true;
            return false;
        }

        /// <summary>
        /// Font and Fill are copied through Clone(), and Border and Alignment through b().
        /// Protection is a struct, so the assignment copies its value. Example: a format with
        /// FontIndex 3 but Font null clones with FontIndex -1.
        /// </summary>
        public CellFormat4 Clone()
        {
            return new CellFormat4()
            {
                appliedFlags = appliedFlags,
                Indent = Indent,
                FontIndex = Font != null ? FontIndex : -1,
                Font = Font?.Clone(),
                FillIndex = Fill != null ? FillIndex : -1,
                Fill = Fill?.Clone(),
                Border = Border?.b(),
                Alignment = Alignment?.b(),
                Protection = Protection,
                FormatCode = FormatCode,
                QuotePrefix = QuotePrefix,
                CellControl = CellControl,
            };
        }

        /// <summary>
        /// 値を初期化する。
        /// </summary>
        public void Compact()
        {
            // Starts from no flags, so a bit that was set without a value behind it is dropped.
            // Each part is compacted first, set to null when it comes back with nothing set, and
            // flagged only if it is still present.
            appliedFlags = StyleParts.None;
            if (Font != null)
            {
                Font.Compact();
                // Example: a Font whose ncr is FontProperties.None after its own Compact is
                // discarded, so a format holding only such a font ends up without the Font bit.
                if (Font.ncr == FontProperties.None)
                    Font = null;
            }
            if (Font != null)
                appliedFlags |= StyleParts.Font;
            if (Fill != null)
            {
                var fill = Fill;
                fill.Compact();
                // Only a PatternFill is dropped when it is not enabled; a fill of any other type
                // stays and keeps the Fill bit even when IsEnabled is false.
                if (fill is PatternFill && !fill.IsEnabled)
                    Fill = null;
            }
            if (Fill != null)
                appliedFlags |= StyleParts.Fill;
            if (Border != null)
            {
                Border.Compact();
                if (Border.nay == BorderSides.None)
                    Border = null;
            }
            if (Border != null)
                appliedFlags |= StyleParts.Border;
            if (Alignment != null)
            {
                Alignment.Compact();
                if (Alignment.nat == AlignmentProperties.None)
                    Alignment = null;
            }
            if (Alignment != null)
                appliedFlags |= StyleParts.Alignment;
            // Protection.Compact is not called here; Protection.Flags is read as it stands.
            if (Protection.Flags != ProtectionFlags.None)
                appliedFlags |= StyleParts.Protection;
            if (FormatCode != null)
                appliedFlags |= StyleParts.FormatCode;
            if (QuotePrefix)
                appliedFlags |= StyleParts.QuotePrefix;
            if (CellControl != default)
                appliedFlags |= StyleParts.CellControl;
        }

        /// <summary>
        /// 初期化せずに、値を再構築する。
        /// </summary>
        public void Trim()
        {
            // Unlike Compact, nothing is reset and no part is set to null. A non-null part is
            // trimmed and its bit is set or cleared from the result, while a null part leaves its
            // bit as it was. Protection and the scalar members always have their bits recomputed.
            if (Font != null)
            {
                Font.Trim();
                if (Font.ncr == FontProperties.None)
                    appliedFlags &= ~StyleParts.Font;
                else
                    appliedFlags |= StyleParts.Font;
            }
            if (Fill != null)
            {
                Fill.Trim();
                if (Fill.IsEnabled)
                    appliedFlags |= StyleParts.Fill;
                else
                    appliedFlags &= ~StyleParts.Fill;
            }
            if (Border != null)
            {
                Border.Trim();
                if (Border.nay == BorderSides.None)
                    appliedFlags &= ~StyleParts.Border;
                else
                    appliedFlags |= StyleParts.Border;
            }
            if (Alignment != null)
            {
                Alignment.Trim();
                if (Alignment.nat == AlignmentProperties.None)
                    appliedFlags &= ~StyleParts.Alignment;
                else
                    appliedFlags |= StyleParts.Alignment;
            }
            // Protection is a struct field, so Trim changes the stored value in place;
            // CellProtection.Trim only adds flags, so flags set earlier survive and keep the
            // Protection bit.
            Protection.Trim();
            if (Protection.Flags == ProtectionFlags.None)
                appliedFlags &= ~StyleParts.Protection;
            else
                appliedFlags |= StyleParts.Protection;
            if (FormatCode != null)
                appliedFlags |= StyleParts.FormatCode;
            else
                appliedFlags &= ~StyleParts.FormatCode;
            if (QuotePrefix)
                appliedFlags |= StyleParts.QuotePrefix;
            else
                appliedFlags &= ~StyleParts.QuotePrefix;
            if (CellControl != default)
                appliedFlags |= StyleParts.CellControl;
            else
                appliedFlags &= ~StyleParts.CellControl;
        }

        /// <summary>
        /// スタイルをマージする
        /// </summary>
        /// <param name="inner">trueなら style に設定されている値で上書きし、falseなら未設定の値だけを style から補う</param>
        public void Add(CellFormat4 style, bool inner = true)
        {
            // An empty style is a no-op for both merge modes, so Add never changes this object
            // when style.appliedFlags is None.
            if (style.appliedFlags == StyleParts.None)
                return;
            if (inner)
                MargeInner(style);
            else
                MargeOuter(style);
        }
        /// <summary>
        /// Override merge: each part that style flags replaces or is merged into ours, and a
        /// flagged but null part in style clears ours. Parts that style does not flag are left
        /// alone. Example: ours has FormatCode "0.00" and style flags FormatCode with null, so the
        /// result has FormatCode null and the FormatCode bit set.
        /// </summary>
        void MargeInner(CellFormat4 style)
        {
            if ((style.appliedFlags & StyleParts.Font) == StyleParts.Font)
            {
                if (Font == null)
                {
                    if (style.Font != null)
                        Font = style.Font.Clone();
                }
                else if (style.Font == null)
                    Font = null;
                else
                    Font.Add(style.Font, true);
            }
            // Fills of different runtime types are not merged; a fill of another type simply
            // replaces ours with a clone of style's.
            if ((style.appliedFlags & StyleParts.Fill) == StyleParts.Fill)
            {
                if (Fill == null)
                {
                    if (style.Fill != null)
                        Fill = style.Fill.Clone();
                }
                else if (style.Fill == null)
                    Fill = null;
                else if (Fill.GetType() != style.Fill.GetType())
                    Fill = style.Fill.Clone();
                else
                {
                    var m = Fill;
                    var o = style.Fill;
                    if (m != null && o != null)
                    {
                        m.Add(o, true);
                    }
                }
            }
            if ((style.appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode)
                FormatCode = style.FormatCode;
            if ((style.appliedFlags & StyleParts.Border) == StyleParts.Border)
            {
                if (Border == null)
                {
                    if (style.Border != null)
                        Border = style.Border.b();
                }
                else if (style.Border == null)
                    Border = null;
                else
                    Border.Add(style.Border, true);
            }
            if ((style.appliedFlags & StyleParts.Alignment) == StyleParts.Alignment)
            {
                if (Alignment == null)
                {
                    if (style.Alignment != null)
                        Alignment = style.Alignment.b();
                }
                else if (style.Alignment == null)
                    Alignment = null;
                else
                    Alignment.Add(style.Alignment, true);
            }
            if ((style.appliedFlags & StyleParts.Protection) == StyleParts.Protection)
                Protection.Add(style.Protection, true);
            if ((style.appliedFlags & StyleParts.QuotePrefix) == StyleParts.QuotePrefix)
                QuotePrefix = style.QuotePrefix;
            if ((style.appliedFlags & StyleParts.CellControl) == StyleParts.CellControl)
                CellControl = style.CellControl;

            // Our flags become the union, so a part taken from style counts as set afterwards even
            // when its value ended up null.
            appliedFlags |= style.appliedFlags;
        }
        /// <summary>
        /// Gap-filling merge in which our values win wherever we already have them. Font and Border
        /// are read from style only when style flags them. Fill and Alignment are taken whenever
        /// style holds them. FormatCode and QuotePrefix are copied whenever our own bit is missing,
        /// even if style does not flag them.
        /// </summary>
        void MargeOuter(CellFormat4 style)
        {
            if ((style.appliedFlags & StyleParts.Font) == StyleParts.Font)
            {
                if (Font == null)
                {
                    if (style.Font != null)
                        Font = style.Font.Clone();
                }
                else if (style.Font != null)
                    Font.Add(style.Font, false);
            }
            // A null Fill takes a clone of style's fill, and two fills of the same type merge; a
            // fill of another type in style is ignored and ours is kept.
            if (Fill == null)
            {
                if (style.Fill != null)
                    Fill = style.Fill.Clone();
            }
            else if (style.Fill != null && Fill.GetType() == style.Fill.GetType())
            {
                var m = Fill;
                var o = style.Fill;
                if (m != null && o != null)
                {
                    m.Add(o, false);
                }
            }
            // FormatCode can become null here when style holds none.
            if ((appliedFlags & StyleParts.FormatCode) != StyleParts.FormatCode)
                FormatCode = style.FormatCode;
            if ((style.appliedFlags & StyleParts.Border) == StyleParts.Border)
            {
                if (Border == null)
                {
                    if (style.Border != null)
                        Border = style.Border.b();
                }
                else if (style.Border != null)
                    Border.Add(style.Border, false);
            }
            if (Alignment == null)
            {
                if (style.Alignment != null)
                    Alignment = style.Alignment.b();
            }
            else if (style.Alignment != null)
                Alignment.Add(style.Alignment, false);
            // Passed on unconditionally; CellProtection.Add returns at once when style.Protection
            // has no flags, so nothing is copied in that case.
            Protection.Add(style.Protection, false);
            if ((appliedFlags & StyleParts.QuotePrefix) != StyleParts.QuotePrefix)
                QuotePrefix = style.QuotePrefix;
            // CellControl needs both conditions: our bit must be missing and style's bit must be
            // set.
            if ((appliedFlags & StyleParts.CellControl) != StyleParts.CellControl && (style.appliedFlags & StyleParts.CellControl) == StyleParts.CellControl)
                CellControl = style.CellControl;

            appliedFlags |= style.appliedFlags;
        }

        /// <summary>
        /// style と同じ値を削除する
        /// </summary>
        public bool Contains(CellFormat4 style)
        {
            // Returns true when Diff changed any bit or part; the per-part rules are those of Diff
            // with same false.
            return Diff(style, false);
        }

        /// <summary>
        /// style と異なる値を削除する
        /// </summary>
        public bool Remove(CellFormat4 style)
        {
            return Diff(style, true);
        }

        /// <summary>
        /// style と比較して値を削除する
        /// </summary>
        /// <param name="same">true なら style と異なる値を、false なら同じ値を削除する。</param>
        bool Diff(CellFormat4 style, bool same)
        {
            // Works part by part, and only on parts whose bit is set here. With same true, a bit
            // is cleared when style lacks the part or the values differ. With same false, it is
            // cleared when style has the part and the values match. Apart from the sub-parts' own
            // Remove, Contains and Clear, only bits change; scalar values and null parts are not
            // reset.
            bool ret = true;
            bool changed = false;
            if ((appliedFlags & StyleParts.Font) == StyleParts.Font)
            {
                bool nodiff = (style.appliedFlags & StyleParts.Font) != StyleParts.Font;
                if (!nodiff)
                {
                    if (same)
                    {
                        changed |= Font.Remove(style.Font);
                        nodiff |= Font.ncr == FontProperties.None;
                    }
                    else
                    {
                        changed |= Font.Contains(style.Font);
                        nodiff |= Font.ncr != FontProperties.None;
                    }
                }
                // Example with same false: style flags Font and, after Font.Contains, ncr is None,
                // so nodiff stays false, !nodiff is true and the Font bit goes. Had any font
                // property survived, nodiff would be true and the bit would stay.
                if (same ? nodiff : !nodiff)
                {
                    appliedFlags &= ~StyleParts.Font;
                    changed |= ret;
                }
            }
            // The Fill cases are spelled out because either side can be null. If style lacks Fill,
            // ours is cleared only when same. If both are null, that counts as a match and clears
            // only when not same. If ours is null but style's is present, the bit clears only when
            // same. If ours is present and style's is null, it is cleared and reset only when
            // same.
            if ((appliedFlags & StyleParts.Fill) == StyleParts.Fill)
            {
                if ((style.appliedFlags & StyleParts.Fill) != StyleParts.Fill)
                {
                    if (same)
                    {
                        if (Fill != null)
                            Fill.Clear();
                        appliedFlags &= ~StyleParts.Fill;
                        changed = true;
                    }
                }
                else if (Fill == null)
                {
                    if (style.Fill == null)
                    {
                        if (!same)
                        {
                            appliedFlags &= ~StyleParts.Fill;
                            changed = true;
                        }
                    }
                    else if (same)
                    {
                        appliedFlags &= ~StyleParts.Fill;
                        changed = true;
                    }
                }
                else if (style.Fill == null)
                {
                    if (same)
                    {
                        Fill.Clear();
                        appliedFlags &= ~StyleParts.Fill;
                        changed = true;
                    }
                }
                else
                {
                    // Fill.Compare does the same-or-different test inside the fill; the bit then
                    // goes if the fill is left disabled.
                    changed |= Fill.Compare(style.Fill, same);
                    if (!Fill.IsEnabled)
                        appliedFlags &= ~StyleParts.Fill;
                }
            }
            if ((appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode)
            {
                // Example with same true: ours "0" against style's "0.00" differs, so the bit is
                // cleared. With same false and both "0", the bit is cleared instead.
                bool nodiff = (style.appliedFlags & StyleParts.FormatCode) != StyleParts.FormatCode
                    || FormatCode != style.FormatCode;
                if (same ? nodiff : !nodiff)
                {
                    appliedFlags &= ~StyleParts.FormatCode;
                    changed |= ret;
                }
            }
            if ((appliedFlags & StyleParts.Border) == StyleParts.Border)
            {
                bool nodiff = !((style.appliedFlags & StyleParts.Border) == StyleParts.Border);
                if (!nodiff)
                {
                    if (same)
                    {
                        changed |= Border.Remove(style.Border);
                        nodiff |= Border.nay == BorderSides.None;
                    }
                    else
                    {
                        changed |= Border.Contains(style.Border);
                        nodiff |= Border.nay != BorderSides.None;
                    }
                }
                if (same ? nodiff : !nodiff)
                {
                    appliedFlags &= ~StyleParts.Border;
                    changed |= ret;
                }
            }
            if ((appliedFlags & StyleParts.Alignment) == StyleParts.Alignment)
            {
                // A null Alignment on either side is treated as if style lacked the part: with
                // same true the bit is cleared, and with same false it is kept.
                bool nodiff = (style.appliedFlags & StyleParts.Alignment) != StyleParts.Alignment
                    || Alignment == null
                    || style.Alignment == null;
                if (!nodiff)
                {
                    if (same)
                    {
                        changed |= Alignment.Remove(style.Alignment);
                        nodiff |= Alignment.nat == AlignmentProperties.None;
                    }
                    else
                    {
                        changed |= Alignment.Contains(style.Alignment);
                        nodiff |= Alignment.nat != AlignmentProperties.None;
                    }
                }
                if (same ? nodiff : !nodiff)
                {
                    appliedFlags &= ~StyleParts.Alignment;
                    changed |= ret;
                }
            }
            if ((appliedFlags & StyleParts.Protection) == StyleParts.Protection)
            {
                bool nodiff = !((style.appliedFlags & StyleParts.Protection) == StyleParts.Protection);
                if (!nodiff)
                {
                    if (same)
                    {
                        changed |= Protection.Remove(style.Protection);
                        nodiff |= Protection.Flags == ProtectionFlags.None;
                    }
                    else
                    {
                        changed |= Protection.Contains(style.Protection);
                        nodiff |= Protection.Flags != ProtectionFlags.None;
                    }
                }
                if (same ? nodiff : !nodiff)
                {
                    appliedFlags &= ~StyleParts.Protection;
                    changed |= ret;
                }
            }
            if ((appliedFlags & StyleParts.QuotePrefix) == StyleParts.QuotePrefix)
            {
                bool nodiff = (style.appliedFlags & StyleParts.QuotePrefix) != StyleParts.QuotePrefix
                    || QuotePrefix != style.QuotePrefix;
                if (same ? nodiff : !nodiff)
                {
                    appliedFlags &= ~StyleParts.QuotePrefix;
                    changed |= ret;
                }
            }
            if ((appliedFlags & StyleParts.CellControl) == StyleParts.CellControl)
            {
                bool nodiff = (style.appliedFlags & StyleParts.CellControl) != StyleParts.CellControl
                    || CellControl != style.CellControl;
                if (same ? nodiff : !nodiff)
                {
                    appliedFlags &= ~StyleParts.CellControl;
                    changed |= ret;
                }
            }
            return changed;
        }

        /// <summary>
        /// 全ての値を削除する
        /// </summary>
        public void Clear()
        {
            // Sub-parts are cleared but kept as objects, and FormatCode, QuotePrefix and
            // CellControl keep their values; only appliedFlags says that nothing counts as set.
            if (Font != null)
                Font.Clear();
            if (Border != null)
                Border.Clear();
            if (Alignment != null)
                Alignment.Clear();
            if (Fill != null)
                Fill.Clear();
            Protection.Clear();
            appliedFlags = StyleParts.None;
        }

        /// <summary>
        /// 全ての値を設定する。
        /// </summary>
        public void Normalize()
        {
            // Missing parts are created first so that each one can be normalized, and a missing
            // fill becomes a PatternFill; afterwards every StyleParts bit is set.
            if (Font == null)
                Font = new FontInfo2();
            Font.Normalize();
            if (Border == null)
                Border = new BorderCollection();
            Border.Normalize();
            if (Alignment == null)
                Alignment = new AlignmentInfo();
            Alignment.Normalize();
            if (Fill == null)
                Fill = new PatternFill();
            Fill.Normalize();
            Protection.Normalize();
            appliedFlags = StyleParts.All;
        }

        /// <summary>
        /// 罫線と保護を除いて、全ての値を設定する。
        /// </summary>
        public void SetAllExceptBorder()
        {
            // Border and Protection are left as they are; appliedFlags is then set to
            // StyleParts.All, as in Normalize.
            if (Font == null)
                Font = new FontInfo2();
            Font.Normalize();
            if (Alignment == null)
                Alignment = new AlignmentInfo();
            Alignment.Normalize();
            if (Fill == null)
                Fill = new PatternFill();
            Fill.Normalize();
            appliedFlags = StyleParts.All;
        }

        /// <summary>
        /// 全ての値が有効であればtrue。
        /// </summary>
        public bool IsEmpty()
        {
            // Requires the full flag set first, then every part to report IsEmpty; a null
            // Alignment passes as empty.
            if (appliedFlags != StyleParts.All)
                return false;
            if (!Font.IsEmpty())
                return false;
            if (!Border.IsEmpty())
                return false;
            if (Alignment != null && !Alignment.IsEmpty())
                return false;
            if (!Protection.IsEmpty())
                return false;
            if (!Fill.IsEmpty())
                return false;
            return true;
        }

        /// <summary>
        /// 塗りつぶしと罫線の省略された値を補う。
        /// </summary>
        public void Normalize2()
        {
            // Both steps act only when their own part is flagged, and they touch separate parts.
            OutsideFillType();
            OutsideSide();
        }

        /// <summary>
        /// 実際に設定されている、罫線の主線の値をオブジェクトに設定する。
        /// </summary>
        void OutsideSide()
        {
            // Runs over seven edge fields of Border, each passed by ref so that the per-edge fixes
            // are written into Border itself. Nothing happens unless the Border bit is set and
            // Border exists.
            if ((appliedFlags & StyleParts.Border) == StyleParts.Border && Border != null)
            {
                OutsideSide(ref Border.nbc);
                OutsideSide(ref Border.f);
                OutsideSide(ref Border.h);
                OutsideSide(ref Border.g);
                OutsideSide(ref Border.nbb);
                OutsideSide(ref Border.naz);
                OutsideSide(ref Border.nba);
            }
        }

        void OutsideSide(ref BorderEdge lineType)
        {
            // Three steps, in order. A line with a tint but no color type gets index color 64. A
            // colored line with no style becomes Thin. A styled line whose only set part is its
            // style gets an Auto color. Step one can trigger step two.
            if (lineType.nbe.Kind == ColorKind.None
                && lineType.nbe.Tint != 0)
            {
                lineType.nbe.Kind = ColorKind.Index;
                lineType.nbe.Value = 64;
            }
            if (lineType.nbe.Kind != ColorKind.None
                && lineType.nbf == BorderLineStyle.None)
            {
                lineType.nbf = BorderLineStyle.Thin;
                lineType.nbd |= BorderPartFlags.Style;
            }
            // nbd is tested for equality, so an edge that has any part flag besides Style set gets
            // no Auto color.
            if (lineType.nbf != BorderLineStyle.None
                && lineType.nbd == BorderPartFlags.Style
                && lineType.nbe.Kind == ColorKind.None)
            {
                lineType.nbe.Kind = ColorKind.Auto;
                lineType.nbe.Flags |= ColorComponents.ColorType;
                lineType.nbd |= BorderPartFlags.Color;
            }
        }

        /// <summary>
        /// Only a flagged PatternFill is touched. When ncj differs from its default but nck has no
        /// color kind, nck becomes Auto and is normalized, and nci gains the Foreground part.
        /// </summary>
        void OutsideFillType()
        {
            if ((appliedFlags & StyleParts.Fill) == StyleParts.Fill
                && Fill != null
                && Fill is PatternFill pattern)
            {
                if (pattern.ncj != default
                    && pattern.nck.Kind == ColorKind.None)
                {
                    pattern.nck.Kind = ColorKind.Auto;
                    pattern.nck.Normalize();
                    pattern.nci |= FillParts.Foreground;
                }
            }
        }

        /// <summary>
        /// Drops alignment, format code, quote prefix and protection when flagged, resetting both
        /// the value and the bit; font, fill, border and cell control stay. Protection becomes
        /// default(CellProtection), so IsLocked is false, unlike the field initializer's IsLocked
        /// true.
        /// </summary>
        public void ClearUnusedParts()
        {
            if ((appliedFlags & StyleParts.Alignment) == StyleParts.Alignment)
            {
                Alignment = null;
                appliedFlags &= ~StyleParts.Alignment;
            }
            if ((appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode)
            {
                FormatCode = null;
                appliedFlags &= ~StyleParts.FormatCode;
            }
            if ((appliedFlags & StyleParts.QuotePrefix) == StyleParts.QuotePrefix)
            {
                QuotePrefix = false;
                appliedFlags &= ~StyleParts.QuotePrefix;
            }
            if ((appliedFlags & StyleParts.Protection) == StyleParts.Protection)
            {
                Protection = default;
                appliedFlags &= ~StyleParts.Protection;
            }
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-add wrap on overflow instead of throwing.
            // appliedFlags takes part, matching the strict Equals. CellControl, Indent, FontIndex
            // and FillIndex are left out, so formats that differ only in those share a hash.
            unchecked
            {
                int hash = 1088749456;
                hash = hash * -1521134295 + appliedFlags.GetHashCode();
                hash = hash * -1521134295 + EqualityComparer<FontInfo2?>.Default.GetHashCode(Font);
                hash = hash * -1521134295 + EqualityComparer<SortFormat?>.Default.GetHashCode(Fill);
                hash = hash * -1521134295 + EqualityComparer<BorderCollection?>.Default.GetHashCode(Border);
                hash = hash * -1521134295 + EqualityComparer<AlignmentInfo?>.Default.GetHashCode(Alignment);
                hash = hash * -1521134295 + Protection.GetHashCode();
                hash = hash * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(FormatCode);
                hash = hash * -1521134295 + QuotePrefix.GetHashCode();
                return hash;
            }
        }

        public override bool Equals(object? obj)
        {
            // Anything that is not a CellFormat4, null included, gives false; otherwise the
            // flag-aware typed Equals decides.
            return obj is CellFormat4 && Equals((CellFormat4)obj);
        }
    }
}
