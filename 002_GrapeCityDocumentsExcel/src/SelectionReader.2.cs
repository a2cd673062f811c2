/*
 * Builds one Selection2 per selection record. Reset creates a new object, ReadAttribute fills its
 * anchor, active cell, active index and ranges, and Apply appends it to the view's Selections.
 * This reader never removes entries, so each applied record adds its own selection.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class SelectionReader : JsonConverterBase
    {
        private readonly ViewOptions view;

        private Selection2 selection;

        public SelectionReader(ViewOptions view)
        {
            this.view = view;
            b = "selection";
            c = 6;
        }

        public override void Reset()
        {
            selection = new Selection2();
        }

        public override void Apply()
        {
            view.Selections.Add(selection);
        }

        public override void ReadAttribute(JsonReader2 reader)
        {
            string text = reader.aah() as string;
            switch (text)
            {
                case "pane":
                    // An unknown pane name makes Enum.Parse throw ArgumentException, which is not
                    // caught here.
                    selection.Anchor = (PaneRegion)Enum.Parse(typeof(PaneRegion), reader.aaf(), ignoreCase: true);
                    break;
                case "activeCell":
                    {
                        string text2 = reader.aaf();
                        selection.ActiveCell = new IntPoint(CellReferenceHelper.GetRow(text2), CellReferenceHelper.GetColumn(text2));
                        break;
                    }
                case "activeCellId":
                    selection.ActiveIndex = reader.aad();
                    break;
                case "sqref":
                    {
                        string text2 = reader.aaf();
                        // sqref holds ranges separated by spaces, and each piece is parsed on its
                        // own. "A1 B2:C3" gives two ranges.
                        string[] array = text2.Split(' ');
                        List<CellRange5> list = new List<CellRange5>();
                        for (int i = 0; i < array.Length; i++)
                        {
                            CellRange5 item = CellRange5.Parse(array[i]);
                            list.Add(item);
                        }
                        // The whole list replaces Ranges, so if sqref appears twice only the last
                        // one is kept.
                        selection.Ranges = list;
                        break;
                    }
            }
        }
    }
}
