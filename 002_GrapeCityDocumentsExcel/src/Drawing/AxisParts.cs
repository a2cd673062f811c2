/*
 * Models the axis-related parts of a chart and converts them between the in-memory chart and the
 * stored chart models, in both directions. DisplayUnitLabel, ChartFormatSection, AxisNumberFormat
 * and AxisTitle each hang off one Axis2. They keep the stored model they were loaded from, so that
 * saving can reuse it instead of building a new one. AxisCollection owns the Axis2 objects, at
 * most one per type and group. Its load methods look up stored axes by their ids and hand each one
 * to the matching Axis2, and ApplyAxisLayouts runs once the axes are loaded.
 */
namespace GrapeCity.Documents.Excel.Drawing
{
  using System.Collections.Generic;
  using GrapeCity.Documents.Excel.Drawing.OOModels;

  /// <summary>
  /// Represents the display unit label of a chart axis.
  /// </summary>
  internal class DisplayUnitLabel : ChartElement, IModelProvider<DisplayUnits>
  {
    /// <summary>
    /// Owning axis; the label reads and writes the axis's bw, bz and CustomDisplayUnit fields, so
    /// the display unit itself lives on the axis, not here.
    /// </summary>
    private readonly Axis2 axis;
    private readonly TextFrame textFrame;

    /// <summary>
    /// Model given to LoadModel, kept so SaveModel and SaveLabel can write into it rather than
    /// starting from an empty DisplayUnits.
    /// </summary>
    private DisplayUnits storedLabel;
    /// <summary>
    /// Model given to LoadUnitsLabel, reused by SaveUnitsLabel in the same way; it is tracked apart
    /// from storedLabel.
    /// </summary>
    private DisplayUnits storedUnitsLabel;

    /// <summary>
    /// Create new instance of <see cref="DisplayUnitLabel"/>.
    /// </summary>
    public DisplayUnitLabel(Axis2 axis)
    {
      this.axis = axis;
      textFrame = CreateTextFrame();
      // Display unit labels start rotated 270 degrees, the same direction AxisTitle gives value
      // axis titles.
      this.textFrame.Direction = TextDirection.Rotate270;
    }

    /// <summary>
    /// Creates the text frame of the label.
    /// </summary>
    public TextFrame CreateTextFrame()
    {
      var tt = axis.Axes.Chart;
      // Builds the frame from the chart container and the plot area's default font, then sets a 10
      // point font on the frame's format block.
      return new TextFrame(tt.Container, tt.PlotArea.DefaultFont as FontImpl, null)
      {
        e = { a = { Font = { Size = 10d } } }
      };
    }

    private FormatBlock Block
    {
      get
      {
        return this.textFrame.e;
      }
    }

    /// <summary>
    /// Get the axis object of this display unit label.
    /// </summary>
    public Axis2 Axis => axis;

    /// <summary>
    /// Returns the <see cref="IFontFormat"/> object that represents the
    /// font of the specified object.
    /// Read-only.
    /// </summary>
    /// <value>The font.</value>
    public IFontFormat Font => Block.a.Font;

    /// <summary>
    /// Returns the <see cref="IChartFormat"/> object that represents
    /// formatting all the line, fill and effect formatting for the specified object.
    /// Read-only.
    /// </summary>
    /// <value>The format.</value>
    public IChartFormat Format => base.a;

    /// <summary>
    /// Returns or sets the text of the label. String value, read/write.
    /// </summary>
    /// <value>The text.</value>
    public string Text
    {
      get
      {
        // An empty or null stored text means no user text, so the label shows text derived from
        // the axis display unit.
        if (string.IsNullOrEmpty(Block.Text))
        {
          return GetDefaultText();
        }
        else
        {
          return Block.Text;
        }
      }
      set
      {
        Block.Text = value;
      }
    }

    /// <summary>
    /// Represents the value, format, overlay of the label.
    /// </summary>
    public ITextFrame Frame => this.textFrame;

    /// <summary>
    /// Deletes the object. 
    /// </summary>
    public override void Delete()
    {
      // Clearing bz makes SaveLabel return null and stops SaveUnitsLabel from writing a label, so
      // the label is dropped on the next save.
      axis.bz = false;
    }

