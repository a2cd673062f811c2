/*
 * Draws a cell as a filled box with an optional caption and a grey one-unit border. The box is
 * inset from the margins by per-side padding from the style, defaulting to 2 on each side.
 * Conditional formats go into a background layer that keeps the unpadded bounds. The root
 * transform holds that layer first, then the background text, then the padded content, so the
 * content is drawn over them.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel.ViewModel
{
	internal class PaddedCellRenderer : CellIconRenderer
	{
		private AutoIo.Styles.CellStyle style;

		public AutoIo.Styles.CellStyle Style
		{
			get
			{
				return this.style;
			}
			set
			{
				this.style = value;
			}
		}

		/// <summary>
		/// The left, right, top and bottom paddings come from the style's v, t, s and u in that
		/// order, each defaulting to 2.0. The style must be non-null.
		/// </summary>
		private double GetLeftPadding()
		{
			if (!this.style.v.HasValue)
			{
				return 2.0;
			}
			return this.style.v.Value;
		}

		private double GetRightPadding()
		{
			if (!this.style.t.HasValue)
			{
				return 2.0;
			}
			return this.style.t.Value;
		}

		private double GetTopPadding()
		{
			if (!this.style.s.HasValue)
			{
				return 2.0;
			}
			return this.style.s.Value;
		}

		private double GetBottomPadding()
		{
			if (!this.style.u.HasValue)
			{
				return 2.0;
			}
			return this.style.u.Value;
		}

		public PaddedCellRenderer(AutoIo.Styles.CellStyle style, CellContext context, PageSettings pageSettings)
			: base(context, pageSettings)
		{
			this.style = style;
		}

		protected override void RenderCellShapes()
		{
			RectF bounds = ((LayoutBase)this).e;
			DeferredTransform root;
			DeferredTransform background = new DeferredTransform
			{
				Bounds = new RectF?(bounds)
			};
			// Conditional formats and margins are applied before padding, so the background
			// layer's Bounds stays at the cell's original e.
			bounds = this.ApplyConditionalFormats(background, bounds, this);
			bounds = this.OffsetByMargins(bounds);
			root = new DeferredTransform();
			root.Children.Add(background);
			this.AddBackgroundText(root);
			DeferredTransform content = new DeferredTransform();
			// With the defaults, each side moves by 2 through i(-2, -2, -2, -2).
			bounds.i(-this.GetLeftPadding(), -this.GetTopPadding(), -this.GetRightPadding(), -this.GetBottomPadding());
			content.Bounds = new RectF?(bounds);
			CellFormat format = this.Format;
			if (format == null)
			{
				format = Book.bx_.bf(0);
			}
			HorizontalAlignment horizontalAlignment = HorizontalAlignment.General;
			VerticalAlignment verticalAlignment = VerticalAlignment.Bottom;
			if (format.nqx != null)
			{
				horizontalAlignment = format.nqx.nol;
				verticalAlignment = format.nqx.nom;
			}
			if (horizontalAlignment == HorizontalAlignment.General)
			{
				horizontalAlignment = HorizontalAlignment.Left;
			}
			// An empty w fills with CreateGradientFill; otherwise w is parsed as a colour and
			// drawn as a solid fill, passed through ApplyBlackAndWhite.
			if (string.IsNullOrEmpty(this.style.w))
			{
				content.Children.Add(this.CreateGradientFill(bounds));
			}
			else
			{
				ColorValue color = this.ApplyBlackAndWhite(Book.bx_.ag(ColorParser.f(this.style.w)));
				content.Children.Add(new PathShape(bounds, color, null));
			}
			// The caption uses the cell format's alignment, with General treated as Left, and
			// shares the padded bounds with the fill.
			if (!string.IsNullOrEmpty(this.style.bf))
			{
				TextShape caption = new TextShape
				{
					Text = this.style.bf,
					Frame = bounds,
					Body = CellContentBase.CreateFontSettings(format.nqu),
					FontSize = format.nqu.r,
					Color = this.ApplyBlackAndWhite(Book.bx_.ag(format.nqu.nqk)),
					HorizontalAlign = horizontalAlignment,
					VerticalAlign = verticalAlignment
				};
				content.Children.Add(caption);
			}
			// The border is added last, so it is drawn over the fill and the caption.
			content.Children.Add(new BorderCommand(bounds, ColorValue.d(byte.MaxValue, 171, 171, 171), 1.0));
			root.Children.Add(content);
			this.fq_ = root;
		}
	}
}
