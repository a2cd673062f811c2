/*
 * Builds the drawings layer of one printed page. OnUpdate asks the print context's drawing grid
 * for the entries near the page, moves each into page coordinates and sends it by shape kind to a
 * Draw or render helper. Each helper adds its result to one clipped group, which becomes the
 * item's model content. Slicers and timelines are matched by name against sets gathered first from
 * the workbook, so only those of this sheet are drawn. In draft mode, or when the grid returns no
 * list, the group stays empty and is only clipped to the item's size.
 */
using System.Collections.Generic;
using System;
using t = System.Tuple<double, int, System.Numerics.Vector2>;

namespace GrapeCity.Documents.Excel.ViewModel
{
	/// <summary>
	/// A view-model item whose only content is the clipped group built in OnUpdate; the other
	/// methods each add one rendered drawing to that group.
	/// </summary>
	internal class PageDrawingBuilder : ViewModelItem
	{
		private readonly PrintContext _context;
		/// <summary>
		/// The page's cell range, turned into a page rectangle by the drawing grid on each update.
		/// </summary>
		private CellRange5 _range;
		private readonly PageSettings _pageSettings;
		/// <summary>
		/// Gates RenderFormShape; when false, every form control goes to ControlRenderFactory
		/// instead.
		/// </summary>
		private readonly bool _renderForms;

		public PageDrawingBuilder(PrintContext context, CellRange5 range, PageSettings pageSettings, bool renderForms)
		{
			// Hit testing is turned off, so the drawings layer does not take hit tests.
			HitTestVisible = false;
			_context = context;
			_range = range;
			_pageSettings = pageSettings;
			_renderForms = renderForms;
		}