    /// <summary>
    /// Maps the axis's bw value to label text. The five named units give fixed words, for example
    /// Thousands gives "Thousands". The other listed units give "x" followed by axis.ak(axis.bw).
    /// Any value not listed leaves the empty string.
    /// </summary>
    string GetDefaultText()
    {
      var v = "x";
      string dispunit = "";
      switch (axis.bw)
      {
        case DisplayUnit.MillionMillions://shift:10^12
          dispunit = "Trillions";
          break;
        case DisplayUnit.ThousandMillions://shift:10^9
          dispunit = "Billions";
          break;
        case DisplayUnit.Millions://shift:10^6
          dispunit = "Millions";
          break;
        case DisplayUnit.Thousands://shift:10^3
          dispunit = "Thousands";
          break;
        case DisplayUnit.Hundreds://shift:10^2
          dispunit = "Hundreds";
          break;
        case DisplayUnit.None:
        case DisplayUnit.Custom:
        case DisplayUnit.HundredMillions:
        case DisplayUnit.TenMillions:
        case DisplayUnit.HundredThousands:
        case DisplayUnit.TenThousands:
          dispunit = v + axis.ak(axis.bw).ToString();
          break;
      }
      return dispunit;
    }

    /// <summary>
    /// Inits excel-specific members from ChartNS specific.
    /// </summary>
    public void LoadModel(DisplayUnits storedData, DrawingContext2 ctx)
    {
      // The model is stored even when it is null, so a later SaveModel then builds a new
      // DisplayUnits.
      storedLabel = storedData;
      if (storedData == null)
        return;
      // A built-in unit (f) wins over a custom value (e); when both are absent, bw and
      // CustomDisplayUnit keep their current values.
      if (storedData.f != null)
        axis.bw = ChartConverter.ToDisplayUnit(storedData.f.c);
      else if (storedData.e != null)
        axis.CustomDisplayUnit = storedData.e.b;
      // Loading the label also sets or clears bz, depending on whether the model holds label data.
      LoadLabel(storedData.g, ctx);
    }

    /// <summary>
    /// Gets excel-specific members for save.
    /// </summary>
    DisplayUnits IModelProvider<DisplayUnits>.ToModel(DrawingContext2 ctx, bool clone) => this.SaveModel(ctx, clone);

    public DisplayUnits SaveModel(DrawingContext2 ctx, bool clone = true)
    {
      DisplayUnits r = null;
      // Starts from the loaded model when there is one, so stored parts this class doesn't manage
      // are kept; clone chooses between that instance and the result of its a() method.
      if (this.storedLabel != null)
        r = clone ? this.storedLabel : this.storedLabel.a();
      else
        r = new DisplayUnits();
      // Only one of the two unit forms is assigned, chosen by whether bw is Custom.
      if (this.axis.bw == DisplayUnit.Custom)
        r.e = (DoubleValue)this.axis.CustomDisplayUnit;
      else
        r.f = (BuiltInUnitElement)ChartConverter.ToBuiltInUnit(this.axis.bw);
      // g becomes null when bz is false, which removes any stored label from the output.
      r.g = SaveLabel(ctx, clone);
      return r;
    }

    /// <summary>
    /// Unlike LoadModel, this treats a missing built-in unit as Custom. It maps the unit with the
    /// local ToDisplayUnit rather than ChartConverter, and it leaves CustomDisplayUnit alone.
    /// </summary>
    public void LoadUnitsLabel(DisplayUnits dispUnitsLbl, DrawingContext2 ctx)
    {
      this.storedUnitsLabel = dispUnitsLbl;
      if (dispUnitsLbl == null)
        return;
      // A custom unit (custUnit) has no built-in unit (builtInUnit, f).
      axis.bw = dispUnitsLbl.f == null ? DisplayUnit.Custom : ToDisplayUnit((DisplayUnitModel)dispUnitsLbl.f.c);
      LoadLabel(dispUnitsLbl.g, ctx);
    }

    public DisplayUnits SaveUnitsLabel(DrawingContext2 ctx, bool clone = true)
    {
      // An axis with no display unit writes no DisplayUnits element at all.
      if (axis.bw == DisplayUnit.None) return null;
      DisplayUnits r = null;
      if (this.storedUnitsLabel != null)
        r = clone ? this.storedUnitsLabel : this.storedUnitsLabel.a();
      else
        r = new DisplayUnits();
      if (this.axis.bw == DisplayUnit.Custom)
        r.e = (DoubleValue)this.axis.CustomDisplayUnit;
      else
        r.f = (BuiltInUnitElement)ChartConverter.ToBuiltInUnit(this.axis.bw);
      // The label part is written only while bz is set, and g is otherwise left as it was in the
      // reused model.
      if (this.Axis.bz)
        r.g = SaveLabel(ctx, clone);
      return r;
    }

