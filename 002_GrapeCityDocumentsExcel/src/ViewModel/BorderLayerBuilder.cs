/*
 * Turns the sheet's shape list into a tree of render items, and defines the node types of that
 * tree. BorderLayerBuilder.BuildLayers runs only when the workbook view shows objects. It walks
 * every visible shape, expands each of the shape's ranges into per-cell rectangles placed relative
 * to the view range, and hangs one element per unsuppressed cell under a single DeferredTransform
 * root stored in Result. RenderItem nodes move and resize through Translate and Scale, which
 * recurse into their children. DeferredTransform only accumulates translations until its
 * Descendants() method, reached through CommitAll, pushes them down, while the leaf shapes keep
 * their frames, path commands and markers in step under both operations.
 */
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Drawing;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;

namespace GrapeCity.Documents.Excel.ViewModel
{
	internal class BorderLayerBuilder : LayoutBase
	{
		private readonly CellContext context;
		private CellRange viewRange;
		private CellRange clipRange;
		private readonly PageSettings pageSettings;
		private readonly IList<DataValidation3> shapes;
		private readonly PositionedIndex[] rowIndexes;
		private readonly PositionedIndex[] columnIndexes;
		public const double Offset = 2d;
		private readonly ColorValue defaultColor;

		private CellContext Context
		{
			get
			{
				return this.context;
			}
		}

		public BorderLayerBuilder(CellContext a, CellRange b, CellRange c, PositionedIndex[] d, PositionedIndex[] e, PageSettings f)
		{
			// Fallback color for shapes whose FillColor does not parse; it is normalized once here
			// and shared by every shape.
			this.defaultColor = ColorValue.Normalize((ColorValue)System.Drawing.Color.Black);
			this.Enabled = true;
			this.context = a;
			this.viewRange = b;
			this.clipRange = c;
			this.rowIndexes = d;
			this.columnIndexes = e;
			this.pageSettings = f;
			// The shapes come from the sheet's chart model, and BuildLayers visits them in this
			// list's order.
			this.shapes = this.context.Sheet.Model.Charts.Shapes;
		}

		protected override void BuildLayers()
		{
			// Every shape element becomes a child of this one root; when ShowObjects is off, the
			// root is stored with no children.
			var d = new DeferredTransform();
			if (this.context.Sheet.Workbook.Settings.View.ShowObjects)
			{
				foreach (var s in this.shapes)
				{
					if (s.IsVisible)
					{
						var g = this.defaultColor;
						var parsed = ColorParser.Parse(s.FillColor);
						// An Argb of -1 from the parser means no usable color, so the default
						// black is kept.
						if (parsed.Argb != -1)
						{
							g = ColorValue.FromArgb(parsed.Argb);
						}

						this.AddShape(d, s, g);
					}
				}
			}

			this.Result = d;
		}

