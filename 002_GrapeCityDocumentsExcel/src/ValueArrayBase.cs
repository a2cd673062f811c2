/*
 * Base for index-to-value views: it holds the Row and Column given to the constructor, which only
 * subclasses can set, and leaves GetValue(a) to each subclass.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal abstract class ValueArrayBase
  {
    private int row;
    private int column;

    public int Row
    {
      get => this.row;
      protected set => this.row = value;
    }

    public int Column
    {
      get => this.column;
      protected set => this.column = value;
    }

    public ValueArrayBase(int a, int b)
    {
      this.Row = a;
      this.Column = b;
    }

    public abstract object GetValue(int a);
  }
}
