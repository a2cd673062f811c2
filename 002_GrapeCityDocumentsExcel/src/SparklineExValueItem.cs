/*
 * Pairs a name with an ImageBase value and writes them, together with a fixed type name, as a
 * three-key JSON entry, either as a JObject or as a compact string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection.Metadata;

namespace GrapeCity.Documents.Excel{
	class SparklineExValueItem: RawJsonBase
	{
		
		private string name;
		
		private ImageBase image;
		
		
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		public ImageBase Value
		{
			get
			{
				return this.image;
			}
			set
			{
				this.image = value;
			}
		}
	
		public SparklineExValueItem(string name, ImageBase image)
		{
			this.Value = image;
			this.Name = name;
			return;
		}
		
		/// <summary>
		/// Static, unlike the instance TypeName of CascadeSparklineItem, but it returns the same
		/// string.
		/// </summary>
		public static string TypeName
		{
			get
			{
				return "SparklineExValue";
			}
		}
		
		public JObject ToJsonObject()
		{
			// When Value is null the ToJsonObject call is skipped and null is passed for the
			// "value" key, so no exception is thrown.
			JObject result = new JObject
			{
				{
					"name",
					this.Name
				},
				{
					"value",
					this.Value?.ToJsonObject()
				},
				{
					"typeName",
					TypeName
				}
			};
			return result;
		}
		
		public string ToJsonString()
		{
			return this.ToJsonObject().ToString(Formatting.None, new JsonConverter[0]);
		}
	}
}