		/// <summary>
		/// Expands each of the shape's ranges cell by cell, clipped to the view's end, and adds one
		/// layer per cell that the shape does not suppress, sized to the cell or to its whole merge
		/// area.
		/// </summary>
		private void AddShape(DeferredTransform spF, DataValidation3 sp, ColorValue color)
		{
			foreach (var p in sp.Ranges)
			{
				// A range is taken when it touches the view, or when its top-left cell is merged,
				// because a merge area that starts outside the view can still reach into it.
				if (this.viewRange.Intersects(p) || this.context.Sheet.Range[p.Row, p.Column].MergeCells)
				{
					// The row and column loops stop before RowEnd and ColumnEnd; cells above or
					// left of the view are filtered per cell below.
					for (var i = p.Row; i < p.Row + p.RowCount && i < this.viewRange.RowEnd; i++)
					{
						for (var j = p.Column; j < p.Column + p.ColumnCount && j < this.viewRange.ColumnEnd; j++)
						{
							var mergedRowOffset = 0;
							var mergedColOffset = 0;

							if (this.context.Sheet.Range[i, j].MergeCells)
							{
								var mergeArea = this.context.Sheet.Range[i, j].MergeArea;
								// Only the top-left cell of a merge area draws, and its size then
								// spans the whole area. For example, a merge over rows 4–6 and
								// columns 2–3 gives a row offset of 2 and a column offset of 1.
								if (i != mergeArea.Row || j != mergeArea.Column)
								{
									continue;
								}

								mergedRowOffset = mergeArea.RowCount - 1;
								mergedColOffset = mergeArea.ColumnCount - 1;
							}
							else if (i < this.viewRange.Row || j < this.viewRange.Column)
							{
								continue;
							}

							var style = this.context.Sheet.GetPaintingStyle(i, j, false);

							// IsSuppressed decides for each cell, given its painting style,
							// whether this shape is drawn there.
							if (!sp.IsSuppressed(this.context.Sheet.Model as Worksheet, i, j, style))
							{
								// The position is the distance between the view's first column and
								// the column just before j. Example: with the view starting at
								// column 5 and j = 8, x1 = GetDistance(5, 7); with j = 3 (a merged
								// anchor), x1 = GetDistance(3, 4), and that value is negated
								// below.
								var col = Math.Max(this.viewRange.Column, j) - 1;
								var col2 = Math.Min(this.viewRange.Column, j);
								var row = Math.Max(this.viewRange.Row, i) - 1;
								var row2 = Math.Min(this.viewRange.Row, i);
								var y1 = this.context.Layout.Rows.GetDistance(row2, row);
								var x1 = this.context.Layout.Columns.GetDistance(col2, col);
								var y2 = this.context.Layout.Rows.GetDistance(i, i + mergedRowOffset);
								var x2 = this.context.Layout.Columns.GetDistance(j, j + mergedColOffset);
								// A cell at or before the view's first row or column gets a
								// negative offset, so a merge area that starts outside the view is
								// placed up or to the left of the origin.
								y1 *= this.viewRange.Row > i - 1 ? -1 : 1;
								x1 *= this.viewRange.Column > j - 1 ? -1 : 1;
								// The third and fourth arguments are the extents measured over the
								// cell or merge area, not the far corner.
								var layout = new RectF(x1, y1, x2, y2);

								// These layers are always built with a stroke of 2.
								this.AddLayer(spF, sp, layout, 2, color);
							}
						}
					}
				}
			}
		}

		private void AddLayer(DeferredTransform a, DataValidation3 sp, RectF b, double stroke, ColorValue color)
		{
			// The shape's Kind picks the element: dogear and point get their own elements with an
			// early return, and every other kind becomes a FilterButtonInfo.
			if (sp.Kind == ShapeKind.dogear)
			{
				var anchor = sp.Anchor;
				a.Children.Add(new RotatedTextElement(b, stroke, color, anchor));
				return;
			}

			if (sp.Kind == ShapeKind.point)
			{
				a.Children.Add(new ShadowElement(b, stroke, color));
				return;
			}

			var p = sp.Anchor;
			var svg = sp.SvgText;

			if (svg != null)
			{
				// SvgText is split at commas and the second piece is decoded as base64 into an
				// image. A value without a comma makes split[1] throw, and bad base64 throws from
				// FromBase64String.
				var split = svg.Split(',', StringSplitOptions.None);
				var bits = split[1];
				var bytes = Convert.FromBase64String(bits);
				var textureStream = new MemoryStream(bytes);
				var texture = GrapeCity.Documents.Drawing.Image.FromStream(textureStream, false, 0);

				a.Children.Add(new FilterButtonInfo(b, stroke, color, p, texture));
				return;
			}

			// With no SvgText, the element is built with a null texture.
			a.Children.Add(new FilterButtonInfo(b, stroke, color, p, null));
		}

		private static readonly ILogger logger = GrapeCity.Documents.Excel.LoggerFactory.CreateLogger<BorderLayerBuilder>();
	}
	/// <summary>
	/// Base node of the render tree. Subclasses supply Clone, TranslateSelf and ScaleSelf, and the
	/// base class recurses those operations into Children.
	/// </summary>
	internal abstract class RenderItem : NodeBase<RenderItem>
	{
		private SelectionScope flags;
		private readonly ChildList<RenderItem, RenderItem> children;
		private RenderItem parent;
		public object Tag;

