/*
 * Writes a worksheet's threaded comments as a tree of objects, arrays and properties, using a
 * writer from XmlWriterFactory. WriteContent opens the writer over the stream and WriteComments
 * writes the root object with a single flat threadedComment array. WriteComment then writes one
 * entry per comment. Replies are not nested: each reply follows its parent as a sibling in that
 * array. The writer is disposed when WriteContent's using block ends, so the whole tree must be
 * written inside it.
 */
namespace GrapeCity.Documents.Excel.Writer
{
	using System;


	using System.IO;

	using GrapeCity.Documents.Excel;

	internal class ThreadedCommentsWriter : ExportPart
	{
		
		private readonly Worksheet2 sheet;
		

		
		/// <summary>
		/// The part name is "threadedComment" followed by the index, so index 3 gives
		/// "threadedComment3".
		/// </summary>
		public ThreadedCommentsWriter(Worksheet2 sheet,int index):base("threadedComment"+index.ToString())
		
		{
			
			this.sheet=sheet;
			
			
		}
		
		public override bool IsStandalone{get{return true;}}
		

		
		public override void WriteContent(Stream stream)
		
		{
			
			using(var writer=XmlWriterFactory.CreateWriter(stream))
			
			{
				
				this.WriteComments(writer);
				
				
			}
			
			
		}
		
		private void WriteComments(JsonWriterBase writer)
		
		{
			
			// Each BeginObject or BeginArray here is closed in reverse order at the end of the
			// method, and the calls must stay balanced.
			writer.BeginObject();
			
			writer.WritePropertyName2("ThreadedComments");
			
			writer.BeginObject();
			
			// The r_ property carries the integer pair written just below, and its values are
			// passed as they are.
			writer.WritePropertyName2("r_");
			
			writer.BeginArray();
			
			writer.WriteInt(71);
			
			writer.WriteInt(43);
			
			writer.EndArray();
			
			writer.WritePropertyName2("threadedComment");
			
			writer.BeginArray();
			
			// Comments are read from the sheet's Sparklines.Comments. For a comment with two
			// replies the array gets three entries in this order: the comment, reply 1, reply 2.
			foreach(var comment in this.sheet.Sparklines.Comments)
			
			{
				
				this.WriteComment(writer,comment);
				
				// Null or empty Replies add nothing after the comment.
				if(comment.Replies!=null&&comment.Replies.Count>0)
				
				{
					
					foreach(var reply in comment.Replies.Items)
					
					{
						
						this.WriteComment(writer,reply);
						
						
					}
					
					
				}
				
				
			}
			
			writer.EndArray();
			
			writer.EndObject();
			
			writer.EndObject();
			
			
		}
		
		private void WriteComment(JsonWriterBase writer,CommentThread comment)
		
		{
			
			writer.BeginObject();
			
			// The row is zero-based and gets 1 added, and the column index is turned into a column
			// name, giving a column-name-then-row-number reference.
			var reference=CellReferenceHelper.ColumnIndexToName(comment.Anchor.Column)+(comment.Anchor.Row+1).ToString();
			
			writer.WriteStringProperty("ref",reference);
			
			// A default DateTime counts as no timestamp, and then dT is left out. The invariant
			// culture keeps the format fixed, and "ff" keeps hundredths, so a time of 10:04:03.5
			// is written as 10:04:03.50.
			if(comment.Timestamp!=default(DateTime))
			
			writer.WriteStringProperty("dT",comment.Timestamp.ToString("yyyy-MM-dd'T'HH:mm:ss.ff",System.Globalization.CultureInfo.InvariantCulture));
			
			if(!String.IsNullOrEmpty(comment.Author))
			
			writer.WriteStringProperty("personId",comment.Author);
			
			// Ids are wrapped in braces, so an Id of abc is written as {abc}. The parentId and
			// mentionId values below are wrapped the same way.
			if(!String.IsNullOrEmpty(comment.Id))
			
			writer.WriteStringProperty("id","{"+comment.Id+"}");
			
			if(!String.IsNullOrEmpty(comment.Title))
			
			writer.WriteStringProperty("parentId","{"+comment.Title+"}");
			
			// done appears only for resolved comments. An unresolved comment has no done property
			// at all.
			if(comment.IsResolved)
			
			writer.WriteStringProperty("done","1");
			
			var text=comment.Text;
			
			// Null or empty text leaves out the whole text object.
			if(!String.IsNullOrEmpty(text))
			
			{
				
				writer.WritePropertyName2("text");
				
				writer.BeginObject();
				
				writer.WriteStringProperty("v_",text);
				
				writer.EndObject();
				
				
			}
			
			var mentions=comment.Mentions;
			
			if(mentions!=null&&mentions.Count>0)
			
			{
				
				writer.WritePropertyName2("mentions");
				
				writer.BeginObject();
				
				writer.WritePropertyName2("mention");
				
				writer.BeginArray();
				
				foreach(var mention in mentions)
				
				{
					
					writer.BeginObject();
					
					if(!String.IsNullOrEmpty(mention.Name))
					
					writer.WriteStringProperty("mentionpersonId",mention.Name);
					
					if(!String.IsNullOrEmpty(mention.Id))
					
					writer.WriteStringProperty("mentionId","{"+mention.Id+"}");
					
					// startIndex and length are written for every mention, even when both its name
					// and id are empty.
					writer.WriteIntProperty("startIndex",mention.Start);
					
					writer.WriteIntProperty("length",mention.Length);
					
					writer.EndObject();
					
					
				}
				
				writer.EndArray();
				
				writer.EndObject();
				
				
			}
			
			var links=comment.Links;
			
			// The extLst block is written only when there is at least one link. It carries
			// comment.Metadata as the checkSum value and then one hyperlink object per link.
			if(links!=null&&links.Count>0)
			
			{
				
				writer.WritePropertyName2("extLst");
				
				writer.BeginObject();
				
				writer.WritePropertyName2("ext");
				
				writer.BeginObject();
				
				writer.WritePropertyName2("r_");
				
				writer.BeginArray();
				
				writer.WriteInt(72);
				
				writer.WriteInt(73);
				
				writer.EndArray();
				
				writer.WriteStringProperty("ns_","x:");
				
				writer.WritePropertyName2("checkSum");
				
				writer.BeginObject();
				
				writer.WriteStringProperty("ns_","xltc2:");
				
				writer.WriteStringProperty("v_",comment.Metadata);
				
				writer.EndObject();
				
				writer.WritePropertyName2("hyperlink");
				
				writer.BeginArray();
				
				foreach(var link in links)
				
				{
					
					writer.BeginObject();
					
					// The url is skipped for empty link text, but startIndex, length and ns_ are
					// still written for that link.
					if(!String.IsNullOrEmpty(link.Text))
					
					writer.WriteStringProperty("url",link.Text);
					
					writer.WriteIntProperty("startIndex",link.Start);
					
					writer.WriteIntProperty("length",link.Length);
					
					writer.WriteStringProperty("ns_","xltc2:");
					
					writer.EndObject();
					
					
				}
				
				writer.EndArray();
				
				writer.EndObject();
				
				writer.EndObject();
				
				
			}
			
			writer.EndObject();
			
			
		}
		
		
	}
	
}
