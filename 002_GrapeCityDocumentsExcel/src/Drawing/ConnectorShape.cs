/*
 * Represents a connector drawing shape and converts it to and from its ConnectorData model. A
 * shape built from two points gets its box and flip flags from where those points lie, a default
 * line, a kind and a segment count. A loaded shape instead receives the model through
 * LoadFromModel, which calls OnFormulaLoaded to set the format, kind and segment count from the
 * preset geometry. On save, BuildModel asks SaveFormula for the connector node, which picks a
 * preset from Kind and connectorKind and writes id and ie into the transform. The bool passed down
 * these builders decides whether the stored model objects are filled in place or other objects are
 * used.
 */
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Drawing
{
	internal class ConnectorShape : Shape2
	{
		public override ConnectorFormat ConnectorFormat
		{
			get
			{
				return this.connectorFormat;
			}
		}

		public int ConnectorKind
		{
			get
			{
				return this.connectorKind;
			}
		}

		public ConnectorData ConnectorModel
		{
			get
			{
				return this.connectorModel;
			}
		}

		public override bool Connector
		{
			get
			{
				return true;
			}
		}

		public override ShapeType Type
		{
			get
			{
				// Returns Line only when the loaded model carries preset geometry (d.s) whose d is
				// PresetShapeType.line. A shape with no model, no d or no s reports AutoShape.
				ConnectorData model = this.connectorModel;
				int arg;
				if (model == null)
				{
					arg = 0;
				}
				else
				{
					AxisStyle d = model.d;
					if (d == null)
					{
						arg = 0;
					}
					else
					{
						PresetGeometry2 s = d.s;
						if (s == null)
						{
							arg = 0;
						}
						else
						{
							_ = s.d;
							arg = 1;
						}
					}
				}
				if (arg != 0 && this.connectorModel.d.s.d == PresetShapeType.line)
				{
					return ShapeType.Line;
				}
				return ShapeType.AutoShape;
			}
		}

		public override bool IsFlippedHorizontal
		{
			get
			{
				// In this class id and ie are set only by Initialize. ApplyFlip writes them back
				// into the transform on save.
				return this.id;
			}
		}

		public override bool IsFlippedVertical
		{
			get
			{
				return this.ie;
			}
		}

		public ConnectorShape(IDrawingAnchor a) : base(a)
		{
			// Sets no kind and no default line. connectorKind keeps its field default of 2; copies
			// made this way get their state from a later LoadFromModel.
			this.connectorFormat = new ConnectorFormat(a, this);
		}

		/// <summary>
		/// The box is the rectangle spanned by the two points. Start (100, 50) and end (40, 80)
		/// give left 40, top 50, width 60 and height 30; Initialize then sets id because 100 &gt;
		/// 40.
		/// </summary>
		public ConnectorShape(IDrawingAnchor a, string b, ConnectorType c, double d, double e, double f, double g) : base(a, b, Math.Min(d, f), Math.Min(e, g), Math.Abs(d - f), Math.Abs(e - g))
		{
			this.Initialize(a, c, d, e, f, g);
		}

		public ConnectorShape(IDrawingAnchor a, Chart2 b, string c, ConnectorType d, double e, double f, double g, double h, bool i) : base(a, b, c, Math.Min(e, g), Math.Min(f, h), Math.Abs(e - g), Math.Abs(f - h), i)
		{
			this.Initialize(a, d, e, f, g, h);
		}

		private void Initialize(IDrawingAnchor a, ConnectorType b, double c, double d, double e, double f)
		{
			// c,d is the start point and e,f the end point. Each flag is set only when the start
			// lies past the end on that axis, so equal coordinates flip nothing.
			if (c > e)
			{
				this.id = true;
			}
			if (d > f)
			{
				this.ie = true;
			}
			// connectorFormat is created here because this path does not run the single-argument
			// constructor, and it must exist before Kind is assigned.
			this.connectorFormat = new ConnectorFormat(a, this);
			this.ConnectorFormat.Kind = b;
			this.ApplyDefaultLine();
			this.connectorKind = this.GetAdjustCount(b);
		}

		protected override void ThrowIfNameTaken(string a)
		{
			if (!base.ay(a))
			{
				// base.ay returning false means the name is in use. The message names the kind
				// "connector", the rejected name and the owner's Name.
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, LocalizedMessages.ExceptionInvalidArgumentDuplicateName, new object[]
				{
					"connector",
					a,
					this.sug.Name
				}));
			}
		}

		public override OOModels.DrawingAnchor BuildModel(DrawingContext2 a, bool b = true)
		{
			OOModels.DrawingAnchor result = base.BuildModel(a, b);
			// The connector node from SaveFormula is cast back to ConnectorData and stored in e
			// after the base model is built; x is filled from cj(b).
			result.e = this.SaveFormula(a, b) as ConnectorData;
			result.x = this.cj(b);
			return result;
		}

		public override void LoadFromModel(OOModels.DrawingAnchor a, DrawingContext2 b)
		{
			// The base load runs first, then the connector node in a.e is applied.
			base.LoadFromModel(a, b);
			this.OnFormulaLoaded(a.e, b);
		}

		private ConnectorNonVisualData BuildNonVisualData(DrawingContext2 a, bool b = true)
		{
			ConnectorNonVisualData nonVisual = null;
			if (this.connectorModel != null && this.connectorModel.a != null)
			{
				// With b true the stored non-visual node and its c are filled in place; with b
				// false the results of a() are used instead. Without a stored model both are new.
				nonVisual = ((b ? this.connectorModel.a : this.connectorModel.a.a()));
			}
			else
			{
				nonVisual = new ConnectorNonVisualData();
			}
			ShapeNonVisualProps value = null;
			if (this.connectorModel != null && this.connectorModel.a != null && this.connectorModel.a.c != null)
			{
				value = (b ? this.connectorModel.a.c : this.connectorModel.a.c.a());
			}
			else
			{
				value = new ShapeNonVisualProps();
			}
			// c gets the shape properties through ce, and d gets the connection data from
			// ConnectorFormat.ToModel.
			nonVisual.c = this.ce(value);
			nonVisual.d = this.ConnectorFormat.ToModel(a, b);
			return nonVisual;
		}

		private void ApplyNonVisualData(ConnectorNonVisualData a, DrawingContext2 b)
		{
			this.cc(a.c);
			this.connectorFormat.LoadFromModel(a.d, b);
		}

		/// <summary>The connector's own part of the drawing (xdr:cxnSp), as the anchor or its group holds it.</summary>
		internal override void OnFormulaLoaded(OOModels.GroupNode a, DrawingContext2 b)
		{
			// a must be a ConnectorData: the as-cast stores null otherwise, and the cast on the
			// next line then throws InvalidCastException. The node is kept so that later saves
			// with b true write into it.
			this.connectorModel = (a as ConnectorData);
			ConnectorData model = (ConnectorData)a;
			this.ApplyNonVisualData(model.a, b);
			this.bz(model.f, b);
			this.bj(model.d, b);
			// A connector with no preset geometry (none, or its own) keeps the straight kind.
			if (model.d?.s != null)
			{
				// Kind and segment count both come from the preset and replace any earlier values.
				// SaveFormula turns this pair back into a preset through ToConnectorPreset.
				this.connectorFormat.Kind = AnchorFlagsConverter.ToConnectorType(model.d.s.d);
				this.connectorKind = AnchorFlagsConverter.GetConnectorSegments(model.d.s.d);
			}
		}

		internal override OOModels.GroupNode SaveFormula(DrawingContext2 a, bool b = true)
		{
			ConnectorData model = null;
			if (this.connectorModel != null)
			{
				// With b true the stored model itself is filled and returned, so it is both this
				// shape's state and the saved node. With b false the node is built on Clone().
				model = ((b ? this.connectorModel : this.connectorModel.Clone()));
			}
			else
			{
				model = new ConnectorData();
			}
			model.a = this.BuildNonVisualData(a, b);
			AxisStyle properties = null;
			bool arg = false;
			if (this.connectorModel != null && this.connectorModel.d != null)
			{
				properties = ((b ? this.connectorModel.d : this.connectorModel.d.a()));
				PresetGeometry2 s = properties.s;
				// A Straight connector whose stored geometry is the line preset keeps line. A
				// shape that Type reports as Line is therefore saved as line again, instead of as
				// ToConnectorPreset's result; any other Kind drops this.
				arg = (this.ConnectorFormat.Kind == ConnectorType.Straight && s != null && s.d == PresetShapeType.line);
			}
			else
			{
				properties = new AxisStyle();
			}
			PresetShapeType preset = (arg ? PresetShapeType.line : AnchorFlagsConverter.ToConnectorPreset(this.ConnectorFormat.Kind, this.connectorKind));
			model.d = this.bk(preset, properties, a, true, b);
			// bk must have filled model.d first, because the flags go into its transform q.
			this.ApplyFlip(model.d.q);
			model.f = this.ca(a, b);
			return model;
		}

		private void ApplyFlip(Transform2D a)
		{
			a.i = this.id;
			a.j = this.ie;
		}

		private GuideList BuildAdjustValues()
		{
			GuideList values = new GuideList();
			// Curve and Elbow get one guide, adj1, with the formula "val 1799992". Every other
			// kind returns a GuideList whose c is left unset.
			if (this.ConnectorFormat.Kind == ConnectorType.Curve || this.ConnectorFormat.Kind == ConnectorType.Elbow)
			{
				values.c = new List<ShapeGuide>
				{
					new ShapeGuide
					{
						c = "adj1",
						d = "val 1799992"
					}
				};
			}
			return values;
		}

		public override FontReference CreateMinorFontTheme()
		{
			return new FontReference
			{
				t = SurfaceSeriesModel.minor
			};
		}

		private int GetAdjustCount(ConnectorType a)
		{
			// Curve and Elbow give 3 and all other kinds give 2, the same as the field default for
			// shapes that never pass through Initialize.
			if (a == ConnectorType.Curve || a == ConnectorType.Elbow)
			{
				return 3;
			}
			return 2;
		}

		private void ApplyDefaultLine()
		{
			// Default look for new connectors: a theme Accent1 line of weight 0.5 and a pattern
			// colour from ColorValue.b.
			this.Line.Color.ObjectThemeColor = ThemeColor.Accent1;
			this.Line.Weight = 0.5;
			this.Line.PatternColor.RGB = (System.Drawing.Color)ColorValue.b(16777215);
		}

		internal void ApplyConnectorStart(DrawingContext2 a)
		{
			// Returns quietly unless the stored model, its non-visual data and that data's d are
			// all present. Otherwise it reloads the connection data into connectorFormat from the
			// model.
			if (this.connectorModel == null || this.connectorModel.a == null || this.connectorModel.a.d == null)
			{
				return;
			}
			this.connectorFormat.LoadFromModel(this.connectorModel.a.d, a);
		}

		protected override ShapeStyleState CreateStyleReference()
		{
			return new ShapeStyleState(this, 0, 1, 0);
		}

		/// <summary>An empty shape of this kind on a sheet; a copy loads its model into it.</summary>
		public override Shape2 CopyTo(IDrawingHost host)
		{
			return new ConnectorShape((IDrawingAnchor)host);
		}

		internal override Shape2 CreateCopy(IDrawingHost host, bool b = false, int c = 0, int d = 0)
		{
			IDrawingAnchor a = (IDrawingAnchor)host;
			return new ConnectorShape(a);
		}

		internal override Shape2 CloneForSheet(IDrawingHost host)
		{
			IDrawingAnchor a = (IDrawingAnchor)host;
			ConnectorShape clone = new ConnectorShape(a);
			// Copies by round trip. The model is built with b true, so when a stored ConnectorData
			// exists it is passed on as is, and the clone ends up holding that same instance.
			OOModels.DrawingAnchor result = this.BuildModel(this.AnchorSheet.Workbook, true);
			clone.LoadFromModel(result, a.Workbook);
			return clone;
		}

		internal override void OnCopied()
		{
			// Renames only when the owner has a shape collection and a shape named ih is already
			// in it. The new name comes from GenerateConnectorName for the current Kind.
			ShapeCollection shapes = this.sug.Shapes;
			if (shapes == null)
			{
				return;
			}
			if (shapes.FindShapeByName(this.ih) == null)
			{
				return;
			}
			this.cn(shapes.GenerateConnectorName(this.ConnectorFormat.Kind));
		}

		private ConnectorFormat connectorFormat;

		/// <summary>
		/// 2 is the count GetAdjustCount gives every kind except Curve and Elbow; Initialize and
		/// OnFormulaLoaded overwrite it.
		/// </summary>
		private int connectorKind = 2;

		private ConnectorData connectorModel;
	}
}
