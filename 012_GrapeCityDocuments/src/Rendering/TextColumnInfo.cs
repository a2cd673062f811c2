/*
 * Reads a TextColumn's width and space-after once, in the constructor. Width and SpaceAfter keep
 * those values even if the column changes later, while Column returns the column object itself.
 */
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Rendering
{
	internal class TextColumnInfo
	{

        private readonly TextColumn column;

        private readonly float? width;

        private readonly float? spaceAfter;

		public TextColumn Column
		{
			get
			{
                return column;
			}
		}

		public float? Width
		{
			get
			{
                return width;
			}
		}

		public float? SpaceAfter
		{
			get
			{
                return spaceAfter;
			}
		}

        internal TextColumnInfo(TextColumn column)
		{
            this.column = column;
            width = column.Width;
            spaceAfter = column.SpaceAfter;
        }
    }
}