		public abstract RenderItem Clone();
		protected abstract void TranslateSelf(double w, double h);
		protected abstract void ScaleSelf(double w, double h);

		public RenderItem Parent
		{
			get
			{
				return parent;
			}
			set
			{
				parent = value;
			}
		}
		public SelectionScope Flags
		{
			get
			{
				return flags;
			}
			set
			{
				if (flags != value)
				{
					flags = value;
					// Any non-None flag sets Child on the parent. The parent's setter then runs
					// again, so the mark climbs the chain until it reaches a node whose flags do
					// not change.
					if (flags != SelectionScope.None && this.Parent != null)
					{
						this.Parent.Flags |= SelectionScope.Child;
					}
				}
			}
		}
		public IList<RenderItem> Children
		{
			get
			{
				return children;
			}
		}
		/// <summary>
		/// Only nodes built with a = true get a child list; the others return null from Children,
		/// which is why every traversal checks for null.
		/// </summary>
		protected RenderItem(bool a = false)
		{
			if (a)
			{
				children = new ChildList<RenderItem, RenderItem>(this, false);
			}
		}
		/// <summary>
		/// Returns an empty rectangle unless a subclass overrides it.
		/// </summary>
		public virtual RectF GetBounds()
		{
			return default(RectF);
		}
		/// <summary>
		/// Pre-order and lazy: this node is yielded first if it is a TItem, then each child's
		/// subtree in list order.
		/// </summary>
		public IEnumerable<TItem> Descendants<TItem>() where TItem : RenderItem
		{
			var source = this;
			if (source is TItem i)
			{
				yield return i;
			}

			if (source.Children != null && source.Children.Count > 0)
			{
				foreach (var t in source.Children)
				{
					foreach (var u in t.Descendants<TItem>())
					{
						yield return u;
					}
				}
			}
		}
		/// <summary>
		/// Same pre-order walk as Descendants&lt;TItem&gt;, but it yields every node, starting with
		/// this one.
		/// </summary>
		public IEnumerable<RenderItem> AllDescendants()
		{
			var source = this;
			yield return source;
			if (source.Children != null && source.Children.Count > 0)
			{
				foreach (var child in source.Children)
				{
					foreach (var item in child.AllDescendants())
					{
						yield return item;
					}
				}
			}
		}
		/// <summary>
		/// Moves this node and then its whole subtree by the same amount; DeferredTransform
		/// overrides this to stop the recursion at itself.
		/// </summary>
		public virtual void Translate(double w, double h)
		{
			this.TranslateSelf(w, h);
			if (Children != null)
			{
				foreach (var r in Children)
				{
					r.Translate(w, h);
				}
			}
		}

		public virtual void Scale(double w, double h)
		{
			this.ScaleSelf(w, h);
			if (Children != null)
			{
				foreach (var r in Children)
				{
					r.Scale(w, h);
				}
			}
		}

		/// <summary>
		/// The lazy pre-order walk matters here. A parent commits, and so pushes its offset into
		/// its children, before the enumeration reaches those children, so nested
		/// DeferredTransforms then commit totals that already include their ancestors' offsets.
		/// </summary>
		public void CommitAll()
		{
			foreach (var item in this.Descendants<DeferredTransform>())
			{
				item.Descendants();
			}
		}

		/// <summary>
		/// Length of a radius after scaling the axes unevenly: sqrt((r·sx·cos a)² + (r·sy·sin a)²).
		/// Example: r = 10, sx = 2, sy = 3 gives 20 at angle 0 and 30 at angle π/2.
		/// </summary>
		protected double EllipseRadius(double angle, double radius, double scaleX, double scaleY)
		{
			double cosPart = Math.Pow(radius * scaleX * Math.Cos(angle), 2);
			double sinPart = Math.Pow(radius * scaleY * Math.Sin(angle), 2);

			return Math.Sqrt(sinPart + cosPart);
		}
	}
	/// <summary>
	/// Group node that stores translations as pending offsets instead of moving its children at
	/// once; Descendants() applies them.
	/// </summary>
	internal class DeferredTransform : RenderItem
	{
		private double offsetX;
		private double offsetY;
		public RectF? Bounds;
		public DeferredTransform()
			: base(true)
		{
		}

