/*
 * Stores the two cell protection settings, hidden and locked, with Flags recording which of them
 * count as set. Compact flags a setting only when it differs from the default of locked true and
 * hidden false, and Trim adds such flags without clearing any. Add, Contains and Remove merge or
 * strip settings against another value with the same inner/outer and same/different rules as
 * CellFormat4. Being a struct, it is copied on assignment, so its mutating methods only reach a
 * stored field or variable.
 */
using System;

#nullable enable

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// セルの保護情報。
    /// </summary>
    internal struct CellProtection : IRangeSet<CellProtection>, System.IEquatable<CellProtection>
    {
        /// <summary>
        /// このスタイルの有効なプロパティ
        /// </summary>
        public ProtectionFlags Flags;
        private bool m_hidden;
        /// <summary>
        /// 数式の表示を非表示にする。
        /// </summary>
        public bool IsHidden
        {
            get => m_hidden;
            set => m_hidden = value;
        }
        private bool m_locked;
        /// <summary>
        /// プロテクト状態であるとき、セルの変更を禁止する。
        /// </summary>
        public bool IsLocked
        {
            get => m_locked;
            set => m_locked = value;
        }

        /// <summary>
        /// 値が有効でHidden、Lockedが元に戻っている場合はtrue。
        /// </summary>
        public bool MatchesDefault
        {
            // Only flagged settings are checked, so a value with no flags always matches: Flags
            // None with IsHidden true still returns true.
            get
            {
                if (Flags.HasFlag(ProtectionFlags.Hidden) && IsHidden != _default.IsHidden)
                    return false;
                if (Flags.HasFlag(ProtectionFlags.Locked) && IsLocked != _default.IsLocked)
                    return false;
                return true;
            }
        }
        /// <summary>
        /// Locked true, hidden false and no flags; MatchesDefault compares against these settings.
        /// </summary>
        static readonly CellProtection _default = new CellProtection() { m_locked = true };

        public override int GetHashCode()
        {
            // Flags is left out, so values that differ only in Flags share a hash while Equals
            // still tells them apart.
            int hash = 17;
            hash = hash * 31 + (IsHidden ? 1 : 0);
            hash = hash * 31 + (IsLocked ? 1 : 0);
            return hash;
        }
        public override bool Equals(object? obj)
        {
            return obj is CellProtection && Equals((CellProtection)obj);
        }
        public bool Equals(CellProtection other)
        {
            return CompareProtection(other, true);
        }
        /// <summary>
        /// With withMergeFlag false only the two settings count, whatever Flags holds.
        /// </summary>
        public bool CompareProtection(CellProtection other, bool withMergeFlag)
        {
            if (withMergeFlag && other.Flags != Flags)
                return false;
            return IsHidden == other.IsHidden && IsLocked == other.IsLocked;
        }

        /// <summary>
        /// 値を初期化する。
        /// </summary>
        public void Compact()
        {
            // Example: hidden false and locked true leave Flags None, while setting IsLocked to
            // false gives Flags Locked.
            Flags = ProtectionFlags.None;
            if (m_hidden)
                Flags |= ProtectionFlags.Hidden;
            if (!m_locked)
                Flags |= ProtectionFlags.Locked;
        }

        /// <summary>
        /// 初期化せずに、値を再構築する。
        /// </summary>
        public void Trim()
        {
            // Never removes a flag, so a flag set for a value that has since returned to its
            // default stays set.
            if (m_hidden)
                Flags |= ProtectionFlags.Hidden;
            if (!m_locked)
                Flags |= ProtectionFlags.Locked;
        }

        /// <summary>
        /// スタイルをマージする
        /// </summary>
        /// <param name="inner">trueなら style に設定されている値で上書きし、falseなら未設定の値だけを style から補う</param>
        public void Add(CellProtection style, bool inner = true)
        {
            // When style has no flags there is nothing to merge, and the outer path is skipped as
            // well.
            if (style.Flags == ProtectionFlags.None)
                return;
            if (inner)
                MergeInnner(style);
            else
                MargeOuter(style);
        }
        /// <summary>
        /// Copies each setting that style flags, then takes the union of the flags.
        /// </summary>
        void MergeInnner(CellProtection style)
        {
            if ((style.Flags & ProtectionFlags.Hidden) == ProtectionFlags.Hidden)
                IsHidden = style.IsHidden;
            if ((style.Flags & ProtectionFlags.Locked) == ProtectionFlags.Locked)
                IsLocked = style.IsLocked;
            Flags |= style.Flags;
        }
        /// <summary>
        /// Fills each setting that we do not flag from style, whether or not style flags it, then
        /// takes the union. Example: ours flags Hidden with IsHidden true and style flags Locked
        /// with IsLocked false. Hidden stays true, locked becomes false, and Flags ends as Hidden
        /// and Locked.
        /// </summary>
        void MargeOuter(CellProtection style)
        {
            if ((Flags & ProtectionFlags.Hidden) != ProtectionFlags.Hidden)
                IsHidden = style.IsHidden;
            if ((Flags & ProtectionFlags.Locked) != ProtectionFlags.Locked)
                IsLocked = style.IsLocked;
            Flags |= style.Flags;
        }

        /// <summary>
        /// style と同じ値を削除する
        /// </summary>
        public bool Contains(CellProtection style)
        {
            return Diff(style, false);
        }

        /// <summary>
        /// style と異なる値を削除する
        /// </summary>
        public bool Remove(CellProtection style)
        {
            return Diff(style, true);
        }

        /// <summary>
        /// style と比較して値を削除する
        /// </summary>
        /// <param name="same">true なら style と異なる値を、false なら同じ値を削除する。</param>
        bool Diff(CellProtection style, bool same)
        {
            // Example with same true: ours flags Locked with IsLocked false and style flags Locked
            // with IsLocked true, so the values differ, the Locked flag is cleared and true is
            // returned. With same false and equal values, the flag is cleared instead. Only Flags
            // change, never the settings.
            bool changed = false;
            bool ret = true;
            if ((Flags & ProtectionFlags.Hidden) == ProtectionFlags.Hidden)
            {
                bool diff = (style.Flags & ProtectionFlags.Hidden) != ProtectionFlags.Hidden
                    || (IsHidden != style.IsHidden);
                if (same ? diff : !diff)
                {
                    Flags &= ~ProtectionFlags.Hidden;
                    changed |= ret;
                }
            }
            if ((Flags & ProtectionFlags.Locked) == ProtectionFlags.Locked)
            {
                bool diff = (style.Flags & ProtectionFlags.Locked) != ProtectionFlags.Locked
                    || (IsLocked != style.IsLocked);
                if (same ? diff : !diff)
                {
                    Flags &= ~ProtectionFlags.Locked;
                    changed |= ret;
                }
            }
            return changed;
        }

        /// <summary>
        /// 全ての値を削除する。
        /// </summary>
        public void Clear()
        {
            // IsHidden and IsLocked keep their values; they just stop counting as set.
            Flags = ProtectionFlags.None;
        }

        /// <summary>Clear under the letter the style path calls it by (Worksheet2.BordersAndFormats.cs), as the other parts name it.</summary>
        public void aqe() => Clear();

        /// <summary>
        /// Marks both settings as set without changing their values.
        /// </summary>
        public void Normalize()
        {
            Flags = ProtectionFlags.All;
        }

        /// <summary>
        /// 全ての値が有効であればtrue。
        /// </summary>
        public bool IsEmpty()
        {
            return Flags == ProtectionFlags.All;
        }
    }
}
