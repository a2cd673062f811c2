// The color kinds and the flags of which color parts are set stand in InternalEnums.cs as
// ColorKind and ColorComponents; part of the code names them ColorMode and ColorFlags.
global using ColorMode = GrapeCity.Documents.Excel.ColorKind;
global using ColorFlags = GrapeCity.Documents.Excel.ColorComponents;