		protected override void OnUpdate()
		{
			PrintGrid drawingGrid = _context.Drawings;
			// The page rectangle in drawing coordinates selects which entries the grid returns.
			RectD pageRect = drawingGrid.GetPageRect(_range);
			List<DrawingEntry> entries = drawingGrid.GetEntries(pageRect);
			ClippedGroupShape group = new ClippedGroupShape();

			if (!_pageSettings.Draft && entries != null)
			{
				// Same rectangle as pageRect; its X and Y are the offset that moves each drawing
				// into page coordinates.
				RectD shiftInfo = drawingGrid.GetPageRect(_range);
				var renderEntries = new List<DrawingEntry>();
				// The loop runs backwards so RemoveAt(i) never shifts an entry not yet visited.
				// Entries touching the page are kept for drawing, and those lying wholly inside it
				// are taken out of the grid's list.
				for (int i = entries.Count - 1; i >= 0; i--)
				{
					var entry = entries[i];
					if (shiftInfo.IntersectsEdges(entry.HitRect))
					{
						renderEntries.Add(entry);
						if (shiftInfo.ContainsRect(entry.HitRect))
							entries.RemoveAt(i);
					}
				}

				// The backward loop gathered entries last-first, so reversing restores the grid's
				// order: [A, B, C] is gathered as [C, B, A] and drawn as [A, B, C].
				renderEntries.Reverse();

				var measurer = _context.Host.Measurer;
				var slicerNames = new HashSet<string>();
				foreach (ISlicerCache cache in _context.Sheet.ParentWorkbook.SlicerCaches)
				{
					foreach (ISlicer item in cache.Slicers)
					{
						// The sheet's slicers: those whose shape stands on this sheet.
						if (item.Shape is Drawing.ShapeFormat face && face.Inner != null && face.Inner.Worksheet != null
							&& face.Inner.Worksheet.bp == (object)_context.Sheet)
						{
							slicerNames.Add(item.Name);
						}
					}
				}

				// Names of timelines on this sheet, checked when a TableSlicerShape entry is
				// matched.
				var tableNames = new HashSet<string>();
				foreach (Drawing.DrawingObject cache in TimelineCaches())
				{
					foreach (Drawing.IShape2 item in cache.Tables)
					{
						// The sheet's timelines: those kept by this sheet.
						if (item.Sheet == (object)_context.Sheet.SheetDataAccess)
						{
							tableNames.Add(item.TableName);
						}
					}
				}

				foreach (var ci in renderEntries)
				{
					RectD dpShift = ci.DrawRect;
					// Moves the draw rectangle by the page origin, e.g. a DrawRect at (500, 300)
					// on a page whose rectangle starts at (400, 0) becomes (100, 300).
					dpShift.Move(-shiftInfo.X, -shiftInfo.Y);
					if (ci.Shape is Drawing.PictureShape pc)
					{
						var pictureFormat = (Drawing.PictureFormat)pc.PictureFormat;
						// The picture's offsets shift its position, and its scale values serve as
						// the width and height of the drawn image.
						var pictureRect = new RectD(
							dpShift.X + pictureFormat.GetOffsetX(),
							dpShift.Y + pictureFormat.GetOffsetY(),
							pictureFormat.GetScaleX(),
							pictureFormat.GetScaleY());
						// The shifted box is passed as the clip rectangle too, so a cropped or
						// offset image is cut to its shape's bounds.
						DrawPicture(group, dpShift, pictureRect, dpShift, pc, shiftInfo);
					}
					else if (ci.Shape is Drawing.AutoShapeElement || ci.Shape is Drawing.ConnectorShape)
					{
						DrawShape(group, ci, dpShift, shiftInfo, _pageSettings);
					}
					else if (ci.Shape is Drawing.ChartShape chart)
					{
						// Chart types without a view-model plot are skipped, as are charts with
						// zero width or height.
						if (ChartConverter.HasViewModelPlot(chart.Core.ChartType))
						{
							ChartOptionBuilder builder = new ChartOptionBuilder(chart, ci.Shape.Worksheet as Drawing.IDrawingAnchor, dpShift.Height);
							if (dpShift.Width > 0 && dpShift.Height > 0)
							{
								DrawChart(group, builder, dpShift, _context.Sheet);

								ILineFormat line = chart.Core.PlotArea.Format.Line;
								// A visible plot-area line is drawn as a rectangle over the whole
								// chart box, in its color, weight, caps, joins and dashes.
								if (line.Color != null && line.Color.ColorType != Drawing.SolidColorType.None)
								{
									var color = new RectangleShape2(dpShift, (ArgbColor)line.Color.RGB, line.Weight);
									color.CapStyle = line.CapStyle;
									color.JoinStyle = line.JoinStyle;
									color.DashStyle = line.DashStyle;
									group.Items.Add(color);
								}
							}
						}
					}
					else if (!(ci.Shape is Drawing.ShapeGroup))
					{
						if (ci.Shape is Drawing.SlicerShape)
						{
							foreach (ISlicerCache item in _context.Sheet.ParentWorkbook.SlicerCaches)
							{
								foreach (ISlicer slicerItem in item.Slicers)
								{
									// A slicer is drawn once for each slicer in the workbook's
									// caches that is on this sheet and has the shape's name.
									if (slicerNames.Contains(slicerItem.Name) && ci.Shape.Name == slicerItem.Name)
									{
										DrawSlicer(slicerItem, group, dpShift, measurer, _pageSettings, NormalFont());
									}
								}
							}
						}
						else if (ci.Shape is Drawing.TableSlicerShape)
						{
							foreach (Drawing.DrawingObject tbleItem in TimelineCaches())
							{
								foreach (Drawing.IShape2 guestTble in tbleItem.Tables)
								{
									if (tableNames.Contains(guestTble.TableName) && ci.Shape.Name == guestTble.TableName)
									{
										ITableStyle tableStyle = _context.Host.Workbook.TableStyles[guestTble.StyleName];
										// When the timeline's style name finds no table style,
										// another style looked up from the workbook model is used.
										if (tableStyle == null)
										{
											tableStyle = _context.Host.Workbook.TableStyles[_context.Host.Workbook.Model.Events.sr.uh.vo];
										}
										DrawTable(guestTble, tbleItem, group, dpShift, measurer, _pageSettings, NormalFont(), tableStyle);
									}
								}
							}
						}
						else if (ci.Shape is Drawing.SignatureShape signature)
						{
							foreach (ISignature item in _context.Sheet.ParentWorkbook.Signatures)
							{
								Drawing.IShape signatureLine = item.SignatureLineShape;
								// Only the first signature whose signature line has this shape's
								// ID is drawn; break ends the search.
								if (signatureLine != null && ((Drawing.ShapeFormat)signatureLine).Inner.ShapeId == signature.ShapeId)
								{
									DrawSignature(item, group, dpShift, measurer, _pageSettings, NormalFont());
									break;
								}
							}
						}
						else if (ci.Shape is Drawing.Shape2 && dpShift.Width != 0 && dpShift.Height != 0)
						{
							FontStyle2 font = NormalFont();
							Forms.IControl control = null;
							Drawing.IShapes shapes = _context.Sheet.Shapes;
							// Scans all of the sheet's shapes; when several share the name, the
							// last one's control is used.
							for (int s = 0; s < shapes.Count; s++)
							{
								Drawing.IShape shape = shapes[s];
								if (shape.Name == ci.Shape.Name)
									control = shape.Control;
							}
							// RenderFormShape is tried first; the factory builds the control only
							// when it returns false.
							if (control != null && !RenderFormShape(group, measurer, dpShift, font, control))
							{
								PageSettings pageSettings = _pageSettings;
								ControlRenderFactory cmd = ControlRenderFactory.Create(control, measurer, dpShift, font, pageSettings);
								group.Items.Add(cmd.Build());
							}
						}
					}
				}
			}
			// Clipping to the item's own size cuts off drawings that run past the page edges.
			group.ClipRect = new RectD(0, 0, Width, Height);
			ModelContent = group;
		}

