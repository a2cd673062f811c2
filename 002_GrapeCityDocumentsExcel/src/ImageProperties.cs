/*
 * Holds descriptive values for an image (key, label, note, index and count), but its identity
 * rests on Key alone. Equals compares only Key, ordinally and case-sensitively, and GetHashCode
 * hashes only Key, giving 0 for a null key. So two instances with the same Key but different
 * labels are equal. Clone copies all five values into a new instance.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal sealed class ImageProperties : ICloneable, IEquatable<ImageProperties>
    {
        private string key;
        private string label;
        private string note;
        private int? index;
        private int? count;

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public string Label
        {
            get { return label; }
            set { label = value; }
        }

        public string Note
        {
            get { return note; }
            set { note = value; }
        }

        public int? Index
        {
            get { return index; }
            set { index = value; }
        }

        public int? Count
        {
            get { return count; }
            set { count = value; }
        }

        public object Clone()
        {
            return new ImageProperties
            {
                Key = Key,
                Label = Label,
                Note = Note,
                Index = Index,
                Count = Count
            };
        }

        public bool Equals(ImageProperties a)
        {
            if (a == null)
            {
                return false;
            }

            // Two instances whose keys are both null compare equal, because string.Equals treats
            // two nulls as equal.
            return string.Equals(Key, a.Key, System.StringComparison.Ordinal);
        }

        public override bool Equals(object a)
        {
            return Equals(a as ImageProperties);
        }

        public override int GetHashCode()
        {
            if (Key != null)
            {
                return Key.GetHashCode();
            }

            return 0;
        }
    }
}
