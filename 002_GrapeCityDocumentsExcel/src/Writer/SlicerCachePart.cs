/*
 * Serializes one slicer cache definition to a stream through SlicerCacheSerializer. WriteContent
 * wraps the definition built from the constructor's cache in a root element, and CreateDefinition
 * then fans out into pivot table sources, tabular sort data taken from the sort state, and an
 * extension list. Each builder returns null for a null input, so a missing piece of the cache
 * becomes a missing element in the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GrapeCity.Documents.Excel.AutoIo.SlicerCache;
using GrapeCity.Documents.Excel.AutoIo;

namespace GrapeCity.Documents.Excel.Writer
{
    internal class SlicerCachePart : ExportPart
    {
        private SlicerCache3 slicerCache;
        /// <summary>
        /// The name is passed to the base part; the cache is read when WriteContent builds the
        /// tree.
        /// </summary>
        public SlicerCachePart(string name, SlicerCache3 slicerCache)
            : base(name)
        {
            this.slicerCache = slicerCache;
        }

        public override bool IsStreamBased
        {
            get
            {
                return true;
            }
        }

        public override void WriteContent(Stream stream)
        {
            new AutoIo.SlicerCacheSerializer()
            {
                Root = new AutoIo.SlicerCache.SlicerCacheRootElement()
                {
                    Definition = CreateDefinition(this.slicerCache)
                },
            }.Save(stream);
        }

        SlicerCacheDefinitionElement CreateDefinition(SlicerCache3 cache)
        {
            if (cache == null)
                return null;

            return new SlicerCacheDefinitionElement()
            {
                Name = cache.Name,
                SourceName = cache.SourceName,
                PivotTables = cache.Sources == null || cache.Sources.Count == 0 ? null : CreatePivotTables(cache.Sources),
                Data = CreateData(cache.SortState),
                ExtensionList = CreateExtensionList(cache),
            };
        }

        SlicerCachePivotTablesElement CreatePivotTables(List<SlicerCacheSource> sources)
        {
            if (sources == null)
                return null;

            return new SlicerCachePivotTablesElement()
            {
                Items = sources.Select(CreatePivotTable).ToList(),
            };
        }

        SlicerCachePivotTableElement CreatePivotTable(SlicerCacheSource source)
        {
            if (source == null)
                return null;

            return new SlicerCachePivotTableElement()
            {
                // tabId
                TabId = ElementModel.FromInt(source.SheetId),

                // name
                Name = source.TableName,
            };
        }

        SlicerCacheDataElement CreateData(SlicerSortState sortState)
        {
            if (sortState == null)
                return null;

            return new SlicerCacheDataElement()
            {
                Tabular = CreateTabular(sortState),
            };
        }


        TabularSlicerCacheElement CreateTabular(SlicerSortState sortState)
        {
            if (sortState == null)
                return null;

            // Sort state fields are mapped onto attributes as they stand; enum values are written
            // as their names in camel case.
            return new TabularSlicerCacheElement()
            {
                PivotCacheId = ElementModel.FromInt(sortState.SourceColumnIndex),

                SortOrder = VisibilityConverter.ToCamelCase(sortState.Order.ToString()),

                CustomListSort = BoolAttribute.FromBool(sortState.ShowAllItems, "1"),

                ShowMissing = BoolAttribute.FromBool(sortState.ShowMissingItems, "1"),

                CrossFilter = VisibilityConverter.ToCamelCase(sortState.SortKind.ToString()),

                Items = CreateItems(sortState.SortItems),
            };
        }

        TabularItemsElement CreateItems(List<SlicerSortItem> items)
        {
            if (items == null)
                return null;

            return new TabularItemsElement()
            {
                // count
                Count = ElementModel.FromInt(items.Count),

                Items = items.Select(CreateItem).ToList(),
            };
        }

        TabularItemElement CreateItem(SlicerSortItem item)
        {
            if (item == null)
                return null;

            return new TabularItemElement()
            {
                Index = ElementModel.FromInt(item.ItemIndex),

                Selected = BoolAttribute.FromBool(item.Descending, "0"),

                NoData = BoolAttribute.FromBool(item.IsHidden, "0"),
            };
        }

        SlicerCacheExtListElement CreateExtensionList(SlicerCache3 cache)
        {
            if (cache == null)
                return null;

            return new SlicerCacheExtListElement()
            {
                Extensions = cache.Filter != null || cache.IsFiltered ? CreateExtensions(cache) : null
            };
        }

        List<SlicerCacheExtElement> CreateExtensions(SlicerCache3 cache)
        {
            if (cache == null)
                return null;

            var childs = new List<SlicerCacheExtElement>();

            // The table slicer extension is added before the hide-items extension, so when both
            // apply the list holds two elements in that order.
            if (cache.Filter != null)
                childs.Add(new SlicerCacheExtElement()
                {
                    TableSlicerCache = CreateTableSlicerCache(cache.Filter)
                });

            if (slicerCache.IsFiltered)
                childs.Add(new SlicerCacheExtElement()
                {
                    HideItemsWithNoData = CreateHideItemsWithNoData(cache)
                });

            return childs;
        }

        TableSlicerCacheElement CreateTableSlicerCache(SlicerCacheFilter filter)
        {
            if (filter == null)
                return null;

            // Table and column ids are written as their ToString text; CrossFilter is null when
            // the filter has no name.
            return new TableSlicerCacheElement()
            {
                TableId = new ElementModel()
                {
                    Value = filter.TableIndex.ToString(),
                },
                Column = new ElementModel()
                {
                    Value = filter.ColumnId.ToString(),
                },

                SortOrder = VisibilityConverter.ToCamelCase(filter.SortOrder.ToString()),
                CrossFilter = filter.FilterName?.ToString(),
            };
        }

        HideItemsWithNoDataElement CreateHideItemsWithNoData(object cache)
        {
            if (cache == null)
                return null;

            // The element has no content; only its presence is written.
            return new HideItemsWithNoDataElement()
            {
            };
        }
    }
}
