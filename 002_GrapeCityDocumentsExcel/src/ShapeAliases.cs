// The base class of the shapes stands in Drawing/DrawingShape.cs as Shape2, the name most of its
// subclasses and callers use; part of the code names it DrawingShape.
global using DrawingShape = GrapeCity.Documents.Excel.Drawing.Shape2;

// The context shapes and charts read their models with and write them in (the workbook's culture) is
// ICultureProvider (IWorksheet3.cs); the chart and comment code names it RenderContext or DrawingContext2.
global using DrawingContext2 = GrapeCity.Documents.Excel.ICultureProvider;

// A picture's colour mode (automatic, grayscale, black and white, washout) stands in IListSheet_72.cs as
// PictureColorMode; the picture code of another version names it PictureColorType.
global using PictureColorType = GrapeCity.Documents.Excel.PictureColorMode;

// A path's move or line command is PathMoveSegment (b, c); the view model of another version names it
// PathPointSegment (X, Y).
global using PathPointSegment = GrapeCity.Documents.Excel.ViewModel.PathMoveSegment;
