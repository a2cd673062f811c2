/*
 * Options for a rule: flags, text, rank, an operator and an ordered list of RuleItem entries, with
 * value equality. Equals and GetHashCode use the same fields and both leave out Label, so options
 * that differ only in Label are equal. Clone copies each item so the two lists are independent.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class RuleOptions
    {
        /// <summary>
        /// Equals 255, the value of byte.MaxValue.
        /// </summary>
        public const int MaxPriority = byte.MaxValue;

        public int Position = -1;
        public HeaderAnchor Kind = HeaderAnchor.Normal;
        public bool IsEnabled = true;
        public bool IsStrict;
        public bool IsNegated;
        public bool IsTop;
        public bool IsPercent;
        public bool IsStopOnTrue = true;
        public string Text;
        public bool IsAbsolute;
        public int Rank = -1;
        public AxisType2 Operator;
        public List<RuleItem> Items = new List<RuleItem>();
        public string Label;

        public RuleOptions Clone()
        {
            // Items is rebuilt from RuleItem clones; the other fields come from MemberwiseClone.
            RuleOptions clone = (RuleOptions)MemberwiseClone();
            clone.Items = new List<RuleItem>();
            foreach (RuleItem ci in Items)
            {
                clone.Items.Add(ci.Clone());
            }
            return clone;
        }

        public override bool Equals(object obj)
        {
            // A null or non-RuleOptions argument yields false, because other?.Position is null and
            // the rest of the expression is skipped. Text uses ordinal string equality, so case
            // counts.
            RuleOptions other = obj as RuleOptions;
            return (other?.Position == Position && this.Kind == other.Kind && IsEnabled == other.IsEnabled && IsStrict == other.IsStrict && IsNegated == other.IsNegated && IsTop == other.IsTop && IsPercent == other.IsPercent && IsStopOnTrue == other.IsStopOnTrue && Text == other.Text && IsAbsolute == other.IsAbsolute && Operator == other.Operator && Rank == other.Rank && ItemsEqual(Items, other.Items));
        }

        /// <summary>
        /// Compares items pairwise in order through RuleItem.Equals; lists of different length are
        /// unequal at once.
        /// </summary>
        private static bool ItemsEqual(List<RuleItem> first, List<RuleItem> second)
        {
            if (first.Count != second.Count)
            {
                return false;
            }
            for (int i = 0; i < first.Count; i++)
            {
                if (!first[i].Equals(second[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            int num = 17;
            num = num * 31 + Position;
            num = num * 31 + (int)Kind;
            num = num * 31 + IsEnabled.GetHashCode();
            num = num * 31 + IsStrict.GetHashCode();
            num = num * 31 + IsNegated.GetHashCode();
            num = num * 31 + IsTop.GetHashCode();
            num = num * 31 + IsPercent.GetHashCode();
            num = num * 31 + IsStopOnTrue.GetHashCode();
            // A null Text adds 0, which agrees with Equals treating two null texts as equal.
            num = num * 31 + ((Text != null) ? Text.GetHashCode() : 0);
            num = num * 31 + IsAbsolute.GetHashCode();
            num = num * 31 + (int)Operator;
            num = num * 31 + Rank;
            // Item hashes are folded in order, because Equals compares items in order.
            for (int i = 0; i < Items.Count; i++)
            {
                num = num * 31 + Items[i].GetHashCode();
            }
            return num;
        }
    }
}
