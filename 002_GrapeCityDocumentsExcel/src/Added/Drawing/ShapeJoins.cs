// Shape classes of the drawing model under the plain names that files outside its namespace use
// (rule 1).

// The sheet view record of another version (Footprinting.cs's SheetView2, in the root namespace)
// holds a picture shape under the plain name: it is the drawing model's PictureShape.
global using PictureShape = GrapeCity.Documents.Excel.Drawing.PictureShape;