		/// <summary>
		/// Returns true only when forms rendering is on and the control is a check box, drop-down,
		/// list box or option button, after adding its rendered item. Buttons, scroll bars,
		/// spinners and other types return false.
		/// </summary>
		private bool RenderFormShape(ClippedGroupShape group, TextMeasurerBase measurer, RectD dpShift, FontStyle2 font, Forms.IControl Control)
		{
			if (_renderForms)
			{
				Forms.FormControlType type = Control.FormControlType;
				switch (type)
				{
					case Forms.FormControlType.Button:
					case Forms.FormControlType.ScrollBar:
					case Forms.FormControlType.Spinner:
						break;
					case Forms.FormControlType.CheckBox:
						CheckBoxRender checkbox = new CheckBoxRender((Forms.ICheckBox)Control, dpShift, measurer, _pageSettings, font);
						group.Items.Add(checkbox.Build());
						return true;
					case Forms.FormControlType.DropDown:
						DropDownRender dropdown = new DropDownRender((Forms.IDropDown)Control, dpShift, measurer, _pageSettings, font);
						group.Items.Add(dropdown.Build());
						return true;
					case Forms.FormControlType.ListBox:
						ListBoxRender listbox = new ListBoxRender((Forms.IListBox)Control, dpShift, measurer, _pageSettings, font);
						group.Items.Add(listbox.Build());
						return true;
					case Forms.FormControlType.OptionButton:
						OptionButtonRender option = new OptionButtonRender((Forms.IOptionButton)Control, dpShift, measurer, _pageSettings, font);
						group.Items.Add(option.Build());
						return true;
				}
			}
			return false;
		}

		private void DrawSignature(ISignature SignatureItem, ClippedGroupShape group, RectD dpShift, TextMeasurerBase measurer, PageSettings pageSettings, FontStyle2 font)
		{
			SignatureRender signature = new SignatureRender(SignatureItem, dpShift, measurer, pageSettings, font);
			group.Items.Add(signature.Build());
		}

		private void DrawSlicer(ISlicer Item, ClippedGroupShape group, RectD dpShift, TextMeasurerBase measurer, PageSettings pageSettings, FontStyle2 font)
		{
			SlicerRender slicer = new SlicerRender(Item, dpShift, measurer, pageSettings, font);
			group.Items.Add(slicer.Build());
		}

		private void DrawTable(Drawing.IShape2 itemTable, Drawing.DrawingObject table, ClippedGroupShape group, RectD dpShift, TextMeasurerBase measurer, PageSettings pageSettings, FontStyle2 font, ITableStyle tableStyle)
		{
			TimelineRenderer printTable = new TimelineRenderer(itemTable, table, dpShift, measurer, font, tableStyle);
			group.Items.Add(printTable.Build());
		}

