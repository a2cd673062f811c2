/*
 * Holds the style state for one sheet export: the StyleConverter host, the Worksheet2 kept in
 * Workbook, a sheet index and count, and a SheetStyleWriter. The writer is built with this context
 * and reaches Host.Converters and Workbook through it.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Core;
using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// 处理Workbook对Excel文件的写操作
    /// </summary>
    internal class StyleContext
    {
        private StyleConverter _workbook;
        private int _sheetIndex;
        private int _sheetCount;
        private SheetStyleWriter _writer;
        private Worksheet2 _book;

        public StyleConverter Host
        {
            get => _workbook;
            private set => _workbook = value;
        }

        public int Index
        {
            get => _sheetIndex;
            set => _sheetIndex = value;
        }

        public int Count
        {
            get { return _sheetCount; }
            set { _sheetCount = value; }
        }

        public SheetStyleWriter Builder => _writer;

        public Worksheet2 Workbook
        {
            get { return _book; }
            set { _book = value; }
        }

        public StyleContext(StyleConverter workbook, Worksheet2 book)
        {
            Host = workbook;
            Workbook = book;
            // The writer is created once per context, and Builder returns this same instance.
            _writer = new SheetStyleWriter(this);
        }
    }
}
