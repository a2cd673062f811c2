namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The other version's letters of the barcode settings the option views and the barcode
    /// functions read (the members stand under their full names).
    /// </summary>
    internal static class BarcodeLetters
    {
        extension(BarcodeFont font)
        {
            /// <summary>fontFamily</summary>
            public string g { get => font.FontFamily; set => font.FontFamily = value; }

            /// <summary>fontStyle</summary>
            public string h { get => font.FontStyle; set => font.FontStyle = value; }

            /// <summary>fontWeight</summary>
            public string i { get => font.FontWeight; set => font.FontWeight = value; }

            /// <summary>textDecoration</summary>
            public string j { get => font.TextDecoration; set => font.TextDecoration = value; }

            /// <summary>textAlign</summary>
            public string k { get => font.TextAlign; set => font.TextAlign = value; }

            /// <summary>fontSize</summary>
            public int l { get => font.FontSize; set => font.FontSize = value; }
        }

        extension(QuietZone zone)
        {
            /// <summary>left</summary>
            public int? e { get => zone.Left; set => zone.Left = value; }

            /// <summary>right</summary>
            public int? f { get => zone.Right; set => zone.Right = value; }

            /// <summary>top</summary>
            public int? g { get => zone.Top; set => zone.Top = value; }

            /// <summary>bottom</summary>
            public int? h { get => zone.Bottom; set => zone.Bottom = value; }
        }

        /// <summary>
        /// An IMAGE cell's clip and alignment (the IMAGE function's clipY, clipX, clipHeight,
        /// clipWidth, vAlign, hAlign arguments; Worksheet2.FromImageRecord reads them back by name).
        /// </summary>
        extension(NullableIntSet values)
        {
            /// <summary>clipX</summary>
            public int? g { get => values.FirstValue; set => values.FirstValue = value; }

            /// <summary>clipY</summary>
            public int? h { get => values.SecondValue; set => values.SecondValue = value; }

            /// <summary>clipHeight</summary>
            public int? i { get => values.ThirdValue; set => values.ThirdValue = value; }

            /// <summary>clipWidth</summary>
            public int? j { get => values.FourthValue; set => values.FourthValue = value; }

            /// <summary>vAlign</summary>
            public int? k { get => values.FifthValue; set => values.FifthValue = value; }

            /// <summary>hAlign</summary>
            public int? l { get => values.SixthValue; set => values.SixthValue = value; }
        }
    }
}
