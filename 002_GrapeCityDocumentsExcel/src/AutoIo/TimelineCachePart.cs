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
            serializer.b.Add(new ChartRelation());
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
                x.f("CT_TimelineCacheDefinition");

                x.b(e => e.f).a("name");
                x.b(e => e.g).a("sourceName");
                x.c(e => e.h).a("pivotTables");
                x.c(e => e.i).a("state");
                x.c(e => e.j).a("timelinePivotFilter");
            });
            serializer.a<PivotTableList>(x =>
            {
                x.f("CT_TimelineCachePivotTables");

                x.g(e => e.b).a("pivotTable");
            });
            serializer.a<PivotTableRef>(x =>
            {
                x.f("CT_TimelineCachePivotTable");

                x.c(e => e.c).a("tabId").f(e =>
                {
                    e.a(JTokenType.Integer).b(e => e.c);
                    e.a(JTokenType.String).b(e => e.d);
                });
                x.b(e => e.d).a("name");
            });
            serializer.a<TimelineCacheState>(x =>
            {
                x.f("CT_TimelineCacheState");

                x.c(e => e.h).a("minimalRefreshVersion").f(e =>
                {
                    e.a(JTokenType.Integer).b(e => e.c);
                    e.a(JTokenType.String).b(e => e.d);
                });
                x.c(e => e.i).a("lastRefreshVersion").f(e =>
                {
                    e.a(JTokenType.Integer).b(e => e.c);
                    e.a(JTokenType.String).b(e => e.d);
                });
                x.c(e => e.j).a("pivotCacheId").f(e =>
                {
                    e.a(JTokenType.Integer).b(e => e.c);
                    e.a(JTokenType.String).b(e => e.d);
                });
                x.b(e => e.k).a("singleRangeFilterState");
                x.b(e => e.l).a("filterType");

                x.c(e => e.m).a("selection");
                x.c(e => e.n).a("bounds");
            });
            serializer.a<TimePeriod2>(x =>
            {
                x.f("CT_TimelineCacheTimePeriod");

                x.b(e => e.c).a("startDate");
                x.b(e => e.d).a("endDate");
            });
            serializer.a<TimelineCache.PivotFilter>(x =>
            {
                x.f("CT_TimelinePivotFilter");

                x.b(e => e.e).a("useWholeDay");
                x.c(e => e.f).a("fld").f(e =>
                {
                    e.a(JTokenType.Integer).b(e => e.c);
                    e.a(JTokenType.String).b(e => e.d);
                });
                x.c(e => e.g).a("id").f(e =>
                {
                    e.a(JTokenType.Integer).b(e => e.c);
                    e.a(JTokenType.String).b(e => e.d);
                });

                x.c(e => e.h).a("autoFilter");
            });
            serializer.a<TimelineCache.AutoFilter>(x =>
            {
                x.f("CT_TimelineCacheAutoFilter");

                x.b(e => e.c).a("ref");
                x.c(e => e.d).a("filterColumn");
            });
            serializer.a<TimelineCache.FilterColumn>(x =>
            {
                x.f("CT_TimelineCacheFilterColumn");

                x.c(e => e.d).a("colId").f(e =>
                {
                    e.a(JTokenType.Integer).b(e => e.c);
                    e.a(JTokenType.String).b(e => e.d);
                });

                x.c(e => e.e).a("dynamicFilter");
                x.c(e => e.f).a("customFilters");
            });
            serializer.a<TimelineCache.DynamicFilter>(x =>
            {
                x.f("CT_TimelineCacheDynamicFilter");

                x.b(e => e.d).a("type");
                x.c(e => e.e).a("val").f(e =>
                {
                    e.a(JTokenType.Integer).b(e => e.c);
                    e.a(JTokenType.String).b(e => e.d);
                });
                x.c(e => e.f).a("maxVal").f(e =>
                {
                    e.a(JTokenType.Integer).b(e => e.c);
                    e.a(JTokenType.String).b(e => e.d);
                });
            });
            serializer.a<TimelineCache.CustomFilters>(x =>
            {
                x.f("CT_TimelineCacheCustomFilters");

                x.b(e => e.c).a("and");
                x.g(e => e.d).a("customFilter");
            });
            serializer.a<TimelineCache.CustomFilter>(x =>
            {
                x.f("CT_TimelineCacheCustomFilter");

                x.c(e => e.c).a("val").f(e =>
                {
                    e.a(JTokenType.Integer).b(e => e.c);
                    e.a(JTokenType.String).b(e => e.d);
                });
                x.b(e => e.d).a("operator");
            });
        }
    }
}
#endif