		private void DrawChart(ClippedGroupShape group, ChartOptionBuilder builder, RectD dpShift, WorksheetImpl sheet)
		{
			ChartShape chart = new ChartShape(dpShift, sheet, builder.TextStyles, builder.ExtraOptions, builder.RuleActions);
			chart.ChartOptions = builder.Options;
			chart.ChartModel = builder.Chart;
			group.Items.Add(chart);
		}

		private void DrawPicture(ClippedGroupShape group, RectD dpShift, RectD pictureRect, RectD? clipRect, Drawing.PictureShape pc, RectD shiftInfo)
		{
			var pictureFormat = pc.PictureFormat as Drawing.PictureFormat;
			// Since && binds tighter than ||, this skips EMF pictures that are not supported and
			// all WMF pictures.
			if (pictureFormat.Type == Drawing.ImageType.EMF &&
				!pictureFormat.IsSupported ||
				pictureFormat.Type == Drawing.ImageType.WMF)
			{
				return;
			}

			var bytes = pictureFormat.PictureData;
			// A picture without image data draws nothing, not even its border.
			if (bytes == null ||
				bytes.Length == 0)
			{
				return;
			}

			var nonuniformEdgeShadows =
				new List<t>();
			// Gathers the rotation and flip data of the picture and of every group above it.
			CollectSoftEdges(nonuniformEdgeShadows, pc, pc.DrawnBox, shiftInfo);

			// Grows the box by half the line weight on each side, e.g. weight 2 on (10, 10, 100,
			// 50) gives (9, 9, 102, 52).
			RectD borderRc = new RectD(
				dpShift.X - pc.Line.Weight / 2,
				dpShift.Y - pc.Line.Weight / 2,
				dpShift.Width + pc.Line.Weight,
				dpShift.Height + pc.Line.Weight);

			RectangleShape2 borderColorProperties;
			PictureFillData applyColorEffect;
			switch (pc.Line.Type)
			{
				case Drawing.FillType.Solid:
					// A solid border is drawn only when it has a color and the picture is not SVG;
					// black-and-white printing turns it black.
					if (pc.Line.Color.ColorType != Drawing.SolidColorType.None &&
						 pictureFormat.Type != Drawing.ImageType.SVG)
					{
						borderColorProperties = new RectangleShape2(borderRc, ApplyBlackAndWhite((ArgbColor)pc.Line.Color.RGB), pc.Line.Weight);

						borderColorProperties.Transparency = pc.Line.Transparency;
						borderColorProperties.CapStyle = pc.Line.CapStyle;
						borderColorProperties.JoinStyle = pc.Line.JoinStyle;
						borderColorProperties.DashStyle = pc.Line.DashStyle;
						borderColorProperties.SoftEdgeRadius = pc.Rotation;
						foreach (var item in nonuniformEdgeShadows)
						{
							borderColorProperties.SoftEdges.Add(new t(item.Item1, item.Item2, item.Item3));
						}

						group.Items.Add(borderColorProperties);
					}
					break;
				case Drawing.FillType.Gradient:
					// A gradient line is drawn in the solid color of its first stop.
					borderColorProperties = new RectangleShape2(borderRc, (ArgbColor)pc.Line.GradientStops[0].Color.RGB, pc.Line.Weight);
					borderColorProperties.CapStyle = pc.Line.CapStyle;
					borderColorProperties.JoinStyle = pc.Line.JoinStyle;
					borderColorProperties.DashStyle = pc.Line.DashStyle;
					borderColorProperties.SoftEdgeRadius = pc.Rotation;
					foreach (var item in nonuniformEdgeShadows)
					{
						borderColorProperties.SoftEdges.Add(new t(item.Item1, item.Item2, item.Item3));
					}

					group.Items.Add(borderColorProperties);
					break;
				// Textured, picture, group and other line fills draw no border.
				case Drawing.FillType.Textured:
				case Drawing.FillType.Picture:
				case Drawing.FillType.Group:
				default:
					break;
			}

			applyColorEffect = new PictureFillData(pictureRect);
			applyColorEffect.ClipRect = clipRect;
			applyColorEffect.SourceRect = dpShift;
			// The image prints in grayscale when the page is set to black and white or the
			// picture's color type is grayscale or black and white.
			applyColorEffect.Grayscale = _pageSettings.BlackAndWhite ||
												  pictureFormat.ColorType == PictureColorType.Grayscale ||
												  pictureFormat.ColorType == PictureColorType.BlackAndWhite;
			applyColorEffect.ImageData = bytes;
			applyColorEffect.SoftEdgeRadius = pc.Rotation;
			applyColorEffect.Fill = pc.Fill;
			applyColorEffect.PictureTransparency = pictureFormat.Transparency;
			applyColorEffect.SoftEdges = nonuniformEdgeShadows;
			applyColorEffect.IsRenderable = pictureFormat.IsSupported;
			applyColorEffect.ImageType = pictureFormat.Type;
			group.Items.Add(applyColorEffect);
		}

