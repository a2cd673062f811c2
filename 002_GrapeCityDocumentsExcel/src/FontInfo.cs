/*
 * Public value type describing a font by name plus bold and italic switches, with value equality
 * over all three and matching == and != operators.
 */
using System;

#nullable enable

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Font の情報
    /// </summary>
    public struct FontInfo
    {
        private string? _name;
        private bool _bold;
        private bool _italic;

        /// <summary>
        /// 名称
        /// </summary>
        public string? Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// ボールド体であるか
        /// </summary>
        public bool Bold
        {
            get { return _bold; }
            set { _bold = value; }
        }
        /// <summary>
        /// イタリック体であるか
        /// </summary>
        public bool Italic
        {
            get { return _italic; }
            set { _italic = value; }
        }

        public override bool Equals(object? obj)
        {
            if (!(obj is FontInfo)) return false;

            var other = (FontInfo)obj;

            // Names are compared with string ==, which is ordinal and case-sensitive, so "Sans"
            // and "sans" differ.
            return Name == other.Name && Bold == other.Bold && Italic == other.Italic;
        }

        public override int GetHashCode()
        {
            // Name takes part only when set and is XORed with the two bool hashes; since those are
            // 1 and 0, Bold and Italic both true hash like both false.
            if (Name != null)
                return Name.GetHashCode() ^ Bold.GetHashCode() ^ Italic.GetHashCode();
            else
                return Bold.GetHashCode() ^ Italic.GetHashCode();
        }

        public static bool operator ==(FontInfo left, FontInfo right) => left.Equals(right);
        public static bool operator !=(FontInfo left, FontInfo right) => !left.Equals(right);
    }
}
