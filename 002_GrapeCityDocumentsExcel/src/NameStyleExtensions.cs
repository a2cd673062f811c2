/*
 * Records a style name for a sheet in a list of StyleRangeSelector entries, reusing the entry
 * whose Name and Description match or else building one. A given range goes into at most one of
 * the cell, row or column collections, chosen by the style type, and Scope widens to include that
 * type.
 */
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Graphics;
using DSBrush = GrapeCity.Documents.Drawing.Brush;
using DSPen = GrapeCity.Documents.Drawing.Pen;

namespace GrapeCity.Documents.Excel
{
    internal static class NameStyleExtensions
    {
        public static void Add(this List<StyleRangeSelector> nameStyleList, string sheetName, string styleName, CellRange5? rect, StyleTargets styleType)
        {
            var styleRef = nameStyleList.FirstOrDefault(a => a.Name == sheetName && a.Description == styleName);
            bool newCreated = false;
            if (styleRef == null)
            {
                styleRef = new StyleRangeSelector()
                {
                    Name = sheetName,
                    Description = styleName,
                    Scope = styleType
                };
                newCreated = true;
            }

            // With a null range a new selector is still built and listed, but no position is
            // stored and Scope is left as it is.
            if (rect != null)
            {
                // Flags are tested in this order, so a type with both CellStyle and RowStyle set
                // is stored only as a cell style.
                if ((styleType & StyleTargets.CellStyle) == StyleTargets.CellStyle)
                {
                    if (styleRef.Styles.CellStyles.TryGetValue(rect.Value.Column, out var columnAddRef))
                    {
                        columnAddRef.p(rect.Value.Row, 1);
                    }
                    else
                    {
                        columnAddRef = new CellRefSet();
                        columnAddRef.p(rect.Value.Row, 1);
                        styleRef.Styles.CellStyles.Add(rect.Value.Column, columnAddRef);
                    }
                }
                else if ((styleType & StyleTargets.RowStyle) == StyleTargets.RowStyle)
                {
                    styleRef.Styles.RowStyles.o(rect.Value);
                }
                else if ((styleType & StyleTargets.ColumnStyle) == StyleTargets.ColumnStyle)
                {
                    styleRef.Styles.ColumnStyles.o(rect.Value);
                }
                styleRef.Scope |= styleType;
            }
            // A new selector joins the list only once it is filled; a matched one has already been
            // changed in place.
            if (newCreated)
                nameStyleList.Add(styleRef);
        }
    }
}
