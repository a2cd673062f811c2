/*
 * Plain holder of one cell's four border lines and six position flags; it computes nothing itself,
 * so the code that reads these values decides how flags and borders combine.
 */
#nullable disable
namespace GrapeCity.Documents.Fields;

internal class CellFormat2
{
  /// <summary>
  /// Borders start null and nothing here supplies a default, so readers must handle unassigned
  /// sides.
  /// </summary>
  private BorderLine topBorder;
  private BorderLine bottomBorder;
  private BorderLine leftBorder;
  private BorderLine rightBorder;
  /// <summary>
  /// Flags start false and are independent of each other: no setter clears another, so a cell can
  /// be marked both first and last row or column.
  /// </summary>
  private bool isFirstRow;
  private bool isLastRow;
  private bool isFirstColumn;
  private bool isLastColumn;
  private bool isBandedRows;
  private bool isBandedColumns;

  internal BorderLine TopBorder
  {
    get => this.topBorder;
    set => this.topBorder = value;
  }

  internal BorderLine BottomBorder
  {
    get => this.bottomBorder;
    set => this.bottomBorder = value;
  }

  internal BorderLine LeftBorder
  {
    get => this.leftBorder;
    set => this.leftBorder = value;
  }

  internal BorderLine RightBorder
  {
    get => this.rightBorder;
    set => this.rightBorder = value;
  }

  internal bool IsFirstRow
  {
    get => this.isFirstRow;
    set => this.isFirstRow = value;
  }

  internal bool IsLastRow
  {
    get => this.isLastRow;
    set => this.isLastRow = value;
  }

  internal bool IsFirstColumn
  {
    get => this.isFirstColumn;
    set => this.isFirstColumn = value;
  }

  internal bool IsLastColumn
  {
    get => this.isLastColumn;
    set => this.isLastColumn = value;
  }

  internal bool IsBandedRows
  {
    get => this.isBandedRows;
    set => this.isBandedRows = value;
  }

  internal bool IsBandedColumns
  {
    get => this.isBandedColumns;
    set => this.isBandedColumns = value;
  }
}
