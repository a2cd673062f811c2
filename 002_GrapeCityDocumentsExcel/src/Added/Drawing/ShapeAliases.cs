// The base class of the shapes stands in Drawing/DrawingShape.cs as Shape2, the name most of its
// subclasses and callers use; part of the code names it DrawingShape.
global using DrawingShape = GrapeCity.Documents.Excel.Drawing.Shape2;
