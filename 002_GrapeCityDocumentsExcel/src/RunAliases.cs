// Joins to RichTextRun (src/RichTextRun.cs):
// CommentItem (the shared strings reader's and writer's rich text run, and a comment's run) is
// RichTextRun: the same run of text (noh = naq/Text) with its font (noi = nar/RunProperty)
// and the JSON form's level and type (f, g).
global using CommentItem = GrapeCity.Documents.Excel.RichTextRun;
