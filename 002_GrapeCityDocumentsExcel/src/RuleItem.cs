/*
 * Condition item with a row index, a set of boolean tests and a list of target ints, compared by
 * value so lists of items can be matched. Equals and GetHashCode cover the same fields, so equal
 * items hash alike. Clone copies Targets so the clone can be edited on its own.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class RuleItem
    {
        public int Index = -1;
        public bool IsInverted;
        public bool IsRelative;
        public bool IsFirst;
        public bool IsLast;
        public bool IsEqual;
        public bool IsBetween;
        public bool IsGreater;
        public bool IsLess;
        public bool IsBlank;
        public bool IsActive = true;
        public bool IsError;
        public bool IsText;
        public bool IsNumber;
        public bool IsDate;
        public bool IsEmpty;
        public List<int> Targets = new List<int>();
        public RuleItem Clone()
        {
            RuleItem clone = (RuleItem)MemberwiseClone();
            clone.Targets = new List<int>(Targets);
            return clone;
        }

        public override bool Equals(object obj)
        {
            // For a null or non-RuleItem argument, other?.Index is null and never equals an int,
            // so && stops before other is used and the result is false.
            RuleItem other = obj as RuleItem;
            return (other?.Index == Index && IsActive == other.IsActive && IsRelative == other.IsRelative && IsBlank == other.IsBlank && IsEqual == other.IsEqual && IsNumber == other.IsNumber && IsFirst == other.IsFirst && IsLast == other.IsLast && IsInverted == other.IsInverted && IsBetween == other.IsBetween && IsGreater == other.IsGreater && IsLess == other.IsLess && IsText == other.IsText && IsError == other.IsError && IsEmpty == other.IsEmpty && IsDate == other.IsDate && TargetsEqual(Targets, other.Targets));
        }

        /// <summary>
        /// Order matters: [1, 2] and [2, 1] are unequal. Both lists must be non-null.
        /// </summary>
        private static bool TargetsEqual(List<int> first, List<int> second)
        {
            if (first.Count != second.Count)
            {
                return false;
            }
            for (int i = 0; i < first.Count; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Starts at 17, then multiplies by 31 and adds each field; a bool adds 1 for true and
            // 0 for false. With Index 0 and IsActive true, the first steps give 527 and then
            // 16338. Overflow wraps in an unchecked context.
            int num = 17;
            num = num * 31 + Index;
            num = num * 31 + IsActive.GetHashCode();
            num = num * 31 + IsRelative.GetHashCode();
            num = num * 31 + IsBlank.GetHashCode();
            num = num * 31 + IsEqual.GetHashCode();
            num = num * 31 + IsNumber.GetHashCode();
            num = num * 31 + IsFirst.GetHashCode();
            num = num * 31 + IsLast.GetHashCode();
            num = num * 31 + IsInverted.GetHashCode();
            num = num * 31 + IsBetween.GetHashCode();
            num = num * 31 + IsGreater.GetHashCode();
            num = num * 31 + IsLess.GetHashCode();
            num = num * 31 + IsText.GetHashCode();
            num = num * 31 + IsError.GetHashCode();
            num = num * 31 + IsEmpty.GetHashCode();
            num = num * 31 + IsDate.GetHashCode();
            // Targets are folded in order, matching the order-sensitive comparison in Equals.
            for (int i = 0; i < Targets.Count; i++)
            {
                num = num * 31 + Targets[i];
            }
            return num;
        }
    }
}
