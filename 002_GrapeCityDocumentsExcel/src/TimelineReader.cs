/*
 * Loads timeline definitions from a stream through AutoIo.TimelinePart and turns each one into a
 * ShapeItem added to worksheet.Merges.qj. Read parses the stream, ReadTimelines walks the timeline
 * list, and CreateItem copies each item's fields onto a new ShapeItem.
 */
using System;
using System.IO;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A class which is used for converting xlsxml data into 
    /// internal structs, like timeline.
    /// </summary>
    internal class TimelineReader : JsonConverterBase
    {
        Worksheet2 worksheet;

        public TimelineReader( Worksheet2 workbook )
        {
            worksheet = workbook;
        }

        /// <summary>
        /// Nothing is added when the parsed part has no root.
        /// </summary>
        public override void Read(Stream stream)
        {
            var visitor = new AutoIo.TimelinePart();
            visitor.Load( stream );

            if (visitor.Root != null)
                ReadTimelines( visitor.Root );
        }

        /// <summary>
        /// A null collection or a missing Timelines list adds nothing, and items are added in list
        /// order.
        /// </summary>
        void ReadTimelines(AutoIo.Timeline.TimelineCollection a)
        {
            if (a == null)
                return;

            if (a.Timelines?.Timeline != null)
            {
                foreach (var c1 in a.Timelines.Timeline)
                    worksheet.Merges.qj.Add( CreateItem( c1 ) );
            }
        }

        ShapeItem CreateItem(AutoIo.Timeline.TimelineItem a)
        {
            if (a == null)
                return null;

            DateTime? startDate = null;
            // ScrollPosition is parsed with the invariant culture, so the result does not depend
            // on machine settings. A malformed value throws FormatException, and a null one leaves
            // LastModified null.
            if (a.ScrollPosition != null)
                startDate = DateTime.Parse( a.ScrollPosition, CultureInfo.InvariantCulture );

            // The item is created for this worksheet, and each timeline field fills the property
            // beside it, so changing a mapping here changes where that value ends up.
            return new ShapeItem( worksheet )
            {
                Name = a.Name,
                Tag = a.Cache,
                Label = a.Caption,
                Visible = BoolAttribute.ParseFlag( a.ShowHeader, true ),
                Locked = BoolAttribute.ParseFlag( a.ShowSelectionLabel, true ),
                Printable = BoolAttribute.ParseFlag( a.ShowTimeLevel, true ),
                Selectable = BoolAttribute.ParseFlag( a.ShowHorizontalScrollbar, true ),
                Id = AutoIo.ElementModel.ToInt( a.Level ),
                ZIndex = AutoIo.ElementModel.ToInt( a.SelectionLevel ),
                Comment = a.Style,
                LastModified = startDate
            };
        }
    }
}