    /// <summary>
    /// Maps the stored enumeration onto DisplayUnit one to one, where billions becomes
    /// ThousandMillions and trillions becomes MillionMillions.
    /// </summary>
    private DisplayUnit ToDisplayUnit(DisplayUnitModel unit)
    {
      switch (unit)
      {
        case DisplayUnitModel.hundreds:
          return DisplayUnit.Hundreds;
        case DisplayUnitModel.thousands:
          return DisplayUnit.Thousands;
        case DisplayUnitModel.tenThousands:
          return DisplayUnit.TenThousands;
        case DisplayUnitModel.hundredThousands:
          return DisplayUnit.HundredThousands;
        case DisplayUnitModel.millions:
          return DisplayUnit.Millions;
        case DisplayUnitModel.tenMillions:
          return DisplayUnit.TenMillions;
        case DisplayUnitModel.hundredMillions:
          return DisplayUnit.HundredMillions;
        case DisplayUnitModel.billions:
          return DisplayUnit.ThousandMillions;
        case DisplayUnitModel.trillions:
          return DisplayUnit.MillionMillions;
        // The percentage unit has no display unit and maps to Custom; unknown values map to None.
        case DisplayUnitModel.percentage:
          return DisplayUnit.Custom;
        default:
          return DisplayUnit.None;
      }
      }

    /// <summary>
    /// Writes the label's format and text. When the block has no text, only its text properties
    /// (cdt.e) go into h and f is cleared. When it has text, f holds the series text and h is
    /// cleared, so at most one of f and h is set.
    /// </summary>
    private DisplayUnitsLabel SaveLabel(DrawingContext2 ctx, bool clone = true)
    {
      if (this.axis.bz)
      {
        DisplayUnitsLabel storedData = null;
        if (this.storedLabel != null && this.storedLabel.g != null)
          storedData = clone ? storedLabel.g : storedLabel.g.a();
        else
          storedData = new DisplayUnitsLabel();
        storedData.g = BuildFormat(ctx, clone);
        SeriesText cdt = Block.ToModel(ctx, clone);
        if (string.IsNullOrEmpty(Block.Text))
        {
          storedData.h = cdt.e;
          storedData.f = null;
        }
        else
        {
          // When the block shows a point index, a fresh SeriesText carries only the d part of the
          // built text instead of the whole object.
          if (Block.ShownPointIndex.HasValue)
          {
            storedData.f = new SeriesText();
            storedData.f.d = cdt.d;
          }
          else
            storedData.f = cdt;
          storedData.h = null;
        }
        return storedData;
      }
      else
        return null;
    }

    /// <summary>
    /// Counterpart of SaveLabel. A null model marks the label absent and resets its format.
    /// Otherwise bz is set and the text comes from f, or from a new SeriesText wrapping h when f is
    /// missing.
    /// </summary>
    private void LoadLabel(DisplayUnitsLabel storedData, DrawingContext2 ctx)
    {
      if (storedData == null)
      {
        this.axis.bz = false;
        LoadFormat(null, ctx);
        return;
      }
      LoadFormat(storedData.g, ctx);
      this.axis.bz = true;
      SeriesText cdt;
      if (storedData.f == null)
      {
        cdt = new SeriesText();
        cdt.e = storedData.h;
      }
      else
      {
        cdt = storedData.f;
      }
      Block.LoadFromModel(cdt, ctx);
    }

    protected override ChartFillFormat CreateLayout()
    {
      // The layout is tied to the axis's chart and gets no other arguments.
      return new ChartFillFormat(this.axis.Axes.Chart, null, null, null, null);
    }
  }

  /// <summary>
  /// Represents a major gridlines in the chart.
  /// </summary>
  internal class ChartFormatSection : ChartElement, IModelProvider<ChartLines>
  {
    /// <summary>
    /// Axis whose chart is used when creating the layout.
    /// </summary>
    private readonly Axis2 axis;

    /// <summary>
    /// Last loaded model, reused by SaveModel so that its other stored parts are written back.
    /// </summary>
    private ChartLines storedModel;

    /// <summary>
    /// Create new instance of <see cref="ChartFormatSection"/>.
    /// </summary>
    public ChartFormatSection(Axis2 axis)
    {
      this.axis = axis;
    }

    /// <summary>
    /// Get the axis object of this gridlines.
    /// </summary>
    public Axis2 Axis => axis;

    /// <summary>
    /// Returns the <see cref="IChartFormat"/> object that represents the format of the gridlines.
    /// Read-only.
    /// </summary>
    public IChartFormat ChartFormat => base.a;

    /// <summary>
    /// Inits excel-specific members from ChartNS specific.
    /// </summary>
    public void LoadModel(ChartLines storedData, DrawingContext2 ctx)
    {
      storedModel = storedData;
      // storedData must not be null here, because its c part is read at once; it holds the line
      // format.
      this.LoadFormat(storedData.c, ctx);
    }

    /// <summary>
    /// Gets excel-specific members for save.
    /// </summary>
    ChartLines IModelProvider<ChartLines>.ToModel(DrawingContext2 ctx, bool clone) => this.SaveModel(ctx, clone);

    public ChartLines SaveModel(DrawingContext2 ctx, bool clone = true)
    {
      ChartLines r = null;
      // Reuses the loaded model when one exists and then replaces only its format part (c).
      if (this.storedModel != null)
        r = clone ? this.storedModel : this.storedModel.a();
      else
        r = new ChartLines();
      r.c = BuildFormat(ctx, clone);
      return r;
    }