		/// <summary>
		/// Carries over the pending offsets and Bounds, and clones each child into the new node's
		/// own child list.
		/// </summary>
		public override RenderItem Clone()
		{
			var b = new DeferredTransform();
			b.offsetX = this.offsetX;
			b.offsetY = offsetY;
			b.Bounds = Bounds;
			foreach (var child in this.Children)
			{
				b.Children.Add(child.Clone());
			}
			return b;
		}

		/// <summary>
		/// Scaling runs through the base Scale, so it reaches the children right away. The pending
		/// offset is scaled too, which keeps it consistent with the scaled children.
		/// </summary>
		protected override void ScaleSelf(double w, double h)
		{
			this.offsetX *= w;
			offsetY *= h;
			if (Bounds.HasValue)
			{
				var r = Bounds.Value;
				r.Scale(w, h);
				Bounds = r;
			}
		}

		protected override void TranslateSelf(double w, double h)
		{
			this.offsetX += w;
			offsetY += h;
		}

		/// <summary>
		/// Only accumulates the offset: neither Bounds nor the children move until Descendants()
		/// runs.
		/// </summary>
		public override void Translate(double w, double h)
		{
			this.TranslateSelf(w, h);
		}

		/// <summary>
		/// Applies any pending offset to Bounds and to every child, then resets it to zero, so a
		/// second call does nothing. A child DeferredTransform only adds the offset to its own
		/// pending offset.
		/// </summary>
		public void Descendants()
		{
			if (this.offsetX != 0d || offsetY != 0d)
			{
				if (Bounds.HasValue)
				{
					// Value returns a copy of the nullable rectangle, so the moved copy has to be
					// written back to Bounds.
					var r = Bounds.Value;
					r.Offset(this.offsetX, offsetY);
					Bounds = r;
				}
				foreach (var child in this.Children)
				{
					child.Translate(this.offsetX, offsetY);
				}
				this.offsetX = 0d;
				offsetY = 0d;
			}
		}
	}
	/// <summary>
	/// Leaf shape with a rotated frame, an optional second frame, path segments and markers, all
	/// kept in step when it is moved or scaled.
	/// </summary>
	internal class PathShape : RenderItem
	{
		public RectF Frame;
		public RectF? AltFrame;
		public ColorValue FillColor;
		public double Thickness;
		public double Angle;
		public bool IsFilled;
		public List<Tuple<double, int, Vector2>> Markers = new List<Tuple<double, int, Vector2>>();
		public List<GeometryPathModel> Segments = new List<GeometryPathModel>();

		public PathShape(RectF frame, ColorValue fillColor, RectF? altFrame = null)
			: base(false)
		{
			Frame = frame;
			FillColor = fillColor;
			AltFrame = altFrame;
		}

		public override RenderItem Clone()
		{
			// Markers gets a new list, so the per-index replacements in Translate and Scale do not
			// change the source's list.
			var b = new PathShape(Frame, FillColor, AltFrame) { Thickness = Thickness, Angle = Angle, Markers = new List<Tuple<double, int, Vector2>>(Markers) };
			b.Segments.AddRange(Segments);
			b.IsFilled = IsFilled;
			return b;
		}

