/*
 * Describes an embedded or linked object: its program identifier, storage kind, data, label, link
 * flag and path, all of which can be set through properties.
 */
namespace GrapeCity.Documents.Excel
{
	internal class EmbeddedObjectInfo
	{
		public const string ClassId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";

		PropertyValueType storage;

		string progId;

		string label;

		object data;

		bool isLinked;

		string path;

		public PropertyValueType Storage { get => this.storage; set => this.storage = value; }

		public string ProgId { get => this.progId; set => this.progId = value; }

		public string Label { get => this.label; set => this.label = value; }

		public object Data { get => this.data; set => this.data = value; }

		public bool IsLinked { get => this.isLinked; set => this.isLinked = value; }

		public string Path { get => this.path; set => this.path = value; }

		public EmbeddedObjectInfo()
		{
		}

		/// <summary>
		/// Fills every property except Label, which stays null; the parameterless constructor
		/// leaves every property at its default.
		/// </summary>
		public EmbeddedObjectInfo(string progId, PropertyValueType storage, object data, bool isLinked, string path)
		{
			ProgId = progId;
			Storage = storage;
			Data = data;
			IsLinked = isLinked;
			Path = path;
		}
	}
}