    protected override ChartFillFormat CreateLayout()
    {
      return new ChartFillFormat(this.axis.Axes.Chart, null, null, null, null);
    }
  }

  /// <summary>
  /// Represents a chart axis tick label.
  /// </summary>
  internal class AxisNumberFormat : ChartBase, IModelProvider<AxisNumberFormatModel>
  {
    private readonly Axis2 axis;

    /// <summary>
    /// Not readonly because ResetTextFrame swaps in a new frame on every LoadModel.
    /// </summary>
    private TextFrame textFrame;

    /// <summary>
    /// Format code set by the user, or captured when linking is turned off; it is null while linked
    /// after a load or after LinkedToSource is set true.
    /// </summary>
    private string customFormat;
    /// <summary>
    /// True means the format code is taken from the source cells when it is resolved; it starts
    /// true.
    /// </summary>
    private bool linkedToSource;
    /// <summary>
    /// Set in the constructor for any secondary value axis, whatever the chart type, and set again
    /// by ResolveFormatCode for Pareto charts.
    /// </summary>
    private bool isSecondaryPareto;

    private int decimalPlaces;

    /// <summary>
    /// Create new instance of <see cref="AxisNumberFormat"/>.
    /// </summary>
    public AxisNumberFormat(Axis2 axis)
    {
      linkedToSource = true;
      this.axis = axis;
      var tt = this.axis.Axes.Chart;
      textFrame = new TextFrame(tt.Container, tt.PlotArea.DefaultFont as FontImpl, null);
      // Tick labels start with a 9 point font.
      this.textFrame.TextRange.Font.Size = 9d;
      if (axis.d == AxisType.Value && axis.c == AxisGroup.Secondary)
        isSecondaryPareto = true;
    }

    public FormatBlock Block
    {
      get
      {
        return textFrame.e;
      }
    }

    /// <summary>
    /// Get a bool value that indicates whether the last label is displayed.  
    /// </summary>
    public bool IsSecondaryPareto => isSecondaryPareto;

    /// <summary>
    /// Returns the <see cref="IFontFormat"/> object that represents the font of the specified object.
    /// Read-only.
    /// </summary>
    /// <value>The font.</value>
    public IFontFormat FontFormat => Block.a.Font;

    /// <summary>
    /// Returns or sets the format code of the object. String value, read/write.
    /// </summary>
    /// <value>The number format.</value>
    /// <remarks>
    /// <para>To specify the format of percentage, append % after a number (0 or #). Example:  0%</para>
    /// </remarks>
    public string FormatCode
    {
      get
      {
        return ResolveFormatCode();
      }
      // Setting any code, null included, unlinks the format from the source data.
      set
      {
        customFormat = value;
        linkedToSource = false;
      }
    }

    /// <summary>
    /// Returns or sets a value that indicates whether the number format is linked to the cells
    /// (the object uses the same number format as the source data) or not.
    /// Boolean value, read/write.
    /// </summary>
    /// <value>Whether the number format is linked to the cells (the object uses the same number
    /// format as the source data) or not.</value>
    public bool LinkedToSource
    {
      get
      {
        return linkedToSource;
      }
      set
      {
        // Turning linking off first captures the code resolved while still linked, so the shown
        // format stays the same. This has to run before linkedToSource changes, because
        // ResolveFormatCode reads LinkedToSource.
        if (value)
          customFormat = null;
        else
          customFormat = ResolveFormatCode();
        linkedToSource = value;
      }
    }

    public int DecimalPlaces
    {
      get
      {
        return decimalPlaces;
      }
      set
      {
        decimalPlaces = value;
      }
    }

    /// <summary>
    /// Reads and writes the format block's Rotation value.
    /// </summary>
    public int Scale
    {
      get
      {
        return this.Block.Rotation;
      }
      set
      {
        this.Block.Rotation = value;
      }
    }

    /// <summary>
    /// Returns or sets the text direction of this tick label.
    /// </summary>
    public TextDirection Direction
    {
      get
      {
        return this.Block.Direction;
      }
      set
      {
        this.Block.Direction = value;
      }
    }

    public bool IsPercentage => this.Block.IsPercentFormat;

    /// <summary>
    /// Get the axis object of this tick label.
    /// </summary>
    public Axis2 Axis => axis;

