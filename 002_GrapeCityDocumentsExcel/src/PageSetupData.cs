/*
 * Carries page setup values as plain public fields with no logic or validation; unset fields stay
 * null, zero or false.
 */
namespace GrapeCity.Documents.Excel
{
  internal class PageSetupData
  {
    public string HeaderLeft;
    public string HeaderCenter;
    public string FooterLeft;
    public string FooterRight;
    public double MarginLeft;
    public double MarginTop;
    public double MarginRight;
    public double MarginBottom;
    public bool PrintGridlines;
    public bool PrintHeadings;
    public int FirstPageNumber;
    public int PagesWide;
    public double HeaderMargin;
    public double FooterMargin;
    /// <summary>
    /// Scale percent and fit-to-pages are stored side by side; nothing here decides which one
    /// applies.
    /// </summary>
    public int ScalePercent;
    public int FitToPages;
    public double PaperWidth;
    public double PaperHeight;
    public bool Landscape;
    public bool CenterHorizontally;
    public bool CenterVertically;
    public bool BlackAndWhite;
    public string PrintArea;
    public bool Draft;
  }
}
