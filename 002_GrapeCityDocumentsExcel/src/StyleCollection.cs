using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A style store. Base holds the main formats, and the three other converters hold extension,
    /// column and row tables.
    /// </summary>
    internal class StyleCollection
    {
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
            // The cell-level converter shares tags, payloads and texts with the base one, so
            // indices stored by either converter resolve the same way.
            _fontStyles.Tags = _formatStyles.Tags;
            _fontStyles.Payloads = _formatStyles.Payloads;
            _fontStyles.Texts = _formatStyles.Texts;
        }

        public AutoIo.Styles.StyleSheet Build()
        {
            var l_twiffStyles = _formatStyles.BuildModel();
            l_twiffStyles.ag = _fontStyles.BuildModel() as ExtendedStyleSheetModel;
            return l_twiffStyles;
        }

        /// <summary>
        /// Each table's names and texts are cleared before loading, so a repeated Load does not add
        /// to old entries. A null name loads as null.
        /// </summary>
        public void Load(AutoIo.Styles.StyleSheet data, LoadOptions index)
        {
            _formatStyles.ApplyModel(data, index);

            if (data.ag != null)
            {
                _fontStyles.ApplyModel(data.ag, index);
            }

            if (data.@as != null)
            {
                _borderStyles.Tags.Clear();
                if (data.@as.j != null)
                {
                    foreach (NameModel item in data.@as.j)
                    {
                        _borderStyles.Tags.GetOrAddIndex(item?.b);
                    }
                }

                _borderStyles.Texts.Clear();
                if (data.@as.k != null)
                {
                    _borderStyles.Texts.ReplaceAll(data.@as.k);
                }

                if (data.@as.i != null)
                {
                    _borderStyles.ApplyModel(data.@as.i, index);
                }

                _fillStyles.Tags.Clear();
                if (data.@as.n != null)
                {
                    foreach (NameModel item in data.@as.n)
                    {
                        _fillStyles.Tags.GetOrAddIndex(item?.b);
                    }
                }
                _fillStyles.Texts.Clear();
                if (data.@as.o != null)
                {
                    _fillStyles.Texts.ReplaceAll(data.@as.o);
                }
                if (data.@as.m != null)
                {
                    _fillStyles.ApplyModel(data.@as.m, index);
                }
            }
        }

        public CellFormat GetFormat(int index, string sheetName)
        {
            return _formatStyles.GetStyle(index, sheetName);
        }

        public int AddFormat(CellFormat format)
        {
            // Duplicates are stored once and return the existing index.
            return _formatStyles.StoreStyle(format, false);
        }
    }
}
