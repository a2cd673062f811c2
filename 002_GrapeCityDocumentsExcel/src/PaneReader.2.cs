/*
 * Maps a pane record's attributes onto the PaneSettings of the ViewOptions the reader was built
 * with. Reset replaces that settings object with a new one, and later attributes are written to
 * the new instance.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal class PaneReader : JsonConverterBase
    {
        private readonly ViewOptions view;

        public PaneReader(ViewOptions view)
        {
            this.view = view;
            b = "pane";
            c = 6;
        }

        public override void ReadAttribute(JsonReader2 reader)
        {
            // Pane is read on each call, so the object installed by Reset is the one updated.
            PaneSettings pane = view.Pane;
            switch (reader.aah() as string)
            {
                case "xSplit":
                    {
                        // xSplit goes to FrozenRows and ySplit goes to FrozenColumns.
                        pane.FrozenRows = reader.aad();
                        break;
                    }
                case "ySplit":
                    {
                        pane.FrozenColumns = reader.aad();
                        break;
                    }
                case "topLeftCell":
                    {
                        string text = reader.aaf();
                        // Row and column both come from the same cell reference, in that order.
                        pane.FreezeOffset = new IntPoint(CellReferenceHelper.GetRow(text), CellReferenceHelper.GetColumn(text));
                        break;
                    }
                case "activePane":
                    // Enum.Parse ignores case but throws ArgumentException for a name that is not
                    // a PaneRegion member, and this method does not catch it. The same applies to
                    // state and PaneType below.
                    pane.Anchor = (PaneRegion)Enum.Parse(typeof(PaneRegion), reader.aaf(), ignoreCase: true);
                    break;
                case "state":
                    pane.State = (PaneType)Enum.Parse(typeof(PaneType), reader.aaf(), ignoreCase: true);
                    break;
            }
        }

        public override void Reset()
        {
            view.Pane = new PaneSettings();
        }
    }
}
