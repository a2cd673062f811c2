/*
 * Keeps four style names (table, slicer, pivot and time slicer), a TableStyleSource built from the
 * workbook context, an index and an enabled switch. The constructor sets the table, slicer and
 * pivot names from the constants, while the time slicer name gets its starting value from its
 * field initializer.
 */
using System;
using System.Xml.Serialization;


namespace GrapeCity.Documents.Excel
{
    internal class TableStyleSettings
    {
        /// <summary>
        /// 不同表样式元素的集合
        /// </summary>
        private TableStyleSource source;
        /// <summary>
        /// The constructor leaves index at 0 and isEnabled at false.
        /// </summary>
        private int index;
        private bool isEnabled;

        /// <summary>
        /// Excel默认的表格中的TableStyle
        /// </summary>
        public const string DefaultTableStyle = "TableStyleMedium2"; 
        public const string DefaultSlicerStyle = "SlicerStyleLight1"; 
        public const string DefaultPivotStyle = "PivotStyleLight16"; 

        public const string DefaultTimeSlicerStyle = "TimeSlicerStyleLight1"; 

        /// <summary>
        /// Only timeSlicerStyleName has an initializer, a literal equal to DefaultTimeSlicerStyle;
        /// the other three start null until the constructor assigns them.
        /// </summary>
        private string tableStyleName, slicerStyleName, pivotStyleName, timeSlicerStyleName = "TimeSlicerStyleLight1";

        /// <summary>
        /// 构造函数：初始化该列表的样式TableStyle属性
        /// </summary>
        /// <param name="context"></param>
        public TableStyleSettings(WorkbookContext2 context)
        {
            // Each instance gets its own TableStyleSource for the given context; the Source setter
            // can replace it later.
            this.source = new TableStyleSource(context);
            this.tableStyleName = TableStyleSettings.DefaultTableStyle;
            this.slicerStyleName = TableStyleSettings.DefaultSlicerStyle;
            this.pivotStyleName = TableStyleSettings.DefaultPivotStyle;
        }

        /// <summary>
        /// 获得不同表格样式元素的集合
        /// </summary>
        public TableStyleSource Source
        {
            get { return this.source; }
            set { this.source = value; }
        }

        /// <summary>
        /// 获得或设置所作用的行数
        /// </summary>
        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        /// <summary>
        /// 获得或设置列表的第一行(列头？)是否需要设置为特殊样式的元素
        /// </summary>
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { this.isEnabled = value; }
        }

        /// <summary>
        /// 获得或设置样式名称
        /// </summary>
        public string TableStyleName
        {
            // The setter stores the name as given, null included, without looking it up in Source.
            get { return this.tableStyleName; }
            set { this.tableStyleName = value; }
        }

        /// <summary>
        /// 获得或设置表格数据透视样式
        /// </summary>
        public string PivotStyleName
        {
            get { return this.pivotStyleName; }
            set { this.pivotStyleName = value; }
        }

        public string SlicerStyleName
        {
            get { return slicerStyleName; }
            set { slicerStyleName = value; }
        }

        public string TimeSlicerStyleName
        {
            get { return timeSlicerStyleName; }
            set { timeSlicerStyleName = value; }
        }
    }
}
