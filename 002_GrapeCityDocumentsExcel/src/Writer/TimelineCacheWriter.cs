/*
 * Writes one SlicerCache4 out as a timeline cache part. WriteContent wraps the result of
 * BuildDefinition in a TimelineCacheRoot inside a TimelineCachePart and saves it. BuildDefinition
 * first calls ApplyPivotFilter on the cache. It then builds the pivot table list from Items, the
 * state from Filter and the pivot filter from Settings, each through a chain of Build methods.
 * Each of those methods returns null for null input, so a missing branch of the source model
 * leaves that element null.
 */
namespace GrapeCity.Documents.Excel.Writer
{
	

	using System;

	using System.Collections.Generic;

	using System.Linq;

	using GrapeCity.Documents.Excel;

	internal class TimelineCacheWriter : ExportPart
	{
		
		/// <summary>
		/// May be null, and then BuildDefinition returns null and the root has no definition.
		/// </summary>
		private SlicerCache4 timelineCache;
		

		
		public TimelineCacheWriter(string name,SlicerCache4 timelineCache):base(name)
		
		{
			
			this.timelineCache=timelineCache;
			
			
		}
		
		public override bool IsStandalone{get{return true;}}
		

		
		public override void WriteContent(System.IO.Stream stream)
		
		{
			
			new GrapeCity.Documents.Excel.AutoIo.TimelineCachePart(){Root=new GrapeCity.Documents.Excel.AutoIo.TimelineCache.TimelineCacheRoot(){TimelineCacheDefinition=this.BuildDefinition(this.timelineCache)}}.Save(stream);
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.TimelineCache.TimelineCacheDefinition BuildDefinition(SlicerCache4 cache)
		
		{
			
			if(cache==null)
			
			{
				
				return null;
				
				
			}
			
			// ApplyPivotFilter runs before any property is read, so Items, Filter and Settings are
			// all read after that call.
			cache.ApplyPivotFilter();
			
			// Both a null and an empty Items list give null PivotTables, never an empty list.
			return new GrapeCity.Documents.Excel.AutoIo.TimelineCache.TimelineCacheDefinition()
			
			{Name=cache.FieldName,SourceName=cache.PivotFieldName,PivotTables=(cache.Items==null||cache.Items.Count==0)?null:this.BuildPivotTables(cache.Items),State=this.BuildState(cache.Filter),PivotFilter=BuildPivotFilter(cache.Settings,cache)};
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.TimelineCache.PivotTableList BuildPivotTables(List<PivotFieldItem> items)
		
		{
			
			if(items==null)
			
			{
				
				return null;
				
				
			}
			
			// Output order follows items, and a null item becomes a null PivotTableRef entry.
			return new GrapeCity.Documents.Excel.AutoIo.TimelineCache.PivotTableList(){Items=items.Select((PivotFieldItem item)=>this.BuildPivotTable(item)).ToList()};
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.TimelineCache.PivotTableRef BuildPivotTable(PivotFieldItem item)
		
		{
			
			if(item==null)
			
			{
				
				return null;
				
				
			}
			
			return new GrapeCity.Documents.Excel.AutoIo.TimelineCache.PivotTableRef()
			
			{TabId=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromInt(item.Index),
					
				Name=item.ItemName};
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.TimelineCache.TimelineCacheState BuildState(SlicerFilter filter)
		
		{
			
			if(filter==null)
			
			{
				
				return null;
				
				
			}
			
			// Each state field is filled from a SlicerFilter property as listed. FilterType is
			// written as the enum member's name through ToString.
			return new GrapeCity.Documents.Excel.AutoIo.TimelineCache.TimelineCacheState()
			
			{MinimalRefreshVersion=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromInt(filter.TopCount),
					
				LastRefreshVersion=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromInt(filter.Rank),
					
				PivotCacheId=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromInt(filter.Limit),
					
				SingleRangeFilterState=GrapeCity.Documents.Excel.BoolAttribute.FromBool(filter.IsActive,"1"),
					
				FilterType=filter.FilterType.ToString(),
					
				Selection=this.BuildPeriod(filter.ValueRange),
					
				Bounds=this.BuildPeriod(filter.DynamicRange)};
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.TimelineCache.TimePeriod2 BuildPeriod(DateRange range)
		
		{
			
			if(range==null)
			
			{
				
				return null;
				
				
			}
			
			// Start and End use the invariant culture and whole seconds, so a time of 10:04:03.5
			// is written as 10:04:03 and the fraction is dropped, not rounded.
			return new GrapeCity.Documents.Excel.AutoIo.TimelineCache.TimePeriod2()
			
			{StartDate=range.Start.ToString("yyyy-MM-ddTHH:mm:ss",System.Globalization.CultureInfo.InvariantCulture),
					
				EndDate=range.End.ToString("yyyy-MM-ddTHH:mm:ss",System.Globalization.CultureInfo.InvariantCulture)};
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.TimelineCache.PivotFilter BuildPivotFilter(SlicerDisplaySettings settings,SlicerCache4 cache)
		
		{
			
			if(settings==null)
			
			{
				
				return null;
				
				
			}
			
			// BuildDefinition passes cache.Settings as settings, so the
			// cache.Settings?.SourceFilter read below comes from that same object.
			return new GrapeCity.Documents.Excel.AutoIo.TimelineCache.PivotFilter()
			
			{UseWholeDay=GrapeCity.Documents.Excel.BoolAttribute.FromBool(settings.ShowNoData,"1"),
					
				Fld=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromInt(settings.ItemIndex),
					
				Id=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromInt(settings.SortOrder),
					
				AutoFilter=BuildAutoFilter(cache.Settings?.SourceFilter)};
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.TimelineCache.AutoFilter BuildAutoFilter(AutoFilterColumn filter)
		
		{
			
			if(filter==null)
			
			{
				
				return null;
				
				
			}
			
			// Only the first entry of filter.Items is written and any further entries are ignored.
			// A null or empty Items list gives a null Column.
			return new GrapeCity.Documents.Excel.AutoIo.TimelineCache.AutoFilter()
			
			{Ref=filter.Range.ToString(),
					
				Column=(filter.Items!=null&&filter.Items.Count!=0)?BuildFilterColumn(filter.Items[0]):null};
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.TimelineCache.FilterColumn BuildFilterColumn(FilterColumn column)
		
		{
			
			if(column==null)
			
			{
				
				return null;
				
				
			}
			
			// The filter's runtime type picks the branch: a DynamicFilter fills only Dynamic, a
			// CustomFilter fills only Custom, and any other type leaves both null.
			return new GrapeCity.Documents.Excel.AutoIo.TimelineCache.FilterColumn()
			
			{ColumnId=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromInt(column.ColumnIndex),
					
				Dynamic=(column.Filter is DynamicFilter)?BuildDynamicFilter(column.Filter as DynamicFilter):null,
					
				Custom=(column.Filter is CustomFilter)?BuildCustomFilters(column.Filter as CustomFilter):null};
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.TimelineCache.DynamicFilter BuildDynamicFilter(DynamicFilter filter)
		
		{
			
			if(filter==null)
			
			{
				
				return null;
				
				
			}
			
			// Both values pass through Convert.ToInt32, which rounds a double to even, so 2.5
			// becomes 2 and 3.5 becomes 4. A value outside the Int32 range throws
			// OverflowException.
			return new GrapeCity.Documents.Excel.AutoIo.TimelineCache.DynamicFilter()
			
			{Type=filter.DynamicType.ToString(),
					
				MaxValue=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromInt(System.Convert.ToInt32(filter.ToValue)),
					
				Value=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromInt(System.Convert.ToInt32(filter.FromValue))};
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.TimelineCache.CustomFilters BuildCustomFilters(CustomFilter filter)
		
		{
			
			if(filter==null)
			
			{
				
				return null;
				
				
			}
			
			// And is always left null. One CustomFilter is built per condition, in condition
			// order.
			return new GrapeCity.Documents.Excel.AutoIo.TimelineCache.CustomFilters()
			
			{And=null,CustomFilter=filter.Conditions.Select((FilterCondition condition)=>this.BuildCustomFilter(condition)).ToList()};
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.TimelineCache.CustomFilter BuildCustomFilter(FilterCondition condition)
		
		{
			
			if(condition==null)
			
			{
				
				return null;
				
				
			}
			
			// Value is converted with Convert.ToInt32, so it rounds the same way as in
			// BuildDynamicFilter. Operator is written as the enum member's name.
			return new GrapeCity.Documents.Excel.AutoIo.TimelineCache.CustomFilter()
			
			{Value=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromInt(System.Convert.ToInt32(condition.Value)),
					
				Operator=condition.Operator.ToString()};
			
			
		}
		

	}
	
}
