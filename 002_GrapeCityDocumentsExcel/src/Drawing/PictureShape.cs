/*
 * Represents a picture placed on a sheet: the constructors and factories load image bytes from a
 * stream or a path, or store only a reference for a linked picture, into a PictureFormat that
 * keeps the image data. Saving goes through BuildModel and SaveFormula, which reuse or clone the
 * Picture2 model kept from loading and write the picture format, non-visual properties and shape
 * geometry into it. Loading goes through LoadFromModel and OnFormulaLoaded, which rebuild the
 * picture format from that model. ToVmlShape writes a VML form for linked pictures, and CopyTo
 * copies a shape by building a model and loading it into a new shape.
 */
using System;
using System.Globalization;
using System.IO;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Resources;
using Buffer = System.Buffer;

namespace GrapeCity.Documents.Excel.Drawing
{
	internal class PictureShape : DrawingShape
	{
		private string imagePath;
		/// <summary>
		/// The Picture2 read from a file, or null; saving writes into it when reuse is true, or
		/// into a clone of it when false.
		/// </summary>
		private GrapeCity.Documents.Excel.Drawing.OOModels.Picture2 pictureModel;
		private PictureFormat pictureFormat;
		private bool drawingGroup;
public override IPictureFormatCore PictureFormat
{
	get
	{
		return this.pictureFormat;
	}
}
public override AutoShapeType AutoShapeType
{
	get
	{
		return this.autoShapeType;
	}
	set
	{
		this.autoShapeType = value;
	}
}
public bool DrawingGroup
{
	get
	{
		return this.drawingGroup;
	}
	set
	{
		this.drawingGroup = value;
	}
}
public override ShapeType Type
{
	get
	{
		// SVG images report themselves as graphics; every other image type reports as a picture.
		if (this.PictureFormat != null && this.PictureFormat.Type == ImageType.SVG)
		{
			return ShapeType.Graphic;
		}
		return ShapeType.Picture;
	}
}
public override ShapeCategory ObjectKind
{
	get
	{
		return ShapeCategory.Picture;
	}
}
public override bool SupportsPictureFill
{
	get
	{
		return true;
	}
}
internal static PictureShape Create(IDrawingHost sheet)
{
	return new PictureShape(sheet);
}
internal static PictureShape CreateWithSize(IDrawingHost sheet, string name, Stream stream, ImageType imageType, int leftColumn, int topRow, double leftOffset, double topOffset, double width, double height)
{
	return new PictureShape(sheet, name, stream, imageType, leftColumn, topRow, leftOffset, topOffset, width, height);
}
internal static PictureShape CreateWithOptions(IDrawingHost sheet, string name, Stream stream, ImageType imageType, double left, double top, double width, double height, bool decorative = false)
{
	return new PictureShape(sheet, name, stream, imageType, left, top, width, height, decorative);
}
/// <summary>A picture of the stream's image at left, top with width and height; a background picture of the sheet when background is set.</summary>
internal static PictureShape CreateFromStream(IDrawingHost sheet, string name, Stream stream, ImageType imageType, double left, double top, double width, double height, bool background)
{
	PictureShape shape = new PictureShape(sheet, name, stream, imageType, left, top, width, height);
	shape.pictureFormat.IsBackground = background;
	return shape;
}
internal static PictureShape CreateFromFile(IDrawingHost sheet, string name, string path, double left, double top, double width, double height, bool decorative = false)
{
	return new PictureShape(sheet, name, path, left, top, width, height, decorative);
}
internal static PictureShape CreateFromFileDefault(IDrawingHost sheet, string name, string reference, double left, double top, double width, double height)
{
	// The int literal 0 picks the linked-reference constructor rather than the one taking a
	// decorative flag.
	return new PictureShape(sheet, name, reference, left, top, width, height, 0);
}
internal static PictureShape CreateWithPlacement(IDrawingHost sheet, string name, Stream stream, ImageType imageType, double left, double top, double width, double height, AnchorCollection<double> xRange, AnchorCollection<double> yRange)
{
	return new PictureShape(sheet, name, stream, imageType, left, top, width, height, xRange, yRange);
}
		/// <summary>
		/// Used as the shape's geometry when shape properties are saved.
		/// </summary>
		private AutoShapeType autoShapeType = AutoShapeType.Rectangle;
		protected PictureShape(IDrawingHost sheet) : base(sheet)
		{
		}
		protected PictureShape(IDrawingHost sheet, string name, Stream stream, ImageType imageType, int leftColumn, int topRow, double leftOffset, double topOffset, double width, double height) : base(sheet)
		{
			this.Name = name;
			this.LeftColumnIndex = leftColumn;
			this.LeftCellOffset = leftOffset;
			this.TopRowIndex = topRow;
			this.TopCellOffset = topOffset;
			// The position is computed from the top-left anchor before the size is set, and the
			// bottom-right anchor is updated afterwards.
			this.RecalculatePositionFromAnchors();
			this.WidthPoints = width;
			this.HeightPoints = height;
			this.RecalculateBottomRight();
			this.InitializeImage(stream, imageType);
		}
		protected PictureShape(IDrawingHost sheet, string name, Stream stream, ImageType imageType, double left, double top, double width, double height, bool decorative = false) : base(sheet, name, left, top, width, height)
		{
			// Decorative is set after InitializeImage because that call creates the picture
			// format.
			this.InitializeImage(stream, imageType);
			this.pictureFormat.Decorative = decorative;
		}
		public PictureShape(IDrawingHost sheet, ChartSettings settings, string name, Stream stream, ImageType imageType, double left, double top, double width, double height, bool useSettings) : base(sheet, settings, name, left, top, width, height, useSettings)
		{
			this.InitializeImage(stream, imageType);
			this.pictureFormat.Decorative = false;
		}
		protected PictureShape(IDrawingHost sheet, string name, string path, double left, double top, double width, double height, bool decorative = false) : base(sheet, name, left, top, width, height)
		{
			this.LoadImageFromPath(path, decorative);
		}
		public PictureShape(IDrawingHost sheet, ChartSettings settings, string name, string path, double left, double top, double width, double height, bool useSettings) : base(sheet, settings, name, left, top, width, height, useSettings)
		{
			this.LoadImageFromPath(path, false);
		}
		private void LoadImageFromPath(string path, bool decorative)
		{
			// No solid fill is used, so only the image shows.
			this.Fill.Color.ColorType = SolidColorType.None;
			this.imagePath = path;
			this.PlacementMode = Placement.Move;
			this.TextFrameBody = null;
			if (!decorative)
			{
				// An empty or null path returns here unless decorative, leaving no picture format.
				if (path == null || path == "")
				{
					return;
				}
			}
			// Without a stream provider nothing is loaded and no picture format is created.
			IStreamProvider provider = this.ResolveTheme();
			if (provider == null)
			{
				return;
			}
			ImageType imageType = ImageType.PNG;
			if (!string.IsNullOrEmpty(path))
			{
				// The image type comes from the path, and the stream is disposed once its bytes
				// are read.
				imageType = AnchorFlagsConverter.GetImageType(path);
				using (Stream stream = provider.OpenStream(path))
				{
					this.LoadImage(stream, imageType);
				}
			}
			else
			{
				// A decorative picture with no path gets an empty picture format of type PNG.
				this.LoadImage(null, imageType);
			}
			this.pictureFormat.Decorative = decorative;
		}
		protected PictureShape(IDrawingHost sheet, string name, string reference, double left, double top, double width, double height, int linked) : base(sheet, name, left, top, width, height)
		{
			this.Fill.Color.ColorType = SolidColorType.None;
			this.PlacementMode = Placement.Move;
			// A linked picture holds no image bytes, only the reference string.
			this.CreatePictureFormat();
			this.pictureFormat.Reference = reference;
			this.LineFormat = this.CreateLineFormat();
		}
		protected PictureShape(IDrawingHost sheet, string name, Stream stream, ImageType imageType, double left, double top, double width, double height, AnchorCollection<double> xRange, AnchorCollection<double> yRange) : base(sheet, name, left, top, width, height, xRange, yRange)
		{
			this.InitializeImage(stream, imageType);
		}
		public void Reinitialize(IDrawingHost sheet, string name, Stream stream, ImageType imageType, Box bounds, AnchorCollection<double> xRange, AnchorCollection<double> yRange)
		{
			// The bounds and anchor ranges are applied first, then the image is reloaded into a
			// new picture format.
			this.InitializeBounds(sheet, name, bounds.Left, bounds.Top, bounds.Width, bounds.Height, xRange, yRange);
			this.InitializeImage(stream, imageType);
		}
		private void InitializeImage(Stream stream, ImageType imageType)
		{
			// The image is loaded first because CreateLineFormat reads the picture type to choose
			// the line weight.
			this.LoadImage(stream, imageType);
			this.PlacementMode = Placement.Move;
			this.FillFormat = this.CreateFillFormat();
			this.LineFormat = this.CreateLineFormat();
		}
		private void LoadImage(Stream stream, ImageType imageType)
		{
			this.CreatePictureFormat();
			if (stream != null)
			{
				// A seekable stream is rewound so all of its bytes are read; a non-seekable one is
				// read from its current position.
				if (stream.CanSeek)
				{
					stream.Seek(0L, SeekOrigin.Begin);
				}
				this.pictureFormat.SetImageData(XmlEscaping.ReadAllBytes(stream), imageType, PictureFormatKind.PictureShape);
			}
		}
		private void CreatePictureFormat()
		{
			// Any earlier picture format is replaced; the parent group's format is passed in only
			// when the shape is in a group.
			this.pictureFormat = new PictureFormat(PictureFormatKind.PictureShape, (this.parentGroup != null) ? (this.parentGroup.PictureFormat as PictureFormat) : null)
			{
				Shape = this
			};
		}
		public VmlShape ToVmlShape(int relationshipIndex, ShapeLookup lookup, int drawingIndex)
		{
			bool moveAndSize = base.PlacementOption == Placement.MoveAndSize;
			// The generated id is kept as the picture's reference key so the VML shape and the
			// picture format share it.
			string text = PictureShape.GenerateShapeId(lookup, drawingIndex);
			this.pictureFormat.ReferenceKey = text;
			return new VmlShape
			{
				Id = this.GetVmlName(),
				SpId = text,
				Kind = DrawingKind.LinkedPictureVmlDrawing,
				Style = new VmlShapeStyle
				{
					Height = new FontSizeParser
					{
						Value = this.Height,
						Unit = "pt"
					},
					Width = new FontSizeParser
					{
						Value = this.Width,
						Unit = "pt"
					},
					MarginTop = new FontSizeParser
					{
						Value = this.Top,
						Unit = "pt"
					},
					MarginLeft = new FontSizeParser
					{
						Value = this.Left,
						Unit = "pt"
					},
					ZIndex = 1,
					Position = "absolute",
					Visible = base.Visible,
					WrapStyle = "square"
				},
				Fill = null,
				Stroke = null,
				ImageData = new VmlImageRef
				{
					RelationshipId = "rId" + relationshipIndex.ToString(),
					Title = string.Empty,
					Data = new BlipBlob
					{
						Bytes = this.Concat(this.pictureFormat.Fill, System.Text.Encoding.ASCII.GetBytes("VmlEmfDrawing")),
						Format = ImageFormat2.emf
					}
				},
				ClientData = new ControlFormatState
				{
					ObjectType = "Pict",
					SizeWithCells = moveAndSize,
					ControlType = "Pict",
					Anchor = new FillLineFormat
					{
						TopRow = this.TopRowIndex,
						TopOffset = FormulaDecoder.PointsToPixels(this.TopCellOffset),
						LeftColumn = this.LeftColumnIndex,
						LeftOffset = FormulaDecoder.PointsToPixels(this.LeftCellOffset),
						BottomRow = this.BottomRowIndex,
						BottomOffset = FormulaDecoder.PointsToPixels(this.BottomCellOffset),
						RightColumn = this.RightColumnIndex,
						RightOffset = FormulaDecoder.PointsToPixels(this.RightCellOffset)
					},
					FormulaPicture = this.pictureFormat.Reference,
					AutoPicture = true
				}
			};
		}
		private byte[] Concat(byte[] first, byte[] second)
		{
			// A null first array returns the second array itself rather than a copy.
			if (first == null)
			{
				return second;
			}
			byte[] array = new byte[first.Length + second.Length];
			Buffer.BlockCopy(first, 0, array, 0, first.Length);
			Buffer.BlockCopy(second, 0, array, first.Length, second.Length);
			return array;
		}
		private string GetVmlName()
		{
			// Spaces are written in the VML name as the escaped form _x0020_.
			return this.Name.Replace(" ", "_x0020_");
		}
		public static string GenerateShapeId(ShapeLookup lookup, int drawingIndex)
		{
			// Ids start at 1026 per drawing index: index 2 starts at 2053 and counts up until the
			// lookup finds no shape with that id. If the counter reaches its limit, a GUID suffix
			// is used instead.
			int id = 1026 * drawingIndex + 1;
			while (id < 2147483646)
			{
				string text = "_x0000_s" + id;
				if (lookup.FindById(text) == null)
				{
					return text;
				}
				id++;
			}
			return "_x0000_s" + Guid.NewGuid().ToString();
		}
public override GrapeCity.Documents.Excel.Drawing.OOModels.DrawingAnchor BuildModel(RenderContext context, bool reuse = true)
{
	GrapeCity.Documents.Excel.Drawing.OOModels.DrawingAnchor element = base.BuildModel(context, reuse);
	// The anchor from the base class gets the picture node as its content.
	element.Picture = (this.SaveFormula(context, reuse) as GrapeCity.Documents.Excel.Drawing.OOModels.Picture2);
	return element;
}
public override void LoadFromModel(GrapeCity.Documents.Excel.Drawing.OOModels.DrawingAnchor element, RenderContext context)
{
	// A null anchor leaves the shape unchanged.
	if (element == null)
	{
		return;
	}
	base.LoadFromModel(element, context);
	this.OnFormulaLoaded(element.Picture, context);
}
		private void LoadNonVisualPictureProps(GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualPictureProps properties)
		{
			if (properties == null)
			{
				return;
			}
			this.LoadNonVisualProperties(properties.DrawingProperties);
			// The reference data in the picture properties is applied to the picture format, which
			// must exist by this point.
			this.pictureFormat.ApplyReference(properties.PictureProperties);
		}
		private GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualPictureProps SaveNonVisualPictureProps(bool reuse = true)
		{
			GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualPictureProps properties;
			if (this.pictureModel != null && this.pictureModel.NonVisualProperties != null)
			{
				// When reuse is true the loaded objects are changed in place; otherwise clones are
				// written so the stored model stays as it was.
				properties = (reuse ? this.pictureModel.NonVisualProperties : this.pictureModel.NonVisualProperties.Clone());
			}
			else
			{
				properties = new GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualPictureProps();
			}
			GrapeCity.Documents.Excel.Drawing.OOModels.BodyModel drawingProperties;
			if (this.pictureModel != null && this.pictureModel.NonVisualProperties != null && this.pictureModel.NonVisualProperties.DrawingProperties != null)
			{
				drawingProperties = (reuse ? this.pictureModel.NonVisualProperties.DrawingProperties : this.pictureModel.NonVisualProperties.DrawingProperties.Clone());
			}
			else
			{
				drawingProperties = new GrapeCity.Documents.Excel.Drawing.OOModels.BodyModel();
			}
			properties.DrawingProperties = this.SaveNonVisualProperties(drawingProperties);
			if (this.pictureModel != null && this.pictureModel.NonVisualProperties != null && this.pictureModel.NonVisualProperties.PictureProperties != null)
			{
				properties.PictureProperties = (reuse ? this.pictureModel.NonVisualProperties.PictureProperties : this.pictureModel.NonVisualProperties.PictureProperties.Clone());
			}
			else
			{
				properties.PictureProperties = new GrapeCity.Documents.Excel.Drawing.OOModels.PictureProperties();
			}
			this.pictureFormat.WriteReference(properties.PictureProperties);
			if (this.pictureModel != null && this.pictureModel.NonVisualProperties != null && this.pictureModel.NonVisualProperties.PictureProperties != null && this.pictureModel.NonVisualProperties.PictureProperties.PictureLocks != null)
			{
				properties.PictureProperties.PictureLocks = (reuse ? this.pictureModel.NonVisualProperties.PictureProperties.PictureLocks : this.pictureModel.NonVisualProperties.PictureProperties.PictureLocks.Clone());
			}
			else
			{
				// When no locks were loaded, new ones keep the aspect ratio fixed.
				properties.PictureProperties.PictureLocks = new GrapeCity.Documents.Excel.Drawing.OOModels.PictureLocks
				{
					NoChangeAspect = true
				};
			}
			return properties;
		}
		internal override void ClearModel()
		{
			base.ClearModel();
			this.pictureModel = null;
		}
		internal override void OnFormulaLoaded(GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode node, RenderContext context)
		{
			// The loaded node is kept so a later save can write into it.
			this.pictureModel = (node as GrapeCity.Documents.Excel.Drawing.OOModels.Picture2);
			GrapeCity.Documents.Excel.Drawing.OOModels.Picture2 picture = (GrapeCity.Documents.Excel.Drawing.OOModels.Picture2)node;
			// A new picture format is created before the shape properties and image fill are read
			// into it.
			this.CreatePictureFormat();
			this.LoadShapeProperties(picture.ShapeProperties, context);
			this.pictureFormat.ApplyFromModel(picture.BlipFill, context);
			this.LoadNonVisualPictureProps(picture.NonVisualProperties);
			// The background counts as transparent when the fill colour type is None while the
			// fill type is Solid; shape properties must be loaded first so the fill holds the
			// file's values.
			this.pictureFormat.SetTransparentBackground(this.FillFormat.Color.ColorType == SolidColorType.None && this.Fill.Type == FillType.Solid);
		}
		internal override GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode SaveFormula(RenderContext context, bool reuse = true)
		{
			GrapeCity.Documents.Excel.Drawing.OOModels.Picture2 picture;
			if (this.pictureModel != null)
			{
				picture = (reuse ? this.pictureModel : this.pictureModel.Clone());
			}
			else
			{
				picture = new GrapeCity.Documents.Excel.Drawing.OOModels.Picture2();
			}
			picture.NonVisualProperties = this.SaveNonVisualPictureProps(reuse);
			// The image fill is always rebuilt from the current picture format, even when the
			// stored model is reused.
			picture.BlipFill = this.pictureFormat.BuildModel(context, reuse);
			GrapeCity.Documents.Excel.Drawing.OOModels.AxisStyle shapeProperties;
			if (this.pictureModel != null && this.pictureModel.ShapeProperties != null)
			{
				shapeProperties = (reuse ? this.pictureModel.ShapeProperties : this.pictureModel.ShapeProperties.Clone());
			}
			else
			{
				shapeProperties = new GrapeCity.Documents.Excel.Drawing.OOModels.AxisStyle();
			}
			// The geometry written is that of the current AutoShapeType, Rectangle unless it was
			// changed.
			picture.ShapeProperties = this.WriteShapeProperties(LineDashConverter.ToShapeGeometry(this.AutoShapeType), shapeProperties, context, true, reuse);
			return picture;
		}
		private ExtendedFillFormat CreateFillFormat()
		{
			return new ExtendedFillFormat(this, this.StyleReference.FillFormat, null, this);
		}
		private LineFormat CreateLineFormat()
		{
			LineFormat lineFormat = new LineFormat(this, this.StyleReference.LineFormat, null);
			if (this.PictureFormat != null && this.PictureFormat.Type != ImageType.SVG)
			{
				// Pictures other than SVG get a 0.75 line weight; SVG pictures keep the weight
				// from the style.
				lineFormat.Weight = 0.75;
			}
			return lineFormat;
		}
		internal override DrawingShape CreateCopy(IDrawingHost sheet, bool deep = false, int rowOffset = 0, int columnOffset = 0)
		{
			// Returns a new empty picture on the given sheet; the copy parameters are not used.
			return new PictureShape(sheet);
		}
		protected override void ThrowIfNameTaken(string name)
		{
			if (!this.IsNameAvailable(name))
			{
				// The message names the object kind, the requested name and the sheet.
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, ResourceStrings.ExceptionInvalidArgumentDuplicateName2, new object[]
				{
					"picture",
					name,
					this.Sheet.Name
				}));
			}
		}
		public override DrawingShape CopyTo(IDrawingHost sheet)
		{
			PictureShape copy = new PictureShape(sheet);
			// The model is built without reuse so the copy gets its own objects and this shape's
			// stored model is not shared.
			GrapeCity.Documents.Excel.Drawing.OOModels.DrawingAnchor model = this.BuildModel(OwnerSheet.Workbook, false);
			copy.LoadFromModel(model, sheet.Workbook);
			return copy;
		}
internal override void OnCopied()
{
	ShapeCollection shapes = this.Sheet.Shapes;
	if (shapes == null)
	{
		return;
	}
	// The copy is renamed only when a shape with its name already exists on the sheet.
	if (shapes.FindShapeByName(this.NameValue) == null)
	{
		return;
	}
	// Whether the image is SVG is passed to the name generator.
	this.RenameShape(shapes.GeneratePictureName(this.PictureFormat != null && this.PictureFormat.Type == ImageType.SVG));
}
	}
}
