/*
 * Bundles four StyleConverter2 stores. The base store serves GetFormat and AddFormat, and Build
 * turns it into the StyleSheet model. The other three are created with true and filled by Load
 * from the model's Extended and ExtendedStyles parts. The constructor points the Cell store at the
 * base store's Tags, Payloads and Texts. For the Column and Row stores, Load clears and rebuilds
 * the tags and texts from the column and row lists before applying their own models.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    internal class StyleCollection
    {
        /// <summary>
        /// The public names pair Base with _formatStyles, Cell with _fontStyles, Column with
        /// _borderStyles and Row with _fillStyles.
        /// </summary>
        public StyleConverter2 Base => _formatStyles;

        public StyleConverter2 Cell => _fontStyles;

        public StyleConverter2 Column => _borderStyles;

        public StyleConverter2 Row => _fillStyles;

        private StyleConverter2 _formatStyles = new StyleConverter2(false);

        private StyleConverter2 _fontStyles = new StyleConverter2(true);

        private StyleConverter2 _borderStyles = new StyleConverter2(true);

        private StyleConverter2 _fillStyles = new StyleConverter2(true);

        public StyleCollection()
        {
            _fontStyles.Tags = _formatStyles.Tags;
            _fontStyles.Payloads = _formatStyles.Payloads;
            _fontStyles.Texts = _formatStyles.Texts;
        }

        public AutoIo.Styles.StyleSheet Build()
        {
            var l_twiffStyles = _formatStyles.BuildModel();
            // The Cell store's model is attached as Extended only when it is an
            // ExtendedStyleSheetModel; otherwise the as cast leaves Extended null.
            l_twiffStyles.Extended = _fontStyles.BuildModel() as ExtendedStyleSheetModel;
            return l_twiffStyles;
        }

        public void Load(AutoIo.Styles.StyleSheet data, LoadOptions index)
        {
            _formatStyles.ApplyModel(data, index);

            if (data.Extended != null)
            {
                _fontStyles.ApplyModel(data.Extended, index);
            }

            if (data.ExtendedStyles != null)
            {
                _borderStyles.Tags.Clear();
                if (data.ExtendedStyles.ColumnTags != null)
                {
                    // Tags are rebuilt in list order through GetOrAddIndex, and a null entry
                    // passes a null name.
                    foreach (NameModel item in data.ExtendedStyles.ColumnTags)
                    {
                        _borderStyles.Tags.GetOrAddIndex(item?.b);
                    }
                }

                _borderStyles.Texts.Clear();
                if (data.ExtendedStyles.ColumnTexts != null)
                {
                    _borderStyles.Texts.ReplaceAll(data.ExtendedStyles.ColumnTexts);
                }

                if (data.ExtendedStyles.i != null)
                {
                    _borderStyles.ApplyModel(data.ExtendedStyles.i, index);
                }

                _fillStyles.Tags.Clear();
                if (data.ExtendedStyles.RowTags != null)
                {
                    foreach (NameModel item in data.ExtendedStyles.RowTags)
                    {
                        _fillStyles.Tags.GetOrAddIndex(item?.b);
                    }
                }
                _fillStyles.Texts.Clear();
                if (data.ExtendedStyles.RowTexts != null)
                {
                    _fillStyles.Texts.ReplaceAll(data.ExtendedStyles.RowTexts);
                }
                if (data.ExtendedStyles.m != null)
                {
                    _fillStyles.ApplyModel(data.ExtendedStyles.m, index);
                }
            }
        }

        /// <summary>
        /// sheetName is passed through to the base store. The indexes it reads come from AddFormat,
        /// which stores with false as the second argument.
        /// </summary>
        public CellFormat GetFormat(int index, string sheetName)
        {
            return _formatStyles.GetStyle(index, sheetName);
        }

        public int AddFormat(CellFormat format)
        {
            return _formatStyles.StoreStyle(format, false);
        }
    }
}
