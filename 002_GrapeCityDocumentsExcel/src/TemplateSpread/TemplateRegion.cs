/*
 * Holds the template state of one sheet region in separate parts: a range set, a data block, a
 * merge block, a picture block, and a list of processors. The processor list always has five
 * entries and gains StyleFragment and ShapeFragment unless SkipDefaults is set. Binding to a
 * sheet, shifting, remapping, cloning, copying and writing back each pass to every part that is
 * present and then to each processor. A null block means the region holds none of that data, and
 * the lazy getters create an empty block on demand.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Template;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal class TemplateRegion
  {
    private readonly List<SheetFragmentBase> processors;
    private CalcOperand rangeSet = new CalcOperand();
    private CellGrid dataBlock;
    private SpreadRegionState mergeBlock;
    private RangeSet pictureBlock;
    private Worksheet2 sourceSheet;
    private Worksheet2 targetSheet;
    private TemplateContext context;
    private bool skipDefaults;
    private string name;

    public List<SheetFragmentBase> Processors => this.processors;

    public Worksheet2 SourceSheet
    {
      get => this.sourceSheet;
      set => this.sourceSheet = value;
    }

    public Worksheet2 TargetSheet
    {
      get => this.targetSheet;
      set => this.targetSheet = value;
    }

    public TemplateContext Context
    {
      get => this.context;
      set => this.context = value;
    }

    public bool SkipDefaults
    {
      get => this.skipDefaults;
      private set => this.skipDefaults = value;
    }

    public TemplateRegion(bool skipDefaults)
    {
      this.SkipDefaults = skipDefaults;
      // The merge block is created eagerly, so it is non-null after construction. BindSheet can
      // set it back to null, and the lazy getter then recreates it.
      this.mergeBlock = new SpreadRegionState(this);
      this.processors = new List<SheetFragmentBase>()
      {
        (SheetFragmentBase) new ObjectFragment(),
        (SheetFragmentBase) new ObjectTableFragment(),
        (SheetFragmentBase) new CommentFragment(),
        (SheetFragmentBase) new StringFragment(),
        (SheetFragmentBase) new FormulaFragment()
      };
      // With SkipDefaults set the list has five processors, otherwise seven; Duplicate and
      // CopyFrom pair processors by index, so regions that share state need the same setting.
      if (this.SkipDefaults)
        return;
      this.Processors.Add((SheetFragmentBase) new StyleFragment());
      this.Processors.Add((SheetFragmentBase) new ShapeFragment());
    }

    public string Name
    {
      get => this.name;
      set => this.name = value;
    }

    public CellGrid DataBlock
    {
      get
      {
        if (this.dataBlock == null)
          this.dataBlock = new CellGrid(this);
        return this.dataBlock;
      }
    }

    public SpreadRegionState MergeBlock
    {
      get
      {
        if (this.mergeBlock == null)
          this.mergeBlock = new SpreadRegionState(this);
        return this.mergeBlock;
      }
    }

    public RangeSet PictureBlock
    {
      get
      {
        if (this.pictureBlock == null)
          this.pictureBlock = new RangeSet();
        return this.pictureBlock;
      }
    }

    public CalcOperand RangeSet => this.rangeSet;

    public int GetMergeIndex(int row, int column) => this.MergeBlock.GetRegionValue(row, column);

    public void ShiftMerges(int row, int column, int value) => this.MergeBlock.SetRegionValue(row, column, value);

    public void ClearPictures(CellRange5 range) => this.PictureBlock.AddRect(range);

    public void ClearData(CellRange5 range) => this.DataBlock.ClearRegion(range);

    public void ClearPicturesIn(CellRange5 range) => this.PictureBlock.RemoveIntersecting(range);

    public object GetDataValue(int row, int column) => this.DataBlock.GetValue(row, column);

    public void SetDataValue(int row, int column, object value) => this.DataBlock.SetValue(row, column, value);

    public object GetDataCell(int row, int column) => this.DataBlock.GetTag(row, column);

    public void SetDataCell(int row, int column, object tag) => this.DataBlock.SetTag(row, column, tag);

    public int GetDataSpan(int row, int column) => this.DataBlock.GetFormatId(row, column);

    public void ShiftData(int row, int column, int formatId) => this.DataBlock.SetFormatId(row, column, formatId);

    public string GetDataText(int row, int column, bool flag = false, bool flag2 = false)
    {
      return this.DataBlock.GetDisplayText(row, column, flag, flag2);
    }

    public void SetDataText(int row, int column, string text, bool flag, bool flag2, bool? option = null)
    {
      this.DataBlock.SetText(row, column, text, flag, flag2, option);
    }

    public void ApplyMergeSet(RangeMap<int> map)
    {
      this.mergeBlock = new SpreadRegionState(this);
      this.mergeBlock.SetRegion(map);
    }

    /// <summary>
    /// Moves the range set, each present block and every processor by the same offsets. Absent
    /// blocks stay null instead of being created.
    /// </summary>
    public void ShiftAll(int rowOffset, int columnOffset)
    {
      this.rangeSet.w(rowOffset, columnOffset);
      if (this.dataBlock != null)
        this.dataBlock.ShiftRows(rowOffset, columnOffset);
      if (this.mergeBlock != null)
        this.mergeBlock.Offset(rowOffset, columnOffset);
      if (this.pictureBlock != null)
        this.pictureBlock.MoveRects(rowOffset, columnOffset);
      foreach (SheetFragmentBase processor in this.Processors)
        processor.ShiftRows(rowOffset, columnOffset);
    }

    public void ApplyTemplateScope(PageMapper mapper)
    {
      if (this.rangeSet != null)
        this.rangeSet = mapper.MapRegions(this.rangeSet);
      if (this.dataBlock != null)
        this.dataBlock.Remap(mapper);
      if (this.mergeBlock != null)
        this.mergeBlock.ApplyTemplateRanges(mapper);
      if (this.pictureBlock != null)
      {
        this.pictureBlock.ApplyLayout(mapper);
        // The picture layout is remapped before its rectangles are copied into the merge block, so
        // the mapped positions are the ones that get copied.
        if (this.mergeBlock != null && this.pictureBlock.Rects.Count > 0)
          this.mergeBlock.CopyRanges(this.pictureBlock.Rects, this.pictureBlock.Sources);
      }
      foreach (SheetFragmentBase processor in this.Processors)
        processor.RemapSpans(mapper);
    }

    /// <summary>
    /// Source blocks are merged in through the lazy getters, so this region gains a block whenever
    /// the source has one. Processor i takes from source processor i, which throws if the source
    /// has fewer processors.
    /// </summary>
    public void CopyFrom(TemplateRegion source)
    {
      if (source.dataBlock != null)
        this.DataBlock.MergeFrom(source.dataBlock);
      if (source.mergeBlock != null)
        this.MergeBlock.MergeFrom(source.mergeBlock);
      if (source.pictureBlock != null)
        this.PictureBlock.AppendAll(source.pictureBlock);
      for (int index = 0; index < this.Processors.Count; ++index)
        this.Processors[index].MergeFrom(source.Processors[index]);
    }

    public TemplateRegion CloneForRange(CellRange5 range)
    {
      CalcOperand ranges = new CalcOperand();
      ranges.o(range);
      return this.CloneForRangeSet(ranges);
    }

    public TemplateRegion CloneForRangeSet(CalcOperand ranges)
    {
      // The new region keeps this region's SkipDefaults but not its Name, Context or sheets. Its
      // constructor processors are replaced by CloneFor copies, so the index pairing still holds.
      // When this region has no merge block, the new region keeps the empty one its constructor
      // made.
      TemplateRegion region = new TemplateRegion(this.SkipDefaults);
      region.rangeSet = ranges;
      if (this.dataBlock != null)
        region.dataBlock = this.dataBlock.ExtractRegion(ranges);
      if (this.mergeBlock != null)
        region.mergeBlock = this.mergeBlock.FilterByRanges(ranges);
      if (this.pictureBlock != null)
        region.pictureBlock = this.pictureBlock.FilterBySpans(ranges);
      region.Processors.Clear();
      for (int index = 0; index < this.Processors.Count; ++index)
      {
        SheetFragmentBase processor = this.Processors[index];
        region.Processors.Add(processor.CloneFor(ranges));
      }
      return region;
    }

    public void CopyBlock(CellRange5 source, CellRange5 target, TemplateRegion targetRegion)
    {
      // When this region has no data, the target's data inside target is cleared so no stale
      // values remain. Pictures follow the same rule. Merges are copied only when present and are
      // otherwise left untouched.
      if (this.dataBlock != null)
        this.dataBlock.CopyRegion(source, target, targetRegion.DataBlock);
      else if (targetRegion.dataBlock != null)
        targetRegion.dataBlock.ClearRegion(target);
      if (this.mergeBlock != null)
        this.mergeBlock.ReplaceRange(source, target, targetRegion.MergeBlock);
      if (this.pictureBlock != null)
        this.pictureBlock.CopyPattern(source, target, targetRegion.PictureBlock);
      else if (targetRegion.pictureBlock != null)
        targetRegion.pictureBlock.RemoveIntersecting(target);
    }

    public void RepeatRegion(CalcOperand ranges, int step, int count, bool byRows, TemplateRegion target)
    {
      // The clone's merge block is reset before any copies are made. Target's merge block is then
      // handled by ApplyStyleToRanges at the end.
      TemplateRegion region = this.CloneForRangeSet(ranges);
      region.MergeBlock.Reset();
      for (int index = 1; index <= count; ++index)
      {
        // Each pass duplicates the clone because ShiftAll moves in place, and shifting a single
        // copy again and again would add up the offsets. With step 3 and count 2 by rows, the
        // copies land 3 and 6 rows down. The loop starts at 1, so nothing is copied at offset 0,
        // and count 0 copies nothing.
        TemplateRegion copy = region.Duplicate();
        if (byRows)
          copy.ShiftAll(index * step, 0);
        else
          copy.ShiftAll(0, index * step);
        target.CopyFrom(copy);
      }
      this.MergeBlock.ApplyStyleToRanges(ranges, step, count, byRows, target.MergeBlock);
    }

    public void BindSheet(Worksheet2 sheet)
    {
      this.sourceSheet = sheet;
      // The used range covers data, charts, merges, pictures and shapes. It is then widened to
      // include the anchor cell of each CommentThread in sheet.Sparklines.bn.
      CellRange5 usedRange = sheet.GetUsedRange(UsedRangeType.Data | UsedRangeType.Chart | UsedRangeType.Merge | UsedRangeType.Picture | UsedRangeType.Shape, new CellRange5?(), ExportMode.Default, false);
      foreach (CommentThread thread in sheet.Sparklines.bn)
        usedRange.ExpandTo(new CellRange5(thread.Anchor.Row, thread.Anchor.Column, 1, 1));
      CalcOperand layoutRanges = sheet.Conditions.GetAllRanges();
      this.dataBlock = new CellGrid(this);
      this.dataBlock.LoadFrom(sheet.ChartObjects, layoutRanges);
      // Empty parts are set to null so later operations skip them instead of carrying empty
      // blocks.
      if (this.dataBlock.IsEmpty)
        this.dataBlock = (CellGrid) null;
      this.mergeBlock = new SpreadRegionState(this);
      this.mergeBlock.Initialize(sheet, usedRange, layoutRanges);
      if (this.mergeBlock.Region.l)
        this.mergeBlock = (SpreadRegionState) null;
      this.pictureBlock = new RangeSet();
      this.pictureBlock.Load(sheet.ChartObjects);
      if (this.pictureBlock.IsEmpty)
        this.pictureBlock = (RangeSet) null;
      foreach (SheetFragmentBase processor in this.Processors)
        processor.LoadFrom(sheet);
    }

    public void Detach(Worksheet2 sheet)
    {
      // Writes the merge block, the pictures and the data back to sheet, then lets each processor
      // save. SourceSheet and TargetSheet are not changed.
      if (this.mergeBlock != null)
        this.mergeBlock.ApplyToSheet(sheet);
      if (this.pictureBlock != null)
        this.pictureBlock.WriteTo(sheet.ChartObjects.ar_);
      if (this.dataBlock != null)
        this.dataBlock.SaveTo(sheet.ChartObjects);
      foreach (SheetFragmentBase processor in this.Processors)
        processor.SaveTo(sheet);
    }

    public TemplateRegion Duplicate()
    {
      // Makes a deep copy with the same SkipDefaults, so the processor lists line up by index for
      // CopyTo. Name, Context and the sheets are not copied.
      TemplateRegion copy = new TemplateRegion(this.SkipDefaults);
      copy.rangeSet = this.rangeSet.aa();
      if (this.dataBlock != null)
        copy.dataBlock = this.dataBlock.Copy(copy);
      if (this.mergeBlock != null)
        copy.mergeBlock = this.mergeBlock.Clone(copy);
      if (this.pictureBlock != null)
        copy.pictureBlock = this.pictureBlock.Clone();
      for (int index = 0; index < this.Processors.Count; ++index)
      {
        SheetFragmentBase source = this.Processors[index];
        SheetFragmentBase target = copy.Processors[index];
        source.CopyTo(target);
      }
      return copy;
    }
  }
}