    /// <summary>
    /// Works out the effective format code. When unlinked, it returns the custom code, or "General"
    /// if that is null or empty. When linked, a Pareto secondary value axis gets "0%". Otherwise
    /// the code is the format of the first source cell of the axis group's first series. Most
    /// failed lookups fall back to "General", but when SeriesCollection.b is not positive the
    /// result is null.
    /// </summary>
    string ResolveFormatCode()
    {
      var custom = this.customFormat;
      string perc = "General";
      if (LinkedToSource)
      {
        if (axis.cs.ChartType == ChartType.Pareto &&
            axis.d == AxisType.Value &&
            axis.c == AxisGroup.Secondary)
        {
          custom = "0%";
          isSecondaryPareto = true;
        }
        else
        {
          SeriesFormulas firstSeries = null;
          // When SeriesCollection.b is not positive, firstSeries stays null and the method returns
          // null below instead of "General".
          if (axis.Axes.Chart.SeriesCollection.b > 0)
          {
            AxisGroup? group = axis.c;
            // Takes only the series of this axis's group, so a secondary axis reads its format
            // from the first secondary series.
            var seriesList = axis.Axes.Chart.SeriesCollection.g(false, group);
            if (seriesList.Count > 0)
              firstSeries = seriesList[0];
            else
            {
              // The chart has series but none in this group, so the custom code or "General" is
              // returned.
              if (!string.IsNullOrEmpty(custom)) return custom;
              else return perc;
            }
          }
          if (firstSeries == null)
            return null;

          List<CellReference> codeKeys = null;
          // A category axis normally reads ez. Pareto and histogram charts whose first series has
          // non-categorical bins read fa instead.
          if (axis.d == AxisType.Category)
          {
            if (axis.cs.ChartType == ChartType.Pareto || axis.cs.ChartType == ChartType.Histogram)
            {
              if (Axis.cs.SeriesCollection[0].ep != BinsType.BinsTypeCategorical)
                codeKeys = firstSeries.fa;
              else
                codeKeys = firstSeries.ez;
            }
            else
              codeKeys = firstSeries.ez;
          }
          else if (axis.d == AxisType.Value)
          {
            // A value axis normally reads fa. For Pareto and histogram charts it reads fa only
            // with categorical bins; otherwise codeKeys stays null and the result falls back to
            // the custom code or "General".
            if (axis.cs.ChartType == ChartType.Pareto || axis.cs.ChartType == ChartType.Histogram)
            {
              if (Axis.cs.SeriesCollection[0].ep == BinsType.BinsTypeCategorical)
                codeKeys = firstSeries.fa;
            }
            else
              codeKeys = firstSeries.fa;
          }
          if (codeKeys != null && codeKeys.Count > 0)
          {
            firstSeries.GetFirstCell(codeKeys, 0, out IDrawingAnchor td, out int ro, out int cl);
            // A row or column of -1 means no first cell was found, so the format code stays
            // unchanged.
            if (td != null && ro != -1 && cl != -1)
            {
              CellFormat4 cell = td.ahd(ro, cl);
              if (cell != null)
                custom = cell.FormatCode;
            }
          }
        }
      }
      // A null or empty result becomes "General", for example when the source cell's FormatCode is
      // empty.
      if (!string.IsNullOrEmpty(custom))
        return custom;
      else return perc;
    }

    /// <summary>
    /// Inits excel-specific members from ChartNS specific.
    /// </summary>
    public void LoadModel(AxisNumberFormatModel storedData, DrawingContext2 ctx)
    {
      // A fresh text frame is used so that no font settings from an earlier load carry over into
      // this one.
      ResetTextFrame();

      // Only the text properties (Format) go into the block, wrapped as the e part of a new
      // SeriesText.
      Block.LoadFromModel(new SeriesText()
      {
        e = storedData.Format
      }, ctx);

      // Without a stored number format element, the format counts as linked with no custom code.
      if (storedData.Text != null)
      {
        customFormat = storedData.Text.d;
        linkedToSource = storedData.Text.e;
      }
      else
      {
        customFormat = null;
        linkedToSource = true;
      }
    }

    AxisNumberFormatModel IModelProvider<AxisNumberFormatModel>.ToModel(DrawingContext2 ctx, bool clone) => this.SaveModel(ctx, clone);

    /// <summary>
    /// Writes the resolved code, so a linked format is saved with the code read from the source
    /// cell.
    /// </summary>
    public AxisNumberFormatModel SaveModel(DrawingContext2 ctx, bool clone = true)
    {
      var chartData = Block.ToModel(ctx, clone).e;
      var axsData = new ChartNumberFormat();
      axsData.d = this.ResolveFormatCode();
      axsData.e = this.LinkedToSource;
      return new AxisNumberFormatModel()
      {
        Format = chartData,
        Text = axsData
      };
    }

    /// <summary>
    /// Writes the raw fields, so customFormat may be null when the format is linked.
    /// </summary>
    public AxisNumberFormatModel SaveLinkedModel(DrawingContext2 ctx, bool clone = true)
    {
      var chartData = Block.ToModel(ctx, clone).e;
      var axsData = new ChartNumberFormat();
      axsData.d = this.customFormat;
      axsData.e = this.linkedToSource;
      return new AxisNumberFormatModel()
      {
        Format = chartData,
        Text = axsData
      };
    }