		protected override void ScaleSelf(double w, double h)
		{
			double radians = MathUtil.ToRadians(Angle);

			Frame.X *= w;
			Frame.Y *= h;
			// The frame's size is scaled along its own rotation through EllipseRadius. With Angle
			// 0, Width scales by w and Height by h; with Angle 90, they swap factors.
			Frame.Width = this.EllipseRadius(radians, Frame.Width, w, h);
			Frame.Height = this.EllipseRadius(radians + Math.PI / 2, Frame.Height, w, h);
			if (AltFrame.HasValue)
			{
				var alt = AltFrame.Value;
				alt.X *= w;
				alt.Y *= h;
				alt.Width = this.EllipseRadius(radians, alt.Width, w, h);
				alt.Height = this.EllipseRadius(radians + Math.PI / 2, alt.Height, w, h);
				AltFrame = alt;
			}

			foreach (var path in Segments)
			{
				foreach (var command in path.Commands)
				{
					// Point commands are scaled in place through the cast, so the command objects
					// in Segments are changed directly.
					if (command.Type == PathCommand.MoveTo || command.Type == PathCommand.LnTo)
					{
						((PointCommandModel)command).X *= w;
						((PointCommandModel)command).Y *= h;
					}

					// Arc radii are scaled along the arc's own angle, the same way as the frame.
					if (command.Type == PathCommand.ArcTo)
					{
						var arc = (ArcCommandModel)command;
						var r = MathUtil.ToRadians(arc.Angle);
						arc.RadiusX = EllipseRadius(r, arc.RadiusX, w, h);
						arc.RadiusY = EllipseRadius(r + Math.PI / 2, arc.RadiusY, w, h);
					}

					if (command.Type == PathCommand.CubicBezTo || command.Type == PathCommand.QuadBezTo)
					{
						var bezier = (BezierCommandModel)command;
						for (var l = 0; l < bezier.Points.Count; l++)
						{
							var t = bezier.Points[l];
							bezier.Points[l] = new Tuple<double, double>(t.Item1 * w, t.Item2 * h);
						}
					}
				}
			}

			// Tuples are immutable, so each marker is replaced by a new tuple with the scaled
			// position and the same first two items.
			for (var i = 0; i < Markers.Count; i++)
			{
				var r = new Vector2(Markers[i].Item3.X * (float)w, Markers[i].Item3.Y * (float)h);
				Markers[i] = new Tuple<double, int, Vector2>(Markers[i].Item1, Markers[i].Item2, r);
			}
		}

		public void ShiftPaths(double w, double h)
		{
			foreach (var path in Segments)
			{
				foreach (var command in path.Commands)
				{
					// Path points are shifted by the offset after MathUtil.ToPixel converts it,
					// whereas the frames and markers are shifted by the raw offset.
					if (command.Type == PathCommand.MoveTo || command.Type == PathCommand.LnTo)
					{
						((PointCommandModel)command).X += MathUtil.ToPixel(w);
						((PointCommandModel)command).Y += MathUtil.ToPixel(h);
					}

					// ArcTo commands are not touched by a shift; only point and Bezier commands
					// move.
					if (command.Type == PathCommand.CubicBezTo || command.Type == PathCommand.QuadBezTo)
					{
						var bezier = (BezierCommandModel)command;
						for (var l = 0; l < bezier.Points.Count; l++)
						{
							var q = bezier.Points[l];
							bezier.Points[l] = new Tuple<double, double>(q.Item1 + MathUtil.ToPixel(w), q.Item2 + MathUtil.ToPixel(h));
						}
					}
				}
			}
		}

		protected override void TranslateSelf(double w, double h)
		{
			Frame.Offset(w, h);
			if (AltFrame.HasValue)
			{
				var r = AltFrame.Value;
				r.Offset(w, h);
				AltFrame = r;
			}

			// The frame, optional second frame, paths and markers are all moved here, so none of
			// them drift apart after a translation.
			this.ShiftPaths(w, h);

			for (var i = 0; i < Markers.Count; i++)
			{
				var r = new Vector2(Markers[i].Item3.X + (float)w, Markers[i].Item3.Y + (float)h);
				Markers[i] = new Tuple<double, int, Vector2>(Markers[i].Item1, Markers[i].Item2, r);
			}
		}
	}
	/// <summary>
	/// Gradient-filled shape whose frame and path segments follow Translate and Scale. Angle is not
	/// used in scaling here, unlike PathShape.
	/// </summary>
	internal class GradientFill : RenderItem
	{
		public RectF Frame;
		public List<GradientStop2> Stops;
		public GradientFillType FillType;
		public double Angle;
		public bool IsFilled;
		public Point2D Origin = new Point2D(0.5, 0.5);
		public List<GeometryPathModel> Segments = new List<GeometryPathModel>();

