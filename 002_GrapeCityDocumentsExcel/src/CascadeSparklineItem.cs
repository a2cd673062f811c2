/*
 * Wraps a CascadeSparkline in a named entry whose JSON has three keys: the name "CASCADESPARKLINE"
 * set by the constructor, the sparkline's own JObject as the value, and the constant type name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection.Metadata;

namespace GrapeCity.Documents.Excel{
	class CascadeSparklineItem:RawJsonBase
	{
		
		private string name;
		
		
		#nullable disable
		private CascadeSparkline cascade;
			
		
		private const string SparklineExValueTypeName = "SparklineExValue";
		public CascadeSparklineItem(CascadeSparkline cascade)
		{
			this.cascade = cascade;
			this.Name = "CASCADESPARKLINE";
			return;
		}
		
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
		public CascadeSparkline Cascade
		{
			get
			{
				return this.cascade;
			}
			set
			{
				this.cascade = value;
			}
		}
		public string TypeName
		{
			get
			{
				return SparklineExValueTypeName;
			}
		}
		
		/// <summary>
		/// Cascade is dereferenced without a null check, so a null Cascade throws
		/// NullReferenceException here and in ToJsonString.
		/// </summary>
		public JObject ToJsonObject()
		{
			JObject result = new JObject
			{
				{
					"name",
					this.Name
				},
				{
					"value",
					this.Cascade.ToJsonObject()
				},
				{
					"typeName",
					this.TypeName
				}
			};
			return result;
		}
		
		public string ToJsonString()
		{
			// Formatting.None gives compact single-line JSON with no indentation.
			return this.ToJsonObject().ToString(Formatting.None, new JsonConverter[0]);
		}
	}
}
