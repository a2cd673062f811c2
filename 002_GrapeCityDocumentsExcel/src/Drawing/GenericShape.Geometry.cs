using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing;

/// <summary>
/// A shape kept as alternate content, as its adjustments are made (Shape2.LoadAdjustments: a shape
/// of no auto shape type takes its own geometry).
/// </summary>
internal partial class GenericShape
{
	/// <summary>
	/// The shape's own geometry: the custom geometry (custGeom) of the shape properties of the
	/// shape (xdr:sp) that the kept content's choice holds; null when it holds none.
	/// </summary>
	internal CustomGeometry OwnGeometry => this.content?.a?.n?.l?.r;
}
