/*
 * A plain holder for one CommentShape model and a name; ThreadedCommentShape wraps its model in it
 * for FormatConverter.
 */
namespace GrapeCity.Documents.Excel.Drawing
{
	internal class ShapeEntry
	{
		private CommentShape shape;

		private string name;

		public CommentShape Shape
		{
			get
			{
				return this.shape;
			}
			set
			{
				this.shape = value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public ShapeEntry()
		{
		}
	}
}
