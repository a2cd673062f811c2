/*
 * Carries two lists that are set and read independently, one of LineColorChoice items and one of
 * fxl items; nothing here creates them, so each stays null until assigned.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;
namespace GrapeCity.Documents.Excel.Drawing;

internal class ShapeBundle
{
    private List<LineColorChoice> primaryItems;

    private List<fxl> secondaryItems;

    public List<LineColorChoice> PrimaryItems
    {
        get
        {
            return primaryItems;
        }
        set
        {
            primaryItems = value;
        }
    }

    public List<fxl> SecondaryItems
    {
        get
        {
            return secondaryItems;
        }
        set
        {
            secondaryItems = value;
        }
    }
}
