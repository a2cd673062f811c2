/*
 * Two JSON part readers, each built on JsonConverterBase. SlicerReader loads a SlicerPart from the
 * stream and appends one Slicer3 per non-null item to the sheet's Outlines.qa. SlicerCacheReader
 * loads a SlicerCacheSerializer and builds one SlicerCache3 from its definition: the pivot table
 * sources, the tabular sort state and items, and the table filter taken from the extensions. It
 * then adds that cache to the workbook's Charts.pv. Both readers stop without adding anything when
 * the root or the list they need is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.SlicerCache;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads a sheet's slicers part of a workbook kept as JSON (slicers/slicerN.json, the Slicer
    /// part) into the sheet's slicers, in the part's order: the inverse of SlicerCacheWriter
    /// (name, cache name, caption, level, visibility, style, selection, id, header).
    /// </summary>
    internal class SlicerReader : JsonConverterBase
    {
        /// <summary>
        /// The sheet whose Outlines.qa receives the slicers; it is fixed at construction.
        /// </summary>
        private readonly Worksheet2 worksheet;

        public SlicerReader(Worksheet2 worksheet)
        {
            this.worksheet = worksheet;
        }

        public override void Read(Stream stream)
        {
            SlicerPart part = new SlicerPart();
            part.Load(stream);
            // The null-conditional chain makes a part with no root, no slicers element or no item
            // list add nothing.
            List<AutoIo.Slicer.SlicerItem> items = part.Root?.Slicers?.Items;
            if (items == null)
            {
                return;
            }
            foreach (AutoIo.Slicer.SlicerItem item in items)
            {
                // Null entries in the list are skipped, so the slicers keep the order of the
                // non-null items.
                if (item != null)
                {
                    this.worksheet.Outlines.qa.Add(CreateSlicer(item));
                }
            }
        }

        private static Slicer3 CreateSlicer(AutoIo.Slicer.SlicerItem item)
        {
            // Missing values take defaults here: a Level of 1, an Id of 0, and a ShowHeader of
            // true when either Options or its ShowHeader is absent. Visible and IsSelected pass
            // true and false respectively to ParseFlag.
            return new Slicer3
            {
                Name = item.Name,
                CacheName = item.Cache,
                Caption = item.Caption,
                Level = item.Level == null ? 1 : ElementModel.ToInt(item.Level),
                Visible = BoolAttribute.ParseFlag(item.Visible, true),
                StyleName = item.Style,
                IsSelected = BoolAttribute.ParseFlag(item.Selected, false),
                Id = item.Id == null ? 0 : ElementModel.ToInt(item.Id),
                ShowHeader = item.Options?.ShowHeader ?? true,
            };
        }
    }

    /// <summary>
    /// Reads a slicer cache part of a workbook kept as JSON (slicerCaches/slicerCacheN.json, the
    /// SlicerCache part) into the workbook's slicer caches: the inverse of SlicerCachePart (name
    /// and source name, the pivot tables it serves, its tabular data and items, a table's slicer
    /// cache and whether items without data are hidden).
    /// </summary>
    internal class SlicerCacheReader : JsonConverterBase
    {
        /// <summary>
        /// The workbook that owns the cache and whose Charts.pv receives it.
        /// </summary>
        private readonly SpreadsheetDocument workbook;

        public SlicerCacheReader(SpreadsheetDocument workbook)
        {
            this.workbook = workbook;
        }

        public override void Read(Stream stream)
        {
            SlicerCacheSerializer part = new SlicerCacheSerializer();
            part.Load(stream);
            // Without a definition nothing is added to the workbook, not even an empty cache.
            SlicerCacheDefinitionElement definition = part.Root?.Definition;
            if (definition == null)
            {
                return;
            }
            SlicerCache3 cache = new SlicerCache3(this.workbook)
            {
                Name = definition.Name,
                SourceName = definition.SourceName,
            };
            // Sources becomes a list whenever the item list exists, so an empty list gives empty
            // Sources rather than null; null tables are skipped.
            if (definition.PivotTables?.Items != null)
            {
                cache.Sources = new List<SlicerCacheSource>();
                foreach (SlicerCachePivotTableElement table in definition.PivotTables.Items)
                {
                    if (table != null)
                    {
                        // A missing tabId gives a SheetId of -1.
                        cache.Sources.Add(new SlicerCacheSource { SheetId = table.TabId == null ? -1 : ElementModel.ToInt(table.TabId), TableName = table.Name });
                    }
                }
            }
            TabularSlicerCacheElement tabular = definition.Data?.Tabular;
            if (tabular != null)
            {
                // pivotCacheId is passed to ElementModel.ToInt as it stands. The other members use
                // the same fallbacks as the XML reader: Ascending, true, true and
                // ShowItemsWithDataAtTop.
                cache.SortState = new SlicerSortState
                {
                    SourceColumnIndex = ElementModel.ToInt(tabular.PivotCacheId),
                    Order = ParseEnum(tabular.SortOrder, SlicerSortOrder.Ascending),
                    ShowAllItems = BoolAttribute.ParseFlag(tabular.CustomListSort, true),
                    ShowMissingItems = BoolAttribute.ParseFlag(tabular.ShowMissing, true),
                    SortKind = ParseEnum(tabular.CrossFilter, SlicerSortOrderKind.ShowItemsWithDataAtTop),
                };
                if (tabular.Items?.Items != null)
                {
                    foreach (TabularItemElement item in tabular.Items.Items)
                    {
                        if (item != null)
                        {
                            // A missing index gives -1. The Selected and NoData flags fill
                            // Descending and IsHidden respectively, and both default to false.
                            cache.SortState.SortItems.Add(new SlicerSortItem
                            {
                                ItemIndex = item.Index == null ? -1 : ElementModel.ToInt(item.Index),
                                Descending = BoolAttribute.ParseFlag(item.Selected, false),
                                IsHidden = BoolAttribute.ParseFlag(item.NoData, false),
                            });
                        }
                    }
                }
            }
            // Every extension is examined. A later TableSlicerCache replaces the filter of an
            // earlier one, and any HideItemsWithNoData sets IsFiltered.
            if (definition.ExtensionList?.Extensions != null)
            {
                foreach (SlicerCacheExtElement extension in definition.ExtensionList.Extensions)
                {
                    if (extension?.TableSlicerCache != null)
                    {
                        TableSlicerCacheElement table = extension.TableSlicerCache;
                        cache.Filter = new SlicerCacheFilter
                        {
                            TableIndex = table.TableId == null ? -1 : ElementModel.ToInt(table.TableId),
                            ColumnId = table.Column == null ? -1 : ElementModel.ToInt(table.Column),
                            SortOrder = ParseEnum(table.SortOrder, SlicerSortOrder.Ascending),
                            FilterName = table.CrossFilter,
                        };
                    }
                    if (extension?.HideItemsWithNoData != null)
                    {
                        cache.IsFiltered = true;
                    }
                }
            }
            // The cache is added only after all its parts are filled in.
            this.workbook.Charts.pv.Add(cache);
        }

        private static T ParseEnum<T>(string text, T fallback) where T : struct
        {
            T value;
            // The match ignores case, and numeric text is accepted as well; null text gives the
            // fallback.
            return text != null && Enum.TryParse(text, true, out value) ? value : fallback;
        }
    }
}
