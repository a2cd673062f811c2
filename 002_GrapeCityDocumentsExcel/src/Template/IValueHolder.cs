/*
 * Holds a settable value and exposes the template node that owns it.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal interface IValueHolder
    {
        object Value { get; set; }

        ITemplateNode Owner { get; }
    }
}
