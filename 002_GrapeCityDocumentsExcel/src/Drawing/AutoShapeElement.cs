/*
 * Represents a preset or freeform drawing shape that wraps an OOModels.ShapeBody and moves it to
 * and from the drawing model. Creating one checks its size, stores its type, doubles an arc's
 * extent and applies default fill, line and font colours. Loading lets the base read the anchor,
 * then reads the body's non-visual, style, geometry and text parts. Saving rebuilds those parts
 * onto either the loaded body itself or a copy of it. Cloning to another sheet runs that
 * save-and-load path on a copy, then relinks any cell formula to the new parent.
 */
namespace GrapeCity.Documents.Excel.Drawing
{
  using System;
  using System.Drawing;
  using System.Globalization;
  using GrapeCity.Documents.Drawing;
  using GrapeCity.Documents.Excel.Resources;

  internal class AutoShapeElement : Shape2
  {
    private OOModels.ShapeBody shapeBody;

    #region Properties

    public override AutoShapeType AutoShapeType
    {
      get
      {
        return this.suj;
      }

      set
      {
        // cl runs only on an actual change, so assigning the current type again does nothing.
        if (this.suj != value)
        {
          this.suj = value;
          this.cl();
        }
      }
    }
    public override ShapeType Type
    {
      get
      {
        // Callouts are checked first and by range, so the callout members must stay contiguous in
        // AutoShapeType; a LineCallout2 whose body has the text-box flag still reports Callout.
        if (this.AutoShapeType >= AutoShapeType.LineCallout1 && this.AutoShapeType <= AutoShapeType.LineCallout4BorderandAccentBar) return ShapeType.Callout;
        // FreeForm needs both the NotPrimitive type and a loaded body whose l.r is set; a shape
        // without a body never reaches it.
        if (this.AutoShapeType == AutoShapeType.NotPrimitive && this.shapeBody?.l?.r != null) return ShapeType.FreeForm;

        if (this.shapeBody?.k?.d != null && this.shapeBody.k.d.f) return ShapeType.TextBox;
        return ShapeType.AutoShape;
      }
    }
    #endregion
    public override bool IsFlippedHorizontal
    {
      get
      {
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

    public AutoShapeElement(IDrawingAnchor parent) : base(parent)
    {
    }
    public AutoShapeElement(IDrawingAnchor parent, string fid, AutoShapeType autoShapeType, double left, double top, double width, double height) : base(parent, fid, left, top, width, height)
    {
      SetAutoShapeType(autoShapeType);
    }
    public AutoShapeElement(IDrawingAnchor parent, Chart2 op, string embeddedMetaFilePDF, AutoShapeType aShapeType, double left, double top, double width, double height, bool isOle) : base(parent, op, embeddedMetaFilePDF, left, top, width, height, isOle)
    {
      SetAutoShapeType(aShapeType);
    }
    private void SetAutoShapeType(AutoShapeType autoShapeType)
    {
      // Size is validated before the type is stored, so a negative hc or hd leaves the shape
      // unchanged.
      if (this.hc < 0 || this.hd < 0)
      {
        throw new InvalidOperationException(LocalizedMessages.ExceptionShapeSize);
      }

      this.AutoShapeType = autoShapeType;
      // An arc is drawn as a quarter of its ellipse, so its width and height are doubled.
      if (IsArcShape())
        this.SetBounds(this.iz_, this.iy_, this.m * 2, this.n * 2);
      Init();
      this.ig = Placement.MoveAndSize;
    }
    void Init()
    {
      InitFill();
      InitLine();
      InitTree();
    }

    #region Import/Export
    public override void LoadFromModel(OOModels.DrawingAnchor app, DrawingContext2 context)
    {
      // The base reads the anchor first; the shape body in app.a is read only afterwards.
      base.LoadFromModel(app, context);
      this.bc(app);
      this.OnFormulaLoaded(app.a, context);
    }

    public override OOModels.DrawingAnchor BuildModel(DrawingContext2 context, bool cloneCustomPart = true)
    {
      var ret = base.BuildModel(context, cloneCustomPart);
      // SaveFormula always returns a ShapeBody, so this cast never turns its result into null.
      ret.a = this.SaveFormula(context, cloneCustomPart) as OOModels.ShapeBody;
      return ret;
    }

    public OOModels.ShapeBody ShapeData
    {
      get
      {
        return this.shapeBody;
      }
    }

    internal override void OnFormulaLoaded(OOModels.GroupNode model, DrawingContext2 context)
    {
      // A null model leaves any previously loaded shapeBody in place.
      if (model == null)
      {
        return;
      }
      this.shapeBody = model as OOModels.ShapeBody;
      var shape = this.shapeBody;
      LoadNonVisualProperties(shape.k);  // NonVisualShapeProperties
      this.bz(shape.m, context); // Style
      this.bj(shape.l, context); // ShapeProperties
      // shape.p holds the body's cell formula, which LoadTextBody applies only when a text body
      // exists.
      this.LoadTextBody(shape.n, shape.p, context);  // TextBody // index formula
    }
    internal override OOModels.GroupNode SaveFormula(DrawingContext2 context, bool cloneCustomPart = true)
    {
      OOModels.ShapeBody shape = null;
      if (this.shapeBody != null)
      {
        // With cloneCustomPart true the loaded body object itself is filled in and returned, so
        // its earlier contents change too; false works on a copy.
        shape = cloneCustomPart ? this.shapeBody : this.shapeBody.a(); // CloneWithoutCustomPart
      }
      else
      {
        shape = new OOModels.ShapeBody();
      }

      // Null or empty formulas are stored as they are; otherwise one leading '=' is dropped, so
      // '=A1' is written as 'A1' and '==A1' as '=A1'.
      if (string.IsNullOrEmpty(this.f))
      {
        shape.p = this.f;
      }
      else
      {
        string f = this.f;
        if (f.StartsWith("=", StringComparison.Ordinal))
          f = f.Substring(1);
        shape.p = f;

      }

      shape.k = this.CreateBodyProperties(shape, cloneCustomPart); // NonVisualShapeProperties
      // An existing geometry part is reused when present; the last flag is false only for
      // NotPrimitive shapes.
      shape.l = bk(AnchorFlagsConverter.ToShapeGeometry(this.AutoShapeType), shape.l != null ? shape.l : new OOModels.AxisStyle(), context, this.AutoShapeType != AutoShapeType.NotPrimitive, cloneCustomPart); // ShapeProperties
      // Style and text are rebuilt only when shape.l.s is set; otherwise m and n keep what the
      // reused or copied body had, or stay null on a new body.
      if (shape.l.s != null)
      {
        shape.m = this.ca(context, cloneCustomPart); // Style
        shape.n = this.CreateTextBody(shape.n, context, cloneCustomPart); // Text
      }
      return shape;
    }

    private void LoadTextBody(OOModels.TextBody txBody, string formula, DrawingContext2 context)
    {
      // Without a text body the formula is ignored as well.
      if (txBody == null) return;
      // try TextBody
      ShapeTextBodies.Load((TextFrame)this.v, txBody, context);

      // The text is tied to a cell only when a formula exists and the workbook has calculation
      // enabled; otherwise the loaded text stays static.
      if (!string.IsNullOrEmpty(formula) && this.sug.Workbook.EnableCalculation)
      {
        CellReference r = Shape2.EvaluateFormula(this.sug, formula);
        ((TextFrame)this.v).LinkToCell(r);
      }
    }

    private OOModels.TextBody CreateTextBody(OOModels.TextBody txBody, DrawingContext2 context, bool cloneCustomPart = true)
    {
      // A null sul makes SaveFormula store a null text body, dropping any text part the body had.
      if (this.sul == null)
        return null;

      return ShapeTextBodies.Build(this.sul, txBody, context, cloneCustomPart); // cloneCustomPart
    }

    public OOModels.NonVisualShapeModel CreateBodyProperties(OOModels.ShapeBody shape, bool cloneCustomPart = true)
    {
      // Existing non-visual parts are reused only when cloneCustomPart is true and shape.k exists,
      // and each missing child is created fresh. Either way, c and d.f are overwritten.
      bool cloneX = cloneCustomPart && shape != null && shape.k != null;
      var nonVisualProps = cloneCustomPart && cloneX ? shape.k : new OOModels.NonVisualShapeModel();
      var cNvPr = cloneCustomPart && cloneX && shape.k.c != null ? shape.k.c : new OOModels.BodyModel();
      nonVisualProps.c = this.ce(cNvPr);
      nonVisualProps.d = cloneCustomPart && cloneX && shape.k.d != null ? shape.k.d : new OOModels.NonVisualShapeProperties();
      // d.f is the text-box flag that Type and LoadNonVisualShapeProperties read back.
      nonVisualProps.d.f = this.im;
      return nonVisualProps;
    }


    void LoadNonVisualProperties(OOModels.NonVisualShapeModel nonVisualProps)
    {
      if (nonVisualProps == null)
        return;
      this.cc(nonVisualProps.c);

      LoadNonVisualShapeProperties(nonVisualProps.d);
    }

    private void LoadNonVisualShapeProperties(OOModels.NonVisualShapeProperties cNvSpPr)
    {
      if (cNvSpPr == null)
        return;
      this.im = cNvSpPr.f;
      // hw is filled only while still null: a boxed 0 when d.q is true, and true otherwise.
      if (this.hw == null && cNvSpPr.d != null)
        this.hw = cNvSpPr.d.q ? (object)0 : (object)true;
    }


    void InitFill()
    {
      // For a bracket, brace or arc the fill is empty, and the line and text colours below switch to the
      // matching set.
      if (IsBracketShape())
        this.Fill.Color.ColorType = SolidColorType.None;
      else
        this.Fill.Color.ObjectThemeColor = ThemeColor.Accent1;
      // The pattern colour is Light1 for every shape.
      this.Fill.PatternColor.ColorType = SolidColorType.Theme;
      this.Fill.PatternColor.ObjectThemeColor = ThemeColor.Light1;
    }

    void InitLine()
    {
      // Brackets get a plain Accent1 line of 0.5 pt; other shapes get Accent1 darkened by half
      // (TintAndShade -0.5) at 1 pt.
      if (IsBracketShape())
      {
        this.Line.Color.ObjectThemeColor = ThemeColor.Accent1;
        this.Line.Weight = 0.5;
      }
      else
      {
        this.Line.Color.ObjectThemeColor = ThemeColor.Accent1;
        this.Line.Color.TintAndShade = -0.5;
        this.Line.Weight = 1.0;
      }
      this.Line.PatternColor.RGB = (Color)ColorValue.b(0xffffff);
    }
    void InitFont()
    {
      // Text is Dark1 on brackets, which have no fill, and Light1 on shapes filled with Accent1.
      if (IsBracketShape())
        this.StyleReference.FontFormat.Color.ObjectThemeColor = ThemeColor.Dark1;
      else
        this.StyleReference.FontFormat.Color.ObjectThemeColor = ThemeColor.Light1;
      this.StyleReference.FontFormat.ThemeFont = ThemeFont.Minor;
      this.StyleReference.FontFormat.Size = 11.0;
    }

    void InitTree()
    {
      InitFont();
      // The text range gets the same colour choice, Minor theme font and 11 pt size that InitFont
      // gave the style reference.
      if (IsBracketShape())
        this.v.TextRange.Font.Color.ObjectThemeColor = ThemeColor.Dark1;
      else
        this.v.TextRange.Font.Color.ObjectThemeColor = ThemeColor.Light1;
      this.v.TextRange.Font.ThemeFont = ThemeFont.Minor;
      this.v.TextRange.Font.Size = 11.0;
    }

    #endregion

    /// <summary>An empty shape of this kind on a sheet; a copy loads its model into it.</summary>
    public override Shape2 CopyTo(IDrawingHost host)
    {
        return new AutoShapeElement((IDrawingAnchor)host);
    }

    internal override Shape2 CreateCopy(IDrawingHost host, bool cloneCustomPart = false, int row = 0, int column = 0)
    {
      // cloneCustomPart, row and column are not used; the result is an empty shape like CopyTo's,
      // and a host that is not an IDrawingAnchor makes the cast throw.
      IDrawingAnchor parent = (IDrawingAnchor)host;
      return new AutoShapeElement(parent);
    }


    protected override void ThrowIfNameTaken(string relId)
    {
      // Throws when ay rejects the name; the invariant-culture message names the kind, the id and
      // the sheet.
      if (!ay(relId))
      {
        throw new ArgumentException(
          string.Format(CultureInfo.InvariantCulture, LocalizedMessages.ExceptionInvalidArgumentDuplicateName, "shape", relId, this.sug.Name));
      }
    }

    #region CloneForCopy

    /// <summary>
    /// Clone AutoShapeElement.
    /// </summary>
    /// <param name="parent"></param>
    internal override Shape2 CloneForSheet(IDrawingHost host)
    {
      IDrawingAnchor parent = (IDrawingAnchor)host;
      var cloneShape = new AutoShapeElement(parent);
      // Building with cloneCustomPart false works on a copy of the body, so the source shape's
      // model is left untouched by the steps below.
      OOModels.DrawingAnchor app = this.BuildModel(AnchorSheet.Workbook, cloneCustomPart: false);
      OOModels.ShapeBody shape = app.Shape;
      // The non-visual, geometry and style parts are rebuilt on that copy with the default
      // cloneCustomPart, which reuses the copy's own parts.
      shape.k = this.CreateBodyProperties(shape);
      shape.l = this.bk(AnchorFlagsConverter.ToShapeGeometry(this.AutoShapeType), shape.l != null ? shape.l : new OOModels.AxisStyle(), AnchorSheet.Workbook, this.AutoShapeType != AutoShapeType.NotPrimitive);
      shape.m = this.ca(AnchorSheet.Workbook);


      cloneShape.LoadFromModel(app, parent.Workbook);

      if (this.ia != null)
      {
        // The link keeps the formula, row and column but belongs to the new parent; its sheet is
        // null when parent is not a Worksheet2.
        cloneShape.ia = new FormulaLink(this.ia.Formula, parent as Worksheet2) { Row = this.ia.Row, Column = this.ia.Column };
        // handle short formula case
        if(!string.IsNullOrEmpty(cloneShape.f))
        {
          // As in SaveFormula, one leading '=' is dropped before the formula is resolved and
          // linked on the clone's text.
          var formula = cloneShape.f;
          if (formula.StartsWith("=", StringComparison.Ordinal))
            formula = formula.Substring(1);

          var r = cloneShape.ResolveFormula(formula);
          cloneShape.sul.e.LinkFormula(formula, r);

        }
      }
      return cloneShape;
    }

    internal override void OnCopied()
    {
      ShapeCollection shapesObject = this.sug.Shapes;
      // Renaming happens only when the sheet has a shape collection and a shape named ih is found
      // there; the new name is generated from AutoShapeType.
      if (shapesObject == null)
      {
        return;
      }

      if (shapesObject.FindShapeByName(this.ih) == null)
      {
        return;
      }
      
      this.cn(shapesObject.GenerateAutoShapeName(this.AutoShapeType));
    }
    #endregion
  }
}
