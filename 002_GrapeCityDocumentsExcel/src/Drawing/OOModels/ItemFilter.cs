/*
 * Pairs an optional integer index with a read-only list of names. Neither is checked or copied
 * here.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class ItemFilter
    {
        private int? index;

        private IReadOnlyList<string> names;

        public int? Index { get => this.index; set => this.index = value; }

        public IReadOnlyList<string> Names { get => this.names; set => this.names = value; }
    }
}
