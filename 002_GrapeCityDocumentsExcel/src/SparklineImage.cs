/*
 * Describes an image by URL, source, base64 data or an id, plus draw type, size, alt text, clip
 * rectangle and alignment, and writes the values that are set into a JObject. Each nullable or
 * reference setting is left out of the JSON while unset, so a fresh instance produces only
 * drawType 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection.Metadata;

namespace GrapeCity.Documents.Excel{
	/// <summary>
	/// The attribute governs JsonSerializer output only; ToJsonObject builds its JObject by hand
	/// and makes its own null checks.
	/// </summary>
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	class SparklineImage : ImageBase
	{
		
		private string url;
		public string Url
		{
			get
			{
				return this.url;
			}
			set
			{
				this.url = value;
			}
		}
		
		private string imageBase64Data;
		public string ImageBase64Data
		{
			get
			{
				return this.imageBase64Data;
			}
			set
			{
				this.imageBase64Data = value;
			}
		}
		
		
		/// <summary>
		/// Plain int, so it defaults to 0 and is written as 0; only -1 keeps it out of the JSON.
		/// </summary>
		private int drawType;
		public int DrawType
		{
			get
			{
				return this.drawType;
			}
			set
			{
				this.drawType = value;
			}
		}
		
		
		private double? height;
		public double? Height
		{
			get
			{
				return this.height;
			}
			set
			{
				this.height = value;
			}
		}
		
		private double? width;
		public double? Width
		{
			get
			{
				return this.width;
			}
			set
			{
				this.width = value;
			}
		}
		
		private string altText;
		public string AltText
		{
			get
			{
				return this.altText;
			}
			set
			{
				this.altText = value;
			}
		}
		
		
		/// <summary>
		/// The clip and alignment values are nullable so that unset means omitted rather than
		/// written as 0.
		/// </summary>
		private int? clipY;
		public int? ClipY
		{
			get
			{
				return this.clipY;
			}
			set
			{
				this.clipY = value;
			}
		}
		
		private int? clipX;
		public int? ClipX
		{
			get
			{
				return this.clipX;
			}
			set
			{
				this.clipX = value;
			}
		}
		
		private int? clipWidth;
		public int? ClipWidth
		{
			get
			{
				return this.clipWidth;
			}
			set
			{
				this.clipWidth = value;
			}
		}
		
		private int? clipHeight;
		public int? ClipHeight
		{
			get
			{
				return this.clipHeight;
			}
			set
			{
				this.clipHeight = value;
			}
		}
		
		private int? vAlign;
		public int? VAlign
		{
			get
			{
				return this.vAlign;
			}
			set
			{
				this.vAlign = value;
			}
		}
		
		private int? hAlign;
		public int? HAlign
		{
			get
			{
				return this.hAlign;
			}
			set
			{
				this.hAlign = value;
			}
		}
		
		private string imageId;
		public string ImageId
		{
			get
			{
				return this.imageId;
			}
			set
			{
				this.imageId = value;
			}
		}
		
		private string src;
		public string Src
		{
			get
			{
				return this.src;
			}
			set
			{
				this.src = value;
			}
		}

		/// <summary>
		/// Keys are added in a fixed order and only for values that are set; each call builds a new
		/// object.
		/// </summary>
		public JObject ToJsonObject(){
			JObject jObject = new JObject();
			// An image id takes precedence over inline data: with both set, only "imageId" is
			// written and the base64 string is dropped.
			bool flag = this.ImageBase64Data != null && this.ImageId == null;
			if (flag)
			{
				jObject["imageBase64Data"] = this.ImageBase64Data;
			}
			bool flag2 = this.Url != null;
			if (flag2)
			{
				jObject["url"] = this.Url;
			}
			bool flag3 = this.Src != null;
			if (flag3)
			{
				jObject["src"] = this.Src;
			}
			// -1 marks no draw type; for example DrawType 3 writes 3, while DrawType -1 writes
			// nothing.
			bool flag4 = this.DrawType != -1;
			if (flag4)
			{
				jObject["drawType"] = this.DrawType;
			}
			bool flag5 = this.Height.HasValue;
			if (flag5)
			{
				// Reached only when Height has a value, so the nullable converts to a number
				// token, never to null.
				jObject["height"] = this.Height;
			}
			bool flag6 = this.Width.HasValue;
			if (flag6)
			{
				jObject["width"] = this.Width;
			}
			bool flag7 = this.AltText != null;
			if (flag7)
			{
				jObject["altText"] = this.AltText;
			}
			bool flag8 = this.ClipY.HasValue;
			if (flag8)
			{
				jObject["clipY"] = this.ClipY;
			}
			bool flag9 = this.ClipX.HasValue;
			if (flag9)
			{
				jObject["clipX"] = this.ClipX;
			}
			bool flag10 = this.ClipWidth.HasValue;
			if (flag10)
			{
				jObject["clipWidth"] = this.ClipWidth;
			}
			bool flag11 = this.ClipHeight.HasValue;
			if (flag11)
			{
				jObject["clipHeight"] = this.ClipHeight;
			}
			bool flag12 = this.VAlign.HasValue;
			if (flag12)
			{
				jObject["vAlign"] = this.VAlign;
			}
			bool flag13 = this.HAlign.HasValue;
			if (flag13)
			{
				jObject["hAlign"] = this.HAlign;
			}
			bool flag14 = this.ImageId != null;
			if (flag14)
			{
				jObject["imageId"] = this.ImageId;
			}
			return jObject;
		}
	}
}