		public GradientFill(RectF frame, List<GradientStop2> stops, GradientFillType fillType)
			: base(false)
		{
			Frame = frame;
			Stops = stops;
			FillType = fillType;
		}

		public override RenderItem Clone()
		{
			// Origin and Angle are copied onto the clone, and the segments are added to its own
			// list.
			var b = new GradientFill(Frame, Stops, FillType) { Angle = Angle, Origin = Origin };
			b.Segments.AddRange(Segments);
			b.IsFilled = IsFilled;
			return b;
		}

		protected override void TranslateSelf(double w, double h)
		{
			Frame.Offset(w, h);
			this.ShiftPaths(w, h);
		}

		public void ShiftPaths(double w, double h)
		{
			foreach (var path in Segments)
			{
				foreach (var command in path.Commands)
				{
					if (command.Type == PathCommand.MoveTo || command.Type == PathCommand.LnTo)
					{
						((PointCommandModel)command).X += MathUtil.ToPixel(w);
						((PointCommandModel)command).Y += MathUtil.ToPixel(h);
					}

					if (command.Type == PathCommand.CubicBezTo || command.Type == PathCommand.QuadBezTo)
					{
						var bezier = (BezierCommandModel)command;
						for (var k = 0; k < bezier.Points.Count; k++)
						{
							var l = bezier.Points[k];
							bezier.Points[k] = new Tuple<double, double>(l.Item1 + MathUtil.ToPixel(w), l.Item2 + MathUtil.ToPixel(h));
						}
					}
				}
			}
		}

