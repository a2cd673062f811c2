/*
 * Represents the drawing shape of a threaded comment. It is tied to a CommentThread whose cell
 * (br) places it, and it converts between its own properties and a CommentShape model. ApplyModel
 * stores the model in commentShape and passes it out to name, placement, colours, line, anchor,
 * fill and margins. BuildModel runs the same fields back, and each Build helper fills the stored
 * objects in place when its flag is true and uses new ones otherwise. Colours are read from
 * strings matched against '#', "rgb" or a NamedColor name, and written as "#" plus six hex digits.
 * Copying and cloning build a model from this shape and apply it to a shape on the target sheet.
 */
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GrapeCity.Documents.Excel.Drawing
{
	internal class ThreadedCommentShape : Shape2, FormatConverter<ShapeEntry>
	{
		internal CommentThread CommentThread
		{
			get
			{
				return this.commentThread;
			}
			set
			{
				this.commentThread = value;
			}
		}

		internal string ShapeId
		{
			get
			{
				return this.commentShape.ae;
			}
		}

		internal int AnchorColumn
		{
			get
			{
				return this.anchorColumn;
			}
			set
			{
				this.anchorColumn = value;
			}
		}

		internal int AnchorRow
		{
			get
			{
				return this.anchorRow;
			}
			set
			{
				this.anchorRow = value;
			}
		}

		public override ShapeType Type
		{
			get
			{
				return ShapeType.CommentThreaded;
			}
		}

		internal bool IsPinned
		{
			get
			{
				return this.isPinned;
			}
			set
			{
				this.isPinned = value;
			}
		}

		/// <summary>
		/// Used for copies: fill and line start with no colour, so ApplyModel must supply them.
		/// </summary>
		/// <summary>An empty threaded comment shape on a sheet for the same thread; a copy loads its model into it.</summary>
		public override Shape2 CopyTo(IDrawingHost host)
		{
			return new ThreadedCommentShape((IDrawingAnchor)host, this.commentThread);
		}

		public ThreadedCommentShape(IDrawingAnchor a, CommentThread b) : base(a)
		{
			// FindThreadedComment and CopyTo(IDrawingHost) also create shapes through this
			// constructor. Apart from the thread it applies no model data.
			this.commentThread = b;
			this.Fill.Color.ColorType = SolidColorType.None;
			this.Line.Color.ColorType = SolidColorType.None;
			this.ApplyDefaultLine();
		}

		public ThreadedCommentShape(IDrawingAnchor a, string b, CommentThread c, string d) : base(a)
		{
			// Builds a fresh comment in this order: free floating, named b, fill and line colours
			// from ColorValue.c, default font, a position next to the thread cell, empty text, and
			// line weight 1.
			this.ig = Placement.FreeFloating;
			this.cn(b);
			this.commentThread = c;
			base.t = false;
			this.Fill.Color.RGB = (System.Drawing.Color)ColorValue.c(16777185);
			this.Line.Color.RGB = (System.Drawing.Color)ColorValue.c(0);
			this.ApplyDefaultFont();
			this.InitializePosition();
			this.ClearText();
			this.ApplyDefaultLine();
		}

		protected override void OnDeleted()
		{
			// A shape without a thread removes nothing. Otherwise the owner must be a Worksheet3,
			// or the cast throws, and it deletes the shape at the thread cell.
			if (this.commentThread == null)
			{
				return;
			}
			((Worksheet3)this.sug).DeleteShapeAt(this.CommentThread.br);
		}

		/// <summary>True when some range holds the cell the thread is on.</summary>
		internal override bool IntersectsAnyRange(IEnumerable<RenderArea> a)
		{
			// Stops at the first range that holds the cell; an empty sequence gives false.
			foreach (RenderArea current in a)
			{
				if (Shape2.AreaHoldsCell(current, this.CommentThread.br))
				{
					return true;
				}
			}
			return false;
		}

		protected override void ThrowIfNameTaken(string a)
		{
			// Same check as the connector's, with "comment-threaded" as the kind in the message.
			if (!base.IsNameAvailable(a))
			{
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, ResourceStrings.ExceptionInvalidArgumentDuplicateName2, new object[]
				{
					"comment-threaded",
					a,
					this.sug.Name
				}));
			}
		}

		private void ApplyDefaultFont()
		{
			IFontFormat textRange = this.v.TextRange.Font;
			textRange.Name = "Calibri";
			textRange.Size = 11.0;
			textRange.Color.RGB = (System.Drawing.Color)ColorValue.w;
		}

		public void ClearText()
		{
			((TextFrame)this.v).e.SetText("");
		}

		private void SetText(string a)
		{
			// The paragraph is added first, and bs plus a newline is then put in front of it as a
			// bold run. With bs "X" and text "hi" the frame reads "X\nhi" with "X\n" bold; an
			// empty or null bs leaves the text alone.
			TextRangeFormatter textRange = ((TextFrame)this.v).e.a.AddParagraph(a, -1);
			if (!string.IsNullOrEmpty(this.CommentThread.bs))
			{
				textRange.InsertRun(this.CommentThread.bs + "\n", 0).Font.Bold = true;
			}
		}

		private void InitializePosition()
		{
			// gs starts one row above the thread cell and gu one column to its right, so a thread
			// at row 5, column 2 gives gs 4 and gu 3. gt is GetRowSum(gs, 1) less 7.5 when gs is
			// positive and 1.5 otherwise. It is worked out before gs is clamped, so row 0 (gs -1)
			// also gets 1.5.
			this.gs = this.CommentThread.br.Row - 1;
			this.gu = this.CommentThread.br.Column + 1;
			if (this.gs > 0)
			{
				this.gt = this.sug.GetRowSum(this.gs, 1) - 7.5;
			}
			else
			{
				this.gt = 1.5;
			}
			this.gv = 15.0;
			// Clamping keeps both at zero or above: gs for a thread on row 0, and gt when the row
			// sum is under 7.5.
			if (this.gs < 0)
			{
				this.gs = 0;
			}
			if (this.gt < 0.0)
			{
				this.gt = 0.0;
			}
			this.bbn();
			this.hc = 108.0;
			this.hd = 59.0;
			this.hg = true;
			this.hh = true;
		}

		private void ApplyDefaultLine()
		{
			this.Line.Weight = 1.0;
		}

		/// <summary>
		/// Copies this comment onto the thread at the matching cell of the target sheet, or returns
		/// null when no thread is there.
		/// </summary>
		// The base passes the target column (c here), then the target row (b).
		internal override Shape2 CopyTo(RenderArea a, int c, int b, IDrawingHost host, int e, bool f = false)
		{
			IDrawingAnchor d = (IDrawingAnchor)host;
			CellRange5 reference = this.CommentThread.br;
			// num is the row shift and num2 the column shift from the area's top-left to the
			// target cell. The thread cell is moved by them to look up the thread on the target
			// sheet.
			int num = b - a.Row;
			int num2 = c - a.Column;
			reference.Offset(num2, num);
			ThreadedCommentShape copy = this.FindThreadedComment(d, reference) as ThreadedCommentShape;
			if (copy == null)
			{
				// If no thread is at the shifted cell, nothing is copied.
				return null;
			}
			// The model is this shape's stored one (flag true), passed through f(), with its cell
			// anchor start shifted before it is applied to the new shape.
			CommentShape model = this.BuildModel(true).f();
			model.at.av.FromColumn += num;
			model.at.av.FromRow += num2;
			copy.ApplyModel(model);
			// f true keeps the name that ApplyModel took from the model; otherwise a new
			// threaded-comment name is generated.
			if (!f)
			{
				copy.Name = d.Shapes.GenerateThreadedCommentName();
			}
			// Width and Height are copied after ApplyModel, so they replace the bounds taken from
			// the model.
			copy.Width = this.Width;
			copy.Height = this.Height;
			return copy;
		}

		internal Shape2 FindThreadedComment(IDrawingAnchor a, CellRange5 b)
		{
			CommentThread thread = null;
			// Every thread is checked without stopping, so when several share the cell the last
			// one wins. The returned shape is new and has no model applied yet.
			foreach (CommentThread current in a.CommentsThreaded)
			{
				if (b.Equals(current.br))
				{
					thread = current;
				}
			}
			if (thread == null)
			{
				return null;
			}
			return new ThreadedCommentShape(a, thread);
		}

		private void ApplyModel(CommentShape a)
		{
			// The model is stored first so that later BuildModel(true) calls reuse and update it.
			// ApplyAnchor gets the same ao as ApplyPlacement, and its bounds are applied last.
			this.commentShape = a;
			this.ApplyName(a.aa);
			this.ApplyPlacement(a.ao);
			this.ApplyFillColor(a.ae);
			this.ApplyLine(a);
			this.ApplyAnchor(a.at, a.ao);
			this.ApplyFillData(a.ap);
			this.ApplyMargins(a.@as);
		}

		private CommentShape BuildModel(bool a = true)
		{
			CommentShape model = null;
			// With a true the stored commentShape is filled in place and returned, so the shape's
			// state and the result are the same object. With false every part is new.
			if (a)
			{
				model = ((this.commentShape != null) ? this.commentShape : new CommentShape());
			}
			else
			{
				model = new CommentShape();
			}
			model.aa = this.GetEncodedName();
			model.ao = this.BuildPlacement(a);
			model.ae = this.BuildFillColor(a);
			this.WriteLine(model, a);
			model.at = this.BuildAnchorData(a);
			model.ap = this.BuildFillData(a);
			// Margins are written only when there is a text frame whose f is false, and ag is
			// cleared at the same time.
			if (this.v != null && !(this.v as TextFrame).f)
			{
				model.@as = this.BuildMargins();
				model.ag = null;
			}
			return model;
		}

		private void ApplyPlacement(PlacementData a)
		{
			// Only l is read back here; the sizes in n to q go through ApplyBounds.
			this.t = a.l;
		}

		private PlacementData BuildPlacement(bool a = true)
		{
			PlacementData placement = null;
			if (a)
			{
				placement = ((this.commentShape != null && this.commentShape.ao != null) ? this.commentShape.ao : new PlacementData());
			}
			else
			{
				placement = new PlacementData();
			}
			placement.n.c = this.Left;
			placement.o.c = this.Top;
			placement.p.c = this.Width;
			placement.q.c = this.Height;
			placement.l = this.t;
			return placement;
		}

		public ColorValue ParseColor(string value)
		{
			// Only the first space-separated token is parsed, so "#FF0000 [80]" becomes "#FF0000".
			// Null is passed on to ThemeColor2.ParseColor as is.
			if (value != null && value.Contains(' '))
			{
				value = value.Split(' ', StringSplitOptions.None)[0];
			}
			return ThemeColor2.ParseColor(value);
		}

		private string FormatColor(ColorValue a)
		{
			// X6 pads to at least six uppercase hex digits, so a value of 255 gives "#0000FF".
			return "#" + ColorValue.e(a).j().ToString("X6");
		}

		private void ApplyFillColor(string a)
		{
			// The matcher carries the string into the predicate given to Any.
			ThreadedCommentShape.StyleNameMatcher matcher = new ThreadedCommentShape.StyleNameMatcher();
			matcher.styleName = a;
			if (!string.IsNullOrEmpty(matcher.styleName))
			{
				char c = matcher.styleName[0];
				// A colour is parsed when the string starts with '#', starts with lowercase "rgb"
				// (ordinal), or has a first token equal to a NamedColor name ignoring case. Any
				// other value, including null or empty, gives the default from ColorValue.b.
				if (c == '#' || matcher.styleName.StartsWith("rgb", StringComparison.Ordinal) || Enum.GetNames(typeof(NamedColor)).Any(new Func<string, bool>(matcher.MatchesFirstToken)))
				{
					this.Fill.Color.RGB = (System.Drawing.Color)this.ParseColor(matcher.styleName);
					return;
				}
			}
			this.Fill.Color.RGB = (System.Drawing.Color)ColorValue.b(16777185);
		}

		internal double ComputeWidth(AnchorCollection<double> a)
		{
			// aj's result less the sum of a's values for indices below the thread row; with row 2
			// that is values 0 and 1.
			double num = this.aj(a);
			double num2 = this.SumBeforeRow(a);
			return num - num2;
		}

		internal double ComputeHeight(AnchorCollection<double> a)
		{
			// ak's result less the sum of a's values for indices up to and including the thread
			// column; with column 2 that is values 0, 1 and 2.
			double num = this.ak(a);
			double num2 = this.SumThroughColumn(a);
			return num - num2;
		}

		private double SumThroughColumn(AnchorCollection<double> a)
		{
			double num = 0.0;
			// SumThroughColumn always includes index 0, while SumBeforeRow gives 0 for a thread on
			// row 0.
			for (int i = 0; i <= this.commentThread.br.Column; i++)
			{
				num += a.GetValue(i);
			}
			return num;
		}

		private double SumBeforeRow(AnchorCollection<double> a)
		{
			double num = 0.0;
			for (int i = 0; i < this.commentThread.br.Row; i++)
			{
				num += a.GetValue(i);
			}
			return num;
		}

		private string BuildFillColor(bool a = true)
		{
			string result = "";
			if (a)
			{
				// With a true the stored string is the fallback. A non-zero fill ColorType always
				// wins and is written as "#RRGGBB".
				result = ((this.commentShape != null) ? this.commentShape.ae : "");
			}
			if (this.Fill != null && this.Fill.Color.ColorType != 0)
			{
				return this.FormatColor((ColorValue)this.Fill.Color.RGB);
			}
			return result;
		}

		private void ApplyLine(CommentShape a)
		{
			this.ApplyLineColor(a.af);
			// A weight of zero or less in the model keeps the current weight, and a missing u is
			// treated as a default LineStyleData.
			if (a.an.c > 0.0)
			{
				this.Line.Weight = a.an.c;
			}
			this.ApplyLineStyle(a.u ?? default(LineStyleData));
		}

		private void WriteLine(CommentShape a, bool b = true)
		{
			if (this.Line == null)
			{
				return;
			}
			// Colour and weight are written only when set (non-zero ColorType, positive weight),
			// so the stored model keeps its old values otherwise; u is always replaced.
			if (this.Line.Color.ColorType != 0)
			{
				a.af = this.BuildLineColor(b);
			}
			if (this.Line.Weight > 0.0)
			{
				a.an.c = this.Line.Weight;
			}
			a.u = this.BuildLineStyle(b);
		}

		private void ApplyAnchor(AnchorData a, PlacementData b)
		{
			this.isPinned = a.bb;
			// A missing column or row value reads as 0 through GetValueOrDefault.
			this.AnchorColumn = a.az.GetValueOrDefault();
			this.AnchorRow = a.ba.GetValueOrDefault();
			this.r = a.bc;
			this.ApplyPlacementMode(a);
			bool flag = a.av != null;
			bool flag2 = b != null;
			// Without a cell anchor, hg and hh are set. Without placement data, he and hf are set
			// in place of bounds.
			if (flag)
			{
				this.ApplyCellAnchor(a.av);
			}
			else
			{
				this.hg = true;
				this.hh = true;
			}
			if (flag2)
			{
				this.ApplyBounds(b);
				return;
			}
			this.he = true;
			this.hf = true;
		}

		private AnchorData BuildAnchorData(bool a = true)
		{
			AnchorData anchor = null;
			if (a)
			{
				anchor = ((this.commentShape != null && this.commentShape.at != null) ? this.commentShape.at : new AnchorData());
			}
			else
			{
				anchor = new AnchorData();
			}
			anchor.bb = this.isPinned;
			anchor.az = new int?(this.CommentThread.br.Row);
			anchor.ba = new int?(this.CommentThread.br.Column);
			anchor.bc = this.r;
			// be is true for Move and MoveAndSize and bf only for MoveAndSize; ApplyPlacementMode
			// reads the pair back.
			anchor.be = (this.o != Placement.FreeFloating);
			anchor.bf = (this.o == Placement.MoveAndSize);
			anchor.av = this.BuildCellAnchor();
			return anchor;
		}

		private void ApplyCellAnchor(ShapeAnchor2 a)
		{
			this.gu = a.FromRow;
			// Offsets are held in pixels here, converted from the model's points through
			// FontMetrics; BuildCellAnchor converts them back.
			this.gv = FontMetrics.PointsToPixels(a.FromRowOffset, -1);
			this.gs = a.FromColumn;
			this.gt = FontMetrics.PointsToPixels(a.FromColumnOffset, -1);
			this.gy = a.ToRow;
			this.gz = FontMetrics.PointsToPixels(a.ToRowOffset, -1);
			this.gw = a.ToColumn;
			this.gx = FontMetrics.PointsToPixels(a.ToColumnOffset, -1);
		}

		private ShapeAnchor2 BuildCellAnchor()
		{
			return new ShapeAnchor2
			{
				FromRow = this.gu,
				FromRowOffset = FontMetrics.PixelsToPoints(this.gv),
				FromColumn = this.gs,
				FromColumnOffset = FontMetrics.PixelsToPoints(this.gt),
				ToRow = this.gy,
				ToRowOffset = FontMetrics.PixelsToPoints(this.gz),
				ToColumn = this.gw,
				ToColumnOffset = FontMetrics.PixelsToPoints(this.gx)
			};
		}

		private void ApplyBounds(PlacementData a)
		{
			this.hb = a.n.c;
			this.ha = a.o.c;
			this.hc = a.p.c;
			this.hd = a.q.c;
		}

		private void ApplyLineStyle(LineStyleData a)
		{
			// Only non-default style and dash values and a positive transparency are applied;
			// anything else keeps the line's current setting.
			if (a.b != default)
			{
				this.Line.Style = AnchorFlagsConverter.ToLineStyle(a.b);
			}
			if (a.a != default)
			{
				this.Line.DashStyle = AnchorFlagsConverter.ToDashStyle(a.a);
			}
			if (a.c > 0)
			{
				this.Line.Transparency = AnchorFlagsConverter.ToTransparency(a.c);
			}
		}

		private LineStyleData BuildLineStyle(bool a = true)
		{
			LineStyleData result;
			if (a)
			{
				// With a true it starts from the stored u, or a default value when there is none.
				result = ((this.commentShape != null) ? this.commentShape.u ?? default(LineStyleData) : default(LineStyleData));
			}
			else
			{
				result = default(LineStyleData);
			}
			if (this.Line.Transparency > 0.0)
			{
				result.c = AnchorFlagsConverter.FromTransparency(this.Line.Transparency);
			}
			// Line must be a LineFormatImpl; otherwise lineFormat is null and the flag checks
			// throw.
			LineFormatImpl lineFormat = this.Line as LineFormatImpl;
			// Dash style and style are written only when they are flagged as set on the line, so
			// values never set are not saved. Transparency is written whenever it is positive.
			if (!lineFormat.IsFlagSet(LinePropertyKind.DashStyle, false) && !lineFormat.IsFlagSet(LinePropertyKind.Style, false))
			{
				return result;
			}
			if (lineFormat.IsFlagSet(LinePropertyKind.DashStyle, false))
			{
				result.a = AnchorFlagsConverter.FromDashStyle(this.Line.DashStyle);
			}
			if (lineFormat.IsFlagSet(LinePropertyKind.Style, false))
			{
				result.b = AnchorFlagsConverter.FromLineStyle(this.Line.Style);
			}
			return result;
		}

		private void ApplyLineColor(string a)
		{
			ThreadedCommentShape.StyleNameMatcherInvariant matcher = new ThreadedCommentShape.StyleNameMatcherInvariant();
			matcher.styleName = a;
			if (!string.IsNullOrEmpty(matcher.styleName))
			{
				char c = matcher.styleName[0];
				// Same tests as ApplyFillColor, except that the name match lowercases both sides
				// with the invariant culture and the fallback is ColorValue.w.
				if (c == '#' || matcher.styleName.StartsWith("rgb", StringComparison.Ordinal) || Enum.GetNames(typeof(NamedColor)).Any(new Func<string, bool>(matcher.MatchesFirstTokenIgnoreCase)))
				{
					this.Line.Color.RGB = (System.Drawing.Color)this.ParseColor(matcher.styleName);
					return;
				}
			}
			this.Line.Color.RGB = (System.Drawing.Color)ColorValue.w;
		}

		private string BuildLineColor(bool a = true)
		{
			string result = "";
			if (a)
			{
				result = ((this.commentShape != null) ? this.commentShape.af : "");
			}
			if (this.Line != null && this.Line.Color.ColorType != 0)
			{
				return this.FormatColor((ColorValue)this.Line.Color.RGB);
			}
			return result;
		}

		private FillData BuildFillData(bool a = true)
		{
			FillData result = null;
			if (a)
			{
				result = ((this.commentShape != null && this.commentShape.ap != null) ? this.commentShape.ap : new FillData());
			}
			else
			{
				result = new FillData();
			}
			// Transparency is written only when positive; otherwise af keeps its stored or new
			// value.
			if (this.Fill.Transparency > 0.0)
			{
				result.af = AnchorFlagsConverter.FromTransparency(this.Fill.Transparency);
			}
			return result;
		}

		private void ApplyFillData(FillData a)
		{
			// An af of -1 is skipped; any other value is converted and applied.
			if (a.af != -1)
			{
				this.Fill.Transparency = AnchorFlagsConverter.ToTransparency(a.af);
			}
		}

		private void ApplyPlacementMode(AnchorData a)
		{
			// The pair maps to MoveAndSize (both true), Move (be only) or FreeFloating (neither).
			// bf true with be false leaves o unchanged.
			if (a.be && a.bf)
			{
				this.o = Placement.MoveAndSize;
				return;
			}
			if (a.be && !a.bf)
			{
				this.o = Placement.Move;
				return;
			}
			if (!a.be && !a.bf)
			{
				this.o = Placement.FreeFloating;
			}
		}

		private MarginData BuildMargins()
		{
			// Each margin is written as its invariant text plus "pt", so 3.6 becomes "3.6pt".
			return new MarginData
			{
				n = this.v.MarginBottom.ToString(CultureInfo.InvariantCulture) + "pt",
				k = this.v.MarginLeft.ToString(CultureInfo.InvariantCulture) + "pt",
				m = this.v.MarginRight.ToString(CultureInfo.InvariantCulture) + "pt",
				l = this.v.MarginTop.ToString(CultureInfo.InvariantCulture) + "pt"
			};
		}

		private void ApplyMargins(MarginData a)
		{
			// Each present value has its last two characters cut off before parsing, so "3.6pt"
			// gives 3.6. Values must end in a two-character unit; strings shorter than two
			// characters make Remove throw.
			if (a.n != null)
			{
				// float.Parse uses the invariant culture, and ToString above also writes in the
				// invariant culture.
				this.v.MarginBottom = float.Parse(a.n.Remove(a.n.Length - 2), CultureInfo.InvariantCulture);
			}
			if (a.k != null)
			{
				this.v.MarginLeft = float.Parse(a.k.Remove(a.k.Length - 2), CultureInfo.InvariantCulture);
			}
			if (a.m != null)
			{
				this.v.MarginRight = float.Parse(a.m.Remove(a.m.Length - 2), CultureInfo.InvariantCulture);
			}
			if (a.l != null)
			{
				this.v.MarginTop = float.Parse(a.l.Remove(a.l.Length - 2), CultureInfo.InvariantCulture);
			}
		}

		void FormatConverter<ShapeEntry>.ApplyModel(ShapeEntry a, DrawingContext2 b)
		{
			// The ShapeEntry only wraps the CommentShape: its Name is neither set nor read here.
			this.ApplyModel(a.Shape);
		}

		ShapeEntry FormatConverter<ShapeEntry>.BuildModel(DrawingContext2 a, bool b)
		{
			return new ShapeEntry
			{
				Shape = this.BuildModel(b)
			};
		}

		private void ApplyName(string a)
		{
			// A name holding "_x0000_s" followed by a number becomes "Comment n" with n = number -
			// 1025 + 1, so "_x0000_s1026" gives "Comment 2". The search is ordinal and the prefix
			// may sit anywhere. Other names, including a prefix followed by non-digits, only have
			// "_x0020_" turned back into spaces.
			int num = a.IndexOf(this.shapeIdPrefix, StringComparison.Ordinal);
			if (num >= 0)
			{
				int num2;
				if (int.TryParse(a.Substring(num + this.shapeIdPrefix.Length), out num2))
				{
					this.cn("Comment " + (num2 - 1025 + 1).ToString());
					return;
				}
				this.cn(a.Replace("_x0020_", " "));
				return;
			}
			else
			{
				this.cn(a.Replace("_x0020_", " "));
			}
		}

		private string GetEncodedName()
		{
			// Each space becomes "_x0020_", so "Comment 2" is saved as "Comment_x0020_2";
			// ApplyName reverses this.
			return this.Name.Replace(" ", "_x0020_");
		}

		internal void UpdateBounds(int a, int b, double c, double d, AnchorCollection<double> e, AnchorCollection<double> f)
		{
			// Ends are a + c and b + d, and each setter adds the thread's cell sums before passing
			// the value on. For example, a = 10 and c = 100 with a thread in column 1, whose
			// columns 0 and 1 hold 64 each, give 138 and 238. bbm() runs after all four setters.
			this.SetStartColumn(a, e);
			this.SetEndColumn((double)a + c, e);
			this.SetStartRow(b, f);
			this.SetEndRow((double)b + d, f);
			this.bbm();
		}

		private void SetEndRow(double a, AnchorCollection<double> b)
		{
			base.ao(a + this.SumBeforeRow(b), b);
		}

		private void SetStartRow(double a, AnchorCollection<double> b)
		{
			this.ap(a + this.SumBeforeRow(b), b);
		}

		private void SetEndColumn(double a, AnchorCollection<double> b)
		{
			base.an(a + this.SumThroughColumn(b), b);
		}

		private void SetStartColumn(double a, AnchorCollection<double> b)
		{
			base.am(a + this.SumThroughColumn(b), b);
		}

		internal void ApplyHiddenState(List<CellReference> a, VisibilityChange b)
		{
			bool flag = false;
			// Only a range containing the thread cell matters, and the first match ends the
			// search.
			foreach (CellReference range in a)
			{
				if (range.ContainsRange(this.commentThread.br))
				{
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				return;
			}
			// Hiding turns t off when it is on. Unhiding turns it on only for a pinned comment, so
			// unpinned comments stay hidden after their cells return.
			if (b == VisibilityChange.Hidden && this.t)
			{
				this.t = false;
				return;
			}
			if (b == VisibilityChange.UnHidden && this.isPinned)
			{
				this.t = true;
			}
		}

		internal override Shape2 CloneForSheet(IDrawingHost host)
		{
			IDrawingAnchor a = (IDrawingAnchor)host;
			// MemberwiseClone copies every field, including commentShape. The clone is then moved
			// to the target owner, given its own thread from cx(), passed through w() and reset to
			// line weight 1 before the model is applied.
			ThreadedCommentShape clone = (ThreadedCommentShape)MemberwiseClone();
			clone.sug = a;
			if (this.commentThread != null)
			{
				clone.commentThread = this.commentThread.cx();
			}
			clone.w();
			clone.ApplyDefaultLine();
			// BuildModel(true) fills and returns this shape's stored commentShape when there is
			// one, so that same instance is applied to the clone.
			CommentShape model = this.BuildModel(true);
			clone.ApplyModel(model);
			// Within one workbook the clone always gets a new comment name. Across workbooks it
			// keeps its name unless the target already has a shape with that name.
			if (AnchorSheet.Workbook == a.Workbook)
			{
				clone.Name = a.Shapes.GenerateCommentName();
			}
			else if (a.Shapes.FindShapeByName(clone.Name) != null)
			{
				clone.Name = a.Shapes.GenerateCommentName();
			}
			return clone;
		}

		/// <summary>
		/// ApplyName looks for this prefix and reads the text after it as a number.
		/// </summary>
		private readonly string shapeIdPrefix = "_x0000_s";

		private CommentThread commentThread;

		private bool isPinned;

		/// <summary>
		/// Holds the model last given to ApplyModel. The Build helpers reuse its parts when their
		/// flag is true and use new objects while it is null.
		/// </summary>
		private CommentShape commentShape;

		private int anchorColumn;

		private int anchorRow;

		/// <summary>
		/// Holds the style string for the Any predicate in ApplyFillColor. A NamedColor name
		/// matches the string's first space-separated token, ignoring case with an ordinal compare.
		/// </summary>
		private sealed class StyleNameMatcher
		{
			internal bool MatchesFirstToken(string ns)
			{
				return ns.Equals(this.styleName.Split(' ', StringSplitOptions.None)[0], StringComparison.OrdinalIgnoreCase);
			}

			public string styleName;
		}

		/// <summary>
		/// Does the same for ApplyLineColor, but compares after lowercasing both sides with the
		/// invariant culture.
		/// </summary>
		private sealed class StyleNameMatcherInvariant
		{
			internal bool MatchesFirstTokenIgnoreCase(string ns)
			{
				return ns.ToLowerInvariant().Equals(this.styleName.Split(' ', StringSplitOptions.None)[0].ToLowerInvariant());
			}

			public string styleName;
		}
	}
}
