/*
 * Exposes a custom XML part model through ICustomXmlPart, cloning the byte data on each read and
 * write so no caller shares the model's array.
 */
using System;

using GrapeCity.Documents.Excel.Core;

namespace GrapeCity.Documents.Excel
{
#nullable enable
    class CustomXmlPartWrapper: ICustomXmlPart
    {
        private readonly CustomXmlPartModel _xpart;

        internal CustomXmlPartWrapper(CustomXmlPartModel xpart)
        {
            _xpart = xpart;
        }

        public string Id => _xpart.Id;

        public byte[]? Data
        {
            get => _xpart.DataDiagram == null ? null : (byte[])_xpart.DataDiagram.Clone();
            // Assigning null stores an empty array, so the next read yields an empty array rather
            // than null.
            set => _xpart.DataDiagram = value == null ? Array.Empty<byte>() : (byte[])value.Clone();
        }
    }
}
