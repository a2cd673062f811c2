/*
 * Writes a list of ShapeItem objects out as a timeline part. WriteContent puts the container from
 * BuildContainer into a TimelineCollection inside a TimelinePart and saves it. Each ShapeItem
 * becomes one TimelineItem, in input order, through BuildItem.
 */
namespace GrapeCity.Documents.Excel.Writer
{
	

	using System.Collections.Generic;

	using GrapeCity.Documents.Excel;

	internal class TimelinesWriter : ExportPart
	{
		
		/// <summary>
		/// May be null, and then BuildContainer returns null and the collection holds no container.
		/// </summary>
		private List<ShapeItem> timelines;
		

		
		public TimelinesWriter(string name,List<ShapeItem> timelines):base(name)
		
		{
			
			this.timelines=timelines;
			
			
		}
		
		public override bool IsStandalone{get{return true;}}
		

		
		public override void WriteContent(System.IO.Stream stream)
		
		{
			
			new GrapeCity.Documents.Excel.AutoIo.TimelinePart(){Root=new GrapeCity.Documents.Excel.AutoIo.Timeline.TimelineCollection(){Timelines=this.BuildContainer(this.timelines)}}.Save(stream);
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.Timeline.TimelineContainer BuildContainer(List<ShapeItem> timelines)
		
		{
			
			if(timelines==null)
			
			{
				
				return null;
				
				
			}
			
			List<GrapeCity.Documents.Excel.AutoIo.Timeline.TimelineItem> items=new List<GrapeCity.Documents.Excel.AutoIo.Timeline.TimelineItem>();
			
			foreach(var timeline in timelines)
			
			{
				
				// Null entries stay in the list as null items, so the output count matches the
				// input count.
				items.Add(this.BuildItem(timeline));
				
				
			}
			
			return new GrapeCity.Documents.Excel.AutoIo.Timeline.TimelineContainer(){Timeline=items};
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.Timeline.TimelineItem BuildItem(ShapeItem timeline)
		
		{
			
			if(timeline==null)
			
			{
				
				return null;
				
				
			}
			
			// ScrollPosition is set only when LastModified has a value, formatted in the invariant
			// culture to whole seconds. Otherwise it is null.
			return new GrapeCity.Documents.Excel.AutoIo.Timeline.TimelineItem()
			
			{Name=timeline.Name,
					
				Cache=timeline.Tag,
					
				Caption=timeline.Label,
					
				ShowHeader=GrapeCity.Documents.Excel.BoolAttribute.FromBool(timeline.Visible,"1"),
					
				ShowSelectionLabel=GrapeCity.Documents.Excel.BoolAttribute.FromBool(timeline.Locked,"1"),
					
				ShowTimeLevel=GrapeCity.Documents.Excel.BoolAttribute.FromBool(timeline.Printable,"1"),
					
				ShowHorizontalScrollbar=GrapeCity.Documents.Excel.BoolAttribute.FromBool(timeline.Selectable,"1"),
					
				Level=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromInt(timeline.Id),
					
				SelectionLevel=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromInt(timeline.ZIndex),
					
				Style=timeline.Comment,
					
				ScrollPosition=timeline.LastModified.HasValue?timeline.LastModified.GetValueOrDefault().ToString("yyyy-MM-ddTHH:mm:ss",System.Globalization.CultureInfo.InvariantCulture):null};
			
			
		}
		
		
	}
	
}
