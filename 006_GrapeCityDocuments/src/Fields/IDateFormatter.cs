/*
 * Formats an optional DateTime into text from a format spec, a DateStorageFormat and a locale
 * string.
 */
using GrapeCity.Documents.Word;
using System;

namespace GrapeCity.Documents.Fields
{
    internal interface IDateFormatter
    {
        string Format(DateTime? now, string formatSpec, DateStorageFormat dateStorageFormat, string locale);
    }
}
