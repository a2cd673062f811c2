// The render tree of the page (version A of the view model) names the path model and its commands
// GeometryPathModel, PathCommandModel, PointCommandModel and BezierCommandModel; they are the
// drawing list's FreeformPath, PathSegment, PathMoveSegment and CurvePathCommand.
global using GeometryPathModel = GrapeCity.Documents.Excel.ViewModel.FreeformPath;
global using PathCommandModel = GrapeCity.Documents.Excel.ViewModel.PathSegment;
global using PointCommandModel = GrapeCity.Documents.Excel.ViewModel.PathMoveSegment;
global using BezierCommandModel = GrapeCity.Documents.Excel.ViewModel.CurvePathCommand;

// The outline shape the view model's shape builder makes (Bounds, Paths, Fill, Line, LineWeight, Text,
// Rotations) is the drawing list's freeform GroupShape.
global using OutlineShape = GrapeCity.Documents.Excel.ViewModel.GroupShape;

// The PDF exporter makes a shape's entry of the drawing list (its shape, drawing box and placing box) as ShapeContext.
global using ShapeContext = GrapeCity.Documents.Excel.ViewModel.DrawingEntry;
