/*
 * Tracks how a picture is cropped inside its shape by holding the picture's full size and the
 * offset of the picture's centre from the shape's centre. The shape setters move or resize the
 * shape while changing the offset so the picture stays in place. The space getters derive each
 * side's crop from these values. The Set…Crop methods do the reverse, turning one side's crop back
 * into shape bounds and a new offset.
 */
namespace GrapeCity.Documents.Excel.Drawing
{
	internal class PictureCrop : ICrop
	{
		private readonly DrawingShape shape;
		/// <summary>
		/// How far the picture's centre lies from the shape's centre along each axis; a positive
		/// value shrinks the left or top crop and grows the right or bottom crop by the same
		/// amount.
		/// </summary>
		private double offsetX;
		private double offsetY;
		/// <summary>
		/// The uncropped picture size, taken from the shape's size when the crop is created.
		/// </summary>
		private double pictureWidth;
		private double pictureHeight;
		public double PictureHeight
		{
			get
			{
				return this.pictureHeight;
			}
			set
			{
				this.pictureHeight = value;
			}
		}
		public double PictureOffsetX
		{
			get
			{
				return this.offsetX;
			}
			set
			{
				this.offsetX = value;
			}
		}
		public double PictureOffsetY
		{
			get
			{
				return this.offsetY;
			}
			set
			{
				this.offsetY = value;
			}
		}
		public double PictureWidth
		{
			get
			{
				return this.pictureWidth;
			}
			set
			{
				this.pictureWidth = value;
			}
		}
		public double ShapeHeight
		{
			get
			{
				return this.shape.Height;
			}
			set
			{
				// The old height is read before resizing. Half the change is added to the
				// offset: 80 to 60 adds 10.
				this.offsetY += (ShapeHeight - value) / 2.0;
				this.shape.SetHeightInPoints(value);
			}
		}
		public double ShapeLeft
		{
			get
			{
				return this.shape.Left;
			}
			set
			{
				// Moving the shape right by d lowers offsetX by d, so the picture keeps its place
				// on the sheet and the crop edges shift.
				this.offsetX -= value - this.shape.Left;
				this.shape.Left = value;
			}
		}
		public double ShapeTop
		{
			get
			{
				return this.shape.Top;
			}
			set
			{
				this.offsetY -= value - this.shape.Top;
				this.shape.Top = value;
			}
		}
		public double ShapeWidth
		{
			get
			{
				return this.shape.Width;
			}
			set
			{
				// The old width is read before resizing, as in the height setter, so the added
				// offset is half the size change.
				this.offsetX += (ShapeWidth - value) / 2.0;
				this.shape.SetWidthInPoints(value);
			}
		}
		internal double GetLeftSpace()
		{
			// With picture width 100, shape width 60 and offsetX 0, both sides crop 20; offsetX 5
			// gives left 15 and right 25.
			return (this.PictureWidth - this.ShapeWidth) / 2.0 - this.offsetX;
		}
		internal double GetRightSpace()
		{
			return (this.PictureWidth - this.ShapeWidth) / 2.0 + this.offsetX;
		}
		internal double GetTopSpace()
		{
			return (this.PictureHeight - this.ShapeHeight) / 2.0 - this.offsetY;
		}
		internal double GetBottomSpace()
		{
			return (this.PictureHeight - this.ShapeHeight) / 2.0 + this.offsetY;
		}
		internal void SetLeftCrop(double left)
		{
			// Right space is read before the shape changes so the right edge stays fixed. With
			// picture 100, shape 60, offset 0 and left 30: delta 10 moves the shape right, width
			// becomes 50, offsetX becomes -5, and GetLeftSpace then returns 30.
			double rightSpace = this.GetRightSpace();
			double delta = left - this.GetLeftSpace();
			this.shape.Left += delta;
			this.shape.SetWidthInPoints(this.PictureWidth - left - rightSpace);
			this.offsetX = (rightSpace - left) / 2.0;
		}
		internal void SetRightCrop(double right)
		{
			// The shape's left edge is not moved, so only the width and the offset change.
			double leftSpace = this.GetLeftSpace();
			this.shape.SetWidthInPoints(this.PictureWidth - leftSpace - right);
			this.offsetX = (right - leftSpace) / 2.0;
		}
		internal void SetTopCrop(double top)
		{
			double bottomSpace = this.GetBottomSpace();
			double delta = top - this.GetTopSpace();
			this.shape.Top += delta;
			this.shape.SetHeightInPoints(this.PictureHeight - top - bottomSpace);
			this.offsetY = (bottomSpace - top) / 2.0;
		}
		internal void SetBottomCrop(double bottom)
		{
			double topSpace = this.GetTopSpace();
			this.shape.SetHeightInPoints(this.PictureHeight - topSpace - bottom);
			this.offsetY = (bottom - topSpace) / 2.0;
		}
		public PictureCrop(DrawingShape shape)
		{
			this.shape = shape;
			// The picture size starts equal to the shape size with zero offsets, so a new crop
			// crops nothing.
			this.InitializeSize();
		}
		private void InitializeSize()
		{
			this.pictureHeight = this.shape.Height;
			this.pictureWidth = this.shape.Width;
		}
		internal PictureCrop Clone()
		{
			// The clone shares the same shape object; only the size and offset values are copied.
			return new PictureCrop(this.shape)
			{
				pictureHeight = this.pictureHeight,
				offsetX = this.offsetX,
				offsetY = this.offsetY,
				pictureWidth = this.pictureWidth
			};
		}
	}
}
