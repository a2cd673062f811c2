/*
 * Pairs two PivotFieldSettings with an arbitrary tag object. Matches reports true only when the
 * first settings' source, or one of its cf ancestors, equals firstSource and the second settings'
 * source chain likewise contains secondSource.
 */
namespace GrapeCity.Documents.Excel
{
    using System;

    internal class ItemPair
    {
        private PivotFieldSettings first;
        private PivotFieldSettings second;
        private object tag;

        public ItemPair(PivotFieldSettings firstSettings, PivotFieldSettings secondSettings, object tagValue)
        {
            this.First = firstSettings;
            this.Second = secondSettings;
            this.Tag = tagValue;
        }

        public PivotFieldSettings First
        {
            get { return this.first; }
            set { this.first = value; }
        }

        public PivotFieldSettings Second
        {
            get { return this.second; }
            set { this.second = value; }
        }

        public object Tag
        {
            get { return this.tag; }
            set { this.tag = value; }
        }

        public bool Matches(CellAddress firstSource, CellAddress secondSource)
        {
            return this.ContainsSource(this.First.Source, firstSource) && this.ContainsSource(this.Second.Source, secondSource);
        }

        /// <summary>
        /// Walks up from source through its cf links; equality is whatever Equals CellAddress
        /// defines, and the walk ends at the first hit or a null parent.
        /// </summary>
        private bool ContainsSource(CellAddress source, CellAddress target)
        {
            if (source.Equals(target))
            {
                return true;
            }
            return source.cf != null && this.ContainsSource(source.cf, target);
        }
    }
}
