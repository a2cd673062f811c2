/*
 * Chainable list that reports its item Type and accepts added values.
 */
using System;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal interface IListItems : IChainable
    {
        Type ItemType { get; }

        void Add(object value);
    }
}
