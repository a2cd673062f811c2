// The items of a combo box or list cell type (CellTypeStyle.bb, TextLayoutHelper's lists) are named ListEntry there and
// ValueEntry by the style serializer that writes them: one class (a string f, or a text and value object g with text g.b,
// an empty list h, a number i, a true/false value j).
global using ListEntry = GrapeCity.Documents.Excel.AutoIo.Styles.ValueEntry;
