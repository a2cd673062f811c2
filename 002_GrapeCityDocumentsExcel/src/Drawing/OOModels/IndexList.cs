/*
 * Wraps a list of unsigned indices that starts empty. ShapeProperties.Clone calls its Clone.
 */
using System.Collections.Generic;

#nullable disable

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class IndexList
    {
        private List<uint> indices;

        public IndexList()
        {
            this.indices = new List<uint>();
        }

        public IndexList Clone()
        {
            var result = (IndexList)this.MemberwiseClone();
            if (this.indices != null)
            {
                // Copying the list gives a full copy because uint elements are values. A null list
                // stays null.
                result.indices = new List<uint>(this.indices);
            }
            return result;
        }

        public List<uint> Indices
        {
            get
            {
                return this.indices;
            }

            set
            {
                this.indices = value;
            }
        }
    }
}
