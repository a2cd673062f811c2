/*
 * Three export parts, for the drawing, legacyDrawing and legacyDrawingHF elements, each write an
 * "r:id" attribute from their own relationship counter, which is exposed as the IIndexable Index.
 */
namespace GrapeCity.Documents.Excel;
internal class DrawingPart : ExportPart, IIndexable
{
	private int _relationshipCount;

	public int Index
	{
		get
		{
			return _relationshipCount;
		}
		set
		{
			_relationshipCount = value;
		}
	}

	public DrawingPart()
		: base("drawing")
	{
	}

	public override void WriteAttributes(JsonWriterBase writer)
	{
		// The id uses the current Index and then increments it, so Index 3 writes "rId3" and
		// leaves 4 for the next write; each part keeps its own count.
		writer.WriteStringProperty("r:id", "rId" + Index++);
	}
}
internal class LegacyDrawingPart : ExportPart, IIndexable
{
	private int _relationshipCount;

	public int Index
	{
		get
		{
			return _relationshipCount;
		}
		set
		{
			_relationshipCount = value;
		}
	}

	public LegacyDrawingPart()
		: base("legacyDrawing")
	{
	}

	public override void WriteAttributes(JsonWriterBase writer)
	{
		writer.WriteStringProperty("r:id", "rId" + Index++);
	}
}
internal class LegacyDrawingHFPart : ExportPart, IIndexable
{
	private int _relationshipCount;

	public int Index
	{
		get
		{
			return _relationshipCount;
		}
		set
		{
			_relationshipCount = value;
		}
	}

	public LegacyDrawingHFPart()
		: base("legacyDrawingHF")
	{
	}

	public override void WriteAttributes(JsonWriterBase writer)
	{
		writer.WriteStringProperty("r:id", "rId" + Index++);
	}
}
