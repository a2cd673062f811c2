/*
 * Holds a list of Connector objects that is created on first read of Tabs. Clone copies the list
 * but not the Connectors in it.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class TabList
    {
        private List<Connector> tabs;

        public List<Connector> Tabs
        {
            get
            {
                if (tabs == null)
                {
                    tabs = new List<Connector>();
                }
                return tabs;
            }
            set => tabs = value;
        }

        public TabList Clone()
        {
            TabList clone = (TabList)MemberwiseClone();
            // The new list holds the same Connector references, so editing a Connector's Bounds
            // through the clone changes the original's too. A list that was never created stays
            // null.
            clone.tabs = tabs == null ? null : new List<Connector>(tabs);
            return clone;
        }
    }
}
