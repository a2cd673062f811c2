/*
 * Holds one named entry's strings: name, id, guid, visibility, comment and formula. Setting Name
 * also overwrites Guid with the same text, so Guid follows Name unless it is assigned afterwards.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal class DefinedName2
	{
		#region 属性
		private string name;
		/// <summary>
		/// null becomes an empty string, so this setter never leaves Name or Guid null.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				this.name = value;
				Guid = value;
			}
		}
		private string id;
		public string Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}
		private string guid;
		public string Guid
		{
			get
			{
				return this.guid;
			}
			set
			{
				this.guid = value;
			}
		}
		private string visibility;
		public string Visibility
		{
			get
			{
				return this.visibility;
			}
			set
			{
				this.visibility = value;
			}
		}
		private string comment;
		public string Comment
		{
			get
			{
				return this.comment;
			}
			set
			{
				this.comment = value;
			}
		}
		private string formula;
		public string Formula
		{
			get
			{
				return this.formula;
			}
			set
			{
				this.formula = value;
			}
		}
		#endregion

		#region constructor
		public DefinedName2()
		{
			this.Guid = "";
			this.Visibility = "";
		}

		/// <summary>
		/// Id gets a fresh GUID string when sId is null; Name then sets Guid to strName, which is
		/// the field DefinedNameCollection.FindById matches on.
		/// </summary>
		public DefinedName2(string strName, string sId = null)
		{
			if (sId == null)
			{
				this.Id = System.Guid.NewGuid().ToString();
			}
			else
			{
				this.Id = sId;
			}
			this.Name = strName;
			Visibility = "None";
		}

		/// <summary>
		/// Name is set first, so Guid equals strName unless pivotKeyName is non-empty.
		/// </summary>
		public DefinedName2(string strName, string sId, string pivotKeyName, string sAutoSortScope)
		{
			this.Name = strName;
			this.Id = sId;
			if (!string.IsNullOrEmpty(pivotKeyName))
			{
				this.Guid = pivotKeyName;
			}
			this.Visibility = sAutoSortScope == null ? "" : sAutoSortScope;
		}
		#endregion

		#region 公开方法
		/// <summary>
		/// Guid is assigned after Name in the initializer, so the clone keeps the source's Guid
		/// even when it differs from its Name.
		/// </summary>
		public DefinedName2 Clone()
		{
			return new DefinedName2()
			{
				Name = this.Name,
				Guid = this.Guid,
				Visibility = this.Visibility,
				Id = this.Id,
				Comment = this.Comment,
				Formula = this.Formula
			};
		}
		#endregion
	}
}