		protected override void ScaleSelf(double w, double h)
		{
			// The frame is scaled axis by axis with Frame.Scale, not along a rotation angle.
			Frame.Scale(w, h);
			foreach (var path in Segments)
			{
				foreach (var command in path.Commands)
				{
					if (command.Type == PathCommand.MoveTo || command.Type == PathCommand.LnTo)
					{
						((PointCommandModel)command).X *= w;
						((PointCommandModel)command).Y *= h;
					}

					if (command.Type == PathCommand.ArcTo)
					{
						var arc = (ArcCommandModel)command;
						var r = MathUtil.ToRadians(arc.Angle);
						arc.RadiusX = this.EllipseRadius(r, arc.RadiusX, w, h);
						arc.RadiusY = this.EllipseRadius(r + Math.PI / 2, arc.RadiusY, w, h);
					}

					if (command.Type == PathCommand.CubicBezTo || command.Type == PathCommand.QuadBezTo)
					{
						var bezier = (BezierCommandModel)command;
						for (var m = 0; m < bezier.Points.Count; m++)
						{
							var t = bezier.Points[m];
							bezier.Points[m] = new Tuple<double, double>(t.Item1 * w, t.Item2 * h);
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Rectangle drawn with a brush pattern, fill and border colors; only its frame changes on
	/// Translate and Scale.
	/// </summary>
	internal class BrushShape : RenderItem
	{
		public RectF Frame;
		public ColorValue BorderColor;
		public ColorValue FillColor;
		public BrushData Pattern;
		public bool IsVisible;

		public BrushShape(RectF frame, BrushData pattern, ColorValue fillColor, ColorValue borderColor)
			: base(false)
		{
			Frame = frame;
			Pattern = pattern;
			FillColor = fillColor;
			BorderColor = borderColor;
		}

		public override RenderItem Clone()
		{
			return new BrushShape(Frame, Pattern, FillColor, BorderColor) { IsVisible = IsVisible };
		}

		protected override void TranslateSelf(double w, double h)
		{
			Frame.Offset(w, h);
		}

		protected override void ScaleSelf(double w, double h)
		{
			Frame.Scale(w, h);
		}
	}
	/// <summary>
	/// Text element whose frames and font size follow Translate and Scale.
	/// </summary>
	internal class TextShape : RenderItem
	{
		public string Text;
		public TextContent Body;
		private double fontSize;
		public RectF Frame;
		public RectF? AltFrame;
		public ColorValue Color;
		public bool IsBold;
		public bool IsItalic;
		public string FontName;
		public HorizontalAlignment HorizontalAlign;
		public VerticalAlignment VerticalAlign;
		public TrimMode Spacing;
		public double Angle;
		public bool IsUnderlined;
		public bool IsWrapped;
		public TextLayout2 Layout;

		public double FontSize
		{
			get
			{
				return fontSize;
			}
			set
			{
				fontSize = value;
			}
		}

		public override RenderItem Clone()
		{
			return new TextShape()
			{
				Text = Text,
				Body = Body,
				FontSize = FontSize,
				Frame = this.Frame,
				AltFrame = AltFrame,
				Color = Color,
				IsBold = IsBold,
				IsItalic = IsItalic,
				FontName = FontName,
				HorizontalAlign = HorizontalAlign,
				VerticalAlign = VerticalAlign,
				Angle = Angle,
				Spacing = Spacing,
				IsUnderlined = IsUnderlined,
				IsWrapped = IsWrapped,
				Layout = Layout == null ? null : Layout.Clone(),
			};
		}

		protected override void TranslateSelf(double w, double h)
		{
			this.Frame.Offset(w, h);
			if (AltFrame.HasValue)
			{
				var r = AltFrame.Value;
				r.Offset(w, h);
				AltFrame = r;
			}
		}

		protected override void ScaleSelf(double w, double h)
		{
			double factor;

			// The font scales with the vertical factor for these three angles and with the
			// horizontal factor otherwise. Example: Angle 90 with w = 2, h = 0.5 halves the font
			// size.
			if (this.Angle == 255d ||
				this.Angle == 90d ||
				this.Angle == 180d)
			{
				factor = h;
			}
			else
			{
				factor = w;
			}

			this.FontSize = this.FontSize * factor;

			// The layout's own font size gets the same factor, through ScaleFormat's guard.
			if (this.Layout != null)
			{
				this.Layout.ScaleFormat(factor);
			}

			// The frames scale per axis, independently of the chosen font factor.
			this.Frame.Scale(w, h);
			if (AltFrame.HasValue)
			{
				var r = AltFrame.Value;
				r.Scale(w, h);
				AltFrame = r;
			}
		}

		public TextShape()
			: base(false)
		{
		}
	}
	/// <summary>
	/// Rich-text layout: a font format, a label, a level and the text runs in Items.
	/// </summary>
	internal class TextLayout2
	{
		public CellFontInfo Format;
		public string Label;
		public int Level;

		public TextLayout2 Clone()
		{
			var g = new TextLayout2();
			g.Alignment = Alignment;
			g.Script = this.Script;
			// Format and each item are cloned rather than shared.
			g.Format = this.Format == null ? null : this.Format.Clone();
			g.Label = this.Label;
			g.Level = Level;
			foreach (var item in Items)
			{
				g.Items.Add(item.Clone());
			}
			return g;
		}

		public void ScaleFormat(double a)
		{
			// A missing format or a factor that is not positive and finite leaves the size
			// unchanged, so a zero or NaN factor cannot corrupt it.
			if (this.Format == null || a <= 0 || double.IsNaN(a) || double.IsInfinity(a))
			{
				return;
			}

			this.Format.Size *= a;
		}
		public List<TextItem> Items = new List<TextItem>();
		public CellPlacement Alignment = CellPlacement.left;
		public PhoneticType Script = PhoneticType.fullwidthKatakana;
		public TextLayout2()
		{
		}
	}
	/// <summary>
	/// One run of text, given by its start index, length and value.
	/// </summary>
	internal class TextItem
	{
		public int StartIndex;
		public int Length;
		public string Value;
		public TextItem Clone()
		{
			return new TextItem() { StartIndex = StartIndex, Length = this.Length, Value = this.Value };
		}
		public TextItem()
		{
		}
	}
	/// <summary>
	/// Shape filled through an IFillFormat, with path segments and markers that move and scale with
	/// its frame.
	/// </summary>
	internal class FillShape : RenderItem
	{
		public RectF Frame;
		public RectF? AltFrame;
		public IFillFormat FillFormat;

		public List<Tuple<double, int, Vector2>> Markers = new List<Tuple<double, int, Vector2>>();
		public List<GeometryPathModel> Segments = new List<GeometryPathModel>();

		public FillShape(RectF frame, RectF? altFrame = null)
			: base(false)
		{
			this.Frame = frame;
			this.AltFrame = altFrame;
		}

		public override RenderItem Clone()
		{
			// FillFormat is assigned after construction because the constructor takes only the
			// frames.
			var b = new FillShape(Frame, AltFrame) { Markers = new List<Tuple<double, int, Vector2>>(Markers) };
			b.Segments.AddRange(Segments);
			b.FillFormat = FillFormat;
			return b;
		}

		protected override void TranslateSelf(double w, double h)
		{
			this.Frame.Offset(w, h);
			if (AltFrame.HasValue)
			{
				var r = AltFrame.Value;
				r.Offset(w, h);
				AltFrame = r;
			}

			this.ShiftPaths(w, h);

			// Markers move by the raw offset, while ShiftPaths moves path points by the offset
			// after MathUtil.ToPixel.
			for (var y = 0; y < Markers.Count; y++)
			{
				var r = new Vector2(Markers[y].Item3.X + (float)w, Markers[y].Item3.Y + (float)h);
				Markers[y] = new Tuple<double, int, Vector2>(Markers[y].Item1, Markers[y].Item2, r);
			}
		}

		public void ShiftPaths(double w, double h)
		{
			foreach (var path in Segments)
			{
				foreach (var command in path.Commands)
				{
					if (command.Type == PathCommand.MoveTo || command.Type == PathCommand.LnTo)
					{
						((PointCommandModel)command).X += MathUtil.ToPixel(w);
						((PointCommandModel)command).Y += MathUtil.ToPixel(h);
					}

					if (command.Type == PathCommand.CubicBezTo || command.Type == PathCommand.QuadBezTo)
					{
						var bezier = (BezierCommandModel)command;
						for (var l = 0; l < bezier.Points.Count; l++)
						{
							var point = bezier.Points[l];
							bezier.Points[l] = new Tuple<double, double>(point.Item1 + MathUtil.ToPixel(w), point.Item2 + MathUtil.ToPixel(h));
						}
					}
				}
			}
		}

		protected override void ScaleSelf(double w, double h)
		{
			// The main frame scales per axis; path points scale by w and h, and arc radii scale
			// along each arc's own angle.
			this.Frame.Scale(w, h);

			foreach (var path in Segments)
			{
				foreach (var command in path.Commands)
				{
					if (command.Type == PathCommand.MoveTo || command.Type == PathCommand.LnTo)
					{
						((PointCommandModel)command).X *= w;
						((PointCommandModel)command).Y *= h;
					}

					if (command.Type == PathCommand.ArcTo)
					{
						var arc = (ArcCommandModel)command;
						var r = MathUtil.ToRadians(arc.Angle);
						arc.RadiusX = this.EllipseRadius(r, arc.RadiusX, w, h);
						arc.RadiusY = this.EllipseRadius(r + Math.PI / 2, arc.RadiusY, w, h);
					}

					if (command.Type == PathCommand.CubicBezTo || command.Type == PathCommand.QuadBezTo)
					{
						var bezier = (BezierCommandModel)command;
						for (var p = 0; p < bezier.Points.Count; p++)
						{
							var q = bezier.Points[p];
							bezier.Points[p] = new Tuple<double, double>(q.Item1 * w, q.Item2 * h);
						}
					}
				}
			}

			for (var i = 0; i < Markers.Count; i++)
			{
				var s = new Vector2(Markers[i].Item3.X * (float)w, Markers[i].Item3.Y * (float)h);
				Markers[i] = new Tuple<double, int, Vector2>(Markers[i].Item1, Markers[i].Item2, s);
			}
		}
	}
}
