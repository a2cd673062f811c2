/*
 * Exposes the Pages node and processes one item against a list of items.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal interface IPageProcessor
    {
        TemplateNode Pages { get; }

        void Process(IPageItem item, System.Collections.Generic.IList<IPageItem> items);
    }
}
