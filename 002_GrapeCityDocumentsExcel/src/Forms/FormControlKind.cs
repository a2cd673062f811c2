/*
 * Nine form control kinds, from Button at 0 through List at 8.
 */
namespace GrapeCity.Documents.Excel.Forms
{
    internal enum FormControlKind
    {
        Button,
        Radio,
        GBox,
        Label,
        Scroll,
        Drop,
        CheckBox,
        Spin,
        List
    }
}