    /// <summary>
    /// Replaces the text frame with a new one on the chart's default font and detaches the old
    /// frame's font from its parent.
    /// </summary>
    void ResetTextFrame()
    {
      var tt = axis.Axes.Chart;
      var newFp = new TextFrame(tt.Container, tt.PlotArea.DefaultFont as FontImpl, null);

      if (this.textFrame != null)
      {
        //remove reference to old font.
        ((FontImpl)this.textFrame.e.a.Font).SetParent(null);
      }
      this.textFrame = newFp;
    }
  }

  /// <summary>
  /// Represents chart specific format for <see cref="GrapeCity.Documents.Excel.Drawing.AxisNumberFormat"/> and <see cref="ChartNumberFormat"/>.
  /// </summary>
  internal class AxisNumberFormatModel
  {
    private TextPropertiesModel format;
    private ChartNumberFormat text;

    /// <summary>
    /// Gets or sets the <see cref="TextPropertiesModel"/> object (the txPr), which contains the chart format details.
    /// </summary>
    public TextPropertiesModel Format
    {
      get { return format; }
      set { format = value; }
    }

    /// <summary>
    /// Gets or sets the <see cref="ChartNumberFormat"/> object, which contains the axis format details.
    /// </summary>
    public ChartNumberFormat Text
    {
      get { return text; }
      set { text = value; }
    }
  };

  /// <summary>
  /// Numeric range with a lower and an upper limit, compared by value.
  /// </summary>
  internal class AxisScaleRange
  {
    private double c_defaultLowerLimit;
    private double c_defaultUpperLimit;

    public AxisScaleRange()
    {
      // A new range is 0 to 1.
      this.Minimum = 0;
      this.Maximum = 1;
    }

    public double Minimum
    {
      get { return c_defaultLowerLimit; }
      set { c_defaultLowerLimit = value; }
    }
    public double Maximum
    {
      get { return c_defaultUpperLimit; }
      set { c_defaultUpperLimit = value; }
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      if (obj is AxisScaleRange)
      {
        AxisScaleRange tmp = (AxisScaleRange)obj;
        // Limits are compared with exact double equality, so ranges that differ only by rounding
        // are not equal.
        if (tmp.Maximum == this.Maximum && tmp.Minimum == this.Minimum)
          return true;
      }
      return false;
    }

    public override int GetHashCode()
    {
      // Equal ranges give equal hashes, because the hash depends only on the two limits.
      return this.Minimum.GetHashCode() * this.Maximum.GetHashCode();
    }
  }

  internal partial class AxisCollection : ChartBase, System.Collections.Generic.IEnumerable<GrapeCity.Documents.Excel.Drawing.Axis2>,
    System.Collections.IEnumerable
  {
    private readonly Chart2 chart;

    /// <summary>
    /// Axes in the order they were added; each type and group pair appears at most once, because
    /// Add enforces this.
    /// </summary>
    public List<Axis2> Items { get; } = new List<Axis2>();

    public AxisCollection(Chart2 chart)
    {
      this.chart = chart;
    }

    public Chart2 Chart
    {
      get
      {
        return this.chart;
      }
    }

    public int Count
    {
      get
      {
        return this.Items.Count;
      }
    }
    #region Getters
    public Axis2 GetAxis(AxisType type, AxisGroup axisGroup = AxisGroup.Primary)
    {
      return FindAxis(type, axisGroup);
    }

    public IEnumerator<Axis2> GetEnumerator()
    {
      return this.Items.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.Items.GetEnumerator();
    }

    /// <summary>
    /// Linear search returning the first axis with the given type and group, or null if there is
    /// none.
    /// </summary>
    private Axis2 FindAxis(AxisType type, AxisGroup group)
    {
      foreach (Axis2 o in this.Items)
      {
        if (o.d == type && o.c == group)
          return o;
      }
      return null;
    }
    #endregion Getters
    #region Add/Remove
    internal Axis2 Add(AxisType type, AxisGroup axisGroup = AxisGroup.Primary)
    {
      foreach (Axis2 o in this.Items)
      {
        // Adding a second axis with the same type and group throws InvalidOperationException
        // instead of replacing the first.
        if (type == o.d && axisGroup == o.c)
          throw new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionDrawingSameAxis);
      }
      var tt = new Axis2(this, type, axisGroup);
      // ListIndex is the list position at the time of adding; for example, the third axis added
      // gets 2.
      tt.ListIndex = (uint)Items.Count;
      this.Items.Add(tt);
      return tt;
    }

