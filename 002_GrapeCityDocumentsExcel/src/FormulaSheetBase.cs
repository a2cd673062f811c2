/*
 * Abstract base holding the bounds, four integer slots, formula kind and workbook that evaluation
 * reads through IEvaluationOptions; subclasses supply the worksheet and the formula writing,
 * filling, hidden checks and cloning.
 */
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Excel;
#nullable disable
internal abstract class FormulaSheetBase : IEvaluationOptions
{
  private int limit;
  private int maxRows;
  public IndexSpan Dimensions;
  private int maxColumns;
  public int Extent;
  public int Offset;
  public CellValue3[] Names;
  /// <summary>
  /// Set once by the constructor; Scope, Workbook and Culture all derive from it.
  /// </summary>
  private readonly IWorkbookModel2 workbook;
  public abstract IWorksheet3 Workbook3 { get; }

  public int Limit
  {
    get => this.limit;
    set => this.limit = value;
  }

  public int MaxRows
  {
    get => this.maxRows;
    set => this.maxRows = value;
  }

  public int MaxColumns
  {
    get => this.maxColumns;
    set => this.maxColumns = value;
  }

  private int index1 { get; set; }

  public int Index1
  {
    get => this.index1;
    set => this.index1 = value;
  }

  private int index2 { get; set; }

  public int Index2
  {
    get => this.index2;
    set => this.index2 = value;
  }

  private int index3 { get; set; }

  public int Index3
  {
    get => this.index3;
    set => this.index3 = value;
  }

  private int index4 { get; set; }

  public int Index4
  {
    get => this.index4;
    set => this.index4 = value;
  }

  /// <summary>
  /// An as cast, so this is null when the workbook does not implement IIndexedValues.
  /// </summary>
  public IIndexedValues Scope => this.workbook as IIndexedValues;

  public IWorkbookModel2 Workbook => this.workbook;

  private FormulaKind kind { get; set; }

  /// <summary>
  /// A non-default kind makes RangeReference.Evaluate read single-area references by position.
  /// </summary>
  public FormulaKind Kind
  {
    get => this.kind;
    set => this.kind = value;
  }

  /// <summary>
  /// Virtual, so a subclass can return a culture other than the workbook's Styles.
  /// </summary>
  public virtual FormatContext Culture => this.Workbook.Styles;

  public abstract void Apply(IWorksheet3 sheet, CellRange5 range, CalcOperand operand);

  public abstract void SetFormula(IWorksheet3 sheet, CalcOperand operand);

  public abstract void SetFormula(IWorksheet3 sheet, int row, int column);

  public abstract bool IsHidden(int index);

  public abstract void Fill(CalcOperand operand, int index, CalcValue value);

  public abstract FormulaSheetBase Clone();

  protected FormulaSheetBase(IWorkbookModel2 workbook) => this.workbook = workbook;
}
