/*
 * Writes a list of Slicer3 objects out as a slicer part. WriteContent builds a SlicerList with
 * BuildSlicerList, wraps it in a SlicersRoot inside a SlicerPart and saves that to the stream.
 * BuildSlicerList makes one SlicerItem per slicer through BuildSlicer and keeps the input order.
 */
namespace GrapeCity.Documents.Excel.Writer
{
	

	internal class SlicerCacheWriter : ExportPart
	{
		
		/// <summary>
		/// Stores the list reference passed to the constructor. It may be null, and then the root
		/// gets no slicer list.
		/// </summary>
		private System.Collections.Generic.List<Slicer3> slicers;
		

		
		public SlicerCacheWriter(string name,System.Collections.Generic.List<Slicer3> slicers):base(name)
		
		{
			
			this.slicers=slicers;
			
			
		}
		
		public override bool IsStandalone{get{return true;}}
		

		
		public override void WriteContent(System.IO.Stream stream)
		
		{
			
			new GrapeCity.Documents.Excel.AutoIo.SlicerPart(){Root=new GrapeCity.Documents.Excel.AutoIo.Slicer.SlicersRoot(){Slicers=this.BuildSlicerList(this.slicers)}}.Save(stream);
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.Slicer.SlicerList BuildSlicerList(System.Collections.Generic.List<Slicer3> slicers)
		
		{
			
			// A null list gives a null SlicerList, not an empty one. An empty list gives a
			// SlicerList with zero items.
			if(slicers==null)
			
			{
				
				return null;
				
				
			}
			
			System.Collections.Generic.List<GrapeCity.Documents.Excel.AutoIo.Slicer.SlicerItem> items=new System.Collections.Generic.List<GrapeCity.Documents.Excel.AutoIo.Slicer.SlicerItem>();
			
			foreach(Slicer3 slicer in slicers)
			
			{
				
				// Null entries are not skipped. BuildSlicer returns null for them and that null is
				// added, so the item count equals the input count.
				items.Add(this.BuildSlicer(slicer));
				
				
			}
			
			return new GrapeCity.Documents.Excel.AutoIo.Slicer.SlicerList(){Items=items};
			
			
		}
		
		private GrapeCity.Documents.Excel.AutoIo.Slicer.SlicerItem BuildSlicer(Slicer3 slicer)
		
		{
			
			if(slicer==null)
			
			{
				
				return null;
				
				
			}
			
			// Options is created for every slicer with ShowHeader set to a non-null bool?, so a
			// false ShowHeader is stored as false rather than left unset.
			return new GrapeCity.Documents.Excel.AutoIo.Slicer.SlicerItem()
			
			{Name=slicer.Name,Cache=slicer.CacheName,Caption=slicer.Caption,Level=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromInt(slicer.Level),Visible=GrapeCity.Documents.Excel.BoolAttribute.FromBool(slicer.Visible,"1"),Style=slicer.StyleName,Selected=GrapeCity.Documents.Excel.BoolAttribute.FromBool(slicer.IsSelected,"0"),Id=GrapeCity.Documents.Excel.AutoIo.ElementModel.FromId(slicer.Id),Options=new GrapeCity.Documents.Excel.AutoIo.Slicer.SlicerOptions(){ShowHeader=new bool?(slicer.ShowHeader)}};
			
			
		}
		
		
	}
	
}