    /// <summary>
    /// Removes the first matching axis and returns it, or returns null and changes nothing when
    /// there is no match.
    /// </summary>
    internal Axis2 RemoveAxis(AxisType type, AxisGroup axisGroup = AxisGroup.Primary)
    {
      Axis2 axisB = null;
      foreach (Axis2 axis in this.Items)
      {
        if (axis.d == type && axis.c == axisGroup)
        {
          axisB = axis;
          break;
        }
      }
      if (axisB != null)
      {
        this.Items.Remove(axisB);
        return axisB;
      }
      else
        return null;
    }
    #endregion Add/Remove

    #region ImportExport
    private List<OOModels.Axis2> GetCategoryAxes(List<OOModels.Axis2> axes)
    {
      List<OOModels.Axis2> r = new List<OOModels.Axis2>();
      foreach (OOModels.Axis2 axis in axes)
      {
        // Keeps chartex axes of kind Ary that are fpf instances with a non-null a part.
        if (axis.u == ChartExAxisKind.Ary && axis is fpf && ((fpf)axis).a != null)
          r.Add(axis);
      }
      return r;
    }

    /// <summary>
    /// Keeps chartex axes of kind Value that are fpf instances with a non-null b part.
    /// </summary>
    private List<OOModels.Axis2> GetValueAxes(List<OOModels.Axis2> axes)
    {
      List<OOModels.Axis2> r = new List<OOModels.Axis2>();
      foreach (OOModels.Axis2 axis in axes)
      {
        if (axis.u == ChartExAxisKind.Value && axis is fpf && ((fpf)axis).b != null)
          r.Add(axis);
      }
      return r;
    }

    /// <summary>
    /// Returns the b id of the first label item of the first paretoLine extension element, or null
    /// when there is none.
    /// </summary>
    private uint? FindParetoLineAxisId(List<DrawingElement> extAxes)
    {
      foreach (DrawingElement extAxis in extAxes)
      {
        if (extAxis.Title == ChartExType.paretoLine)
          return extAxis.LabelItems[0].b;
      }
      return null;
    }

    /// <summary>
    /// Loads chartex axes into the primary category axis and the primary and secondary value axes.
    /// Only the first category axis is used. A value axis whose h id matches the Pareto line id
    /// goes to the secondary value axis. Of the other value axes, the last one wins.
    /// </summary>
    public void LoadSeriesLines(PlotArea storedData, DrawingContext2 ctx)
    {
      List<OOModels.Axis2> catAxes = GetCategoryAxes(storedData.aa);
      List<OOModels.Axis2> valAxes = GetValueAxes(storedData.aa);
      uint? secValAxisId = FindParetoLineAxisId(storedData.ai.Elements);

      fpf valAx = null;
      fpf valAxSec = null;

      for (int i = 0; i < valAxes.Count; i++)
      {
        if (secValAxisId != null && ((fpf)valAxes[i]).h == secValAxisId)
        {
          valAxSec = valAxes[i] as fpf;
          continue;
        }
        valAx = valAxes[i] as fpf;
      }

      if (catAxes.Count > 0)
      {
        // Axes with no Axis2 in this collection are skipped instead of being created.
        var the = GetAxis(AxisType.Category);
        if (the != null)
          the.LoadFromChartExModel(catAxes[0] as fpf, ctx);
      }
      if (valAxes.Count > 0)
      {
        if (valAx != null)
        {
          var the = GetAxis(AxisType.Value);
          if (the != null)
            the.LoadFromChartExModel(valAx, ctx);
        }
        if (valAxSec != null)
        {
          var secTh = GetAxis(AxisType.Value, AxisGroup.Secondary);
          if (secTh != null)
            secTh.LoadFromChartExModel(valAxSec, ctx);
        }
      }
    }
    #endregion ImportExport

    /// <summary>
    /// Loads the primary group before the secondary group, then the first series axis entry, if
    /// any, into the SeriesAxis.
    /// </summary>
    public void LoadAxes(PlotArea storedData, DrawingContext2 ctx)
    {
      LoadAxisGroup(storedData, AxisGroup.Primary, ctx);
      LoadAxisGroup(storedData, AxisGroup.Secondary, ctx);

      if (storedData.ae != null && storedData.ae.Length > 0)
      {
        var axis = GetAxis(AxisType.SeriesAxis);
        axis?.LoadFromModel(storedData.ae[0], ctx);
      }
    }

