/*
 * A plain holder that pairs one CommentShape model with a list of Anchor objects; both are set and
 * read through properties without checks.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
	internal class ShapeContainer
	{
		private CommentShape shape;

		private IList<Anchor> anchors;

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

		public IList<Anchor> Anchors
		{
			get
			{
				return this.anchors;
			}
			set
			{
				this.anchors = value;
			}
		}

		public ShapeContainer()
		{
		}
	}
}
