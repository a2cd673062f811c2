/*
 * Describes one slicer through public fields and a few properties, with IDrawingSlicer.qd mapped
 * onto Name. CloneForSheet gives a shallow copy tied to a new anchor. RemoveFromSheet takes the
 * slicer off its sheet's ShapeHolder without deleting the shape.
 */
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
  internal class Slicer3 : IDrawingSlicer
  {
    private string styleName;
    private string cacheName;
    private bool showHeader;
    private bool isLocked;
    public string Name;
    public string Caption;
    public int Level = 1;
    public long Id;
    public bool Visible = true;
    public int ColumnCount;
    public int Height;
    public bool IsSelected;
    public string Key;
    public string TableName;
    public ISlicerHost Connection;

    public string CacheName
    {
      get => this.cacheName;
      set => this.cacheName = value;
    }

    public bool ShowHeader
    {
      get => this.showHeader;
      set => this.showHeader = value;
    }

    public bool IsLocked
    {
      get => this.isLocked;
      set => this.isLocked = value;
    }

    public string StyleName
    {
      get => this.styleName;
      set => this.styleName = value;
    }

    string IDrawingSlicer.qd
    {
      get => this.Name;
      set => this.Name = value;
    }

    public Slicer3()
    {
    }

    public Slicer3(string name, string caption, int id)
    {
      this.Name = name;
      this.Caption = caption;
      this.Id = (long) id;
    }

    public IDrawingSlicer CloneForSheet(IDrawingAnchor anchor)
    {
      // MemberwiseClone copies every field. The copy then takes the anchor's Name as TableName and
      // drops the Connection, so it is not linked to the original's host.
      Slicer3 clone = (Slicer3) this.MemberwiseClone();
      clone.TableName = anchor.Name;
      clone.Connection = (ISlicerHost) null;
      return (IDrawingSlicer) clone;
    }

    public void RemoveFromSheet(IDrawingAnchor anchor)
    {
      // Connection is cleared first so that SlicerList.Remove, reached through RemoveShape, skips
      // DetachShape for this slicer.
      this.Connection = (ISlicerHost) null;
      ((ShapeHolder) ((Worksheet3) anchor).le).RemoveShape((IDrawingSlicer) this, false);
    }
  }
}
