/*
 * Writes the sheets node with one sheet element for each worksheet from m_workbook.j(false),
 * giving its name, id, state when not visible, and relationship id. NextId provides the
 * relationship numbers and moves forward as each sheet is written, so its value before
 * WriteElements runs sets the first number.
 */
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheets write node.
    /// </summary>
    internal class SheetList:ExcelPartBase, IIdSequence
    {
        private Workbook2 m_workbook;

        private int m_sheedId = 0;

        public SheetList(Workbook2 book)
            :base("sheets")
        {
            m_workbook = book;
        }

        public int NextId
        {
            get
            {
                return m_sheedId;
            }
            set
            {
                m_sheedId = value;
            }
        }
    

    public override void WriteElements(XmlPartWriter aws)
    {
      aws.abm(XmlNames.d);
      aws.abj();
      foreach(Worksheet sheet in m_workbook.j(false))
      {
        aws.abg();
        aws.abf(XmlNames.c, "sheet");
        aws.abf("name", PromptText.c(sheet.Name));
        aws.abf("sheetId", sheet.SheetId.ToString(FormatContext.e));
        if (sheet.Visible != Visibility.Visible)
        {
          aws.abf("state", VisibilityNames.d(sheet.Visible.ToString()));
        }
        if (sheet.IsLocked) // Write sheets which don't have relationship, e.g.: chart-sheet.
        {
          // An empty r:id here leaves NextId unchanged for the next sheet.
          aws.abf("r:id", string.Empty);
        }
        else
        {
          // This is a post-increment, so when NextId is 3 this sheet gets rId3 and the next gets
          // rId4.
          aws.abf("r:id", "rId" + this.NextId++);
        }

        if (sheet.SheetView.l)
        {
          aws.abm(XmlNames.e);
          aws.abg();
          aws.abf("tabSelected", "1");
          aws.abh();
        }
        aws.abh();
      }
      aws.abk();
    }
  }
}
