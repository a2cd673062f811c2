/*
 * Reads and writes the timeline part as JSON. Load parses the stream into a TimelineCollection
 * held in Root, and Save writes Root back out through TimelineWriter. RegisterSchemas declares the
 * JSON names and defaults for the collection, its container and each timeline item, and
 * AddConverters puts a ChartRelation converter in front of the base converters.
 */
using System;
using GrapeCity.Documents.Excel.AutoIo.Timeline;

namespace GrapeCity.Documents.Excel.AutoIo
{
  internal class TimelinePart : SerializablePart
  {
    public TimelineCollection Root { get; set; }
    public override string PartName
    {
      get
      {
        return "Timeline";
      }
    }
    public override void Load(System.IO.Stream stream)
    {
      using (var reader = new Newtonsoft.Json.JsonTextReader(new System.IO.StreamReader(stream)))
      {
        // Date-like values stay as raw strings instead of being converted to DateTime by the
        // reader.
        reader.DateParseHandling = Newtonsoft.Json.DateParseHandling.None;
        // Each load gets a new ChartReadContext, so no read state carries over between loads.
        this.Root = TimelineReader.ReadTimelineRoot(reader, new ChartReadContext());
      }
    }

    public override void Save(System.IO.Stream stream)
    {
      // Disposing the writer flushes its buffered output; by default it also closes the stream it
      // wraps.
      using (var writer = new Newtonsoft.Json.JsonTextWriter(new System.IO.StreamWriter(stream)))
      {
        TimelineWriter.WriteTimelineRoot(writer, this.Root);
      }
    }

    protected override void AddConverters(PartContext context)
    {
      context.Converters.Add(new ChartRelation());
      base.AddConverters(context);
    }

    protected override void RegisterSchemas(SchemaBuilder builder)
    {
      builder.a<TimelineCollection>(e =>
      {
        e.c(e => e.Timelines).a("timelines");
      });
      builder.a<TimelineContainer>(e =>
      {
        e.WithTypeName("CT_Timelines");
        e.g(e => e.Timeline).a("timeline");
      });
      builder.a<TimelineItem>(e =>
      {
        e.WithTypeName("CT_Timeline");
        e.b(e => e.Name).a("name");
        e.b(e => e.Cache).a("cache");
        e.b(e => e.Caption).a("caption");
        // The show flags default to "1", unlike lockedPosition below, which defaults to "0".
        e.b(e => e.ShowCaption).a("showCaption").e("1", "0").WithDefault("1");
        e.b(e => e.ShowHeader).a("showHeader").e("1", "0").WithDefault("1");
        e.b(e => e.ShowSelectionLabel).a("showSelectionLabel").e("1", "0").WithDefault("1");
        e.b(e => e.ShowTimeLevel).a("showTimeLevel").e("1", "0").WithDefault("1");
        e.b(e => e.ShowHorizontalScrollbar).a("showHorizontalScrollbar").e("1", "0").WithDefault("1");
        // Integer and string JSON tokens for level are routed to separate targets, and a missing
        // value defaults to "2".
        e.c(e => e.Level).a("level").WithRoutes(e =>
        {
          e.Route(Newtonsoft.Json.Linq.JTokenType.Integer).b(e => e.c);
          e.Route(Newtonsoft.Json.Linq.JTokenType.String).b(e => e.d);
        }).WithDefault("2");
        e.c(e => e.SelectionLevel).a("selectionLevel").WithRoutes(e =>
        {
          e.Route(Newtonsoft.Json.Linq.JTokenType.Integer).b(e => e.c);
          e.Route(Newtonsoft.Json.Linq.JTokenType.String).b(e => e.d);
        }).WithDefault("2");
        e.b(e => e.Style).a("style");
        e.b(e => e.LockedPosition).a("lockedPosition").e("1", "0").WithDefault("0");
        e.b(e => e.ScrollPosition).a("scrollPosition");
      });
    }
  }
}
