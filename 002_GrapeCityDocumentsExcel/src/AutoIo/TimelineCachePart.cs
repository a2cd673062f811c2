#if csExcel

using GrapeCity.Documents.Excel.AutoIo.TimelineCache;

using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel.AutoIo
{
    internal class TimelineCachePart : SerializablePart
    {
        public TimelineCacheRoot Root { get; set; }

        public override string PartName => "TimelineCache";

        public override void Load(Stream stream)
        {
            using (var jr = new JsonTextReader(new StreamReader(stream)))
            {
                jr.DateParseHandling = DateParseHandling.None;
                Root = TimelineCacheReader.ReadTimelineCacheRoot(jr, new ChartReadContext());
            }
        }

        public override void Save(Stream stream)
        {
            using (var jw = new JsonTextWriter(new StreamWriter(stream)))
            {
                TimelineCacheWriter.WriteTimelineCacheRoot(jw, Root);
            }
        }

        protected override void AddConverters(PartContext serializer)
        {
            serializer.Converters.Add(new ChartRelation());
            base.AddConverters(serializer);
        }

        protected override void RegisterSchemas(SchemaBuilder serializer)
        {
            serializer.a<TimelineCacheRoot>(x =>
            {
                x.c(e => e.b).a("timelineCacheDefinition");
            });
            serializer.a<TimelineCacheDefinition>(x =>
            {
                x.WithTypeName("CT_TimelineCacheDefinition");

                x.b(e => e.f).a("name");
                x.b(e => e.g).a("sourceName");
                x.c(e => e.h).a("pivotTables");
                x.c(e => e.i).a("state");
                x.c(e => e.j).a("timelinePivotFilter");
            });
            serializer.a<PivotTableList>(x =>
            {
                x.WithTypeName("CT_TimelineCachePivotTables");

                x.g(e => e.b).a("pivotTable");
            });
            serializer.a<PivotTableRef>(x =>
            {
                x.WithTypeName("CT_TimelineCachePivotTable");

                x.c(e => e.c).a("tabId").WithRoutes(e =>
                {
                    e.Route(JTokenType.Integer).b(e => e.c);
                    e.Route(JTokenType.String).b(e => e.d);
                });
                x.b(e => e.d).a("name");
            });
            serializer.a<TimelineCacheState>(x =>
            {
                x.WithTypeName("CT_TimelineCacheState");

                x.c(e => e.h).a("minimalRefreshVersion").WithRoutes(e =>
                {
                    e.Route(JTokenType.Integer).b(e => e.c);
                    e.Route(JTokenType.String).b(e => e.d);
                });
                x.c(e => e.i).a("lastRefreshVersion").WithRoutes(e =>
                {
                    e.Route(JTokenType.Integer).b(e => e.c);
                    e.Route(JTokenType.String).b(e => e.d);
                });
                x.c(e => e.j).a("pivotCacheId").WithRoutes(e =>
                {
                    e.Route(JTokenType.Integer).b(e => e.c);
                    e.Route(JTokenType.String).b(e => e.d);
                });
                x.b(e => e.k).a("singleRangeFilterState");
                x.b(e => e.l).a("filterType");

                x.c(e => e.m).a("selection");
                x.c(e => e.n).a("bounds");
            });
            serializer.a<TimePeriod2>(x =>
            {
                x.WithTypeName("CT_TimelineCacheTimePeriod");

                x.b(e => e.c).a("startDate");
                x.b(e => e.d).a("endDate");
            });
            serializer.a<TimelineCache.PivotFilter>(x =>
            {
                x.WithTypeName("CT_TimelinePivotFilter");

                x.b(e => e.e).a("useWholeDay");
                x.c(e => e.f).a("fld").WithRoutes(e =>
                {
                    e.Route(JTokenType.Integer).b(e => e.c);
                    e.Route(JTokenType.String).b(e => e.d);
                });
                x.c(e => e.g).a("id").WithRoutes(e =>
                {
                    e.Route(JTokenType.Integer).b(e => e.c);
                    e.Route(JTokenType.String).b(e => e.d);
                });

                x.c(e => e.h).a("autoFilter");
            });
            serializer.a<TimelineCache.AutoFilter>(x =>
            {
                x.WithTypeName("CT_TimelineCacheAutoFilter");

                x.b(e => e.c).a("ref");
                x.c(e => e.d).a("filterColumn");
            });
            serializer.a<TimelineCache.FilterColumn>(x =>
            {
                x.WithTypeName("CT_TimelineCacheFilterColumn");

                x.c(e => e.d).a("colId").WithRoutes(e =>
                {
                    e.Route(JTokenType.Integer).b(e => e.c);
                    e.Route(JTokenType.String).b(e => e.d);
                });

                x.c(e => e.e).a("dynamicFilter");
                x.c(e => e.f).a("customFilters");
            });
            serializer.a<TimelineCache.DynamicFilter>(x =>
            {
                x.WithTypeName("CT_TimelineCacheDynamicFilter");

                x.b(e => e.d).a("type");
                x.c(e => e.e).a("val").WithRoutes(e =>
                {
                    e.Route(JTokenType.Integer).b(e => e.c);
                    e.Route(JTokenType.String).b(e => e.d);
                });
                x.c(e => e.f).a("maxVal").WithRoutes(e =>
                {
                    e.Route(JTokenType.Integer).b(e => e.c);
                    e.Route(JTokenType.String).b(e => e.d);
                });
            });
            serializer.a<TimelineCache.CustomFilters>(x =>
            {
                x.WithTypeName("CT_TimelineCacheCustomFilters");

                x.b(e => e.c).a("and");
                x.g(e => e.d).a("customFilter");
            });
            serializer.a<TimelineCache.CustomFilter>(x =>
            {
                x.WithTypeName("CT_TimelineCacheCustomFilter");

                x.c(e => e.c).a("val").WithRoutes(e =>
                {
                    e.Route(JTokenType.Integer).b(e => e.c);
                    e.Route(JTokenType.String).b(e => e.d);
                });
                x.b(e => e.d).a("operator");
            });
        }
    }
}
#endif
