/*
 * Carries the output of a spill pass: fragments in creation order and an index from
 * region_row_column keys to the fragment covering each cell. The combined passes take both
 * collections from a first pass and keep mutating those same instances.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class SplitResult
    {
        public List<Fragment2> Fragments
        {
            get => this.fragments;
            set => this.fragments = value;
        }
        public Dictionary<string, Fragment2> Index
        { 
            get => this.index; 
            set => this.index = value; 
        }

        private List<Fragment2> fragments = new List<Fragment2>();
        private Dictionary<string, Fragment2> index = new Dictionary<string, Fragment2>();
        public SplitResult()
        {
        }
        public SplitResult(List<Fragment2> fragments, Dictionary<string, Fragment2> index)
        {
            this.Fragments = fragments;
            this.Index = index;

        }
    }
}
