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

        public override void Read(Stream stream)
        {
            var visitor = new AutoIo.TimelinePart();
            visitor.Load( stream );

            if (visitor.Root != null)
                ReadTimelines( visitor.Root );
        }

        /// <summary>
        /// Each timeline item becomes a ShapeItem on the worksheet, kept in file order.
        /// </summary>
        void ReadTimelines(AutoIo.Timeline.TimelineCollection a)
        {
            if (a == null)
                return;

            if (a.b != null)
            {
                foreach (var c1 in a.b.b)
                    worksheet.Merges.qj.Add( CreateItem( c1 ) );
            }
        }

        ShapeItem CreateItem(AutoIo.Timeline.TimelineItem a)
        {
            if (a == null)
                return null;

            DateTime? startDate = null;
            if (a.z != null)
                startDate = DateTime.Parse( a.z, CultureInfo.InvariantCulture );

            return new ShapeItem( worksheet )
            {
                Name = a.n,
                Tag = a.o,
                Label = a.p,
                Visible = BoolAttribute.h( a.r, true ),
                Locked = BoolAttribute.h( a.s, true ),
                Printable = BoolAttribute.h( a.t, true ),
                Selectable = BoolAttribute.h( a.u, true ),
                Id = AutoIo.ElementModel.i( a.v ),
                ZIndex = AutoIo.ElementModel.i( a.w ),
                Comment = a.x,
                LastModified = startDate
            };
        }
    }
}
