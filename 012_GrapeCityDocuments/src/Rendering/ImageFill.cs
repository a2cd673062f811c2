/*
 * Paints a shape area with a picture taken from document image data. The constructor reads the
 * picture source, transparency, flips, crop edges, and either tiling scale and alignment or
 * stretch insets into readonly fields, scaled to fractions. Paint loads the bitmap lazily from
 * bytes or a file path, applies the flip and tile scaling, then crops it or adjusts the target
 * rectangle, and draws it clipped to the path. A bitmap loaded during Paint becomes the cached
 * image and goes to the page layout for disposal when the element has a page; otherwise it may be
 * disposed right after drawing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Rendering
{
	internal class ImageFill : Fill
	{
		public override FillType FillType
		{
			get
			{
				return FillType.Image;
			}
		}

		public override void Paint(GcGraphics graphics, IPath path, RectangleF rect, LayoutElement elem, ColorTint fillCtx)
		{
			GcBitmap gcBitmap = this.image;
			// Stays true while a live cached bitmap is used and turns false once a bitmap is
			// loaded in this call; it later decides whether pixels are clipped and who disposes
			// the bitmap.
			bool flag = true;
			bool flag2 = gcBitmap == null || gcBitmap.IsDisposed;
			if (flag2)
			{
				try
				{
					gcBitmap = null;
					bool flag3 = this.imageBytes != null;
					if (flag3)
					{
						gcBitmap = new GcBitmap();
						gcBitmap.Load(this.imageBytes, 0, null);
						flag = false;
					}
					else
					{
						// Used only when no bytes were given; a blank or missing path leaves
						// gcBitmap null, so nothing is drawn.
						bool flag4 = !string.IsNullOrWhiteSpace(this.imagePath) && File.Exists(this.imagePath);
						if (flag4)
						{
							gcBitmap = new GcBitmap();
							gcBitmap.Load(this.imagePath, 0, null);
							flag = false;
						}
					}
					bool flag5 = gcBitmap != null;
					if (flag5)
					{
						// One flip alone gives a mirror, and both flips together equal a 180
						// degree rotation; the original bitmap is disposed once the transformed
						// copy exists.
						bool flag6 = this.hFlip || this.vFlip;
						if (flag6)
						{
							FlipRotateAction action;
							bool flag7 = !this.vFlip;
							if (flag7)
							{
								action = FlipRotateAction.FlipHorizontal;
							}
							else
							{
								bool flag8 = !this.hFlip;
								if (flag8)
								{
									action = FlipRotateAction.FlipVertical;
								}
								else
								{
									action = FlipRotateAction.Rotate180;
								}
							}
							GcBitmap img = gcBitmap.FlipRotate(action, null);
							gcBitmap.Dispose();
							gcBitmap = img;
						}
						bool flag9 = this.isTile;
						if (flag9)
						{
							// Scales round to the nearest pixel, e.g. scale 0.5 on 301 pixels
							// gives (int)(150.5 + 0.5) = 151; a result of 0 falls back to the
							// original size.
							int num = (int)(this.scaleX * (float)gcBitmap.PixelWidth + 0.5f);
							int num2 = (int)(this.scaleY * (float)gcBitmap.PixelHeight + 0.5f);
							bool flag10 = num == 0;
							if (flag10)
							{
								num = gcBitmap.PixelWidth;
							}
							bool flag11 = num2 == 0;
							if (flag11)
							{
								num2 = gcBitmap.PixelHeight;
							}
							GcBitmap img2 = gcBitmap.Resize(num, num2, InterpolationMode.Linear, null);
							gcBitmap.Dispose();
							gcBitmap = img2;
						}
					}
				}
				catch (Exception)
				{
					// Any failure while loading or transforming ends painting without drawing.
					gcBitmap.Dispose();
					return;
				}
			}
			bool flag12 = gcBitmap != null;
			if (flag12)
			{
				ImageAlign imageAlign;
				bool flag13 = this.isTile;
				if (flag13)
				{
					imageAlign = this.imageAlign;
				}
				else
				{
					imageAlign = ImageAlign.StretchImage;
					// Stretch insets shrink the target rectangle by fractions of its own size,
					// e.g. width 100 with left 0.1 and right 0.2 moves X by 10 and leaves width
					// 70.
					rect.X += this.stretchLeftEdge * rect.Width;
					rect.Y += this.stretchTopEdge * rect.Height;
					rect.Width -= (this.stretchLeftEdge + this.stretchRightEdge) * rect.Width;
					rect.Height -= (this.stretchTopEdge + this.stretchBottomEdge) * rect.Height;
					bool flag14 = this.doCrop;
					if (flag14)
					{
						int pixelWidth = gcBitmap.PixelWidth;
						int pixelHeight = gcBitmap.PixelHeight;
						// Positive crop fractions become pixel counts rounded to nearest, e.g. 0.1
						// of 200 pixels is 20; negative fractions crop nothing here and are
						// handled as padding below.
						int num3 = (this.cropLeftEdge >= 0f) ? ((int)(this.cropLeftEdge * (float)pixelWidth + 0.5f)) : 0;
						int num4 = (this.cropRightEdge >= 0f) ? ((int)(this.cropRightEdge * (float)pixelWidth + 0.5f)) : 0;
						int num5 = (this.cropTopEdge >= 0f) ? ((int)(this.cropTopEdge * (float)pixelHeight + 0.5f)) : 0;
						int num6 = (this.cropBottomEdge >= 0f) ? ((int)(this.cropBottomEdge * (float)pixelHeight + 0.5f)) : 0;
						// A crop that removes the whole width or height leaves nothing to draw, so
						// the bitmap is disposed and painting stops.
						bool flag15 = num3 + num4 >= pixelWidth || num5 + num6 >= pixelHeight;
						if (flag15)
						{
							gcBitmap.Dispose();
							return;
						}
						Rectangle rectangle = new Rectangle(0, 0, pixelWidth, pixelHeight);
						bool flag16 = false;
						bool flag17 = num3 > 0;
						if (flag17)
						{
							rectangle.X += num3;
							rectangle.Width -= num3;
							flag16 = true;
						}
						bool flag18 = num5 > 0;
						if (flag18)
						{
							rectangle.Y += num5;
							rectangle.Height -= num5;
							flag16 = true;
						}
						bool flag19 = num4 > 0;
						if (flag19)
						{
							rectangle.Width -= num4;
							flag16 = true;
						}
						bool flag20 = num6 > 0;
						if (flag20)
						{
							rectangle.Height -= num6;
							flag16 = true;
						}
						// Pixels are clipped only from a bitmap loaded in this call; a cached
						// bitmap was stored after its clip in an earlier call.
						bool flag21 = flag16 && !flag;
						if (flag21)
						{
							GcBitmap gcBitmap2 = gcBitmap.Clip(rectangle, false);
							gcBitmap.Dispose();
							gcBitmap = gcBitmap2;
						}
						// Negative left or right crops add empty space by drawing into a narrower
						// part of rect. With 200 pixels, left -0.25 and no other crop, num8 = 50 +
						// 200 = 250, so X moves by 20% of rect's width and the width becomes 80%
						// of it.
						float num7 = 0f;
						bool flag22 = this.cropLeftEdge < 0f;
						if (flag22)
						{
							num7 -= this.cropLeftEdge;
						}
						bool flag23 = this.cropRightEdge < 0f;
						if (flag23)
						{
							num7 -= this.cropRightEdge;
						}
						bool flag24 = num7 > 0f;
						if (flag24)
						{
							float num8 = num7 * (float)pixelWidth + (float)rectangle.Width;
							bool flag25 = this.cropLeftEdge < 0f;
							if (flag25)
							{
								rect.X += rect.Width * -this.cropLeftEdge * (float)pixelWidth / num8;
							}
							rect.Width *= (float)rectangle.Width / num8;
						}
						// Same padding rule vertically, using pixel and rectangle heights.
						float num9 = 0f;
						bool flag26 = this.cropTopEdge < 0f;
						if (flag26)
						{
							num9 -= this.cropTopEdge;
						}
						bool flag27 = this.cropBottomEdge < 0f;
						if (flag27)
						{
							num9 -= this.cropBottomEdge;
						}
						bool flag28 = num9 > 0f;
						if (flag28)
						{
							float num10 = num9 * (float)pixelHeight + (float)rectangle.Height;
							bool flag29 = this.cropTopEdge < 0f;
							if (flag29)
							{
								rect.Y += rect.Height * -this.cropTopEdge * (float)pixelHeight / num10;
							}
							rect.Height *= (float)rectangle.Height / num10;
						}
					}
				}
				try
				{
					// A GeometryRecorder gets only a solid red fill of the path; other graphics
					// draw the image clipped to the path with the chosen alignment and opacity.
					GeometryRecorder geometryRecorder = graphics as GeometryRecorder;
					bool flag30 = geometryRecorder != null;
					if (flag30)
					{
						graphics.FillPath(path, Color.Red);
					}
					else
					{
						using (graphics.PushClip(path))
						{
							graphics.DrawImage(gcBitmap, rect, null, imageAlign, this.opacity);
						}
					}
				}
				finally
				{
					// Only a bitmap loaded in this call is handed on: with a page it becomes the
					// cache and the page layout disposes it later; without one it is disposed here
					// only if the graphics allows disposing images after drawing.
					bool flag31 = !flag;
					if (flag31)
					{
						Page page = elem.Page;
						bool flag32 = page == null;
						if (flag32)
						{
							bool imageCanBeDisposedAfterDrawing = graphics.ImageCanBeDisposedAfterDrawing;
							if (imageCanBeDisposedAfterDrawing)
							{
								gcBitmap.Dispose();
							}
						}
						else
						{
							this.image = gcBitmap;
							page.WordLayout.AddDisposable(gcBitmap);
						}
					}
				}
			}
		}

		public override bool IsSolid
		{
			get
			{
				return false;
			}
		}

		public override Color Color
		{
			get
			{
				return Color.Empty;
			}
		}

		public override bool HasOpacity
		{
			get
			{
				// Opacity must exceed a small threshold to count, so a fully transparent image
				// reports false.
				return this.opacity > 0.00196f;
			}
		}

		/// <summary>
		/// Reads every fill setting once; Paint only reads them back, apart from the image cache.
		/// </summary>
		internal ImageFill(GrapeCity.Documents.Word.ImageData imgData, SharedObject so, ShapeLayout shape)
		{
			// Embedded bytes take precedence over a source URI; a URI that is neither a local file
			// nor a public web address leaves both sources null, so Paint draws nothing.
			byte[] imageBytes = imgData.ImageBytes;
			bool flag = imageBytes != null;
			if (flag)
			{
				this.imageBytes = imageBytes;
			}
			else
			{
				Uri source = imgData.Source;
				bool flag2 = source != null;
				if (flag2)
				{
					bool flag3 = source.IsFile && source.IsLoopback;
					if (flag3)
					{
						this.imagePath = source.LocalPath;
					}
					else if (GrapeCity.Documents.Word.ImageData.IsPublicWebAddress(source))
					{
						using (WebClient webClient = new WebClient())
						{
							// The temp file is registered with the page layout before downloading,
							// so it is tracked even if the download throws.
							string tempFileName = Path.GetTempFileName();
							shape.Page.Layout.AddTempFile(tempFileName);
							webClient.DownloadFile(source, tempFileName);
							this.imagePath = tempFileName;
						}
					}
				}
			}
			// Transparency 0.3 gives opacity 0.7.
			this.opacity = 1f - imgData.Transparency;
			this.hFlip = so.HorizontalFlip;
			this.vFlip = so.VerticalFlip;
			// Crop values are multiplied by 0.01, so 25 becomes 0.25 of a dimension. Under a flip
			// the left/right or top/bottom crops swap, because Paint applies them to the already
			// flipped bitmap.
			bool fillImage = imgData.HasCrop;
			if (fillImage)
			{
				EdgeExtent crop = imgData.Crop;
				this.doCrop = true;
				this.cropLeftEdge = (float)crop.LeftEdge * 0.01f;
				this.cropRightEdge = (float)crop.RightEdge * 0.01f;
				this.cropTopEdge = (float)crop.TopEdge * 0.01f;
				this.cropBottomEdge = (float)crop.BottomEdge * 0.01f;
				bool flag4 = this.hFlip;
				if (flag4)
				{
					float cropLeftEdge = this.cropRightEdge;
					float cropRightEdge = this.cropLeftEdge;
					this.cropLeftEdge = cropLeftEdge;
					this.cropRightEdge = cropRightEdge;
				}
				bool flag5 = this.vFlip;
				if (flag5)
				{
					float cropBottomEdge = this.cropTopEdge;
					float cropRightEdge = this.cropBottomEdge;
					this.cropBottomEdge = cropBottomEdge;
					this.cropTopEdge = cropRightEdge;
				}
			}
			// Tiled fills set scale factors and an alignment; other fills set stretch insets
			// instead, so only one of the two field groups is filled.
			bool flag6 = imgData.FillType == ImageFillType.Tile;
			if (flag6)
			{
				this.isTile = true;
				TileFill tile = imgData.Tile;
				this.scaleX = (float)tile.HorizontalScale * 0.01f;
				this.scaleY = (float)tile.VerticalScale * 0.01f;
				ImageAlignHorz horz;
				ImageAlignVert vert;
				// Alignments not listed, including top-left, fall back to left and top.
				switch (tile.Alignment)
				{
				case RectangleAlignment.Top:
					horz = ImageAlignHorz.Center;
					vert = ImageAlignVert.Top;
					break;
				case RectangleAlignment.TopRight:
					horz = ImageAlignHorz.Right;
					vert = ImageAlignVert.Top;
					break;
				case RectangleAlignment.Left:
					horz = ImageAlignHorz.Left;
					vert = ImageAlignVert.Center;
					break;
				case RectangleAlignment.Center:
					horz = ImageAlignHorz.Center;
					vert = ImageAlignVert.Center;
					break;
				case RectangleAlignment.Right:
					horz = ImageAlignHorz.Right;
					vert = ImageAlignVert.Center;
					break;
				case RectangleAlignment.BottomLeft:
					horz = ImageAlignHorz.Left;
					vert = ImageAlignVert.Bottom;
					break;
				case RectangleAlignment.Bottom:
					horz = ImageAlignHorz.Center;
					vert = ImageAlignVert.Bottom;
					break;
				case RectangleAlignment.BottomRight:
					horz = ImageAlignHorz.Right;
					vert = ImageAlignVert.Bottom;
					break;
				default:
					horz = ImageAlignHorz.Left;
					vert = ImageAlignVert.Top;
					break;
				}
				// Flips mirror the alignment, left to right and top to bottom; center alignments
				// stay unchanged.
				bool flag7 = this.hFlip;
				if (flag7)
				{
					bool flag8 = horz == ImageAlignHorz.Left;
					if (flag8)
					{
						horz = ImageAlignHorz.Right;
					}
					else
					{
						bool flag9 = horz == ImageAlignHorz.Right;
						if (flag9)
						{
							horz = ImageAlignHorz.Left;
						}
					}
				}
				bool flag10 = this.vFlip;
				if (flag10)
				{
					bool flag11 = vert == ImageAlignVert.Top;
					if (flag11)
					{
						vert = ImageAlignVert.Bottom;
					}
					else
					{
						bool flag12 = vert == ImageAlignVert.Bottom;
						if (flag12)
						{
							vert = ImageAlignVert.Top;
						}
					}
				}
				this.imageAlign = new ImageAlign(horz, vert, false, false, false, true, true);
			}
			else
			{
				EdgeExtent stretch = imgData.Stretch;
				this.stretchLeftEdge = (float)stretch.LeftEdge * 0.01f;
				this.stretchRightEdge = (float)stretch.RightEdge * 0.01f;
				this.stretchTopEdge = (float)stretch.TopEdge * 0.01f;
				this.stretchBottomEdge = (float)stretch.BottomEdge * 0.01f;
				// Stretch insets swap under flips the same way crop edges do.
				bool flag13 = this.hFlip;
				if (flag13)
				{
					float stretchLeftEdge = this.stretchRightEdge;
					float stretchRightEdge = this.stretchLeftEdge;
					this.stretchLeftEdge = stretchLeftEdge;
					this.stretchRightEdge = stretchRightEdge;
				}
				bool flag14 = this.vFlip;
				if (flag14)
				{
					float stretchBottomEdge = this.stretchTopEdge;
					float stretchRightEdge = this.stretchBottomEdge;
					this.stretchBottomEdge = stretchBottomEdge;
					this.stretchTopEdge = stretchRightEdge;
				}
			}
		}

		private readonly byte[] imageBytes;

		private readonly string imagePath;

		/// <summary>
		/// The only mutable field: the bitmap Paint caches after drawing an element that has a
		/// page, reused while it is not disposed.
		/// </summary>
		private GcBitmap image;

		private readonly ImageAlign imageAlign;

		private readonly float cropLeftEdge;

		private readonly float cropRightEdge;

		private readonly float cropTopEdge;

		private readonly float cropBottomEdge;

		private readonly float stretchLeftEdge;

		private readonly float stretchRightEdge;

		private readonly float stretchTopEdge;

		private readonly float stretchBottomEdge;

		private readonly float scaleX;

		private readonly float scaleY;

		private readonly float opacity;

		private readonly bool hFlip;

		private readonly bool vFlip;

		/// <summary>
		/// True only when the image data had a crop; Paint ignores the crop fields otherwise.
		/// </summary>
		private readonly bool doCrop;

		/// <summary>
		/// Selects tile scaling and alignment in Paint; otherwise the stretch insets and crop are
		/// applied.
		/// </summary>
		private readonly bool isTile;
	}
}
