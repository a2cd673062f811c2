/*
 * Writes one relationship as a JSON object tagged "Relationship" under the node-prefix key, with
 * its Id, Type and Target; TargetMode appears only when it is not null.
 */
using System;

namespace GrapeCity.Documents.Excel;
internal class RelationshipWriter
{
	public static void WriteRelationship(JsonWriterBase writer, string id, string type, string target, string targetMode = null)
	{
		writer.BeginObject();
		writer.WriteStringProperty(XmlNames.NodePrefix, "Relationship");
		writer.WriteStringProperty("Id", id);
		writer.WriteStringProperty("Type", type);
		writer.WriteStringProperty("Target", target);
		if (targetMode != null)
		{
			writer.WriteStringProperty("TargetMode", targetMode);
		}
		writer.EndObject();
	}
}
