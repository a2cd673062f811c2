using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Resources
{
    internal static class TimelineResources
    {
        private static ResourceStore resources;
        public static string AllPeriodsLabel
        {
            get { return resources.GetString("TimelineViewModel_AllPeriods"); }
        }

        public static string YearsLabel
        {
            get { return resources.GetString("TimelineViewModel_Years"); }
        }

        public static string QuartersLabel
        {
            get { return resources.GetString("TimelineViewModel_Quarters"); }
        }

        public static string MonthsLabel
        {
            get { return resources.GetString("TimelineViewModel_Months"); }
        }

        public static string DaysLabel
        {
            get { return resources.GetString("TimelineViewModel_Days"); }
        }

        public static string YearsFormat
        {
            get { return resources.GetString("TimelineViewModel_YearsFormat"); }
        }

        public static string QuartersFormat
        {
            get { return resources.GetString("TimelineViewModel_QuartersFormat"); }
        }

        public static string MonthsFormat
        {
            get { return resources.GetString("TimelineViewModel_MonthsFormat"); }
        }

        public static string DaysFormat
        {
            get { return resources.GetString("TimelineViewModel_DaysFormat"); }
        }

        public static string UploadLabel
        {
            get { return resources.GetString("FileUploadCellViewModel_Upload"); }
        }

        public static string GetAllPeriodsLabel(CultureInfo culture) { return resources.GetString("TimelineViewModel_AllPeriods", culture); }
        public static string GetYearsLabel(CultureInfo culture) { return resources.GetString("TimelineViewModel_Years", culture); }
        public static string GetQuartersLabel(CultureInfo culture) { return resources.GetString("TimelineViewModel_Quarters", culture); }
        public static string GetMonthsLabel(CultureInfo culture) { return resources.GetString("TimelineViewModel_Months", culture); }
        public static string GetDaysLabel(CultureInfo culture) { return resources.GetString("TimelineViewModel_Days", culture); }
        public static string GetYearsFormat(CultureInfo culture) { return resources.GetString("TimelineViewModel_YearsFormat", culture); }
        public static string GetQuartersFormat(CultureInfo culture) { return resources.GetString("TimelineViewModel_QuartersFormat", culture); }
        public static string GetMonthsFormat(CultureInfo culture) { return resources.GetString("TimelineViewModel_MonthsFormat", culture); }
        public static string GetDaysFormat(CultureInfo culture) { return resources.GetString("TimelineViewModel_DaysFormat", culture); }
        public static string GetUploadLabel(CultureInfo culture) { return resources.GetString("FileUploadCellViewModel_Upload", culture); }
        public static string GetByKey(string key) { return resources.GetString(key); }
        public static string GetByKeyForCulture(string key, CultureInfo culture) { return resources.GetString(key, culture); }

        static TimelineResources()
        {
            resources = new ResourceStore
            (new ResourceEntry[]
            {
                new ResourceEntry
                (
                    "TimelineViewModel_AllPeriods", new Dictionary<string, string>
                    {
                        {"en", "All Periods"},
                        {"zh", "所有期间"},
                        {"ja", "すべての期間"},
                        {"ko", "모든 기간"},
                    }
                ),

                new ResourceEntry
                (
                    "TimelineViewModel_Years", new Dictionary<string, string>
                    {
                        {"en", "YEARS"},
                        {"zh", "年"},
                        {"ja", "年"},
                        {"ko", "년"},
                    }
                ),

                new ResourceEntry
                (
                    "TimelineViewModel_Quarters", new Dictionary<string, string>
                    {
                        {"en", "QUARTERS"},
                        {"zh", "季度"},
                        {"ja", "四半期"},
                        {"ko", "분기"},
                    }
                ),

                new ResourceEntry
                (
                    "TimelineViewModel_Months", new Dictionary<string, string>
                    {
                        {"en", "MONTHS"},
                        {"zh", "月"},
                        {"ja", "月"},
                        {"ko", "월"},
                    }
                ),

                new ResourceEntry
                (
                    "TimelineViewModel_Days", new Dictionary<string, string>
                    {
                        {"en", "DAYS"},
                        {"zh", "日"},
                        {"ja", "日"},
                        {"ko", "일"},
                    }
                ),

                new ResourceEntry
                (
                    "TimelineViewModel_YearsFormat", new Dictionary<string, string>
                    {
                        {"en", "yyyy "},
                        {"zh", "yyyy年"},
                        {"ja", "yyyy 年 "},
                        {"ko", "yyyy년 "},
                    }
                ),

                new ResourceEntry
                (
                    "TimelineViewModel_QuartersFormat", new Dictionary<string, string>
                    {
                        {"en", "Q{0} "},
                        {"zh", "第 {0} 季度"},
                        {"ja", "第 {0} 四半期 "},
                        {"ko", "{0}분기 "},
                    }
                ),

                new ResourceEntry
                (
                    "TimelineViewModel_MonthsFormat", new Dictionary<string, string>
                    {
                        {"en", "MMM "},
                        {"zh", "M月"},
                        {"ja", "M 月 "},
                        {"ko", "M월 "},
                    }
                ),

                new ResourceEntry
                (
                    "TimelineViewModel_DaysFormat", new Dictionary<string, string>
                    {
                        {"en", "dd "},
                        {"zh", "d日"},
                        {"ja", "d 日 "},
                        {"ko", "d일 "},
                    }
                ),

                new ResourceEntry
                (
                    "FileUploadCellViewModel_Upload", new Dictionary<string, string>
                    {
                        {"en", "Upload"},
                        {"zh", "上传"},
                        {"ja", "ファイル選択"},
                        {"ko", "업로드"},
                    }
                )
            });
        }
    }
}
