namespace GrapeCity.Documents.Excel.AutoIo.WorksheetStyles
{
    /// <summary>
    /// The "labelOptions" JSON object of a cell style (a cell's label: its alignment, visibility,
    /// font, fore colour and margin), field by field as the style serializer writes it: f
    /// alignment, g visibility, h font, i foreColor, j margin. Styles are compared and hashed by
    /// value, so two label options with the same fields are equal.
    /// </summary>
    internal class LabelOptions
    {
        public int? f;

        public ElementModel g;

        public Styles.FontInfo2 h;

        public string i;

        public string j;

        /// <summary>A copy with its own font.</summary>
        public LabelOptions Clone()
        {
            LabelOptions copy = (LabelOptions)this.MemberwiseClone();
            if (this.h != null)
            {
                copy.h = this.h.Clone();
            }
            return copy;
        }

        private static string Text(ElementModel value)
        {
            return value == null ? null : value.ToString();
        }

        public override bool Equals(object obj)
        {
            LabelOptions other = obj as LabelOptions;
            return other != null
                && this.f == other.f
                && Text(this.g) == Text(other.g)
                && object.Equals(this.h, other.h)
                && this.i == other.i
                && this.j == other.j;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 31 + (this.f.HasValue ? this.f.Value : -1);
            hash = hash * 31 + (Text(this.g) == null ? 0 : Text(this.g).GetHashCode());
            hash = hash * 31 + (this.h == null ? 0 : this.h.GetHashCode());
            hash = hash * 31 + (this.i == null ? 0 : this.i.GetHashCode());
            hash = hash * 31 + (this.j == null ? 0 : this.j.GetHashCode());
            return hash;
        }
    }
}
