/*
 * Tracks a position, a depth and three indices.
 */
namespace GrapeCity.Documents.Excel
{
  internal struct ParseState2
  {
    public int Position;
    public int Depth;
    public int ParentIndex;
    public int LastIndex;
    public int NextIndex;

    /// <summary>
    /// A default struct leaves the three indices at 0. Reset sets them to -1 and sets Position and
    /// Depth to 0.
    /// </summary>
    public void Reset()
    {
      this.Depth = 0;
      this.Position = 0;
      this.LastIndex = -1;
      this.ParentIndex = -1;
      this.NextIndex = -1;
    }
  }
}
