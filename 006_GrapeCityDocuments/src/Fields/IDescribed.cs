/*
 * Read-only contract pairing two strings, Caption and Summary.
 */
namespace GrapeCity.Documents.Fields
{
    internal interface IDescribed
    {
        string Caption { get; }

        string Summary { get; }
    }
}