		/// <summary>
		/// Adds a tuple of (rotation, flip code, center) for a rotated or flipped shape filled with
		/// a picture or texture, then does the same for each parent group. The flip code is 0 for
		/// none, 1 vertical, 2 horizontal and 3 both. The center is taken from the box less the
		/// page origin, e.g. a box at (100, 50) sized 200 by 100 on a page at (0, 0) gives (200,
		/// 100).
		/// </summary>
		private void CollectSoftEdges(List<t> result, Drawing.Shape2 shape, RectD totalSize, RectD pageInfo)
		{
			if (shape.Rotation != 0 ||
				shape.IsFlippedHorizontal ||
				shape.IsFlippedVertical)
			{
				double left = totalSize.Left;
				double top = totalSize.Top;
				double width = totalSize.Width;
				double height = totalSize.Height;
				System.Numerics.Vector2 center = default(System.Numerics.Vector2);
				center.X = (float)(left + width * 0.5 - pageInfo.X);
				center.Y = (float)(top + height * 0.5 - pageInfo.Y);

				int type = 0;
				if (shape.IsFlippedVertical &&
					 shape.IsFlippedHorizontal)
					type = 3;
				else if (shape.IsFlippedVertical)
					type = 1;
				else if (shape.IsFlippedHorizontal)
					type = 2;

				if (shape.Fill.Type == Drawing.FillType.Picture || shape.Fill.Type == Drawing.FillType.Textured)
				{
					result.Add(new t(shape.Rotation, type, center));
				}
			}

			if (shape.ParentGroup != null)
			{
				// Recursion goes outward, so the list holds the shape's own entry before those of
				// its enclosing groups.
				CollectSoftEdges(result, shape.ParentGroup, shape.ParentGroup.DrawnBox, pageInfo);
			}
		}

		private void DrawShape(ClippedGroupShape group, DrawingEntry entry, RectD dpShift, RectD shiftInfo, PageSettings pageSettings)
		{
			// Auto shapes and connectors are built by ShapeDrawingBuilder from the entry and both
			// rectangles.
			ShapeDrawingBuilder builder = new ShapeDrawingBuilder(entry, dpShift, shiftInfo, pageSettings);
			group.Items.Add(builder.Build());
		}

		/// <summary>The workbook's timeline caches (each with the timelines that show it).</summary>
		private IEnumerable<Drawing.DrawingObject> TimelineCaches()
		{
			return (IEnumerable<Drawing.DrawingObject>)_context.Host.Workbook.Model.Pictures.qe;
		}

		/// <summary>The font of the workbook's normal style, as the slicers, timelines, signatures and form controls print their texts.</summary>
		private FontStyle2 NormalFont()
		{
			FontStyle2 font = new FontStyle2();
			// Reads the font of sheet style 0; when it is null the new FontStyle2 keeps all its
			// defaults.
			FontInfo2 normal = _context.Host.Workbook.GetSheetStyleInfo(0).ndc;
			if (normal != null)
			{
				font.FontName = normal.Name;
				// A size of zero or less keeps FontStyle2's default size.
				if (normal.Size > 0d)
				{
					font.FontSize = normal.Size;
				}
				font.Bold = normal.Bold;
				font.Italic = normal.Italic;
			}
			return font;
		}

		private ArgbColor ApplyBlackAndWhite(ArgbColor color)
		{
			// Used only for solid picture borders: in black-and-white printing every such border
			// is black.
			if (_pageSettings.BlackAndWhite)
			{
				return ArgbColor.Black;
			}
			return color;
		}
	}
}