    /// <summary>
    /// Loads one axis group from the classic chart model. It takes the first category, value and
    /// date axis whose id (v.b) appears both in this group's ids and in all ids. The paired value
    /// axis is the one whose id matches that axis's w.b. When several kinds are found, the later
    /// checks overwrite valAx, so a date axis's partner wins over a category axis's partner.
    /// </summary>
    internal void LoadAxisGroup(PlotArea storedData, AxisGroup group, DrawingContext2 ctx)
    {
      var categoryIndexes = ChartConverter.GetAxisIds(storedData, group);
      var seriesIndexes = ChartConverter.GetAllAxisIds(storedData);
      var categoryLine = storedData.aa.Find((axis) => axis is CategoryAxis && categoryIndexes.Contains(axis.v.b) && seriesIndexes.Contains(axis.v.b)) as CategoryAxis;
      var valueLine = storedData.aa.Find((axis) => axis is ValueAxis && categoryIndexes.Contains(axis.v.b) && seriesIndexes.Contains(axis.v.b)) as ValueAxis;
      var secondaryLine = storedData.aa.Find((axis) => axis is DateAxis && categoryIndexes.Contains(axis.v.b) && seriesIndexes.Contains(axis.v.b)) as DateAxis;

      ValueAxis valAx = null;

      var catAx = this.GetAxis(AxisType.Category, group);
      if (categoryLine != null)
      {
        if (catAx != null)
          catAx.LoadFromModel(categoryLine, ctx);
        valAx = storedData.aa.Find((axis) => axis is ValueAxis && axis.v.b == categoryLine.w.b) as ValueAxis;
      }
      if (valueLine != null)
      {
        // A value-type line loads into the category axis only when its bd is
        // CategoryType.ValueScale.
        if (catAx != null && catAx.bd == CategoryType.ValueScale)
          catAx.LoadFromModel(valueLine, ctx);
        valAx = storedData.aa.Find((axis) => axis is ValueAxis && axis.v.b == valueLine.w.b) as ValueAxis;
      }
      if (secondaryLine != null)
      {
        if (catAx != null)
          catAx.LoadFromModel(secondaryLine, ctx);
        valAx = storedData.aa.Find((axis) => axis is ValueAxis && axis.v.b == secondaryLine.w.b) as ValueAxis;
      }

      if (valAx != null)
      {
        if (catAx != null)
        {
          // Crossing settings stored on the value axis go to the category axis; the numeric ak
          // wins over the crossing kind aj.
          if (valAx.ak != null)
            catAx.bu = valAx.ak.b;
          else if (valAx.aj != null)
            catAx.bt = ChartConverter.ToAxisCrosses(valAx.aj.b);
          if (valAx.a != null)
          {
            // crossBetween "between" (the value axis crosses between categories) sets the
            // category axis's between-categories flag; midCat clears it, and a missing setting
            // leaves it unchanged.
            if (valAx.a.b == OOModels.CrossBetween.between)
              catAx.b = true;
            else
              catAx.b = false;
          }
        }

        // The value axis loads after the category axis, and then takes its crossing settings from
        // whichever category-side line was found, looking first at the category axis, then the
        // date axis, then the value-type axis.
        var valA = this.GetAxis(AxisType.Value, group);
        if (valA != null)
        {
          valA.LoadFromModel(valAx, ctx);

          //根据VerticalCrossingValue或VerticalCrossingPoint的设置，在刷新图表显示的基础类型下设置axis.VerticalCrossing
          CrossesElement axvcp = null;
          DoubleValue axvcv = null;
          if (categoryLine != null)
          {
            axvcp = categoryLine.aj;
            axvcv = categoryLine.ak;
          }
          else if (secondaryLine != null)
          {
            axvcp = secondaryLine.aj;
            axvcv = secondaryLine.ak;
          }
          else if (valueLine != null)
          {
            axvcp = valueLine.aj;
            axvcv = valueLine.ak;
          }

          // A stored crossing value takes precedence over a crossing point; with neither, bu and
          // bt keep what LoadFromModel set.
          if (axvcv != null)
            valA.bu = axvcv.b;
          else if (axvcp != null)
            valA.bt = ChartConverter.ToAxisCrosses(axvcp.b);
        }
      }
    }

    /// <summary>
    /// Runs LayoutAfterLoad for every axis in list order, so it should come after all load methods.
    /// </summary>
    internal void ApplyAxisLayouts()
    {
      foreach (Axis2 axis in this.Items)
      {
        axis.LayoutAfterLoad();
      }
    }
  }

  /// <summary>
  /// Title of one axis, tied to it by type and group, not by reference.
  /// </summary>
  internal class AxisTitle : TitleBase
  {
    readonly AxisType axisType;
    readonly AxisGroup axisGroup;

    public AxisTitle(Chart2 ctx, AxisGroup group, AxisType tp) : base(ctx)
    {
      axisGroup = group;
      axisType = tp;
      // Value axis titles are rotated 270 degrees; the others keep the default direction.
      if (axisType == AxisType.Value)
        Direction = TextDirection.Rotate270;
    }

    public override string Text => "Axis Title";

    public override int FontSize => 10;

    public override void Delete()
    {
      // Looks the axis up again by type and group and clears its cc flag, so the axis must still
      // be in the chart's collection when Delete is called.
      this.Chart.Axes.GetAxis(axisType, axisGroup).cc = false;
    }
  }
}
